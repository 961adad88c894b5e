// Stand-in for Unity's Screen; the host sets its size with SetResolution.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 800;
		public static int height { get; private set; } = 480;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		// 0 when the dpi is not known, as in Unity
		public static float dpi { get { return 0; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}
}
