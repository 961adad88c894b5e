/*
 * Keeps one static ad backend for the app. The first instance's Awake records its GameObject and
 * activates the Android implementation, and later instances remove themselves. The static calls do
 * nothing until that has happened, and they pass the GameObject name so that callbacks reach this
 * object.
 */
using UnityEngine;
using VALRAVIO.Lib;
using VALRAVIO.Lib.Android;


namespace VALRAVIO
{
namespace Lib
{
	internal class AdService : MonoBehaviour
	{		
		private static GameObject gameObjectStatic;
		private static IAd iad;
		
		void Awake ()
		{
			if(gameObjectStatic != null)
			{
				Destroy(this);
				return;
			}
			
			gameObjectStatic = gameObject;
			
			iad = new IAdAndroid();
			iad.activate();
		}
		
		void OnApplicationPause(bool pauseStatus)
		{
			if(iad == null){
				return;
			}
			// The backend is activated again whenever the app resumes.
			if(!pauseStatus){
				iad.activate();
			}
		}
		
		public static void PopupAd(int probability = 1)
		{
			if(iad == null){
				return;
			}
			iad.PopupAd(probability, gameObjectStatic.name);
		}
		
		public static void WallAd()
		{
			if(iad == null){
				return;
			}
			iad.WallAd();
		}
		
		public static void exitPopupAd()
		{
			if(iad == null){
				return;
			}
			iad.exitPopupAd(gameObjectStatic.name);
		}
		
//=========================================== delegate
		private void	didFinishGameFeatPopup(string msg)
		{
			// Receiving this callback quits the application.
			Application.Quit();
		}
		
	}
}
}
