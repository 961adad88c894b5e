/*
 * Static access point for game tables and services. Each data table is read from Resources on
 * first access and kept in a static field. The sound controller is created on demand and kept
 * across scene loads, and purchase calls go straight to BillingPlugin. Purchase records live in
 * PlayerData.purchase, keyed by SKU with the buying account as the value; SetPurchase adds or
 * removes one entry and CheckAccountPurchase prunes entries by account.
 */
using System.Collections;
using System.Collections.Generic;
using Billing;
using Lib;
using Lib.Sound;
using LitJson;
using UnityEngine;
using VALRAVIO.Data;
using VALRAVIO.Stage;

namespace VALRAVIO
{
    /// <summary>
    /// AG06 のマスタデータ (Resources/data)、サウンド、課金
    /// </summary>
    public static class AG06Lib
    {
        // レベルごとの強さの倍率
        public static float[] GrowArray = { 1f, 1f, 1.1f, 1.2f, 1.35f, 1.5f, 1.7f, 1.9f, 2.1f, 2.4f, 2.7f };

        // 連続で当たったときのダメージの倍率 [連続数 0..10]
        public static float[] ComboHitArray = { 1f, 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.45f, 0.4f, 0.35f, 0.3f };

        // 弾のスクリプト [scriptid]
        public static string[] BulletScript = { "projectile", "missile", "bomb", "trail", "trans", "ripple", "prjself", "prjrand", "projectile2" };

        //─── サウンド ───
        private static SoundController _sound;

        /// <summary>
        /// Created lazily as a new GameObject marked DontDestroyOnLoad, so one controller survives
        /// scene changes; if that object is destroyed anyway, Unity's null check makes the next
        /// access create another.
        /// </summary>
        public static SoundController sound
        {
            get
            {
                if (_sound == null)
                {
                    GameObject go = new GameObject("SoundController");
                    Object.DontDestroyOnLoad(go);
                    _sound = go.AddComponent<SoundController>();
                }
                return _sound;
            }
        }

        //─── マスタデータ ───
        private static Dictionary<string, StageDefine> _stageDB = new Dictionary<string, StageDefine>();
        private static Dictionary<string, EnemyData> _EnemyDB;
        private static Dictionary<int, ModelData> _modelDB;
        private static Dictionary<int, Dictionary<string, int>> bulletDB;

        public static Dictionary<string, StageDefine> stageDB
        {
            get
            {
                // An empty dictionary counts as not loaded, so after StageClear the next access
                // re-reads the file against the player's current character order.
                if (_stageDB.Count == 0)
                {
                    StageInit();
                }
                return _stageDB;
            }
        }

        /// <summary>
        /// ステージ定義を読む (order: の敵は今のプレイヤーのキャラ順で決まる)
        /// </summary>
        public static void StageInit()
        {
            // Entries are overwritten by key and none are removed, so calling this without
            // StageClear keeps stages that are no longer in the file.
            foreach (DictionaryEntry de in Hash.loadHashResource("data/stageDef"))
            {
                _stageDB[(string)de.Key] = StageDefine.read((string)de.Key, (Hash)de.Value);
            }
        }

        public static void StageClear()
        {
            _stageDB.Clear();
        }

        public static Dictionary<string, EnemyData> EnemyDB
        {
            get
            {
                // Built once on first access and never reloaded; each top-level key is passed to
                // EnemyData.read along with its value.
                if (_EnemyDB == null)
                {
                    _EnemyDB = new Dictionary<string, EnemyData>();
                    foreach (DictionaryEntry de in Hash.loadHashResource("data/enemy"))
                    {
                        _EnemyDB[(string)de.Key] = EnemyData.read((Hash)de.Value, (string)de.Key);
                    }
                }
                return _EnemyDB;
            }
        }

        public static Dictionary<int, ModelData> modelDB
        {
            get
            {
                if (_modelDB == null)
                {
                    // JSON keys become int model numbers such as character*100+dress, the scheme
                    // PlayerData.getModelID looks up.
                    _modelDB = JsonMapper.ToObject<Dictionary<int, ModelData>>(loadText("data/model"));
                }
                return _modelDB;
            }
        }

        /// <summary>
        /// 弾の定義 (呼び出し側が書き換えてもよい写し)
        /// </summary>
        public static Dictionary<string, int> getBulletDic(int id)
        {
            if (bulletDB == null)
            {
                bulletDB = JsonMapper.ToObject<Dictionary<int, Dictionary<string, int>>>(loadText("data/bullet"));
            }
            // Returns a fresh copy so callers can change values without touching the shared table;
            // an id not in the file throws KeyNotFoundException.
            return new Dictionary<string, int>(bulletDB[id]);
        }

        private static string loadText(string path)
        {
            // A missing asset makes the cast yield null, and reading text then throws
            // NullReferenceException.
            return ((TextAsset)Resources.Load(path)).text;
        }

        /// <summary>
        /// ステージクリアの金額
        /// </summary>
        public static int getGold(int rank, int snum)
        {
            // For example rank 2, stage 3 gives (10 + 3) * 100 = 1300 gold.
            return (rank * 5 + snum) * 100;
        }

        //─── 課金 (ネイティブの課金プラグイン) ───
        public const string RESULT_SUCCESS_INVENTORY = BillingPlugin.RESULT_SUCCESS_INVENTORY;
        public const string RESULT_PURCHASE_SUCCESS = BillingPlugin.RESULT_PURCHASE_SUCCESS;
        public const string RESULT_PURCHASE_ALREADY_OWNED = BillingPlugin.RESULT_PURCHASE_ALREADY_OWNED;
        public const string RESULT_SUPPORT_NOT = BillingPlugin.RESULT_SUPPORT_NOT;
        public const string RESULT_FAILED_INVENTORY = BillingPlugin.RESULT_FAILED_INVENTORY;
        public const string GET_ACCOUNT = BillingPlugin.GET_ACCOUNT;
        public const string RESULT_END_INVENTORY = BillingPlugin.RESULT_END_INVENTORY;
        public const string ASYNC_OPERATION_FAILED = BillingPlugin.ASYNC_OPERATION_FAILED;

        /// <summary>
        /// 結果 "種類:データ" を受ける GameObject (NativeBillingCallResult)
        /// </summary>
        public static void setSenderUnityName(string name)
        {
            BillingPlugin.SetSender(name);
        }

        public static void GetAccount()
        {
            BillingPlugin.GetAccount();
        }

        public static void startSetupBilling()
        {
            BillingPlugin.StartSetup();
        }

        public static void purchase(string sku)
        {
            BillingPlugin.Purchase(sku);
        }

        public static void iOSRestore()
        {
            BillingPlugin.Restore();
        }

        /// <summary>
        /// 購入済みにする (isPurchase) か外す。変わったら true
        /// </summary>
        public static bool SetPurchase(string sku, bool isPurchase)
        {
            // Returns false with no change when the SKU is already in the wanted state, such as
            // marking an owned item as owned again.
            if (PlayerData.purchase.ContainsKey(sku) == isPurchase)
            {
                return false;
            }
            if (isPurchase)
            {
                // The buyer is stored as the current account so CheckAccountPurchase can later
                // drop items bought under another account.
                PlayerData.purchase[sku] = PlayerData.CurrentAccount;
            }
            else
            {
                PlayerData.purchase.Remove(sku);
            }
            return true;
        }

        /// <summary>
        /// ストアに確かめられないとき、この端末のアカウントで買ったものだけを残す
        /// </summary>
        public static void CheckAccountPurchase(string[] accounts)
        {
            // Loops over a copy because entries are removed during the loop; a null account list
            // removes every purchase.
            foreach (KeyValuePair<string, string> p in new List<KeyValuePair<string, string>>(PlayerData.purchase))
            {
                if (accounts == null || System.Array.IndexOf(accounts, p.Value) < 0)
                {
                    PlayerData.purchase.Remove(p.Key);
                }
            }
        }
    }
}
