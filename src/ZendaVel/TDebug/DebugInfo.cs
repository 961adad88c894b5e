/*
 * Draws an on-screen debug label with the current frame rate and any keyed messages. The messages
 * live in a static dictionary, so any code can add, replace or clear them through the static
 * methods without a reference to the component. Every instance shows the same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZendaVel.TDebug
{
	/// <summary>
	/// 開発者用デバッグ情報を表示する .
	/// </summary>
	internal class DebugInfo : MonoBehaviour
	{
		FPSCounter fpsCounter;
		int fps;
		static Dictionary<string, string> msgList = new Dictionary<string, string>();
		
		void Awake()
		{
			fpsCounter = new FPSCounter(FPSCounter.DeltaType.Unity);
		}
		
		void Update()
		{
			this.fps = (int)fpsCounter.GetFPS();
		}
		
		void OnGUI()
		{
			var msg = "FPS : " + fps;
			
			foreach (var value in msgList)
			{
				// Each entry shows as a blank line, then [key], then its text.
				msg += string.Format("\n\n[{0}]\n{1}", value.Key, value.Value);
			}
			
			GUI.Label(new Rect(0, 0, 200, 200), msg);
		}
		
		/// <summary>
		/// メッセージの追加.
		/// </summary>
		public static void AddMessage(string key, string msg)
		{
			if (msgList.ContainsKey(key))
			{
				// An existing key collects lines, so adding "a" and then "b" under one key shows
				// "a\nb".
				msgList[key] += "\n"+ msg;
			}
			else
			{
				msgList.Add(key, msg);
			}
		}
		
		/// <summary>
		/// メッセージの変更.
		/// 被った場合は新しく追加する.
		/// </summary>
		public static void ChangeMessage(string key, string msg)
		{
			if (msgList.ContainsKey(key))
			{
				msgList[key] = msg;
			}
			else
			{
				msgList.Add(key, msg);
			}
		}
		
		/// <summary>
		/// キーのメッセージをクリアする.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		public static void ClearMessage(string key)
		{
			msgList.Remove(key);
		}
		
		/// <summary>
		/// 全てのメッセージをクリアする.
		/// </summary>
		public static void ClearAllMessage()
		{
			msgList.Clear();
		}
	}
}
