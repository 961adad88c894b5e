// Stand-in for SpriteManager and Sprite, the third-party sprite renderer (a Unity
// plug-in script, so it compiles with the game). It keeps its sprites' data and
// draws nothing: a sprite is a quad of width x height centred on its client's
// transform, with lower-left UV and UV size in 0..1 of the manager's texture.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
	// how many sprites the manager grows by when it runs out of room
	public int allocBlockSize = 10;

	List<Sprite> sprites = new List<Sprite>();

	void Awake()
	{
		if (GetComponent<MeshFilter>() == null)
		{
			gameObject.AddComponent<MeshFilter>();
		}
		if (GetComponent<MeshRenderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
	}

	public Sprite AddSprite(GameObject client, float width, float height, Vector2 lowerLeftUV, Vector2 UVDimensions, bool billboarded)
	{
		Sprite sprite = new Sprite();
		sprite.client = client;
		sprite.SetSizeXY(width, height);
		sprite.lowerLeftUV = lowerLeftUV;
		sprite.uvDimensions = UVDimensions;
		sprite.billboarded = billboarded;
		sprites.Add(sprite);
		return sprite;
	}

	public void RemoveSprite(Sprite sprite)
	{
		sprites.Remove(sprite);
	}

	public void HideSprite(Sprite sprite)
	{
		sprite.hidden = true;
	}

	public void ShowSprite(Sprite sprite)
	{
		sprite.hidden = false;
	}

	// the draw order follows drawLayer, lowest first
	public void SortDrawingOrder()
	{
		sprites = sprites.OrderBy(s => s.drawLayer).ToList();
	}
}

public class Sprite
{
	public GameObject client;
	public int drawLayer;
	public bool hidden;
	public bool billboarded;
	public float width;
	public float height;
	public Vector2 lowerLeftUV;
	public Vector2 uvDimensions;
	public Color color = Color.white;

	public void SetSizeXY(float width, float height)
	{
		this.width = width;
		this.height = height;
	}

	public void SetColor(Color c)
	{
		color = c;
	}
}
