/*
 * Computes frames per second as the inverse of the average frame time over the last avgNum frames.
 * The frame time comes from Unity's Time.deltaTime or from Environment.TickCount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZendaVel.TDebug
{
	/// <summary>
	/// FPS計算クラス.
	/// </summary>
	internal class FPSCounter
	{
		public enum DeltaType
		{
			System,
			Unity
		}
		
		int avgNum = 10;
		Queue<double> timeIntervalList;
		double CommonSum;
		
		DeltaType type;
		int oldTime;
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public FPSCounter(DeltaType type)
		{
			this.type = type;
			
			if (type == DeltaType.System)
			{
				oldTime = System.Environment.TickCount;
			}
			
			// The queue holds the previous avgNum-1 frame times, starting as zeros, and CommonSum
			// is their sum.
			timeIntervalList = new Queue<double>(avgNum - 1);
			for(int i=0; i<avgNum-1; i++)
			{
				timeIntervalList.Enqueue(0);
			}
		}
		
		/// <summary>
		/// FPSを取得します.
		/// </summary>
		public double GetFPS()
		{
			//フレーム間の経過時間を算出
			double dt = CalcDeltaTime();
			
			// A zero delta returns 0 and leaves the stored average unchanged.
			if (dt == 0)
			{
				return 0;
			}
			//qフレーム間経過時間算出
			return UpdateFPS(dt);
		}
		
		/// <summary>
		/// FPSを更新します.
		/// </summary>
		private double UpdateFPS(double deltaTime)
		{
			double popdt = timeIntervalList.Dequeue();
			//今回の経過時間を保存
			timeIntervalList.Enqueue(deltaTime);
			// Averages the nine stored deltas plus this one. Steady 0.02 s frames give 0.2/10 =
			// 0.02, which is 50 FPS, but the first call averages against zeros and reads 500.
			double ret = 0;
			
			//FPS算出
			double avg = (CommonSum + deltaTime) / avgNum;
			
			if (avg != 0)
			{
				ret = 1 / avg;
			}
			//1秒前の経過時間を減算し、今回の経過時間を加算
			CommonSum += deltaTime - popdt;
			
			return ret;
		}
		
		// フレーム間経過時間算出
		double CalcDeltaTime()
		{
			double dt = 0.0d;
			
			switch (type)
			{
			case DeltaType.Unity:
				//DeltaTimeはUnityが計算してくれている
				dt = Time.deltaTime;
				break;
			case DeltaType.System:
				//DeltaTimeは自分で計算する
				dt = (System.Environment.TickCount - oldTime) / (double)1000;
				oldTime = System.Environment.TickCount;
				break;
			}
			
			return dt;
		}
	}
}
