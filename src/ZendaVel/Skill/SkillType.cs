namespace ZendaVel.Skill
{
	/// <summary>
	/// スキルの種類.
	/// </summary>
	internal enum SkillType
	{
		None,
		Bullet
	}
	
	/// <summary>
	/// スキル効果の種類.
	/// </summary>
	internal enum SkillEffectType
	{
		Summon,
		Attack,
		Heal
	}
	
	/// <summary>
	/// スキル効果の実行方法.
	/// </summary>
	internal enum SkillEffectExecType
	{
		None,
		Activation,
		Collision // あたり判定で実行する (BaseSkill.OnTimerExec の HitTest)
	}
	
	/// <summary>
	/// スキルの破壊パターン.
	/// </summary>
	internal enum SkillDestructionType
	{
		None,
		Time
	}
	
	/// <summary>
	/// 対象の勢力.
	/// </summary>
	internal enum ForceHitType
	{
		Enemy,
		Enemy_Other,
		Freind,
		Freind_Other,
		Other,
		Any
	}
}
