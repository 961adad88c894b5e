/*
 * Sends HTTP requests through Unity's WWW and passes the parsed JSON reply to a callback. A hidden
 * singleton component, created on first use by Initialize, exists only to run the request
 * coroutines. httpRequest builds the request and starts request, which waits for the download,
 * parses the body with LitJson and calls back. Destroying that object runs Dispose, which clears
 * the static reference so the next Initialize builds a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace VALRAVIO.Lib
{
	/// <summary>
	/// マネージャークラス.
	/// </summary>
	internal class TWWW : MonoBehaviour
	{
		public TWWW()
		{}
		
		static TWWW manager;
		
		/// <summary>
		/// Later calls return early while the static manager is still set, so every request shares
		/// one host object.
		/// </summary>
		public static void Initialize()
		{
			if (manager != null)
			{
				return;
			}
			var gameObject = new GameObject("mangaer");
			manager = gameObject.AddComponent<TWWW>();
		}
		
		/// <summary>
		/// HTTPリクエスト.
		/// </summary>
		public static void httpRequest(string url, Dictionary<string, object> postData, Action<JsonData> callback)
		{
			Initialize();
			WWWForm form = new WWWForm();
			// A non-empty postData is sent as a POST form, and null or empty data sends a GET.
			// Only string and int values become fields and the rest are skipped, so
			// {"id":1,"tag":true} posts only id=1.
			if (postData != null && postData.Count > 0)
			{
				foreach (var data in postData)
				{
					if (data.Value is string)
					{
						form.AddField(data.Key, (string)data.Value);
					}
					else if (data.Value is int)
					{
						form.AddField(data.Key, (int)data.Value);
					}
				}
				
				WWW www = new WWW(url, form);
				manager.StartCoroutine(request(www, callback));
			}
			// postDataがなかったらgetにしようかと.
			else
			{
				WWW www = new WWW(url);
				manager.StartCoroutine(request(www, callback));
			}
		}
		
		/// <summary>
		/// HTTP通信.
		/// </summary>
		static IEnumerator request(WWW www, Action<JsonData> callback)
		{
			// Yielding the WWW suspends the coroutine until the download finishes or fails.
			yield return www;
			
			Debug.Log(www.error);
			
			// success
			if(www.error == null){
				// On success the body is parsed before the callback runs. Text that is not JSON
				// makes ToObject throw here, which ends the coroutine before the callback or
				// Dispose.
				JsonData response = JsonMapper.ToObject(www.text);
				
				if (callback != null)
				{
					// コールバックは外側に任せる.
					callback.Invoke(response);
				}
			}else{
				// faild
				if (callback != null)
				{
					// A failed request reaches the callback as null, so callers check for null
					// before reading the response.
					callback.Invoke(null);
				}
			}
			www.Dispose();
		}
		
		static IEnumerator test()
		{
			string url = string.Empty;
			
			WWWForm form = new WWWForm();
			form.AddField("id", 1);
			
			WWW www = new WWW(url, form);
			
			yield return www;
			
			
			JsonData data = JsonMapper.ToObject(www.text);
			if(data.IsObject)
			{
				
				
				foreach (DictionaryEntry pair in (IDictionary)data)
				{
					Debug.Log(pair.Key);
					Debug.Log(pair.Value);
					
					Debug.Log(pair.Key.GetType().Name);
					Debug.Log(pair.Value.GetType().Name);
				}
			}
			
			string json = JsonMapper.ToJson(data);
			
			Debug.Log (json);
			
			
			var data1 = new List<int>();
			data1.Add(1);data1.Add(2);data1.Add(3);
			json = JsonMapper.ToJson(data1);
			
			Debug.Log (json);
			
			data = JsonMapper.ToObject(json);
			if(data.IsArray)
			{
				Debug.Log(data);
				for (int i = 0; i < data.Count; i++)
				{
					object o =  data[i];
					
					Debug.Log(o);
				}	
			}
			var data2 = new Dictionary<string, int>();
			data2.Add("1", 1);data2.Add("2", 2);
			json = JsonMapper.ToJson(data2);
			
			Debug.Log (json);
			
			data = JsonMapper.ToObject(json);
			Debug.Log(data[49]);
		}
		
		
		
		void OnDestroy()
		{
			Dispose();
		}
		
		#region IDisposable
		
		private bool disposed = false;
		
		public virtual void Dispose()
		{
			if (disposed)
			{
				return;
			}
			
			Dispose(true);
			disposed = true;
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			
			if (disposing)
			{
				if(manager != null){
					GameObject.Destroy(manager);
				}
					
				manager = null;
			}
		}
		
		#endregion
	}
	
}
