using System;
using System.Linq;
using NetworkLib;
using UnityEngine;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
using Xunit;

namespace AG06.Tests
{
	// the team game as the host loads it: its scene, whose matching makes this player the host
	// of the stand-in peer
	public class TeamTests : IDisposable
	{
		public TeamTests()
		{
			Given.Boot();
			Scenes.Register();
		}

		/// <summary>
		/// a field initializer runs before the constructor body, so this holds MyplayerData from
		/// before Boot
		/// </summary>
		PlayerData save = SceneManager.MyplayerData;

		// the game leaves the matching as the team scene does when it is not connected
		public void Dispose()
		{
			// the matching is cleared before the network disconnects
			MatchingManager.manager.ClearMatching(true);
			NetworkManager.MainNetwork.Disconnect();
			SceneManager.MyplayerData = save;
			Application.LoadLevel("empty");
			Engine.Step();
		}

		// the team game for a new player, as soon as its player stands
		static NetworkGameManagerTeam Play()
		{
			SceneManager.MyplayerData = new PlayerData();
			SceneManager.LoadScene(Scene.Game_Network_Team, "Game_Network_Team", AG06Lib.stageDB["team"]);
			while (NetworkManager.GetMySelf() == null)
			{
				Engine.Step();
			}
			return NetworkGameManagerTeam.manager;
		}

		[Fact]
		public void TheHostPlaysTwoAgainstTwoWithNPCsAndLosesWhenItsTeamHasNoLivesLeft()
		{
			NetworkGameManagerTeam manager = Play();
			Assert.True(NetworkManager.MainNetwork.IsHost);
			Assert.Equal("teamA", NetworkManager.GetMySelf().tag);
			// 3 NPCs with this player make 2 per team
			Assert.Equal(3, NetworkManager.GetEnemyUnits().Count());
			string[] tags = NetworkManager.GetPlayerUnits().Select(p => p.tag).Concat(NetworkManager.GetEnemyUnits().Select(e => e.tag)).ToArray();
			Assert.Equal(2, tags.Count(t => t == "teamA"));
			Assert.Equal(2, tags.Count(t => t == "teamB"));

			// a player's death costs its team 10 of its 20 lives; the player comes back after 5 s
			NetworkManager.GetPlayerUnits().Single().damage(1000000, Vector3.zero, "teamB");
			// 300 frames cover the 5 s respawn; two deaths take all 20 lives
			Given.Frames(300);
			NetworkManager.GetPlayerUnits().Single().damage(1000000, Vector3.zero, "teamB");
			Given.Frames(200);
			Assert.True(manager.teamALife <= 0);
			Assert.Equal(1, SceneManager.MyplayerData.Lose);
			Assert.NotNull(Program.Find("re"));
		}

		[Fact]
		public void WhenTheTimeIsUpEvenLivesAreADraw()
		{
			NetworkGameManagerTeam manager = Play();
			// 0.05 s of game time, so the time is up within the next frames
			GameManager.ElapsedTime = 0.05f;
			Given.Frames(200);
			Assert.Equal(manager.teamALife, manager.teamBLife);
			Assert.Equal(1, SceneManager.MyplayerData.Draw);
			Assert.NotNull(Program.Find("change"));
		}
	}
}
