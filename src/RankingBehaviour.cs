/*
 * Shows the saved offline scores as a ranking with a back button, then fades the black screen out.
 */
using UnityEngine;
using VALRAVIO.Scenes.parts;

/// <summary>
/// ランキング: どうくつ (オフライン) のスコアを並べる。戻るでガレージへ
/// </summary>
public class RankingBehaviour : BaseBehaviour
{
	void Start()
	{
		RankObjectParent rank = new RankObjectParent();
		rank.setRankObject(SceneManager.MyplayerDataNew.scores);
		layer.AddChild(rank);
		SetGUIButton(layer, true, new Rect(20, 8, 100, 40), "modoru", "chara");
		ScreenUtil.BlackScreenOut(layer);
	}
}
