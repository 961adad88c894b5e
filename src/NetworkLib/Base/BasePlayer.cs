/*
 * Stores one player's ID, name and loaded level. Equality and hashing use only the ID. Setting
 * Name or LoadLevelID always stores the value. On the local player only, the setter also
 * serializes a mode number followed by the new value and sends it as DoChangePlayerPropaty to the
 * other players through the view on the network manager's object.
 */
using System.Diagnostics;
using UnityEngine;

namespace NetworkLib.Base
{
	/// <summary>
	/// network player in MyNetwork.
	/// </summary>
	internal class BasePlayer : INetworkPlayer
	{
		string name = string.Empty;
		int loadLevelID = -1;
		
		MyNetwork network;
		internal BasePlayer(int ID, string name, int loadLevelID, bool isHost, bool isLocal, MyNetwork network)
		{
			// A non-positive ID is logged, but the player is still built.
			if(ID <= 0)
			{
				UnityEngine.Debug.LogError("player id more than 1. id : " + ID);
			}
			this.network = network;
			externalIP = string.Empty;
			this.ID = ID;
			this.isServer = isHost;
			this.isLocal = isLocal;
			this.name = name;
			this.loadLevelID = loadLevelID;
		}

		public virtual string externalIP { get; protected set; }
		public virtual int ID { get; private set; }
		public virtual bool isLocal { get; private set; }
		public virtual bool isServer { get; private set; }
		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				if(!isLocal)
				{
					return;
				}
				MyByteStream stream = new MyByteStream();
				// The mode number is written before the value, so one RPC name carries either kind
				// of change: 1 for a name and 2 for a level, as at the LoadLevelID setter below.
				int dataMode = 1;
				stream.Serialize(ref dataMode);
				stream.Serialize(ref name);
				MyNetworkView view = network.networkMono.gameObject.GetComponent<MyNetworkView>();
				view.RPCMode("DoChangePlayerPropaty", MyRPCMode.Others, stream);
			}
		}
		public virtual int LoadLevelID
		{
			get
			{
				return loadLevelID;
			}
			set
			{
				loadLevelID = value;
				if(!isLocal)
				{
					return;
				}
				MyByteStream stream = new MyByteStream();
				int dataMode = 2;
				stream.Serialize(ref dataMode);
				stream.Serialize(ref loadLevelID);
				MyNetworkView view = network.networkMono.gameObject.GetComponent<MyNetworkView>();
				view.RPCMode("DoChangePlayerPropaty", MyRPCMode.Others, stream);
			}
		}

		public override string ToString()
		{
			// Falls back to the ID when the name is null or empty.
			return Name == null || name == string.Empty ? ID.ToString() : Name;
		}
		public override bool Equals(object obj)
		{
			INetworkPlayer p = obj as INetworkPlayer;
			return p != null && ID == p.ID;
		}
		public override int GetHashCode()
		{
			return ID;
		}

		/// <summary>
		/// Find the specified player.
		/// </summary>
		/// <param name='ID'>
		/// player's ID.
		/// </param>
		public static INetworkPlayer Find(int ID, MyNetwork network)
		{
			// Linear search of the network's player list. Returns null when no player has that ID.
			foreach(INetworkPlayer player in network.PlayerList)
			{
				if(player.ID == ID)
				{
					return player;
				}
			}
			return null;
		}
		public virtual void Clean()
		{
			network = null;
		}
	}
}
