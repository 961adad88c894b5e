using System;
using System.IO;

namespace AG06.Tests
{
	// what the tests hand to the game: resource files, and the log it writes
	static class Given
	{
		// writes a file where Resources.Load finds it (Resources/<path><ext> next to the program)
		public static string Resource(string path, string ext, string text)
		{
			// Under AppContext.BaseDirectory, so it follows the test output folder; the path goes
			// back without ext, as Resources.Load takes it.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return path;
		}

		// the game booted as its first scene boots it, on a 1600x1200 screen and a save of its own
		public static void Boot()
		{
			// Boot runs only once: while a manager exists, later calls keep that screen and save
			// folder.
			if (SceneManager.manager == null)
			{
				UnityEngine.Screen.SetResolution(1600, 1200, true);
				UnityEngine.PlayerPrefs.Folder = Path.Combine(Path.GetTempPath(), "ag06-tests-" + Guid.NewGuid());
				new UnityEngine.GameObject("SceneManager").AddComponent<SceneManager>();
			}
		}

		// runs that many frames
		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				UnityEngine.Engine.Step();
			}
		}

		// the lower-left UV, in 0..1 of the sprite texture, that a sprite shows for this layout rect
		public static UnityEngine.Vector2 Uv(UnityEngine.Rect rect)
		{
			float size = X2D.DSpriteManager.SpriteController.TextureSize;
			// The y is flipped, as layout rects count from the top. With a size of 1024, rect (0,
			// 0, 64, 64) gives (0, 0.9375).
			return new UnityEngine.Vector2(rect.x / size, 1 - (rect.y + rect.height) / size);
		}

		// runs the action and returns what it logged through UnityEngine.Debug
		public static string Log(Action action)
		{
			TextWriter error = Console.Error;
			StringWriter log = new StringWriter();
			// The log is captured through Console.Error; an exception from the action still
			// propagates, and its log is lost.
			Console.SetError(log);
			try
			{
				action();
			}
			finally
			{
				// Restored even when the action throws, so later output is not swallowed.
				Console.SetError(error);
			}
			return log.ToString();
		}
	}
}
