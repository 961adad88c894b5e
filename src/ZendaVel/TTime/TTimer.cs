/*
 * Timers that register an update callback with TTimeManager for their time type on construction
 * and add each reported step to an elapsed total. A lap timer fires once for each listed time
 * passed, in order, and ends after the last; an interval timer fires each time the total reaches
 * the next multiple of its interval, ending after the first fire when once is set. Ending
 * unregisters and raises TimerEnd; Dispose unregisters and clears both events without raising
 * anything.
 */
using System;

namespace ZendaVel.TTime
{
	/// <summary>
	/// タイマーの種類.
	/// Lap : 指定した経過時間ごとに実行する. Interval : 一定間隔で実行する.
	/// </summary>
	internal enum TimerType
	{
		Lap,
		Interval
	}
	
	/// <summary>
	/// タイマーイベントの引数.
	/// </summary>
	internal class TTimerEventArg
	{
		/// <summary>
		/// タイマー開始からの経過時間.
		/// </summary>
		public float passedTime;
		
		public TTimerEventArg(float passedTime)
		{
			this.passedTime = passedTime;
		}
	}
	
	/// <summary>
	/// TTimeManagerで動くタイマー.
	/// </summary>
	internal class TTimer : IDisposable
	{
		public event Action<TTimerEventArg> Timer;
		public event Action<TTimerEventArg> TimerEnd;
		
		TimerType timerType;
		TimeType timeType;
		float[] times;
		float interval;
		bool once;
		int index;
		float passedTime;
		float nextTime;
		
		/// <summary>
		/// 経過時間の一覧で実行するタイマー.
		/// </summary>
		public TTimer(float[] times, TimerType timerType, TimeType timeType)
		{
			this.times = times;
			this.timerType = timerType;
			this.timeType = timeType;
			TTimeManager.SetUpdate(timeType, this._Update);
		}
		
		/// <summary>
		/// 一定間隔で実行するタイマー. onceならば一回で終了する.
		/// </summary>
		public TTimer(float interval, bool once, TimeType timeType)
		{
			this.interval = interval;
			this.nextTime = interval;
			this.once = once;
			this.timerType = TimerType.Interval;
			this.timeType = timeType;
			TTimeManager.SetUpdate(timeType, this._Update);
		}
		
		void _Update(float time)
		{
			passedTime += time;
			switch (timerType)
			{
			case TimerType.Lap:
				// Several laps passed in one large step all fire in this call with the same
				// passedTime: times {1, 2} and a step of 2.5 fire twice, then end.
				while (times != null && index < times.Length && passedTime >= times[index])
				{
					index++;
					OnTimer(Timer);
				}
				// Null or empty times end on the first update.
				if (times == null || index >= times.Length)
				{
					End();
				}
				break;
			case TimerType.Interval:
				// Interval 0.5 and a first step of 1.2 fire twice, leaving nextTime at 1.5.
				while (passedTime >= nextTime)
				{
					nextTime += interval;
					OnTimer(Timer);
					if (once)
					{
						End();
						return;
					}
				}
				break;
			}
		}
		
		void OnTimer(Action<TTimerEventArg> timerEvent)
		{
			if (timerEvent != null)
			{
				timerEvent(new TTimerEventArg(passedTime));
			}
		}
		
		void End()
		{
			TTimeManager.RemoveUpdate(timeType, this._Update);
			OnTimer(TimerEnd);
		}
		
		public void Dispose()
		{
			TTimeManager.RemoveUpdate(timeType, this._Update);
			Timer = null;
			TimerEnd = null;
		}
	}
}
