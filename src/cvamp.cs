/*
 * Places the "body" child at the enemy's x and y, keeping body's own depth, and tilts it toward
 * the enemy's angle. By facing, it shows either the R or the L renderers gathered from the
 * children. Firing hides both sets, and OnAtkAnimFin brings back the facing set. Aiming pauses
 * during a stagger spin and while isPlaying_atk is true. SetOriginChr must run first, since the
 * renderer arrays and tr are filled there.
 */
using UnityEngine;

internal class cvamp : cbase
{
	Transform body;
	
	GameObject[] rRender;
	GameObject[] lRender;
	
	Transform tr;
	
	float angle_disturb = 0;
	
	float count_disturb = 0;
	
	bool flag_right = true;

	private bool turn_right = true;

	
	// Use this for initialization
	void Start () {
		// tr is null here unless SetOriginChr has already run.
		initPosition (tr);
	}
	
	public override void SetOriginChr(CEnemy origin)
	{
		base.SetOriginChr(origin);
		tr=origin.transform;
		body = this.transform.FindChild("body");
		
		//親以下のMesh情報取得
		System.Collections.Generic.List<GameObject> rTemp = new System.Collections.Generic.List<GameObject>(10);
		System.Collections.Generic.List<GameObject> lTemp = new System.Collections.Generic.List<GameObject>(10);
		Transform parent = this.transform;
		int childcnt = parent.childCount;
		for(int i=0;i<childcnt;i++) {
			Transform tmp = parent.GetChild(i);
			Transform r = tmp.FindChild("R");
			if (r != null) {
				rTemp.Add (r.gameObject); 
			}
			Transform l = tmp.FindChild("L");
			if (l != null) {
				lTemp.Add (l.gameObject); 
			}
		}
		// setTurn pairs rRender[i] with lRender[i] and loops over rRender, so each child with an R
		// must also have an L, in the same order.
		rRender = rTemp.ToArray();
		lRender = lTemp.ToArray();
		
	}
	
	/// <summary>
	/// 大きさ
	/// </summary>
	/// <param name="scale"></param>
	public override void SetSize(float scale)
	{
		// Multiplies the current x and y and keeps z, so calls build on each other: two calls with
		// 2 give four times the size.
		this.transform.localScale = new Vector3(scale * this.transform.localScale.x, scale * this.transform.localScale.y, this.transform.localScale.z);
	}
	
	void FixedUpdate () {
		if (tr == null) {return;}
		
		// Follows the enemy in world space while keeping the body's own z.
		Vector3 pos = tr.position;
		pos.z = body.position.z;
		body.position = pos;
		count_disturb -= Time.deltaTime;
		if (count_disturb > 0) {
			
			// A spin of 600 degrees per second, with the direction set by facing.
			if (flag_right) {
				angle_disturb += Time.deltaTime * 600;
				while (angle_disturb > 360) {
					angle_disturb -= 360;
				}
			}else{
				angle_disturb -= Time.deltaTime * 600;
				while (angle_disturb < 0) {
					angle_disturb += 360;
				}
			}
			body.localEulerAngles = new Vector3(0,0,angle_disturb);
		}else if(!isPlaying_atk){	
			
			// Aiming is held off while isPlaying_atk is true.
			setAngle(false);
		}
		
	}
	
	void setAngle (bool fire) {
		
		float r = tr.eulerAngles.z;
		
		if (r > 90 && r < 270) {
			turn_right = false;
			r += 180;
			
		}else{
			turn_right = true;
			
		}
		if (r > 180) {
			r -= 360;
		}
		
		// A fire call always reapplies facing; otherwise setTurn runs only when the facing
		// changes.
		if (fire) {
			flag_right = turn_right;
			setTurn();
		}else{
			if (turn_right && !flag_right) {
				flag_right = true;	
				setTurn();
			}else if(!turn_right && flag_right) {
				flag_right = false;	
				setTurn();
			}	
		}
		// Wrapped into -180..180 and scaled by 0.8, so an enemy at 200 tilts the body by 16.
		body.eulerAngles = new Vector3(0,0,r*0.8f);
		
	}
	
	private void setTurn(){
		if (flag_right) {
			for(int i=0;i<rRender.Length;i++){
				
				GameObject m1 = rRender[i];
				m1.SetActive(true);
				GameObject m2 = lRender[i];
				m2.SetActive(false);
			}
		} else {
			for(int i=0;i<rRender.Length;i++){
				
				GameObject m1 = rRender[i];
				m1.SetActive(false);
				GameObject m2 = lRender[i];
				m2.SetActive(true);
			}
			
		}
	}
	
	//弾発射
	protected override void OnFire()
	{
		// With no animation it returns before base.OnFire, and no renderers are hidden.
		if (origin.MyAnimation == null) {return;}
		base.OnFire();
		for(int i=0;i<rRender.Length;i++){
				
			GameObject m1 = rRender[i];
			m1.SetActive(false);
			GameObject m2 = lRender[i];
			m2.SetActive(false);
		}
	 
	}
	
	protected override void OnAtkAnimFin ()
	{
		base.OnAtkAnimFin ();
		
		// Shows the facing set again after the attack animation.
		setTurn();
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
		// Positive damage spawns an effect within 1.5 of the enemy at z -7, destroyed after 1 s.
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
		// A 999 s stagger keeps the body spinning after death.
		count_disturb = 999f;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
	}
}
