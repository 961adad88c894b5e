/*
 * Boots the game once and then routes scene changes. The first instance's Awake loads saves and
 * stage data, sets the radar tables, screen and networks, and survives loads; later copies destroy
 * themselves. LoadScene with a stage keeps it until OnLevelWasLoaded hands it to the new scene's
 * game manager, and a battle royal's matching object is kept across loads until a plain LoadScene
 * ends it.
 */
using UnityEngine;
using NetworkLib;
using NetworkLib.Interface;
using Lib;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.NetworkGame;
using VALRAVIO.Scenes;
using VALRAVIO.Stage;
using X2D;
using X2D.Display;

/// <summary>
/// シーン管理
/// 各シーンに置く。最初に読まれたシーンのものが起動処理をして残り、後のシーンのものは消える。
/// </summary>
public class SceneManager : MonoBehaviour
{
	public static Scene currentScene;
	public static PlayerData MyplayerData = new PlayerData();
	public static GameData MyplayerDataNew = new GameData();

	public static bool IsLoading { get; set; }

	// GUI のレイヤー (後ろほど上)
	public static GUIObj ScreenStage = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	/// <summary>
	/// Static initializers run in declaration order, so OverScreen sits above ScreenStage and
	/// TestScreen above both.
	/// </summary>
	public static GUIObj OverScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	public static GUIObj TestScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));

	// コルーチン用
	public static SceneManager manager;

	// サーバー側のオブジェクトの位置とタグ (オフラインはサーバーとクライアントを同時に動かす)
	public static Vector3 ServerObjectVec = new Vector3(0, 0, 1000);
	public const string ServerObjectTag = "server";

	// 次のシーンに渡すステージ
	static StageDefine nextStage;

	// バトルロイヤルのマッチング: アリーナ (BG1) の読み込みをまたいで残り、メニューに戻ると消える
	static MatchingGameManager matching;

	void Awake()
	{
		if (manager != null)
		{
			Destroy(gameObject);
			return;
		}
		manager = this;
		DontDestroyOnLoad(gameObject);

		// セーブとマスタデータ
		DataManager.Load();
		AG06Lib.StageInit();
		// レーダーのレベルごとのミニマップの範囲と更新の間隔 (秒)
		GameBehaviour.mapsize = new float[] { 20, 24, 28, 32, 36, 40, 44, 48, 52, 56, 60 };
		// Eleven entries for radar levels 0 to 10: level 0 shows a range of 20 refreshed every 0.5
		// s, level 10 a range of 60 every 0.1 s.
		GameBehaviour.mapUpdate = new float[] { 0.5f, 0.46f, 0.42f, 0.38f, 0.34f, 0.3f, 0.26f, 0.22f, 0.18f, 0.14f, 0.1f };

		// 画面
		gameObject.AddComponent<ScreenUtil>();
		ScreenUtil.DScreenInit();

		// ネットワーク
		// シーンの MyNetworkView は MainNetwork に入る。つながっていない間はオフラインで動く
		NetworkManager.MainNetwork = new MyNetwork(NetworkType.LocalPeer, true, ServerObjectVec, ServerObjectTag);
		NetworkManager.offline = new MyNetwork(NetworkType.Library, false, ServerObjectVec, ServerObjectTag);
		NetworkManager.useNetwork = NetworkManager.MainNetwork;
		MyNetwork.InstantiateMasterLib = new IInstantiate[] { new InstantiateMaster(), new InstatiateMasterBullet(), new InstatiateMasterEnemy(), new InstatiateMasterPlayer() };

		// A level name that is not a Scene member leaves currentScene at the enum's default value.
		System.Enum.TryParse(Application.loadedLevelName, out currentScene);
	}

	public static void LoadScene(Scene scene)
	{
		if (matching != null)
		{
			matching.OnGameEnd();
			Destroy(matching.gameObject);
		}
		currentScene = scene;
		// Clearing the stage makes OnLevelWasLoaded skip the handover for a plain load.
		nextStage = null;
		Application.LoadLevel(scene.ToString());
	}

	/// <summary>
	/// ゲームのシーン: unityScene をネットワークで読み、stage を GameBehaviour と GameManager に渡す
	/// </summary>
	public static void LoadScene(Scene scene, string unityScene, StageDefine stage)
	{
		currentScene = scene;
		nextStage = stage;
		NetworkManager.useNetwork.LevelLoad(unityScene, true);
	}

	void OnLevelWasLoaded(int level)
	{
		// Only the first battle royal load grabs the matching and skips the stage handover; later
		// loads fall through.
		if (currentScene == Scene.Game_Network_BattleRoyal && matching == null)
		{
			matching = (MatchingGameManager)FindObjectOfType(typeof(MatchingGameManager));
			DontDestroyOnLoad(matching.gameObject);
			matching.Init(matching.GetComponent<MyNetworkView>(), matching.GetComponent<GameBehaviour>());
			return;
		}
		if (nextStage == null)
		{
			return;
		}
		GameBehaviour gb = (GameBehaviour)FindObjectOfType(typeof(GameBehaviour));
		gb.gamemanager.InitStage(nextStage, gb);
		// Cleared so a later load without a stage does not set it up again.
		nextStage = null;
	}
}
