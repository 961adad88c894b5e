using UnityEngine;

using NetworkLib.Base;

namespace NetworkLib.Base
{
	/// <summary>
	/// Offline network.
	/// </summary>
	class OffLine : BaseNetworking
	{
		public OffLine()
		{
		}
		public override void Init(GameObject obj, MyNetwork network, ViewManager viewManager, BaseNetworkMono networkMono)
		{
			base.Init(obj, network, viewManager, networkMono);
			MyPlayer = new BasePlayer(1, string.Empty, Application.loadedLevel, true, true, network);
			PlayerList.Add(MyPlayer);
			isHost = true;
			Connectionstate = ConnectionState.OffLine;
		}

		/// <summary>
		/// RPC the specified view, methodName, target, delayMode and parameters.
		/// 
		/// RPC fanctions
		/// </summary>
		/// <param name='view'>
		/// View.
		/// </param>
		/// <param name='methodName'>
		/// Method name.
		/// </param>
		/// <param name='target'>
		/// Target.
		/// </param>
		/// <param name='delayMode'>
		/// Delay mode.
		/// </param>
		/// <param name='parameters'>
		/// Parameters.
		/// </param>
		public override void RPC(MyNetworkView view, string methodName, INetworkPlayer[] target, MyRPCDelayMode delayMode, object[] parameters)
		{
			// Targets are ignored; the call runs once locally.
			RPCMySelf(view, methodName, false, delayMode, parameters);
		}
		public override void RPC(MyNetworkView view, string methodName, MyRPCMode target, MyRPCDelayMode delayMode, MyRPCSendMode sendMode, object[] parameters)
		{
			// Offline there is no other peer, so nothing runs.
			if(target == MyRPCMode.Others)
			{
				return;
			}
			bool isServerMode = false;
			// All_Server runs twice: first as a normal call, then in server mode. Server runs once
			// in server mode, and the other modes run once as normal calls.
			if(target == MyRPCMode.All_Server)
			{
				RPCMySelf(view, methodName, isServerMode, delayMode, parameters);
				isServerMode = true;
			}
			if(target == MyRPCMode.Server)
			{
				isServerMode = true;
			}
			RPCMySelf(view, methodName, isServerMode, delayMode, parameters);
		}

	}
}
