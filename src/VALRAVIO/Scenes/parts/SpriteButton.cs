/*
 * Makes a sprite act as a press button. SetButton enables mouse input and sets a down rectangle
 * shifted by dy. Children registered with AddChildSprite shift by the same dy while pressed and
 * shift back on release, so labels move with the button.
 */
using System.Collections.Generic;
using UnityEngine;
using X2D;
using DSpriteManager = X2D.DSpriteManager;

namespace VALRAVIO.Scenes.parts
{
	// コロコロ以外のボタン
	class SpriteButton : DSpriteManager.SpriteObject
	{
		public SpriteButton (string id, Rect rect, Rect uv, int depth):base(id, rect, uv, depth)
		{
		}
		float dy;
		/// <summary>
		/// 子のマウスイベントを有効にする場合は
		/// SetButtonの後にAddChildを行ってください
		/// </summary>
		/// <param name='dy'>
		/// Dy.
		/// </param>
		public void SetButton(float dy){
			this.dy = dy;
			Rect downRect = Rect;
			downRect.y += dy;
			SetDownRect(downRect);
			IsMouseEnabled = true;
		}
		//リストに追加した子オブジェクトのみ移動する
		List<DSpriteManager.SpriteObject> children = new List<DSpriteManager.SpriteObject>(5);
		public void AddChildSprite(DSpriteManager.SpriteObject child){
			children.Add(child);
		}
		/// <summary>
		/// OnDown and OnUp shift children by dy in opposite directions, so they only return to
		/// place when the calls come in pairs.
		/// </summary>
		public override void OnDown(){
			base.OnDown();
			
			for(int i=0;i<children.Count;++i){
				DSpriteManager.SpriteObject child = children[i];
				child.Rect.y += dy;
				child.UpdatePosition();
			}
		}
		public override void OnUp(){
			base.OnUp();
			for(int i=0;i<children.Count;++i){
				DSpriteManager.SpriteObject child = children[i];
				child.Rect.y -= dy;
				child.UpdatePosition();
			}
		}
		public override void Dispose ()
		{
			children.Clear();
			children = null;
			base.Dispose ();
		}
	}
}
