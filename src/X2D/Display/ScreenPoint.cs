/*
 * Removes the band offset and then divides by the scale, so DScreen.Init must run first; on a
 * 1000x480 screen, x 150 maps to 50.
 */
using UnityEngine;

namespace X2D.Display
{
	public static class ScreenPoint
	{
		/// <summary>
		/// 実画面の位置 (左上が原点) を基準画面の位置にする
		/// </summary>
		public static Vector2 Scale(this Vector2 pos)
		{
			return new Vector2((pos.x - DScreen.BlackRect.width) / DScreen.ScreenScaleX, (pos.y - DScreen.BlackRect.height) / DScreen.ScreenScaleY);
		}
	}
}
