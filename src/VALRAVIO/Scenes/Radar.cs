/*
 * Marks units that lie outside the view. Each tracked unit's world position is projected into
 * layout coordinates. When it falls outside the layer rect, a sprite is pinned to the matching
 * edge or corner, turned toward that side and faded with distance; units inside the rect have
 * their sprite hidden. With isBoss set, only boss units are tracked. Enemy and player sprites live
 * in two pools that share a recycle list, and Update does this work on every call with no
 * throttling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using X2D.DSpriteManager;

namespace VALRAVIO.Scenes
{

	class Radar
	{
		private Rect layer;

		SpriteController spriteController;
		/// <summary>
		/// Depth for every sprite created here; set it before the first sprite is needed.
		/// </summary>
		public int bossDepth;

		CEnemy myself;
		List<CEnemy> enemys;
		List<CEnemy> networkPlayers;


		List<SpriteObject> enemySprites = new List<SpriteObject> ();
		List<SpriteObject> networkPlayerSprites = new List<SpriteObject> ();
		List<SpriteObject> allocateSprite = new List<SpriteObject> ();


		/// <summary>
		/// When true, non-boss units are skipped and get no sprite.
		/// </summary>
		private bool isBoss;

		public Radar (Rect layer, SpriteController spriteController, bool isBoss = true)
		{
			this.spriteController = spriteController;
			this.layer = layer;
			this.isBoss = isBoss;
		}

		public void Update ()
		{

			// The first call that finds the own unit only fetches the lists; drawing starts on the
			// next call.
			if (myself == null) {
				myself = NetworkManager.GetMySelf ();
				if (myself != null) {
					enemys = NetworkManager.GetEnemys ();
					networkPlayers = NetworkManager.GetOtherPlayer ();
				}
				return;
			}


			int enemyObjsCount = 0;
			// Count + 1 means the existing pool covered every unit. Once the pool runs out,
			// loopLength records the first unit still lacking a sprite, and the rest are handled
			// after trimming. For example, with isBoss off, 5 enemies and 3 sprites: units 0 to 2
			// reuse sprites, loopLength becomes 3, and units 3 and 4 get sprites below.
			int loopLength = enemys.Count + 1;
			for (int i = 0; i < enemys.Count; i++) {
				if (enemyObjsCount > enemySprites.Count - 1) {
					loopLength = i;
					break;
				}

				CEnemy e = enemys [i];
				if (isBoss && !e.isBoss) {
					continue;
				}
		
				setSprite (e.transform.localPosition, enemySprites [enemyObjsCount]);
				enemyObjsCount++;
			}
		
			int playerObjsCount = 0;
			int playerLoopLength = networkPlayers.Count + 1;
			for (int i = 0; i < networkPlayers.Count; i++) {
				if (playerObjsCount > networkPlayerSprites.Count - 1) {
					playerLoopLength = i;
					break;
				}
				CEnemy e = networkPlayers [i];
				if (isBoss && !e.isBoss) {
					continue;
				}
		
				setSprite (e.transform.localPosition, networkPlayerSprites [playerObjsCount]);
				playerObjsCount++;
			}
		
				// Unused sprites from either pool are parked before the extension loops run, so a
				// sprite freed from the player pool can serve a new enemy in the same call.
				if (enemySprites.Count > enemyObjsCount) {
					while (enemySprites.Count > enemyObjsCount) {
						SpriteObject removeSprite = enemySprites [enemyObjsCount];
						enemySprites.Remove (removeSprite);
						removeSprite.SetHidden (true);
						allocateSprite.Add (removeSprite);
					}
				}
			
				if (networkPlayerSprites.Count > playerObjsCount) {
					while (networkPlayerSprites.Count > playerObjsCount) {
						SpriteObject removeSprite = networkPlayerSprites [playerObjsCount];
						networkPlayerSprites.Remove (removeSprite);
						removeSprite.SetHidden (true);
						allocateSprite.Add (removeSprite);
					}
				}

			// Extends the enemy pool, taking from allocateSprite first and creating new sprites
			// after that.
			if (loopLength < enemys.Count) {
				for (int i = loopLength; i < enemys.Count; i++) {
					CEnemy e = enemys [i];
					if (isBoss && !e.isBoss) {
						continue;
					}
					SpriteObject ej = null;
					if (allocateSprite.Count > 0) {
						ej = allocateSprite [0];
						allocateSprite.Remove (ej);
						ej.SetHidden (false);
					} else {
						ej = createSprite ();
					}

					setSprite (e.transform.localPosition, ej);
					enemySprites.Add (ej);
				}
			}

			if (playerLoopLength < networkPlayers.Count) {
				for (int i = playerLoopLength; i < networkPlayers.Count; i++) {
					CEnemy e = networkPlayers [i];
					if (isBoss && !e.isBoss) {
						continue;
					}
					SpriteObject ej = null;
					if (allocateSprite.Count > 0) {
						ej = allocateSprite [0];
						allocateSprite.Remove (ej);
						ej.SetHidden (false);
					} else {
						ej = createSprite ();
					}

					setSprite (e.transform.localPosition, ej);
					networkPlayerSprites.Add (ej);
				}
			}
			
		}

		/// <summary>
		/// WorldToScreenPoint gives pixels with y growing upward. Dividing by the screen scale
		/// moves them into layout units, and layer.height + layer.y - y flips y onto the layer's
		/// downward axis when placing the sprite.
		/// </summary>
		void setSprite (Vector3 position, SpriteObject target)
		{
			Vector3 enemyPosition = Camera.main.WorldToScreenPoint (position);
			enemyPosition.x = enemyPosition.x / X2D.DScreen.ScreenScaleX;
			enemyPosition.y = enemyPosition.y / X2D.DScreen.ScreenScaleY;
			enemyPosition.z = 0;
 
			// A unit strictly inside the layer is already in view, so its sprite is hidden.
			if (layer.x < enemyPosition.x && enemyPosition.x < layer.width + layer.x
				&& layer.y < enemyPosition.y && enemyPosition.y < layer.height + layer.y) {
					
				target.SetHidden (true);
				return;
			}
				
			target.SetHidden (false);
			float rad = 0;
			float x = 0;
			float y = 0;
				
			// Sprites are kept moliginX units off the edges; the extra 10 in height adds clearance
			// only at the bottom edge.
			float moliginX = 10;
			
			float width = target.Rect.width + moliginX;
			float height = target.Rect.height + 10 + moliginX;
				
			// The column (left, right or middle) picks x, and the row picks y and the angle: 180
			// left, 0 right, 90 above, -90 below, and ±135 or ±45 at the corners. 180 is added
			// when the angle is applied, so a unit off the right edge is drawn at 180 degrees.
			if (enemyPosition.x < layer.x) {
				x = (moliginX + layer.x);

				if (enemyPosition.y < layer.y) {
					rad = -135;
					y = layer.height + layer.y - height;
				} else if (enemyPosition.y > layer.height + layer.y) {
					rad = 135;
					y = moliginX + layer.y;
				} else {
					rad = 180;
					y = layer.height + layer.y - enemyPosition.y - target.Rect.height / 2;
				}
			} else if (enemyPosition.x > layer.width + layer.x) {
				x = layer.width + layer.x - width;
				if (enemyPosition.y < layer.y) {
					rad = -45;
					y = layer.height + layer.y - height;
				} else if (enemyPosition.y > layer.height + layer.y) {
					rad = 45;
					y = moliginX + layer.y;
				} else {
					rad = 0;
					y = layer.height + layer.y - enemyPosition.y - target.Rect.height / 2;
				}
			} else {
				x = enemyPosition.x - target.Rect.height / 2;
					
				if (enemyPosition.y < layer.y) {
					rad = -90;
					y = layer.height + layer.y - height;
				}else	if (enemyPosition.y > layer.height + layer.y) {
					rad = 90;
					y = moliginX + layer.y;
				}
			}
				
			float distance_x;
				
			if (enemyPosition.x < 0) {
			distance_x = -enemyPosition.x;
			} else if (enemyPosition.x > layer.width) {
			distance_x = enemyPosition.x - layer.width - layer.x;
			} else {
			distance_x = 0;
			}
				
			float distance_y;
			if (enemyPosition.y < 0) {
			distance_y = -enemyPosition.y;
			} else if (enemyPosition.y >layer.height) {
			distance_y = enemyPosition.y - layer.height - layer.y;
			} else {
			distance_y = 0;
			}
				
			// Distance beyond the edge drives alpha: full up to 100, then a linear drop to 0.2 at
			// 600 and beyond. For example, a distance of 350 gives 1 - 250 / 500 * 0.8 = 0.6.
			float distance = Mathf.Sqrt ((distance_x * distance_x) + (distance_y * distance_y));
			float alpha = 1;
			float useAlphaDistance = 100;
			float noneDistance = 600;
		
			if (useAlphaDistance < distance) {
				if (distance < noneDistance) {
					alpha = 1 - ((distance - useAlphaDistance) / (noneDistance - useAlphaDistance) * 0.8f);
				} else {
					alpha = 0.2f;
				}
				
			}
				
			target.SetPostion (new Vector2 (x, y));
			target.SetRotation (rad + 180);
			target.Color.a = alpha;
			target.SetColor (target.Color);


		}
		
		int sCount = 0;
		/// <summary>
		/// Makes a 60 by 60 sprite with the layout UV, registers it with spriteController and
		/// numbers its name with sCount.
		/// </summary>
		SpriteObject createSprite ()
		{
			Rect uv = spriteController.GetLayoutUV ("ya");
			SpriteObject so = new SpriteObject ("radarSprite" + sCount, new Rect (0, 0, 60, 60), uv, bossDepth);
			spriteController.AddSprite (so);
			sCount++;
			return so;
		}

		public void Clean ()
		{
			// Drops the pools, the recycle list and the unit references; Update must not run after
			// this.
			enemySprites.Clear ();
			networkPlayerSprites.Clear ();
			enemySprites = null;
			networkPlayerSprites = null;

			allocateSprite.Clear ();
			allocateSprite = null;

			myself = null;
			enemys = null;
			networkPlayers = null;
			spriteController = null;

		}

	}

}
