/*
 * Supplies the final step of two downloads once the file is in the cache. One opens the file as a
 * BinaryReader. The other passes the file path to WwwAsyncLoader to load as an AssetBundle.
 * Results and failures are reported through MessageQueue.
 */
using System;
using System.IO;
using FenleNix.Impl;
using UnityEngine;

namespace FenleNix.Default.RemoteContent {
    internal class DownloadBinaryTask : DownloadResourceTask<BinaryReader> {
        public DownloadBinaryTask(Content content, DateTime serverTimeStamp) : base(content, serverTimeStamp) {
        }

        /// <summary>
        /// Only the result is posted through the queue; the file itself is opened on the calling
        /// thread. The reader passed to FinishSuccessfully is owned by whoever takes the result.
        /// </summary>
        protected override void ConvertFileToResource() {
            BinaryReader reader;
            try {
                reader = new BinaryReader(new FileStream(_content.FilePath, FileMode.Open, FileAccess.Read));
            } catch (IOException ex) {
                MessageQueue.Instance.PostAction(() => Finish(false, "Can't load file: " + ex));
                return;
            }
            MessageQueue.Instance.PostAction(() => FinishSuccessfully(reader));
        }
    }

    internal class DownloadBundleTask : DownloadResourceTask<AssetBundle> {
        public DownloadBundleTask(Content content, DateTime serverTimeStamp) : base(content, serverTimeStamp) {
        }

        protected override void ConvertFileToResource() {
            // The whole loader call is queued, and it gets the absolute path of the cached file.
            MessageQueue.Instance.PostAction(() => WwwAsyncLoader.LoadFile(Path.GetFullPath(_content.FilePath), this));
        }
    }
}
