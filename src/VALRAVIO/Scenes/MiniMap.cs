/*
 * Draws a sprite-based minimap. On each tick, at most once per updateInterval seconds, it maps the
 * own unit, enemies and other players from world space into the layer rect, skips anything beyond
 * the range, and draws walls as thin rotated bars clipped to a circle. Sprites come from three
 * per-type pools (enemy, player, boss). Entries not used in a tick are hidden and parked in a
 * shared recycle list, and getSpriteObject draws from that list before creating new sprites.
 * InitTextrue has to run before the own unit is found, because setSprite reads its UV rects and
 * sizes when sprites are first set up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using X2D.DSpriteManager;

namespace VALRAVIO.Scenes
{


	/// <summary>
	/// スプライトでミニマップを生成する
	/// </summary>
	class MiniMap
	{
		/// <summary>
		/// 表示に利用するレイアウト
		/// </summary>
		private Rect layer;
		/// <summary>
		/// 自機を中心に表示させるか
		/// </summary>
		private bool isCenterMyself;
		/// <summary>
		/// マップの縮尺
		/// </summary>
		private float scale;
		
		/// <summary>
		/// Squared world range, so distances can be checked against sqrMagnitude without a square
		/// root.
		/// </summary>
		private float range_sq;
		
		/// <summary>
		/// 自機のスプライト
		/// </summary>
		SpriteObject myselfSprites;
		/// <summary>
		/// 自機データ
		/// </summary>
		CEnemy myself;
		/// <summary>
		/// 敵情報
		/// </summary>
		List<CEnemy> enemys;

		/// <summary>
		/// Other players, fetched together with the enemy list once the own unit exists.
		/// </summary>
		List<CEnemy> networkPlayers;

		/// <summary>
		/// 敵情報
		/// </summary>
		List<SpriteObject> enemySprites = new List<SpriteObject> ();

		/// <summary>
		/// Pool for non-boss network players, indexed in the order they are drawn within a tick.
		/// </summary>
		List<SpriteObject> networkPlayerSprites = new List<SpriteObject> ();

		/// <summary>
		/// Shared by bosses from both the enemy list and the player list, so one running counter
		/// indexes it across both loops.
		/// </summary>
		List<SpriteObject> bossSprites = new List<SpriteObject> ();

		/// <summary>
		/// One bar per wall, indexed by the wall's position in the enumeration that showWall walks.
		/// </summary>
		List<SpriteObject> wallSprites = new List<SpriteObject> ();

		SpriteController spriteController;
		
		/// <summary>
		/// Depth is passed by value when a sprite is created, so changing these fields only affects
		/// sprites made afterwards; players also use enemydepth.
		/// </summary>
		public int walldepth = 100;
		public int mydepth = 102;

		public int enemydepth = 101;
		public int bossdepth = 101;

		/// <summary>
		/// Seconds between redraws; oldUpdate holds the Time.time of the last redraw.
		/// </summary>
		float updateInterval;
		float oldUpdate;

		/// <summary>
		/// Hidden sprites released by any of the three pools, handed back out in list order by
		/// getSpriteObject.
		/// </summary>
		private List<SpriteObject> allocateSprite = new List<SpriteObject> ();

		/// <summary>
		/// Nothing in this class assigns it, so with isCenterMyself off the map is centred on the
		/// origin.
		/// </summary>
		private Vector3 stageCenter = Vector3.zero;


		/// <summary>
		/// Wall angles in radians, kept in step with wallSprites by index.
		/// </summary>
		List<float> wallrad = new List<float> ();

		/// <summary>
		/// Selects the pool, depth, UV and size used for a sprite.
		/// </summary>
		enum UnitType
		{
			myself,
				player,
				enemy,
				boss
		}

		/// <param name="layer">表示に利用するレイアウト</param>
		/// <param name="range">表示するマップの範囲</param>
		/// <param name="isCenterMyself">中心を自機に持ってくるか</param>
		public MiniMap (Rect layer, float miniRadius, float range, 
		                bool isCenterMyself, SpriteController spriteController,
		                float updateInterval)
		{
			this.layer = layer;
			range_sq = range * range;

			// scale turns world distance into layer units so that range lands exactly on
			// miniRadius. For example, miniRadius 50 and range 500 give scale 0.1 and range_sq
			// 250000.
			scale = miniRadius / range;
			
			this.isCenterMyself = isCenterMyself;
			this.spriteController = spriteController;
			this.updateInterval = updateInterval;
		}

		/// <summary>
		/// When true, bosses go into the enemy or player pool like everyone else, and each such
		/// sprite is tinted blue when its tag matches the own unit's tag and red otherwise.
		/// </summary>
		public static bool ShowTag = false;

		public void Update ()
		{

			if (Time.time - oldUpdate < updateInterval) {
				return;
			}

			// Nothing is drawn until the own unit exists. Once it is found, its sprite is created
			// and the enemy and player lists are fetched and kept for every later tick, but that
			// tick still returns without drawing.
			if (myself == null) {
				myself = NetworkManager.GetMySelf ();
				if (myself != null) {
					myselfSprites = createSprite (0, 0, mydepth);
					spriteController.AddSprite (myselfSprites);
					setSprite (myselfSprites, UnitType.myself);
					enemys = NetworkManager.GetEnemys ();
					networkPlayers = NetworkManager.GetOtherPlayer ();
				}
				return;
			}

			// oldUpdate is set only after the own unit is known, so while it is missing the lookup
			// above repeats on every call once the first interval has passed.
			oldUpdate = Time.time;



			Vector3 center = stageCenter;

			if (isCenterMyself)
				center = myself.transform.position;
				
			// The own sprite goes through the same mapping, so with isCenterMyself on it lands on
			// the layer centre. Subtracting half the sprite size centres each sprite on its mapped
			// point.
			Vector2 centerP = getPoint (center, myself.transform.localPosition);

			myselfSprites.SetPostion (new Vector2 (centerP.x - myselfSprites.Rect.width / 2, centerP.y - myselfSprites.Rect.height / 2));
			myselfSprites.SetRotation (myself.transform.localRotation.eulerAngles.z - 135);
            
			// The counters double as the next index into each pool, so sprites are reused in the
			// same order every tick.
			int enemyObjsCount = 0;
			int bossObjsCount = 0;
			for (int i = 0; i < enemys.Count; i++) {
				CEnemy e = enemys [i];

				if(e.isDead)
					continue;

				Vector2 p = Vector2.zero;
				if (e != null) {
					p = getPoint (center, e.transform.localPosition);

					// getPoint returns Vector2.zero for units outside the range, so any unit whose
					// point equals zero gets no sprite this tick.
					if (p == Vector2.zero)
						continue;
				}

				if (e.isBoss && !ShowTag) {
					SpriteObject ej = getSpriteObject (UnitType.boss, bossObjsCount);
					ej.SetPostion (new Vector2 (p.x - ej.Rect.width / 2, p.y - ej.Rect.height / 2));
					bossObjsCount++;
				} else {
					SpriteObject ej = getSpriteObject (UnitType.enemy, enemyObjsCount);
					ej.SetPostion (new Vector2 (p.x - ej.Rect.width / 2, p.y - ej.Rect.height / 2));
					enemyObjsCount++;

					if (ShowTag) {
						if (myself.tag == e.tag) {
							ej.SetColor (Color.blue);
						} else {
							ej.SetColor (Color.red);
						}
					}
				}

			}

			int playerObjsCount = 0;
			// Players follow the same rules as enemies, except that non-boss entries use the
			// player pool; bossObjsCount carries on from the enemy loop.
			for (int i = 0; i < networkPlayers.Count; i++) {
				CEnemy e = networkPlayers [i];

				if(e.isDead)
					continue;
				
				Vector2 p = Vector2.zero;
				if (e != null) {
					p = getPoint (center, e.transform.localPosition);
					if (p == Vector2.zero)
						continue;
				}

				if (e.isBoss && !ShowTag) {
					SpriteObject ej = getSpriteObject (UnitType.boss, bossObjsCount);
					ej.SetPostion (new Vector2 (p.x - ej.Rect.width / 2, p.y - ej.Rect.height / 2));
					bossObjsCount++;
				} else {
					SpriteObject ej = getSpriteObject (UnitType.player, playerObjsCount);
					ej.SetPostion (new Vector2 (p.x - ej.Rect.width / 2, p.y - ej.Rect.height / 2));
					
					if (ShowTag) {
						if (myself.tag == e.tag) {
							ej.SetColor (Color.blue);
						} else {
							ej.SetColor (Color.red);
						}
					
					}
					playerObjsCount++;
				}

			}
			
			
				// Sprites past the count used this tick are hidden and parked for reuse. Removing
				// the entry at index count each time shrinks the list until its size equals the
				// count; for example, 5 enemy sprites and 3 drawn enemies move entries 3 and 4 to
				// allocateSprite.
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

			if (bossSprites.Count > bossObjsCount) {
				
				while (bossSprites.Count > bossObjsCount) {
					SpriteObject bossSprite = bossSprites [bossObjsCount];
					bossSprites.Remove (bossSprite);
					bossSprite.SetHidden (true);
					allocateSprite.Add (bossSprite);
				}
			}
			// Walls are refreshed on the same throttled tick.
			showWall ();
		}

		/// <summary>
		/// Returns the index-th sprite of the type's pool. Callers ask for indexes in order from 0,
		/// so a missing sprite belongs at the end of the pool. It is taken from allocateSprite and
		/// unhidden, or else created and registered with spriteController, then given the type's UV
		/// and size and appended. Bosses get bossdepth; players and enemies get enemydepth.
		/// </summary>
		SpriteObject getSpriteObject (UnitType type, int index)
		{

			SpriteObject so = null;
			int depth = enemydepth;
			switch (type) {
			case UnitType.player:
				if (index < networkPlayerSprites.Count)
					so = networkPlayerSprites [index];
				break;
			case UnitType.enemy:
				if (index < enemySprites.Count)
					so = enemySprites [index];
				break;
			case UnitType.boss:
				depth = bossdepth;
				if (index < bossSprites.Count)
					so = bossSprites [index];
				break;
			}

			if (so == null) {
				if (allocateSprite.Count > 0) {
					so = allocateSprite [0];
					allocateSprite.Remove (so);
					so.SetHidden (false);
				} else {
					so = createSprite (0, 0, depth);
					spriteController.AddSprite (so);
				}
				setSprite (so, type);
				switch (type) {
				case UnitType.player:
					networkPlayerSprites.Add (so);
					break;
				case UnitType.enemy:
					enemySprites.Add (so);
					break;
				case UnitType.boss:
					bossSprites.Add (so);
					break;
				}
			}

			return so;
		}

		/// <summary>
		/// Maps a world position to layer coordinates relative to center. x grows to the right, y
		/// is flipped so that world up becomes smaller layer y, and the result is offset to the
		/// layer's centre and origin. For example, layer (10, 20, 100, 100), scale 0.1 and an
		/// offset of (30, -40) give (3 + 50 + 10, 4 + 50 + 20) = (63, 74). The range check includes
		/// z.
		/// </summary>
		Vector2 getPoint(Vector3 center,Vector3 position)
		{
			if ((position - center).sqrMagnitude > range_sq)
				return Vector2.zero;

			Vector2 p = new Vector2 (((position.x - center.x) * scale)
		                     + layer.width / 2,
		                     -((position.y - center.y) * scale)
		                     + layer.height / 2);
			p.x += layer.x;
			p.y += layer.y;
			return p;
		}

		Rect myuv;
		Rect puv;
		Rect euv;
		Rect buv;
		Vector2 mysize;
		Vector2 psize;
		Vector2 esize;
		Vector2 bsize;

		/// <summary>
		/// Stores a UV rect per unit type and keeps only the width and height of each size rect.
		/// Call it before sprites are set up, because setSprite reads these fields.
		/// </summary>
		public void InitTextrue (Rect myself, Rect player, Rect enemy,Rect boss,
		                         Rect mysize,Rect psize,Rect esize,Rect bsize)
		{
			myuv = myself;
			puv = player;
			euv = enemy;
			buv = boss;
			this.mysize = new Vector2(mysize.width,mysize.height);
			this.psize = new Vector2(psize.width,psize.height);
			this.esize = new Vector2(esize.width,esize.height);
			this.bsize = new Vector2(bsize.width,bsize.height);
		}

		/// <summary>
		/// A type whose values were never stored gets an empty UV rect and zero size.
		/// </summary>
		void setSprite (SpriteObject so, UnitType type)
		{

			Rect uv = new Rect ();
			Vector2 size=Vector2.zero;
			switch (type) {
			case UnitType.myself:
				uv = myuv;
				size = mysize;
				break;
			case UnitType.player:
				uv = puv;
				size = psize;
				break;
			case UnitType.enemy:
				uv = euv;
				size = esize;
				break;
			case UnitType.boss:
				uv = buv;
				size = bsize;
				break;
			}

			so.SetTexture (uv);
			so.SetSize(size.x,size.y);

		}

		int sCount = 0;
		
		/// <summary>
		/// Creates a 2 by 2 placeholder at the given point with a default UV. The counter only
		/// keeps names distinct; setSprite supplies the real UV and size afterwards.
		/// </summary>
		SpriteObject createSprite (float x, float y, int depth)
		{
			sCount++;
			SpriteObject so = new SpriteObject ("minimapSprite" + sCount, new Rect (x, y, 2f, 2f), 
			                                    default(Rect), depth);

			return so;
		}

		/// <summary>
		/// Draws each wall as a bar 2 units high, clipped to the range circle around the own unit
		/// and placed relative to the layer centre. A wall's sprite, rotation and angle are created
		/// once, the first time its index is reached, so the wall order and rotations must stay the
		/// same between calls.
		/// </summary>
		void showWall ()
		{
			int loopLength = 0;
			foreach (Transform wall in cam.getWall()) {
				if (wallSprites.Count < loopLength + 1) {
					Rect uv = spriteController.GetLayoutUV ("siro");
					
					uv.x++;
					uv.y++;
					uv.width -= 2;
					uv.height -= 2;
					
					SpriteObject wallSprite = new SpriteObject ("w_" + loopLength, new Rect (), uv, walldepth);
					wallSprites.Add (wallSprite);
					spriteController.AddSprite (wallSprite);
					float rad = wall.rotation.eulerAngles.z;
					wallSprite.SetRotation (rad);
					wallrad.Add(rad/180f*Mathf.PI);
				}

				Vector2[] points = new Vector2[2];
				Vector2 cross;
				// The code treats points and cross as offsets from the own unit, since their
				// squared lengths are compared with range_sq; wallDistance is then used as the
				// distance from the own unit to the wall line.
				float wallDistance = cam.getWallDistance (myself.transform, wall, out cross, false, points);
				if (wallDistance * wallDistance < range_sq) {
					SpriteObject wallSprite = wallSprites [loopLength];
					
					Vector2 p1 = points [0];
					Vector2 p2 = points [1];
					float x = 0, y = 0, width = 0;
					float height = 2;
					
					float start1 = -1;
					float start2 = -1;
					float widthDistance = 1;
					bool isOver = false;
					// sqrt(range_sq - d²) is half the chord that the range circle cuts from the
					// wall line, and sqrt(|p|² - d²) is how far along the wall an endpoint lies
					// from the point nearest the own unit. For example, range 500, d 300 and scale
					// 0.1 give a half chord of 400, or 40 layer units.
					if (p1.sqrMagnitude > range_sq) {
						start1 = Mathf.Sqrt (range_sq - (wallDistance * wallDistance)) * scale;
					} else {
						x = p1.x * scale;
						y = -p1.y * scale;
						start2 = Mathf.Sqrt (p1.sqrMagnitude - (wallDistance * wallDistance)) * scale;
					}
					
					// There are four cases. Start inside and end outside runs from p1 to the
					// circle. Both outside spans the full chord centred on cross (isOver). Start
					// outside and end inside is anchored at p2, with widthDistance -1 so the shift
					// below runs the other way. Both inside spans p1 to p2.
					if (p2.sqrMagnitude > range_sq) {
						if (start1 < 0) {
							width = start2 + Mathf.Sqrt (range_sq - wallDistance * wallDistance) * scale;
						} else {
							width = start1 * 2;
							isOver = true;
							x = -cross.x * scale - start1;
							y = cross.y * scale;
						}
					} else {
						if (start1 < 0) {
							width = start2 + Mathf.Sqrt (p2.sqrMagnitude - (wallDistance * wallDistance)) * scale;
						} else {
							width = start1 + Mathf.Sqrt (p2.sqrMagnitude - (wallDistance * wallDistance)) * scale;
							widthDistance = -1;
							x = p2.x * scale;
							y = -p2.y * scale;
						}
		
					}
					
					// x is pulled back by half the width and then moved half the width along the
					// wall angle. At 0 radians the two steps cancel out; at π/2, x ends half a
					// width to the left and y drops by half a width.
					if (!isOver) {
						x -= width / 2;

						widthDistance *= width/2;

						x += widthDistance * Mathf.Cos (wallrad[loopLength]);
						y -= widthDistance * Mathf.Sin (wallrad[loopLength]);
					}
					Rect r = new Rect (x, y, width, height);
					// Bar coordinates are relative to the layer centre, whatever isCenterMyself is
					// set to.
					r.x += layer.x + layer.width / 2;
					r.y += layer.y + layer.height / 2;
					wallSprite.SetSize (r.width, r.height);
					wallSprite.SetPostion (new Vector2 (r.x, r.y));
					
					if (wallSprite.IsHidden ()) {
						wallSprite.SetHidden (false);
					}
				} else {
					// A wall out of range is hidden but keeps its sprite and index.
					wallSprites [loopLength].SetHidden (true);
				}
		
				loopLength++;
			}
		}
		
		/// <summary>
		/// スプライトを一掃する
		/// </summary>
		public void Clearn ()
		{

			// Drops every reference, including the pools and the recycle list themselves, so
			// Update and getSpriteObject must not be called on this instance afterwards.
			myselfSprites = null;
			enemySprites.Clear ();
			networkPlayerSprites.Clear ();
			bossSprites.Clear ();

			enemySprites = null;
			networkPlayerSprites = null;
			bossSprites = null;

			allocateSprite.Clear ();
			allocateSprite = null;

			myself = null;
			enemys = null;
			networkPlayers = null;
			spriteController = null;
		}
	}
}
