/*
 * Callbacks a purchase menu uses to report whether buying a product was cancelled or succeeded.
 */
namespace FenleNix.Default.IAP {
	internal interface IPurchaseMenuListener
	{
		void PurchaseCancelled(FenleNix.IAP.IProduct product);

		void PurchaseSucceeded(FenleNix.IAP.IProduct product);
	}
}
