/*
 * Builds an orthographic camera with a SpriteManager child and keeps a table from id to rectangle.
 * ChangeLayout clears the sprites and the table, then reads a layout file, which fills the table,
 * and adds a SpriteObject for each line that has a depth. setLayoutDictionary only adds
 * rectangles. Sprites sit under SpriteRoot, are attached to this controller when added and
 * detached when removed.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using X2D.Display;

namespace X2D.DSpriteManager
{
	/// <summary>
	/// スプライト用のカメラと SpriteManager を持ち、レイアウトからスプライトを置く。
	/// レイアウトは Resources のテキストで、1 行に 1 要素 "id,x,y,width,height[,depth]"。
	/// 矩形は基準画面 (800x480) の座標で、テクスチャ上の矩形 (UV) も同じ値。
	/// depth のある要素はスプライトとして置き、ない要素は GetLayoutRect / GetLayoutUV で引くだけ。
	/// </summary>
	public class SpriteController
	{
		// スプライト用テクスチャの大きさ (UV を 0..1 にする)
		public const float TextureSize = 1024;

		public Camera Camera;
		public SpriteManager Manager { get; set; }

		// 置いたスプライトの親。Rect と ScaleX/ScaleY で実画面に合わせる
		public GUIObj SpriteRoot { get; private set; }

		private readonly Dictionary<string, Rect> layout = new Dictionary<string, Rect>();

		public SpriteController()
		{
			// 1 単位 = 実画面の 1 ピクセル、SpriteManager はカメラの 100 先 (plate はそこから奥行き 1 ずつ)
			GameObject cameraObj = new GameObject("spriteCamera");
			Camera = cameraObj.AddComponent<Camera>();
			Camera.orthographic = true;
			Camera.orthographicSize = Screen.height / 2f;
			GameObject parent = new GameObject("spriteParent");
			parent.transform.parent = cameraObj.transform;
			parent.transform.localPosition = new Vector3(0, 0, 100);
			Manager = parent.AddComponent<SpriteManager>();
			SpriteRoot = new GUIObj(new Rect());
		}

		/// <summary>
		/// いまのスプライトとレイアウトを捨て、path のレイアウトを depth だけ奥行きをずらして置く
		/// </summary>
		public void ChangeLayout(string path, int depth)
		{
			// Clearing first means ids from the previous layout no longer resolve, and rectangles
			// added by setLayoutDictionary are lost as well.
			RemoveSpriteAll();
			layout.Clear();
			foreach (string[] item in read(path))
			{
				if (item.Length > 5)
				{
					// read has just stored this rectangle, and the same value serves as both
					// placement and UV.
					Rect rect = layout[item[0]];
					AddSprite(new SpriteObject(item[0], rect, rect, int.Parse(item[5]) + depth));
				}
			}
		}

		/// <summary>
		/// path のレイアウトの矩形を足す (同じ id は上書き)。スプライトは置かない
		/// </summary>
		public void setLayoutDictionary(string path)
		{
			read(path);
		}

		private List<string[]> read(string path)
		{
			List<string[]> items = new List<string[]>();
			foreach (string line in ((TextAsset)Resources.Load(path)).text.Split('\n'))
			{
				string[] item = line.Trim().Split(',');
				// Blank lines and lines with fewer than five fields are skipped; numbers parse
				// with the invariant culture, so a dot is the decimal mark on any locale, and a
				// bad number throws FormatException.
				if (item.Length < 5)
				{
					continue;
				}
				float[] v = new float[4];
				for (int i = 0; i < 4; i++)
				{
					v[i] = float.Parse(item[i + 1], CultureInfo.InvariantCulture);
				}
				layout[item[0]] = new Rect(v[0], v[1], v[2], v[3]);
				items.Add(item);
			}
			return items;
		}

		// レイアウトにない id は空の矩形
		public Rect GetLayoutRect(string id)
		{
			Rect rect;
			layout.TryGetValue(id, out rect);
			return rect;
		}

		public Rect GetLayoutUV(string id)
		{
			return GetLayoutRect(id);
		}

		public SpriteObject Get(string id)
		{
			// Every child is cast to SpriteObject, so only sprites may be added to SpriteRoot.
			for (int i = 0; i < SpriteRoot.NumChild; i++)
			{
				SpriteObject so = (SpriteObject)SpriteRoot.GetChildAt(i);
				if (so.ID == id)
				{
					return so;
				}
			}
			return null;
		}

		public void AddSprite(SpriteObject so)
		{
			SpriteRoot.AddChild(so);
			so.Attach(this);
		}

		public void RemoveSprite(SpriteObject so)
		{
			so.Detach();
			SpriteRoot.RemoveChild(so);
		}

		public void RemoveSpriteAll()
		{
			// Always takes index 0 because each removal shrinks the child list.
			while (SpriteRoot.NumChild > 0)
			{
				RemoveSprite((SpriteObject)SpriteRoot.GetChildAt(0));
			}
		}
	}
}
