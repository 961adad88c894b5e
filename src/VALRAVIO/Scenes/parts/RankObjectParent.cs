/*
 * Shows column headers over a masked 436 by 310 area. Inside it, setRankObject lays out one
 * RankObject per score, 50 units apart, in a container that can be dragged.
 */
using UnityEngine;
using X2D.Display;
using System.Collections.Generic;
using VALRAVIO.Data;
namespace VALRAVIO.Scenes.parts
{
	internal class RankObjectParent: GUIObj
	{
		GUIObj rankParent;
		GUIObj drag;
		GUIObj mask;
		public RankObjectParent():base(new Rect())
		{
			mask = new MaskObj(new Rect(282,124,436,310));//50 * 辞書数 - 310 = 最大

			TextField rank = new TextField("Rank",new Rect(291,100,44,29),GUIStyles.Get("multi_label"));
			TextField name = new TextField("Name",new Rect(336,100,165,29),GUIStyles.Get("multi_label"));
			TextField score = new TextField("Score",new Rect(501,100,117,29),GUIStyles.Get("multi_label"));
			TextField wave_combo = new TextField("Wave / Combo",new Rect(612,100,110,29),GUIStyles.Get("multi_label"));

			AddChild(mask);
			AddChild(rank);
			AddChild(name);
			AddChild(score);
			AddChild(wave_combo);
		}
		/// <summary>
		/// ランク情報を入れる
		/// </summary>
		/// <param name="datas">Datas.</param>
		public void setRankObject(List<GameScoreData> datas)
		{
			// Calling this again replaces the previous rows and drag handler.
			if(rankParent != null)
			{
				rankParent.Dispose();
				drag.Dispose();
			}
			// The scroll limit is the height of the row stack minus the 310-unit mask, plus 15,
			// clamped at 0. For example, 10 rows give 500 - 310 + 15 = 205, while 5 rows give -45,
			// which is clamped to 0.
			int max = 50 * datas.Count - 310 + 15;//+15は余分
			if(max < 0)
				max = 0;

			rankParent = mask.AddChild(new GUIObj(new Rect()));
			drag = mask.AddChild(new DragObject(new Rect(282,124,436,310)
			                                    ,new Rect(0,-max,0,max)
			                                    ,rankParent
			                                    ,null));

			for(int i = 0 ; i < datas.Count ; i++)
			{
				RankObject ro = new RankObject(datas[i],i+1);
				ro.Rect.y += 50 * i;
				rankParent.AddChild(ro);
			}


		}
	}
}
