/*
 * Content manager for the editor. At construction it ensures the cache folder exists and loads the
 * content list cached from an earlier run. RequestContentList fetches the list from the server on
 * a thread-pool thread and parses the JSON array into Content objects. It saves the raw text only
 * when parsing succeeds and then replaces the in-memory list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FenleNix.Default.RemoteContent;
using FenleNix.fastJSON;
using FenleNix.RemoteContent;

namespace FenleNix.Default.RemoteContent {
    internal class ContentManagerEditor : IContentManager {
        private const string ContentListFileName = "content_list";

        /// <summary>
        /// The list is only ever replaced, never changed in place, so an enumerable returned
        /// earlier keeps its old items.
        /// </summary>
        private List<IContent> _contentList = new List<IContent>();

        public ContentManagerEditor() {
            EnsureCacheDirExist();
            // A cached list that no longer parses leaves the list empty.
            LoadCachedContentList();
        }

        public ITask<IEnumerable<IContent>> RequestContentList() {
            var task = new BasicTask<IEnumerable<IContent>>();
            // The task finishes on the thread-pool thread, not on the caller's thread.
            task.Action = () => ThreadPool.QueueUserWorkItem(RequestContentListSync, task);
            task.Start();
            return task;
        }

        public IEnumerable<IContent> GetContentList() {
            return _contentList;
        }

        public IContent GetContentById(string id) {
            return _contentList.Find(c => c.Identifier == id);
        }

        /// <summary>
        /// The cached list file lives in the temp root, not in CacheDir, so it survives this call
        /// and is loaded again by the next instance.
        /// </summary>
        public void ClearCache() {
            _contentList = new List<IContent>();
            if (Directory.Exists(Content.CacheDir)) {
                Directory.Delete(Content.CacheDir, true);
                Directory.CreateDirectory(Content.CacheDir);
            }
        }

        private void RequestContentListSync(object obj) {
            var task = (BasicTask<IEnumerable<IContent>>) obj;
            try {
                // The URL is built from Config, so SetAppId must have set the app id first.
                var responce = HttpRequestHelper.HttpGet(Config.RemoteContentUrl);
                var contentList = ParseResponce(responce);
                if (contentList == null) {
                    task.Finish(false, "Can't parse content list");
                } else {
                    // Only an answer that parsed is cached, so the next start loads a usable list.
                    SaveCachedContentList(responce);
                    _contentList = contentList;
                    task.FinishSuccessfully(_contentList);
                }
            } catch (Exception ex) {
                Log.E("Can't get content list from server", ex);
                task.Finish(false, ex.Message);
            }
        }

        private void SaveCachedContentList(string responce) {
            File.WriteAllText(Path.Combine(Path.GetTempPath(), ContentListFileName), responce);
        }

        private void LoadCachedContentList() {
            var fileName = Path.Combine(Path.GetTempPath(), ContentListFileName);
            if (!File.Exists(fileName)) {
                return;
            }
            var cachedList = File.ReadAllText(fileName);
            _contentList = ParseResponce(cachedList) ?? new List<IContent>();
        }

        /// <summary>
        /// Returns null if the text is not a JSON array or if any element fails to convert. For
        /// example, three items where one lacks "size" give null, not a list of two.
        /// </summary>
        private List<IContent> ParseResponce(string responce) {
            Log.D("Responce: " + responce);
            List<object> jsonList;
            try {
                jsonList = (List<object>) JSON.Instance.Parse(responce);
            } catch (Exception) {
                Log.E("Error parsing responce");
                return null;
            }
            // A JSON null literal parses to null and is treated as a failure.
            if (jsonList == null) {
                return null;
            }
            var list = new List<IContent>();
            foreach (var json in jsonList) {
                // A non-object element gives null, which FromJson rejects inside the try.
                var dictionary = json as System.Collections.Generic.IDictionary<string, object>;
                try {
                    var content = Content.FromJson(dictionary);
                    list.Add(content);
                } catch (Exception ex) {
                    Log.E(ex.ToString());
                    return null;
                }
            }
            return list;
        }

        private void EnsureCacheDirExist() {
            if (!Directory.Exists(Content.CacheDir)) {
                Directory.CreateDirectory(Content.CacheDir);
            }
        }
    }
}
