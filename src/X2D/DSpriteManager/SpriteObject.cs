/*
 * A GUIObj that mirrors its state into a sprite of a SpriteController's manager. Each setter first
 * stores its value in a field and pushes it to the sprite only while one is attached, so values
 * set before Attach are applied there. Pressing swaps to the down UV and, unless IsDrag is set, to
 * downRect; releasing restores the up UV and the saved Rect. SetSize and SetPostion shift downRect
 * by the same amounts as Rect, so the pressed offset is kept. Detach removes the sprite and its
 * GameObject, and Dispose asks the controller to remove this object.
 */
using UnityEngine;
using X2D.Display;

namespace X2D.DSpriteManager
{
	/// <summary>
	/// SpriteManager のスプライトとして描く GUIObj。Rect は基準画面の座標、UV はテクスチャ上のピクセル。
	/// 押すと下げ用の UV と矩形 (SetDownTexture, SetDownRect) に替わり、離すと戻る
	/// </summary>
	public class SpriteObject : GUIObj
	{
		protected GameObject _gobj;
		protected bool _IsHidden;

		// ドラッグで動かすものは押しても矩形を替えない
		public bool IsDrag;

		private SpriteController controller;
		private Rect uv;
		private Rect upUV;
		private Rect downUV;
		private Rect upRect;
		private Rect downRect;
		private float rotation;

		/// <summary>
		/// The down UV defaults to the normal UV, so pressing changes the look only after
		/// SetDownTexture.
		/// </summary>
		public SpriteObject(string id, Rect rect, Rect uv, int depth) : this(rect, uv, depth, id, uv)
		{
		}

		public SpriteObject(Rect rect, Rect uv, int depth, string id, Rect downUV) : base(rect)
		{
			ID = id;
			Depth = depth;
			this.uv = uv;
			upUV = uv;
			this.downUV = downUV;
			// Equal to rect at first, so a press moves nothing until SetDownRect.
			downRect = rect;
		}

		public Sprite Sprite { get; private set; }
		public int Depth { get; private set; }

		internal void Attach(SpriteController controller)
		{
			this.controller = controller;
			_gobj = new GameObject(ID);
			_gobj.transform.parent = controller.Manager.transform;
			// Created with zero size; the setters and UpdatePosition below give it the stored
			// texture, color, visibility, rotation, layer and place.
			Sprite = controller.Manager.AddSprite(_gobj, 0, 0, Vector2.zero, Vector2.zero, false);
			SetTexture(uv);
			SetColor(Color);
			SetHidden(_IsHidden);
			SetRotation(rotation);
			SetDrawLayer(Depth);
			UpdatePosition();
		}

		internal void Detach()
		{
			if (Sprite == null)
			{
				return;
			}
			controller.Manager.RemoveSprite(Sprite);
			Object.Destroy(_gobj);
			Sprite = null;
			controller = null;
		}

		public void SetTexture(Rect uv)
		{
			this.uv = uv;
			if (Sprite != null)
			{
				// Pixel rects count y from the top while UVs count from the bottom: with a
				// 512-pixel texture, a 64-high rect at y 0 gives lower-left v = 1 - 64/512 =
				// 0.875.
				Sprite.lowerLeftUV = new Vector2(uv.x / SpriteController.TextureSize, 1 - (uv.y + uv.height) / SpriteController.TextureSize);
				Sprite.uvDimensions = new Vector2(uv.width / SpriteController.TextureSize, uv.height / SpriteController.TextureSize);
			}
		}

		public void SetUpTexture(Rect uv)
		{
			upUV = uv;
		}

		public void SetDownTexture(Rect uv)
		{
			downUV = uv;
		}

		public void SetDownRect(Rect rect)
		{
			downRect = rect;
		}

		public virtual void SetSize(float width, float height)
		{
			// Widening from 100 to 120 also makes a 110-wide downRect 130 wide.
			downRect.width += width - Rect.width;
			downRect.height += height - Rect.height;
			Rect.width = width;
			Rect.height = height;
			UpdatePosition();
		}

		public void SetPostion(Vector2 pos)
		{
			downRect.x += pos.x - Rect.x;
			downRect.y += pos.y - Rect.y;
			Rect.x = pos.x;
			Rect.y = pos.y;
			UpdatePosition();
		}

		/// <summary>
		/// Rect をスプライトに移す (Rect を直接書いたときに呼ぶ)
		/// </summary>
		public void UpdatePosition()
		{
			if (Sprite == null)
			{
				return;
			}
			GUIObj root = controller.SpriteRoot;
			// Centre of Rect scaled and offset by the root, with y flipped because screen y rises
			// upward: root at (0,0) with scale 1, Rect (10,20,100,40) and a 480-high screen give
			// (60, 440).
			Vector3 center = new Vector3(root.Rect.x + (Rect.x + Rect.width / 2) * root.ScaleX,
				Screen.height - root.Rect.y - (Rect.y + Rect.height / 2) * root.ScaleY,
				controller.Manager.transform.position.z);
			_gobj.transform.position = controller.Camera.ScreenToWorldPoint(center);
			Sprite.SetSizeXY(Rect.width * root.ScaleX, Rect.height * root.ScaleY);
		}

		public void SetDrawLayer(int layer)
		{
			Depth = layer;
			if (Sprite != null)
			{
				Sprite.drawLayer = layer;
				// The manager resorts after each layer change.
				controller.Manager.SortDrawingOrder();
			}
		}

		// 度で、画面の奥へ向かう軸のまわり
		public void SetRotation(float angle)
		{
			rotation = angle;
			if (_gobj != null)
			{
				_gobj.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
			}
		}

		public bool IsHidden()
		{
			return _IsHidden;
		}

		public void SetHidden(bool isHidden)
		{
			_IsHidden = isHidden;
			if (Sprite == null)
			{
				return;
			}
			if (isHidden)
			{
				controller.Manager.HideSprite(Sprite);
			}
			else
			{
				controller.Manager.ShowSprite(Sprite);
			}
		}

		public void SetColor(Color color)
		{
			Color = color;
			if (Sprite != null)
			{
				Sprite.SetColor(color);
			}
		}

		public override void OnDown()
		{
			base.OnDown();
			SetTexture(downUV);
			if (!IsDrag)
			{
				// Keeps the pre-press Rect so OnUp can put it back.
				upRect = Rect;
				Rect = downRect;
				UpdatePosition();
			}
		}

		public override void OnUp()
		{
			base.OnUp();
			SetTexture(upUV);
			if (!IsDrag)
			{
				Rect = upRect;
				UpdatePosition();
			}
		}

		/// <summary>
		/// 描画は SpriteManager が行う。ここでは Color の変化 (DTweener など) をスプライトに移す
		/// </summary>
		public override void OnGUI(Vector2 pos)
		{
			// Picks up Color written directly, once per OnGUI call.
			if (Sprite != null && Sprite.color != Color)
			{
				Sprite.SetColor(Color);
			}
		}

		public override void Dispose()
		{
			if (controller != null)
			{
				controller.RemoveSprite(this);
			}
			base.Dispose();
		}
	}
}
