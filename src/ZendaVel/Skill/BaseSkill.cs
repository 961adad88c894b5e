/*
 * Runs one attack range over time. A timer built from the skill data drives OnTimerExec, which
 * gates each run by hitWait, checks time-based destruction, and then either triggers the effect
 * directly or runs the base hit test. Bullet skills also take a pooled MoveObject and make the
 * range follow it. Target and endurance counters decide when the skill ends through destruction
 * and maxTarget. Destroy marks the skill once and hands it to TTimeManager, and Dispose(bool)
 * unhooks the timer, releases the projectile and drops skillData.
 */
using System;
using System.Linq;
using UnityEngine;
namespace ZendaVel.Skill
{
	using Collision;
	using TTime;
	using TPhysics;
	
	
	/// <summary>
	/// 攻撃判定の基本実装クラス.
	/// </summary>
	internal class BaseSkill : BaseRange
	{
		protected BaseSkillData skillData;
		protected MoveObject moveObject;
		protected IHitTarget hitTarget;
		private TTimer timer; // タイマー
		/// <summary>
		/// Index into the per-effect arrays of skillData. It starts at 0 and advances after each
		/// activation or collision end for non-Lap timers, so it must stay below the number of
		/// effects.
		/// </summary>
		protected int skillEffectIndex;
		
		// 耐久値
		protected int endurance;
		// 破壊パターンに一致した対象カウント
		protected int destructionTarget;
		
		protected int currentEffectTarget; // 現在の効果対象数.
		protected int currentTarget;       // 現在の対象数.
		
		/// <summary>
		/// Time left before the next run. Timer deltas count it down and hitWait refills it.
		/// </summary>
		protected float waitHitTime;
		private float lastPassedTime; // 前回のタイマー実行時の経過時間
		private bool isDestroy;       // 破棄済み
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BaseSkill(BaseSkillData skillData, Vector3 position)
			: base(null, position)
		{
			_setSkillData(skillData);
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BaseSkill(BaseSkillData skillData, Vector3 position, Quaternion rotation)
			: base(null, position, rotation)
		{
			_setSkillData(skillData);
		}
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BaseSkill(BaseSkillData skillData, Transform follow)
			: base(null, follow)
		{
			_setSkillData(skillData);
		}

		#region Property
		
		/// <summary>
		/// スキルを使用した対象の名前.
		/// </summary>
		protected virtual string ownerName
		{
			get
			{
				// Always empty in this class; the property is virtual so it can be overridden.
				return string.Empty;
			}
		}
		
		#endregion
		
		/// <summary>
		/// スキルの設定.
		/// </summary>
		protected virtual void _setSkillData(BaseSkillData skillData)
		{
			this.skillData = skillData;
			this.endurance = this.skillData.endurance;
			
			// 前回ヒットした対象を取り除く割り込み処理を追加.
			if (this.skillData.timerType == TimerType.Lap && this.skillData.previousHitCheck)
			{
				// 前回ヒットと同じターゲットへの処理を無くす.
				this.isPreviousHitTarget = true;
			}
			
			// Without isFollow, the follow transform passed to the constructor is dropped.
			if (!this.skillData.isFollow)
			{
				this.follow = null;
			}
			
			// Built from effect 0, since skillEffectIndex is still zero at construction.
			this.hitTester = HitTesteCreater.CreateHitTester(skillData.rangeType[this.skillEffectIndex], skillData.rangeValue[this.skillEffectIndex]);

			// タイマーの生成.
			switch (this.skillData.timerType)
			{
			// Lap hands the whole hitTime array to the timer, while Interval uses only hitTime[0].
			// Other timer types create no timer, but the subscriptions below need one.
			case TimerType.Lap:
				this.timer = new TTimer(this.skillData.hitTime, TimerType.Lap, TimeType.LogicTime);
				hitTester.showRangeAutoRelease = true;
				break;
			case TimerType.Interval:
				this.timer = new TTimer(skillData.hitTime[0], false, TimeType.LogicTime);
				break;
			}
			this.timer.Timer += this.OnTimerExec;
			this.timer.TimerEnd += this.OnTimerEnd;
			
			Vector3 direction;
			Quaternion rotation;
			
			// 飛翔体の発射に必要なデータの生成.
			switch (this.skillData.skillType)
			{
			// Example with the data defaults, speed 5 and an identity rotation: the velocity is
			// (0,5,0) and the spawn point is 0.5 above position. Setting follow to the projectile
			// makes the range ride with it.
			case SkillType.Bullet:
				direction = this.skillData.startDirection * this.skillData.speed;
				direction = this.rotation * direction;
				var position = this.position + (this.rotation * this.skillData.startOffset);
				rotation = this.rotation * this.skillData.startRotation;
				
				this.moveObject = MoveObject.GetGameMoveObject(position, rotation, "MoveObject");
				this.moveObject.SetVelocity(direction);
				
				follow = this.moveObject.transform;
				
				break;
			}
		}
		
		/// <summary>
		/// タイマーの実行処理.
		/// </summary>
		protected virtual void OnTimerExec(TTimerEventArg arg)
		{
			// passedTimeはタイマー開始からの経過時間なので、前回からの差分を引く.
			waitHitTime -= arg.passedTime - lastPassedTime;
			lastPassedTime = arg.passedTime;
			// Example with hitWait 2 and ticks at passedTime 0.5, 1.0 and 2.0. The first tick runs
			// (wait -0.5, refilled to 1.5), the tick at 1.0 is skipped, and the tick at 2.0 runs
			// again, because leftover time carries over instead of resetting.
			if (waitHitTime > 0f)
			{
				return;
			}
			waitHitTime += skillData.hitWait;
			
			if (skillData.skillDestructionType == SkillDestructionType.Time &&
				arg.passedTime > skillData.destructionValue)
			{
				Destroy();
				return;
			}
			
			if (skillData.skillEffectExecType == SkillEffectExecType.None)
			{
				// 何もしない.
				return;
			}
			
			// 一時変数を回しておく.
			transform = skillData.rangeRotation[skillEffectIndex];
			// The current effect's rotation and offset are copied into base-class members before
			// the effect or the hit test runs.
			offset    = skillData.rangeOffset[skillEffectIndex];
			
			if (skillData.skillEffectExecType == SkillEffectExecType.Activation)
			{
				switch(skillData.skillEffectType)
				{
				// Only Summon does work here; Attack and Heal do nothing in this class.
				case SkillEffectType.Summon:
					Summon();
					break;
					case SkillEffectType.Attack:
					break;
					case SkillEffectType.Heal:
					break;	
				}
				
				// Lap timers keep one effect index for the whole skill, while other timers step to
				// the next effect after each activation.
				if (skillData.timerType != TimerType.Lap)
				{
					skillEffectIndex ++; // SkillEffect含めたてエフェクトの表示用
				}
				return;
			}
			// あたり判定を行う.
			HitTest();
		}
		
		/// <summary>
		/// Collision.OnCollision.
		/// </summary>
		protected override void OnCollision(IHitTarget hitTarget)
		{
			// ヒットしたゲームオブジェクトがnullだった場合返る.
			if (hitTarget == null)
			{
				return;
			}
		}
		
		/// <summary>
		/// Collision.OnCollisionEnd.
		/// </summary>
		protected override void OnCollisionEnd()
		{
			// Advances the effect index the same way for hit-test runs, once their collision phase
			// ends.
			if (skillData.timerType != TimerType.Lap)
			{
				skillEffectIndex ++;
			}
		}
		
		protected virtual void Summon(object summonData = null)
		{
		}
		
		protected void IsPreviousCollision()
		{
		}
		
		/// <summary>
		/// 破壊処理.
		/// </summary>
		/// <param name="forceHitType">Force hit type.</param>
		protected void destruction(ForceHitType forceHitType)
		{
			// Both sides lose the smaller endurance. For example, a skill with 3 against a target
			// with 5 leaves 0 and 2, which destroys the skill.
			if (this.endurance > 0 && this.hitTarget.endurance > 0)
			{
				var common = Mathf.Min(this.endurance, this.hitTarget.endurance);
				this.endurance -= common;
				this.hitTarget.endurance -= common;
				
				if (this.hitTarget.endurance <= 0)
				{
					this.hitTarget.Destroy();
				}
				if (this.endurance <= 0)
				{
					this.Destroy();
				}
			}
			
			// enduranceAtk hits the target again after the mutual step, but only while the target
			// still has endurance.
			if (this.skillData.enduranceAtk > 0 && this.hitTarget.endurance > 0)
			{
				this.hitTarget.endurance -= this.skillData.enduranceAtk;
				if (this.hitTarget.endurance <= 0)
				{
					this.hitTarget.Destroy();
				}
			}
			
			// Counts a target when its type is listed and its force passes the filter; a filter
			// value not matched in the switch never counts. Reaching destructionMaxTarget destroys
			// the skill, and a value of zero skips this check.
			if (this.skillData.destructionMaxTarget > 0 &&
				this.skillData.destructionHitTargetClassType.Contains(this.hitTarget.type))
			{
				var isDest = false;
				switch (this.skillData.destructionForceHitType)
				{
				case ForceHitType.Enemy:
					if (forceHitType == ForceHitType.Enemy)
					{
						isDest = true;
					}
					break;
				case ForceHitType.Enemy_Other:
					if (forceHitType == ForceHitType.Enemy ||
						forceHitType == ForceHitType.Other)
					{
						isDest = true;
					}
					break;
				case ForceHitType.Freind:
					if (forceHitType == ForceHitType.Freind)
					{
						isDest = true;
					}
					break;
				case ForceHitType.Freind_Other:
					if (forceHitType == ForceHitType.Freind ||
						forceHitType == ForceHitType.Other)
					{
						isDest = true;
					}
					break;
				case ForceHitType.Any:
					isDest = true;
					break;
				}
				
				if (isDest)
				{
					this.destructionTarget++;
					if (this.destructionTarget >= this.skillData.destructionMaxTarget)
					{
						this.Destroy();
					}
				}
			}
		}
		
		/// <summary>
		/// Raises both the per-effect count and the total count; maxTarget then checks them against
		/// the limits.
		/// </summary>
		public void countUpTarget()
		{
			this.currentEffectTarget ++;
			this.currentTarget ++;
		}
		
		public void maxTarget()
		{
			// A total limit of 0 means no limit. Reaching the total destroys the whole skill,
			// while the per-effect limit below only ends collision for the current effect.
			if (this.skillData.maxTarget > 0 && this.currentTarget >= this.skillData.maxTarget)
			{
				this.Destroy();
			}
			
			var maxEffectTarget = this.skillData.maxSkillEffectTarget[skillEffectIndex];
			if (maxEffectTarget > 0 && this.currentEffectTarget >= maxEffectTarget)
			{
				this.isCollisionEnd = true;
			}
		}
		
		/// <summary>
		/// タイマー終了イベント.
		/// </summary>
		public void OnTimerEnd(TTimerEventArg arg)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// 破棄.
		/// </summary>
		public void Destroy()
		{
			// The isDestroy guard makes repeated calls from the timer, the counters and
			// destruction act once. A disposed skill has null skillData and is skipped as well.
			if (this.isDestroy || skillData == null)
			{
				return;
			}
			this.isDestroy = true;
			Debug.Log("destroy " + skillData.name);
			
			// The final summon runs before collision stops and the skill is handed to
			// TTimeManager.
			if (skillData != null && skillData.summonDataLast != null)
			{
				this.Summon(skillData.summonDataLast);
			}
			
			this.isCollisionEnd = true;
			TTimeManager.AddDispose(this);
		}
		protected override void Dispose(bool disposing)
		{
			// Unhooks the hit target's OnDestroy before destroying it, so that event no longer
			// calls this skill's Destroy. The projectile goes back to the pool instead of being
			// destroyed.
			if (disposing)
			{
				if (this.hitTarget != null)
				{
					this.hitTarget.OnDestroy -= this.Destroy;
					this.hitTarget.Destroy();
					this.hitTarget = null;
				}
				if (this.timer != null)
				{
					this.timer.Timer -= this.OnTimerExec;
					this.timer.TimerEnd -= this.OnTimerEnd;
					timer.Dispose();
				}
				
				if (this.moveObject != null)
				{
					MoveObject.ReleaseMoveObject(this.moveObject);
					this.moveObject = null;
				}
				this.timer = null;
				this.skillData = null;
			}
			
			base.Dispose(disposing);
		}
	}
}
