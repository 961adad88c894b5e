using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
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
}
