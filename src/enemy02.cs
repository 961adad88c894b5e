/*
 * Runs a server-side enemy. setStatus scales its stats by level. Update charges energy, turns the
 * enemy toward the target SerchTarget returns, walks or fires with recoil, and sends its rotation.
 * damage applies knockback, stun time and death. While Time.time is before controlRecoverTime the
 * enemy does not act. VelocityCheck caps its speed on each FixedUpdate and on every SendCheck from
 * the synced body.
 */
using UnityEngine;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO;
using VALRAVIO.Data;

// サーバー側の敵: 一番近いプレイヤーへ向かい、射程に入ったら弾を撃つ
// recoiler の敵は自分からは動かず、撃った反動で下がる
public class enemy02 : hitUnit
{
	public GameManager mn;
	public int id;
	public EnemyData[] growth;
	public int powlv;
	public int hplv;
	public int stalv;
	public int HP;			// 最大 HP

	private MyNetworkRigidbody2D r2d;
	private Dictionary<string,int> bullet;
	private int health;
	private int spd;
	private int recoil;
	private float energy;
	private float controlRecoverTime;
	private float sentAngle;
	private float rotSendTime;
	private string atackTag;		// 最後に撃ってきた相手 (SerchTarget がやり返す相手を選ぶ)

	const float keepDistance = 6f;	// これより近づかない
	const float turnSend = 5f;		// 向きを送る角度の差
	const float rotSendInterval = 0.5f;	// 変わらなくても送る間隔

	public float hpPer
	{
		get
		{
			return (float)health / (float)HP;
		}
	}

	public void setStatus(Dictionary<string,int> st, Dictionary<string,int> bullet, EnemyData[] growth, int level)
	{
		setStatus(st, bullet, growth, level, level, level);
	}

	public void setStatus(Dictionary<string,int> st, Dictionary<string,int> bullet, EnemyData[] growth, int powlv, int hplv, int stalv)
	{
		this.bullet = bullet;
		this.growth = growth;
		this.powlv = powlv;
		this.hplv = hplv;
		this.stalv = stalv;

		// Base hp is scaled by the growth factor for hplv and, when isChangeStatus is set, by
		// hpper, and each cast truncates: base 100, factor 1.5 and hpper 0.5 give 150, then 75.
		HP = (int)(st["hp"] * AG06Lib.GrowArray[hplv]);
		if(GameManager.isChangeStatus){
			HP = (int)(HP * GameManager.hpper);
		}
		health = HP;

		spd = st["spd"];
		if(st.ContainsKey("recoiler"))
			recoil = st["recoiler"];
	}

	public void SetSync(MyNetworkRigidbody2D r2d)
	{
		this.r2d = r2d;
		r2d.SendCheck += VelocityCheck;
	}

	void VelocityCheck()
	{
		// While stunned the cap doubles, so knockback is not cut back at once: spd 4 allows speed
		// 8 until control recovers.
		float maxspd = Time.time < controlRecoverTime ? spd * 2 : spd;
		if(rigidbody.velocity.magnitude > maxspd)
			rigidbody.velocity = rigidbody.velocity.normalized * maxspd;
	}

	void FixedUpdate()
	{
		VelocityCheck();
	}

	void Update()
	{
		// Energy grows by 100 per second even while dead or stunned, so a shot can fire as soon as
		// control returns; freq 50 allows at most one shot every half second.
		energy += Time.deltaTime * 100;
		if(health <= 0 || Time.time < controlRecoverTime)
			return;

		GameObject target = mn.SerchTarget(gameObject, atackTag);
		if(target == null)
			return;

		Vector3 vec = target.transform.localPosition - transform.localPosition;
		vec.z = 0;
		transform.localRotation = Quaternion.LookRotation(Vector3.forward, Quaternion.AngleAxis(90, Vector3.forward) * vec);
		// Rotation is resent when it is more than 5 degrees off the last sent angle or 0.5 s have
		// passed, and only if isUnitSendRotation allows it.
		if(isUnitSendRotation && (Time.time > rotSendTime || Quaternion.Angle(Quaternion.Euler(0, 0, sentAngle), transform.localRotation) > turnSend))
		{
			sentAngle = transform.localEulerAngles.z;
			rotSendTime = Time.time + rotSendInterval;
			shootSend(false);
		}

		float distance = vec.magnitude;
		vec.Normalize();
		if(recoil == 0 && distance > keepDistance)
			rigidbody.AddForce(vec * spd);

		if(energy >= bullet["freq"] && distance <= bullet["range"])
		{
			energy = 0;
			sentAngle = transform.localEulerAngles.z;
			// The bullet starts one unit ahead along vec. The opposite force, recoil times
			// Player.fc, pushes the shooter back, so recoil 0 adds none.
			shootBullet(transform.localPosition + vec, Quaternion.LookRotation(Vector3.forward, vec), bullet, powlv, 0);
			rigidbody.AddForce(-vec * recoil * Player.fc);
		}
	}

	public override void damage(int d, Vector3 f, string atackTag, float disturbTime = 1f)
	{
		rigidbody.AddForce(Player.fc * f);

		if(health <= 0)
			return;

		this.atackTag = atackTag;
		health -= d;
		float realDisturbTime = CalcDisturbTime(disturbTime, stalv);
		// The stun end only ever moves later, so a short hit cannot cut a longer stun short.
		if(Time.time + realDisturbTime > controlRecoverTime)
			controlRecoverTime = Time.time + realDisturbTime;

		dmgSend(d, realDisturbTime);

		bool isdead = health <= 0;
		mn.dmg(atackTag, tag, d, isdead);
		if(isdead)
		{
			// Clamping to 0 makes later hits take the early return, so death is reported once.
			health = 0;
			mn.delenm(this);
		}
	}

	protected override void OnDestroy()
	{
		if(r2d != null)
			r2d.SendCheck -= VelocityCheck;
		r2d = null;
		NetworkManager.RemoveEnemyUnit(this);
		base.OnDestroy();
	}
}
