/*
 * Rotates this object about z so that it follows an enemy's angle at 0.8 strength, or spins it
 * while a hit stagger lasts. It does not mirror for facing.
 */
using UnityEngine;

internal class cturn : cbase
{
	Transform tr;
	Transform model;
	float angle_disturb = 0;
	float count_disturb = 0;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	public override void SetOriginChr(CEnemy origin)
	{
		base.SetOriginChr(origin);
		tr=origin.transform;
		model = this.transform;
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();
		// tr stays null until SetOriginChr runs.
		if (tr == null) {return;}
		
		count_disturb -= Time.deltaTime;
		if (count_disturb > 0) {
			// The spin always increases the angle, at 600 degrees per second.
			angle_disturb += Time.deltaTime * 600;
			while (angle_disturb > 360) {
				angle_disturb -= 360;
			}
			
			
			
			Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, angle_disturb));
			model.rotation = rotation;
			
		}else{
			
			setAngle(false);
		}
		
	}
	
	void setAngle (bool fire) {
		
		// The angle is wrapped into -180..180 before scaling, so 300 becomes -60 and the model
		// turns to -48; this sets world rotation.
		float r = tr.eulerAngles.z;
		if (r > 180) {
			r -= 360;
		}
		
		Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, r*0.8f));
		model.rotation = rotation;
		
		
	}
	
	
	//敵にダメージ
	protected override void OnDamage(int dmg, float disturbTime)
	{
		base.OnDamage(dmg, disturbTime);
		
		
		// A longer stagger replaces the time left; otherwise the spin restarts from the enemy's
		// angle.
		if (count_disturb < disturbTime) {
			count_disturb = disturbTime;	
		}else{
			angle_disturb = tr.eulerAngles.z;
		}
		if (dmg > 0) {
			Vector3 p = tr.position;
			p.x += Random.Range (-1.5f, 1.5f);
			p.y += Random.Range (-1.5f, 1.5f);
			p.z = -7f;
			GameObject cloneEff = (GameObject)Instantiate(VALRAVIO.Data.ResourcesManager.GetResurces("model/efx/eff01"), p, Quaternion.identity);//エフェクトをインスタンス化させています。
			Destroy(cloneEff, 1f);
		}
	}
	
	//敵が消滅
	protected override void OnDead(){
		base.OnDead();
		// A 999 s stagger keeps the model spinning after death.
		count_disturb = 999f;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
	}
}
