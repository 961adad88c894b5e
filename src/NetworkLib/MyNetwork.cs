/*
 * Fronts the networking layer for game code. It builds one hidden GameObject holding a main peer
 * chosen by NetworkType, a separate offline peer, a BaseNetworkClass and a BaseNetworkMono, and
 * ties them together through a shared ViewManager. Control calls such as starting a server,
 * connecting and managing rooms go to the main peer, while RPCs, pings, player data and time go to
 * whichever peer is active. The active peer starts as the offline one and changes when the main
 * peer raises SwitchNetwork; the change is pushed to BaseNetworkClass and BaseNetworkMono so all
 * three agree.
 */
using UnityEngine;
using System.Collections.Generic;
using NetworkLib.Interface;

namespace NetworkLib{
    #region MyNetwork

    public class MyNetwork{

        private const string LABEL = "[MyNetwork]";
        private const string DEBUGKEY = "Network";


        public delegate void NetworkEvent();
        public delegate void NetworkEventV( MyNetworkView view );
        public delegate void NetworkEventD( MyNetworkDisconnection disconnection);
        public delegate void NetworkEventP( INetworkPlayer player );
        public delegate void NetworkEventE( MyNetworkConnectionError error );
        public delegate void NetworkEventI( INetworkMessageInfo info );
        public delegate void NetworkEventB( bool flag );
        public delegate void NetworkEventBL( bool[] flags );
        public delegate void NetworkEventM( MyMasterServerEvent msEvent );
        public delegate void NetworkEventIV( INetworkMessageInfo info, MyNetworkView[] viewList );
        public delegate void NetworkEventS( MyByteStream stream );

        /// <summary>
        /// Handlers are added to and removed from the main peer's or BaseNetworkClass's own events
        /// and are not stored here, so they hear only the main peer, never the offline one, and
        /// subscribing fails once Clean has cleared those fields.
        /// </summary>
        public event NetworkEvent ServerInitialized{ add{ mainNetworking.ServerInitialized += value; } remove{ mainNetworking.ServerInitialized -= value; } }
        public event NetworkEvent ConnectedToServer{ add{ mainNetworking.ConnectedToServer += value; } remove{ mainNetworking.ConnectedToServer -= value; } }
        public event NetworkEventE FailedToConnect{ add{ mainNetworking.FailedToConnect += value; } remove{ mainNetworking.FailedToConnect -= value; } }
        public event NetworkEventP PlayerConnected{ add{ mainNetworking.PlayerConnected += value; } remove{ mainNetworking.PlayerConnected -= value; } }
        public event NetworkEventP PlayerDisconnected{ add{ mainNetworking.PlayerDisconnected += value; } remove{ mainNetworking.PlayerDisconnected -= value; } }
        public event NetworkEventD DisconnectedFromServer{ add{ mainNetworking.DisconnectedFromServer += value; } remove{ mainNetworking.DisconnectedFromServer -= value; } }
        public event NetworkEvent NetworkLevelLoaded{ add{ baseNetworkClass.NetworkLevelLoaded += value; } remove{ baseNetworkClass.NetworkLevelLoaded -= value; } }
        public event NetworkEventP PlayerLevelLoaded{ add{ baseNetworkClass.PlayerLevelLoaded += value; } remove{ baseNetworkClass.PlayerLevelLoaded -= value; } }
        public event NetworkEventE FailedToConnectToMasterServer { add { mainNetworking.FailedToConnectToMasterServer += value; } remove { mainNetworking.FailedToConnectToMasterServer -= value; } }
        public event NetworkEventM MasterServerEvent { add { mainNetworking.MasterServerEvent += value; } remove { mainNetworking.MasterServerEvent -= value; } }
        /// <summary>
        /// The only event stored in this class; OnFaildedRoomRequest raises it.
        /// </summary>
        public event NetworkEvent FailedToRoomRequest;

        /// <summary>
        /// Each instance built with isMain true sets this, so the last such instance wins; Clean
        /// does not reset it.
        /// </summary>
        public static MyNetwork MainNetwork;
        internal NetworkType useNetworking{ get; private set; }
        internal Vector3 serverObjVec{get; private set;}
        internal string serverObjTag{get; private set; }
        /// <summary>
        /// Returns null once Clean has cleared the active peer; the other members below that use
        /// the active peer have no such guard.
        /// </summary>
        public INetworkPlayer MyPlayer{get{ if(networking == null) { return null; } return networking.MyPlayer; } }
        /// <summary>
        /// These read the active peer, which may be the offline one.
        /// </summary>
        public bool IsHost{get{ return networking.isHost; } }
        public List<INetworkPlayer> PlayerList{get{ return networking.PlayerList; } }
        public int MaxConnections { get { return networking.MaxConnections; } }
        public float Time { get { return networking.NetworkTime; } }
        public MyHostData[] RoomList{get{ return mainNetworking.RoomList; } }
        public ConnectionState Connectionstate{ get{ return networking.Connectionstate; } }
        public bool IsMessageQueueRunning { get { return networking.IsMessageQueueRunning; } }
        /// <summary>
        /// These two read the main peer's state, not the active peer's.
        /// </summary>
        public bool isSendConnection { get { return mainNetworking.Connectionstate == ConnectionState.StateSending; } }

        public bool IsConnected{get{ if ( mainNetworking.Connectionstate == ConnectionState.Connected ){ return true; } return false; }}
        /// <summary>
        /// True only for instances built with the server-object constructor. It makes the
        /// Instantiate overloads without an isDelay argument that take a prefab or path, and the
        /// shorter Destroy and DestroyPlayerObjects overloads, default isDelay to true.
        /// </summary>
        public bool IsServerClient { get; private set; }

        public float WaitControllTime { get { return networkMono.waitControllTime; } }
        public float WaitDrawTime { get { return networkMono.waitDrawTime; } }

        public bool IsAutoCalcDelay { get { return networkMono.autoCalcDelay; } set { networkMono.autoCalcDelay = value; } }


        public GameObject serverRootObj;
        internal BaseNetworkClass baseNetworkClass;
        internal BaseNetworkMono networkMono;

        /// <summary>
        /// Active peer for RPCs, pings and player data; it is always either offLine or
        /// mainNetworking.
        /// </summary>
        private INetworkingPeer networking;
        internal ViewManager viewManager;
        /// <summary>
        /// Peer that owns the connection state and master-server work.
        /// </summary>
        private INetworkingPeer mainNetworking;
        /// <summary>
        /// Always an OffLine component of its own, separate from mainNetworking even when that is
        /// also an OffLine.
        /// </summary>
        private INetworkingPeer offLine;
        public bool isClean;
        /// <summary>
        /// Set by a room-list request or a host's room creation; a master-server event, the
        /// BaseNetworkMono failure callback or Disconnect clears it.
        /// </summary>
        public bool isRoomRequesting;



        /// <summary>
        /// Calls to these are dropped unless UNITY_EDITOR is defined, argument expressions
        /// included, so arguments must not carry side effects the program relies on.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        internal static void Error( object msg ){

        }
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        internal static void Trace( object msg, bool addLine = true, bool dispConsole = true ){

        }

        public MyNetwork( NetworkType useNetworking, bool isMain ){

            this.useNetworking = useNetworking;

            Init(isMain);

        }

        /// <summary>
        /// Marks the instance as a server client and stores serverObjVec and serverObjTag before
        /// Init runs.
        /// </summary>
        public MyNetwork(NetworkType useNetworking, bool isMain, Vector3 serverObjVec, string serverObjTag){

            this.useNetworking = useNetworking;

            IsServerClient = true;
            this.serverObjVec = serverObjVec;
            this.serverObjTag = serverObjTag;
            
            Init(isMain);

        }

        /// <summary>
        /// Order matters: the view manager must exist before the peers' Init, networking must be
        /// set to the offline peer before BaseNetworkClass and BaseNetworkMono receive it, and the
        /// main peer's events are hooked last.
        /// </summary>
        private void Init(bool isMain)
        {
            if(isMain)
            {
                MainNetwork = this;
            }

            // Every component created below lives on this one object, and Clean destroys it
            // through baseNetworkClass.gameObject.
            GameObject mono = new GameObject("_MyNetwork Mono");

            switch( useNetworking ){

                // None and Library both use an OffLine component as the main peer.
                case NetworkType.None:
                case NetworkType.Library: mainNetworking = mono.AddComponent<NetworkLib.Base.OffLine>(); break;
                case NetworkType.LocalPeer: mainNetworking = mono.AddComponent<NetworkLib.Base.LocalPeer>(); break;
            }

            baseNetworkClass = mono.AddComponent<BaseNetworkClass>();
            networkMono = mono.AddComponent<BaseNetworkMono>();
            offLine = mono.AddComponent<NetworkLib.Base.OffLine>();

            viewManager = new ViewManager( this, baseNetworkClass );

            mainNetworking.Init( mono, this, viewManager, networkMono );
            offLine.Init( mono, this, viewManager, networkMono );

            // The offline peer stays active until the main peer raises SwitchNetwork with true.
            networking = offLine;

            baseNetworkClass.Init(mono, viewManager, networking, networkMono );
            networkMono.Init(networking, this );

            mainNetworking.SwitchNetwork += OnSwitchNetwork;
            mainNetworking.MasterServerEvent += OnMSEvent;
        }

        /// <summary>
        /// Handles the main peer's SwitchNetwork: true makes the main peer active and false the
        /// offline peer, and both helpers are updated so their peer matches this one.
        /// </summary>
        void OnSwitchNetwork(bool isMain)
        {
            if ( isMain )
            {
                networking = mainNetworking;
            }
            else
            {
                networking = offLine;
            }

            baseNetworkClass.ChangeNetworking(networking);
            networkMono.ChangeNetworking(networking);
        }

        /// <summary>
        /// Raises the request flag and hands BaseNetworkMono the failure callback, with the current
        /// game time as the start.
        /// </summary>
        void startRoomRequest()
        {
            isRoomRequesting = true;
            networkMono.SetRoomRequest(OnFaildedRoomRequest, UnityEngine.Time.time);
        }

        void OnFaildedRoomRequest()
        {
            isRoomRequesting = false;

            if ( FailedToRoomRequest != null )
            {
                FailedToRoomRequest();
            }
        }

        /// <summary>
        /// Any master-server event ends the pending request, whatever its kind.
        /// </summary>
        void OnMSEvent( MyMasterServerEvent msEvent)
        {
            isRoomRequesting = false;
        }

        static public NetworkLib.Interface.IInstantiate[] InstantiateMasterLib = new NetworkLib.Interface.IInstantiate[1];

        /// <summary>
        /// Defaults to no stream and isDelay true, unlike the prefab overloads, which follow
        /// IsServerClient.
        /// </summary>
        public MyNetworkView Instantiate( int instanceID, Vector3 position, Quaternion rotation, int modelID )
        {
           return Instantiate( instanceID, position, rotation, modelID, null, true );

        }

        public MyNetworkView Instantiate(int instanceID, Vector3 position, Quaternion rotation, int modelID, MyByteStream stream, bool isDelay = true)
        {
            return baseNetworkClass.Instantiate(instanceID, position, rotation, modelID, stream, isDelay);
        }

        public GameObject Instantiate(string prefabPath, Vector3 position, Quaternion rotation)
        {
            bool isDelay = false;

            if ( IsServerClient )
            {
                isDelay = true;
            }

            return Instantiate(prefabPath, position, rotation, isDelay );
        }

        /// <summary>
        /// Only the prefab's name is passed on, and it is used as the prefab path.
        /// </summary>
        public GameObject Instantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation )
        {
            bool isDelay = false;

            if( IsServerClient )
            {
                isDelay = true;
            }

            return Instantiate(prefab.name, position, rotation, isDelay );
        }

        public GameObject Instantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation, bool isDelay)
        {
            return Instantiate( prefab.name, position, rotation, isDelay );
        }

        public GameObject Instantiate(string prefabPath, Vector3 position, Quaternion rotation, bool isDelay)
        {
            return baseNetworkClass.Instantiate(prefabPath, position, rotation, isDelay);
        }

        public void Destroy( MyNetworkView view)
        {
            bool isDelay = false;

            if( IsServerClient )
            {
                isDelay = true;
            }

            Destroy( view, 0, isDelay );
        }

        public void Destroy(MyNetworkView view, float time )
        {
            bool isDelay = false;

            if(IsServerClient ){

                isDelay = true;
            }

            Destroy( view, time, isDelay );
        }

        public void Destroy( MyNetworkView view, bool isDelay )
        {
            Destroy( view, 0, isDelay );
        }

        /// <summary>
        /// A null view is ignored; any other view goes to BaseNetworkClass with time, which the
        /// overloads without a time argument set to 0.
        /// </summary>
        public void Destroy( MyNetworkView view, float time, bool isDelay )
        {
            if( view == null )
            {
                return;
            }

            baseNetworkClass.Destroy(view, isDelay, time);

        }

        public void DestroyPlayerObjects( INetworkPlayer Player )
        {
            bool isDelay = false;

            if( IsServerClient )
            {
                isDelay = true;
            }

            DestroyPlayerObjects(Player, isDelay);
        }

        public void DestroyPlayerObjects( INetworkPlayer Player, bool isDelay)
        {
            baseNetworkClass.DestroyPlayerObjects(Player, isDelay);
        }

        public void LevelLoad( string level, bool isAll )
        {
            baseNetworkClass.LevelLoad(level, isAll);
        }

        public void CurrentLevelLoad(bool isloadScene = true)
        {
            baseNetworkClass.CurrentLevelLoad(isloadScene);
        }

        public void CloneServerObject()
        {
            baseNetworkClass.CloneServerObject();
        }

        public void StartServer( int maxConnection, int listenPort )
        {
            StartServer( maxConnection, listenPort, null, false );
        }

        public void StartServer( int maxConnection, int listenPort, string password )
        {
            StartServer(maxConnection, listenPort, password, false);
        }

        /// <summary>
        /// Ignored while the main peer is Connected or StateSending; the shorter overloads pass a
        /// null password and false.
        /// </summary>
        public void StartServer( int maxConnection, int listenPort, string password,  bool useSecurityNetwork )
        {
            if( mainNetworking.Connectionstate == ConnectionState.Connected || mainNetworking.Connectionstate == ConnectionState.StateSending )
            {
                return;
            }

            mainNetworking.StartServer( maxConnection, listenPort, password, useSecurityNetwork );
        }

        /// <summary>
        /// Makes the same state check as the overload it calls, so the check runs twice.
        /// </summary>
        public void Connect(MyHostData hostData)
        {
            if (mainNetworking.Connectionstate == ConnectionState.Connected || mainNetworking.Connectionstate == ConnectionState.StateSending)
            {
                return;
            }

            Connect(hostData, null);
        }

        public void Connect( MyHostData hostData, string password )
        {
            if (mainNetworking.Connectionstate == ConnectionState.Connected || mainNetworking.Connectionstate == ConnectionState.StateSending)
            {
                return;
            }

            mainNetworking.Connect(hostData, password);
        }

        /// <summary>
        /// Acts only when the main peer is Connected, and clears the pending room request before
        /// disconnecting.
        /// </summary>
        public void Disconnect()
        {
            if (mainNetworking.Connectionstate != ConnectionState.Connected)
            {
                return;
            }

            isRoomRequesting = false;

            mainNetworking.Disconnect();
        }

        public void CloseConnection( INetworkPlayer target, bool sendDisconnectionNotification )
        {
            if ( mainNetworking.Connectionstate != ConnectionState.Connected )
            {
                return;
            }

            mainNetworking.CloseConnection(target, sendDisconnectionNotification);
        }

        public int GetLastPing(INetworkPlayer player)
        {
            return networking.GetLastPing(player);
        }

        public int GetAveragePing(INetworkPlayer player)
        {
            return networking.GetAveragePing(player);
        }

        /// <summary>
        /// Room-request tracking starts only when the main peer is the host, but the creation
        /// request is sent either way.
        /// </summary>
        public void CreateRoom(string gameType, string roomName, string comment)
        {
            if( mainNetworking.isHost )
            {
                startRoomRequest(); 
            }

            mainNetworking.CreateRoom(gameType, roomName, comment);
        }
        
        public void ChangeRoomInfo(string gameType, string roomName, string comment)
        {
            mainNetworking.ChangeRoomInfo(gameType, roomName, comment);
        }

        public void RemoveRoom()
        {
            mainNetworking.RemoveRoom();
        }

        public void SetMasterSever(string serverAddress, int port, int natPort)
        {
            mainNetworking.SetMasterSever(serverAddress, port, natPort);
        }

        /// <summary>
        /// Tracking always starts before the list is requested, so a master-server event or the
        /// failure callback ends it.
        /// </summary>
        public void RequestRoomList(string gameType)
        {
            startRoomRequest();

            mainNetworking.RequestRoomList(gameType);
        }

        public void ClearRoomList()
        {
            mainNetworking.ClearRoomList();
        }

        /// <summary>
        /// RPCs travel through the active peer, so they go to the offline peer until a switch
        /// happens.
        /// </summary>
        internal void RPC( MyNetworkView view, string methodName, INetworkPlayer[] target, MyRPCDelayMode delayMode, object[] parameters)
        {
            networking.RPC(view, methodName, target, delayMode, parameters);
        }

        internal void RPC(MyNetworkView view, string methodName, MyRPCMode target, MyRPCDelayMode delayMode, MyRPCSendMode sendMode, object[] parameters )
        {
            networking.RPC(view, methodName, target, delayMode, sendMode, parameters);
        }

        /// <summary>
        /// Destroying the GameObject removes every component Init added, and the handlers are
        /// unhooked from the main peer before its field is nulled. Afterward, members that use the
        /// peers, views or BaseNetworkMono throw NullReferenceException, and MainNetwork still
        /// refers to this instance.
        /// </summary>
        public void Clean()
        {
            isClean = true;

            if (baseNetworkClass != null)
            {
                GameObject.Destroy(baseNetworkClass.gameObject);
            }

            mainNetworking.SwitchNetwork -= OnSwitchNetwork;
            mainNetworking.MasterServerEvent -= OnMSEvent;

            serverRootObj = null;

            networking = null;
            viewManager.Clean();
            baseNetworkClass = null;
            networkMono = null;
            viewManager = null;
            mainNetworking = null;
            offLine = null;
        }
    }

    #endregion
}
