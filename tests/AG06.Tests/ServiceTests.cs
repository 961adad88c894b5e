using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;
using VALRAVIO.Lib;
using Xunit;

namespace AG06.Tests
{
	public class ServiceTests
	{
		// TWWW's request, stepped frame by frame until its callback answers
		static JsonData Request(string url, Dictionary<string, object> postData)
		{
			// The flag, not reply, tells an answer apart from a timeout, because an error also
			// reaches the callback as a null reply.
			bool answered = false;
			JsonData reply = null;
			TWWW.httpRequest(url, postData, r =>
			{
				reply = r;
				answered = true;
			});
			// There are at most 500 steps of about 10 ms each, roughly five seconds, before the
			// assertion below fails the test.
			for (int i = 0; i < 500 && !answered; i++)
			{
				Engine.Step();
				Thread.Sleep(10);
			}
			Assert.True(answered);
			return reply;
		}

		static object[] Args(string call)
		{
			// Taking the last match means a repeated call returns its newest arguments. The key is
			// matched on its trailing ".name", and Last throws if no such call was recorded.
			return AndroidJavaObject.calls.Last(c => c.Key.EndsWith("." + call)).Value;
		}

		[Fact]
		public void HttpRequestHandsAFilesJsonToTheCallback()
		{
			// The Guid keeps each run's file name unique within the shared temp folder.
			string file = Path.Combine(Path.GetTempPath(), "ag06 reply " + Guid.NewGuid() + ".json");
			File.WriteAllText(file, "{\"name\":\"ice\",\"rank\":[3,1]}");

			JsonData reply = Request(new Uri(file).AbsoluteUri, null);
			// The file is deleted only after Request returns, since it is read while the engine is
			// being stepped.
			File.Delete(file);

			Assert.Equal("ice", ((IDictionary)reply)["name"].ToString());
			// "rank" is a JSON array of two numbers, so its Count is 2.
			Assert.Equal(2, ((JsonData)((IDictionary)reply)["rank"]).Count);
		}

		[Fact]
		public void HttpRequestPostsToThisMachineAndAnErrorGivesNull()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			WWW.port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + WWW.port + "/");
			server.Start();
			Task.Run(() =>
			{
				// Requests are served one at a time until Close below. Each reply echoes the
				// method, the path with its query, and the raw form body in the "got" field.
				while (server.IsListening)
				{
					HttpListenerContext c = server.GetContext();
					string form = new StreamReader(c.Request.InputStream).ReadToEnd();
					byte[] body = Encoding.UTF8.GetBytes("{\"got\":\"" + c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + form + "\"}");
					// Only /rank answers 200; other paths get a 404, which drives the error path
					// of the third request.
					c.Response.StatusCode = c.Request.Url.AbsolutePath == "/rank" ? 200 : 404;
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});

			JsonData posted = Request("http://ag06.example/rank", new Dictionary<string, object> { { "id", 1 }, { "name", "ice" } });
			JsonData got = Request("http://ag06.example/rank?id=2", null);
			JsonData missing = Request("http://ag06.example/none", null);
			server.Close();
			// The port is reset to 0 so this static setting does not carry into other tests.
			WWW.port = 0;

			// The dictionary is posted as a form body, with fields joined by "&" in insertion
			// order. A null postData makes a GET with an empty body, which is why the expected
			// string ends in a space.
			Assert.Equal("POST /rank id=1&name=ice", ((IDictionary)posted)["got"].ToString());
			Assert.Equal("GET /rank?id=2 ", ((IDictionary)got)["got"].ToString());
			// The 404 reached the callback as null.
			Assert.Null(missing);
		}

		[Fact]
		public void AdServiceCallsTheAdSdkAndQuitsWhenTheExitPopupIsDone()
		{
			// The list is cleared first because the expected sequence below is read from the whole
			// list, skipping only the leading currentActivity lookups.
			AndroidJavaObject.calls.Clear();
			AdService ads = new GameObject("ads").AddComponent<AdService>();

			AdService.PopupAd(3);
			AdService.WallAd();
			AdService.exitPopupAd();

			// The calls are expected in this order: activation, popup probability and popup load
			// for PopupAd, show for the wall ad, then the exit popup load.
			Assert.Equal(new[] { "activateGF", "setPopupProbability", "loadPopupAd", "show", "loadExitPopupAd" },
				AndroidJavaObject.calls.SkipWhile(c => c.Key.EndsWith(".currentActivity")).Select(c => c.Key.Substring(c.Key.LastIndexOf('.') + 1)));
			Assert.Equal(3, Args("setPopupProbability")[0]);
			// The second argument is the name of the receiving GameObject, the one the component
			// was created on.
			Assert.Equal("ads", Args("loadPopupAd")[1]);
			// the SDK answers the object it was given, through UnitySendMessage
			GameObject.Find((string)Args("loadExitPopupAd")[1]).SendMessage("didFinishGameFeatPopup", "closed");
			// Application.quit is a flag here, so it is reset before it can affect later tests.
			Assert.True(Application.quit);
			Application.quit = false;
			// back from a pause: activated again, out of test mode as at first
			ads.gameObject.SendMessage("OnApplicationPause", false);
			// The third argument of activateGF is the flag read here.
			Assert.False((bool)Args("activateGF")[2]);
			UnityEngine.Object.Destroy(ads.gameObject);
		}

		[Fact]
		public void PlayServiceCallbacksReachItsReceiver()
		{
			AndroidJavaObject.calls.Clear();
			// Initialize records the receiver's object and method names as arguments 3 and 4 of
			// its call.
			PlayService.Initialize();
			PlayService.SignIn();
			PlayService.SendScore("board", 120);
			object[] init = Args("initializeGooglePlayService");

			// the plug-in answers the object and method it was given, through UnitySendMessage
			string log = Given.Log(() => GameObject.Find((string)init[3]).SendMessage((string)init[4], "signed in"));

			// The receiver logs the message it was sent, followed by a newline.
			Assert.Equal("signed in\n", log);
			Assert.Single(AndroidJavaObject.calls, c => c.Key.EndsWith(".beginUserInitiatedSignIn"));
			// The score arrives as the long 120L, so the int passed to SendScore is widened before
			// the call.
			Assert.Equal(new object[] { "board", 120L }, Args("submitScore"));
		}
	}
}
