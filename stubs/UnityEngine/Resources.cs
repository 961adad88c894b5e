// Stand-in for Unity's Resources: loads the files under src/Resources, which the
// build copies next to the program. Text files come back as TextAsset, prefabs
// (see Prefab.cs) as GameObject templates; a path with no file is an image that
// this tree lacks, and comes back as a blank texture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".html", ".css", ".bytes" };
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (!loaded.TryGetValue(path, out asset))
			{
				asset = Read(path);
				loaded[path] = asset;
			}
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		static Object Read(string path)
		{
			string name = Path.GetFileName(path);
			string prefab = Path.Combine(Root, path + ".prefab");
			if (File.Exists(prefab))
			{
				return Prefab.Read(File.ReadAllText(prefab));
			}
			foreach (string ext in TextExtensions)
			{
				string file = Path.Combine(Root, path + ext);
				if (File.Exists(file))
				{
					return new TextAsset { name = name, text = File.ReadAllText(file) };
				}
			}
			return new Texture2D(2, 2) { name = name };
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.Objects())
			{
				found.AddRange(go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
			}
			Array result = Array.CreateInstance(type, found.Count);
			Array.Copy(found.ToArray(), result, found.Count);
			return (Object[])result;
		}
	}
}
