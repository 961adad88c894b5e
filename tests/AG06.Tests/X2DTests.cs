/*
 * Drives the booted game with simulated mouse input and single frame steps. It checks how touches
 * reach GUI objects and sprites, which ids each layout supplies, the black-screen fade, tween
 * delays, finger drags, pressed sprite buttons, the select circle and InputLapper. The static
 * constructor boots once and logs every MouseDown and MouseUp into the shared events list as "down
 * id" or "up id", with "-" when nothing is hit. Touch clears that list, so each call returns only
 * its own frame's events. The stage, the sprite manager and these handlers are shared by every
 * test, so tests dispose or remove what they add there and set global switches back.
 */
using System.Collections.Generic;
using UnityEngine;
using VALRAVIO;
using VALRAVIO.Scenes;
using VALRAVIO.Scenes.parts;
using X2D;
using X2D.Animation;
using X2D.Display;
using X2D.DSpriteManager;
using Xunit;

namespace AG06.Tests
{
	public class X2DTests
	{
		/// <summary>
		/// Filled only by the two handlers attached in the static constructor, and cleared by Touch
		/// before each touch.
		/// </summary>
		static readonly List<string> events = new List<string>();

		// the booted game's 1600x1200 screen: the 800x480 base screen doubles, with 120 px bands above and below
		static X2DTests()
		{
			Given.Boot();
			// A static constructor runs once, so these handlers stay attached for every test; a
			// null hit is logged as "-", as when a touch lands beside the child in the first test.
			GUIController.Event.MouseDown += (pos, hit, fingerID) => events.Add("down " + (hit == null ? "-" : hit.ID));
			GUIController.Event.MouseUp += (pos, hit, fingerID) => events.Add("up " + (hit == null ? "-" : hit.ID));
		}

		static SpriteController sprites { get { return GUIController.SpriteController; } }

		// puts the mouse over a point of the base screen
		static void MoveTo(float x, float y)
		{
			// Base point (x, y) becomes pixel (2x, 1200 - (120 + 2y)), with y flipped because
			// Input.mousePosition counts up from the bottom: (150, 130) gives (300, 820).
			Input.mousePosition = new Vector3(x * 2, 1200 - (120 + y * 2), 0);
		}

		/// <summary>
		/// Sets the left button, then steps one frame so the press or release is seen and its
		/// events fire within that step.
		/// </summary>
		static void Press(bool held)
		{
			Input.SetKey(KeyCode.Mouse0, held);
			Engine.Step();
		}

		// presses and lets go in one frame
		static List<string> Touch(float x, float y)
		{
			events.Clear();
			MoveTo(x, y);
			// The button goes down with no step of its own, and Press(false) releases it before
			// the only step, so one frame carries both the down and the up.
			Input.SetKey(KeyCode.Mouse0, true);
			Press(false);
			// Copied, because the next Touch clears the shared list.
			return new List<string>(events);
		}

		[Fact]
		public void TouchAtAChildRaisesMouseUpWithThatChild()
		{
			GUIObj panel = SceneManager.ScreenStage.AddChild(new GUIObj(new Rect(100, 100, 300, 200)));
			// Child coordinates are relative to the panel, so the child covers base (110, 110) to
			// (210, 150).
			GUIObj child = panel.AddChild(new GUIObj(new Rect(10, 10, 100, 40)));
			child.ID = "child";
			child.IsMouseEnabled = true;

			// (150, 130) is inside the child; (150, 160) is below it on the panel, which is not
			// mouse-enabled, so nothing is hit.
			Assert.Equal(new[] { "down child", "up child" }, Touch(150, 130));
			Assert.Equal(new[] { "down -", "up -" }, Touch(150, 160));
			panel.Dispose();
			// Disposing a parent disposes its children too.
			Assert.True(child.IsDisposed);
		}

		[Fact]
		public void TouchesPassThroughObjectsWhoseMouseIsOff()
		{
			// the difficulty popup's button: its label takes no touches
			GUIObj panel = SceneManager.ScreenStage.AddChild(new GUIObj(new Rect(200, 100, 400, 300)));
			// The button sits at panel (200, 100) plus (70, 30), covering (270, 130) to (537,
			// 179).
			GUIObj easy = panel.AddChild(new GUIButton(new Rect(70, 30, 267, 49), null, "easy"));
			// The label covers exactly the button's rect, yet the touch at (300, 150) still
			// reaches the button.
			easy.AddChild(new TextField("Easy", new Rect(0, 0, 267, 49), GUIStyles.Get("multi_label_b")));
			// The sprite covers (400, 300) to (500, 350), under the panel but off the button, so
			// only the sprite can take (450, 320).
			SpriteObject under = new SpriteObject("under", new Rect(400, 300, 100, 50), new Rect(), 1);
			under.IsMouseEnabled = true;
			sprites.AddSprite(under);

			Assert.Equal(new[] { "down easy", "up easy" }, Touch(300, 150));
			Assert.Equal(new[] { "down under", "up under" }, Touch(450, 320));
			under.IsMouseEnabled = false;
			// With the sprite turned off, the touch falls to nothing, because the panel itself
			// takes no touches.
			Assert.Equal(new[] { "down -", "up -" }, Touch(450, 320));
			GUIController.IsMouseEnabled = false;
			// With the controller switched off, no events fire at all, not even ones with no hit.
			Assert.Empty(Touch(300, 150));
			// Restored at once, since the switch is static and later tests expect touches.
			GUIController.IsMouseEnabled = true;
			panel.Dispose();
			sprites.RemoveSprite(under);
		}

		[Fact]
		public void EveryLayoutHoldsTheIdsItsScreenLooksUp()
		{
			// These strings are joined into the id lists below; each id is one space-separated
			// word.
			string top = "sta chara stage kesi op 1 5 6 m name1";
			string gage = "map1 map2 player teki boss 01 off1 off2 bar bar2 sitsji2 hit 3 4 nokori miniwin z1 z2 z3 z4 z5 kami a poseback start";
			// Begins with a space so that gage + timer still splits into separate ids.
			string timer = " m1 m2 s1 s2 ms1 ms2 double TIME";
			// Layouts whose ids must exist as placed sprites, found through Get.
			Dictionary<string, string> placed = new Dictionary<string, string>
			{
				{ "chr_", top + " 01 02 03 04 05 06 set dress login board ad_all ad_wall" },
				{ "wep_", top + " a1 a2 no mr ho np re wep3 wep4 wep5" },
				{ "gage_", gage },
				{ "gageboss_", gage + timer },
				{ "gageteam_", gage + timer + " teisi 1 2 stage_boss heart1 heart2 heart3 heart4" },
			};
			// Layouts whose ids need only a rect in the layout with a width above zero, read
			// through GetLayoutRect.
			Dictionary<string, string> looked = new Dictionary<string, string>
			{
				{ "title_", "0 1 2 3 4 5 6 7 8 9 sun m tu w th f sa name1 name6 kami bgmse Language on1 off1 on2 off2 on3 off3 jpn English reset title delconf yes2 no2" },
				{ "chr_", "1l 6l 01a 06a 01b 06b billing" },
				{ "gage_", "off no mr ho np re 06 0 9 z0 z9 minilose b c siro ya pose saikai yarinaosi modoru 01k sitsji" },
				{ "gageteam_", "ao0 ao1 ao aka0 aka1 aka re exit2 change" },
			};
			foreach (string lang in new[] { "jp", "en" })
			{
				foreach (KeyValuePair<string, string> layout in placed)
				{
					// The path joins key and language, for example sys/layout/gage_en.
					sprites.ChangeLayout("sys/layout/" + layout.Key + lang, 0);
					foreach (string id in layout.Value.Split(' '))
					{
						// The message names the layout and the id, so a failure shows which one is
						// missing.
						Assert.True(sprites.Get(id) != null, layout.Key + lang + " places " + id);
					}
				}
				foreach (KeyValuePair<string, string> layout in looked)
				{
					sprites.ChangeLayout("sys/layout/" + layout.Key + lang, 0);
					foreach (string id in layout.Value.Split(' '))
					{
						Assert.True(sprites.GetLayoutRect(id).width > 0, layout.Key + lang + " has " + id);
					}
				}
			}
			sprites.ChangeLayout("sys/layout/gage_en", 0);
			Assert.NotNull(sprites.Get("coin"));
			Assert.Equal(new Rect(650, 10, 140, 140), sprites.Get("map1").Rect);
			// a dictionary adds its rects; the placed sprites stay until the next layout
			sprites.setLayoutDictionary("sys/layout/title_jp");
			Assert.Equal(new Rect(16, 0, 16, 20), sprites.GetLayoutUV("1"));
			Assert.NotNull(sprites.Get("map1"));
			sprites.ChangeLayout("sys/layout/wep_jp", 0);
			// ChangeLayout replaces the placed sprites, so map1 from the gauge layout is gone.
			Assert.Null(sprites.Get("map1"));
			// Leaves the shared sprite manager empty for the tests that follow.
			sprites.RemoveSpriteAll();
		}

		[Fact]
		public void BlackScreenFadesInAndOutWithTheFrameLoop()
		{
			// a second ScreenUtil leaves the first one in place
			ScreenUtil first = ScreenUtil.instance;
			GameObject second = new GameObject("second");
			second.AddComponent<ScreenUtil>();
			// One frame lets the new component start before the instance is checked.
			Engine.Step();
			Assert.Same(first, ScreenUtil.instance);
			Object.Destroy(second);
			GUIObj button = SceneManager.ScreenStage.AddChild(new GUIObj(new Rect(0, 0, 800, 480)));
			button.IsMouseEnabled = true;
			button.ID = "button";
			int called = 0;
			// With the default fade, the callback does not run during the call; it waits for the
			// fade.
			ScreenUtil.BlackScreenOn(null, a => called++);
			Assert.True(SceneManager.IsLoading);
			// While loading, something other than the full-screen button takes the touch, since
			// the button's id does not appear.
			Assert.Equal(new[] { "down null", "up null" }, Touch(400, 240));
			for (int i = 0; i < 20; i++)
			{
				Engine.Step();
			}
			// After 20 steps the fade is not done, and after 30 it is, so the callback ran once
			// somewhere from the 21st to the 30th step.
			Assert.Equal(0, called);
			for (int i = 0; i < 10; i++)
			{
				Engine.Step();
			}
			Assert.Equal(1, called);
			// The overlay left on OverScreen ends fully opaque.
			Assert.Equal(1f, SceneManager.OverScreen.GetChildAt(0).Color.a);

			ScreenUtil.BlackScreenOut(null);
			// Loading ends at once, while the overlay still fades out over the next steps.
			Assert.False(SceneManager.IsLoading);
			for (int i = 0; i < 30; i++)
			{
				Engine.Step();
			}
			// After 30 steps the faded overlay has been taken off OverScreen.
			Assert.Equal(0, SceneManager.OverScreen.NumChild);
			Assert.Equal(new[] { "down button", "up button" }, Touch(400, 240));
			// without the fade the screen is black at once
			ScreenUtil.BlackScreenOn(null, a => called++, false);
			// The callback ran inside the call, with no step, bringing the count to 2.
			Assert.Equal(2, called);
			Assert.Equal(1f, SceneManager.OverScreen.GetChildAt(0).Color.a);
			// The overlay and the loading flag are both put back so the button and later tests get
			// touches again.
			ScreenUtil.BlackScreenRemove();
			SceneManager.IsLoading = false;
			button.Dispose();
		}

		[Fact]
		public void TweensWaitTheirDelayAndResetDropsThem()
		{
			// Not added to any stage; the tween only needs an object whose rect it can move.
			GUIObj text = new GUIObj(new Rect(0, 480, 800, 480));
			List<string> done = new List<string>();
			List<float> progress = new List<float>();
			// Waits 0.1 s, then moves y from 480 to 0 over 0.2 s and calls back once.
			DTweener.AddTween(text, 0.1f, 0.2f, 480, 0, DTweener.Types.Y, a => done.Add("y"));
			// Waits 0.05 s, then reports progress from 0 to 1 over 0.04 s.
			DTweener.AddTimer(0.05f, 0.04f, p => progress.Add(p));
			for (int i = 0; i < 5; i++)
			{
				Engine.Step();
			}
			// Five steps are not past the tween's 0.1 s delay, so y has not moved.
			Assert.Equal(480f, text.Rect.y);
			// The values fit 0.02 s steps: at 0.06, 0.08 and 0.10 s the timer is 0.01, 0.03 and
			// 0.05 s past its delay, giving 0.25, 0.75 and then 1, clamped.
			Assert.Equal(new[] { 0.25f, 0.75f, 1f }, progress, new FloatEq());
			for (int i = 0; i < 11; i++)
			{
				Engine.Step();
			}
			// Sixteen steps reach 0.32 s, past the 0.1 s delay plus the 0.2 s run, so y is at its
			// end value.
			Assert.Equal(0f, text.Rect.y);
			Assert.Equal(new[] { "y" }, done);

			DTweener.AddTween(null, 0, 0.1f, 0, 0, DTweener.Types.Timer, a => done.Add("timer"));
			// Reset drops the pending timer, so its callback never runs in the steps that follow.
			DTweener.Reset();
			for (int i = 0; i < 10; i++)
			{
				Engine.Step();
			}
			Assert.Equal(new[] { "y" }, done);
		}

		[Fact]
		public void DragReportsTheFingerInBaseCoordinatesUntilItLetsGo()
		{
			// as the weapon screen does: an icon that the finger drags
			SpriteObject icon = new SpriteObject("no", new Rect(440, 110, 100, 100), new Rect(), 5);
			icon.IsMouseEnabled = true;
			icon.IsDrag = true;
			sprites.AddSprite(icon);
			List<string> drag = new List<string>();
			icon.DragUpdateEvent += (sender, pos) => drag.Add("update " + pos);
			icon.DragEndEvent += (sender, pos) => drag.Add("end " + pos);
			// The down handler starts the drag on the hit object and moves that sprite to the
			// pressed point.
			MouseEventHandler start = (pos, hit, fingerID) =>
			{
				hit.DragStart(pos, fingerID);
				((SpriteObject)hit).SetPostion(pos.Scale());
			};
			GUIController.Event.MouseDown += start;

			// Press at (450, 120), move to (200, 350) and step, release, then move again and step,
			// so the last move comes after the release.
			MoveTo(450, 120);
			Press(true);
			MoveTo(200, 350);
			Engine.Step();
			Press(false);
			MoveTo(300, 300);
			Engine.Step();

			// Removed because GUIController.Event is shared by every test.
			GUIController.Event.MouseDown -= start;
			// There is one update for each frame while the button is held, and an end at the last
			// held point; the move after the release adds nothing.
			Assert.Equal(new[] { "update (450.0, 120.0)", "update (200.0, 350.0)", "end (200.0, 350.0)" }, drag);
			// The rect keeps the point set by the down handler, so drag updates alone do not move
			// the icon.
			Assert.Equal(new Rect(450, 120, 100, 100), icon.Rect);
			icon.Dispose();
			// Disposing takes the sprite out of the manager.
			Assert.Null(sprites.Get("no"));
		}

		[Fact]
		public void SpriteButtonMovesItselfAndItsSpritesWhilePressed()
		{
			SpriteButton button = new SpriteButton("bt", new Rect(100, 100, 100, 40), new Rect(), 1);
			SpriteObject label = new SpriteObject("label", new Rect(110, 110, 80, 20), new Rect(), 2);
			sprites.AddSprite(button);
			sprites.AddSprite(label);
			// While pressed, the button sinks 5 base pixels.
			button.SetButton(5);
			// The label is carried with the button when it sinks.
			button.AddChildSprite(label);
			// World height of the button's client object before the press, to compare against
			// below.
			float y = button.Sprite.client.transform.position.y;

			MoveTo(150, 120);
			Press(true);
			Assert.Equal(105f, button.Rect.y);
			Assert.Equal(115f, label.Rect.y);
			// Sinking 5 base pixels moves the client down 10 in world y.
			Assert.Equal(y - 10, button.Sprite.client.transform.position.y, 3);
			Press(false);
			// Release puts the button, its label and its client back where they were.
			Assert.Equal(100f, button.Rect.y);
			Assert.Equal(110f, label.Rect.y);
			Assert.Equal(y, button.Sprite.client.transform.position.y, 3);
			// moved and resized, it goes down where it is, at its size
			button.SetPostion(new Vector2(300, 100));
			button.SetSize(120, 40);
			MoveTo(350, 120);
			Press(true);
			// Pressed after moving and resizing, it sinks 5 from its new y of 100 and keeps its
			// width of 120.
			Assert.Equal(new Rect(300, 105, 120, 40), button.Rect);
			Press(false);
			button.Dispose();
			label.Dispose();
		}

		[Fact]
		public void SelectCircleTurnsTheItemDraggedToTheFrontAndSelectsIt()
		{
			GameObject go = new GameObject("circle");
			SelectCircle circle = go.AddComponent<SelectCircle>();
			SpriteObjectT layer = new SpriteObjectT("layer", new Rect(), new Rect(), 0);
			layer.SetLayer();
			layer.AddToStage();
			// Six items, centred on base (400, 240), on the layer set up above.
			circle.Init(6, 2, 120, layer, new Vector2(400, 240));
			// Before any turn, stage11 is the item that takes touches.
			Assert.True(sprites.Get("stage11").IsMouseEnabled);

			// a drag of 50 degrees snaps to the next of the 6 bars, which comes to the centre
			MoveTo(400, 240);
			// StartRotation reads the mouse at the centre; the move to 350 and one step drive the
			// turn, and StopRotation ends it.
			circle.StartRotation();
			MoveTo(350, 240);
			Engine.Step();
			circle.StopRotation();
			// Thirty steps let the circle settle on its snapped angle.
			for (int i = 0; i < 30; i++)
			{
				Engine.Step();
			}
			// 60 degrees is one of six equal steps of 360.
			Assert.Equal(60f, go.transform.rotation.eulerAngles.y, 3);
			SpriteObject front = sprites.Get("stage12");
			Assert.True(front.IsMouseEnabled);
			// Only the front item takes touches, and the one that left the front is turned off.
			Assert.False(sprites.Get("stage11").IsMouseEnabled);
			// The front item is centred on x 400, the circle's centre.
			Assert.Equal(400f, front.Rect.center.x, 1);

			// a pressed item lets go of its down colour when released
			MoveTo(front.Rect.center.x, front.Rect.center.y);
			Press(true);
			Assert.True(front.IsDown);
			Press(false);
			Assert.False(front.IsDown);
			// Its colour returns to white once it is released.
			Assert.Equal(Color.white, front.Color);

			// a sprite moved to another parent follows it and, disposed, leaves its old parent too; sprites deleted one after another all leave the manager
			SpriteObjectT rank = (SpriteObjectT)sprites.Get("rank11");
			((SpriteObjectT)front).AddSprite(rank);
			// rank11 now hangs under the front item, so moving that item by 10 moves rank11 by 10.
			float x = rank.Rect.x;
			((SpriteObjectT)front).MoveVector(10, 0);
			Assert.Equal(x + 10, rank.Rect.x, 3);
			rank.Dispose();
			SpriteObjectT.UpdateDepth(true);
			SpriteObjectT stage11 = (SpriteObjectT)sprites.Get("stage11");
			stage11.DeleteSprite((SpriteObjectT)sprites.Get("bar11"));
			stage11.DeleteSprite((SpriteObjectT)sprites.Get("num11"));
			// Deleting bar11 and then num11 from stage11 removes num11 from the manager.
			Assert.Null(sprites.Get("num11"));
			Object.Destroy(go);
			// The static stage and client are cleared and the sprites removed so the tilted circle
			// starts fresh; the step lets Destroy finish.
			SpriteObjectT.stageDispose();
			SpriteObjectT.ResetClient();
			sprites.RemoveSpriteAll();
			Engine.Step();

			// on a tilted circle a drag of 40 degrees also selects the next bar
			go = new GameObject("tilted");
			circle = go.AddComponent<SelectCircle>();
			layer = new SpriteObjectT("layer", new Rect(), new Rect(), 0);
			layer.SetLayer();
			layer.AddToStage();
			// The same circle, tilted 45 degrees about x.
			circle.Init(6, 2, 120, Quaternion.Euler(45, 0, 0), layer, new Vector2(400, 240));
			MoveTo(400, 240);
			circle.StartRotation();
			MoveTo(360, 240);
			Engine.Step();
			circle.StopRotation();
			// The 40 px drag has already brought stage12 to the front, checked without waiting for
			// the settle steps.
			Assert.True(sprites.Get("stage12").IsMouseEnabled);
			Object.Destroy(go);
			SpriteObjectT.stageDispose();
			SpriteObjectT.ResetClient();
			sprites.RemoveSpriteAll();
			Engine.Step();
		}

		[Fact]
		public void InputLapperHoldsAClickUntilTheNextFixedUpdate()
		{
			GameObject go = new GameObject("input");
			go.AddComponent<InputLapper>();
			MoveTo(0, 0);
			Press(true);
			// Down is reported on the frame of the press.
			Assert.True(InputLapper.GetMouseButtonDown(0));
			Engine.Step();
			// One step later the click is gone.
			Assert.False(InputLapper.GetMouseButtonDown(0));
			Press(false);
			// Up is reported on the frame of the release.
			Assert.True(InputLapper.GetMouseButtonUp(0));
			Object.Destroy(go);
			// The step lets the destroyed object go before other tests run.
			Engine.Step();
		}

		class FloatEq : IEqualityComparer<float>
		{
			/// <summary>
			/// Floats within 1e-4 of each other count as equal.
			/// </summary>
			public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 1e-4f; }
			/// <summary>
			/// Every float hashes alike, so values equal within the tolerance never differ by hash.
			/// </summary>
			public int GetHashCode(float f) { return 0; }
		}
	}
}
