/*
 * A persistent MonoBehaviour that holds timed work for the networking layer. Delayed RPCs, newly
 * instantiated objects and pending destroys wait in four FIFO queues. After every physics step,
 * QueueCheck releases each entry once the network time exceeds its timestamp plus the controller
 * or draw wait. The same step fires the connection and room-request timeout callbacks. On the
 * host, Update measures the largest average ping and broadcasts new wait times to every player
 * through changewait. Init supplies network and networking, which QueueCheck reads on every
 * physics step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NetworkLib.Interface;

namespace NetworkLib
{
	internal class BaseNetworkMono : MyNetworkMono
	{
		/// <summary>
		/// One queued RPC, holding the arguments needed to call doExecRPC again later.
		/// </summary>
		public class RPCInfo
		{
			public string methodName;
			public int viewID;
			public bool isServerMode;
			public object[] methodParams;
			public System.Type[] methodParamTypes;
			public INetworkMessageInfo info;
		}
		/// <summary>
		/// One queued spawn or destroy. A spawn uses the saved transform and the renderer and
		/// collider flags; a destroy uses only the view and the timestamp.
		/// </summary>
		public class ObjectInfo
		{
			public GameObject obj;
			public MyNetworkView view;
			public Vector3 localPostion;
			public Quaternion localRotation;
			public double timestamp;
			public float waitTime;
			public bool isDelay;
			public Queue<bool> render;
			public Queue<bool> collider;
		}
		private Queue<RPCInfo> controllQueue = new Queue<RPCInfo>();
		private Queue<RPCInfo> drawQueue = new Queue<RPCInfo>();
		private Queue<ObjectInfo> instantiateQueue = new Queue<ObjectInfo>();
		private Queue<ObjectInfo> destroyQueue = new Queue<ObjectInfo>();
		
		private INetworkingPeer networking;
		private MyNetwork network;

		/// <summary>
		/// Seconds after SetConnection or SetRoomRequest before the matching failure callback
		/// fires.
		/// </summary>
		internal double timeoutCount = 7;
		private double lastPingTime;
		private float latestPingTime;
		private float startConnectTime;
		private float startRequstTime;
		MyNetwork.NetworkEvent OnFaildedToConnect;
		MyNetwork.NetworkEvent OnFaildedRoomRequest;
		
		/// <summary>
		/// Runs on every player through the host's broadcast in Update. The trailing info parameter
		/// lets doExecRPC append the message info.
		/// </summary>
		[MyRPC]
		void changewait(float waitControll, float waitDraw, INetworkMessageInfo info)
		{
			waitControllTime = waitControll;
			waitDrawTime = waitDraw;
		}
		public void Init(INetworkingPeer networking, MyNetwork network)
		{
			this.networking = networking;
			this.network = network;
		}
		public void ChangeNetworking(INetworkingPeer networking)
		{
			this.networking = networking;
		}
		void Awake()
		{
			// Survives scene loads, so queued work continues across level changes.
			DontDestroyOnLoad(this);
			// The queues are drained after fixed updates through this coroutine, not in Update.
			StartCoroutine(waitFixedUpdate());
		}
		void OnApplicationQuit()
		{
			network.Disconnect();
			Destroy(gameObject);
		}
		public void Clear()
		{
			controllQueue.Clear();
			drawQueue.Clear();
			instantiateQueue.Clear();
			destroyQueue.Clear();
		}
		public bool RpcDelayInfoEnqueue(MyRPCDelayMode delayMode, string methodName, int viewID, bool isServerMode, object[] methodParams, System.Type[] methodParamTypes, INetworkMessageInfo info)
		{
			// A Controller call that is already due is refused, and doExecRPC runs it at once. For
			// example, with time 10.0, wait 0.1 and timestamp 9.8, 9.9 > 9.8, so it is refused.
			// Draw calls are queued regardless of time.
			if(delayMode == MyRPCDelayMode.Controller && network.Time - waitControllTime > info.timestamp)
			{
				return false;
			}
			RPCInfo ri = new RPCInfo();
			ri.methodName = methodName;
			ri.viewID = viewID;
			ri.isServerMode = isServerMode;
			ri.methodParams = methodParams;
			ri.methodParamTypes = methodParamTypes;
			ri.info = info;
			if(delayMode == MyRPCDelayMode.Draw)
			{
				drawQueue.Enqueue(ri);
			}
			else if(delayMode == MyRPCDelayMode.Controller)
			{
				controllQueue.Enqueue(ri);
			}
			return true;
		}
		public void InstantiateEnqueue(GameObject obj, double timestamp)
		{
			Queue<bool> render;
			Queue<bool> collider;
			// Records the enabled flags of every renderer and collider in depth-first order and
			// puts rigidbodies to sleep. setRenderEnable walks the same hierarchy in the same
			// order, so it dequeues the matching flags.
			getRenderEnable(obj.transform, render = new Queue<bool>(), collider = new Queue<bool>());
			ObjectInfo oi = new ObjectInfo();
			oi.obj = obj;
			oi.render = render;
			oi.collider = collider;
			// The local position and rotation are saved now and written back when the entry is
			// released.
			oi.localPostion = obj.transform.localPosition;
			oi.localRotation = obj.transform.localRotation;
			oi.timestamp = timestamp;
			instantiateQueue.Enqueue(oi);
		}
		void getRenderEnable(Transform t, Queue<bool> render, Queue<bool> collider)
		{
			if(t.renderer != null)
			{
				render.Enqueue(t.renderer.enabled);
			}
			if(t.collider != null)
			{
				collider.Enqueue(t.collider.enabled);
			}
			if(t.rigidbody != null)
			{
				t.rigidbody.Sleep();
			}
			int c = t.childCount;
			for(int i = 0; i < c; i ++)
			{
				Transform child = t.GetChild(i);
				getRenderEnable(child, render, collider);
			}
		}
		void setRenderEnable(Transform t, Queue<bool> render, Queue<bool> collider)
		{
			if(t.renderer != null)
			{
				t.renderer.enabled = render.Dequeue();
			}
			if(t.collider != null)
			{
				t.collider.enabled = collider.Dequeue();
			}
			if(t.rigidbody != null)
			{
				t.rigidbody.WakeUp();
			}
			int c = t.childCount;
			for(int i = 0; i < c; i ++)
			{
				Transform child = t.GetChild(i);
				setRenderEnable(child, render, collider);
			}
		}
		public void DestroyEnqueue(MyNetworkView view, double timestamp)
		{
			ObjectInfo oi = new ObjectInfo();
			oi.view = view;
			oi.timestamp = timestamp;
			destroyQueue.Enqueue(oi);
		}
		internal void SetConnection(MyNetwork.NetworkEvent send, float time)
		{
			startConnectTime = time;
			OnFaildedToConnect = send;
		}
		internal void SetRoomRequest(MyNetwork.NetworkEvent send, float time)
		{
			startRequstTime = time;
			OnFaildedRoomRequest = send;
		}
		protected virtual void Update()
		{
			// Does nothing while disconnected.
			if(!network.IsConnected)
			{
				return;
			}
			if(autoCalcDelay)
			{
				// Only the host recalculates, at most once per pingInterval seconds.
				if(networking.MyPlayer.isServer && network.Time - lastPingTime > pingInterval)
				{
					lastPingTime = network.Time;
					// Starting at 1 ms keeps the wait positive and ignores players whose ping is
					// negative.
					int maxPing = 1;
					foreach(INetworkPlayer player in network.PlayerList)
					{
						int ping = network.GetAveragePing(player);
						if(ping > maxPing)
						{
							maxPing = ping;
						}
					}
					latestPingTime = maxPing / 1000.0f;
					float sendInterval = MyNetworkSerialize.sendInterval;
					// Each wait is 1.5 times half the ping. For example, maxPing 200 gives
					// latestPingTime 0.2, waitControll 0.15 and waitDraw 0.15 plus sendInterval.
					// Both are then clamped to their maximum and minimum.
					float waitControll = latestPingTime / 2 * 1.5f;
					float waitDraw = latestPingTime / 2 * 1.5f + sendInterval;
					if(waitControll > maxWaitControll)
					{
						waitControll = maxWaitControll;
					}
					if(waitDraw > maxWaitDraw)
					{
						waitDraw = maxWaitDraw;
					}
					if(waitControll < minWaitControll)
					{
						waitControll = minWaitControll;
					}
					if(waitDraw < minWaitDraw)
					{
						waitDraw = minWaitDraw;
					}
					// Broadcasts only on change, to all players including the host, so every side
					// applies the same waits.
					if(waitControllTime != waitControll || waitDrawTime != waitDraw)
					{
						networkView.RPCMode("changewait", MyRPCMode.All, waitControll, waitDraw);
					}
				}
			}
		}
		IEnumerator waitFixedUpdate()
		{
			while(true)
			{
				// Loops for the component's lifetime. An exception is logged, and the loop resumes
				// on the next physics step.
				yield return new WaitForFixedUpdate();
				try
				{
					QueueCheck();
				}
				catch(System.Exception e)
				{
					Debug.Log(e.ToString());
				}
			}
		}
		void QueueCheck()
		{
			// Fires on each physics step while isSendConnection stays true and the timeout has
			// passed.
			if(network.isSendConnection && Time.time - startConnectTime > timeoutCount)
			{
				if(OnFaildedToConnect != null)
				{
					OnFaildedToConnect();
				}
			}
			if(network.isRoomRequesting && Time.time - startRequstTime > timeoutCount)
			{
				if(OnFaildedRoomRequest != null)
				{
					OnFaildedRoomRequest();
				}
			}
			// Each queue is drained in order and stops at the first entry that is not yet due.
			// Release order therefore follows enqueue order, not timestamp order.
			while(controllQueue.Count > 0)
			{
				RPCInfo ri = controllQueue.Peek();
				if(network.Time - waitControllTime > ri.info.timestamp)
				{
					RPCInfo ri2 = controllQueue.Dequeue();
					// Re-entered with MyRPCDelayMode.None, so the call runs now instead of being
					// queued again.
					networking.doExecRPC(ri2.methodName, ri2.viewID, ri2.isServerMode, MyRPCDelayMode.None, ri2.methodParams, ri2.methodParamTypes, ri2.info);
				}
				else
				{
					break;
				}
			}
			while(drawQueue.Count > 0)
			{
				RPCInfo ri = drawQueue.Peek();
				if(network.Time - waitDrawTime > ri.info.timestamp)
				{
					RPCInfo ri2 = drawQueue.Dequeue();
					networking.doExecRPC(ri2.methodName, ri2.viewID, ri2.isServerMode, MyRPCDelayMode.None, ri2.methodParams, ri2.methodParamTypes, ri2.info);
				}
				else
				{
					break;
				}
			}
			while(instantiateQueue.Count > 0)
			{
				ObjectInfo oi = instantiateQueue.Peek();
				// Spawns use the draw wait, as draw RPCs and destroys do.
				if(network.Time - waitDrawTime > oi.timestamp)
				{
					ObjectInfo oi2 = instantiateQueue.Dequeue();
					GameObject obj = oi2.obj;
					// An object destroyed while it waited is dequeued and skipped.
					if(obj == null)
					{
						continue;
					}
					setRenderEnable(obj.transform, oi2.render, oi2.collider);
					obj.transform.localPosition = oi2.localPostion;
					obj.transform.localRotation = oi2.localRotation;
				}
				else
				{
					break;
				}
			}
			while(destroyQueue.Count > 0)
			{
				ObjectInfo oi = destroyQueue.Peek();
				if(network.Time - waitDrawTime > oi.timestamp)
				{
					ObjectInfo oi2 = destroyQueue.Dequeue();
					// Once due, the destroy is carried out by view ID through the network's
					// baseNetworkClass.
					network.baseNetworkClass.DoDestroy(oi.view.viewID.ID, false, null);
				}
				else
				{
					break;
				}
			}
		}
		protected override void OnDestroy()
		{
			networking = null;
			network = null;
			
			// The queues and references are cleared and released before the base cleanup runs.
			controllQueue.Clear();
			drawQueue.Clear();
			instantiateQueue.Clear();
			destroyQueue.Clear();
			controllQueue = null;
			drawQueue = null;
			instantiateQueue = null;
			destroyQueue = null;
			base.OnDestroy();
		}
	}
}
