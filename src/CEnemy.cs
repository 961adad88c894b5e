/*
 * Runs a networked character, enemy or player, whose shooting, damage, rank and charge state
 * arrive as messages through m; most of these raise an event, and the cbase-derived component that
 * SetModel attaches turns the events into animation and sound. SetModel must run first: it builds
 * or reuses the model, attaches the script named by the model data and hands this object to it.
 * Jointed models take a depth slot from the static modelPos pool shared by all instances.
 * OnDestroy gives that slot back and removes the object from NetworkManager's enemy, self or
 * other-player list, chosen by owner.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO.Data;
using VALRAVIO;
using VALRAVIO.Lib;

public class CEnemy : NetworkLib.MyMonoBehaviour
{
		/// <summary>
		/// Shared by all instances; damage sets it to Time.time when a nonzero hit lands on an
		/// object whose tag differs from NetworkManager.MyTag.
		/// </summary>
		public static float HitTime;

		/// <summary>
		/// Reads the tag once and caches it, so later tag changes are not seen here.
		/// </summary>
		public string thisTag {
				get {
						if (_tag == null) {
								_tag = this.tag;
						}
	
						return _tag;
				}
		}
	
		public bool isBoss;
		private string _tag;
	
		public int id;
	
		public bool first {
				get {
						return id == 1;	
				}
		}
	
		public int maxhealth = 1;
		public int health = 1;
	
		/// <summary>
		/// Health fraction clamped to 0..1; for example health 30 of maxhealth 40 gives 0.75, and
		/// health -5 gives 0.
		/// </summary>
		public float hpPer{
			get {
				float per = (float)health / (float)maxhealth;
				if(per >= 1)
					return 1;
				if(per < 0)
					return 0;
				return per;
			}
		}
		
		/// <summary>
		/// Caps the result at maxhealth; a negative h is not floored here.
		/// </summary>
		public void heal(int h)
		{
			health += h;
			if(health > maxhealth) 
				health = maxhealth;
		}
		
		public UnityEngine.Animation MyAnimation;
	
		public NetworkLib.INetworkPlayer owner;
	
		/// <summary>
		/// Set by damage when health reaches 0 and never cleared in this class.
		/// </summary>
		public bool isDead { get; protected set; }
	
		public int chrID {
			get;
			private set;
		}

		public MyNetworkRigidbody2D r2d;

		/// <summary>
		/// Raised from m through shoot, damage, charge, charged and chargeEnd; cbase subscribes in
		/// SetOriginChr and unsubscribes in its OnDestroy.
		/// </summary>
		public event OnEvent OnFire;
		public event OnEventIF OnDamage;
		public event OnEvent OnDead;
		
		public event OnEvent OnChargeStart;
		public event OnEvent OnCharged;
		public event OnEvent OnChargeEnd;
	
		public delegate void OnEvent ();
	
		public delegate void OnEventIF (int value1,float value2);

		/// <summary>
		/// Local z given to the child model of non-jointed characters.
		/// </summary>
		private static int EnemyPosZ = -2;
		public static int BulletPosZ = -1;
		
		/// <summary>
		/// Pool of free depth offsets 0 to 40 (41 values), built by the first jointed SetModel.
		/// </summary>
		public static List<int> modelPos;
		
		public GameObject jModel;
		public GameObject showBoss;
		
		/// <summary>
		/// Slot taken from modelPos, or -1 when none was taken, so OnDestroy only returns real
		/// slots.
		/// </summary>
		private int posz = -1;
		
		/// <summary>
		/// Jointed models are loaded from Resources at depth -5 minus a pool slot (slot 0 gives z
		/// -5, slot 1 gives -6), or at -45 for the owner, so each draws at its own depth.
		/// Non-jointed models reuse child 0.
		/// </summary>
		public void SetModel (ModelData modeldata, int chrID, Vector3 position, Quaternion rot,bool isOwner = false)
		{
				GameObject model = null;

				this.chrID = chrID;
				if (modeldata.isJoint) { //Joint
						if (modelPos == null) {
							modelPos = new List<int> ();
							for(int i = 0;i <= 40;i++)
								modelPos.Add (i);
						}
						Vector3 offset = new Vector3 (0, 0, -5);

						// The owner's model takes no pool slot.
						if(isOwner)
							offset.z= -45;
						else if(modelPos.Count > 0) {
							// Takes the slot at the head of the list; OnDestroy appends freed
							// slots to the tail, so they are reused last.
							offset.z -= modelPos[0];
							posz = modelPos[0];
							modelPos.RemoveAt(0);
						}
						model = (GameObject)GameObject.Instantiate (Resources.Load(modeldata.modelPath), offset, Quaternion.identity);
						jModel = model;
						if(modeldata.showBoss != null) {
							showBoss = (GameObject)GameObject.Instantiate (Resources.Load(modeldata.showBoss), offset, Quaternion.identity);
						}
				} else {
						// jModel stays unset on this path, so OnDestroy never destroys showBoss,
						// which here is the model itself.
						Transform charObj = base.transform.GetChild (0);
						model = charObj.gameObject;
						
						charObj.SetLocalPostionZ(EnemyPosZ);
					  showBoss = model;
					  // Only x and y are scaled; modelsize 2 on scale (1,1,1) gives (2,2,1).
					  charObj.localScale = new Vector3(modeldata.modelsize * charObj.localScale.x,modeldata.modelsize* charObj.localScale.y,charObj.localScale.z);
			         
				}
				Animation animation = model.GetComponentInChildren<Animation> ();
				if (animation != null) {
					this.MyAnimation = animation;
				}
				string moduleID = "cbase";
				if (modeldata.script != null)
						moduleID = modeldata.script;
				// Attaches the component by class name, "cbase" by default; the cast needs the
				// script to derive from cbase. MyAnimation has to be assigned before SetOriginChr,
				// because that call reads it to start the idle loop.
				cbase charchilde = (cbase)model.AddComponent (moduleID);
				charchilde.SetOriginChr (this);
		        
		        // Only jointed models are sized through the script; the others were scaled through
		        // their transform above.
		        if(modeldata.isJoint)
		        	charchilde.SetSize(modeldata.modelsize);
		        
		        if(modeldata.isJoint)
					jModel.SetActive(true);
				// A team manager marks a team game, so Update will start SetTeam once the local
				// player exists.
				if(NetworkGameManagerTeam.manager != null)
					isTeam = true;
		}
		
		private bool isTeam = false;
		protected virtual void Update() {
			if(isTeam && NetworkManager.GetMySelf()!= null)
			{
				// Cleared first so the coroutine starts only once.
				isTeam = false;
				StartCoroutine(SetTeam());
			}
		}
		
		
		/// <summary>
		/// Waits a frame, then polls every 0.5 s until the collider is enabled. It compares the
		/// local player's tag with this one's to pick the enemy or friend marker, and parents that
		/// marker at the local origin.
		/// </summary>
		public System.Collections.IEnumerator SetTeam() {
			yield return 0;
			
			while(!collider.enabled) {
				Debug.Log(collider.enabled);
				yield return new WaitForSeconds(0.5f);
			}
			var p = NetworkManager.GetMySelf();
			UnityEngine.Object obj;
			if(p.tag != this.tag) {
				obj = ResourcesManager.GetResurces("model/multi/enemy");
			}
			else {
				obj = ResourcesManager.GetResurces("model/multi/freind");
			}
			GameObject go = (GameObject)GameObject.Instantiate(obj);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0,0,0);
		}
		
		/// <summary>
		/// Gives child 0 its own copy of its material so the tint does not change other objects
		/// that share the original. It uses a bluish tint for the local player's tag and a reddish
		/// one otherwise.
		/// </summary>
		public void SetBR() {
			Transform model = this.transform.GetChild (0);
			model.renderer.enabled = true;
			Material origin = model.renderer.material;
			Material m = new Material(origin);
			model.renderer.material = m;
			if(NetworkManager.GetMySelf().tag == this.tag) {
				var c = new Color(101/255.0f,101/255.0f,255/255.0f,77/255.0f);
				m.SetColor("_TintColor",c);
			}
			else {
				var c = new Color(255/255.0f,88/255.0f,88/255.0f,77/255.0f);
				m.SetColor("_TintColor",c);
			}
			// Called on the local player, it also tints every other player.
			if(NetworkManager.GetMySelf() == this) {
				var o = NetworkManager.GetOtherPlayer();
				for(int i = 0;i < o.Count;i++) {
					o[i].SetBR();
				}
			}
		}
		
		/// <summary>
		/// The scaled value is truncated, so 100 with hpper 1.5 gives 150; health is refilled to
		/// the new maximum.
		/// </summary>
		public void setHP(int health)
		{
			maxhealth = health;
			if (GameManager.isChangeStatus) {
				maxhealth = (int)(maxhealth * GameManager.hpper);
			}
			this.health = maxhealth;
		}

		/// <summary>
		/// Each call compounds, so calling it twice gives 25 times the health and a scale of 2.25.
		/// </summary>
		[MyRPC]
		public void intoBoss()
		{
			transform.localScale *= 1.5f;
			maxhealth *= 5;
			health = maxhealth;
		}
	
		protected virtual void shoot (float timestamp)
		{
				if (OnFire != null) {
						OnFire ();
				}
			
		}

		/// <summary>
		/// Health is lowered before OnDamage, so handlers see the new value; a negative dmg raises
		/// health with no cap.
		/// </summary>
		protected virtual void damage (int dmg, float disTime, float dmgTime)
		{
				if (NetworkManager.MyTag != this.thisTag && dmg != 0) {
						HitTime = Time.time;
				}
				health -= dmg;
				
				if (OnDamage != null)
						OnDamage (dmg, disTime);
	
				if (health <= 0) {
						// Only the first drop to zero raises OnDead; later hits just hold health
						// at 0.
						bool died = !isDead;
						isDead = true;
						health = 0;
						if (died && OnDead != null)
								OnDead ();
				}
		}
	
		private void charge ()
		{
				if (OnChargeStart != null) {
						OnChargeStart ();
				}
		}
	
		private void charged ()
		{
				if (OnCharged != null) {
						OnCharged ();
				}
		}
	
		private void chargeEnd ()
		{
				if (OnChargeEnd != null) {
						OnChargeEnd ();
				}
		}
	
		/// <summary>
		/// Message layout: a char picks the action, then its fields follow in order. 's' carries a
		/// bool chg and, if chg is set, a bool isshoot and a float z angle; 'd' carries an int
		/// damage and a float time; 'r' carries an int rank. 'c', 'f' and 'e' carry nothing, and
		/// any other char is ignored.
		/// </summary>
		public override void m (NetworkLib.MyByteStream s, NetworkLib.INetworkMessageInfo info)
		{
				
				char chgch = '0';
				s.Serialize (ref chgch);

				switch (chgch) {
				case 's':
						bool chg = false;
		
						// Defaults to true, so an 's' message with chg false still fires.
						bool isshoot = true;
			
						s.Serialize (ref chg);
						if (chg) {
				s.Serialize (ref isshoot);
								float z = 0;
								s.Serialize (ref z);

			               // Replaces the whole local rotation with a turn about z.
			               this.transform.localRotation = Quaternion.Euler (new Vector3(0,0,z));
						}
			
						if (isshoot) {
								shoot (info.timestamp);
						}

						break;
				case 'd':
			
						int dmg = 0;
						float disTime = 0;
						s.Serialize (ref dmg);
						s.Serialize (ref disTime);
	
						damage (dmg, disTime, info.timestamp);
						break;
				case 'r':
						int i = 0;
						s.Serialize (ref i);
						showRank (i);
						break;
				case 'c':
						charge ();
						break;
				
				case 'f':
						charged ();
						break;
				case 'e':
						chargeEnd ();
						break;
				}
		}

		private GameObject rankObj;
		private int rank;
		private Vector3 rankPos = new Vector3(0,-3);
		private void showRank (int i)
		{
			
		}
		
		/// <summary>
		/// An object with no owner counts as an enemy, one owned by this client's player as self,
		/// and any other as another player.
		/// </summary>
		protected override void OnDestroy ()
		{
				if (rankObj != null) {
						Destroy (rankObj);
						rankObj = null;
				}
				if (jModel != null) {
						Destroy(jModel);
						jModel = null;
						// showBoss is destroyed only alongside jModel, because on the non-jointed
						// path it is the character's own model.
						if (showBoss != null)
								Destroy(showBoss);
				}
				if(owner == null) {
					NetworkManager.RemoveEnemy(this);
				}
				else if(network != null && owner == network.MyPlayer) {
					NetworkManager.DelMySelf(this);
				}
				else {
					NetworkManager.RemoveOtherPlayer(this);
				}
				if(posz >= 0)
					modelPos.Add(posz);
				r2d = null;
				base.OnDestroy ();
		}
	
		private static Texture[] rankTex = new Texture[10];

}
