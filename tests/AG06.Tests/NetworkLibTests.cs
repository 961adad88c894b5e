using System.Collections.Generic;
using NetworkLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AG06.Tests
{
	public class RpcTarget : MonoBehaviour
	{
		public List<string> calls = new List<string>();

		[MyRPC]
		void Hello(int number, string text)
		{
			calls.Add("Hello " + number + " " + text);
		}

		[MyRPC]
		void WithInfo(Vector3 position, INetworkMessageInfo info)
		{
			calls.Add("WithInfo " + position + " from " + info.sender.ID);
		}
	}

	public class NetworkLibTests : System.IDisposable
	{
		// a main network made here leaves the booted game's main network to the other tests
		MyNetwork main = MyNetwork.MainNetwork;

		public void Dispose()
		{
			MyNetwork.MainNetwork = main;
		}

		[Fact]
		public void ByteStreamRoundTripsEveryKindOfValue()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			MyByteStream inner = new MyByteStream();
			int innerValue = 42;
			inner.Serialize(ref innerValue);
			MyNetworkViewID viewID = network.viewManager.AllocateViewID();
			object[] values = { true, 'x', (short)-7, 123456, 1.5f, new Quaternion(0, 0, 0.6f, 0.8f), new Vector2(1, -2), new Vector3(3, 4, 5), "テスト", network.MyPlayer, new byte[] { 1, 2, 3 }, inner, viewID };

			byte[] bytes = NetworkLib.Base.NetworkUtil.parametersToByteArray(values);
			object[] read = (object[])NetworkLib.Base.NetworkUtil.byteArrayToParameters(bytes, network)[0];

			Assert.Equal(values.Length, read.Length);
			for (int i = 0; i < 10; i++)
			{
				Assert.Equal(values[i], read[i]);
			}
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])read[10]);
			int readInner = 0;
			((MyByteStream)read[11]).Serialize(ref readInner);
			Assert.Equal(42, readInner);
			Assert.Equal(viewID.ID, ((MyNetworkViewID)read[12]).ID);

			MyByteStream s = new MyByteStream();
			byte b = 200;
			double d = 2.25;
			string nothing = null;
			s.Serialize(ref b);
			s.Serialize(ref d);
			s.Serialize(ref nothing);
			s.changeReadWrite(network);
			byte rb = 0;
			double rd = 0;
			string rs = "set";
			s.Serialize(ref rb);
			s.Serialize(ref rd);
			s.Serialize(ref rs);
			Assert.Equal(200, rb);
			Assert.Equal(2.25, rd);
			Assert.Null(rs);

			int past = 9;
			s.Serialize(ref past);
			Assert.Equal(9, past);
		}

		[Fact]
		public void OfflineRpcReachesTheMyRpcMethodOfTheViewsObject()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, true);
			GameObject go = new GameObject("target");
			RpcTarget target = go.AddComponent<RpcTarget>();
			MyNetworkView view = go.AddComponent<MyNetworkView>();
			view.viewID = network.viewManager.AllocateViewID();

			view.RPCMode("Hello", MyRPCMode.All, 5, "five");
			view.RPCMode("Hello", MyRPCMode.Others, 6, "others");
			view.RPC("WithInfo", network.MyPlayer, new Vector3(1, 2, 3));

			Assert.Equal(new[] { "Hello 5 five", "WithInfo (1.0, 2.0, 3.0) from 1" }, target.calls);
		}

		[Fact]
		public void DelayedRpcRunsAfterTheWaitTime()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, true);
			GameObject go = new GameObject("target");
			RpcTarget target = go.AddComponent<RpcTarget>();
			MyNetworkView view = go.AddComponent<MyNetworkView>();
			view.viewID = network.viewManager.AllocateViewID();

			view.RPCMode("Hello", MyRPCMode.All, MyRPCDelayMode.Draw, 1, "late");
			for (int i = 0; i < 3; i++)
			{
				Engine.Step();
			}
			Assert.Empty(target.calls);
			Engine.Step();
			Assert.Equal(new[] { "Hello 1 late" }, target.calls);
		}
	}
}
