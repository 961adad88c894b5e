/*
 * Base script that CEnemy.SetModel attaches to the model; it turns the character's events into
 * animation and sound, and subclasses override the virtual handlers. SetOriginChr must run before
 * Update or any event, since both use origin and sound. OnFire restarts "atk", and Update returns
 * to "idle" once it stops, then calls OnAtkAnimFin.
 */
using UnityEngine;
using Lib.Sound;

public class cbase : MonoBehaviour
{
	protected bool isPlaying_atk {
		get;
		private set;
	}

	protected CEnemy origin;

	protected SoundController sound;

	public virtual void SetOriginChr (CEnemy origin)
	{
		this.sound = VALRAVIO.AG06Lib.sound;
		this.origin = origin;
		
		this.origin.OnFire += OnFire;
		this.origin.OnDamage += OnDamage;
		this.origin.OnDead += OnDead;
		this.origin.OnChargeStart += OnChargeStart;
		this.origin.OnCharged += OnCharged;
		this.origin.OnChargeEnd += OnChargeEnd;
	
				if (origin.MyAnimation != null) {
						Animation anim = origin.MyAnimation;
						// Every clip plays once except idle, which loops.
						anim.wrapMode = WrapMode.Once;
						anim ["idle"].wrapMode = WrapMode.Loop;
						anim.CrossFade ("idle", 0f);
				}
	}

	public virtual void SetSize(float scale)
	{
		
	}
	/// <summary>
	/// Shifts each direct child by the target's world position; a child at (1,0,0) with the target
	/// at (5,2,0) ends at (6,2,0).
	/// </summary>
	protected void initPosition (Transform target)
	{
				Transform t = this.transform;

				int count = t.childCount;
				for (int i = 0; i < count; ++i) {
						Transform child = t.GetChild (i);
						child.position += target.position;
				}
	}

	protected virtual void Update ()
	{
		if (isPlaying_atk) {
			bool isFin = false;
			Animation atk = origin.MyAnimation;
			
			if(isFin || !atk.isPlaying) {
				isFin = true;
				isPlaying_atk = false;
				atk.CrossFade ("idle", 0f);
				OnAtkAnimFin();
			}
		}
	}

	protected virtual void OnAtkAnimFin ()
	{
		
	}

	protected virtual void OnFire ()
	{
		if (origin.MyAnimation != null) {
				Animation atk = origin.MyAnimation;
				AnimationState aState = atk ["atk"];
						if (aState != null) {
								isPlaying_atk = true;
								aState.time = 0;
								atk.CrossFade ("atk", 0f);
						}
		}
	}


	protected virtual void OnDamage (int dmg, float disturbTime)
	{		
		// A zero-damage hit plays one effect and a real hit another.
		if (dmg == 0) {
			sound.playSE("32");
		} else {
			sound.playSE("31");
		}
	}

	protected virtual void OnDead ()
	{
	}

	protected virtual void OnChargeStart ()
	{
		sound.playSE("33");
	}

	protected virtual void OnCharged ()
	{
		// Stops the charging loop before playing the charged effect.
		sound.stopSE("33");
		sound.playSE("34");
	}

	protected virtual void OnChargeEnd ()
	{
		sound.stopSE("33");
	}

	protected virtual void OnDestroy ()
	{
		// If SetOriginChr never ran, there is nothing to unsubscribe.
		if (origin == null)
			return;
		origin.OnFire -= OnFire;
		origin.OnDamage -= OnDamage;
		origin.OnDead -= OnDead;
		
		origin.OnChargeStart -= OnChargeStart;
		origin.OnCharged -= OnCharged;
		origin.OnChargeEnd -= OnChargeEnd;
	}
}
