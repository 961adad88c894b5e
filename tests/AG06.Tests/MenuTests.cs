/*
 * Drives the menu scenes through the same text commands the host types, and checks the PlayerData,
 * PlayerPrefs, loaded level and shown objects that result. xUnit builds a new instance for each
 * test, so the constructor and Dispose run around every test. The game is booted once, and each
 * test opens its scene for a fresh player, sends clicks, ticks and mouse or key events, and often
 * leaves the scene and loads the save to see what was kept. Scores and the open scene are reset
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Sound;
using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
using X2D;
using X2D.Display;
using X2D.DSpriteManager;
using Xunit;

namespace AG06.Tests
{
	// the menu screens as the host runs them: its scene table and its typed commands
	public class MenuTests : IDisposable
	{
		// the host's scene table, which the unit tests replace with their arena
		public MenuTests()
		{
			// Boot creates the SceneManager only while none exists, so later tests reuse the game
			// and its save folder.
			Given.Boot();
			Scenes.Register();
		}

		// each test leaves no scene and no scores behind
		public void Dispose()
		{
			// Stepping once after LoadLevel gives the scene change a frame to run before the next
			// test.
			Application.LoadLevel("empty");
			Engine.Step();
			SceneManager.MyplayerDataNew = new GameData();
		}

		// the host's commands: "click ID", "tick N", "mouse X Y down|up", "key Escape"
		static void Host(params string[] lines)
		{
			foreach (string line in lines)
			{
				// A line is split on spaces into the command's words: "mouse 610 160 down" gives
				// four.
				Program.Command(line.Split(' '));
			}
		}

		// the scene opened for this player, once it has faded in
		static PlayerData Open(Scene scene, PlayerData player)
		{
			SceneManager.MyplayerData = player;
			SceneManager.LoadScene(scene);
			Host("tick 30");
			return player;
		}

		static PlayerData Player(int chr)
		{
			// The start and current character are the same, so a character is already chosen.
			return new PlayerData { startChr = chr, ChrNum = chr };
		}

		// leaving the scene (it saves), then the next run's load
		static void CloseAndLoad()
		{
			Application.LoadLevel("empty");
			Engine.Step();
			DataManager.Load();
		}

		static bool Shown(string id)
		{
			try
			{
				// Shown is false both when Find gives null and when it throws ArgumentException.
				return Program.Find(id) != null;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Collects text depth first: a child's own text, then its children's, in child order.
		/// TheRankingShowsTheSavedScoresAndGoesBack relies on this order.
		/// </summary>
		static List<string> Texts(GUIObj obj)
		{
			List<string> texts = new List<string>();
			for (int i = 0; i < obj.NumChild; i++)
			{
				TextField text = obj.GetChildAt(i) as TextField;
				if (text != null)
				{
					texts.Add(text.Text);
				}
				texts.AddRange(Texts(obj.GetChildAt(i)));
			}
			return texts;
		}

		[Fact]
		public void SelectingACharacterSavesIt()
		{
			Open(Scene.Chr, new PlayerData());
			// The player starts with no character, so this pick of character 4 sets both ChrNum
			// and startChr.
			Host("click 04");
			CloseAndLoad();

			// the first choice also becomes the start character
			Assert.Equal(4, SceneManager.MyplayerData.ChrNum);
			Assert.Equal(4, SceneManager.MyplayerData.startChr);
		}

		[Fact]
		public void PaidCharactersAndDressesStayLockedWhenTheBillingAnswersUnpaid()
		{
			// With start 2, release slot 2 is character 3, so 03 is released by play and 01 is
			// not.
			PlayerData player = Player(2);
			player.ReleaseChr(2);
			Open(Scene.Chr, player);

			// not yet released: no purchase; released by play: the purchase button
			Host("click 01");
			Assert.False(Shown("billing"));
			// Paying for character 3 is answered unpaid, which shows sup_not.
			Host("click 03", "click billing");
			Assert.True(Shown("sup_not"));
			// Character 2 is the start character, so it has no purchase button.
			Host("click sup_not", "click 02");
			Assert.False(Shown("billing"));

			// Dress 12's purchase is answered unpaid too: sup_not shows and the purchase popup
			// closes.
			Host("click dress", "click p12", "click dressBilling");
			Assert.True(Shown("sup_not"));
			Assert.False(Shown("dressBilling"));
			// the purchase popup closes without buying too
			Host("click sup_not", "click p12", "mouse 100 100 down", "mouse 100 100 up");
			Assert.False(Shown("dressBilling"));

			Assert.False(player.isAvailableChr(3));
			Assert.False(player.IsAvailableDress(12));
			Assert.Equal(2, player.ChrNum);
			// No purchase was stored by either refusal.
			Assert.Empty(PlayerData.purchase);
		}

		[Fact]
		public void ADressIsBoughtWithEnoughGoldAndAnOwnedOneIsEquipped()
		{
			// buyDress is static, and earlier tests (the save test adds 3) may have left dresses
			// in it.
			PlayerData.buyDress.Clear();
			PlayerData player = Player(1);
			player.Gold = 50000;
			Open(Scene.Chr, player);

			// Dress 3 takes all 50000 gold and is put on.
			Host("click dress", "click p03", "click yes");
			Assert.Equal(0, player.Gold);
			Assert.Equal(3, player.DressNum);
			// no gold left for the next
			Host("click p04", "click yes");
			Assert.Equal(3, player.DressNum);
			Assert.False(player.IsAvailableDress(4));
			// the bought dress is put on from its slot at once
			Host("click _00", "click p03");
			Assert.False(Shown("yes"));
			Assert.Equal(3, player.DressNum);
			CloseAndLoad();

			// the next run: the bought dress is owned and put on from its slot
			Assert.Equal(new List<int> { 3 }, PlayerData.buyDress);
			player = Open(Scene.Chr, SceneManager.MyplayerData);
			// Slot _00 puts on dress 0, and _03 puts back the bought dress 3.
			Host("click dress", "click _00");
			Assert.Equal(0, player.DressNum);
			Host("click _03");
			Assert.Equal(3, player.DressNum);
		}

		[Fact]
		public void AWeaponDroppedOnTheOtherSlotSwapsAndATapFillsTheSlotTappedLast()
		{
			PlayerData player = Player(1);
			player.ReleaseWeapon(1, 3);
			Open(Scene.Weapon, player);

			// "mr" (slot 2) dropped on slot 1
			Host("mouse 610 160 down", "mouse 170 380 down", "mouse 170 380 up");
			Assert.Equal(new[] { 2, 1 }, new[] { player.Weapon1, player.Weapon2 });
			// "re" is locked: it takes no touch
			Host("click a2", "mouse 610 300 down", "mouse 610 300 up", "mouse 730 160 down", "mouse 730 160 up");
			Assert.Equal(new[] { 2, 3 }, new[] { player.Weapon1, player.Weapon2 });
			CloseAndLoad();

			// The weapon choice is read back from the save.
			Assert.Equal(new[] { 2, 3 }, new[] { SceneManager.MyplayerData.Weapon1, SceneManager.MyplayerData.Weapon2 });
		}

		[Fact]
		public void TheDifficultyPopupStartsTheStageWithTheChosenWeapons()
		{
			PlayerData player = Player(1);
			player.Weapon1 = 2;
			player.Weapon2 = 1;
			Open(Scene.Chr, player);

			// closePopup shuts the difficulty popup without starting a stage.
			Host("click stage", "click closePopup");
			Assert.False(Shown("easy"));
			// hard is stored as difficulty 3; 40 ticks give the stage scene BG1 time to load.
			Host("click stage", "click hard", "tick 40");

			Assert.Equal("BG1", Application.loadedLevelName);
			Assert.Equal(3, SceneManager.MyplayerDataNew.difficulty);
			// the HUD's weapon icons are the chosen ones
			SpriteController sprites = GUIController.SpriteController;
			// Weapon 2 shows the "mr" icon in slot off1 and weapon 1 the "no" icon in off2,
			// compared by the UV that each layout rect gives.
			Assert.Equal(Given.Uv(sprites.GetLayoutUV("mr")), sprites.Get("off1").Sprite.lowerLeftUV);
			Assert.Equal(Given.Uv(sprites.GetLayoutUV("no")), sprites.Get("off2").Sprite.lowerLeftUV);
		}

		[Fact]
		public void OptionsAreSavedAndTheNextScreenIsInTheChosenLanguage()
		{
			Open(Scene.Chr, Player(1));
			Host("click op", "click English", "click off1", "click off2", "click on3", "click title", "click set", "tick 60", "click op");

			Assert.Equal("Weapon", Application.loadedLevelName);
			Assert.Equal("en", MsgLib.langKey);
			// The Weapon screen's texts are already in English.
			Assert.Contains("Join the ranking", Texts(GUIController.Stage));
			Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { "Lang", "BGM", "SE", "useSocial" }.Select(k => PlayerPrefs.GetInt(k)));
			Assert.True(SoundController.BGMMuted && SoundController.SEMuted);

			// jpn and on1, on2 undo the language and the mutes.
			Host("click jpn", "click on1", "click on2", "click title", "tick 60");
			Assert.Equal("jp", MsgLib.langKey);
			Assert.False(SoundController.BGMMuted || SoundController.SEMuted);
		}

		[Fact]
		public void ResetAsksFirstThenClearsThePlayersData()
		{
			PlayerData player = Open(Scene.Chr, Player(3));
			player.Gold = 700;

			// no2 cancels: the reset button still shows and the same player object is kept.
			Host("click op", "click reset", "click no2");
			Assert.True(Shown("reset"));
			Assert.Same(player, SceneManager.MyplayerData);
			// yes2 resets the player; picking 02 afterwards sets ChrNum 2 on the fresh, goldless
			// data.
			Host("click reset", "click yes2", "click title", "click 02");
			Assert.Equal(0, SceneManager.MyplayerData.Gold);
			Assert.Equal(2, SceneManager.MyplayerData.ChrNum);
			DataManager.Load();
			// The save that Load reads holds no start character.
			Assert.Equal(0, SceneManager.MyplayerData.startChr);
		}

		[Fact]
		public void TheTopBarAndEscapeLoadTheirScenes()
		{
			Open(Scene.Chr, Player(1));
			// set, chara and kesi load Weapon, Chr and Title in turn, 60 ticks each.
			Host("click set", "tick 60");
			Assert.Equal("Weapon", Application.loadedLevelName);
			Host("click chara", "tick 60");
			Assert.Equal("Chr", Application.loadedLevelName);
			Host("click kesi", "tick 60");
			Assert.Equal("Title", Application.loadedLevelName);

			Open(Scene.Chr, Player(1));
			// Escape on the Chr screen goes back to Title.
			Host("key Escape", "tick 60");
			Assert.Equal("Title", Application.loadedLevelName);
		}

		[Fact]
		public void TheRankingShowsTheSavedScoresAndGoesBack()
		{
			SceneManager.MyplayerDataNew = new GameData();
			SceneManager.MyplayerDataNew.addGameScore(2, 1200, 3, 5);
			SceneManager.MyplayerDataNew.addGameScore(1, 1500, 4, 9);
			// Saved and loaded, so the ranking shows what the save holds.
			DataManager.Save();
			DataManager.Load();

			Open(Scene.Chr, SceneManager.MyplayerData);
			Host("click sta", "tick 60");
			Assert.Equal("Ranking", Application.loadedLevelName);
			// Sorted by score, each row is rank, character name, score and the last two
			// addGameScore arguments as "a / b": (1, 1500, 4, 9) gives "4 / 9".
			Assert.Equal(new[] { "1", "キャラ1", "1500", "4 / 9", "2", "キャラ2", "1200", "3 / 5" }, Texts(GUIController.Stage).Take(8));
			Host("click chara", "tick 60");
			Assert.Equal("Chr", Application.loadedLevelName);
		}

		[Fact]
		public void LoginAndTheAdButtonsGoToTheirServices()
		{
			// Cleared so that only this test's native calls are counted.
			AndroidJavaObject.calls.Clear();
			Open(Scene.Chr, Player(1));
			Host("click login", "click board", "click ad_all", "click ad_wall");

			Assert.True(Social.localUser.authenticated);
			// Keeps the method name after the last '.' of each call key.
			string[] calls = AndroidJavaObject.calls.Select(c => c.Key.Substring(c.Key.LastIndexOf('.') + 1)).ToArray();
			Assert.Contains("activateGF", calls);
			// The last two native calls, in this order.
			Assert.Equal(new[] { "loadPopupAd", "show" }, calls.Skip(calls.Length - 2));
		}
	}
}
