/*
 * Runs a networked player unit: health, energy, two switchable weapons plus a charge weapon,
 * knockback and loss of control after hits. SetStatus must run before shooting, because it fills
 * the weapon dictionaries and, through setEquipParam, the cached projectile script, model and
 * sound. ShootBullet fires a charge shot when the hold time is long enough, and otherwise a normal
 * shot that needs energy; either shot empties energy, which Update refills. damage scales hits by
 * a combo count that keeps growing while control is lost, and reports every hit to manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO;

public class Player : hitUnit
{
	private MyNetworkRigidbody2D r2d;
	public INetworkPlayer owner;
	public GameManager manager;
	public int id = 0;

	/// <summary>
	/// Bullet parameter dictionaries read with the keys "freq", "xway", "scriptid", "modelid" and
	/// an optional "sound".
	/// </summary>
	private Dictionary<string,int> weapon1;
	private Dictionary<string,int> weapon2;
	private Dictionary<string,int> weapon_charge;
	private Dictionary<string,int> weapon_equip;

	private int power = 0;
	private float energy = 0;

	private float prjfreq_e = 0f;
	private string prjscript_e;
	private int prjmodel_e;
	private int prjsound_e;
	
	private float prjfreq_c = 0f;
	private string prjscript_c;
	private int prjmodel_c;
	private int prjsound_c;
	
	
	private int weaponid = 1;
	
	private int maxhealth = 2000;
	private int health = 2000;
	
	private int stability = 0;
	private float controlRecoverTime = 0;
	
	private float maxenergy = 1000.0f;
	
	public int chargeTime;

	public int fe1 = 60;
	public int fe2 = 60;

	/// <summary>
	/// Scales the charge weapon's freq into the hold threshold: a freq of 200 gives a prjfreq_c of
	/// 100, so the hold must last at least one second.
	/// </summary>
	public static float ChargetdPer = 0.5f;
	
	private int combocount = 0;
	
	private bool isControl = true;
	private float recoil = 2;

	/// <summary>
	/// Force multiplier shared by shot recoil and incoming knockback.
	/// </summary>
	public static int fc = 45;
	
	private int disturbmaxspd = 20;
	private int defmaxspd = 10;
		
	private int maxspd = 10;
			
	public bool isWeaponChange
	{
		get {
			return weaponid == 2;
		}
	}

	public float hpPer
	{
		get
		{
			return (float)health / (float)maxhealth;
		}
	}

	public void heal(int h)
	{
		health += h;
			
		if(health > maxhealth)
			health = maxhealth;
	}

	protected override void Start()
	{
		base.Start ();
		
		energy = maxenergy;
	}

	void FixedUpdate()
	{
		VelocityCheck();
	}

	/// <summary>
	/// Clamps speed but keeps direction: a velocity of (30,40), magnitude 50, with maxspd 10
	/// becomes (6,8).
	/// </summary>
	void VelocityCheck()
	{		
		Vector3 v = rigidbody.velocity;
		if(v.magnitude > maxspd)
		{
			v.Normalize();
			v *= maxspd;
			rigidbody.velocity = v;
		}
	}

	void Update()
	{
		VelocityCheck();
		// The combo is reset only while the player has control, so hits that land during a
		// disturbance keep raising combocount.
		if(!isControl)
		{
			if(Time.time > controlRecoverTime)
			{
				maxspd = defmaxspd;
				isControl = true;
			}
		}
		else
		{
			combocount = 0;
		}
		
		// Energy refills at 100 per second while alive, so it takes 10 seconds to go from 0 to the
		// default maxenergy of 1000.
		if(health > 0)
		{
			energy += Time.deltaTime * 100;
			
			if(energy > maxenergy)
				energy = maxenergy;
		}
		
	}
	
	public void SetSync(MyNetworkRigidbody2D r2d)
	{
		this.r2d = r2d;
		// The network sync also clamps velocity before it sends. OnDestroy unsubscribes through
		// r2d, so it relies on this call having been made.
		r2d.SendCheck += VelocityCheck;
	}
	
	public void SetStatus(int hp, int charge, int stability, int w1, int w2, int wc, int power)//hp,charge:Level
	{
		this.power = power;
		
		// hp is a level used as an index into GrowArray, so it must be in range. A factor of 1.5,
		// for example, gives a maxhealth of 3000 before the optional GameManager.hpper scaling.
		maxhealth = (int)(2000 * AG06Lib.GrowArray[hp]);
		if(GameManager.isChangeStatus){
			maxhealth = (int)(maxhealth * GameManager.hpper);
		}
		health = maxhealth;
		
		this.stability = stability;
		
		weapon1 = AG06Lib.getBulletDic(w1);
		weapon2 = AG06Lib.getBulletDic(w2);
		weapon_charge =  AG06Lib.getBulletDic(wc);
		weapon_equip = weapon1;
		// Only SetStatus loads the charge weapon parameters; ChangeWeapon refreshes just the
		// equipped weapon.
		setEquipParam(true);
	}
	
	public void ChangeWeapon()
	{
		if(weaponid == 1)
		{
			weaponid = 2;
			weapon_equip = weapon2;
		}
		else
		{
			weaponid = 1;
			weapon_equip = weapon1;
		}
		
		setEquipParam();
	}
	
	void setEquipParam(bool alsoCharge = false)
	{
		// A weapon with xway > 0 always uses the "multiway" script with model 9000 and no sound;
		// otherwise the script name comes from BulletScript by scriptid.
		prjfreq_e = weapon_equip["freq"];
		if(weapon_equip["xway"] > 0)
		{
			prjscript_e = "multiway";
			prjmodel_e = 9000;
			prjsound_e = 0;
		}
		else
		{
			prjscript_e = AG06Lib.BulletScript[weapon_equip["scriptid"]];
			prjmodel_e = weapon_equip["modelid"];
			if(weapon_equip.ContainsKey("sound"))
				prjsound_e = weapon_equip["sound"];
			else
				prjsound_e = 0;
		}
		
		if(alsoCharge)
		{
			prjfreq_c = weapon_charge["freq"];
			prjfreq_c = weapon_charge["freq"] * ChargetdPer;
			if(weapon_charge["xway"] > 0)
			{
				prjscript_c = "multiway";
				prjmodel_c = 9000;
				prjsound_c = 0;
			}
			else
			{
				prjscript_c = AG06Lib.BulletScript[weapon_charge["scriptid"]];
				prjmodel_c = weapon_charge["modelid"];
				if(weapon_charge.ContainsKey("sound"))
					prjsound_c = weapon_charge["sound"];
			}
		}
		
	}
	
	/// <summary>
	/// Follow-up shots pass firstShoot false, so they skip the energy check even though each shot
	/// empties energy.
	/// </summary>
	public IEnumerator rapidFire(Vector3 direction,float ctime, float intarval, int num)
	{
		for(int i=0;i < num;i++)
		{
			ShootBullet(direction,ctime,false);
			yield return new WaitForSeconds(intarval);
		}
	}
	
	public void ShootBullet(Vector3 direction,float ctime,bool firstShoot=true)
	{
		// Hold time from before control returned does not count. With Time.time 10, ctime 3 and
		// controlRecoverTime 8, the hold started at 7, before 8, so ctime becomes 2.
		if(Time.time - ctime < controlRecoverTime)
		{
			ctime = Time.time - controlRecoverTime;
		}
		
		int id = prjmodel_e;
		int sound = prjsound_e;
		string script = prjscript_e;
		Dictionary<string,int> prms = weapon_equip;
		
		bool isCharge = false;
		// ctime is in seconds and is compared in hundredths against prjfreq_c.
		if(ctime * 100 >= prjfreq_c )
		{
			isCharge = true;
			
			id = prjmodel_c;
			sound = prjsound_c;
			script = prjscript_c;
			prms = weapon_charge;
		}
		else if(energy < prjfreq_e && firstShoot)
		{
			return;
		}
		
		Vector3 vec = direction;
		
		vec.Normalize();
		Vector3 pos = transform.localPosition + vec;
		Quaternion rot = Quaternion.LookRotation(Vector3.forward,vec);
		
		string tag = this.tag;
		MyNetworkView bulletView = shootFromChr(pos,rot ,id,sound,tag);
		bulletView.tag = tag;
		
		energy = 0;
		
		// The script is added by its name, and the added component must derive from hitUnit for
		// the cast to succeed.
		hitUnit bullet = (hitUnit)bulletView.gameObject.AddComponent(script);
		bullet.networkView = bulletView;
		bullet.hitlevel = power;
		
		bullet.setPrjPrm(prms);
		
		// Recoil pushes opposite the shot: with recoil 2 and fc 45, the force is 90 along -vec.
		rigidbody.AddForce(-vec * recoil * fc);
	}
	
	public void ChangeDroidDirection(Vector3 direction)
	{
		
		Vector3 v = direction;
		v.Normalize();
		// Sets the facing so that the local up axis points 90 degrees around z from direction.
		transform.rotation = Quaternion.LookRotation(Vector3.forward,Quaternion.AngleAxis(90, Vector3.forward) * v);
		
	}

	public override void damage(int d,Vector3 f, string atackTag, float disturbTime = 1f)
	{
		// Knockback is applied even when health is already 0.
		rigidbody.AddForce(fc * f);

		if(health > 0)
		{
			if(d > 0)
			{
				// combocount is capped at 10, so ComboHitArray is read at indexes 1 to 10 here,
				// and at 0 up to 10 below when d is 0.
				if(combocount < 10)
					combocount++;
				
				d = (int)(AG06Lib.ComboHitArray[combocount] * d);
				health -= d;
			}
			
			// The disturbance time is scaled by the same combo factor, then adjusted by stability.
			disturbTime = AG06Lib.ComboHitArray[combocount] * disturbTime;
			float realDisturbTime = CalcDisturbTime(disturbTime,stability);

			float cRecTime = Time.time+realDisturbTime;
			
			// A new hit only extends the loss of control and never shortens it; while disturbed
			// the speed cap rises to 20.
			if(cRecTime > controlRecoverTime)
			{
				maxspd = disturbmaxspd;
				controlRecoverTime = cRecTime;
				isControl = false;
			}
			
			dmgSend(d,realDisturbTime);
			
			bool isdead = health <= 0;
			// The manager gets every hit, with the dead flag, before deadPlayer is called for a
			// lethal one.
			manager.dmg(atackTag,tag,d,isdead);
		
			if(health <= 0)
			{
				isdead = true;
				manager.deadPlayer(this);
				health = 0;
				energy = 0;
			}			
		}
	}
	
	/// <summary>
	/// Network-called promotion: the unit is retagged "boss", grows to 1.5 times its scale, and
	/// gets five times its max health at full, so 2000 becomes 10000.
	/// </summary>
	[MyRPC]
	public void intoBoss()
	{
		tag = "boss";
		
		transform.localScale *= 1.5f;
		maxhealth *= 5;
		health = maxhealth;
	}

	protected override void OnDestroy()
	{
		r2d.SendCheck -= VelocityCheck;
		r2d = null;
		NetworkManager.RemovePlayerUnit(this, owner);
		base.OnDestroy();

	}

}
