// Stand-in for the Google Play Games plug-in's PlayGamesPlatform. On the device Activate makes it the
// platform behind UnityEngine.Social; there is no Play Games here, so Social stays on the engine
// stand-in's local sign-in and leaderboards, and Activate changes nothing.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled { get; set; }

		public static void Activate()
		{
		}
	}
}
