/*
 * Draws a textured button using the whole texture. While it is pressed, the button is drawn down_h
 * units lower and its children are shifted by the same amount so they move with it.
 */
using UnityEngine;

namespace VALRAVIO.Scenes.parts
{
	internal class GUIButton : X2D.Display.GUIObj
	{
		private Texture _Texture;
		private Rect _TexCoord;
		public float down_h = 5;

		public GUIButton (Rect rect, Texture tex ,string id) : base(rect)
		{
			_Texture = tex;
			_TexCoord = new Rect(0f, 0f, 1, 1);
			IsMouseEnabled = true;
			ID = id;

		}
		protected override void _OnGUI (Vector2 pos)
		{

			if (IsDown) {
				GUI.DrawTextureWithTexCoords (new Rect (pos.x, pos.y + down_h, this.Rect.width, this.Rect.height), _Texture, _TexCoord);
				_ChildDrawOffset = new Vector2 (0, down_h);
			} else {
				GUI.DrawTextureWithTexCoords (new Rect (pos.x, pos.y, this.Rect.width, this.Rect.height), _Texture, _TexCoord);
				_ChildDrawOffset = Vector2.zero;
			}
		}
		
		/// <summary>
		/// Returns the texture it was given; the next draw uses it.
		/// </summary>
		public Texture SetTexture (Texture texture)
		{
			_Texture = texture;
			return texture;
		}
		
		public override void Dispose ()
		{
			base.Dispose ();
			_Texture = null;
		}
	}
}
