/*
 * Names the screens passed to SceneManager.LoadScene; a tap on the title screen loads Chr.
 */
namespace VALRAVIO.Scenes
{
    /// <summary>
    /// 画面 (SceneManager.LoadScene)
    /// </summary>
    public enum Scene
    {
        empty,
        Title,
        Chr,
        Status,
        Level,
        Weapon,
        Stage,
        Ranking,
        Game_Offline,
        Game_Network_Team,
        Game_Network_BattleRoyal,
    }
}
