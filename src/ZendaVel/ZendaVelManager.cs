/*
 * Lazily creates one shared GameObject carrying this component and returns it on every call. When
 * that component is destroyed, Dispose clears the cache so the next call builds a fresh object.
 */
using System;
using UnityEngine;
namespace ZendaVel
{
	/// <summary>
	/// ゲームオブジェクト参照用のクラス.
	/// </summary>
	internal class ZendaVelManager : MonoBehaviour
	{
		public ZendaVelManager()
		{}
		
		/// <summary>
		/// マネージャーのゲームオブジェクトを取得する.
		/// </summary>
		public static GameObject getManagerObject()
		{
			if (gameObject != null)
			{
				return gameObject;
			}
			
			gameObject = new GameObject("ZendaVelManager");
			gameObject.AddComponent<ZendaVelManager>();
			
			return gameObject;
		}
		
		void OnDestroy()
		{
			Dispose();
		}
		
		/// <summary>
		/// This static field hides the inherited Component.gameObject, so inside this class the
		/// name means the shared cached object.
		/// </summary>
		static GameObject gameObject;
		
		#region IDisposable

		private bool disposed = false;
		
		public virtual void Dispose()
		{
			if (disposed)
			{
				return;
			}
			
			Dispose(true);
			disposed = true;
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			
			if (disposing)
			{
				gameObject = null;
			}
		}
		
		#endregion
	}
}
