/*
 * Cancels its own position so children keep base-screen coordinates, and rejects touches outside
 * its rectangle before testing children.
 */
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// 子を基準画面の座標のまま置き、タッチを自分の矩形の中に限る
	/// </summary>
	public class MaskObj : GUIObj
	{
		public MaskObj(Rect rect) : base(rect)
		{
			_ChildDrawOffset = new Vector2(-rect.x, -rect.y);
		}

		internal override GUIObj HitTest(Vector2 p)
		{
			return Rect.Contains(p) ? base.HitTest(p) : null;
		}
	}
}
