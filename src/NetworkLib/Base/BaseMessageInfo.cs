/*
 * Holds the sender and send time of one received or locally executed RPC, plus the network it came
 * through. The network-only constructor leaves the sender null and the timestamp zero.
 */
using UnityEngine;

namespace NetworkLib.Base
{
	/// <summary>
	/// network message info in MyNetwork.
	/// </summary>
	public class BaseMessageInfo : INetworkMessageInfo
	{
		protected MyNetwork network;
		INetworkPlayer _sender;
		float _timestamp;
		
		internal BaseMessageInfo(MyNetwork network)
		{
			this.network = network;
		}
		
		internal BaseMessageInfo(INetworkPlayer sender, float timestamp, MyNetwork network)
		{
			this.network = network;
			_sender = sender;
			_timestamp = timestamp;
		}

		public virtual INetworkPlayer sender { get { return _sender; } }
		public virtual float timestamp { get { return _timestamp; } }
	}
}
