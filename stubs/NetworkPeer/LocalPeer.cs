// Stand-in for the network library's transport peer and its master server, which these
// machines lack (a peer of the library, so it compiles with the game as a plug-in script does).
// No other machine is there: it serves this one. StartServer makes this player the host; the
// rooms that a host registers are kept on this machine and listed back; a connection to a room
// fails; RPCs run here as on the offline peer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetworkLib.Base
{
	class LocalPeer : OffLine
	{
		// this machine's rooms, by the peer that registered them
		static readonly Dictionary<LocalPeer, Room> rooms = new Dictionary<LocalPeer, Room>();
		static int lastGUID;

		int maxConnections;
		int port;

		public override int MaxConnections { get { return maxConnections; } set {} }

		public override void Init(GameObject obj, MyNetwork network, ViewManager viewManager, BaseNetworkMono networkMono)
		{
			base.Init(obj, network, viewManager, networkMono);
			isHost = false;
			Connectionstate = ConnectionState.Disconnected;
		}

		public override void StartServer(int maxConnection, int listenPort, string password, bool useSecurityNetwork)
		{
			maxConnections = maxConnection;
			port = listenPort;
			isHost = true;
			Connectionstate = ConnectionState.Connected;
			OnSwitchNetwork(true);
			OnMyServerInitialized();
		}

		public override void Connect(MyHostData hostData, string password)
		{
			OnMyFailedToConnect(MyNetworkConnectionError.ConnectionFailed);
		}

		public override void Disconnect()
		{
			rooms.Remove(this);
			isHost = false;
			Connectionstate = ConnectionState.Disconnected;
			OnSwitchNetwork(false);
			OnMyDisconnectedFromServer(MyNetworkDisconnection.Disconnected);
		}

		public override void CreateRoom(string gameType, string roomName, string comment)
		{
			rooms[this] = new Room(this, gameType, roomName, comment, ++lastGUID);
			OnMyMasterServerEvent(MyMasterServerEvent.RegistrationSucceeded);
		}

		public override void ChangeRoomInfo(string gameType, string roomName, string comment)
		{
			CreateRoom(gameType, roomName, comment);
		}

		public override void RemoveRoom()
		{
			rooms.Remove(this);
		}

		public override void RequestRoomList(string gameType)
		{
			RoomList = rooms.Values.Where(room => room.gameType == gameType).ToArray();
			OnMyMasterServerEvent(MyMasterServerEvent.RoomListReceived);
		}

		public override void ClearRoomList()
		{
			RoomList = new MyHostData[0];
		}

		protected override void OnDestroy()
		{
			rooms.Remove(this);
			base.OnDestroy();
		}

		class Room : MyHostData
		{
			readonly LocalPeer host;
			readonly string type, name, text, guid;

			public Room(LocalPeer host, string type, string name, string text, int guid)
			{
				this.host = host;
				this.type = type;
				this.name = name;
				this.text = text;
				this.guid = guid.ToString();
			}

			public override string gameType { get { return type; } }
			public override string roomName { get { return name; } }
			public override string comment { get { return text; } }
			public override string[] ip { get { return new[] { "127.0.0.1" }; } }
			public override int port { get { return host.port; } }
			public override bool useNat { get { return false; } }
			public override int playerNum { get { return host.PlayerList.Count; } }
			public override int playerLimit { get { return host.maxConnections + 1; } }
			public override string GUID { get { return guid; } }
		}
	}
}
