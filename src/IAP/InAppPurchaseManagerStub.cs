/*
 * Simulates in-app purchasing without a store. Init stores the purchase listener and fetches a
 * JSON product list from Config.InAppListUrl on a pool thread, then completes the init task
 * through MessageQueue. LaunchPurchaseFlow refuses a second concurrent purchase and the repurchase
 * of an owned non-consumable, then opens PurchaseMenu with this object as its
 * IPurchaseMenuListener. The menu's PurchaseSucceeded or PurchaseCancelled callback clears
 * PurchaseInProgress and forwards the result to the listener. Owned non-consumables are kept only
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FenleNix.Default.IAP {
	// stub class of InAppPurchaseManager for test in editor
	public class InAppPurchaseManagerStub : FenleNix.IAP.IInAppPurchaseManager, IPurchaseMenuListener {

		public bool Inited { get; private set; }
		public bool PurchaseInProgress { get; private set; }
		
		private readonly List<FenleNix.IAP.IProduct> _purchasedNonConsumables = new List<FenleNix.IAP.IProduct>();
		private FenleNix.IAP.IPurchaseListener _listener;
		private BasicTask _initTask;


		public ITask Init(string publicKey, FenleNix.IAP.IPurchaseListener purchaseListener) {
			Log.D("InAppPurchaseManager stub inited");
			_listener = purchaseListener;
			// Init fails at once with a FailedTask if purchaseListener is null, and no products
			// are requested in that case.
			if (!CheckListenerSet()) return new Impl.FailedTask("Purchase listener not set!");
			
			// Product loading runs on a pool thread and RequestProducts later finishes _initTask,
			// so Inited stays false until that thread succeeds.
			_initTask = new BasicTask(() => ThreadPool.QueueUserWorkItem(RequestProducts));
			return _initTask.Start();
		}

		/// <summary>
		/// RequestProducts replaces this list as a whole. Until init succeeds it is empty, so
		/// GetProducts returns an empty array and GetProductById returns null.
		/// </summary>
		private List<FenleNix.IAP.IProduct> _products = new List<FenleNix.IAP.IProduct>();
		public FenleNix.IAP.IProduct[] GetPurchasedNonConsumables()
		{
			return _purchasedNonConsumables.ToArray();
		}

		public FenleNix.IAP.IProduct[] GetProducts()
		{
			return _products.ToArray();
		}

		public FenleNix.IAP.IProduct GetProductById(string productId)
		{
			return _products.FirstOrDefault(p => p.Identifier == productId);
		}

		public void LaunchPurchaseFlow(FenleNix.IAP.IProduct product)
		{
			// Only one purchase runs at a time: the flag stays set until the menu calls
			// PurchaseSucceeded or PurchaseCancelled.
			if (PurchaseInProgress)
			{
				Log.E("Purchase already started");
				return;
			}
			if (!CheckListenerSet()) return;
			if(!product.IsConsumable)
			{
				// Ownership is matched by Identifier rather than by reference, so a different
				// IProduct instance with the same id still counts as owned.
				if(IsPurchasedNonConsumable(product))
				{
					_listener.OnPurchaseFailed(product, "Product \"" + product.Title + "\" already purchased");
					return;
				}
			}
			PurchaseInProgress = true;
			ShowPurchaseDialog(product);		
		}

		public void RestorePurchases(FenleNix.IAP.IRestorePurchaseListener listener)
		{
			Log.W("Sorry, this functional not yet supported in Editor");
			// Completion is posted through MessageQueue, so the restore listener is called later
			// rather than inside this call.
			MessageQueue.Instance.PostAction(() => listener.OnRestoreFinishedSuccessfully());
		}

		private void RequestProducts(object unused)
		{
			try
			{
				_products = QueryProductsList();
			}
			catch(Exception ex)
			{
				Log.E ("Exception: " + ex);
				// Failure is reported through the init task with the exception's message, and
				// _products keeps its previous value.
				MessageQueue.Instance.PostAction(() => _initTask.Finish(false, ex.Message));
				return;
			}
			
			Inited = true;
			MessageQueue.Instance.PostAction(() => _initTask.Finish(true, null));
		}

		private void ShowPurchaseDialog(FenleNix.IAP.IProduct product)
		{
			PurchaseMenu.CreatePurchaseMenu(product, this);
		}
		
		private bool IsPurchasedNonConsumable(FenleNix.IAP.IProduct product)
		{
			return _purchasedNonConsumables.FirstOrDefault(p => p.Identifier == product.Identifier) != null;
		}

		private List<FenleNix.IAP.IProduct> QueryProductsList()
		{
			Log.D("Queriying products from \"" + Config.InAppListUrl + "\"");

			var response = HttpRequestHelper.HttpGet(Config.InAppListUrl);
			return ParseResponce(response);
		}
		
		private bool CheckListenerSet()
		{
			if(_listener == null)
			{
				Log.E ("Purchase listener not set!");
				return false;
			}
			return true;
		}

		private List<FenleNix.IAP.IProduct> ParseResponce(string responce)
		{
			var result = new List<FenleNix.IAP.IProduct>();
			// The response must be a JSON array of objects. Any other shape throws, and
			// RequestProducts reports that as an init failure.
			var list = (List<object>)fastJSON.JSON.Instance.Parse(responce);
			foreach(IDictionary<string,object> json in list) 
			{
				result.Add(Product.CreateFromJson(json));
			}
			return result;
		}

		#region IPurchaseMenuListener implementation
		public void PurchaseCancelled(FenleNix.IAP.IProduct product)
		{
			PurchaseInProgress = false;
			_listener.OnPurchaseCancelled(product);
		}

		public void PurchaseSucceeded(FenleNix.IAP.IProduct product)
		{
			PurchaseInProgress = false;
			if(!product.IsConsumable)
			{
				_purchasedNonConsumables.Add(product);
			}
			
			// The purchase record copies the product's id, price and currency and gets a random
			// test order id.
			var purchase = Purchase.Create(product.Identifier, product.Price, product.Currency);
			_listener.OnPurchaseSucceeded(product, purchase);
		}
		#endregion
	}
}
