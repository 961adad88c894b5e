// Stand-in for Unity's PlayerPrefs: the values live in one file, prefs.json, written on Save,
// so a save outlives the program. Its folder is the host's setting PlayerPrefs.Folder (not
// Unity's API): "save" under the working folder unless the host or a test sets another.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string folder = "save";
		static Dictionary<string, string> values;

		public static string Folder
		{
			get { return folder; }
			set
			{
				folder = value;
				values = null;
			}
		}

		static string FilePath { get { return Path.Combine(folder, "prefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int value;
			return HasKey(key) && int.TryParse(Values[key], out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return HasKey(key) ? Values[key] : defaultValue;
		}

		public static void Save()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}
}
