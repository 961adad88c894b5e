/*
 * A press on this object starts a drag and records where the press and the target began. Each drag
 * update moves the target by the finger's offset, clamped to range.
 */
using UnityEngine;

namespace X2D.Display
{
	/// <summary>
	/// area に触れてドラッグすると target を動かす。
	/// target の位置は range の中 (x, y から width, height まで) に収める
	/// </summary>
	public class DragObject : GUIObj
	{
		private GUIObj target;
		private Rect range;
		private Vector2 start;
		private Vector2 origin;

		public DragObject(Rect area, Rect range, GUIObj target, DragFunc dragEnd = null) : base(area)
		{
			this.target = target;
			this.range = range;
			IsMouseEnabled = true;
			GUIController.Event.MouseDown += mouseDown;
			DragUpdateEvent += drag;
			if (dragEnd != null)
			{
				DragEndEvent += dragEnd;
			}
		}

		private void mouseDown(Vector2 pos, GUIObj hit, int fingerID)
		{
			if (hit != this)
			{
				return;
			}
			start = pos.Scale();
			origin = new Vector2(target.Rect.x, target.Rect.y);
			DragStart(pos, fingerID);
		}

		private void drag(GUIObj sender, Vector2 pos)
		{
			// Origin x 100, start 50 and pos 80 give 130, which a range with x 0 and width 120
			// clamps to 120.
			target.Rect.x = Mathf.Clamp(origin.x + pos.x - start.x, range.x, range.x + range.width);
			target.Rect.y = Mathf.Clamp(origin.y + pos.y - start.y, range.y, range.y + range.height);
		}

		public override void Dispose()
		{
			// The handler is on a static event, so without this the disposed object keeps reacting
			// to presses.
			GUIController.Event.MouseDown -= mouseDown;
			base.Dispose();
		}
	}
}
