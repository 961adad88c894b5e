using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Scenes;

/// <summary>
/// シーン管理
/// </summary>
public class SceneManager : MonoBehaviour
{
    public static Scene currentScene;
    public static PlayerData MyplayerData = new PlayerData();
    public static GameData MyplayerDataNew = new GameData();
}
