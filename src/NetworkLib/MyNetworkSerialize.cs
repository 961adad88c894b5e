using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace NetworkLib
{
	internal class MyNetworkSerialize : MyMonoBehaviour
	{

		const string LABEL = "[MyNetworkSerialize]"; //for debug.log
		const string DEBUGKEY = "Network"; //for debug.log
		public static float sendInterval = 0.06f;
		public ViewSynchronization synchronization;
		MyNetwork network;
		ViewManager viewManager;
		Observed dummyObserved;
		int viewNum;
		bool isReqesting;
		int sendpid;

		public string classKey = string.Empty;

		float nextSendTime;
		List<object> lastData = new List<object>();
		public bool isNetwork;
		double sTime;
		int reqCount;

		internal static bool isInfo;
		internal static int ResAve, ResMax, ResCount;

		private static double resLastTime;
		private static double resSum;
		private static double resMax;
		private static int resCount;

		public MyNetworkSerialize()
		{
		}

		public void Init(MyNetwork network, string classKey, ViewSynchronization syncType)
		{
			this.network = network;
			this.classKey = classKey;
			viewManager = network.viewManager;
			synchronization = syncType;
		}

		void Awake()
		{
			nextSendTime = Time.time;
			StartCoroutine(waitFixedUpdate());
		}

		IEnumerator waitFixedUpdate()
		{
			while (true)
			{
				yield return new WaitForFixedUpdate();
				_FixedUpdate();
			}
		}

		void _FixedUpdate()
		{
			if (network.Time - sTime > 10)
			{
				if (reqCount > 10)
				{
					network.Disconnect();
				}
				sTime = network.Time;
				reqCount = 0;
			}


			if (!this.networkView.isMine)
			{
				return;
			}
			if ((!network.IsConnected && !isNetwork && network.IsServerClient) || (network.IsConnected && network.IsMessageQueueRunning))
			{
				if (Time.time >= nextSendTime)
				{
					sendSerialize();
					nextSendTime = Time.time + sendInterval;
				}
			}
		}

		void sendSerialize()
		{
			int sum = 0;
			List<INetworkPlayer> list = new List<INetworkPlayer>();
			foreach (INetworkPlayer play in network.PlayerList)
			{
				if (network.MyPlayer == play)
				{
					if (network.IsServerClient)
					{
						list.Add(play);
					}
				}
				else if (play.LoadLevelID == network.MyPlayer.LoadLevelID)
				{
					//同じロードレベル
					list.Add(play);
					sum += play.ID;
				}
			}



			//sum＝ハッシュサム
			if (synchronization == ViewSynchronization.ReliableDeltaCompressed)
			{
				MyNetworkByteStream stream = new MyNetworkByteStream(lastData);
				ExecSerialize(stream, null);
				if (stream.ObjectLength == 0 && sum == sendpid)
				{
					return;
				}
				sendpid = sum;
				networkView.RPC("r", list.ToArray(), stream.stream, stream.costream,
					stream.comShortStartIndex);
			}
			else if (synchronization == ViewSynchronization.Unreliable)
			{
				MyNetworkStream stream = new MyNetworkStream();
				ExecSerialize(stream, null);
				networkView.RPC("r2", list.ToArray(), stream.stream);
			}
		}

		public void r(MyByteStream stream, MyByteStream costream, short shortStartIndex,
			INetworkMessageInfo info)
		{
			MyNetworkByteStream byteStream = new MyNetworkByteStream(stream.ToArray(),
				costream.ToArray(), lastData, shortStartIndex, network);
			ExecSerialize(byteStream, info);
			if (byteStream.isDataMiss && !isReqesting)
			{
				isReqesting = true;

				INetworkPlayer sendPlayer = networkView.owner;
				networkView.RPC("reqData", sendPlayer);

				reqCount++;
			}
		}

		public void r2(MyByteStream stream, INetworkMessageInfo info)
		{
			MyNetworkStream byteStream = new MyNetworkStream(stream);
			ExecSerialize(byteStream, info);
		}

		void ExecSerialize(MyNetworkStream stream, INetworkMessageInfo info)
		{
			if (stream.isWriting)
			{
				
				List<MyNetworkView> viewList = viewManager.GetSyncList(classKey);
				if (viewList == null)
				{
					return;
				}
				viewNum = viewList.Count;
				stream.Serialize(ref viewNum);
				foreach (MyNetworkView view in viewList)
				{
					
					Observed mono = view.observed;
					int id = view.viewID.ID;
					stream.Serialize(ref id);
					sendSerializeMessage(mono, stream, info);
				}
			}
			else
			{
				if (isInfo)
					CalcInfo(info);

				
				int listNum = 0;
				
				stream.Serialize(ref listNum);
				for (int i = 0; i < listNum; ++i)
				{
					int id = -1;
					stream.Serialize(ref id);
					if (id < 0)
					{
						continue;
					}
					if (viewManager.ContainID(id))
					{
						MyNetworkView view = viewManager.GetView(id);
						sendSerializeMessage(view.observed, stream, info);
						if (dummyObserved == null)
						{
							dummyObserved = (Observed)gameObject.AddComponent(view.observed.GetType());
							dummyObserved.enabled = false;
						}
					}
					else
					{
						if (dummyObserved == null)
						{
							dummyObserved = (Observed)gameObject.AddComponent(Type.GetType(classKey.Remove(classKey.LastIndexOf('_'))));
							dummyObserved.enabled = false;
						}
						sendSerializeMessage(dummyObserved, stream, info);
					}
				}
			}
		}

		void sendSerializeMessage(Observed mono, MyNetworkStream stream, INetworkMessageInfo
			info)
		{
			mono.OnSerializeMyNetworkView(stream, info);
		}

		[MyRPC]
		public void reqData(INetworkMessageInfo info)
		{
			sendBufferData(info.sender);
		}

		public void sendBufferData(INetworkPlayer player)
		{
			
			byte[] bytes = parametersToByteArray(lastData.ToArray());
			networkView.RPC("reciveData", player, bytes);

		}


		[MyRPC]
		void reciveData(byte[] b)
		{
			object[] param = byteArrayToParameters(b, network);
			lastData.Clear();
			lastData = new List<object>(param);

			isReqesting = false;
		}

		public static byte[] parametersToByteArray(object[] parameters)
		{

			MyByteStream stream = new MyByteStream();
			
			int paramNum = parameters.Length;

			stream.Serialize(ref paramNum);

			for (int i = 0; i < paramNum; i++)
			{
				object value = parameters[i];
				Type type = value.GetType();
				RPCparamType paramType = RPCparamType.boolT;
				if (type == typeof(bool))
				{
					paramType = RPCparamType.boolT;
				}
				else if (type == typeof(char))
				{
					paramType = RPCparamType.charT;
				}
				else if (type == typeof(short))
				{
					paramType = RPCparamType.shortT;
				}
				else if (type == typeof(int))
				{
					paramType = RPCparamType.intT;
				}
				else if (type == typeof(float))
				{
					paramType = RPCparamType.floatT;
				}
				else if (type == typeof(Quaternion))
				{
					paramType = RPCparamType.QuaternionT;
				}
				else if (type == typeof(Vector2))
				{
					paramType = RPCparamType.Vector2T;
				}
				else if (type == typeof(Vector3))
				{
					paramType = RPCparamType.Vector3T;
				}

				byte b = (byte)paramType;
				stream.Serialize(ref b);
				stream.Serialize(ref value, paramType);

			}

			return stream.ToArray();
		}

		public static object[] byteArrayToParameters(byte[] msg, MyNetwork network)
		{
			MyByteStream stream = new MyByteStream(msg, network);
			

			int paramNum = 0;
		
			stream.Serialize(ref paramNum);
			if (paramNum < 0 || paramNum > msg.Length)
			{
				paramNum = 0;
			}
			object[] objList = new object[paramNum];
			if (paramNum > 0)
			{
				for (int i = 0; i < paramNum; i++)
				{
					object param = objList[i];
					byte type = 0;

					stream.Serialize(ref type);

					stream.Serialize(ref param, (RPCparamType)type);

					objList[i] = param;
				}
			}
			return objList;
		}


		void CalcInfo(INetworkMessageInfo info)
		{
			double res = network.Time - info.timestamp;
			if (res > resMax)
				resMax = res;
			resSum += res;
			resCount++;

			if (network.Time - resLastTime > 1.0)
			{
				ResAve = (int)(resSum / resCount * 1000);
				ResMax = (int)(resMax * 1000);
				ResCount = resCount;
				resLastTime = network.Time;
				resMax = resSum = 0;
				resCount = 0;
			}
			
		}

		internal void StartInfo()
		{
			isInfo = true;
			resLastTime = network.Time;
			resSum = 0;
			resMax = 0;
			resCount = 0;
		}

		internal void StopInfo()
		{
			isInfo = false;
		}

		protected override void OnDestroy()
		{
			StopAllCoroutines();
			if (!network.isClean)
			{
				MyNetworkView view = this.GetComponent<MyNetworkView>();
				viewManager.RemoveSyncNetwork(view);
				if (view.isMine)
					viewManager.RemoveSyncViewList(classKey);
			}

			classKey = null;
			network = null;
			viewManager = null;
			lastData.Clear();
			lastData = null;

			base.OnDestroy();
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		static void Error(object msg)
		{
#if UNITY_EDITOR
			var str = string.Format("{0}{1}", LABEL, msg);
			Debug.LogError(str);
#endif
		}

		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		static void Trace(object msg, bool addLine = true, bool dispConsole = true)
		{
		}
	}
}
