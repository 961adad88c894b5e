// Stand-in for LitJSON's JsonData (the public LitJSON library, which the registry here does not
// serve): a parsed JSON value with only the members the scripts call. System.Text.Json holds it.
using System.Collections;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LitJson
{
	// an object enumerates as an IDictionary of DictionaryEntry (string key, JsonData value)
	public class JsonData : DictionaryBase
	{
		internal readonly JsonNode node;

		internal JsonData(JsonNode node)
		{
			this.node = node;
			if (IsObject)
			{
				foreach (var pair in node.AsObject())
				{
					Dictionary.Add(pair.Key, Wrap(pair.Value));
				}
			}
		}

		// JSON null is a null JsonData, as in LitJSON
		internal static JsonData Wrap(JsonNode node)
		{
			return node == null ? null : new JsonData(node);
		}

		public bool IsObject { get { return node is JsonObject; } }

		public bool IsArray { get { return node is JsonArray; } }

		// the elements of an array, or the entries of an object
		public new int Count { get { return IsArray ? node.AsArray().Count : base.Count; } }

		public JsonData this[int index] { get { return Wrap(node.AsArray()[index]); } }

		// a string gives its text, any other value its JSON
		public override string ToString()
		{
			// Objects and arrays give their JSON here, whereas LitJSON gives "JsonData object" or
			// "JsonData array".
			return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}
	}
}
