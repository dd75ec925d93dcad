/*
 * Runs blocking HTTP GET requests on the calling thread and logs each URL and status. The body is
 * returned as UTF-8 text, or for SaveResponseToFile it is streamed to disk. Query parameters
 * arrive as ready-made "key=value" strings and are joined as given, without encoding. HttpStatus
 * carries a response's code and reason text back to callers.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace FenleNix.Default {
    internal static class HttpRequestHelper {
        public static string HttpGet(string uri, params string[] parameters) {
            var response = GetResponse(uri, parameters);
            return ReadResponse(response);
        }
  
        public static string HttpGet(string uri, NameValueCollection headers, params string[] parameters) {
            var response = GetResponse(uri, headers, parameters);
            return ReadResponse(response);
        }

        /// <summary>
        /// The file is written only for 200 OK. For any other status the file is left alone and
        /// only the status is returned.
        /// </summary>
        public static HttpStatus SaveResponseToFile(string uri, string fileName) {
            using var response = GetResponse(uri);
            if (response.StatusCode == HttpStatusCode.OK) {
                SaveToFile(response, fileName);
            }
            return new HttpStatus { Code = response.StatusCode, Description = response.StatusDescription };
        }

		private static void SaveToFile(HttpWebResponse response, string fileName) {
			using(var stream = response.GetResponseStream()) {
				// The body goes to a ".part" file that replaces the previous copy only once it is
				// complete, so a cut download leaves the cached copy as it was.
				var partName = fileName + ".part";
				using(var fs = new BinaryWriter(new FileStream(partName, FileMode.Create))) {
					int bytesRead;
					var buffer = new byte[1024];
					while((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0) {
						fs.Write(buffer, 0, bytesRead);
					}
				}
				// The overwrite flag lets the finished part file replace an existing copy in one
				// move.
				File.Move(partName, fileName, true);
			}
        }

        private static HttpWebResponse GetResponse(string uri, params string[] parameters) {
            return GetResponse(uri, null, parameters);
        }
        
        private static HttpWebResponse GetResponse(string uri, NameValueCollection headers, params string[] parameters) {
		    // Without parameters the URI is used unchanged. This matters because
		    // ParametersToString reads element 0 and needs at least one entry.
		    if (parameters.Length != 0) {
                uri = uri + "?" + ParametersToString(parameters);
            }
			Log.D("URL: " + uri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = "GET";
            if (headers != null)
				request.Headers.Add(headers);
			request.Credentials = CredentialCache.DefaultCredentials;
            // The returned response is left open, so the caller is responsible for disposing it.
            var response = (HttpWebResponse)request.GetResponse();
            Log.D("Status code: " + response.StatusCode);
            Log.D("Status description: " + response.StatusDescription);
            return response;
        }

        private static string ReadResponse(HttpWebResponse response) {
            using (var stream = response.GetResponseStream()) {
                using (var memStream = new MemoryStream(1024)) {
                    int bytesRead;
                    var bytes = new byte[1024];
                    while ((bytesRead = stream.Read(bytes, 0, bytes.Length)) > 0) {
                        memStream.Write(bytes, 0, bytesRead);
                    }
                    // GetBuffer returns the whole backing array, which can be longer than the data
                    // written. Length limits decoding to the bytes actually received.
                    return Encoding.UTF8.GetString(memStream.GetBuffer(), 0, (int) memStream.Length);
                }
            }
        }

        /// <summary>
        /// For example, ["a=1", "b=2"] gives "a=1&amp;b=2".
        /// </summary>
        private static string ParametersToString(string[] parameters) {
            var res = new StringBuilder();
            res.Append(parameters[0]);
            for(var i = 1; i < parameters.Length; i++) {
                res.Append("&").Append(parameters[i]);
            }
            return res.ToString();
        }
	}

	internal class HttpStatus {
		public string Description { get; set; }
		public HttpStatusCode Code { get; set; }

		/// <summary>
		/// For example, a 404 response prints as "NotFound:Not Found".
		/// </summary>
		public override string ToString() {
			return Code + ":" + Description;
		}
	}
}
