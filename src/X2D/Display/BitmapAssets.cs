/*
 * Builds a 2x2 solid black texture without mipmaps once, on first use of the class, to be
 * stretched over any area.
 */
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// 塗りつぶし用のテクスチャ
	/// </summary>
	public static class BitmapAssets
	{
		public static readonly Texture2D Black = Fill(Color.black);

		private static Texture2D Fill(Color color)
		{
			Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			tex.SetPixels(0, 0, 2, 2, new Color[] { color, color, color, color });
			tex.Apply();
			return tex;
		}
	}
}
