/*
 * Tests the push calls and the network helpers against local listeners: push tasks finish only
 * once the main loop is pumped, and fail with "Network not available" when the network check gets
 * a 404. IsHostReachable accepts only a 200 answer, and the social page opener prints the page's
 * url.
 */
using System.Net;
using System.Threading;
using FenleNix.Default;
using FenleNix.Push;
using Xunit;

namespace FenleNix.Tests {
	public class PushAndUtilsTests {
		private static ITask[] CallPush(IPushManager push) {
			return new[] { push.Init("sender", null), push.Subscribe("news"), push.Unsubscribe("news") };
		}

		[Fact]
		public void PushCallsFinishOnTheMainLoopAndSucceedOnlyWhileTheNetworkAnswers() {
			var proxy = WebRequest.DefaultWebProxy;
			// The network check asks a fixed outside host: the proxy leads it to this listener.
			using (var network = new TestServer("*")) {
				WebRequest.DefaultWebProxy = new WebProxy(network.Url);
				try {
					network.Answer("/", "");
					var tasks = CallPush(SdkEditor.GetPushManager());
					// With no frames turned for 2.5 seconds none of the tasks finishes, so their
					// completion waits on the main loop.
					Thread.Sleep(2500);
					Assert.All(tasks, t => Assert.False(t.IsFinished));
					Assert.All(tasks, t => Assert.True(Engine.Pump(t).IsSuccessful));

					network.Answer("/", "", 404);
					Assert.All(CallPush(SdkEditor.GetPushManager()), t => Assert.Equal("Network not available", Engine.Pump(t).Error));
				} finally {
					// The process-wide proxy is restored so that other tests reach the network
					// directly.
					WebRequest.DefaultWebProxy = proxy;
				}
			}
		}

		[Fact]
		public void AHostIsReachableOnlyWhenItAnswers200() {
			var server = new TestServer();
			server.Answer("/up", "");
			Assert.True(SdkUtilsStandalone.IsHostReachable(server.Url + "up"));
			Assert.False(SdkUtilsStandalone.IsHostReachable(server.Url + "missing"));
			server.Dispose();
			Assert.False(SdkUtilsStandalone.IsHostReachable(server.Url + "up"));
		}

		[Fact]
		public void OpensTheFacebookPage() {
			Assert.Contains("https://www.facebook.com/fenlenix", Engine.Printed(() => SdkUtilsStandalone.OpenFacebookPage("fenlenix")));
		}
	}
}
