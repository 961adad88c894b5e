/*
 * Holds a process-wide map from component type to its MyRPC-marked methods.
 * BaseNetworking.doExecRPC fills it lazily, and nothing here ever empties it. The map is static
 * and has no locking.
 */
using System.Diagnostics;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace NetworkLib.Base
{
	/// <summary>
	/// Network method cache.
	/// </summary>
	static class NetworkMethodCache
	{
		const string LABEL = "[NetworkMethodChace]";
		const string DEBUGKEY = "Network";
		
		#region methodCache
		internal static Dictionary<System.Type, List<MethodInfo>> monoRPCMethodsList = new Dictionary<System.Type, List<MethodInfo>>();
		#endregion methodCache
		#region debug
		[Conditional("UNITY_EDITOR")] static void Error(object msg)
		{
		}
		[Conditional("UNITY_EDITOR")] static void Trace(object msg, bool addLine = true, bool dispConsole = true)
		{
		}
		#endregion
	}
}
