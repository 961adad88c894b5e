using System;
using System.IO;
using UnityEngine;

namespace AG06.Tests
{
	// what the tests hand to the game: resource files, and the log it writes
	static class Given
	{
		// writes a file where Resources.Load finds it (Resources/<path><ext> next to the program)
		public static string Resource(string path, string ext, string text)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return path;
		}

		// the game's screen, once and for all scenes: a 1600x1200 screen (the 800x480 base screen
		// doubles, with 120 px bands above and below), ScreenUtil and the GUI
		public static void Screen()
		{
			if (ScreenUtil.instance == null)
			{
				UnityEngine.Screen.SetResolution(1600, 1200, true);
				GameObject go = new GameObject("screen");
				UnityEngine.Object.DontDestroyOnLoad(go);
				go.AddComponent<ScreenUtil>();
				ScreenUtil.DScreenInit();
			}
		}

		// runs the action and returns what it logged through UnityEngine.Debug
		public static string Log(Action action)
		{
			TextWriter error = Console.Error;
			StringWriter log = new StringWriter();
			Console.SetError(log);
			try
			{
				action();
			}
			finally
			{
				Console.SetError(error);
			}
			return log.ToString();
		}
	}
}
