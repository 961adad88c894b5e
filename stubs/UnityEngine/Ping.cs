// Stand-in for Unity's Ping: the game only keeps one in a field. Nothing is sent.
namespace UnityEngine
{
	public sealed class Ping
	{
		public Ping(string address)
		{
			this.ip = address;
		}

		public string ip { get; private set; }
		public bool isDone { get { return false; } }
		public int time { get { return -1; } }
	}
}
