using UnityEngine;

namespace NetworkLib
{
	/// <summary>
	/// Send and receive class(for transform syncrhonize class).
	/// </summary>
	public abstract class Observed : MyMonoBehaviour
	{
		#region telecom
		MyNetworkStream tsm;
		/// <summary>
		/// Serizes state.
		/// Use when applying the data by sending and receiving. 
		/// </summary>
		/// <param name='stream'> 
		/// Stream.
		/// </param> 
		/// <param name='info'>
		/// Info.
		/// </param>
		public abstract void OnSerializeMyNetworkView(MyNetworkStream stream, INetworkMessageInfo info);
		/// <summary>
		/// For teleport a player.
		/// Invoke this method to get a synchronous data of current state. (Invoked in owner's host side.)
		/// </summary>
		public void TeleportBefore()
		{
			// Captures the current state with a null info, so OnSerializeMyNetworkView
			// implementations must accept a null info.
			tsm = new MyNetworkStream();
			OnSerializeMyNetworkView(tsm, null);
		}
		/// <summary>
		/// For teleport a player.
		/// Invoke this method to apply data in owner player's instance. (Invoked in all hosts side.)
		/// </summary>
		public void TeleportAfter()
		{
			// Does nothing unless TeleportBefore ran since the last send. The stream is cleared
			// after sending, so each capture is sent once.
			if(tsm != null)
			{
				OnSerializeMyNetworkView(tsm, null);
				networkView.RPCMode("t", MyRPCMode.All, tsm.stream);
				tsm = null;
			}
		}
		#endregion telecom
	}
}
