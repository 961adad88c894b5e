/*
 * Steps the engine a fixed number of times and checks the order in which three logic-time timers
 * (repeating, two-lap and one-shot) raise Timer and TimerEnd, recorded as strings in one shared
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZendaVel.TTime;

namespace AG06.Tests
{
	public class ZendaVelTests
	{
		[Fact]
		public void TimersFireAsTheFrameLoopSteps()
		{
			List<string> fired = new List<string>();
			TTimer interval = new TTimer(0.045f, false, TimeType.LogicTime);
			interval.Timer += arg => fired.Add("interval " + arg.passedTime.ToString("0.00"));
			// The expected list shows one Timer call per lap threshold (0.03, 0.07), followed by
			// TimerEnd after the last lap.
			TTimer lap = new TTimer(new[] { 0.03f, 0.07f }, TimerType.Lap, TimeType.LogicTime);
			lap.Timer += arg => fired.Add("lap " + arg.passedTime.ToString("0.00"));
			lap.TimerEnd += arg => fired.Add("end");
			// With true, the timer fires once and then ends, whereas the interval timer, created
			// with false, keeps repeating.
			TTimer once = new TTimer(0.05f, true, TimeType.LogicTime);
			once.Timer += arg => fired.Add("once");
			once.TimerEnd += arg => fired.Add("once end");

			for (int i = 0; i < 8; i++)
			{
				Engine.Step();
			}
			interval.Dispose();

			// passedTime is rounded to two decimals, so these values depend on the time step each
			// Engine.Step advances.
			Assert.Equal(new[] { "lap 0.04", "interval 0.06", "once", "once end", "lap 0.08", "end", "interval 0.10", "interval 0.14" }, fired);
		}
	}
}
