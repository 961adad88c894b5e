/*
 * Creates the network views of one instantiate kind from a pose, view IDs, a model ID and a byte
 * stream.
 */
using UnityEngine;

namespace NetworkLib.Interface
{
	/// <summary>
	/// instantiate class of MyNetwork.Instantiate(instanceID, ...).
	/// </summary>
	public interface IInstantiate
	{
		int ViewNum { get; }
		MyNetworkView[] CreateSyncObject(Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, int modelID, MyByteStream stream, bool isClient);
	}
}
