// Stand-in for Unity's bridge to Android's Java (AndroidJavaObject, AndroidJavaClass), through which
// the game reaches the ad SDK and its Play Games plug-in. There is no Java here: each call is
// recorded in AndroidJavaObject.calls (not Unity's API), shows nothing and answers with the default
// of its type; a Java object comes back as an AndroidJavaObject named after the member, which
// records in turn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// every call through the bridge, in order: "class.member" and its arguments
		public static readonly List<KeyValuePair<string, object[]>> calls = new List<KeyValuePair<string, object[]>>();

		readonly string className;

		public AndroidJavaObject(string className)
		{
			this.className = className;
		}

		T Answer<T>(string member, object[] args)
		{
			calls.Add(new KeyValuePair<string, object[]>(className + "." + member, args));
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + member) : default(T);
		}

		public void Call(string methodName, params object[] args)
		{
			Answer<object>(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>(methodName, args);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Answer<object>(methodName, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>(fieldName, new object[0]);
		}

		/// <summary>
		/// Dispose releases nothing here. In Unity it frees the Java object's reference.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
