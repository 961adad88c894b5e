/*
 * Builds one sprite mesh for a background. Without a material it draws one flat rectangle of width
 * by height, tinted with color. With a material it measures the texture in world units through the
 * current camera. It then draws either one quad with stretched UVs or, when isReverse is set, a
 * grid of mirrored tiles.
 */
using UnityEngine;

class BackGround : MonoBehaviour {
	public Color color = Color.white;
	SpriteManager sm;
	public Material material;
	public bool isReverse;
	public float width;
	public float height;
	Sprite bg;
	Color old;
	
	void Start () {
		// Disabling the component stops Update, so color changes only reach the sprite after
		// something enables it again.
		enabled = false;
		// The tiling loop moves and rotates the transform for each tile, so the start position is
		// saved here and restored at the end.
		Vector3 center = transform.position;
		
		sm = gameObject.AddComponent<SpriteManager>();
		if(material == null){
			sm.renderer.material = new Material(Shader.Find("Mobile/Particles/Alpha Blended"));
			bg = sm.AddSprite(gameObject,width,height,Vector2.zero,Vector2.zero,false);
			bg.SetColor(color);
			transform.position = center;
			return;
		}
		// Mapping screen points (0,0) and (texture width, texture height) through the camera gives
		// how much world space one copy of the texture covers.
		Vector3 min = cam.currentCam.camera.ScreenToWorldPoint(Vector3.zero);
		Vector3 max = cam.currentCam.camera.ScreenToWorldPoint(new Vector3(material.mainTexture.width,material.mainTexture.height));
		float mw = max.x - min.x;
		float mh = max.y - min.y;
		// Tile counts round up so the grid covers the whole area, e.g. width 5 with mw 2 gives 3
		// columns.
		int wBlock = Mathf.CeilToInt(width/mw);
		int hBlock = Mathf.CeilToInt(height/mh);
		// More than 50 tiles ends setup with a log message, and no sprite is added.
		if(wBlock * hBlock > 50){
			Debug.Log("alloc "+wBlock*hBlock);
			return;
		}
		if(!isReverse){
			sm.allocBlockSize = 1;
		}else{
			sm.allocBlockSize = wBlock*hBlock;
		}
		
		sm.renderer.material = material;
		if(!isReverse){
			// The UV range is the unrounded tile count, e.g. width 5 and mw 2 give 2.5 on the U
			// axis.
			bg = sm.AddSprite(gameObject,width,height,Vector2.zero,new Vector2(width/mw,height/mh),false);
		}else{
			// Odd rows are turned 180 degrees about X and odd columns 180 degrees about Y, so
			// neighbouring tiles mirror each other; row 1, column 1 gets Euler (180,180,0).
			for(int i=0;i<hBlock;++i){
				int rot = 0;
				if(i%2==1){
					rot = 180;
				}
				for(int j=0;j<wBlock;++j){
					if(j%2==0){
						transform.rotation = Quaternion.Euler(new Vector3(rot,0,0));
						transform.position = new Vector3(mw*j,mh*i);
						sm.AddSprite(gameObject,mw,mh,Vector2.zero,new Vector2(1,1),false);
					}else{
						transform.rotation = Quaternion.Euler(new Vector3(rot,180,0));
						transform.position = new Vector3(mw*j,mh*i);
						sm.AddSprite(gameObject,mw,mh,Vector2.zero,new Vector2(1,1),false);
					}
				}
			}
		}

		transform.position = center;
		transform.rotation = Quaternion.identity;
	}
	void Update(){
		if(old != color){
			bg.SetColor(color);
			old = color;
		}
	}
}
