/*
 * Exercises the skill system with sphere targets at fixed points and skills with one Sphere range
 * valued 0.4 and one or more offsets, stepping fixed frames to reach hit times. RecordingSkill
 * plays a game's skill: it records each collision target and each summon, and Clash starts a clash
 * from outside. Tests cover the skill table, bullet laps, interval ticks that follow an owner,
 * destroying a skill target, endurance in a clash and RayLineEasy. The tests that build targets
 * reset HitManager first and destroy their targets at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZendaVel.Collision;
using ZendaVel.Skill;
using ZendaVel.TTime;

namespace AG06.Tests
{
	// a skill as a game would write one: it keeps what its hit tests touch
	class RecordingSkill : BaseSkill
	{
		public List<IHitTarget> hits = new List<IHitTarget>();

		public RecordingSkill(BaseSkillData data, Vector3 position) : base(data, position)
		{
		}

		public RecordingSkill(BaseSkillData data, Transform follow) : base(data, follow)
		{
		}

		/// <summary>
		/// Null when the skill has no moving object.
		/// </summary>
		public Transform bullet { get { return moveObject == null ? null : moveObject.transform; } }
		public List<object> summons = new List<object>();

		// a clash with what it hit, as the game's collision would make it
		public void Clash(IHitTarget target)
		{
			// hitTarget is set first so destruction sees what the skill clashed with.
			hitTarget = target;
			destruction(ForceHitType.Enemy);
		}

		protected override void Summon(object summonData = null)
		{
			summons.Add(summonData);
		}

		protected override void OnCollision(IHitTarget hitTarget)
		{
			base.OnCollision(hitTarget);
			// Recorded after the base class has handled the collision.
			hits.Add(hitTarget);
		}
	}

	public class ZendaVelSkillTests
	{
		static BaseHitTarget Target(string name, Vector3 position, float radius)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			SphereCollider collider = go.AddComponent<SphereCollider>();
			collider.radius = radius;
			// The 1 here matches the class type the clash test's skill names in
			// destructionHitTargetClassType.
			return new BaseHitTarget(collider, 1);
		}

		static BaseSkillData Skill(TimerType timerType, float[] hitTime, params Vector3[] offsets)
		{
			BaseSkillData data = new BaseSkillData();
			data.name = "test";
			data.timerType = timerType;
			data.hitTime = hitTime;
			data.skillEffectExecType = SkillEffectExecType.Collision;
			data.rangeType = new[] { HitTesteCreater.Sphere };
			data.rangeValue = new[] { new[] { 0.4f } };
			data.rangeOffset = offsets;
			// One rotation slot for each offset, left at the default value.
			data.rangeRotation = new Quaternion[offsets.Length];
			return data;
		}
		[Fact]
		public void SkillTableGivesEachSkillItsData()
		{
			// Lines read as key=value, and a block's effects hold one data block per effect, whose
			// values become arrays.
			string path = Given.Resource("tests/skills", ".xml", "<skills>\n"
				+ "<fire>\nkey=fire01\nname=Fire\ndelete=true\ntarget=3\nfollow=true\nexec=Activation\neffect=Heal\nhitType=1,2\nhitForce=Enemy_Other\ntime=Lap,0.1,0.3\n</fire>\n"
				+ "<ice>\n<effects>\n<data>\noffset=0,1,0\nrotation=0,0,1,0\ntarget=2\n</data>\n<data>\noffset=1,2,3 # front\ntarget=5\n</data>\n</effects>\n</ice>\n"
				+ "<wind>\ntime=Interval,0.5\n</wind>\n"
				+ "</skills>");

			BaseSkillData.InitSkillTable(path);

			BaseSkillData fire = BaseSkillData.getData("fire01");
			Assert.Equal("Fire", fire.name);
			Assert.True(fire.isOwnerDelete);
			Assert.Equal(3, fire.maxTarget);
			Assert.True(fire.isFollow);
			Assert.Equal(SkillEffectExecType.Activation, fire.skillEffectExecType);
			Assert.Equal(SkillEffectType.Heal, fire.skillEffectType);
			Assert.Equal(new[] { 1, 2 }, fire.hitTargetClassType);
			Assert.Equal(ForceHitType.Enemy_Other, fire.hitTargetForceType);
			Assert.Equal(TimerType.Lap, fire.timerType);
			// time=Lap,0.1,0.3 splits into the timer type and its hit times.
			Assert.Equal(new[] { 0.1f, 0.3f }, fire.hitTime);

			BaseSkillData ice = BaseSkillData.getData("ice");
			// With no key or name line, the block's tag serves as both.
			Assert.Equal("ice", ice.name);
			// The trailing # comment is cut before 1,2,3 is read.
			Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(1, 2, 3) }, ice.rangeOffset);
			Assert.Equal(new Quaternion(0, 0, 1, 0), ice.rangeRotation[0]);
			Assert.Equal(new[] { 2, 5 }, ice.maxSkillEffectTarget);

			BaseSkillData wind = BaseSkillData.getData("wind");
			Assert.Equal(TimerType.Interval, wind.timerType);
			Assert.Equal(new[] { 0.5f }, wind.hitTime);
		}

		[Fact]
		public void BulletSkillHitsWhatItsPathMeetsOncePerStayThenEnds()
		{
			HitManager.Reset();
			BaseHitTarget near = Target("near", new Vector3(0, 2, 0), 0.5f);
			BaseHitTarget far = Target("far", new Vector3(0, 5, 0), 0.5f);
			BaseHitTarget aside = Target("aside", new Vector3(3, 2, 0), 0.5f);
			// laps at the 5th, 6th, 15th, 20th and 21st fixed step; the bullet flies from y=0.5 at 10/s
			BaseSkillData data = Skill(TimerType.Lap, new[] { 0.09f, 0.11f, 0.29f, 0.39f, 0.41f }, Vector3.zero);
			data.skillType = SkillType.Bullet;
			data.speed = 10f;

			RecordingSkill skill = new RecordingSkill(data, Vector3.zero);
			Transform bullet = skill.bullet;
			// Thirty steps run past the last lap.
			Given.Frames(30);

			// Bullet y after n steps is 0.5 + 0.2n. Step 5, at 1.5, hits near at 2, and step 6, at
			// 1.7, is the same stay, so it is not recorded. Step 15, at 3.5, reaches neither
			// target. Step 20, at 4.5, hits far at 5.
			Assert.Equal(new IHitTarget[] { near, far }, skill.hits);
			// It stops at the last lap: 0.5 + 21 × 0.2 = 4.7.
			Assert.Equal(4.7f, bullet.position.y, 3);

			// the ended skill gave its bullet back to the pool: the next one flies it again
			RecordingSkill next = new RecordingSkill(data, new Vector3(3, 0, 0));
			// The same Transform comes back, so the pooled bullet is reused.
			Assert.Same(bullet, next.bullet);
			Given.Frames(30);
			// Flying up the x = 3 line, it meets only aside at (3, 2).
			Assert.Equal(new IHitTarget[] { aside }, next.hits);
			near.Destroy();
			far.Destroy();
			aside.Destroy();
		}

		[Fact]
		public void IntervalSkillFollowsItsOwnerThroughItsEffectsUntilItsTime()
		{
			HitManager.Reset();
			BaseHitTarget first = Target("first", new Vector3(1, 0, 0), 0.1f);
			BaseHitTarget second = Target("second", new Vector3(2, 3, 0), 0.1f);
			BaseHitTarget late = Target("late", new Vector3(5, 3, 0), 0.1f);
			BaseHitTarget after = Target("after", new Vector3(9, 3, 0), 0.1f);
			GameObject owner = new GameObject("owner");
			BaseSkillData data = Skill(TimerType.Interval, new[] { 0.105f }, new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(9, 0, 0), new Vector3(5, 0, 0));
			data.isFollow = true;
			data.skillDestructionType = SkillDestructionType.Time;
			data.destructionValue = 0.25f;

			// ticks at the 6th, 11th and 16th fixed step
			RecordingSkill skill = new RecordingSkill(data, owner.transform);
			// a skill that waits a second after a hit, beside late
			BaseSkillData waits = Skill(TimerType.Interval, new[] { 0.105f }, Vector3.zero, Vector3.zero, Vector3.zero);
			// A hit starts a one-second wait for this skill.
			waits.hitWait = 1;
			RecordingSkill waiting = new RecordingSkill(waits, new Vector3(5, 3, 0));
			// Eight steps pass the 6th-step tick with the owner at the origin, where offset (1, 0,
			// 0) lands on first.
			Given.Frames(8);
			// With the owner moved, the 11th tick's offset (2, 0, 0) lands at (2, 3, 0), on
			// second.
			owner.transform.position = new Vector3(0, 3, 0);
			Given.Frames(30);

			// At 0.02 s a step, the 16th tick would come at 0.32 s, past the 0.25 s end, so offset
			// (9, 0, 0) never reaches after.
			Assert.Equal(new IHitTarget[] { first, second }, skill.hits);
			// The waiting skill hits late on its first tick; its later ticks within these 38 steps
			// fall inside the one-second wait.
			Assert.Equal(new IHitTarget[] { late }, waiting.hits);
			waiting.Dispose();
			waiting.Destroy(); // a disposed skill told to end does nothing
			first.Destroy();
			second.Destroy();
			late.Destroy();
			after.Destroy();
		}

		[Fact]
		public void DestroyingASkillTargetEndsItsSkillAndForgetsTheTarget()
		{
			HitManager.Reset();
			BaseHitTarget target = Target("target", new Vector3(0, 0, 0), 0.5f);
			RecordingSkill skill = new RecordingSkill(Skill(TimerType.Interval, new[] { 0.1f }, Vector3.zero), Vector3.zero);
			GameObject body = new GameObject("body");
			Collider collider = body.AddComponent<SphereCollider>();
			SkillTarget skillTarget = new SkillTarget(collider, skill);
			List<string> events = new List<string>();
			skillTarget.OnDestroy += () => events.Add("destroyed");
			Assert.Same(skillTarget, HitManager.GetHitTarget(collider));
			// Making the SkillTarget renames its object to start with "body ".
			Assert.StartsWith("body ", body.name);

			skillTarget.Destroy();
			Given.Frames(10);

			// OnDestroy fires once, the collider is unregistered and the object is destroyed.
			Assert.Equal(new[] { "destroyed" }, events);
			Assert.Null(HitManager.GetHitTarget(collider));
			Assert.True(body == null);
			// The skill ended with its target before its first tick at 0.1 s, so it hit nothing,
			// although target sits at its origin.
			Assert.Empty(skill.hits);
			target.Destroy();
		}

		[Fact]
		public void ClashingSkillAndTargetEachLoseTheSmallerEndurance()
		{
			HitManager.Reset();
			BaseHitTarget target = Target("target", new Vector3(0, 0, 0), 0.5f);
			target.endurance = 5;
			BaseSkillData data = Skill(TimerType.Interval, new[] { 0.1f }, Vector3.zero);
			data.endurance = 3;
			data.destructionMaxTarget = 1;
			data.destructionHitTargetClassType = new[] { 1 };
			data.summonDataLast = "last";
			RecordingSkill skill = new RecordingSkill(data, Vector3.zero);

			// its endurance and its one target both end the skill: it summons its last once
			skill.Clash(target);

			// Both lose the smaller endurance, 3: the target keeps 5 - 3 = 2 and the skill falls
			// to 0.
			Assert.Equal(2, target.endurance);
			// Two causes end the skill, yet the last summon is made only once.
			Assert.Equal(new object[] { "last" }, skill.summons);
			// One step lets the ended skill finish.
			Given.Frames(1);
		}

		[Fact]
		public void RayLineEasyGivesThePointOfTheTargetNearestTheOrigin()
		{
			HitManager.Reset();
			BaseHitTarget sphere = Target("sphere", new Vector3(5, 0, 0), 1f);
			GameObject boxObject = new GameObject("box");
			BoxCollider box = boxObject.AddComponent<BoxCollider>();
			box.size = new Vector3(2, 4, 1);
			BaseHitTarget boxTarget = new BaseHitTarget(box, 1);

			// Against the sphere at x 5 with radius 1, x is the surface facing the origin: 4 from
			// 0, 6 from 10, and the origin's own x when it lies inside.
			Assert.Equal(new Vector3(4, 1, 0), HitHelper.RayLineEasy(new Vector3(0, 0, 0), sphere));
			Assert.Equal(new Vector3(6, 1, 0), HitHelper.RayLineEasy(new Vector3(10, 0, 0), sphere));
			Assert.Equal(new Vector3(5.5f, 1, 0), HitHelper.RayLineEasy(new Vector3(5.5f, 0, 0), sphere));
			Assert.Equal(new Vector3(4.5f, 1, 0), HitHelper.RayLineEasy(new Vector3(4.5f, 0, 0), sphere));
			// The box reaches half its width, 1, to x -1. In these expectations y is the target's
			// top: the radius 1, or half the box's height of 4.
			Assert.Equal(new Vector3(-1, 2, 0), HitHelper.RayLineEasy(new Vector3(-5, 0, 0), boxTarget));
			boxObject.transform.rotation = Quaternion.Euler(0, 0, 90);
			// Turned 90 degrees about z, the box's half height of 2 now lies along x and its half
			// width of 1 lies along y.
			Assert.Equal(new Vector3(2, 1, 0), HitHelper.RayLineEasy(new Vector3(5, 0, 0), boxTarget));
			sphere.Destroy();
			boxTarget.Destroy();
		}
	}
}
