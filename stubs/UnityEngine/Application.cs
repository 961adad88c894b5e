// Stand-in for Unity's Application: levels load through Engine.LevelLoader at the end of the frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Application
	{
		// the scenes of the build, in order; a level not listed is added when it loads
		internal static readonly List<string> levels = new List<string>();

		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; }

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		// set by Quit: the host ends its frame loop on it (not Unity's API)
		public static bool quit { get; set; }

		public static void Quit()
		{
			quit = true;
		}
	}
}
