// Stand-in for Unity's Social API as the game calls it: the sign-in and the leaderboards of the
// platform behind it (Google Play Games on the device). There is no such service here: like Unity's
// own local platform, the sign-in succeeds at once on this machine, and Social.scores (not Unity's
// API) keeps each leaderboard's reported scores for this run. The leaderboard UI shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		// the reported scores by leaderboard ID
		public static readonly Dictionary<string, List<long>> scores = new Dictionary<string, List<long>>();

		public static LocalUser localUser { get; } = new LocalUser();

		// a score counts only for a signed-in user
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (localUser.authenticated)
			{
				if (!scores.ContainsKey(board))
				{
					scores[board] = new List<long>();
				}
				scores[board].Add(score);
			}
			callback(localUser.authenticated);
		}

		public static void ShowLeaderboardUI()
		{
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser
	{
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback(true);
		}
	}
}
