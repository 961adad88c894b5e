/*
 * Checks the game's data and saved state. It covers stage and enemy definitions against their
 * source hash, and PlayerData's release, stage and boss-rush rules. It sends PlayerData's byte
 * stream through the network parameter encoding and reads it back, and checks the ten-best score
 * list, a save and load through PlayerPrefs in a temporary folder, account-bound purchases, the
 * message language switch and a BGM fade. Some tests change static game state (SceneManager's
 * player data, PlayerData options, MsgLib's language, PlayerPrefs.Folder) and set it back at the
 * end, which holds only because the assembly runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib;
using Lib.Sound;
using NetworkLib;
using UnityEngine;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.Stage;
using Xunit;

namespace AG06.Tests
{
	public class DataTests
	{
		/// <summary>
		/// Turns a wave into its enemy ids, so that waves compare as plain int arrays.
		/// </summary>
		static int[] Eids(List<EnemyData> wave)
		{
			return wave.Select(e => e.eid).ToArray();
		}

		[Fact]
		public void EveryStageOfTheCodeReadsWithAllItsEnemies()
		{
			// The four special stages, then stage_<rank>_<floor> for ranks 1 to 3 and floors 1 to
			// 10: 34 names in all.
			string[] named = { "br1", "team", "boss_nomal", "boss_hard" };
			for (int rank = 1; rank <= 3; rank++)
			{
				for (int floor = 1; floor <= 10; floor++)
				{
					// Append gives a new sequence, so the array is rebuilt with one more name on
					// each pass.
					named = named.Append("stage_" + rank + "_" + floor).ToArray();
				}
			}
			Hash src = Hash.loadHashResource("data/stageDef");
			foreach (string name in named)
			{
				StageDefine stage = AG06Lib.stageDB[name];
				// Each wave is a comma-separated string of enemy names, so the expected count is
				// the number of pieces over all waves: waves "a,b" and "c" give 3. A null wave
				// entry counts as no enemies.
				string[] waves = (string[])((Hash)src[name])["wave"] ?? new string[0];
				// an enemy name missing from the enemy data is dropped without a word
				Assert.Equal(waves.Sum(w => w.Split(',').Length), stage.enemyNum);
				// A stage passes with either its own bgm or a rank_snum.
				Assert.True(stage.bgm != null || stage.rank_snum != null, name + " has no BGM");
			}
			StageDefine stage12 = AG06Lib.stageDB["stage_1_2"];
			Assert.Equal("BG1", stage12.loadScene);
			// Four waves in order; the third holds two enemies, 105 before 101.
			Assert.Equal(new[] { new[] { 103 }, new[] { 104 }, new[] { 105, 101 }, new[] { 106 } }, stage12.wave.Select(Eids));
			Assert.True(stage12.wave[3][0].isBoss);
			// Assert.Equal goes through Equals, so this needs the exact components, not the
			// tolerance of ==.
			Assert.Equal(new Vector2(-30, -18), stage12.spawnPosition[0]);
			Assert.True(AG06Lib.stageDB["boss_hard"].isBossRush);
			// boss_hard is a boss rush, but not the normal one.
			Assert.False(AG06Lib.stageDB["boss_hard"].isNomalBossRush());
			Assert.True(AG06Lib.stageDB["team"].isTeam);
			Assert.Equal(new[] { 1, 3 }, AG06Lib.stageDB["stage_1_5"].release_weapon);
			// Every enemy's model and its bullet's model must exist in modelDB; a missing one
			// fails here rather than at spawn.
			foreach (EnemyData enemy in AG06Lib.EnemyDB.Values)
			{
				Assert.True(AG06Lib.modelDB.ContainsKey(enemy.model));
				Assert.True(AG06Lib.modelDB.ContainsKey(enemy.bullet["modelid"]));
			}
		}

		[Fact]
		public void EnemyDataRules()
		{
			// no bullet key: the enemy's own id is its bullet; recoil stops the rotation sync
			EnemyData plain = EnemyData.read(new Hash { { "hp", "10" }, { "recoiler", "1" } }, "enem101");
			Assert.Equal(AG06Lib.getBulletDic(101), plain.bullet);
			Assert.False(plain.isSyncRotation);
			// With no form key, the collider is read as a circle of radius 100.
			Assert.Equal(100, plain.colrad);
			// a bullet key names the bullet and its script
			EnemyData enemy = AG06Lib.EnemyDB["enem104"];
			Assert.Equal(600, enemy.Status["hp"]);
			Assert.Equal("missile", AG06Lib.BulletScript[enemy.bullet["scriptid"]]);
			// a form makes a box collider; boss is read as a bool
			EnemyData boxed = AG06Lib.EnemyDB["enem304"];
			// A colrad of -1 marks the box collider, whose size is then in form_x.
			Assert.Equal(-1, boxed.colrad);
			Assert.Equal(120, boxed.form_x);
			Assert.True(AG06Lib.EnemyDB["enem306"].isBoss);
			Assert.Equal(200, AG06Lib.EnemyDB["enem306"].colrad);
			// a bullet handed out may be changed (trans does) without changing the master data
			AG06Lib.getBulletDic(11)["form_x"] = 5;
			Assert.False(AG06Lib.getBulletDic(11).ContainsKey("form_x"));
		}

		/// <summary>
		/// A player with something in every part the round trip reads back. SetStatus(0, 3) and
		/// SetStatus(4, 2) come back as HP 3 and Radar 2. With startChr 2, release slot 2 is
		/// character 3, which isReleaseChr(3) checks.
		/// </summary>
		static PlayerData Played()
		{
			PlayerData pd = new PlayerData { ChrNum = 2, startChr = 2, Gold = 1234, Weapon1 = 3, Win = 4, Lose = 1 };
			pd.SetStatus(0, 3);
			pd.SetStatus(4, 2);
			pd.ReleaseChr(2);
			pd.ReleaseWeapon(1, 4);
			pd.SetClearStage(AG06Lib.stageDB["stage_1_2"], 2);
			pd.setBossRush(2, 321.5f, 2);
			return pd;
		}

		[Fact]
		public void PlayerDataComesBackFromItsStream()
		{
			PlayerData pd = Played();
			// An offline network in library mode, which the decoder needs to rebuild the stream
			// objects.
			MyNetwork network = new MyNetwork(NetworkType.Library, false);

			// as GameManager sends it in the spawnPlayer RPC
			byte[] bytes = NetworkLib.Base.NetworkUtil.parametersToByteArray(new object[] { pd.getByteStream() });
			// The decoder gives an array whose first entry is the object[] of the parameters.
			object[] read = (object[])NetworkLib.Base.NetworkUtil.byteArrayToParameters(bytes, network)[0];
			PlayerData back = PlayerData.getPlayerData((MyByteStream)read[0]);

			// Equal bytes after re-encoding cover every field; the asserts below only name some of
			// them.
			Assert.Equal(pd.getByteStream().ToArray(), back.getByteStream().ToArray());
			Assert.Equal(1234, back.Gold);
			Assert.Equal(3, back.HP);
			Assert.Equal(2, back.Radar);
			Assert.True(back.isReleaseChr(3));
			Assert.True(back.isReleaseWeapon(4));
			Assert.Equal(0, back.GetStageCheck(AG06Lib.stageDB["stage_1_2"]));
			Assert.Equal(200, back.ModelID);
		}

		[Fact]
		public void PlayerProgressRules()
		{
			// ChrNum is set but startChr is not, so no first character has been chosen yet.
			PlayerData pd = new PlayerData { ChrNum = 3 };
			// the first character is free to choose; after that only it and the bought ones
			Assert.True(pd.isAvailableChr(5));
			pd.startChr = 3;
			Assert.False(pd.isAvailableChr(5));
			Assert.True(pd.isAvailableChr(3));
			// release order runs on from the first character
			Assert.Equal(new[] { 3, 4, 6, 1 }, new[] { pd.chrID(1), pd.chrID(2), pd.chrID(4), pd.chrID(5) });
			// ReleaseChr gives true only the first time; slot 2 is character 4, which the next
			// line checks.
			Assert.True(pd.ReleaseChr(2));
			Assert.False(pd.ReleaseChr(2));
			Assert.True(pd.isReleaseChr(4));
			Assert.False(pd.ReleaseWeapon(1, 2));
			Assert.True(pd.ReleaseWeapon(1, 5));
			Assert.True(pd.isReleaseWeapon(5));
			// Weapon releases belong to the character in ChrNum: weapon 5 was released while it
			// was 3, and reads as not released once it is 4.
			pd.ChrNum = 4;
			Assert.False(pd.isReleaseWeapon(5));
			// a stage counts as new once
			StageDefine stage = AG06Lib.stageDB["stage_2_4"];
			// An uncleared stage_2_4 gives 4, and a cleared one gives 0.
			Assert.Equal(4, pd.GetStageCheck(stage));
			pd.SetClearStage(stage, 1);
			Assert.Equal(0, pd.GetStageCheck(stage));
			// boss rush: the best clear time stays, and a failed wave count no longer counts after a clear
			PlayerData best = new PlayerData();
			best.setBossRush(1, 3, 4);
			best.setBossRush(1, 200f, 4);
			// pd gets two calls that best does not: a slower 250 and then 5. Its bytes still equal
			// best's, so neither call changed the stored record.
			pd = new PlayerData();
			pd.setBossRush(1, 3, 4);
			pd.setBossRush(1, 200f, 4);
			pd.setBossRush(1, 250f, 4);
			pd.setBossRush(1, 5, 4);
			Assert.Equal(best.getByteStream().ToArray(), pd.getByteStream().ToArray());
		}

		[Fact]
		public void ScoresKeepTheBestTen()
		{
			GameData data = new GameData();
			// addGameScore gives true only for a new best score: 50, then 90, but not 40 or any of
			// 10 to 19.
			Assert.True(data.addGameScore(1, 50, 3, 4));
			Assert.False(data.addGameScore(2, 40, 2, 2));
			Assert.True(data.addGameScore(3, 90, 6, 9));
			for (int i = 0; i < 10; i++)
			{
				Assert.False(data.addGameScore(4, 10 + i, 1, 1));
			}
			Assert.Equal(10, data.scores.Count);
			// 13 scores went in (90, 50, 40 and 10 to 19); only the best ten stay, sorted down, so
			// 10, 11 and 12 are dropped.
			Assert.Equal(new[] { 90, 50, 40, 19, 18, 17, 16, 15, 14, 13 }, data.scores.Select(s => s.score));
			Assert.Equal(3, data.scores[0].chr);
		}

		[Fact]
		public void SaveOutlivesTheProgram()
		{
			// A folder of its own, so the save touches neither the default "save" folder nor
			// another run's.
			string folder = Path.Combine(Path.GetTempPath(), "ag06-save-" + Guid.NewGuid());
			PlayerPrefs.Folder = folder;
			try
			{
				SceneManager.MyplayerData = Played();
				SceneManager.MyplayerDataNew.addGameScore(2, 77, 5, 6);
				PlayerData.Lang = 1;
				PlayerData.BGM = false;
				PlayerData.setBuyDress(3);
				DataManager.SaveSys();
				DataManager.Save();
				// Taken after saving: what the load must bring back.
				byte[] saved = SceneManager.MyplayerData.getByteStream().ToArray();

				// the next run
				PlayerPrefs.Folder = folder;
				// Every value is set back to its default, so only Load can restore the saved ones.
				PlayerData.Lang = 0;
				PlayerData.BGM = true;
				PlayerData.buyDress.Clear();
				SceneManager.MyplayerData = new PlayerData();
				SceneManager.MyplayerDataNew = new GameData();
				DataManager.Load();

				Assert.Equal(saved, SceneManager.MyplayerData.getByteStream().ToArray());
				Assert.Equal(77, SceneManager.MyplayerDataNew.scores[0].score);
				// Load applies the options as well as storing them: Lang 1 gives the "en"
				// messages, and BGM false mutes the music.
				Assert.Equal("en", MsgLib.langKey);
				Assert.True(SoundController.BGMMuted);
				Assert.True(SceneManager.MyplayerData.IsAvailableDress(3));

				// a reset drops the progress and keeps the options
				DataManager.ResetData();
				PlayerPrefs.Folder = folder;
				DataManager.Load();
				Assert.Equal(0, SceneManager.MyplayerData.Gold);
				Assert.Empty(SceneManager.MyplayerDataNew.scores);
				Assert.False(SceneManager.MyplayerData.IsAvailableDress(3));
				Assert.Equal(1, PlayerData.Lang);
			}
			finally
			{
				// Puts back what other tests expect: Japanese messages, music on, empty player
				// data and the "save" folder.
				PlayerData.Lang = 0;
				PlayerData.BGM = true;
				MsgLib.changeLang(0);
				SoundController.BGMMuted = false;
				SceneManager.MyplayerData = new PlayerData();
				SceneManager.MyplayerDataNew = new GameData();
				PlayerPrefs.Folder = "save";
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void PurchasesStayWithTheirAccount()
		{
			// CurrentAccount is static and is set back to null at the end.
			PlayerData.CurrentAccount = "a@example.com";
			// SetPurchase gives true only for an item not bought yet.
			Assert.True(AG06Lib.SetPurchase("chr05", true));
			Assert.False(AG06Lib.SetPurchase("chr05", true));
			PlayerData pd = new PlayerData { startChr = 1 };
			// The one "chr05" purchase makes both character 5 and character 6 available.
			Assert.True(pd.isAvailableChr(5) && pd.isAvailableChr(6));
			// a save copied to a device without that account loses the item
			AG06Lib.CheckAccountPurchase(new[] { "b@example.com" });
			Assert.False(pd.isAvailableChr(6));
			PlayerData.CurrentAccount = null;
		}

		[Fact]
		public void MessagesInBothLanguages()
		{
			// Japanese is the default language; changeLang returns the key of the language it
			// switches to.
			Assert.Equal("キャラ1", MsgLib.get("chr1"));
			Assert.Equal("en", MsgLib.changeLang(1));
			Assert.Equal("Chara 1", MsgLib.get("chr1"));
			MsgLib.changeLang(0);
		}

		[Fact]
		public void BgmFadesInAndStops()
		{
			SoundController sound = AG06Lib.sound;
			// A fade of 0.1 starts the channel at volume 0; six engine frames bring it to full.
			sound.playBGM("garage", 0.1f);
			AudioSource bgm = SoundController._bgmch.source;
			Assert.Equal("garage", SoundController._bgmch.ID);
			Assert.Equal(0f, bgm.volume);
			for (int i = 0; i < 6; i++)
			{
				Engine.Step();
			}
			Assert.Equal(1f, bgm.volume);
			// With both arguments 0, the volume drops to 0 at once.
			sound.stopBGM(0, 0);
			Assert.Equal(0f, bgm.volume);
		}
	}
}
