/*
 * Opens the downloaded file read-only and completes the task with a StreamReader over it, or fails
 * the task when opening throws an IOException.
 */
using System.IO;

namespace FenleNix.Default.RemoteContent {
	internal class DownloadTextTask : DownloadResourceTask<StreamReader> {
		public DownloadTextTask(Content content, System.DateTime serverTimeStamp)
			: base(content, serverTimeStamp) {
		}

		protected override void ConvertFileToResource() {
			StreamReader reader;
			try {
				reader = new StreamReader(new FileStream(_content.FilePath, FileMode.Open, FileAccess.Read));
			}
			catch (IOException ex) {
				MessageQueue.Instance.PostAction(()=> Finish(false, "Can't load file: " + ex));
				return;
			}
			
			MessageQueue.Instance.PostAction(() => FinishSuccessfully(reader));
		}
	}
}
