// The engine's and a game's part, and no more: a game's calls to the SDK through SdkEditor, and
// the engine's main loop over the UnityEngine stand-in. Start it from the repository root:
//   dotnet run --project example -- <server url> <app id>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenleNix;
using FenleNix.Default;
using FenleNix.IAP;
using FenleNix.Push;
using FenleNix.RemoteContent;
using UnityEngine;

/// <summary>
/// Plays both parts in one process: Main makes the game's SDK calls in order, and every wait for an
/// asynchronous result turns the engine loop by calling Frame.
/// </summary>
internal static class Program {
	/// <summary>
	/// Holds the behaviours that have had Start called; HashSet.Add returns true only the first
	/// time a behaviour is seen.
	/// </summary>
	private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();

	private static void Main(string[] args) {
		// The command line gives the server url first and the app id second, so they are passed
		// here in swapped order; fewer than two arguments throws IndexOutOfRangeException.
		SdkEditor.SetAppId(args[1], args[0]);
		Console.WriteLine("Network available: " + SdkUtilsStandalone.IsNetworkAvailable());

		var content = SdkEditor.GetContentManager();
		Console.WriteLine("Cached content list: " + string.Join(", ", content.GetContentList().Select(c => c.Identifier)));
		// Run turns frames until the request finishes, so the loops below see the list as it
		// stands after the request rather than the cached one printed above.
		Report("Request content list", Run(content.RequestContentList()));
		foreach (var item in content.GetContentList()) {
			Console.Write(item);
			Download(item);
		}
		// First throws InvalidOperationException on an empty list, so the demo needs a server that
		// lists at least one item.
		var first = content.GetContentList().First();
		Console.WriteLine(first.Identifier + " is in the cache: " + first.LatestInCache + ", so it is not downloaded again");
		Download(first);
		foreach (var item in content.GetContentList()) {
			Read(item);
		}
		Console.WriteLine("By id " + first.Identifier + ": " + content.GetContentById(first.Identifier).Url);
		content.ClearCache();
		Console.WriteLine("Cache cleared, " + content.GetContentList().Count() + " items listed");

		var purchases = SdkEditor.GetInAppPurchaseManager();
		var listener = new Listener();
		Report("Purchases init", Run(purchases.Init("demo public key", listener)));
		foreach (var product in purchases.GetProducts()) {
			Console.Write(product);
		}
		// Each product goes through the dialog, and the next loop offers the bought
		// non-consumables again; the purchase tests expect such a second purchase to fail as
		// already purchased.
		foreach (var product in purchases.GetProducts()) {
			Purchase(purchases, product);
		}
		foreach (var product in purchases.GetPurchasedNonConsumables()) {
			Purchase(purchases, product);
		}
		purchases.RestorePurchases(listener);
		while (!listener.Restored) Frame();

		var push = SdkEditor.GetPushManager();
		Report("Push init", Run(push.Init("demo sender", listener)));
		Report("Push subscribe news", Run(push.Subscribe("news")));
		Report("Push unsubscribe news", Run(push.Unsubscribe("news")));

		SdkUtilsStandalone.OpenFacebookPage("fenlenix");
	}

	private static void Purchase(IInAppPurchaseManager purchases, IProduct product) {
		Console.WriteLine("Launching the purchase flow for " + product.Identifier + " (type Buy or Cancel)");
		// The flow opens a dialog whose OnGUI makes Frame wait for a typed caption; frames are
		// turned until the manager reports that no flow is in progress.
		purchases.LaunchPurchaseFlow(product);
		while (purchases.PurchaseInProgress) Frame();
	}

	private static void Download(IContent item) {
		var job = "Download " + item.Identifier;
		switch (item.Type) {
			case ContentType.Text: Show(job, item.DownloadAsText()); break;
			case ContentType.Binary: Show(job, item.DownloadAsBinary()); break;
			case ContentType.Texture: Show(job, item.DownloadAsTexture()); break;
			default: Show(job, item.DownloadAsBundle()); break;
		}
	}

	private static void Read(IContent item) {
		var job = "Read " + item.Identifier + " from the cache";
		switch (item.Type) {
			case ContentType.Text: Show(job, item.ReadTextFromCache()); break;
			case ContentType.Binary: Show(job, item.ReadBinaryFromCache()); break;
			case ContentType.Texture: Show(job, item.ReadTextureFromCache()); break;
			default: Show(job, item.ReadBundleFromCache()); break;
		}
	}

	/// <summary>
	/// Progress is printed only when the task object also implements IProgressTask, which the
	/// download calls declare and the cache reads do not.
	/// </summary>
	private static void Show<T>(string job, ITask<T> task) {
		Run(task);
		var progress = task as IProgressTask<T>;
		Console.WriteLine(job + ": " + (task.IsSuccessful ? Describe(task.Result) : "failed: " + task.Error)
			+ (progress == null ? "" : ", progress " + progress.Progress));
	}

	/// <summary>
	/// Readers are disposed once they are described; a null result falls to the default case,
	/// because a type pattern never matches null.
	/// </summary>
	private static string Describe(object result) {
		switch (result) {
			case StreamReader text: using (text) return "text \"" + text.ReadToEnd().Trim() + "\"";
			case BinaryReader binary: using (binary) return "binary of " + binary.BaseStream.Length + " bytes";
			case Texture2D texture: return "texture of " + texture.LoadedBytes.Length + " bytes";
			case AssetBundle bundle: return "bundle of " + bundle.LoadedBytes.Length + " bytes";
			default: return "nothing";
		}
	}

	private static void Report(string job, ITask task) {
		Console.WriteLine(job + ": " + (task.IsSuccessful ? "done" : "failed: " + task.Error));
	}

	/// <summary>
	/// Returns the task it was given so that a caller can pass it straight to Report; it does not
	/// return while the task stays unfinished.
	/// </summary>
	private static ITask Run(ITask task) {
		while (!task.IsFinished) {
			Frame();
			Thread.Sleep(10);
		}
		return task;
	}

	/// <summary>
	/// One frame of the engine: Start once, then Update, on every live behaviour; a behaviour with
	/// OnGUI draws, the line typed on standard input presses a button, and it draws again.
	/// </summary>
	private static void Frame() {
		// FindObjectsOfType returns a copy of the live list, so a behaviour added during this
		// frame, such as one made by an action run in Update, first runs on the next frame.
		foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
			if (Started.Add(behaviour)) Call(behaviour, "Start");
			Call(behaviour, "Update");
			// The first OnGUI prints the captions so the user can read them; the typed line is
			// then stored, and the second OnGUI is the call in which the Button with that caption
			// returns true.
			if (Call(behaviour, "OnGUI")) {
				var line = Console.ReadLine();
				if (line == null) throw new EndOfStreamException("No button pressed: standard input has ended");
				GUI.PressedButton = line.Trim();
				Call(behaviour, "OnGUI");
			}
		}
	}

	/// <summary>
	/// Looks the message up by name among public and non-public instance methods, invokes it with
	/// no arguments and tells the caller whether it exists.
	/// </summary>
	private static bool Call(MonoBehaviour behaviour, string message) {
		var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (method != null) method.Invoke(behaviour, null);
		return method != null;
	}

	/// <summary>
	/// One object serves as the purchase, restore and push listener; Main's restore loop polls
	/// Restored.
	/// </summary>
	private class Listener : IPurchaseListener, IRestorePurchaseListener, IPushNotificationListener {
		public bool Restored { get; private set; }

		public void OnPurchaseSucceeded(IProduct product, IPurchase purchase) {
			Console.WriteLine("Purchase succeeded: " + product.Identifier + ", order " + purchase.OrderId + ", "
				+ purchase.Price + " " + purchase.Currency);
		}

		public void OnPurchaseFailed(IProduct product, string error) {
			Console.WriteLine("Purchase failed: " + product.Identifier + ": " + error);
		}

		public void OnPurchaseCancelled(IProduct product) {
			Console.WriteLine("Purchase cancelled: " + product.Identifier);
		}

		public void OnRestoreFinishedSuccessfully() {
			Restored = true;
			Console.WriteLine("Restore finished");
		}
	}
}
