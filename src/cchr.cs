/*
 * Drives a flat puppet that follows an enemy whose transform is held in tr. Each FixedUpdate moves
 * the "core" child to a scaled copy of the enemy's position. It then does one of three things:
 * spins the puppet while a hit stagger lasts, steps a three-frame attack animation, or runs eye
 * blinking and leans the body and head toward the enemy's angle. Facing is kept in flag_right.
 * setTurn shows the matching R or L renderers and moves the hinges to mirrored spots. The
 * overridden fire, damage, death and charge handlers start these states. cchr5 adds hair renderers
 * to the same switching.
 */
using UnityEngine;

public class cchr : cbase
{

	/// <summary>
	/// The "core" child, which FixedUpdate moves and rotates; the hinge transforms are looked up
	/// under it.
	/// </summary>
	Transform doll;
	Transform body;
	Transform head;
	
	/// <summary>
	/// setTurn gives each hinge one of two fixed local positions, mirrored in x by facing; for
	/// example, the head sits at x -0.05 facing right and 0.05 facing left.
	/// </summary>
	Transform c_head;
	Transform c_arm1;
	Transform c_arm2;
	Transform c_leg1;
	Transform c_leg2;

	GameObject l_blink;
	GameObject r_blink;

	GameObject atc_view;

	GameObject ch_eff;
	GameObject ch_eff2;
	
	Transform tr;
	
	/// <summary>
	/// Spin angle in degrees during a stagger; FixedUpdate wraps it back into 0..360.
	/// </summary>
	float angle_disturb = 0;
	
	float count_atc = 0;
	
	/// <summary>
	/// Attack frame: 0 means idle, and 1..3 is the anim_atc frame shown. FixedUpdate advances it
	/// every 0.1 s and returns it to 0 after frame 3.
	/// </summary>
	protected int stage_atc = 0;
	
	float count_blink = 0;
	float count_disturb = 0;
	
	/// <summary>
	/// Scales the enemy position when placing core, so an enemy at (3, 6, 0) puts core at about (2,
	/// 4, 0).
	/// </summary>
	protected float movemult = 0.6667f;
	
	/// <summary>
	/// Must equal the length of r_view and l_view, because setTurn and startAnim index both arrays
	/// up to it.
	/// </summary>
	int lrsize = 7;
	GameObject[] r_view = new GameObject[7];
	GameObject[] l_view = new GameObject[7];
	/// <summary>
	/// Slot 0 stays empty so that stage_atc values 1..3 index the frames directly.
	/// </summary>
	GameObject[] anim_atc = new GameObject[4];
	
	/// <summary>
	/// flag_right is the facing currently shown, while turn_right is the facing setAngle computed
	/// from the latest enemy angle.
	/// </summary>
	protected bool flag_right = true;
	private bool turn_right = true;
	
	/// <summary>
	/// When true, the next expiry of the blink timer opens the eyes; when false, it closes them.
	/// </summary>
	bool flag_bink	= true;
	bool flag_charge = false;

	protected virtual void Start () {
		doll = this.transform.FindChild("core");
		// tr is set only by SetOriginChr, so core takes the unscaled enemy position here only if
		// binding happened before Start.
		if (tr != null) {
			doll.localPosition = tr.position;
		}
		
		body = this.transform.FindChild("body");
		head = this.transform.FindChild("head");
		Transform A1 = this.transform.FindChild("arm1");
		Transform A2 = this.transform.FindChild("arm2");
		Transform L1 = this.transform.FindChild("leg1");
		Transform L2 = this.transform.FindChild("leg2");
		
		r_view[0] = body.FindChild("R").gameObject;
		r_view[1] = head.FindChild("R").gameObject;
		r_view[2] = A1.FindChild("R").gameObject;
		r_view[3] = A2.FindChild("R").gameObject;
		r_view[4] = L1.FindChild("R").gameObject;
		r_view[5] = L2.FindChild("R").gameObject;
		r_view[6] = this.transform.FindChild("cloth1").transform.FindChild("R").gameObject;
		
		l_view[0] = body.FindChild("L").gameObject;
		l_view[1] = head.FindChild("L").gameObject;
		l_view[2] = A1.FindChild("L").gameObject;
		l_view[3] = A2.FindChild("L").gameObject;
		l_view[4] = L1.FindChild("L").gameObject;
		l_view[5] = L2.FindChild("L").gameObject;
		l_view[6] = this.transform.FindChild("cloth2").transform.FindChild("L").gameObject;
		
		r_blink = head.FindChild("Rx").gameObject;
		l_blink = head.FindChild("Lx").gameObject;
		
		c_head = doll.FindChild("hinge_head");
		c_arm1 = doll.FindChild("hinge_arm1");
		c_arm2 = doll.FindChild("hinge_arm2");
		c_leg1 = doll.FindChild("hinge_leg1");
		c_leg2 = doll.FindChild("hinge_leg2");
		
		atc_view = doll.transform.FindChild("anim_atc").gameObject;
		anim_atc[1] = atc_view.transform.FindChild("01").gameObject;
		anim_atc[2] = atc_view.transform.FindChild("02").gameObject;
		anim_atc[3] = atc_view.transform.FindChild("03").gameObject;
		
		ch_eff = atc_view.transform.FindChild("eff").gameObject;
		ch_eff2 = atc_view.transform.FindChild("eff2").gameObject;
		
		// endAnim calls setTurn, so the right-facing set is shown and every attack frame is hidden
		// before the first update.
		endAnim();
		initPosition(tr);
	}
	
	/// <summary>
	/// While an attack runs (stage_atc &gt; 0), the body renderers stay hidden as startAnim left
	/// them, and only the hinges, attack orientation and eye overlays change.
	/// </summary>
	protected virtual void setTurn () {
		if (flag_right) {
			if (stage_atc == 0) {
				for (int i=0;i<lrsize;i++) {
					r_view[i].renderer.enabled = true;
					l_view[i].renderer.enabled = false;
				}
			}
			c_head.localPosition = new Vector3(-0.05f,0.28f,-2f);
			c_arm1.localPosition = new Vector3(-0.28f,0.12f,-2f);
			c_arm2.localPosition = new Vector3(0.13f,0.11f,-2f);
			
			c_leg1.localPosition = new Vector3(-0.28f,-0.61f,-2f);
			c_leg2.localPosition = new Vector3(0.08f,-0.63f,-2f);
			
			// The attack frames are mirrored by turning 180 degrees about y rather than by
			// separate sprites.
			atc_view.transform.localEulerAngles = new Vector3(0, 0, 0);
			// While charging, the eye overlay on the facing side stays on.
			if (flag_charge) {
				r_blink.renderer.enabled = true;
			} else {
				r_blink.renderer.enabled = false;
			}
			l_blink.renderer.enabled = false;
		}else{
			if (stage_atc == 0) {
				for (int i=0;i<lrsize;i++) {
					l_view[i].renderer.enabled = true;
					r_view[i].renderer.enabled = false;
				}
			}
			c_head.localPosition = new Vector3(0.05f,0.28f,-2f);
			c_arm1.localPosition = new Vector3(-0.13f,0.11f,-2f);
			c_arm2.localPosition = new Vector3(0.28f,0.12f,-2f);
			
			c_leg1.localPosition = new Vector3(-0.08f,-0.63f,-2f);
			c_leg2.localPosition = new Vector3(0.28f,-0.61f,-2f);
			
			atc_view.transform.localEulerAngles = new Vector3(0, 180f, 0);
			if (flag_charge) {
				l_blink.renderer.enabled = true;
			} else {
				l_blink.renderer.enabled = false;
			}
			r_blink.renderer.enabled = false;
		}
	}

	protected virtual void startAnim () {
		for (int i=0;i<lrsize;i++) {
			l_view[i].renderer.enabled = false;
			r_view[i].renderer.enabled = false;
		}
	}
	/// <summary>
	/// Callers set stage_atc to 0 first, so the setTurn call here restores the body renderers
	/// hidden by startAnim.
	/// </summary>
	void endAnim () {
		setTurn();
		count_atc = 0;
		for (int i=1;i<=3;i++) {
			anim_atc[i].renderer.enabled = false;
		}
	}
	/// <summary>
	/// Frame 3 does not hide frame 1, because in the 1, 2, 3 sequence frame 2 has already hidden
	/// it; ids outside 1..3 change nothing.
	/// </summary>
	void animate_atc (int id) {
		if (id == 1) {
			anim_atc[1].renderer.enabled = true;
			anim_atc[2].renderer.enabled = false;
			anim_atc[3].renderer.enabled = false;
		}else if (id == 2) {
			anim_atc[2].renderer.enabled = true;
			anim_atc[1].renderer.enabled = false;
			anim_atc[3].renderer.enabled = false;
		}else if (id == 3) {
			anim_atc[3].renderer.enabled = true;
			anim_atc[2].renderer.enabled = false;
		}
	}
	
	void openEye () {
		// Keeps the eyes closed for the whole charge.
		if (flag_charge) {return;}
		r_blink.renderer.enabled = false;
		l_blink.renderer.enabled = false;
		// A zero timer makes the next idle FixedUpdate reach the blink toggle at once.
		count_blink = 0;
	}
	void closeEye () {
		if (flag_right) {
			r_blink.renderer.enabled = true;
		} else {
			l_blink.renderer.enabled = true;
		}
	}
	
	/// <summary>
	/// Setting tr here is what lets FixedUpdate run.
	/// </summary>
	public override void SetOriginChr(CEnemy origin)
	{
		base.SetOriginChr(origin);
		tr=origin.transform;

	}
	
	//キャラクタ参照外し (イベントも外す)
	public void RemoveOrigin ()
	{
		// With tr cleared, FixedUpdate returns at once and the puppet stays in its last pose.
		base.OnDestroy();
		this.origin= null;
		tr= null;
		
	}
	
	/// <summary>
	/// Priority order: the stagger spin, then the attack frames, then blinking and aiming.
	/// </summary>
	void FixedUpdate () {
		
		if (tr == null) {return;}
		
		doll.localPosition = tr.position * movemult;

		count_disturb -= Time.deltaTime;
		if (count_disturb > 0) {
			
			if (flag_right) {
				// Spins at 600 degrees per second, with the direction set by facing; a 0.02 s step
				// turns it 12 degrees.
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
			doll.localEulerAngles = new Vector3(0,0,angle_disturb);
		}else{	
			// OnFire shows frame 1 for 0.1 s, then frames 2 and 3 follow, and after about 0.3 s in
			// all, stage 4 wraps to 0 and endAnim runs.
			if (stage_atc > 0) {
				count_atc -= Time.deltaTime;
				if (count_atc <= 0) {
					stage_atc ++;
					if (stage_atc > 3) {
						stage_atc = 0;
						endAnim();
					}else{
						animate_atc(stage_atc);
						count_atc = 0.1f;
					}
				}
			}else{
				// The eyes stay open for a random 1.5 to 3 s, then closed for 0.2 s.
				count_blink -= Time.deltaTime;	
				if (count_blink <= 0) {
					if (flag_bink) {
						openEye();
						flag_bink = false;
						count_blink = Random.Range(1.5f,3);
					}else{
						closeEye();
						flag_bink = true;
						count_blink = 0.2f;
					}
				}else{
					// Aiming is skipped on the update where the blink toggles.
					setAngle(false);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Angles strictly between 90 and 270 count as facing left and are turned by 180, then wrapped
	/// into -180..180. An enemy at 200 becomes 20, leaning the doll 16 and the head 18. An enemy at
	/// 350 stays right-facing, becomes -10, and leans -8 and -9.
	/// </summary>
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
		
		// A fire call always runs setTurn to refresh the hinges and attack orientation; otherwise
		// setTurn runs only when the facing changes.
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
		doll.localEulerAngles = new Vector3(0,0,r*0.8f);
		head.localEulerAngles = new Vector3(0,0,r*0.9f);
	}
	
	//弾発射
	protected override void OnFire (){
		base.OnFire ();
		// Facing is settled before startAnim hides the body and frame 1 is shown.
		setAngle(true);
	 
		startAnim();
		
		stage_atc = 1;
		animate_atc(1);
		count_atc = 0.1f;
	}

	
	//敵にダメージ
	protected override void OnDamage(int dmg, float disturbTime)
	{
		base.OnDamage(dmg, disturbTime);
		
		// A hit cancels any attack animation.
		stage_atc = 0;
		endAnim();
		// A longer stagger replaces the time left. A shorter or equal one keeps the timer and
		// restarts the spin from the enemy's angle. With 0.3 s left, a 0.5 hit gives 0.5, while a
		// 0.2 hit keeps 0.3.
		if (count_disturb < disturbTime) {
			count_disturb = disturbTime;	
		}else{
			angle_disturb = tr.eulerAngles.z;
		}
		// Only positive damage spawns an effect, within 1.5 of the enemy at z -7, and it is
		// destroyed after 1 s.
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
		// A 999 s stagger keeps the puppet spinning from death on while tr is set.
		count_disturb = 999f;
	}
	protected override void OnChargeStart(){
		base.OnChargeStart();
		
		ch_eff.particleSystem.enableEmission = true;
		ch_eff.particleSystem.Play ();
		// This flag keeps the eye closed in setTurn and makes openEye return early.
		flag_charge = true;
		
		closeEye();
	}
	protected override void OnCharged(){
		base.OnCharged();
		
		ch_eff2.particleSystem.Play ();
		
	}
	protected override void OnChargeEnd(){
		base.OnChargeEnd();
		
		ch_eff.particleSystem.enableEmission = false;
		ch_eff.particleSystem.Stop ();	
		// Cleared before openEye, which would otherwise return early and leave the eyes closed.
		flag_charge = false;
		
		openEye();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
	}
}

public class cchr5 : cchr
{
	GameObject r_hair;
	GameObject l_hair;
	protected override void Start ()
	{
		// The hair lookups come before base.Start, because base.Start ends in endAnim, which calls
		// this class's setTurn and needs the hair set.
		r_hair = this.transform.FindChild("head").FindChild("Rb").gameObject;
		l_hair = this.transform.FindChild("head").FindChild("Lb").gameObject;
		base.Start ();
	}
	protected override void setTurn ()
	{
		base.setTurn ();
		// The hair follows the body rule and swaps only when no attack is running.
		if (flag_right) {
			if (stage_atc == 0) {
				r_hair.renderer.enabled = true;
				l_hair.renderer.enabled = false;
			}
		} else {
			if (stage_atc == 0) {
				l_hair.renderer.enabled = true;
				r_hair.renderer.enabled = false;
			}
		}
	}
	
	protected override void startAnim ()
	{
		base.startAnim ();
		l_hair.renderer.enabled = false;
		r_hair.renderer.enabled = false;

	}
}
