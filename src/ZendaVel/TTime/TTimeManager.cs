/*
 * Keeps a list of update callbacks for each TimeType and a queue of objects to dispose. The first
 * SetUpdate adds a TTimeUpdater to the manager object, which is kept across scene loads. Each
 * FixedUpdate then calls Update with LogicTime and Time.fixedDeltaTime. Update runs the callbacks
 * in the order they were registered, then disposes everything queued by AddDispose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZendaVel.TTime
{
	/// <summary>
	/// 時間の種類.
	/// </summary>
	internal enum TimeType
	{
		LogicTime
	}
	
	/// <summary>
	/// 更新処理と破棄の管理クラス.
	/// LogicTimeの更新はFixedUpdateで実行する.
	/// </summary>
	internal static class TTimeManager
	{
		static Dictionary<TimeType, List<Action<float>>> updateTable = new Dictionary<TimeType, List<Action<float>>>();
		static List<IDisposable> disposeList = new List<IDisposable>();
		static TTimeUpdater updater;
		
		/// <summary>
		/// 更新処理を登録する.
		/// </summary>
		public static void SetUpdate(TimeType timeType, Action<float> update)
		{
			if (updater == null)
			{
				GameObject manager = ZendaVelManager.getManagerObject();
				UnityEngine.Object.DontDestroyOnLoad(manager);
				updater = manager.AddComponent<TTimeUpdater>();
			}
			if (!updateTable.ContainsKey(timeType))
			{
				updateTable[timeType] = new List<Action<float>>();
			}
			updateTable[timeType].Add(update);
		}
		
		/// <summary>
		/// 更新処理を削除する.
		/// </summary>
		public static void RemoveUpdate(TimeType timeType, Action<float> update)
		{
			if (updateTable.ContainsKey(timeType))
			{
				updateTable[timeType].Remove(update);
			}
		}
		
		/// <summary>
		/// 更新の後で破棄する.
		/// </summary>
		public static void AddDispose(IDisposable target)
		{
			if (!disposeList.Contains(target))
			{
				disposeList.Add(target);
			}
		}
		
		internal static void Update(TimeType timeType, float time)
		{
			List<Action<float>> updates;
			if (updateTable.TryGetValue(timeType, out updates))
			{
				// The loop runs over a snapshot, so callbacks may add or remove updates. A
				// callback removed during this pass is skipped by the Contains check, and one
				// added during it first runs on the next pass.
				foreach (Action<float> update in updates.ToArray())
				{
					if (updates.Contains(update))
					{
						update(time);
					}
				}
			}
			// The list is cleared before disposing, so a Dispose that queues a new target leaves
			// it for the next pass instead of altering this loop.
			IDisposable[] disposes = disposeList.ToArray();
			disposeList.Clear();
			foreach (IDisposable target in disposes)
			{
				target.Dispose();
			}
		}
	}
	
	/// <summary>
	/// TTimeManagerをフレームごとに更新する.
	/// </summary>
	internal class TTimeUpdater : MonoBehaviour
	{
		void FixedUpdate()
		{
			TTimeManager.Update(TimeType.LogicTime, Time.fixedDeltaTime);
		}
	}
}
