/*
 * Turns mouse button 0 into presses and releases on two display trees. Each Update advances
 * DTweener, converts the mouse to a top-left-origin position, hit-tests Stage before the sprite
 * root, calls OnDown, OnUp and Drag on the objects found, and raises Event.MouseDown or MouseUp.
 * Awake creates the SpriteController and gives both roots DScreen's offset and scale, so DScreen
 * must be set up before this component wakes. The mouse is always finger 0; pressed and drags keep
 * per-finger state between a down and its up.
 */
using System.Collections.Generic;
using UnityEngine;
using X2D.Animation;
using X2D.Display;
using X2D.DSpriteManager;

namespace X2D
{
	/// <summary>
	/// pos: 実画面の位置 (左上が原点)、hit: そこにある一番上のマウス有効な GUIObj (なければ null)
	/// </summary>
	public delegate void MouseEventHandler(Vector2 pos, GUIObj hit, int fingerID);

	/// <summary>
	/// 毎フレーム、マウス (タッチ) を読み、GUI の表示ツリーとスプライトを上から調べて
	/// Event.MouseDown / MouseUp を送る。DTweener もここで進める。
	/// DScreen.Init() の後に足すこと。
	/// </summary>
	public class GUIController : MonoBehaviour
	{
		public static class Event
		{
			public static event MouseEventHandler MouseDown;
			public static event MouseEventHandler MouseUp;

			internal static void Send(bool isDown, Vector2 pos, GUIObj hit, int fingerID)
			{
				// With no subscribers the handler is null and nothing is sent.
				MouseEventHandler handler = isDown ? MouseDown : MouseUp;
				if (handler != null)
				{
					handler(pos, hit, fingerID);
				}
			}
		}

		// false の間はイベントを送らない
		public static bool IsMouseEnabled = true;

		// GUI の表示ツリーの根 (スプライトより上)
		public static readonly GUIObj Stage = new GUIObj(new Rect());

		public static SpriteController SpriteController { get; private set; }

		// 押されている要素とドラッグ中の要素 (指ごと)
		static readonly Dictionary<int, GUIObj> pressed = new Dictionary<int, GUIObj>();
		internal static readonly Dictionary<int, GUIObj> drags = new Dictionary<int, GUIObj>();

		void Awake()
		{
			SpriteController = new SpriteController();
			foreach (GUIObj root in new GUIObj[] { Stage, SpriteController.SpriteRoot })
			{
				root.Rect = new Rect(DScreen.BlackRect.width, DScreen.BlackRect.height, 0, 0);
				root.ScaleX = DScreen.ScreenScaleX;
				root.ScaleY = DScreen.ScreenScaleY;
			}
		}

		void Update()
		{
			DTweener.Update(Time.deltaTime);

			// Input.mousePosition has its origin at the bottom left, so y is flipped: on a
			// 600-pixel-high screen, mouse y 100 becomes 500.
			Vector2 pos = new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y);
			GUIObj drag;
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				down(pos, 0);
			}
			// Up is checked even in the frame of a down. A drag that ends gets its final Drag call
			// from up rather than from the move branch below.
			if (UnityEngine.Input.GetMouseButtonUp(0))
			{
				up(pos, 0);
			}
			else if (drags.TryGetValue(0, out drag))
			{
				drag.Drag(pos.Scale(), false);
			}
		}

		void OnGUI()
		{
			Stage.OnGUI(Vector2.zero);
			SpriteController.SpriteRoot.OnGUI(Vector2.zero);
		}

		static GUIObj hitTest(Vector2 pos)
		{
			// The sprite root is tested only when no Stage object is hit.
			return Stage.HitTest(pos) ?? SpriteController.SpriteRoot.HitTest(pos);
		}

		static void down(Vector2 pos, int fingerID)
		{
			if (!IsMouseEnabled)
			{
				return;
			}
			GUIObj hit = hitTest(pos);
			if (hit != null)
			{
				pressed[fingerID] = hit;
				hit.OnDown();
			}
			Event.Send(true, pos, hit, fingerID);
		}

		static void up(Vector2 pos, int fingerID)
		{
			GUIObj obj;
			if (pressed.TryGetValue(fingerID, out obj))
			{
				pressed.Remove(fingerID);
				obj.OnUp();
			}
			if (drags.TryGetValue(fingerID, out obj))
			{
				drags.Remove(fingerID);
				obj.Drag(pos.Scale(), true);
			}
			// Releasing and ending drags happen even while input is disabled, so nothing stays
			// held; only the MouseUp event is withheld.
			if (IsMouseEnabled)
			{
				Event.Send(false, pos, hitTest(pos), fingerID);
			}
		}
	}
}
