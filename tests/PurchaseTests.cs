/*
 * Tests the editor purchase manager against a local server that answers with a two-product list:
 * product parsing on init, failures without a listener or with a body that is not an array, the
 * confirm dialog's Buy and Cancel buttons, buying a consumable twice, and restore. Press drives
 * the open dialog by setting GUI.PressedButton and calling its OnGUI, as the example's main loop
 * does, and Init pumps the init task to its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenleNix.Default;
using FenleNix.Default.IAP;
using FenleNix.IAP;
using UnityEngine;
using Xunit;

namespace FenleNix.Tests {
	public class PurchaseTests : IDisposable {
		private const string ProductsPath = "/api/apps/demo/products";
		private readonly TestServer _server = new TestServer();
		private readonly Listener _listener = new Listener();

		public PurchaseTests() {
			// Castle's consumable flag is the string "False" and its level the number 3; the tests
			// expect them to be read as false and as "3".
			_server.Answer(ProductsPath, "[{\"id\":\"gold\",\"title\":\"Gold\",\"consumable\":true},"
				+ "{\"id\":\"castle\",\"title\":\"Castle\",\"consumable\":\"False\",\"description\":\"A castle\",\"content\":{\"level\":3}}]");
			SdkEditor.SetAppId("demo", _server.Url);
		}

		public void Dispose() {
			_server.Dispose();
		}

		private class Listener : IPurchaseListener, IRestorePurchaseListener {
			public readonly List<string> Calls = new List<string>();
			public IPurchase Purchase;

			public void OnPurchaseSucceeded(IProduct product, IPurchase purchase) {
				Purchase = purchase;
				Calls.Add("succeeded " + product.Identifier);
			}

			public void OnPurchaseFailed(IProduct product, string error) {
				Calls.Add("failed " + product.Identifier + ": " + error);
			}

			public void OnPurchaseCancelled(IProduct product) {
				Calls.Add("cancelled " + product.Identifier);
			}

			public void OnRestoreFinishedSuccessfully() {
				Calls.Add("restored");
			}
		}

		/// <summary>
		/// Presses a button of the one open dialog through the stand-in GUI; returns what it drew.
		/// </summary>
		private static string Press(string caption) {
			// Single throws unless exactly one dialog is open, so every Press also checks that
			// only one flow shows at a time.
			var menu = UnityEngine.Object.FindObjectsOfType<PurchaseMenu>().Single();
			GUI.PressedButton = caption;
			var drawn = Engine.Printed(menu.OnGUI);
			// Pressing either button is expected to close the dialog.
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<PurchaseMenu>());
			return drawn;
		}

		private IInAppPurchaseManager Init(IInAppPurchaseManager manager) {
			var task = Engine.Pump(manager.Init("public key", _listener));
			Assert.True(task.IsSuccessful, task.Error);
			return manager;
		}

		[Fact]
		public void InitFetchesTheProducts() {
			var manager = Init(SdkEditor.GetInAppPurchaseManager());

			Assert.True(manager.Inited);
			Assert.Equal(new[] { "gold", "castle" }, manager.GetProducts().Select(p => p.Identifier));
			var castle = manager.GetProductById("castle");
			Assert.False(castle.IsConsumable);
			Assert.Equal("A castle", castle.Description);
			Assert.Equal("3", castle.Content["level"]);
			Assert.True(manager.GetProductById("gold").IsConsumable);
			// Gold has no content field, so its Content is expected to be null.
			Assert.Null(manager.GetProductById("gold").Content);
		}

		[Fact]
		public void InitFailsWithoutAListenerOrAProductArray() {
			// The error is read without pumping: a missing listener fails the task at once, before
			// any request reaches the server.
			var unheard = new InAppPurchaseManagerStub().Init("public key", null);
			Assert.Equal("Purchase listener not set!", unheard.Error);
			Assert.Equal(0, _server.Hits(ProductsPath));

			_server.Answer(ProductsPath, "{}");
			// A JSON object where a product array is expected fails the init.
			Assert.False(Engine.Pump(new InAppPurchaseManagerStub().Init("public key", _listener)).IsSuccessful);
		}

		[Fact]
		public void TheDialogBuysOrCancels() {
			var manager = Init(SdkEditor.GetInAppPurchaseManager());
			var castle = manager.GetProductById("castle");
			var gold = manager.GetProductById("gold");

			manager.LaunchPurchaseFlow(castle);
			// Launched while castle's dialog is open, this is expected to leave no trace in the
			// listener's calls.
			manager.LaunchPurchaseFlow(gold);
			var drawn = Press("Buy");
			Assert.Contains("Confirm Test In-App Purchase", drawn);
			Assert.Contains("Do you want to buy one Castle for " + castle.LocalPrice + "?", drawn);
			Assert.Equal(new[] { "castle" }, manager.GetPurchasedNonConsumables().Select(p => p.Identifier));
			Assert.Matches("^TestOrder-[0-9]+$", _listener.Purchase.OrderId);
			// The purchase is expected to report a price of 1 and the product's currency.
			Assert.Equal(new object[] { "castle", 1f, castle.Currency },
				new object[] { _listener.Purchase.ProductId, _listener.Purchase.Price, _listener.Purchase.Currency });

			// Castle is a non-consumable already bought, so this launch fails at once without a
			// dialog, and the dialog that Cancel closes is gold's.
			manager.LaunchPurchaseFlow(castle);
			manager.LaunchPurchaseFlow(gold);
			Press("Cancel");
			Assert.Equal(new[] { "succeeded castle", "failed castle: Product \"Castle\" already purchased", "cancelled gold" }, _listener.Calls);
		}

		[Fact]
		public void AConsumableCanBeBoughtAgain() {
			var manager = Init(new InAppPurchaseManagerStub());
			manager.LaunchPurchaseFlow(manager.GetProductById("gold"));
			Press("Buy");
			manager.LaunchPurchaseFlow(manager.GetProductById("gold"));
			Press("Buy");

			Assert.Equal(new[] { "succeeded gold", "succeeded gold" }, _listener.Calls);
			// Consumables are never listed among the purchased non-consumables.
			Assert.Empty(manager.GetPurchasedNonConsumables());
		}

		[Fact]
		public void RestoreFinishesOnTheMainLoop() {
			// Restore does not report synchronously; one MessageQueue.Update delivers it.
			SdkEditor.GetInAppPurchaseManager().RestorePurchases(_listener);
			Assert.Empty(_listener.Calls);
			MessageQueue.Instance.Update();
			Assert.Equal(new[] { "restored" }, _listener.Calls);
		}
	}
}
