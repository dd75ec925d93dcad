/*
 * Helpers for standalone builds: a host reachability check that sends a HEAD request with a
 * 10-second timeout, and a call that opens a Facebook page in the browser.
 */
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

using FenleNix;

namespace FenleNix.Default {
	public static class SdkUtilsStandalone {
		public static bool IsNetworkAvailable() {
			return IsHostReachable("http://google.com");
		}

		/// <summary>
		/// This blocks the calling thread. Only a 200 answer counts as reachable; a WebException,
		/// such as a timeout or an error status, gives false.
		/// </summary>
		public static bool IsHostReachable(string url) {
			var request = (HttpWebRequest) WebRequest.Create(url);
			request.Timeout = 10000;
			request.Method = "HEAD";
			try {
				using(var response = (HttpWebResponse) request.GetResponse()) {
					return response.StatusCode == HttpStatusCode.OK;
				}
			}
			catch(WebException) {
				return false;
			}
		}

		/// <summary>
		/// pageId is appended as given, without encoding.
		/// </summary>
		public static void OpenFacebookPage(string pageId) {
			Application.OpenURL("https://www.facebook.com/" + pageId);
		}
	}
}
