// Stand-in for the fastJSON parser that the SDK ships as FenleNix.fastJSON, which can't be had
// here: it hands the parsing on to System.Text.Json and returns what the SDK's callers cast to.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace FenleNix.fastJSON {
	public class JSON {
		public static readonly JSON Instance = new JSON();

		/// <summary>
		/// An array gives List&lt;object&gt;, an object Dictionary&lt;string, object&gt;, a value
		/// string, long or double, bool or null; malformed text throws.
		/// </summary>
		public object Parse(string json) {
			using (var document = JsonDocument.Parse(json)) {
				return ToObject(document.RootElement);
			}
		}

		private static object ToObject(JsonElement element) {
			switch (element.ValueKind) {
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(ToObject).ToList();
				case JsonValueKind.Object:
					var result = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject()) {
						result[property.Name] = ToObject(property.Value);
					}
					return result;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long number;
					return element.TryGetInt64(out number) ? number : (object) element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
