using System;
using System.Linq;
using NetworkLib;
using UnityEngine;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.NetworkGame;
using VALRAVIO.Scenes;
using X2D;
using X2D.DSpriteManager;
using Xunit;

namespace AG06.Tests
{
	// the online modes as the host runs them: its scene table, over the booted game's main
	// network, which stands on the stand-in peer
	public class OnlineTests : IDisposable
	{
		// the host's scene table, which the unit tests replace with their arena
		public OnlineTests()
		{
			Given.Boot();
			Scenes.Register();
		}

		/// <summary>
		/// a field initializer runs before the constructor body, so this holds MyplayerData from
		/// before Boot
		/// </summary>
		PlayerData save = SceneManager.MyplayerData;

		public void Dispose()
		{
			// cleared so the next test's arena uses no manager set here
			Scenes.StageManager = null;
			SceneManager.MyplayerData = save;
			SceneManager.LoadScene(Scene.empty);
			Engine.Step();
		}

		// a stage in the table's arena with this manager, loaded as the stage select loads one,
		// for a new player; the manager as soon as the arena stands
		static T Play<T>(string stage) where T : GameManager
		{
			// the manager is named by its type name
			Scenes.StageManager = typeof(T).Name;
			SceneManager.MyplayerData = new PlayerData();
			SceneManager.LoadScene(Scene.Stage, "BG1", AG06Lib.stageDB[stage]);
			T manager = null;
			while (manager == null)
			{
				Engine.Step();
				manager = (T)UnityEngine.Object.FindObjectOfType(typeof(T));
			}
			return manager;
		}

		// the result's banner shows this image
		static bool Result(string image)
		{
			SpriteController sprites = GUIController.SpriteController;
			// the banner's current sprite is compared by its UV with the image's layout UV
			return sprites.Get("miniwin").Sprite.lowerLeftUV == Given.Uv(sprites.GetLayoutUV(image));
		}

		[Fact]
		public void CoopWavesComeUntilTheTimeIsUpAndTheRunEndsInAClear()
		{
			NetworkGameManager manager = Play<NetworkGameManager>("stage_1_2");
			// 8 s of waves: still running after 300 frames, cleared after 200 more
			manager.GameTime = 8;
			Given.Frames(300);
			Assert.NotEmpty(NetworkManager.GetEnemyUnits());
			Assert.NotEqual(0, SceneManager.MyplayerData.GetStageCheck(AG06Lib.stageDB["stage_1_2"]));

			Given.Frames(200);
			Assert.Equal(0, SceneManager.MyplayerData.GetStageCheck(AG06Lib.stageDB["stage_1_2"]));
			Assert.True(Result("miniwin"));
		}

		[Fact]
		public void InTheBossArenaThePlayerIsTheBossAndItsDeathEndsTheRunInAFailure()
		{
			Play<NetworkGameManagerBoss>("boss_nomal");
			Given.Frames(150);
			Player boss = NetworkManager.GetPlayerUnits().Single();
			Assert.Equal("boss", boss.tag);
			Assert.NotEmpty(NetworkManager.GetEnemyUnits());
			// five times a player's health, on the server and on this player's screen
			CEnemy mySelf = NetworkManager.GetMySelf();
			// 5 × 2000 = 10000; a 2000 hit leaves 8000 / 10000 = 0.8 on both copies
			Assert.Equal(5 * 2000, mySelf.maxhealth);
			boss.damage(2000, Vector3.zero, "other");
			Assert.Equal(0.8f, boss.hpPer, 3);
			Assert.Equal(0.8f, mySelf.hpPer, 3);

			boss.damage(1000000, Vector3.zero, "other");
			Given.Frames(200);
			Assert.True(Result("minilose"));
		}
	
		[Fact]
		public void TheBattleRoyalHostedOnTheStandInFillsWithNpcsAndItsEndGoesBackToEndlessAndHostsAgain()
		{
			MyNetwork main = NetworkManager.useNetwork;
			SceneManager.MyplayerData = new PlayerData();
			SceneManager.LoadScene(Scene.Game_Network_BattleRoyal);
			Given.Frames(400);
			// no room: this player hosts, and plays the endless game while the room waits
			MatchingGameManager matching = (MatchingGameManager)UnityEngine.Object.FindObjectOfType(typeof(MatchingGameManager));
			Assert.True(main.IsConnected && main.IsHost);
			Assert.NotNull(matching.GetComponent<GameManagerEndless>());

			Given.Frames(1000);
			// after the wait: this player and an NPC of its own tag in each empty place, ranked by points
			NetworkGameManagerBR br = matching.GetComponent<NetworkGameManagerBR>();
			// this player and an NPC in each of the 4 empty places make 5 entries, with 4 enemy
			// tags
			Assert.Equal(5, br.rankData.Count);
			Assert.Equal(4, NetworkManager.GetEnemyUnits().Select(e => e.tag).Distinct().Count());
			Assert.Contains(br.rankData, data => data.score > 200);
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, br.rankData.Select(data => data.rank));

			// the back button only pauses: the battle royal stays connected under the pause menu
			Program.Command(new[] { "key", "Escape" });
			Assert.True(main.IsConnected);
			Assert.NotNull(Program.Find("saikai"));

			// the host leaves the battle royal, as the garage button does: the pause menu stays open
			// with nothing left calling the battle royal's manager, then closes on the endless game
			string log = Given.Log(() =>
			{
				matching.OnGameEnd();
				Given.Frames(300);
				Program.Command(new[] { "key", "Escape" });
				Given.Frames(5);
			});
			// nothing is logged while the battle royal is left and the pause closes
			Assert.Equal("", log);
			Assert.False(main.IsConnected);
			Assert.NotNull(matching.GetComponent<GameManagerEndless>());
			// only the endless game's "enm" enemies remain
			Assert.DoesNotContain(NetworkManager.GetEnemyUnits(), e => e.tag != "enm");
			// after 800 frames this player hosts the room again
			Given.Frames(800);
			Assert.True(main.IsConnected);
		}
	}
}
