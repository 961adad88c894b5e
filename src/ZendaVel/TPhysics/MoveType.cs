namespace ZendaVel.TPhysics
{
	/// <summary>
	/// 移動の種類.
	/// </summary>
	internal enum MoveType
	{
		Stop,
		Newtonian,
		Follow,
		Homing
	}
}
