/*
 * Tracks on the client, for the local player, the shot energy, the charge and the stagger after a
 * hit, and exposes each as a 0 to 1 ratio. Update refills energy and reports a full charge once,
 * shoot empties energy, ChargeStart and ButtonUp bracket a press, and damage moves the stagger
 * window that holds back the charge count.
 */
using UnityEngine;
using System.Collections.Generic;
using VALRAVIO;

// 自分のプレイヤーのクライアント側。発射の溜まり具合、チャージ、のけぞりを手元で数える
// (サーバーの Player と同じ決まり: エネルギーは 100/秒で溜まり、撃つと 0)
public class Cplayer : CEnemy
{
	private float[] prjfreq = new float[2];	// 武器 1, 2 の発射間隔
	private float prjfreq_c;				// チャージ完了までの時間

	/// <summary>
	/// Starts at the 1000 cap, so when a weapon's freq is at most 1000 the first shot needs no
	/// wait.
	/// </summary>
	private float energy = 1000f;
	private float chargeStart = -1;			// 押した時刻 (負なら押していない)
	private bool charged;
	private float lastCharge;

	private float disturbStart;
	private float disturbTime;

	public int WeaponID { get; private set; }

	public void SetStatus(int hp, int charge, int stability, int w1, int w2, int wc)
	{
		setHP((int)(2000 * AG06Lib.GrowArray[hp]));
		prjfreq[0] = AG06Lib.getBulletDic(w1)["freq"];
		prjfreq[1] = AG06Lib.getBulletDic(w2)["freq"];
		prjfreq_c = AG06Lib.getBulletDic(wc)["freq"] * Player.ChargetdPer;
		WeaponID = 1;
	}

	public void ChangeWeapon()
	{
		WeaponID = WeaponID == 1 ? 2 : 1;
	}

	public float firePer
	{
		// With freq 200 and energy refilling at 100 per second, the ratio reaches 1 two seconds
		// after a shot.
		get { return Mathf.Clamp01(energy / prjfreq[WeaponID - 1]); }
	}

	//チャージはのけぞりが終わってから数える (Player.ShootBullet と同じ)
	private float chargeTime
	{
		// A stagger that ends after the press moves the start later; while still staggered the
		// value is negative, which firePer_c clamps to 0 and ButtonUp raises to 0.
		get { return Time.time - Mathf.Max(chargeStart, disturbStart + disturbTime); }
	}

	public float firePer_c
	{
		get { return chargeStart < 0 ? 0 : Mathf.Clamp01(chargeTime * 100 / prjfreq_c); }
	}

	public float distrubedPer
	{
		get { return disturbTime <= 0 ? 1 : Mathf.Clamp01((Time.time - disturbStart) / disturbTime); }
	}

	public bool isReadyFire
	{
		// Ready either when the last release's charge seconds times 100 reach prjfreq_c, or when
		// there is enough energy for the current weapon.
		get { return !isDead && (lastCharge * 100 >= prjfreq_c || energy >= prjfreq[WeaponID - 1]); }
	}

	public void ChargeStart()
	{
		chargeStart = Time.time;
		charged = false;
		hitUnit.msgSend(networkView, 'c');
	}

	//離した: チャージした秒数
	public float ButtonUp()
	{
		lastCharge = 0;
		if(chargeStart >= 0)
		{
			lastCharge = Mathf.Max(0, chargeTime);
			chargeStart = -1;
			hitUnit.msgSend(networkView, 'e');
		}
		return lastCharge;
	}

	protected override void Update()
	{
		base.Update();
		energy = Mathf.Min(energy + Time.deltaTime * 100, 1000f);
		if(chargeStart >= 0 && !charged && firePer_c >= 1)
		{
			charged = true;
			hitUnit.msgSend(networkView, 'f');
		}
	}

	protected override void shoot(float timestamp)
	{
		base.shoot(timestamp);
		energy = 0;
	}

	protected override void damage(int dmg, float disTime, float dmgTime)
	{
		base.damage(dmg, disTime, dmgTime);
		// Only a hit whose stagger ends later than the current one replaces it, so a short hit
		// cannot cut a long stagger short.
		if(Time.time + disTime > disturbStart + disturbTime)
		{
			disturbStart = Time.time;
			disturbTime = disTime;
		}
	}

	public void reInit()
	{
		health = maxhealth;
		isDead = false;
		energy = 1000f;
		chargeStart = -1;
		disturbTime = 0;
	}
}
