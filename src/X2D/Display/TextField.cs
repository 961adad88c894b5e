/*
 * Draws Text as a GUI label with the given style, tinted with Color; isMouseEnabled defaults to
 * false and is passed on to IsMouseEnabled.
 */
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// 文字列を style で描く。既定ではタッチを下へ通す
	/// </summary>
	public class TextField : GUIObj
	{
		private GUIStyle _Style;

		public string Text { get; set; }

		public TextField(string text, Rect rect, GUIStyle style, bool isMouseEnabled = false) : base(rect)
		{
			Text = text;
			_Style = style;
			IsMouseEnabled = isMouseEnabled;
		}

		protected override void _OnGUI(Vector2 pos)
		{
			GUI.color = Color;
			// Only the Rect's size is used here; the position comes from pos, which the display
			// tree passes in.
			GUI.Label(new Rect(pos.x, pos.y, Rect.width, Rect.height), Text, _Style);
		}
	}
}
