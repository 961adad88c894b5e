using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
using VALRAVIO.Stage;
using X2D;
using X2D.Display;

/// <summary>
/// シーン管理
/// </summary>
public class SceneManager : MonoBehaviour
{
	public static Scene currentScene;
	public static PlayerData MyplayerData = new PlayerData();
	public static GameData MyplayerDataNew = new GameData();

	public static bool IsLoading { get; set; }

	// GUI のレイヤー (後ろほど上)
	public static GUIObj ScreenStage = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	public static GUIObj OverScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	public static GUIObj TestScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));

	// コルーチン用
	public static SceneManager manager;

	// 次のシーンに渡すステージ
	static StageDefine nextStage;

	public static void LoadScene(Scene scene)
	{
		currentScene = scene;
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
}
