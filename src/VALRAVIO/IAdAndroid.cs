/*
 * Drives an Android ad plugin through JNI objects kept in static fields. The first activate gets
 * the current activity from UnityPlayer, creates the plugin class and a controller object, then
 * activates with logging and test mode off and caching on. Later calls reuse the cached objects,
 * so the popup, wall and exit calls depend on activate having run first.
 */
using UnityEngine;

namespace VALRAVIO
{
namespace Lib
{
	namespace Android
	{
		internal class IAdAndroid : IAd
		{
			
			private static AndroidJavaObject adPlugin;
			private static AndroidJavaObject adController;
			private static AndroidJavaObject activity;

			public void activate()
			{
				if(adPlugin != null){
					adPlugin.CallStatic("activateGF", new object[]{
					    activity,    // アクティビティ
					    false,        // ログ出力の設定
					    false,        // テストモード時の広告表示
					    true          // タイトル画面/終了画面へのキャッシュ	
					});
				}else{
					// The using block releases only the UnityPlayer class handle; the activity
					// reference stays cached in the static field.
					using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
						{
							activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
							
							// プラグインのクラスを取得
							adPlugin = new AndroidJavaClass("jp.basicinc.gamefeat.android.unity.GameFeatUnityPlugin");
							adController = new AndroidJavaObject("jp.basicinc.gamefeat.android.sdk.controller.GameFeatAppController");
							
							//プラグインのメソッドを呼ぶ
							bool isLog = false;      // GameObjectに紐づいたLogの出力を設定
							bool isTestMode = false;     // GameObjectに紐づいた広告表示を設定
							bool isCaching = true;      // タイトル画面/終了画面へのキャッシュを設定
							adPlugin.CallStatic("activateGF", new object[]{
							    activity,     // アクティビティ
							    isLog,        // ログ出力の設定
							    isTestMode,   // テストモード時の広告表示
							    isCaching     // タイトル画面/終了画面へのキャッシュ	
							});
						}
				}
			}
			
			/// <summary>
			/// The starting value of -1 means the first PopupAd call always sends its probability;
			/// later calls send it only when it changes.
			/// </summary>
			private static int popupProbability = -1;
			public void PopupAd(int probability, string gameObjectName)
			{
				Debug.Log("popup ad and ");
				if(popupProbability != probability){
					adPlugin.CallStatic("setPopupProbability", new object[]{probability});
					popupProbability = probability;
				}
				adPlugin.CallStatic("loadPopupAd", new object[]{
				    activity,  // アクティビティ
				    gameObjectName     // callbackを受け取るGameObject
				});
			}
			
			public void WallAd()
			{
				// Wall ads are shown through the controller instance rather than the static plugin
				// class.
				adController.Call("show", new object[]{activity});
			}
			
			public void exitPopupAd(string gameObjectName)
			{
				adPlugin.CallStatic("loadExitPopupAd",new object[]{
					activity,
					gameObjectName
				});
			}
		}
	}
}
}
