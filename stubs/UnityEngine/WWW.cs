// Stand-in for Unity's WWW and WWWForm, only as far as TWWW compiles: nothing is sent, so
// every request ends with an error.
namespace UnityEngine
{
	public class WWWForm
	{
		public void AddField(string fieldName, string value)
		{
		}

		public void AddField(string fieldName, int i)
		{
		}
	}

	public class WWW
	{
		public WWW(string url)
		{
		}

		public WWW(string url, WWWForm form)
		{
		}

		public string error { get { return "not sent: no network in this stand-in"; } }

		public string text { get { return null; } }
	}
}
