// Stand-in for Unity's WWW and WWWForm. A file:// address is read from the disk; any other
// address is requested with HttpClient (a GET, or a POST of the form's fields), but always on
// this machine: the host is replaced by the loopback 127.0.0.1, and the port by WWW.port when
// the host sets it (a setting, not Unity's API; 0 keeps the address's own port).
// Like Unity's, a WWW is yielded by a coroutine, which waits until the request is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	public class WWW : IEnumerator, IDisposable
	{
		// the loopback port every http address goes to (0: the address's own port)
		public static int port;

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
		readonly Task<string> request;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			request = Load(url, form);
		}

		static async Task<string> Load(string url, WWWForm form)
		{
			Uri uri = new Uri(url);
			if (uri.IsFile)
			{
				return await File.ReadAllTextAsync(uri.LocalPath).ConfigureAwait(false);
			}
			UriBuilder local = new UriBuilder(uri) { Host = IPAddress.Loopback.ToString() };
			if (port != 0)
			{
				local.Port = port;
			}
			using (HttpResponseMessage reply = form == null ? await client.GetAsync(local.Uri).ConfigureAwait(false)
				: await client.PostAsync(local.Uri, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false))
			{
				reply.EnsureSuccessStatusCode();
				return await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
			}
		}

		public string error { get { return request.IsFaulted ? request.Exception.InnerException.Message : null; } }

		public string text { get { return request.IsCompletedSuccessfully ? request.Result : string.Empty; } }

		// nothing native is held here: the request is left to finish on its own
		public void Dispose()
		{
		}

		// the coroutine that yields it waits while the request runs
		object IEnumerator.Current { get { return null; } }

		bool IEnumerator.MoveNext()
		{
			return !request.IsCompleted;
		}

		void IEnumerator.Reset()
		{
		}
	}
}
