/*
 * Tree of display nodes that draws parents before children and hit-tests the last-added child
 * first. Each node's Rect is relative to its parent's child origin, shifted by _ChildDrawOffset.
 * Drags are routed by finger through GUIController.drags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace X2D.Display
{
	public delegate void DragFunc(GUIObj sender, Vector2 pos);

	/// <summary>
	/// 表示ツリーの要素。Rect は親から見た位置と大きさ、子は親の左上 (+ _ChildDrawOffset) を原点に置く。
	/// ScaleX/ScaleY は子に掛かる倍率 (実画面に合わせる根で使う)。
	/// </summary>
	public class GUIObj
	{
		public Rect Rect;
		public Color Color = Color.white;
		public string ID;
		public bool IsMouseEnabled;
		public float ScaleX = 1;
		public float ScaleY = 1;

		protected Vector2 _ChildDrawOffset;

		readonly List<GUIObj> children = new List<GUIObj>();

		// ドラッグ中の位置は基準画面の座標
		public event DragFunc DragUpdateEvent;
		public event DragFunc DragEndEvent;

		public GUIObj(Rect rect)
		{
			Rect = rect;
		}

		public GUIObj Parent { get; private set; }
		public bool IsDown { get; private set; }
		public bool IsDisposed { get; private set; }
		public int NumChild { get { return children.Count; } }

		public GUIObj GetChildAt(int index)
		{
			return children[index];
		}

		/// <summary>
		/// 子を一番上に足す (ほかの親からは外れる)
		/// </summary>
		public GUIObj AddChild(GUIObj child)
		{
			// Reparenting detaches the child from its old parent first, so a node is never in two
			// child lists.
			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child);
			}
			child.Parent = this;
			children.Add(child);
			return child;
		}

		public void RemoveChild(GUIObj child)
		{
			if (children.Remove(child))
			{
				child.Parent = null;
			}
		}

		public virtual void Dispose()
		{
			// Leaves the parent first, then disposes a snapshot of the children, because each
			// child removes itself from this list.
			if (Parent != null)
			{
				Parent.RemoveChild(this);
			}
			foreach (GUIObj child in children.ToArray())
			{
				child.Dispose();
			}
			DragUpdateEvent = null;
			DragEndEvent = null;
			IsDisposed = true;
		}

		public virtual void OnDown()
		{
			IsDown = true;
		}

		public virtual void OnUp()
		{
			IsDown = false;
		}

		/// <summary>
		/// 指が離れるまで DragUpdateEvent、離れたら DragEndEvent を送る
		/// </summary>
		public void DragStart(Vector2 pos, int fingerID)
		{
			// Holds one node per finger; a new drag on the same finger replaces the old one.
			GUIController.drags[fingerID] = this;
		}

		internal void Drag(Vector2 pos, bool isEnd)
		{
			DragFunc func = isEnd ? DragEndEvent : DragUpdateEvent;
			if (func != null)
			{
				func(this, pos);
			}
		}

		/// <summary>
		/// 位置 p (親の座標) にある一番上のマウス有効な要素。後に足した子ほど上
		/// </summary>
		internal virtual GUIObj HitTest(Vector2 p)
		{
			// Converts p into child space: Rect x 100, ScaleX 2 and p.x 300 give (300-100)/2 = 100
			// before the offset, while this node's own test uses p unconverted.
			Vector2 local = new Vector2((p.x - Rect.x) / ScaleX - _ChildDrawOffset.x, (p.y - Rect.y) / ScaleY - _ChildDrawOffset.y);
			for (int i = children.Count - 1; i >= 0; i--)
			{
				GUIObj hit = children[i].HitTest(local);
				if (hit != null)
				{
					return hit;
				}
			}
			return IsMouseEnabled && Rect.Contains(p) ? this : null;
		}

		/// <summary>
		/// pos (自分の左上、基準画面の座標) に自分を描き、子を描く
		/// </summary>
		public virtual void OnGUI(Vector2 pos)
		{
			_OnGUI(pos);
			pos += _ChildDrawOffset;
			// Draws from a snapshot so drawing code may change the children.
			foreach (GUIObj child in children.ToArray())
			{
				child.OnGUI(new Vector2(pos.x + child.Rect.x, pos.y + child.Rect.y));
			}
		}

		protected virtual void _OnGUI(Vector2 pos)
		{
		}
	}
}
