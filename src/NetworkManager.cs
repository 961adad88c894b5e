using System.Diagnostics;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO;

using Debug = UnityEngine.Debug;

using UnityEngine;
using System.Net.Sockets;
using System;
using VALRAVIO.Data;

// 実験的プラットフォームネットマネージャ


public class NetworkManager : MyMonoBehaviour {
    private const string LABEL = "[NetworkManager]";
    private const string DEBUGKEY = "game";
    
    static public MyNetwork useNetwork;
    static public MyNetwork offline; // オフライン用ネットワーク
    static public MyNetwork MainNetwork; // オンライン用ネットワーク
    static private Dictionary<INetworkPlayer, List<MyNetworkView>> networkPlayerObjectList; // プレイヤーがインスタンスしたオブジェクトリスト

    static List<Player> playerUnits = new List<Player>();
    static List<enemy02> enemyUnits = new List<enemy02>();

    /** 自分のキャラ */
    public static string MyTag = string.Empty;
    private static CEnemy clientMyObject;
    private static List<CEnemy> otherPlayers = new List<CEnemy>();

    /** ボスとか */
    private static List<CEnemy> enemys = new List<CEnemy>();
    public static CEnemy boss;

    void Awake()  {
        networkPlayerObjectList = new Dictionary<INetworkPlayer, List<MyNetworkView>>();
        offline.PlayerDisconnected += OnMyPlayerDisconnected;
        MainNetwork.PlayerDisconnected += OnMyPlayerDisconnected;
    }

    /// <summary>
    /// プレイヤーユニットを追加
    /// </summary>
    public static void AddPlayerUnit(Player player, INetworkPlayer owner) {

        if (owner != null)
        {
            List<MyNetworkView> targetList = null;
            if (networkPlayerObjectList.ContainsKey(owner))
            {
                targetList = networkPlayerObjectList[owner];
            }
            else
            {
                targetList = new List<MyNetworkView>();
                networkPlayerObjectList.Add(owner, targetList);
            }
            targetList.Add(player.networkView);
        }

        playerUnits.Add(player);
    }
    /// <summary>
    /// プレイヤーユニットを破棄
    /// </summary>
    public static void RemovePlayerUnit(Player player, INetworkPlayer owner) {
        if (networkPlayerObjectList != null && owner != null)
        {
            if (networkPlayerObjectList.ContainsKey(owner))
            {
                List<MyNetworkView> targetList = networkPlayerObjectList[owner];
                if (targetList.Contains(player.networkView))
                {
                    targetList.Remove(player.networkView);
                }
            }
        }

        if (playerUnits != null)
        {
            if (playerUnits.Contains(player))
            {
                playerUnits.Remove(player);
            }
        }
    }
    /// <summary>
    /// プレイヤーユニットリスト
    /// </summary>
    public static IEnumerable<Player> GetPlayerUnits() {

        return playerUnits;
    }

    /// <summary>
    /// オブジェクトを追加
    /// </summary>
    public static void AddOwnerObject(MyNetworkView view ,INetworkPlayer owner) {

            List<MyNetworkView> targetList = null;
            if (networkPlayerObjectList.ContainsKey(owner))
            {
                targetList = networkPlayerObjectList[owner];
            }
            else
            {
                targetList = new List<MyNetworkView>();
                networkPlayerObjectList.Add(owner, targetList);
            }
            targetList.Add(view);
    }
    /// <summary>
    /// オブジェクトを破棄
    /// </summary>
    public static void RemoveOwnerObject(MyNetworkView g, INetworkPlayer owner) {
        if (networkPlayerObjectList.ContainsKey(owner))
        {
            List<MyNetworkView> targetList = networkPlayerObjectList[owner];
            if (targetList.Contains(g))
            {
                targetList.Remove(g);
            }
        }
    }

    /// <summary>
    /// 敵ユニットを追加
    /// </summary>
    public static void AddEnemyUnit(enemy02 enemy) {
        enemyUnits.Add(enemy);
    }
    /// <summary>
    /// 敵ユニットを破棄
    /// </summary>
    public static void RemoveEnemyUnit(enemy02 enemy) {
        if (enemyUnits != null)
        {
            if (enemyUnits.Contains(enemy))
            {
                enemyUnits.Remove(enemy);
            }
        }
    }
    /// <summary>
    /// 敵ユニットリスト
    /// </summary>
    public static IEnumerable<enemy02> GetEnemyUnits()
    {
        return enemyUnits;
    }

    /// <summary>
    /// origin地点から一番近くにいるプレイヤーを見つける
    /// </summary>
    /// <returns>The serach player unit.</returns>
    /// <param name="origin">Origin.</param>
    public static GameObject SerachPlayerUnit(Transform origin) {
        return SerachPlayerUnit(origin, Vector3.zero);
    }

    public static GameObject SerachPlayerUnit(Transform origin, Vector3 dir)
    {
        float minVec = float.MaxValue;
        GameObject result = null;

        foreach (Player unit in playerUnits) {
            if (origin.gameObject == unit.gameObject) {
                continue;
            }


            Vector3 vec = origin.transform.localPosition + dir - unit.transform.localPosition;
            if (vec.sqrMagnitude < minVec) {
                minVec = vec.sqrMagnitude;
                result = unit.gameObject;
            }
            
        }

        return result;
    }

    /// <summary>
    /// RPC用自分
    /// </summary>
    /// <param name="myself">Myself.</param>
    public static void SetMySelf(CEnemy myself) {
        clientMyObject = myself;
        if (myself != null)
        {
            MyTag = myself.tag;
        }
    }
    public static void DelMySelf(CEnemy myself) {
        if (myself == clientMyObject)
        {
            clientMyObject = null;
        }
    }
    public static CEnemy GetMySelf() {
        return clientMyObject;
    }
    /// <summary>
    /// RPC用他プレイヤー
    /// </summary>
    /// <param name="player">Player.</param>
    public static void AddOtherPlayer(CEnemy player) {
        otherPlayers.Add(player);
    }
    public static void RemoveOtherPlayer(CEnemy player) {
        if (otherPlayers != null)
        {
            if (otherPlayers.Contains(player))
            {
                otherPlayers.Remove(player);
            }
        }
    }
    public static List<CEnemy> GetOtherPlayer() {

        return otherPlayers;
    }

    /// <summary>
    /// RPC用敵
    /// </summary>
    public static void AddEnemy(CEnemy enemy) {
        if (enemy.isBoss)
        {
            boss = enemy;
        }
        enemys.Add(enemy);
    }
    public static void RemoveEnemy(CEnemy enemy) {
        if (boss == enemy)
        {
            boss = null;
        }
        if (enemys != null)
        {
            if (enemys.Contains(enemy))
            {
                enemys.Remove(enemy);
            }
        }
    }
    public static List<CEnemy> GetEnemys() {
        return enemys;
    }

    /// <summary>
    /// プレイヤーが離脱した時の処理
    /// </summary>
    void OnMyPlayerDisconnected(INetworkPlayer player) {
    }

    protected override void OnDestroy() {
        offline.PlayerDisconnected -= OnMyPlayerDisconnected;
        MainNetwork.PlayerDisconnected -= OnMyPlayerDisconnected;

        networkPlayerObjectList.Clear();
        playerUnits.Clear();
        enemyUnits.Clear();
        clientMyObject = null;
        MyTag = string.Empty;
        otherPlayers.Clear();
        enemys.Clear();
        boss = null;
        base.OnDestroy();
    }

    [Conditional("UNITY_EDITOR")]
    static void error(string msg) {
#if UNITY_EDITOR
        Debug.LogError(LABEL + msg);
#endif
    }

    [Conditional("UNITY_EDITOR")]
    static void Trace(string msg, bool addLine = true, bool dispConsole = true) {
#if UNITY_EDITOR
        DebugDispText.Trace(LABEL + msg, addLine, dispConsole, false, DEBUGKEY);
#endif
    }
}
