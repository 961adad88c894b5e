/*
 * Checks TDebug's dumps and the call-site text, DebugInfo's on-screen FPS and messages, and
 * TestComponent's timing log. The output is read through Given.Log or GUI.texts. Dumped is the
 * sample object for these dumps and for the data tests, which save values that differ from its
 * defaults.
 */
using System.Diagnostics;
using UnityEngine;
using Xunit;
using ZendaVel.TDebug;

namespace AG06.Tests
{
	public class Dumped
	{
		public class Part
		{
			public float x = 1.5f;
		}

		public string name = "ice";
		public int[] values = { 4, 5 };
		public Part part = new Part();
		/// <summary>
		/// Left null so each dump shows how it writes a null.
		/// </summary>
		public string empty;
	}

	public class ZendaVelDebugTests
	{
		[Fact]
		public void TDebugDumpsObjectsAndTellsWhereItIsCalled()
		{
			string log = Given.Log(() =>
			{
				TDebug.var_dump(new Dumped(), null, 2);
				TDebug.var_dump_xml(new Dumped());
				TDebug.var_dump_json(new Dumped());
				TDebug.Log("logged");
			});
			// Both calls sit on one line, so this frame's line number is the line GetStackInfo
			// reports.
			string where = TDebug.GetStackInfo(1); int line = new StackFrame(0, true).GetFileLineNumber();

			// The plain dump writes name = value pairs and prefixes nested entries with "|...". An
			// array gets its Length before its items, and a blank line separates the dump from the
			// XML.
			Assert.StartsWith("name = \"ice\"\n|...Length = 3\nvalues = System.Int32[]\n|...values[0] = 4\n|...values[1] = 5\n"
				+ "part = AG06.Tests.Dumped+Part\n|...x = 1.5\nempty = null\n\n<?xml", log);
			Assert.Contains("  <values>\n    <int>4</int>\n    <int>5</int>\n  </values>\n  <part>\n    <x>1.5</x>\n  </part>\n</Dumped>\n{\"name\":\"ice\",\"values\":[4,5],\"part\":{\"x\":1.5},\"empty\":null}\nlogged\n", log);
			Assert.Equal("ZendaVelDebugTests (TDebugDumpsObjectsAndTellsWhereItIsCalled : " + line + ")", where);
		}

		[Fact]
		public void DebugInfoShowsTheFpsAndTheMessagesAddedBeforeIt()
		{
			DebugInfo.ClearAllMessage();
			DebugInfo.AddMessage("skill", "fire");
			DebugInfo.AddMessage("skill", "ice");
			DebugInfo.ChangeMessage("hp", "10");
			// ChangeMessage replaces the value, so hp shows only 9; AddMessage appends, so skill
			// lists both values.
			DebugInfo.ChangeMessage("hp", "9");
			DebugInfo info = new GameObject("debug info").AddComponent<DebugInfo>();
			VALRAVIO.Lib.FPSCounter counter = new VALRAVIO.Lib.FPSCounter(VALRAVIO.Lib.FPSCounter.DeltaType.Unity);
			double fps = 0;
			for (int i = 0; i < 12; i++)
			{
				Engine.Step();
				fps = counter.GetFPS();
			}

			// The expected 50 fits steps of 0.02 s.
			Assert.Equal(new[] { "FPS : 50\n\n[skill]\nfire\nice\n\n[hp]\n9" }, GUI.texts);
			Assert.Equal(50, (int)fps);

			// both average the last ten frames: five at half speed, then five more
			DebugInfo.ClearMessage("skill");
			Time.timeScale = 0.5f;
			string[] shown = new string[2];
			int[] counted = new int[2];
			for (int i = 0; i < 10; i++)
			{
				Engine.Step();
				// i / 5 keeps the last reading of the first five steps in slot 0 and of the last
				// five in slot 1.
				counted[i / 5] = (int)counter.GetFPS();
				shown[i / 5] = GUI.texts[0];
			}
			Time.timeScale = 1f;

			// Half time scale halves each delta to 0.01 s. Five steps at 0.02 and five at 0.01
			// average 0.015 s, about 66 FPS, and ten at 0.01 give 100.
			Assert.Equal(new[] { "FPS : 66\n\n[hp]\n9", "FPS : 100\n\n[hp]\n9" }, shown);
			Assert.Equal(new[] { 66, 100 }, counted);
			Object.Destroy(info.gameObject);
			DebugInfo.ClearAllMessage();
		}

		[Fact]
		public void TestComponentLogsItsComparisonsWhenItStarts()
		{
			TestComponent test = new GameObject("test").AddComponent<TestComponent>();

			string log = Given.Log(Engine.Step);

			// Only the two timing lines are expected, each with any number of milliseconds.
			Assert.Matches("^foreach: [0-9]+ ms\nfind: [0-9]+ ms\n$", log);
			Object.Destroy(test.gameObject);
		}
	}
}
