using System;
using UnityEngine;

namespace FenleNix.Impl {
	internal class FailedTask : BasicTask {
		public FailedTask(string error) {
			Finish(false, error);
		}
	}

	/// <summary>
	/// Loads a local file through WWW without blocking the main loop: isDone is looked at again
	/// on each frame through MessageQueue until the load is done.
	/// </summary>
	internal static class WwwAsyncLoader {
		public static void LoadFile(string fullPath, BasicTask<Texture2D> task) {
			WaitForLoad(new WWW("file://" + fullPath), task, www => www.texture);
		}

		public static void LoadFile(string fullPath, BasicTask<AssetBundle> task) {
			WaitForLoad(new WWW("file://" + fullPath), task, www => www.assetBundle);
		}

		private static void WaitForLoad<T>(WWW www, BasicTask<T> task, Func<WWW, T> result) {
			if (!www.isDone) {
				MessageQueue.Instance.PostAction(() => WaitForLoad(www, task, result));
			} else if (www.error != null) {
				task.Finish(false, www.error);
			} else {
				task.FinishSuccessfully(result(www));
			}
		}
	}
}
