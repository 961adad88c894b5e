/*
 * Keeps a static list of tweens and timers that Update advances by the frame time. Each entry
 * waits out its delay, turns the elapsed time into a 0..1 rate, writes the value to the target's
 * alpha or y and passes the rate to update. It is dropped and completes once the rate reaches 1;
 * Reset drops every entry without calling complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using X2D.Display;

namespace X2D.Animation
{
	/// <summary>
	/// 完了時に CompleteFunc へ渡す引数
	/// </summary>
	public class CompleteFuncArg
	{
	}

	/// <summary>
	/// GUIObj の値を時間で変える。GUIController が毎フレーム進める (Time.deltaTime)
	/// </summary>
	public static class DTweener
	{
		public enum Types
		{
			Alpha, Y, Timer
		}

		public delegate void CompleteFunc(CompleteFuncArg arg);

		private class Tween
		{
			public GUIObj target;
			public float delay, duration, from, to, time;
			public Types type;
			public CompleteFunc complete;
			public Action<float> update;
		}

		private static readonly List<Tween> tweens = new List<Tween>();

		/// <summary>
		/// delay 秒待ってから duration 秒で target の値を from から to へ変え、終わったら complete を呼ぶ
		/// </summary>
		public static void AddTween(GUIObj target, float delay, float duration, float from, float to, Types type, CompleteFunc complete = null)
		{
			tweens.Add(new Tween { target = target, delay = delay, duration = duration, from = from, to = to, type = type, complete = complete });
		}

		/// <summary>
		/// duration 秒の間、毎フレーム update に進み具合 (0..1) を渡す
		/// </summary>
		public static void AddTimer(float duration, Action<float> update)
		{
			AddTimer(0, duration, update);
		}

		public static void AddTimer(float delay, float duration, Action<float> update)
		{
			tweens.Add(new Tween { delay = delay, duration = duration, type = Types.Timer, update = update });
		}

		public static void Reset()
		{
			tweens.Clear();
		}

		internal static void Update(float deltaTime)
		{
			// Loops over a snapshot so callbacks may add or remove entries; entries removed
			// earlier in this pass, for example by Reset, are skipped.
			foreach (Tween t in tweens.ToArray())
			{
				if (!tweens.Contains(t))
				{
					continue;
				}
				t.time += deltaTime;
				if (t.time < t.delay)
				{
					continue;
				}
				// Delay 0.5, duration 1 and time 1.0 give rate 0.5, so from 0 to 10 yields 5; a
				// zero duration finishes on the first frame past the delay.
				float rate = t.duration > 0 ? Mathf.Clamp01((t.time - t.delay) / t.duration) : 1;
				float value = t.from + (t.to - t.from) * rate;
				switch (t.type)
				{
					case Types.Alpha:
						t.target.Color.a = value;
						break;
					case Types.Y:
						t.target.Rect.y = value;
						break;
				}
				if (t.update != null)
				{
					t.update(rate);
				}
				if (rate >= 1)
				{
					// The entry is removed before complete runs, so complete can start a new tween
					// on the same target.
					tweens.Remove(t);
					if (t.complete != null)
					{
						t.complete(new CompleteFuncArg());
					}
				}
			}
		}
	}
}
