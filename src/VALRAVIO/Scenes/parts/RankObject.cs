/*
 * Builds one ranking row: a background frame loaded from resources, plus text fields for the rank
 * number, a name looked up through MsgLib from the chr value, the score, and wave / combo.
 * Coordinates are fixed for the first row, and RankObjectParent moves each row down by 50.
 */
using UnityEngine;
using VALRAVIO.Data;
using Lib;
using X2D.Display;
namespace VALRAVIO.Scenes.parts
{
	internal class RankObject : GUIObj
	{

		public RankObject (GameScoreData data,int rankNo):base(new Rect())
		{
			string name = MsgLib.get("chr"+data.chr);
			Texture frame = (Texture)Resources.Load ("layout/GUI/room_bg");
			Bitmap f = new Bitmap(new Rect(290,136,frame.width,frame.height),frame);

			TextField rank = new TextField(rankNo.ToString(),new Rect(291,132,44,44),GUIStyles.Get("multi_label"));
			TextField nameL = new TextField(name,new Rect(333,132,162,44),GUIStyles.Get("multi_label"));
			TextField score = new TextField(data.score.ToString(),new Rect(497,132,117,44),GUIStyles.Get("multi_label"));
			TextField wave_combo = new TextField(data.wave +" / "+ data.combo,new Rect(612,132,95,44),GUIStyles.Get("multi_label"));

			AddChild(f);
			AddChild(rank);
			AddChild(nameL);
			AddChild(score);
			AddChild(wave_combo);

		}
	}
}
