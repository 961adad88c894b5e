/*
 * Editor-only debug helpers: logging, three dumps of an object, and a caller description from the
 * stack. The dumps produce reflection text via Dumper, JSON via LitJson, and XML via
 * XmlSerializer. The Conditional attribute removes calls, with their argument evaluation, from
 * builds where UNITY_EDITOR is not defined. GetStackInfo is not conditional.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ZendaVel.TDebug
{
	/// <summary>
	/// デバッグ.
	/// </summary>
	internal class TDebug
	{
		public TDebug()
		{}
		
		/// <summary>
		/// ログの出力.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public static void Log(string msg, UnityEngine.Object context = null)
		{
			UnityEngine.Debug.Log(msg, context);
		}
		
		#region Stack
		
		/// <summary>
		/// スタック情報の取得.
		/// </summary>
		public static string GetStackInfo(int targetNumber)
		{
			// スタックフレームの取得.
			var frame  = new System.Diagnostics.StackFrame(targetNumber, true);
			// targetNumber counts frames from here: 0 is GetStackInfo itself and 1 is its caller.
			// The line number is 0 when no debug symbols are available.
			string className  = frame.GetMethod().DeclaringType.Name;
			string methodName = frame.GetMethod().Name;
			string lineNumber = frame.GetFileLineNumber().ToString();
			
			// ClassName (MethodName : LineNumber)
			return string.Format("{0} ({1} : {2})", className, methodName, lineNumber);
		}
		
		#endregion
		
		/// <summary>
		/// var_dump.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public static void var_dump(object obj, UnityEngine.Object context = null, int maxRecursion = 5)
		{
			var dumper = new Dumper();
			
			dumper.maxRecursion = maxRecursion;
			UnityEngine.Debug.Log(dumper.var_export(obj), context);
		}
		
		[Conditional("UNITY_EDITOR")]
		public static void var_dump_json(object obj, UnityEngine.Object context = null)
		{
			UnityEngine.Debug.Log(LitJson.JsonMapper.ToJson(obj), context);
		}
		
		[Conditional("UNITY_EDITOR")]
		public static void var_dump_xml<T>(T obj, UnityEngine.Object context = null)
		{
			// xmlのシリアライズ.
			using(var sr = new StringWriter())
			{
				// XmlSerializer needs a public type with a parameterless constructor and throws
				// otherwise.
				var serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(sr, obj);
				UnityEngine.Debug.Log(sr.ToString(), context);
			}
		}
	}
}
