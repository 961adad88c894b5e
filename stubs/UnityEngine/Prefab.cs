// Stand-in for Unity's prefab assets. A prefab is a JSON file under src/Resources
// (<path>.prefab): a GameObject with its name, tag, layer, components and children.
// A component is its class name, or an object {"type": name, field: value, ...}.
//   {"name": "doll01", "components": ["SphereCollider"], "children": [{"name": "core"}]}
// Resources.Load gives the prefab as an inactive template; Instantiate copies it into the scene.
// A renderer comes with a blank material.
using System;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	static class Prefab
	{
		internal static GameObject Read(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Build(doc.RootElement, null);
			}
		}

		static GameObject Build(JsonElement e, Transform parent)
		{
			GameObject go = new GameObject(Text(e, "name", "GameObject"), true);
			go.tag = Text(e, "tag", go.tag);
			JsonElement v;
			if (e.TryGetProperty("layer", out v))
			{
				go.layer = v.GetInt32();
			}
			if (e.TryGetProperty("active", out v))
			{
				go.SetActiveRaw(v.GetBoolean());
			}
			go.transform.SetParentRaw(parent);
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement c in v.EnumerateArray())
				{
					AddComponent(go, c);
				}
			}
			if (e.TryGetProperty("children", out v))
			{
				foreach (JsonElement child in v.EnumerateArray())
				{
					Build(child, go.transform);
				}
			}
			return go;
		}

		static void AddComponent(GameObject go, JsonElement e)
		{
			string typeName = e.ValueKind == JsonValueKind.String ? e.GetString() : Text(e, "type", null);
			Component c = go.AddComponent(typeName);
			if (c is Renderer)
			{
				// the renderer's material asset: blank, as the art is
				((Renderer)c).material = new Material(Shader.Find("Diffuse")) { name = "placeholder" };
			}
			if (c == null || e.ValueKind != JsonValueKind.Object)
			{
				return;
			}
			foreach (JsonProperty p in e.EnumerateObject())
			{
				FieldInfo f = c.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					f.SetValue(c, p.Value.Deserialize(f.FieldType, new JsonSerializerOptions { IncludeFields = true }));
				}
			}
		}

		static string Text(JsonElement e, string name, string fallback)
		{
			JsonElement v;
			return e.TryGetProperty(name, out v) ? v.GetString() : fallback;
		}
	}
}
