/// <summary>
/// チーム戦のマッチング。NetworkGameManagerTeam が試合の始まりと終わりを知らせる
/// (ルームの扱いはオンラインの issue で書く)
/// </summary>
public class MatchingManager
{
	public static void StartGame()
	{
	}

	public static void GameSet()
	{
	}
}
