/*
 * Spawns a hit effect near this object whenever the enemy given to SetOriginChr reports positive
 * damage; the fire and death handlers do nothing.
 */
using UnityEngine;

public class ceff :  MonoBehaviour
{
	CEnemy	origin;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	
	public void SetOriginChr(CEnemy origin)
	{
		this.origin= origin;
		
		// Each call adds the handlers again, so two calls give two effects per hit.
		this.origin.OnFire += OnFire;
		this.origin.OnDamage += OnDamage;
		this.origin.OnDead += OnDead;
	}
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	//弾発射
	private void OnFire(){
		
	}
	
	//敵にダメージ
	private void OnDamage(int dmg, float disturbTime)
	{
		// The effect lands within 0.5 of this object at z -2 and is destroyed after 1 s.
		if (dmg > 0) {
			Vector3 p = transform.position;
			p.x += Random.Range (-0.5f, 0.5f);
			p.y += Random.Range (-0.5f, 0.5f);
			p.z = -2;
			GameObject cloneEff = (GameObject)Instantiate(VALRAVIO.Data.ResourcesManager.GetResurces("model/efx/eff03"), p, Quaternion.identity);//エフェクトをインスタンス化させています。
			Destroy(cloneEff, 1f);
		}
	}
	
	//敵が消滅
	private void OnDead(){
	}
}
