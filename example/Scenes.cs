// The table of the Unity scenes: the GameObjects and components that each scene held,
// with the inspector values that the code reads but never sets.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

static class Scenes
{
	static readonly Dictionary<string, Action> table = new Dictionary<string, Action>
	{
		{ "Title", () => Menu("TitleBehaviour") },
		{ "Chr", () => Menu("ChrBehaviour", "AdService") },
		{ "Weapon", () => Menu("WeaponSelectBehaviour") },
		{ "Ranking", () => Menu("RankingBehaviour") },
		{ "BG1", () => Stage("GameBehaviour") },
		{ "Game_Network_BattleRoyal", () => Stage("GameBehaviour") },
		{ "Game_Network_Team", () => Stage("TeamBehaviour", "NetworkGameManagerTeam", "MatchingManager") },
		{ "empty", Manager },
	};

	public static string StageManager;

	public static void Register()
	{
		Engine.LevelLoader = name =>
		{
			Action build;
			if (table.TryGetValue(name, out build))
			{
				build();
			}
		};
	}

	// every scene holds the SceneManager: the first one boots the game and stays
	static void Manager()
	{
		new GameObject("SceneManager").AddComponent<SceneManager>();
	}

	// the arena of the stages: camera, walls, background, the game's manager and HUD (GameBehaviour or a
	// mode's), and the mode's matching, which wakes first
	static void Stage(string behaviour, string mode = null, string matching = null)
	{
		Manager();
		if (matching != null)
		{
			new GameObject(matching).AddComponent(matching);
		}
		GameObject camera = Inactive("Main Camera", "Camera", "cam");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -100);
		Set(camera, "Camera", "orthographic", true);
		Set(camera, "Camera", "orthographicSize", 10f);

		GameObject wall = Inactive("wall");
		wall.tag = SceneManager.ServerObjectTag;
		Wall(wall, 0, 24, 76, 2);
		Wall(wall, 0, -24, 76, 2);
		Wall(wall, 37, 0, 2, 50);
		Wall(wall, -37, 0, 2, 50);
		Set(camera, "cam", "wall", wall);
		Set(camera, "cam", "obj", Inactive("obj"));
		Set(camera, "cam", "moveObj", new List<GameObject>());
		Set(camera, "cam", "moveSpeed", new List<float>());

		GameObject background = Inactive("background", "BackgroundManager");
		Material[] materials = new Material[12];
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i] = new Material(Shader.Find("Mobile/Particles/Alpha Blended")) { name = "bg" + i };
		}
		Set(background, "BackgroundManager", "bgmat", materials);
		for (int i = 1; i <= 4; i++)
		{
			Child(background, Inactive("plane" + i, "MeshRenderer"));
		}

		// the offline game (GameManagerNew's waves by difficulty), a stage of its own waves (GameManager),
		// the manager that the host was told (NetworkGameManager, NetworkGameManagerBoss), the mode's, or the
		// battle royal's matching, which adds its managers itself and keeps its object over its arena's load
		GameObject[] scene = { camera, wall, background };
		if (SceneManager.currentScene != VALRAVIO.Scenes.Scene.Game_Network_BattleRoyal)
		{
			string manager = mode ?? StageManager ?? (SceneManager.currentScene == VALRAVIO.Scenes.Scene.Game_Offline ? "GameManagerNew" : "GameManager");
			GameObject game = Game(manager, behaviour);
			Set(game, behaviour, "gamemanager", Script(game, manager));
			scene = new[] { camera, wall, background, game };
		}
		else if (Application.loadedLevelName == "Game_Network_BattleRoyal")
		{
			scene = new[] { camera, wall, background, Game("MatchingGameManager", behaviour) };
		}
		foreach (GameObject go in scene)
		{
			go.SetActive(true);
		}
	}

	// the game's object: a scene view with the manager, the HUD and the input
	static GameObject Game(string manager, string behaviour)
	{
		GameObject game = Inactive("game", "MyNetworkView", manager, behaviour, "NetworkManager", "InputLapper");
		Set(game, "MyNetworkView", "internalViewID", NetworkLib.MyNetworkViewID.AllocateSceneViewIDByEditor());
		return game;
	}

	static void Wall(GameObject parent, float x, float y, float width, float height)
	{
		GameObject wall = Child(parent, Inactive("wall", "BoxCollider"));
		wall.transform.localPosition = new Vector3(x, y, 0);
		wall.transform.localScale = new Vector3(width, height, 1);
	}

	// a child wakes with its parent
	static GameObject Child(GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
		child.SetActive(true);
		return child;
	}

	// an object whose components wake when it is set active, after their inspector values
	static GameObject Inactive(string name, params string[] scripts)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		foreach (string script in scripts)
		{
			go.AddComponent(script);
		}
		return go;
	}

	// an inspector value
	static void Set(GameObject go, string script, string field, object value)
	{
		Component c = Script(go, script);
		c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, value);
	}

	static Component Script(GameObject go, string script)
	{
		return Array.Find(go.GetComponents<Component>(), c => c.GetType().Name == script);
	}

	// a menu scene: its scripts, each on an object of its name, by name as a scene names them
	// (the garage's stages play the game's own arena, with GameManagerNew)
	static void Menu(params string[] scripts)
	{
		StageManager = null;
		Manager();
		foreach (string script in scripts)
		{
			new GameObject(script).AddComponent(script);
		}
	}
}
