/*
 * Base class for the network back ends. It holds the shared player, room and connection state,
 * raises the connection events, and executes RPCs. Subclass send methods end in RPCMySelf or
 * doExecRPC. doExecRPC either hands a delayed call to BaseNetworkMono's queues, which later call
 * it back with no delay, or finds the target view and invokes the matching method. Transport and
 * master-server members here are empty or return fixed values, so a subclass overrides only what
 * it supports. Init must run before the other members, because it sets the manager references and
 * creates the empty player list and room array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using NetworkLib.Interface;

namespace NetworkLib.Base
{
	abstract class BaseNetworking : MonoBehaviour, INetworkingPeer
	{
		const string LABEL = "[BaseNetworking]";
		const string DEBUGKEY = "Network";
		
		protected BaseNetworkMono networkMono;
		protected MyNetwork network;
		protected ViewManager viewManager;
		
		static Dictionary<string, int> fs;
		
		#region property
		public virtual INetworkPlayer MyPlayer { get; protected set; }
		public virtual List<INetworkPlayer> PlayerList { get; protected set; }
		/// <summary>
		/// Reports one connection and ignores writes. Subclasses that allow more connections
		/// override both accessors.
		/// </summary>
		public virtual int MaxConnections { get { return 1; } set {} }
		public virtual bool isHost { get; protected set; }
		/// <summary>
		/// Falls back to Unity's local Time.time when a subclass has no other clock.
		/// </summary>
		public virtual float NetworkTime { get { return Time.time; } }
		public virtual MyHostData[] RoomList { get; protected set; }
		public virtual void ClearRoomList(){}
		
		public virtual ConnectionState Connectionstate { get; protected set; }

		public virtual bool IsMessageQueueRunning { get; protected set; }

		#endregion property
		#region event
		public event MyNetwork.NetworkEventB SwitchNetwork;
		public event MyNetwork.NetworkEvent ServerInitialized;
		public event MyNetwork.NetworkEvent ConnectedToServer;
		public event MyNetwork.NetworkEventE FailedToConnect;
		public event MyNetwork.NetworkEventP PlayerConnected;
		public event MyNetwork.NetworkEventP PlayerDisconnected;
		public event MyNetwork.NetworkEventD DisconnectedFromServer;
		public event MyNetwork.NetworkEventE FailedToConnectToMasterServer;
		public event MyNetwork.NetworkEventM MasterServerEvent;
		#endregion event
		#region baseNetown
		public virtual void Init(GameObject obj, MyNetwork network, ViewManager viewManager, BaseNetworkMono networkMono)
		{
			this.network = network;
			this.viewManager = viewManager;
			this.networkMono = networkMono;
			// Resets to a disconnected, non-host state with an empty player list and an empty room
			// array, so callers never see null. Subclasses call this first and then add their own
			// player.
			PlayerList = new List<INetworkPlayer>();
			RoomList = new MyHostData[0];
			isHost = false;
			Connectionstate = ConnectionState.Disconnected;
			IsMessageQueueRunning = true;
		}
		public virtual void initNetwork()
		{
			// Destroys the game object of every view that the view manager lists as synchronized,
			// so a new session starts without leftover networked objects.
			foreach(MyNetworkView view in viewManager.GetSyncNetworkList())
			{
				Destroy(view.gameObject);
			}
		}
		#endregion basenetown
		#region send
		public virtual void StopGameRPC()
		{
		}
		public virtual void StartGameRPC()
		{
		}
		public virtual void RPC(MyNetworkView view, string methodName, INetworkPlayer[] target, MyRPCDelayMode delayMode, object[] parameters)
		{
		}
		public virtual void RPC(MyNetworkView view, string methodName, MyRPCMode target, MyRPCDelayMode delayMode, MyRPCSendMode sendMode, object[] parameters)
		{
		}
		public void RPCMySelf(MyNetworkView view, string methodName, bool isServerMode, MyRPCDelayMode delayMode, object[] parameters)
		{
			// Argument types are taken from the runtime values. A null argument gives a null type,
			// which CheckTypeMatch later accepts for any parameter.
			System.Type[] parameterTypes = new System.Type[parameters.Length];
			for(int i = 0; i < parameterTypes.Length; i ++)
			{
				parameterTypes[i] = parameters[i] == null ? null : parameters[i].GetType();
				// Each MyByteStream argument is replaced by a new stream built from its ToArray
				// bytes, so the invoked method gets a separate stream object rather than the
				// caller's.
				if(parameters[i] is MyByteStream)
				{
					parameters[i] = new MyByteStream((parameters[i] as MyByteStream).ToArray(), network);
				}
			}
			// A local call is stamped with the local player as sender and the current network
			// time, so the delay queues treat it like a message that has just arrived.
			INetworkMessageInfo info = new BaseMessageInfo(network.MyPlayer, network.Time, network);
			doExecRPC(methodName, view.viewID.ID, isServerMode, delayMode, parameters, parameterTypes, info);
		}
		#endregion
		#region exec
		public void doExecRPC(string methodName, int viewID, bool isServerMode, MyRPCDelayMode delayMode, object[] methodParams, System.Type[] methodParamTypes, INetworkMessageInfo info)
		{
			// With a delay mode, the call is queued when RpcDelayInfoEnqueue accepts it. A
			// Controller call that is already older than the controller wait is refused and falls
			// through to run now.
			if(delayMode != MyRPCDelayMode.None)
			{
				bool res = networkMono.RpcDelayInfoEnqueue(delayMode, methodName, viewID, isServerMode, methodParams, methodParamTypes, info);
				if(res)
				{
					return;
				}
			}
			// An unknown view ID ends the call without an error.
			MyNetworkView view = viewManager.GetView(viewID);
			if(view == null)
			{
				return;
			}
			// On a host that is also a client, server-mode calls go to the server-side copy of the
			// view when the manager holds one under the same ID. Otherwise the ordinary view is
			// kept.
			if(isServerMode && network.IsServerClient && viewManager.ContainID(viewID, true))
			{
				view = viewManager.GetView(viewID, true);
			}
			
			if(methodName == null || methodName == string.Empty)
			{
				return;
			}
			// The reserved names are sent straight to the method of the same name on the view's
			// serializer, message or observed component. If that component is missing, the break
			// falls through to the reflective search below.
			switch(methodName)
			{
			case "r":
				MyNetworkSerialize ns = view.networkSerialize;
				if(ns != null)
				{
					ns.r((MyByteStream)methodParams[0], (MyByteStream)methodParams[1], (short)methodParams[2], info);
					return;
				}
				break;
			case "r2":
				MyNetworkSerialize ns2 = view.networkSerialize;
				if(ns2 != null)
				{
					ns2.r2((MyByteStream)methodParams[0], info);
					return;
				}
				break;
			case "m":
				MyMonoBehaviour mm = view.msgClass;
				if(mm != null)
				{
					mm.m((MyByteStream)methodParams[0], info);
					return;
				}
				break;
			case "t":
				Observed o = view.observed;
				if(o != null)
				{
					MyByteStream bs = (MyByteStream)methodParams[0];
					MyNetworkStream mns = new MyNetworkStream(bs);
					o.OnSerializeMyNetworkView(mns, info);
					o.OnSerializeMyNetworkView(mns, info);
					return;
				}
				break;
			default:
				break;
			}
			// On the reflection path every MonoBehaviour on the view is searched, so a name found
			// on several components runs on each of them.
			foreach(MonoBehaviour mb in view.monoList)
			{
				System.Type type = mb.GetType();
				List<MethodInfo> rpcMethodsList = null;
				// Methods marked MyRPC are collected once per concrete type and cached in
				// NetworkMethodCache. GetMethods with these flags does not return private methods
				// declared on base classes.
				if(NetworkMethodCache.monoRPCMethodsList.ContainsKey(type))
				{
					rpcMethodsList = NetworkMethodCache.monoRPCMethodsList[type];
				}
				else
				{
					rpcMethodsList = new List<MethodInfo>();
					MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					for(int j = 0; j < methods.Length; j ++)
					{
						if(methods[j].IsDefined(typeof(MyRPC), false))
						{
							rpcMethodsList.Add(methods[j]);
						}
					}
					NetworkMethodCache.monoRPCMethodsList[type] = rpcMethodsList;
				}
				
				// Candidates are told apart only by name, parameter count and assignable types, so
				// every overload that matches is invoked.
				foreach(MethodInfo mi in rpcMethodsList)
				{
					if(mi.Name == methodName)
					{
						ParameterInfo[] parameters = mi.GetParameters();
						// When the counts are equal, the arguments are passed as they are.
						if(parameters.Length == methodParamTypes.Length)
						{
							if(NetworkUtil.CheckTypeMatch(parameters, methodParamTypes))
							{
								object returnObj = mi.Invoke(mb, methodParams);
								// An IEnumerator result is started as a coroutine on networkMono,
								// not on the target component.
								if(mi.ReturnType == typeof(IEnumerator))
								{
									networkMono.StartCoroutine((IEnumerator)returnObj);
								}
							}
						}
						else if(parameters.Length - 1 == methodParamTypes.Length)
						{
							// With one extra declared parameter, CheckTypeMatch requires it to be
							// INetworkMessageInfo, and info is appended as the last argument. For
							// example, changewait(float, float, INetworkMessageInfo) called with
							// two floats takes this branch.
							if(NetworkUtil.CheckTypeMatch(parameters, methodParamTypes))
							{
								object[] paChange = new object[methodParams.Length + 1];
								methodParams.CopyTo(paChange, 0);
								paChange[paChange.Length - 1] = info;
								object returnObj = mi.Invoke(mb, paChange);
								if(mi.ReturnType == typeof(IEnumerator))
								{
									networkMono.StartCoroutine((IEnumerator)returnObj);
								}
							}
						}
					}
				}
			}
		}
		#endregion exec
		#region network
		public virtual void StartServer(int maxConnection, int listenPort, string password, bool useSecurityNetwork)
		{
		}
		public virtual void Connect(MyHostData hostData, string password)
		{
		}
		public virtual void Disconnect()
		{
		}
		public virtual void CloseConnection(INetworkPlayer target, bool sendDisconnectionNotification)
		{
		}

		/// <summary>
		/// Returns -2 unless overridden. BaseNetworkMono.Update starts its maximum at 1, so it
		/// ignores this value.
		/// </summary>
		public virtual int GetLastPing(INetworkPlayer player)
		{
			return -2;
		}
		public virtual int GetAveragePing(INetworkPlayer player)
		{
			return -2;
		}
		#endregion network
		#region master
		public virtual void CreateRoom(string gameType, string roomName, string comment)
		{
		}
		public virtual void ChangeRoomInfo(string gameType, string roomName, string comment)
		{
		}
		public virtual void RemoveRoom()
		{
		}
		public virtual void SetMasterSever(string serverAddress, int port, int natPort)
		{
		}
		public virtual void RequestRoomList(string gameType)
		{
		}
		#endregion master
		#region OnNetworkEvent
		/// <summary>
		/// Each raiser checks for subscribers before invoking, so raising an event that has no
		/// handlers does nothing.
		/// </summary>
		protected virtual void OnSwitchNetwork(bool isMain)
		{
			if(SwitchNetwork != null)
			{
				SwitchNetwork(isMain);
			}
		}
		protected virtual void OnMyServerInitialized()
		{
			if(ServerInitialized != null)
			{
				ServerInitialized();
			}
		}
		protected virtual void OnMyConnectedToServer()
		{
			if(ConnectedToServer != null)
			{
				ConnectedToServer();
			}
		}
		protected virtual void OnMyFailedToConnect(MyNetworkConnectionError error)
		{
			if(FailedToConnect != null)
			{
				FailedToConnect(error);
			}
		}
		protected virtual void OnMyPlayerConnected(INetworkPlayer player)
		{
			if(PlayerConnected != null)
			{
				PlayerConnected(player);
			}
		}
		protected virtual void OnMyPlayerDisconnected(INetworkPlayer player)
		{
			if(PlayerDisconnected != null)
			{
				PlayerDisconnected(player);
			}
		}
		protected virtual void OnMyDisconnectedFromServer(MyNetworkDisconnection disconnection)
		{
			if(DisconnectedFromServer != null)
			{
				DisconnectedFromServer(disconnection);
			}
		}
		protected virtual void OnMyFailedToConnectToMasterServer(MyNetworkConnectionError error)
		{
			if(FailedToConnectToMasterServer != null)
			{
				FailedToConnectToMasterServer(error);
			}
		}
		protected virtual void OnMyMasterServerEvent(MyMasterServerEvent msEvent)
		{
			if(MasterServerEvent != null)
			{
				MasterServerEvent(msEvent);
			}
		}
		#endregion OnNetworkEvent
		/// <summary>
		/// The player list is emptied before the property is nulled, so any other holder of the
		/// same list instance also sees it empty.
		/// </summary>
		protected virtual void OnDestroy()
		{
			networkMono = null;
			network = null;
			viewManager = null;
			MyPlayer = null;
			PlayerList.Clear();
			PlayerList = null;
			RoomList = null;
		}
		#region debug
		/// <summary>
		/// Because these are conditional on UNITY_EDITOR, calls to them, including the evaluation
		/// of their arguments, are removed in player builds.
		/// </summary>
		[Conditional("UNITY_EDITOR")] protected static void Error(object msg)
		{
		}
		[Conditional("UNITY_EDITOR")] protected static void Trace(object msg, bool addLine = true, bool dispConsole = true)
		{
		}
		#endregion
	}
}
