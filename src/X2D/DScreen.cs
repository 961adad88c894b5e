/*
 * Init fits the 800x480 base screen to the real screen with one uniform scale and records the band
 * offsets that ScreenPoint.Scale subtracts.
 */
using UnityEngine;

namespace X2D
{
	/// <summary>
	/// 基準画面 (800x480) と実際の画面の対応。
	/// 基準画面は縦横の比を保ったまま拡大し、余りは左右または上下の黒帯になる。
	/// </summary>
	public static class DScreen
	{
		public static readonly Rect BaseRect = new Rect(0, 0, 800, 480);

		// 黒帯: width は左の帯の幅、height は上の帯の高さ
		public static Rect BlackRect;

		public static float ScreenScaleX = 1;
		public static float ScreenScaleY = 1;

		public static void Init()
		{
			float scale = Mathf.Min(Screen.width / BaseRect.width, Screen.height / BaseRect.height);
			ScreenScaleX = scale;
			ScreenScaleY = scale;
			// On a 1000x480 screen the scale is min(1.25, 1) = 1, which leaves 100-pixel side
			// bands and no top band.
			BlackRect = new Rect(0, 0, (Screen.width - BaseRect.width * scale) / 2, (Screen.height - BaseRect.height * scale) / 2);
		}
	}
}
