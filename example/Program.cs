// The example host: it does Unity's part and no more. It loads the scenes of Scenes.cs,
// drives the frame loop and feeds the input from typed commands:
//   tick N            run N frames
//   click ID          press and let go on the GUI object with that id
//   drag ID ID2       press on ID, move to ID2, let go
//   key NAME          press and let go a key (Escape)
//   mouse X Y down|up press or let go at a point of the 800x480 screen, then a frame
//   screen            print the visible GUI tree: ids, rects, texts, the layout image a sprite shows
//                     in place of its own, and alpha below 1
//   quit
// The first argument names the scene to start at (Title by default), or a stage of
// src/Resources/data/stageDef.json (stage_1_3, boss_nomal, ...) to play it; a second argument names the
// stage's manager in place of GameManager (NetworkGameManager for co-op, NetworkGameManagerBoss).
// Game_Network_Team plays the team game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using X2D;
using X2D.Display;
using X2D.DSpriteManager;

static class Program
{
	static void Main(string[] args)
	{
		Scenes.Register();
		string first = args.Length > 0 ? args[0] : "Title";
		bool team = first == "Game_Network_Team";
		if (team || first.StartsWith("stage_") || first.StartsWith("boss_"))
		{
			// a stage, or the team game with the "team" stage: the game boots in an empty scene, then loads
			// the game's scene behind the black screen as the stage select (or the team menu) did, and the player
			// plays once the black screen has gone; the stage's arena keeps its manager when it restarts
			Scenes.StageManager = args.Length > 1 ? args[1] : "GameManager";
			Application.LoadLevel("empty");
			Engine.Step();
			VALRAVIO.Stage.StageDefine stage = VALRAVIO.AG06Lib.stageDB[team ? "team" : first];
			ScreenUtil.BlackScreenOn(SceneManager.ScreenStage, a =>
			{
				SceneManager.LoadScene(team ? VALRAVIO.Scenes.Scene.Game_Network_Team : VALRAVIO.Scenes.Scene.Stage, team ? first : stage.loadScene, stage);
			});
			while (Application.loadedLevelName == "empty" || SceneManager.OverScreen.NumChild > 0)
			{
				Engine.Step();
			}
		}
		else
		{
			Application.LoadLevel(first);
		}
		Engine.Step();
		Run(1);
		string line;
		while (!Application.quit && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			try
			{
				if (!Command(words))
				{
					break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
			{
				Console.WriteLine("? " + line);
			}
		}
		Engine.Quit();
	}

	internal static bool Command(string[] words)
	{
		switch (words[0])
		{
		case "tick":
			Run(int.Parse(words[1]));
			break;
		case "click":
			Press(Center(Find(words[1])), Center(Find(words[1])));
			break;
		case "drag":
			Press(Center(Find(words[1])), Center(Find(words[2])));
			break;
		case "key":
			KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
			Input.SetKey(key, true);
			Run(1);
			Input.SetKey(key, false);
			Run(1);
			break;
		case "mouse":
			MoveTo(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
			Input.SetKey(KeyCode.Mouse0, words[3] == "down");
			Run(1);
			break;
		case "screen":
			Console.WriteLine("scene " + Application.loadedLevelName);
			Print(GUIController.Stage, 0);
			Print(GUIController.SpriteController.SpriteRoot, 0);
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("? " + string.Join(" ", words));
			break;
		}
		return true;
	}

	static void Run(int frames)
	{
		for (int i = 0; i < frames && !Application.quit; i++)
		{
			Engine.Step();
		}
	}

	// press at one point of the base screen, move to another, let go
	static void Press(Vector2 from, Vector2 to)
	{
		MoveTo(from);
		Input.SetKey(KeyCode.Mouse0, true);
		Run(1);
		MoveTo(to);
		Run(1);
		Input.SetKey(KeyCode.Mouse0, false);
		Run(1);
	}

	static void MoveTo(Vector2 p)
	{
		Input.mousePosition = new Vector3(DScreen.BlackRect.width + p.x * DScreen.ScreenScaleX, Screen.height - (DScreen.BlackRect.height + p.y * DScreen.ScreenScaleY), 0);
	}

	// the rect of a GUI object on the base screen (a mask keeps its children's base screen places)
	static Rect Absolute(GUIObj obj)
	{
		Rect r = obj.Rect;
		for (GUIObj p = obj.Parent; p != null && p.Parent != null; p = p.Parent)
		{
			r = p is MaskObj ? r : new Rect(p.Rect.x + r.x * p.ScaleX, p.Rect.y + r.y * p.ScaleY, r.width * p.ScaleX, r.height * p.ScaleY);
		}
		return r;
	}

	static Vector2 Center(GUIObj obj)
	{
		return Absolute(obj).center;
	}

	internal static GUIObj Find(string id)
	{
		GUIObj found = Find(GUIController.Stage, id) ?? Find(GUIController.SpriteController.SpriteRoot, id);
		if (found == null)
		{
			throw new ArgumentException("no " + id);
		}
		return found;
	}

	static GUIObj Find(GUIObj obj, string id)
	{
		// the one on top: the children added last
		for (int i = obj.NumChild - 1; i >= 0; i--)
		{
			GUIObj child = obj.GetChildAt(i);
			if (Hidden(child))
			{
				continue;
			}
			GUIObj found = Find(child, id);
			if (found != null)
			{
				return found;
			}
		}
		return obj.ID == id && obj.IsMouseEnabled ? obj : null;
	}

	static bool Hidden(GUIObj obj)
	{
		return obj is SpriteObject && ((SpriteObject)obj).IsHidden() || obj.Color.a == 0;
	}

	// the layout image that a sprite shows, when it is not its own
	static string Image(GUIObj obj)
	{
		SpriteObject so = obj as SpriteObject;
		if (so == null || so.Sprite == null)
		{
			return string.Empty;
		}
		float size = SpriteController.TextureSize;
		Vector2 low = so.Sprite.lowerLeftUV, dim = so.Sprite.uvDimensions;
		Rect uv = new Rect((float)Math.Round(low.x * size), (float)Math.Round((1 - low.y - dim.y) * size), (float)Math.Round(dim.x * size), (float)Math.Round(dim.y * size));
		Dictionary<string, Rect> layout = (Dictionary<string, Rect>)typeof(SpriteController).GetField("layout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GUIController.SpriteController);
		Rect own;
		if (layout.TryGetValue(obj.ID ?? string.Empty, out own) && own == uv)
		{
			return string.Empty;
		}
		foreach (KeyValuePair<string, Rect> item in layout)
		{
			if (item.Value == uv)
			{
				return " image " + item.Key;
			}
		}
		return string.Empty;
	}

	static void Print(GUIObj obj, int depth)
	{
		for (int i = 0; i < obj.NumChild; i++)
		{
			GUIObj child = obj.GetChildAt(i);
			if (Hidden(child))
			{
				continue;
			}
			int next = depth;
			TextField text = child as TextField;
			if (child.ID != null || text != null)
			{
				Rect r = Absolute(child);
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2:0},{3:0} {4:0}x{5:0}){6}{7}{8}{9}",
					new string(' ', depth * 2), child.ID ?? "-", r.x, r.y, r.width, r.height,
					child.IsMouseEnabled ? " button" : string.Empty,
					text != null ? " \"" + text.Text + "\"" : string.Empty,
					Image(child),
					child.Color.a < 1 ? " alpha " + child.Color.a.ToString(CultureInfo.InvariantCulture) : string.Empty));
				next++;
			}
			Print(child, next);
		}
	}
}
