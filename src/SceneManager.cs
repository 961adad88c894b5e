using UnityEngine;
using X2D;
using X2D.Display;

public class SceneManager : MonoBehaviour
{
	public static bool IsLoading { get; set; }

	// GUI のレイヤー (後ろほど上)
	public static GUIObj ScreenStage = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	public static GUIObj OverScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));
	public static GUIObj TestScreen = GUIController.Stage.AddChild(new GUIObj(new Rect()));
}
