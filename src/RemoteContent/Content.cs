/*
 * Represents one remote resource described by the server's JSON. It maps that resource to a file
 * under a temp-folder cache and tells whether the cached file is current. It starts download
 * tasks, which receive the server's update time, or opens the cached file directly. Binary and
 * text reads finish at once, while texture and bundle reads go through WwwAsyncLoader.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using FenleNix.Impl;
using FenleNix.RemoteContent;
using UnityEngine;

namespace FenleNix.Default.RemoteContent {
    internal class Content : IContent {
        public string Identifier { get; private set; }
        public ContentType Type { get; private set; }
        public DateTime Updated { get; private set; }
        public long Size { get; private set; }
        public string Url { get; private set; }

        /// <summary>
        /// For example, with Updated at 10:00 UTC, a file written at 10:05 UTC counts as current
        /// and one written at 09:59 does not.
        /// </summary>
        public bool LatestInCache {
            get {
                if (!File.Exists(FilePath)) {
                    return false;
                }
                // Updated is UTC, so the file's write time is read in UTC too.
                return File.GetLastWriteTimeUtc(FilePath) >= Updated;
            }
        }

        public static string CacheDir {
            // The cache folder sits under the system temp folder and is worked out once per
            // process.
            get { return _cacheDir ?? (_cacheDir = Path.Combine(Path.GetTempPath(), "remote_content")); }
        }

        /// <summary>
        /// Identifier is joined to the cache folder, and the result must resolve inside that
        /// folder. An identifier such as "../x", or an absolute path that Combine returns
        /// unchanged, throws instead. The separator added to baseDir stops a sibling folder like
        /// "remote_content2" from passing the prefix check. LatestInCache, ToString and every read
        /// and download reach this check.
        /// </summary>
        public string FilePath {
            get {
                var path = Path.Combine(CacheDir, Identifier);
                var baseDir = Path.GetFullPath(CacheDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                              + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal)) {
                    throw new InvalidOperationException("Content identifier does not name a file inside the cache directory: " + Identifier);
                }
                return path;
            }
        }

        /// <summary>
        /// Required keys are updated_at, title, type, size and attachment.url. A missing key, a bad
        /// number or date, or a null dictionary throws.
        /// </summary>
        public static IContent FromJson(System.Collections.Generic.IDictionary<string, object> json) {
            // A time without a UTC marker or offset is read as UTC, e.g. "10:00" stays 10:00; one
            // with a marker or offset is converted to UTC.
            var updated = DateTime.Parse(json["updated_at"].ToString(), null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            var content = new Content {
                Identifier = json["title"].ToString(),
                Type = ContentHelper.ParseContentType(json["type"].ToString()),
                Size = long.Parse(json["size"].ToString()),
                Updated = updated
            };
            // If attachment is not a JSON object, the cast throws.
            var attachment = (System.Collections.Generic.IDictionary<string, object>) json["attachment"];
            content.Url = attachment["url"].ToString();
            return content;
        }

        public override string ToString() {
            var builder = new StringBuilder();
            builder.AppendLine("Identifier: " + Identifier);
            builder.AppendLine("Type: " + Type);
            builder.AppendLine("Updated: " + Updated);
            builder.AppendLine("Size: " + Size);
            builder.AppendLine("Cached: " + LatestInCache);
            builder.AppendLine("Url: " + Url);
            return builder.ToString();
        }

        /// <summary>
        /// Every Download method passes Updated as the server time stamp and starts the task before
        /// returning it.
        /// </summary>
        public IProgressTask<Texture2D> DownloadAsTexture() {
            var task = new DownloadTextureTask(this, Updated);
            task.Start();
            return task;
        }

        public IProgressTask<BinaryReader> DownloadAsBinary() {
            var task = new DownloadBinaryTask(this, Updated);
            task.Start();
            return task;
        }

        public IProgressTask<StreamReader> DownloadAsText() {
            var task = new DownloadTextTask(this, Updated);
            task.Start();
            return task;
        }

        public IProgressTask<AssetBundle> DownloadAsBundle() {
            var task = new DownloadBundleTask(this, Updated);
            task.Start();
            return task;
        }

        public ITask<Texture2D> ReadTextureFromCache() {
            var task = new BasicTask<Texture2D>();
            // Unlike the binary and text reads, this path does not check that the file exists and
            // leaves a missing file to the loader.
            task.Action = () => WwwAsyncLoader.LoadFile(Path.GetFullPath(FilePath), task);
            task.Start();
            return task;
        }

        /// <summary>
        /// Any IOException when opening, including a file removed after the check, fails the task.
        /// On success the caller owns the reader and must close it.
        /// </summary>
        public ITask<BinaryReader> ReadBinaryFromCache() {
            var task = new BasicTask<BinaryReader>();
            if (!File.Exists(FilePath)) {
                task.Finish(false, "File not found");
            } else {
                try {
                    var res = new BinaryReader(new FileStream(FilePath, FileMode.Open, FileAccess.Read));
                    task.FinishSuccessfully(res);
                } catch (IOException ex) {
                    Log.E("Can't load file " + FilePath, ex);
                    task.Finish(false, ex.Message);
                }
            }
            return task;
        }

        public ITask<StreamReader> ReadTextFromCache() {
            var task = new BasicTask<StreamReader>();
            if (!File.Exists(FilePath)) {
                task.Finish(false, "File not found");
            } else {
                try {
                    var res = new StreamReader(new FileStream(FilePath, FileMode.Open, FileAccess.Read));
                    task.FinishSuccessfully(res);
                } catch (IOException ex) {
                    Log.E("Can't load file " + FilePath, ex);
                    task.Finish(false, ex.Message);
                }
            }
            return task;
        }

        public ITask<AssetBundle> ReadBundleFromCache() {
            var task = new BasicTask<AssetBundle>();
            task.Action = () => WwwAsyncLoader.LoadFile(Path.GetFullPath(FilePath), task);
            task.Start();
            return task;
        }

        private static string _cacheDir;
    }
}
