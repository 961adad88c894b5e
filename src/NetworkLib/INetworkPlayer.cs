namespace NetworkLib
{
	/// <summary>
	/// network player in MyNetwork.
	/// </summary>
	public interface INetworkPlayer
	{
		int ID { get; }
		bool isLocal { get; }
		bool isServer { get; }
		string Name { get; set; }
		int LoadLevelID { get; set; }
	}
}
