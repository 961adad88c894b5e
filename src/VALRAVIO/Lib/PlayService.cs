/*
 * Bridges Unity to an Android Java plugin for Google Play sign-in and leaderboards. Initialize
 * attaches this component to a persistent manager object, then asks the plugin activity for a
 * helper and a leaderboard interface and keeps both as static Java references. The other static
 * methods call into those references, and Clean disposes of them. The plugin receives the manager
 * object's name and the method name CallBack as its reply target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALRAVIO.Lib
{
    /// <summary>
    /// Google Play Service関連
    /// </summary>
    class PlayService : MonoBehaviour
    {

        /// <summary>
        /// クライアント：なし
        /// </summary>
        public const int CLIENT_NONE = 0;

        /// <summary>
        /// クライアント：ゲームサービス
        /// </summary>
        public const int CLIENT_GAMES = 1;

        /// <summary>
        /// クライアント：プラス
        /// </summary>
        public const int CLIENT_PLUS = 2;

        /// <summary>
        /// クライアント：アプリステート
        /// </summary>
        public const int CLIENT_APPSTATE = 4;

        /// <summary>
        /// クライアント：全て
        /// </summary>
        public const int CLIENT_ALL = 7;

        //================================================
        // コールバック
        //================================================
        /// <summary>
        /// サインイン失敗コールバック関数名
        /// </summary>
        private const string OnSignInFailedCallBack = "OnSignInFailed";

        /// <summary>
        /// サインイン成功コールバック関数名
        /// </summary>
        private const string OnSignInCallBack = "OnSignIn";

        /// <summary>
        /// 機能集約クラス
        /// </summary>
        private static AndroidJavaObject mHelper;

        /// <summary>
        /// リーダーボード機能クラス
        /// </summary>
        private static AndroidJavaObject leaderboards;

        /// <summary>
        /// Initialize uses this both to look up the manager object and as the object name it passes
        /// to the plugin.
        /// </summary>
        public static string MangaerName = "Plugin";
        //================================================
        // コールバック用オブジェクト関連
        //================================================
        /// <summary>
        /// コールバック呼び出し用オブジェクト
        /// </summary>
        private static GameObject callbackObject;

        /// <summary>
        /// コールバック用関数名マップ
        /// </summary>
        private static Dictionary<string, int> fn;

        /// <summary>
        /// サインインに成功した場合
        /// </summary>
        public event System.Action OnSignIn;

        /// <summary>
        /// サインインが失敗した場合
        /// </summary>
        public event System.Action OnSignInFailed;

        //================================================
        // ライフサイクル関連
        //================================================
        /// <summary>
        /// Google Play Service初期化
        /// </summary>
        /// <param name="autoSignInMax">最大自動ログイン試行回数</param>
        /// <param name="requestedClients">要求クライアント</param>
        public static void Initialize(int autoSignInMax = 0,
                int requestedClients = PlayService.CLIENT_GAMES,
                bool debug = false)
        {
            // The component is added only on the first call, so calling Initialize again, even
            // after Clean, does not stack components.
            if (callbackObject == null)
            {
                callbackObject = ZendaVel.Manager.TManager.getManagerObject(MangaerName);
                callbackObject.AddComponent<PlayService>();
                DontDestroyOnLoad(callbackObject); //シーンの切り替わりで壊されないようにする
            }


            // The Java references are created once; after Clean they are null, and the next
            // Initialize rebuilds them.
            if (mHelper != null) { return; }

            // The using blocks release only the class and activity references; mHelper and
            // leaderboards stay alive until Clean.
            using (AndroidJavaClass jc = new AndroidJavaClass("jp.ash.unityplugin.UnityPluginActivity"))
            {
                using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    // requestedClients combines the CLIENT_ bits, for example CLIENT_GAMES |
                    // CLIENT_PLUS = 3, and CLIENT_ALL = 1 | 2 | 4; "CallBack" matches the public
                    // method below on the component added to the manager object.
                    mHelper = activity.Call<AndroidJavaObject>("initializeGooglePlayService", autoSignInMax, requestedClients, debug, MangaerName, "CallBack");
                    leaderboards = activity.Call<AndroidJavaObject>("getLeaderBoardInterface");
                }
            }

        }

        public static void Clean()
        {
            // Must follow Initialize; callbackObject and its component stay in place.
            mHelper.Dispose();
            leaderboards.Dispose();

            mHelper = null;
            leaderboards = null;
        }

        //================================================
        // Public関連
        //================================================
        /// <summary>
        /// ログインを行う.
        /// </summary>
        public static void SignIn()
        {
            // Requires Initialize to have run, and the sign-in result is not returned here.
            mHelper.Call("beginUserInitiatedSignIn");
        }

        /// <summary>
        /// ログアウトする
        /// </summary>
        public static void SignOut()
        {
            mHelper.Call("signOut");
        }

        /// <summary>
        /// リーダーボードを表示
        /// </summary>
        public static void ShowLeaderborad()
        {
            leaderboards.Call("getAllLeaderboardsIntent");
        }

        /// <summary>
        /// スコアの送信
        /// </summary>
        /// <param name="boardId">リーダーボードID</param>
        /// <param name="score">スコア</param>
        public static void SendScore(string boardId, long score)
        {
            // score is passed as a Java long.
            leaderboards.Call("submitScore", boardId, score);

        }

        /// <summary>
        /// Plugin側からのコールバック用関数
        /// </summary>
        /// <param name="msg"></param>
        public void CallBack(string msg)
        {
            // Each message is written to the Unity log; the switch has only a default case, so no
            // message leads to any further action.
            Debug.Log(msg);

            switch (msg)
            {
                default:
                    break;
            }
        }
    }
}
