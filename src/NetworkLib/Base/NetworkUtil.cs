/*
 * Converts RPC arguments to bytes and back, and checks argument types against a method signature.
 * parametersToByteArray writes the count, then a type-code byte and the value for each argument.
 * byteArrayToParameters reads the same layout and returns both the values and their runtime types.
 * doExecRPC passes those types to CheckTypeMatch for each candidate method.
 */
using System.Diagnostics;
using UnityEngine;
using System.Reflection;
using System;

namespace NetworkLib.Base
{
	class NetworkUtil
	{
		const string LABEL = "[NetworkMethodChace]";
		const string DEBUGKEY = "Network";
		
		public static byte[] parametersToByteArray(object[] parameters)
		{
			MyByteStream ms = new MyByteStream();
			int len = parameters.Length;
			ms.Serialize(ref len);
			for(int i = 0; i < len; i ++)
			{
				object param = parameters[i];
				// null goes as a null string, which the receiver reads back as null
				System.Type type = param == null ? typeof(string) : param.GetType();
				// Types that are not listed below keep the boolT code.
				RPCparamType pt = RPCparamType.boolT;
				if(type == typeof(bool))
				{
					pt = RPCparamType.boolT;
				}
				else if(type == typeof(byte))
				{
					pt = RPCparamType.byteT;
				}
				else if(type == typeof(char))
				{
					pt = RPCparamType.charT;
				}
				else if(type == typeof(short))
				{
					pt = RPCparamType.shortT;
				}
				else if(type == typeof(int))
				{
					pt = RPCparamType.intT;
				}
				else if(type == typeof(float))
				{
					pt = RPCparamType.floatT;
				}
				else if(type == typeof(double))
				{
					pt = RPCparamType.doubleT;
				}
				else if(type == typeof(Quaternion))
				{
					pt = RPCparamType.QuaternionT;
				}
				else if(type == typeof(Vector2))
				{
					pt = RPCparamType.Vector2T;
				}
				else if(type == typeof(Vector3))
				{
					pt = RPCparamType.Vector3T;
				}
				else if(type == typeof(string))
				{
					pt = RPCparamType.stringT;
				}
				else if(param is NetworkLib.INetworkPlayer)
				{
					pt = RPCparamType.MyNetworkPlayerT;
				}
				else if(type == typeof(byte[]))
				{
					pt = RPCparamType.byteArrayT;
				}
				else if(type == typeof(NetworkLib.MyByteStream))
				{
					pt = RPCparamType.MyByteStreamT;
				}
				else if(type == typeof(NetworkLib.MyNetworkViewID))
				{
					pt = RPCparamType.MyNetworkViewIDT;
				}
				byte b = (byte)pt;
				ms.Serialize(ref b);
				ms.Serialize(ref param, pt);
			}
			return ms.ToArray();
		}
		public static object[] byteArrayToParameters(byte[] msg, MyNetwork network)
		{
			MyByteStream ms = new MyByteStream(msg, network);
			int len = 0;
			ms.Serialize(ref len);
			object[] parameters = new object[len];
			// With zero arguments, the types stay the shared empty array, and the result is an
			// empty value array paired with an empty type array.
			System.Type[] types = System.Type.EmptyTypes;
			if(len > 0)
			{
				types = new System.Type[len];
				for(int i = 0; i < len; i ++)
				{
					object param = parameters[i];
					byte b = 0;
					ms.Serialize(ref b);
					ms.Serialize(ref param, (RPCparamType)b);
					parameters[i] = param;
					if(param == null)
					{
						types[i] = null;
					}
					else
					{
						System.Type type = param.GetType();
						// Player arguments report INetworkPlayer as their type, so they match RPC
						// parameters declared with the interface whatever concrete class was read.
						if(b == (byte)RPCparamType.MyNetworkPlayerT)
						{
							type = typeof(INetworkPlayer);
						}
						types[i] = type;
					}
				}
			}
			// Returns a two-element array: index 0 is the object[] of values and index 1 is the
			// Type[].
			return new object[]{parameters, types};
		}
		public static bool CheckTypeMatch(ParameterInfo[] parameters, System.Type[] types)
		{
			// Fails when there are fewer parameters than arguments, or when the first extra
			// parameter is not INetworkMessageInfo. For example, parameters (float, float,
			// INetworkMessageInfo) against types [float, float] pass this check.
			if(parameters.Length < types.Length || (parameters.Length > types.Length && parameters[types.Length].ParameterType != typeof(INetworkMessageInfo)))
			{
				return false;
			}
			int i = 0;
			foreach(System.Type type in types)
			{
				// A null type, which comes from a null argument, passes for any parameter.
				if(type != null && !parameters[i].ParameterType.IsAssignableFrom(type))
				{
					return false;
				}
				i ++;
			}
			return true;
		}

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
