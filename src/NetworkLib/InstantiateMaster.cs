using System.IO;
using UnityEngine;

using NetworkLib.Base;

namespace NetworkLib
{
	/// <summary>
	/// default instantiate class.
	/// </summary>
	public class InstantiateMaster : NetworkLib.Interface.IInstantiate
	{
		protected int viewNum;
		public int ViewNum { get { return viewNum; } }
		/// <summary>
		/// Creates the master client instantiate.
		/// </summary>
		/// <returns>
		/// The master client instantiate.
		/// </returns>
		/// <param name='position'>
		/// Position.
		/// </param>
		/// <param name='rotation'>
		/// Rotation.
		/// </param>
		/// <param name='viewIDList'>
		/// View identifier list.
		/// </param>
		/// <param name='modelID'>
		/// Model identifier.
		/// </param>
		/// <param name='stream'>
		/// Stream.
		/// </param>
		/// <param name='isClient'>
		/// Is client.
		/// </param>
		public virtual MyNetworkView[] CreateSyncObject(Vector3 position, Quaternion rotation, MyNetworkViewID[] viewIDList, int modelID, MyByteStream stream, bool isClient)
		{
			// This default builds only an empty GameObject named origin at the given pose, with
			// one MyNetworkView. Subclasses override it to spawn a real model.
			MyNetworkView myParent = new GameObject("origin"){transform = {localPosition = position, localRotation = rotation}}.AddComponent<MyNetworkView>();
			return new MyNetworkView[]{myParent};
		}
	}
}
