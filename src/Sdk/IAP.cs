/*
 * Declares the purchase API a game sees: a manager initialised with a public key and a purchase
 * listener, which lists products and bought non-consumables, launches a purchase flow and reports
 * whether one is in progress, and restores purchases through a separate listener. Outcomes reach
 * the listener as success with an IPurchase record, failure with an error text, or cancellation.
 */
using System.Collections.Generic;

namespace FenleNix.IAP {
	public interface IInAppPurchaseManager {
		bool Inited { get; }
		bool PurchaseInProgress { get; }
		ITask Init(string publicKey, IPurchaseListener purchaseListener);
		IProduct[] GetPurchasedNonConsumables();
		IProduct[] GetProducts();
		IProduct GetProductById(string productId);
		void LaunchPurchaseFlow(IProduct product);
		void RestorePurchases(IRestorePurchaseListener listener);
	}

	public interface IProduct {
		string Identifier { get; }
		string Title { get; }
		string Description { get; }
		string LocalPrice { get; }
		bool IsConsumable { get; }
		string Currency { get; }
		float Price { get; }
		IDictionary<string, string> Content { get; }
	}

	public interface IPurchase {
		string OrderId { get; }
		string ProductId { get; }
		float Price { get; }
		string Currency { get; }
	}

	public interface IPurchaseListener {
		void OnPurchaseSucceeded(IProduct product, IPurchase purchase);
		void OnPurchaseFailed(IProduct product, string error);
		void OnPurchaseCancelled(IProduct product);
	}

	public interface IRestorePurchaseListener {
		void OnRestoreFinishedSuccessfully();
	}
}
