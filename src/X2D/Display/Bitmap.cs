/*
 * Draws one texture stretched over its rectangle and tinted by Color; with no texture nothing is
 * drawn, but children still are.
 */
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// テクスチャを Rect の大きさで描く
	/// </summary>
	public class Bitmap : GUIObj
	{
		private Texture _Texture;

		public Bitmap(Rect rect, Texture texture) : base(rect)
		{
			_Texture = texture;
		}

		public void SetTexture(Texture texture)
		{
			_Texture = texture;
		}

		protected override void _OnGUI(Vector2 pos)
		{
			if (_Texture == null)
			{
				return;
			}
			GUI.color = Color;
			// UV 0..1 uses the whole texture.
			GUI.DrawTextureWithTexCoords(new Rect(pos.x, pos.y, Rect.width, Rect.height), _Texture, new Rect(0, 0, 1, 1));
		}
	}
}
