/*
 * Builds a product from one JSON object, reading id, title, the consumable flag and the optional
 * description and content. Price is fixed at 1.0, and the currency comes from the current
 * culture's region. ToString writes every field on its own line for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

namespace FenleNix.Default.IAP {
	public class Product : FenleNix.IAP.IProduct
	{
		public string Identifier { get; private set; }
		public string Title { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// Formats Price as currency in the current culture; for example, 1.0 shows as $1.00 under
		/// en-US.
		/// </summary>
		public string LocalPrice { get { return Price.ToString("C"); } }
		public bool IsConsumable { get; private set; }
		public string Currency { get; private set; }
		public float Price { get; private set; }
		public IDictionary<string,string> Content { get; private set; }

		public static Product CreateFromJson(IDictionary<string,object> json) {
			Log.D("Current culture: " + CultureInfo.CurrentCulture.LCID);
			// A neutral culture such as "en" has no region, so its specific culture's is used.
			int regionId = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name).LCID;
			// When the current culture resolves to the invariant culture, which has no region,
			// en-US is used and Currency becomes USD. A culture such as fr-FR gives EUR.
			if(regionId == CultureInfo.InvariantCulture.LCID) regionId = CultureInfo.CreateSpecificCulture("en-US").LCID;
			RegionInfo regionInfo = new RegionInfo(regionId);
			// The consumable flag is true only for the text "true" in any letter case. The keys
			// id, title and consumable must be present, or the indexer throws.
			var result = new Product () {
				Identifier = json["id"].ToString(),
				Title = json["title"].ToString(),
				IsConsumable = json["consumable"].ToString().Equals ("true", StringComparison.OrdinalIgnoreCase),
				Currency = regionInfo.ISOCurrencySymbol,
				Price = 1.0f,
				Content = ParseContent(json)
			};
			if (json.ContainsKey("description"))
				result.Description = json["description"].ToString();
			return result;
		}

		public override string ToString() {
			var builder = new System.Text.StringBuilder();
			builder.Append("Identifier:").AppendLine(Identifier)
				.Append("Title:").AppendLine(Title)
				.Append("Description:").AppendLine(Description)
				.Append("IsConsumable:").AppendLine(IsConsumable.ToString())
				.Append("LocalPrice:").AppendLine(LocalPrice)
				.Append("Content:").AppendLine(ContentToString());
			return builder.ToString();
		}

		private string ContentToString() {
			if (Content == null) return null;
			var builder = new StringBuilder();
			builder.Append("{ ");
			// Aggregate throws on an empty sequence, so an empty map is printed as just the
			// braces.
			if (Content.Count > 0)
				builder.Append(Content.Select(p => p.Key + ":" + p.Value).Aggregate((a, b) => a + ", " + b));
			builder.Append(" }");
			return builder.ToString();
		}

		private static IDictionary<string,string> ParseContent(IDictionary<string,object> json) {
			// Content is null rather than empty when the key is absent or is not a JSON object.
			// Its values are converted to strings with ToString.
			if (!json.ContainsKey("content")) return null;
			var dict = json["content"] as IDictionary<string,object>;
			if (dict == null) return null;
			var result = new Dictionary<string,string>();
			foreach (var pair in dict) {
				result.Add(pair.Key, pair.Value.ToString());
			}
			return result;
		}
	}
}
