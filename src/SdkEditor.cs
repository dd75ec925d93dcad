/*
 * Editor entry point that writes the app id and server URL into Config. It hands out one lazily
 * created instance each of the content, purchase and push managers.
 */
using System.Security.Policy;
using FenleNix;
using UnityEngine;
using FenleNix.Default.IAP;
using FenleNix.Default.RemoteContent;
using FenleNix.IAP;
using FenleNix.Push;
using FenleNix.RemoteContent;

namespace FenleNix.Default {
	// Only for testing
	public class SdkEditor {
		public static float Timeout { get; set; }

		/// <summary>
		/// Call this before requesting content. Passing a null url makes Config fall back to its
		/// built-in default.
		/// </summary>
		public static void SetAppId(string appId, string url) {
			Log.D("SdkEditor initialized");
			Config.AppId = appId;
			Config.MainUrl = url;
		}

		public static IContentManager GetContentManager() {
			return _contentManager ?? (_contentManager = new ContentManagerEditor());
		}

		public static IInAppPurchaseManager GetInAppPurchaseManager() {
			return _inAppManager ?? (_inAppManager = new InAppPurchaseManagerStub());
		}

		public static IPushManager GetPushManager() {
			return _pushManager ?? (_pushManager = new PushManagerStub());
		}

		private static IContentManager _contentManager;
		private static IInAppPurchaseManager _inAppManager;
		private static IPushManager _pushManager;
	}
}
