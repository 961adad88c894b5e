/*
 * Base for server-side units that can hit or be hit. Stats come from a dictionary in setPrjPrm;
 * gofwd steps forward at fspeed per second, and gohorming first turns toward the nearest unit with
 * another tag. hitTarget scales damage by the growth table, pushes the target away from this unit
 * and removes this unit. Messages to clients are sent through the "m" RPC as a one-character code
 * followed by its data. shootBullet creates a networked bullet and attaches the script named by
 * the data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using NetworkLib;
using VALRAVIO;

// サーバー側で当たり判定を持つもの (Player、敵、弾) の基底
// 弾は当たったユニットに damage を与え、ユニットは CEnemy (クライアントの写し) へメッセージを送る
public class hitUnit : MyMonoBehaviour
{
	public string hittype = "prj";	// "prj": 当たる, "null": 当たらない
	public int hitpow = 1;			// のけぞらせる秒数
	public int hitdmg;				// ダメージ
	public int hitfrc;				// 吹き飛ばす力
	public int hitlevel;			// 撃ったもののパワーレベル (AG06Lib.GrowArray)
	public int gen_count;			// 弾から生まれた弾の世代
	public float fspeed;			// 進む速さ (/秒)
	public bool isUnitSendRotation;	// 向きを 's' で送る (向きを同期しないもの)

	protected float range;			// 射程
	const float hormingSpeed = 360f;	// 追尾で曲がる角度 (/秒)

	Vector3 startPos;
	bool isLost;

	protected virtual void Start()
	{
		startPos = transform.localPosition;
	}

	public virtual void setPrjPrm(Dictionary<string,int> h)
	{
		// The dmg, pow, frc, spd and range keys must all be present, or the indexer throws; form_y
		// is needed whenever form_x is given, and 150 gives a scale of 1.5.
		hitdmg = h["dmg"];
		hitpow = h["pow"];
		hitfrc = h["frc"];
		fspeed = h["spd"];
		range = h["range"];
		if(h.ContainsKey("form_x"))
			transform.localScale = new Vector3(h["form_x"] / 100f, h["form_y"] / 100f, 1);
	}

	//当たった相手 (別のタグのユニット) にダメージ
	public void hitTarget(GameObject target)
	{
		// isLost keeps a unit that has already hit from dealing damage again before its removal.
		if(hittype == "null" || isLost || target.tag == tag || target.collider.isTrigger)
			return;
		hitUnit unit = target.GetComponent<hitUnit>();
		if(unit == null)
			return;

		Vector3 f = target.transform.position - transform.position;
		f.z = 0;
		// With hitdmg 10 and a growth entry of 1.5, damage is 15, truncated by the cast; the push
		// points from this unit to the target in the screen plane, with length hitfrc.
		unit.damage((int)(hitdmg * AG06Lib.GrowArray[hitlevel]), f.normalized * hitfrc, tag, hitpow);
		lost();
	}

	public virtual void damage(int d, Vector3 force, string atackTag, float disturbTime = 1f)
	{
	}

	//のけぞり時間 (安定性が高いほど短い)
	protected float CalcDisturbTime(float disturbTime, int stability)
	{
		// A disturbTime of 1 with a stability entry of 2 gives 0.5 seconds.
		return disturbTime / AG06Lib.GrowArray[stability];
	}

	protected void dmgSend(int d, float disturbTime)
	{
		MyByteStream s = msgStream('d');
		s.Serialize(ref d);
		s.Serialize(ref disturbTime);
		// Clients read the code, then the damage, then the time, in this order.
		networkView.RPCMode("m", MyRPCMode.All, s);
	}

	//'s' 発射 (isshoot = false なら向きだけ)
	protected void shootSend(bool isshoot)
	{
		MyByteStream s = msgStream('s');
		bool chg = isUnitSendRotation;
		// The flag goes first; the shoot flag and the angle follow only when it is true.
		s.Serialize(ref chg);
		if(chg)
		{
			float z = transform.localEulerAngles.z;
			s.Serialize(ref isshoot);
			s.Serialize(ref z);
		}
		networkView.RPCMode("m", MyRPCMode.All, s);
	}

	//'c' チャージ開始, 'f' チャージ完了, 'e' チャージ終了
	public static void msgSend(MyNetworkView view, char method)
	{
		view.RPCMode("m", MyRPCMode.All, msgStream(method));
	}

	static MyByteStream msgStream(char method)
	{
		MyByteStream s = new MyByteStream();
		s.Serialize(ref method);
		return s;
	}

	protected void gofwd()
	{
		transform.localPosition += transform.localRotation * Vector3.up * fspeed * Time.deltaTime;
	}

	//一番近い別のタグのユニットへ曲がりながら進む
	protected void gohorming()
	{
		// Units with this unit's tag are excluded; the nearest by squared distance wins, and with
		// none found it just moves straight.
		hitUnit target = NetworkManager.GetPlayerUnits().Concat<hitUnit>(NetworkManager.GetEnemyUnits())
			.Where(u => u.tag != tag)
			.OrderBy(u => (u.transform.localPosition - transform.localPosition).sqrMagnitude)
			.FirstOrDefault();
		if(target != null)
		{
			Vector3 v = target.transform.localPosition - transform.localPosition;
			v.z = 0;
			Quaternion look = Quaternion.LookRotation(Vector3.forward, v);
			float angle = Quaternion.Angle(transform.localRotation, look);
			// Turns at most hormingSpeed times the frame time: at 60 fps that is 6 degrees, so a
			// 30-degree gap closes in 5 frames. The angle check avoids dividing by zero.
			if(angle > 0)
				transform.localRotation = Quaternion.Slerp(transform.localRotation, look, Mathf.Min(1f, hormingSpeed * Time.deltaTime / angle));
		}
		gofwd();
	}

	//射程を越えたら消える
	protected void offsetLost()
	{
		// Squared distances avoid a square root: a range of 10 is passed once the squared offset
		// exceeds 100.
		if(!isLost && (transform.localPosition - startPos).sqrMagnitude > range * range)
			lost();
	}

	void lost()
	{
		isLost = true;
		deleteme();
	}

	//爆風 (サーバーだけ、弾の力で当たる)
	protected void explosion()
	{
		GameObject ex = new GameObject("explode");
		ex.tag = tag;
		ex.transform.parent = transform.parent;
		ex.transform.localPosition = transform.localPosition;
		ex.AddComponent<SphereCollider>().isTrigger = true;
		// Copies the stats so the blast deals this unit's damage at its level.
		Cexplode c = ex.AddComponent<Cexplode>();
		c.hitdmg = hitdmg;
		c.hitpow = hitpow;
		c.hitfrc = hitfrc;
		c.hitlevel = hitlevel;
	}

	public virtual void deleteme()
	{
		network.Destroy(networkView);
	}

	//弾を作る (クライアントの写しとサーバーの写し)
	protected MyNetworkView shootFromChr(Vector3 pos, Quaternion rot, int model, int sound, string tag)
	{
		shootSend(true);
		MyByteStream stream = new MyByteStream();
		// The stream carries the sound, then the tag.
		stream.Serialize(ref sound);
		stream.Serialize(ref tag);
		return network.Instantiate(1, pos, rot, model, stream, true);
	}

	protected MyNetworkView InstantiateBullet(Vector3 pos, Quaternion rot, int model, int sound, string tag)
	{
		return shootFromChr(pos, rot, model, sound, tag);
	}

	//弾を撃つ: xway があれば multiway (model 9000)、なければ scriptid の弾
	protected hitUnit shootBullet(Vector3 pos, Quaternion rot, Dictionary<string,int> h, int level, int gen)
	{
		string script = "multiway";
		int model = 9000;
		int sound = 0;
		// When xway is nonzero, scriptid, modelid and sound are ignored.
		if(h["xway"] == 0)
		{
			script = AG06Lib.BulletScript[h["scriptid"]];
			model = h["modelid"];
			if(h.ContainsKey("sound"))
				sound = h["sound"];
		}
		MyNetworkView bulletView = InstantiateBullet(pos, rot, model, sound, tag);
		bulletView.tag = tag;

		// The script is added by name and must be a hitUnit subclass; its view and level are set
		// before setPrjPrm reads the stats.
		hitUnit bullet = (hitUnit)bulletView.gameObject.AddComponent(script);
		bullet.networkView = bulletView;
		bullet.hitlevel = level;
		bullet.gen_count = gen;
		bullet.setPrjPrm(h);
		return bullet;
	}
}
