/*
 * Tests the network library offline: the parameter encoding for every value kind, RPC dispatch to
 * [MyRPC] methods (at once or after a delay), unreliable transform sync, delta-compressed streams,
 * view ID reuse and view IDs in instantiated prefabs. RpcTarget records each call it receives as a
 * string, so tests compare what arrived and in what order. The assembly attribute turns off
 * parallel runs for every test class, since all of them share the engine's static scene and time.
 */
using System.Collections.Generic;
using NetworkLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AG06.Tests
{
	public class RpcTarget : MonoBehaviour
	{
		/// <summary>
		/// Records each call as a string, so a test can compare both what arrived and in what
		/// order.
		/// </summary>
		public List<string> calls = new List<string>();

		[MyRPC]
		void Hello(int number, string text)
		{
			calls.Add("Hello " + number + " " + text);
		}

		[MyRPC]
		void WithInfo(Vector3 position, INetworkMessageInfo info)
		{
			// Offline, the sender is the local player, whose ID the test expects to be 1.
			calls.Add("WithInfo " + position + " from " + info.sender.ID);
		}
	}

	public class NetworkLibTests
	{
		[Fact]
		public void ByteStreamRoundTripsEveryKindOfValue()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			MyByteStream inner = new MyByteStream();
			int innerValue = 42;
			inner.Serialize(ref innerValue);
			MyNetworkViewID viewID = network.viewManager.AllocateViewID();
			// The first ten values compare by Equals. The byte array, nested stream and view ID
			// are checked one by one below, and the null comes last.
			object[] values = { true, 'x', (short)-7, 123456, 1.5f, new Quaternion(0, 0, 0.6f, 0.8f), new Vector2(1, -2), new Vector3(3, 4, 5), "テスト", network.MyPlayer, new byte[] { 1, 2, 3 }, inner, viewID, null };

			byte[] bytes = NetworkLib.Base.NetworkUtil.parametersToByteArray(values);
			object[] read = (object[])NetworkLib.Base.NetworkUtil.byteArrayToParameters(bytes, network)[0];

			Assert.Equal(values.Length, read.Length);
			// Vector2 and Vector3 Equals is exact, so these values must come back unchanged.
			for (int i = 0; i < 10; i++)
			{
				Assert.Equal(values[i], read[i]);
			}
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])read[10]);
			int readInner = 0;
			((MyByteStream)read[11]).Serialize(ref readInner);
			Assert.Equal(42, readInner);
			Assert.Equal(viewID.ID, ((MyNetworkViewID)read[12]).ID);
			Assert.Null(read[13]);
			// a received stream takes writes after it is switched to writing
			((MyByteStream)read[11]).changeReadWrite(network);
			((MyByteStream)read[11]).Serialize(ref readInner);
			Assert.Equal(8, ((MyByteStream)read[11]).ToArray().Length);

			MyByteStream s = new MyByteStream();
			byte b = 200;
			double d = 2.25;
			string nothing = null;
			s.Serialize(ref b);
			s.Serialize(ref d);
			s.Serialize(ref nothing);
			// Switches the stream to reading from its start, so the values come back in the order
			// they were written.
			s.changeReadWrite(network);
			byte rb = 0;
			double rd = 0;
			// rs starts non-null to show that reading sets it to null.
			string rs = "set";
			s.Serialize(ref rb);
			s.Serialize(ref rd);
			s.Serialize(ref rs);
			Assert.Equal(200, rb);
			Assert.Equal(2.25, rd);
			Assert.Null(rs);

			// Reading past the end leaves the variable as it was.
			int past = 9;
			s.Serialize(ref past);
			Assert.Equal(9, past);
		}

		[Fact]
		public void OfflineRpcReachesTheMyRpcMethodOfTheViewsObject()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			GameObject go = new GameObject("target");
			RpcTarget target = go.AddComponent<RpcTarget>();
			MyNetworkView view = go.AddComponent<MyNetworkView>();
			view.viewID = network.viewManager.AllocateViewID();

			// All reaches the local object. Others reaches nothing, as no other player is
			// connected. The RPC to the local player reaches WithInfo.
			view.RPCMode("Hello", MyRPCMode.All, 5, "five");
			view.RPCMode("Hello", MyRPCMode.Others, 6, "others");
			view.RPC("WithInfo", network.MyPlayer, new Vector3(1, 2, 3));
			// arguments that do not fit the method call nothing; a null argument is passed on
			view.RPCMode("Hello", MyRPCMode.All, "seven", "text");
			view.RPCMode("Hello", MyRPCMode.All, 8);
			view.RPCMode("Hello", MyRPCMode.All, 9, null);

			// Of the three calls with bad arguments, only the one with a null text arrives, as
			// "Hello 9 " with an empty text.
			Assert.Equal(new[] { "Hello 5 five", "WithInfo (1.0, 2.0, 3.0) from 1", "Hello 9 " }, target.calls);
		}

		[Fact]
		public void DelayedRpcRunsAfterTheWaitTime()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			GameObject go = new GameObject("target");
			RpcTarget target = go.AddComponent<RpcTarget>();
			MyNetworkView view = go.AddComponent<MyNetworkView>();
			view.viewID = network.viewManager.AllocateViewID();

			// A Draw-delayed call: nothing runs during the first three engine steps, and it runs
			// on the fourth.
			view.RPCMode("Hello", MyRPCMode.All, MyRPCDelayMode.Draw, 1, "late");
			for (int i = 0; i < 3; i++)
			{
				Engine.Step();
			}
			Assert.Empty(target.calls);
			Engine.Step();
			Assert.Equal(new[] { "Hello 1 late" }, target.calls);
		}

		[Fact]
		public void UnreliableSyncReachesEachViewInTimeOrder()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			GameObject go = new GameObject("synced");
			MyNetworkView view = go.AddComponent<MyNetworkView>();
			MyNetworkTransform2D sync = go.AddComponent<MyNetworkTransform2D>();
			view.viewID = network.viewManager.AllocateViewID();
			view.changeSyncType(ViewSynchronization.Unreliable, sync);
			// The one view in sync mode gives exactly one entry in the sync list.
			MyNetworkSerialize serialize = System.Linq.Enumerable.Single(network.viewManager.GetSyncNetworkList()).networkSerialize;

			// a message with a view unknown here before this view, then one older than every state of this view
			serialize.r2(Message(network, 0x03, 9999, 5, view.viewID.ID, 1), new NetworkLib.Base.BaseMessageInfo(network.MyPlayer, network.Time - 1, network));
			serialize.r2(Message(network, 0x03, view.viewID.ID, 2), new NetworkLib.Base.BaseMessageInfo(network.MyPlayer, network.Time - 2, network));
			Engine.Step();
			Assert.Equal(new Vector3(1, 1, 0), go.transform.localPosition);

			// then a state that sends only x keeps the y of the newest state, not of the late one
			serialize.r2(Message(network, 0x01, view.viewID.ID, 3), new NetworkLib.Base.BaseMessageInfo(network.MyPlayer, network.Time - 0.5f, network));
			Engine.Step();
			Assert.Equal(new Vector3(3, 1, 0), go.transform.localPosition);
		}

		// the views' MyNetworkTransform2D states, as a view's owner sends them: each view's ID and its position,
		// in the fields that the flags name (0x01 x, 0x02 y)
		static MyByteStream Message(MyNetwork network, byte fields, params int[] idsAndPositions)
		{
			MyNetworkStream stream = new MyNetworkStream();
			// One state per id and position pair: four ints give two states.
			int count = idsAndPositions.Length / 2;
			stream.Serialize(ref count);
			for (int i = 0; i < idsAndPositions.Length; i += 2)
			{
				// The position is written once for each flag set, so 0x03 writes it twice, as x
				// and then y.
				float position = idsAndPositions[i + 1];
				stream.Serialize(ref idsAndPositions[i]);
				stream.Serialize(ref fields);
				if ((fields & 0x01) != 0)
				{
					stream.Serialize(ref position);
				}
				if ((fields & 0x02) != 0)
				{
					stream.Serialize(ref position);
				}
			}
			// Turned to reading, so the message is read from its start.
			stream.stream.changeReadWrite(network);
			return stream.stream;
		}

		[Fact]
		public void DeltaCompressedSyncSendsAValueThatCreepsOnceItAddsUp()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			List<object> sent = new List<object>(), received = new List<object>();
			float read = 0;
			// x takes 0, 0.000006, 0.000012 and 0.000018, four passes. sent and received outlive
			// the loop, so each new writer and reader gets the lists the previous pass left.
			for (float x = 0; x < 0.00002f; x += 0.000006f)
			{
				MyNetworkByteStream writer = new MyNetworkByteStream(sent);
				writer.Serialize(ref x);
				MyNetworkByteStream reader = new MyNetworkByteStream(writer.stream.ToArray(), writer.costream.ToArray(), received, writer.comShortStartIndex, network);
				reader.Serialize(ref read);
				// Each value must read back to within 0.00001 of what was written.
				Assert.True(Mathf.Abs(x - read) < 0.00001f, x + " read as " + read);
			}
		}

		[Fact]
		public void ViewIDsStartAgainFromTheFirstFreeOneAfterTheLast()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			MyNetworkView view = new GameObject("first").AddComponent<MyNetworkView>();
			view.viewID = network.viewManager.AllocateViewID();
			// Allocation continues until the ID stops growing; the value it falls back to must be
			// the freed first ID.
			int first = view.viewID.getInternalID(), last = first, next;
			Object.Destroy(view.gameObject);
			// The step lets the destroy finish before new IDs are allocated.
			Engine.Step();
			while ((next = network.viewManager.AllocateViewID().getInternalID()) > last)
			{
				last = next;
			}
			Assert.Equal(first, next);
		}

		[Fact]
		public void AnInactiveViewOfAnInstantiatedPrefabGetsItsViewID()
		{
			MyNetwork network = new MyNetwork(NetworkType.Library, false);
			// A prefab, written under Resources, whose root and inactive child each carry a
			// MyNetworkView.
			string prefab = Given.Resource("tests/two_views", ".prefab", "{\"name\": \"two_views\", \"components\": [\"MyNetworkView\"], \"children\": [{\"name\": \"off\", \"active\": false, \"components\": [\"MyNetworkView\"]}]}");
			GameObject go = network.Instantiate(prefab, Vector3.zero, Quaternion.identity, false);
			// A nonzero ID shows that the inactive child's view was given one too.
			Assert.NotEqual(0, go.transform.GetChild(0).GetComponent<MyNetworkView>().viewID.ID);
		}
	}
}
