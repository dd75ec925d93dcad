/*
 * Loads the downloaded file as a Texture2D by posting WwwAsyncLoader.LoadFile with the absolute
 * path and this task. This class never calls Finish itself.
 */
using FenleNix.Impl;
using System.IO;

namespace FenleNix.Default.RemoteContent {
	internal class DownloadTextureTask : DownloadResourceTask<UnityEngine.Texture2D> {
		public DownloadTextureTask(Content content, System.DateTime serverTimeStamp)
			: base(content, serverTimeStamp) {
		}

		protected override void ConvertFileToResource() {
			MessageQueue.Instance.PostAction(() => WwwAsyncLoader.LoadFile(Path.GetFullPath(_content.FilePath), this));
		}
	}
}
