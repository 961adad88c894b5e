/*
 * Projectile that replaces itself at once. setPrjPrm picks a sub-bullet, loads its parameters and
 * spawns it with the same position, facing, tag and hit level, and a gen_count raised by one. It
 * then network-destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO;
using VALRAVIO.Data;

public class prjrand : hitUnit
{
	
	bool seqflag = false;
	int seqidx = 0;
	
	void Awake()
	{
		// All hit values are zeroed, so this placeholder deals no hit of its own.
		hittype = "null";
	    hitpow = 0;
	    hitdmg = 0;
	    hitfrc = 0;
	}
	//random ,randomx
	public override void setPrjPrm(Dictionary<string,int> h)
	{
		string id;
		
		if(h.ContainsKey("random_seq_idx"))
		{
			// A fixed index comes from random_seq_idx. Otherwise the integer Random.Range excludes
			// its maximum, so with random 3 the key is random0, random1 or random2.
			id = h["random_seq_idx"].ToString();
		}
		else
		{
			id = Random.Range(0,h["random"]).ToString();
		}
		Dictionary<string,int> p = AG06Lib.getBulletDic(h["random" + id]);
		
		string script;
		int mid;
		int sound = 0;
		// Same script, model and sound choice as the player's shots.
		if(p["xway"] > 0)
		{
			script = "multiway";
			mid = 9000;
		}
		else
		{
			script = AG06Lib.BulletScript[p["scriptid"]];
			mid = p["modelid"];
			if(p.ContainsKey("sound"))
				sound = p["sound"];
		}
		
		
		Vector3 v = transform.rotation*Vector3.up;
		v.Normalize();
		Vector3 pos = transform.localPosition;
		Quaternion rot = Quaternion.LookRotation(Vector3.forward,v);
		
		string tag = this.tag;
		MyNetworkView bulletView = InstantiateBullet(pos,rot ,mid,sound,tag);
		bulletView.tag = tag;
		
		hitUnit bullet = (hitUnit)bulletView.gameObject.AddComponent(script);
		bullet.networkView = bulletView;
		bullet.hitlevel = hitlevel;
		bullet.gen_count = gen_count+1;
		bullet.setPrjPrm(p);
		
		network.Destroy(this.networkView,0);
	}

}
