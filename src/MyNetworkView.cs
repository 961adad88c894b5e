using System;
using UnityEngine;

[AddComponentMenu("Miscellaneous/My Network View")]
public class MyNetworkView : NetworkLib.MyMonoBehaviour
{

	const string LABEL = "[MyNetworkView]";
	const string DEBUGKEY = "Network";
	NetworkLib.MyNetworkSerialize _networkSerialize;
	MonoBehaviour[] _monoList;



	public event NetworkLib.MyNetwork.NetworkEventIV NetworkInstantiate;
	public event NetworkLib.MyNetwork.NetworkEventS BufferInstantiate;
	public event NetworkLib.MyNetwork.NetworkEventV NetworkDestroy;

	[SerializeField]
	NetworkLib.MyNetworkViewID internalViewID = NetworkLib.MyNetworkViewID.preViewID();

	[SerializeField]
	NetworkLib.Observed iobs;
	public NetworkLib.MyMonoBehaviour msgClass;
	[SerializeField]
	ViewSynchronization isync;
	public bool isEditorSetup = false;
	bool isRegister;
	internal string prefabPath;
	internal int instanceID;
	internal int modelID;
	public NetworkLib.MyNetworkViewID viewID {
		get
		{
			return internalViewID;
		}
		set
		{
			if (isRegister)
			{
				network.viewManager.RemoveRegisterMyNetworkView(this);
				isRegister = false;
			}
			internalViewID = value;
			if (value == null)
			{
				return;
			}
			isEditorSetup = true;
			network = value.network;
			if (Application.isPlaying && viewID.ID > 0 && network.viewManager != null)
			{
				network.viewManager.RegisterMyNetworkView(this);
				isRegister = true;
			}
		}
	}

	public NetworkLib.MyNetwork network {
		get;
		private set;
	}

	internal NetworkLib.MyByteStream param;

	public bool isDestroy;

	internal NetworkLib.MyNetworkSerialize networkSerialize {
		get
		{
			if (_networkSerialize == null)
			{
				_networkSerialize = this.GetComponent<NetworkLib.MyNetworkSerialize>();
			}
			return _networkSerialize;
		}
	}

	internal MonoBehaviour[] monoList {
		get
		{
			if (_monoList == null)
			{
				_monoList = this.GetComponents<MonoBehaviour>();
			}
			return _monoList;
		}
		set
		{
			_monoList = value;
		}
	}

	public bool isDestroyWait {
		get; private set;
	}

	public bool isDestroyed {
		get
		{
			return destroyID == viewID;
		}
	}

	public NetworkLib.Observed observed {
		get
		{
			return iobs;
		}
	}

	public ViewSynchronization synchronization { get { return isync; } }

	public NetworkLib.INetworkPlayer owner { get { return viewID.owner; } }
	public bool isMine { get { return viewID.isMine; } }

	public bool isServer {
		get
		{
			if (network.IsServerClient)
			{
				return viewID.isInnnerServer;
			}
			else
			{
				return network.IsHost;
			}
		}
	}

	internal bool isClient { get { return !isServer; } }

	double startTime;
	float waitTime;
	bool isDelay;
	public NetworkLib.MyNetworkViewID destroyID;

    public bool DontNetworkDestroy;


	void Awake()
	{
        if (viewID.Type == NetworkLib.ViewType.Scene)
        {
            NetworkLib.ViewManager viewManager = NetworkLib.MyNetwork.MainNetwork.viewManager;
            if (viewManager == null)
            {
                viewID = NetworkLib.MyNetworkViewID.unassigned;
            }
            else
            {
                if (viewManager.ContainID(viewID.ID))
                {
                    viewID = viewManager.AllocateScaneViewID(100);
                }
                else
                {
                    viewID = NetworkLib.MyNetworkViewID.equalCreate(viewID.ID, 0, viewManager.network);
                }
            }
        }
        else
        {
            viewID = NetworkLib.MyNetworkViewID.unassigned;
        }
	}

	public override string ToString()
	{
		return string.Format("View ID = {0} {2} {5};; On Object = {1} ;;  Sync State = {3}{4}",
			viewID.ID,
			this.gameObject.name,
			viewID.Type == NetworkLib.ViewType.Scene ? "(scene)" : string.Empty,
			synchronization.ToString(),
			synchronization == ViewSynchronization.NetworkBehavior
				? string.Empty
				: " -> " + observed.name + " - (" +
			observed.GetType().Name + ")",
			isServer ? "(server)" : "client"
		);
	}

	public void changeSyncType(ViewSynchronization newSync, NetworkLib.Observed newObs)
	{
		bool result = false;
		if (!isRegister)
		{
			result = true;
		}
		else
		{
			result = network.viewManager.ChangeSyncType(this, newSync, newObs);
		}

		if (result)
		{
			isync = newSync;
			iobs = newObs;
		}
	}

    public void RPCMode(string methodName, NetworkLib.MyRPCMode target, params object[] parameters)
    {
        RPCMode(methodName, target, NetworkLib.MyRPCDelayMode.None, NetworkLib.MyRPCSendMode.None, parameters);
    }

    public void RPCMode(string methodName, NetworkLib.MyRPCMode target, NetworkLib.MyRPCDelayMode delayMode, params object[] parameters)
    {
        RPCMode(methodName, target, delayMode, NetworkLib.MyRPCSendMode.None, parameters);
    }

    public void RPCMode(string methodName, NetworkLib.MyRPCMode target, NetworkLib.MyRPCDelayMode delayMode, NetworkLib.MyRPCSendMode sendMode, params object[] parameters)
    {
        network.RPC(this, methodName, target, delayMode, sendMode, parameters);
    }

    public void RPC(string methodName, NetworkLib.INetworkPlayer targetPlayer, params object[] parameters)
    {
        RPC(methodName, new NetworkLib.INetworkPlayer[] { targetPlayer }, NetworkLib.MyRPCDelayMode.None, parameters);
    }

    public void RPC(string methodName, NetworkLib.INetworkPlayer targetPlayer, NetworkLib.MyRPCDelayMode delayMode, params object[] parameters)
    {
        RPC(methodName, new NetworkLib.INetworkPlayer[] { targetPlayer }, delayMode, parameters);
    }

    public void RPC(string methodName, NetworkLib.INetworkPlayer[] targetList, params object[] parameters)
    {
        RPC(methodName, targetList, NetworkLib.MyRPCDelayMode.None, parameters);
    }

    public void RPC(string methodName, NetworkLib.INetworkPlayer[] targetList, NetworkLib.MyRPCDelayMode delayMode, params object[] parameters)
    {
        network.RPC(this, methodName, targetList, delayMode, parameters);
    }


	public void Destroy(float waitTime, bool isDelay)
	{
		if (isDestroyWait && network.Time + waitTime > startTime + this.waitTime)
		{
			return;
		}
		isDestroyWait = true;
		startTime = network.Time;
		this.waitTime = waitTime;
		this.isDelay = isDelay;
	}

	public void SetDestroy()
	{
		destroyID = viewID;
		isDestroyWait = false;
		startTime = network.Time;
		waitTime = 0;
	}

	void Update()
	{
		if (isDestroyWait && network.Time - startTime > waitTime)
		{
			isDestroyWait = false;
			network.baseNetworkClass.Destroy(this, isDelay, 0);
		}
	}

	protected override void OnDestroy()
	{
		if (viewID != null && viewID.Type == NetworkLib.ViewType.None)
		{
			Clean();
			return;
		}
		if (isRegister && !network.isClean)
		{
			network.viewManager.RemoveRegisterMyNetworkView(this);
		}
		if (network.networkMono != null)
		{
			network.networkMono.ViewClean(this);
		}
		else
		{
			Clean();
		}
	}

	internal void Clean()
	{
		network = null;
		iobs = null;
		msgClass = null;
		if (viewID != null)
		{
			viewID.Clean();
		}
		internalViewID = null;
		prefabPath = null;
		param = null;
		_monoList = null;
		_networkSerialize = null;
		base.OnDestroy();
	}

	internal virtual void OnMyNetworkInstantiate(NetworkLib.INetworkMessageInfo info,
		MyNetworkView[] viewList)
	{
		if (NetworkInstantiate != null)
		{
			NetworkInstantiate(info, viewList);
		}
	}

	internal virtual void OnMyBufferInstantiate(NetworkLib.MyByteStream stream)
	{

		if (BufferInstantiate != null)
		{
			BufferInstantiate(stream);
		}
	}

	internal virtual void OnMyNetworkDestroy()
	{
		if (NetworkDestroy != null)
		{
			NetworkDestroy(this);
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void Error(object msg)
	{
#if UNITY_EDITOR
		var str = string.Format("{0}{1}", LABEL, msg);
		Debug.LogError(str);
#endif
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	static void Trace(object msg, bool addLine = true, bool dispConsole = true)
	{
	}
}
