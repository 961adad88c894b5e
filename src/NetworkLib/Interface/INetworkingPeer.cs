/*
 * Declares what MyNetwork needs from a peer, offline or networked: connection and master-server
 * events, state such as host role, time and room list, RPC delivery, and the server, connection
 * and room calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NetworkLib.Interface
{
	/// <summary>
	/// peer of MyNetwork (offline or network).
	/// </summary>
	internal interface INetworkingPeer
	{
		event MyNetwork.NetworkEventB SwitchNetwork;
		event MyNetwork.NetworkEvent ServerInitialized;
		event MyNetwork.NetworkEvent ConnectedToServer;
		event MyNetwork.NetworkEventE FailedToConnect;
		event MyNetwork.NetworkEventP PlayerConnected;
		event MyNetwork.NetworkEventP PlayerDisconnected;
		event MyNetwork.NetworkEventD DisconnectedFromServer;
		event MyNetwork.NetworkEventE FailedToConnectToMasterServer;
		event MyNetwork.NetworkEventM MasterServerEvent;

		INetworkPlayer MyPlayer { get; }
		List<INetworkPlayer> PlayerList { get; }
		int MaxConnections { get; }
		bool isHost { get; }
		float NetworkTime { get; }
		MyHostData[] RoomList { get; }
		ConnectionState Connectionstate { get; }
		bool IsMessageQueueRunning { get; }

		/// <summary>
		/// Hands the peer the objects it works with: its GameObject, the owning MyNetwork, the view
		/// manager and the network behaviour.
		/// </summary>
		void Init(GameObject obj, MyNetwork network, ViewManager viewManager, BaseNetworkMono networkMono);
		void StartGameRPC();
		void doExecRPC(string methodName, int viewID, bool isServerMode, MyRPCDelayMode delayMode, object[] methodParams, System.Type[] methodParamTypes, INetworkMessageInfo info);
		/// <summary>
		/// Two RPC forms: one addresses the players listed in target, the other a MyRPCMode group
		/// with a send mode added.
		/// </summary>
		void RPC(MyNetworkView view, string methodName, INetworkPlayer[] target, MyRPCDelayMode delayMode, object[] parameters);
		void RPC(MyNetworkView view, string methodName, MyRPCMode target, MyRPCDelayMode delayMode, MyRPCSendMode sendMode, object[] parameters);

		void StartServer(int maxConnection, int listenPort, string password, bool useSecurityNetwork);
		void Connect(MyHostData hostData, string password);
		void Disconnect();
		void CloseConnection(INetworkPlayer target, bool sendDisconnectionNotification);
		int GetLastPing(INetworkPlayer player);
		int GetAveragePing(INetworkPlayer player);

		/// <summary>
		/// Rooms are listed under gameType with comment as free text a finder can read, as
		/// MatchingManager does with its wait and play states.
		/// </summary>
		void CreateRoom(string gameType, string roomName, string comment);
		void ChangeRoomInfo(string gameType, string roomName, string comment);
		void RemoveRoom();
		void SetMasterSever(string serverAddress, int port, int natPort);
		void RequestRoomList(string gameType);
		void ClearRoomList();
	}
}
