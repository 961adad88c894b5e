// Stand-in for LitJSON's JsonMapper: reading and writing JSON through System.Text.Json.
// Like LitJSON it maps the public fields and properties of a type.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LitJson
{
	public static class JsonMapper
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static JsonData ToObject(string json)
		{
			return JsonData.Wrap(JsonNode.Parse(json));
		}

		public static T ToObject<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, options);
		}

		public static string ToJson(object obj)
		{
			JsonData data = obj as JsonData;
			return data != null ? data.node.ToJsonString() : JsonSerializer.Serialize(obj, options);
		}
	}
}
