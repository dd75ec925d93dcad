/*
 * Downloads a content file on a pool thread unless the cached copy is current, then leaves turning
 * the file into a resource to the subclass. Failures and results reach the task through
 * MessageQueue, while progress callbacks fire on the pool thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace FenleNix.Default.RemoteContent
{
	internal abstract class DownloadResourceTask<T> : BasicTask<T>, IProgressTask<T> where T : class
	{
		private Action<IProgressTask<T>> _progressChangedEvent;

		protected Content _content;

		private DateTime _serverTimeStamp;

		public float Progress { get; private set; }

		protected DownloadResourceTask(Content content, DateTime serverTimeStamp)
		{
			_content = content;
			_serverTimeStamp = serverTimeStamp;
			// The task's action only queues DownloadAsync, so the download never blocks whoever
			// runs it.
			Action = () => ThreadPool.QueueUserWorkItem(DownloadAsync);
		}

		public IProgressTask<T> NotifyProgressChanged(Action<IProgressTask<T>> callback)
		{
			_progressChangedEvent += callback;
			return this;
		}

		private void DownloadAsync(object state)
		{
			if (!_content.LatestInCache)
			{
				try
				{
					var status = HttpRequestHelper.SaveResponseToFile(_content.Url, _content.FilePath);
					if (status.Code != HttpStatusCode.OK)
					{
						MessageQueue.Instance.PostAction(() => Finish(false, "Error downloading file from server. Server response: " + status));
						return;
					}

					// No partial progress is reported: Progress goes from 0 to 1 once the whole
					// file is saved.
					Progress = 1f;
					FireProgressChanged();

					File.SetLastWriteTime(_content.FilePath, _serverTimeStamp);
				}
				catch (Exception e)
				{
					Log.E("Can't download content file: " + _content.Identifier, e);
					MessageQueue.Instance.PostAction(() => Finish(false, e.Message));
					return;
				}
			}
			// This runs on the pool thread for both freshly downloaded and cached files, so
			// subclasses must post their own Finish.
			ConvertFileToResource();
		}

		private void FireProgressChanged()
		{
			var handler = _progressChangedEvent;
			if (handler != null) handler(this);
		}

		protected abstract void ConvertFileToResource();
	}
}
