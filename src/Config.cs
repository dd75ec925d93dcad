namespace FenleNix.Default {
	public static class Config {
		/// <summary>
		/// Null means "use the default"; assigning null later restores the default URL.
		/// </summary>
		private static string _mainUrl = null;

		public static string MainUrl {
			get { return _mainUrl ?? "http://api-mobile.example/"; }
			set { _mainUrl = value; }
		}

		public static string AppId { get; set; }

		/// <summary>
		/// MainUrl may end in a slash; it is joined to the path with one slash.
		/// </summary>
		public static string InAppListUrl {
			get { return string.Format("{0}/api/apps/{1}/products", MainUrl.TrimEnd('/'), AppId); }
		}

		public static string RemoteContentUrl {
			get { return string.Format("{0}/aps/{1}/remote_resources", MainUrl.TrimEnd('/'), AppId); }
		}
	}
}
