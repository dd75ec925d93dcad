/*
 * Creates a purchase record for a product id, price and currency, with an order id made of
 * "TestOrder-" and a random non-negative integer from UnityEngine.Random.
 */
namespace FenleNix.Default.IAP {
	internal class Purchase : FenleNix.IAP.IPurchase {
		public string OrderId { get; private set; }
		public string ProductId { get; private set; }
		public float Price { get; private set; }
		public string Currency { get; private set; }

		public static Purchase Create(string productId, float price, string currency) {
			var result = new Purchase();
			result.OrderId = "TestOrder-" + (int)(UnityEngine.Random.value * int.MaxValue);
			result.ProductId = productId;
			result.Price = price;
			result.Currency = currency;
			return result;
		}
	}
}
