namespace NetworkLib
{
	/// <summary>
	/// network message info in MyNetwork.
	/// </summary>
	public interface INetworkMessageInfo
	{
		/// <summary>
		/// This is the player whose message is being handled.
		/// </summary>
		INetworkPlayer sender { get; }
		float timestamp { get; }
	}
}
