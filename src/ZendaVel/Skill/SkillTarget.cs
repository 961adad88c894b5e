/*
 * Presents a BaseSkill to the collision code as a hit target of the reserved skill type, and
 * disposes that skill when this target is disposed.
 */
using UnityEngine;

namespace ZendaVel.Skill
{
	using ZendaVel.Collision;
	
	/// <summary>
	/// Skillクラスの外から見た実装クラス.
	/// </summary>
	internal class SkillTarget : BaseHitTarget
	{
		BaseSkill owner;
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public SkillTarget(Collider collider, BaseSkill owner)
			: base(collider, HitTargetTypeReservedSkill)
		{
			this.owner = owner;
		}

		#region Dispose
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				owner.Dispose();
				owner = null;
			}
			
			base.Dispose(disposing);
		}
		
		#endregion
	}
}
