using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenleNix;
using Xunit;

// The tests share SdkEditor's managers, the temp cache, the content_list file and MessageQueue.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleNix.Tests {
	/// <summary>
	/// An HttpListener that answers each path with the status and body set for it, else 404, and
	/// counts the requests for each path; a path that is cut short drops the connection before
	/// the body's end.
	/// </summary>
	internal sealed class TestServer : IDisposable {
		private readonly HttpListener _listener = new HttpListener();
		private readonly Dictionary<string, Tuple<int, byte[]>> _answers = new Dictionary<string, Tuple<int, byte[]>>();
		private readonly Dictionary<string, int> _hits = new Dictionary<string, int>();
		private readonly HashSet<string> _cutShort = new HashSet<string>();

		/// <param name="host">"*" answers whatever Host a request names, as a proxy must.</param>
		public TestServer(string host = "127.0.0.1") {
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add("http://" + host + ":" + port + "/");
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Url { get; private set; }

		public void Answer(string path, string body, int status = 200) {
			Answer(path, Encoding.UTF8.GetBytes(body), status);
		}

		public void Answer(string path, byte[] body, int status = 200) {
			lock (_answers) _answers[path] = Tuple.Create(status, body);
		}

		public void CutShort(string path) {
			lock (_answers) _cutShort.Add(path);
		}

		public int Hits(string path) {
			lock (_answers) return _hits.TryGetValue(path, out var hits) ? hits : 0;
		}

		private void Serve() {
			while (true) {
				HttpListenerContext context;
				try {
					context = _listener.GetContext();
				} catch (Exception) {
					return;
				}
				var path = context.Request.Url.AbsolutePath;
				Tuple<int, byte[]> answer;
				bool cutShort;
				lock (_answers) {
					_hits[path] = Hits(path) + 1;
					_answers.TryGetValue(path, out answer);
					cutShort = _cutShort.Contains(path);
				}
				context.Response.StatusCode = answer == null ? 404 : answer.Item1;
				if (answer != null && context.Request.HttpMethod != "HEAD") {
					if (cutShort) context.Response.ContentLength64 = answer.Item2.Length + 1;
					context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
				}
				if (cutShort) context.Response.Abort(); else context.Response.Close();
			}
		}

		public void Dispose() {
			_listener.Close();
		}
	}

	internal static class Engine {
		/// <summary>
		/// Runs the engine's main loop, as far as the SDK needs it, until the task is finished.
		/// </summary>
		public static T Pump<T>(T task) where T : ITask {
			var deadline = DateTime.UtcNow.AddSeconds(30);
			while (!task.IsFinished) {
				Assert.True(DateTime.UtcNow < deadline, "the task did not finish");
				MessageQueue.Instance.Update();
				Thread.Sleep(5);
			}
			return task;
		}

		/// <summary>
		/// What the action prints to the console.
		/// </summary>
		public static string Printed(Action action) {
			var console = Console.Out;
			var printed = new StringWriter();
			Console.SetOut(printed);
			try {
				action();
			} finally {
				Console.SetOut(console);
			}
			return printed.ToString();
		}
	}
}
