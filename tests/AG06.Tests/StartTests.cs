/*
 * Boots the game and spawns one enemy by hand through the main network, checking that a single
 * Instantiate produces a server copy under the server root and a separate client copy carrying
 * CEnemy. The stream carries tag, enemy id, grow and unit id, in that order.
 */
using System.Linq;
using NetworkLib;
using UnityEngine;
using Xunit;

namespace AG06.Tests
{
	public class StartTests
	{
		[Fact]
		public void BootPutsTheNetworksAndFactoriesInPlace()
		{
			Given.Boot();
			MyNetwork network = NetworkManager.useNetwork;
			network.CloneServerObject();

			MyByteStream stream = new MyByteStream();
			string tag = "enm";
			int eid = 101, grow = 1, id = 7;
			stream.Serialize(ref tag);
			stream.Serialize(ref eid);
			stream.Serialize(ref grow);
			stream.Serialize(ref id);
			// This is prefab 2 at (3, 4, 0); the client copy reads tag "enm" and id 7 back from
			// the stream.
			MyNetworkView server = network.Instantiate(2, new Vector3(3, 4, 0), Quaternion.identity, 1, stream, false);

			// the server copy sits under the server root, the client copy carries CEnemy
			Assert.Same(network.serverRootObj.transform, server.transform.parent);
			Assert.Equal(new Vector3(3, 4, 0), server.transform.localPosition);
			CEnemy client = NetworkManager.GetEnemys().Last();
			Assert.Equal(new Vector3(3, 4, 0), client.transform.position);
			Assert.Equal("enm", client.tag);
			Assert.Equal(7, client.id);
			Assert.Equal(300, client.maxhealth);
			Assert.Null(server.GetComponent<CEnemy>());

			// The empty level is loaded so the spawned objects do not carry into other tests.
			Application.LoadLevel("empty");
			Engine.Step();
		}
	}
}
