using UnityEngine;
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class NetworkGameManagerTeam : GameManager {
    private const string LABEL = "[NetworkGameManagerTeam]";
    private const string DEBUGKEY = "game";

    static public NetworkGameManagerTeam manager;

	/** チーム構成 */
	public static int MaxPlayer = 2;
	public static int TeamMode = 0;
	//チームAとBの合計HP
    private static int MaxLife = 20;
    private static int pLife = 10;
    private static int nLife = 5;
	private static int time = 180;
    /** パワーレベル */
    public static int powlv = 5;
    /** HPレベル */
    public static int hplv = 2;
    /** 特殊レベル */
    public static int stalv = 3;
	/** レーダー */
	public static int radar = 5;


    /** A B共通の得点 */
    int orderA;
    int orderB;
    bool screenOut = false;
    bool isGameSet = false;
    bool start = true;

    /** チームタグを記録する辞書 */
    Dictionary<INetworkPlayer, string> pTagTable = new Dictionary<INetworkPlayer, string>(4);
    /** プレイヤー順番記録 */
    Dictionary<INetworkPlayer, int> pNumber = new Dictionary<INetworkPlayer, int>(4);

    /** NPCデータ */
    Dictionary<int, EnemyData> npcTable = new Dictionary<int, EnemyData>();

    public int teamALife = MaxLife;
    public int teamBLife = MaxLife;

    static string[] npcData =
	{
		  "enem711", "enem712", "enem713", "enem714", "enem715",
		  "enem721", "enem722", "enem723", "enem724", "enem725",
		  "enem731", "enem732", "enem733", "enem734", "enem735",
		  "enem741", "enem742", "enem743", "enem744", "enem745",
		  "enem751", "enem752", "enem753", "enem754", "enem755",
		  "enem761", "enem762", "enem763", "enem764", "enem765"
	};


    public static string ModeText()
    {
        return ModeText(TeamMode, MaxPlayer);
    }

    public static string ModeText(int teamMode, int playerNum) {
        string one = "1P";
        string two = "2P";
		string three = "3P";
        string four = "4P";
        if (playerNum <= 3)
        {
            four = "CP";
        }
        if (playerNum <= 2)
        {
            three = "CP";
        }
        if (playerNum <= 1)
        {
            two = "CP";
        }
				switch(teamMode){
				case 0:
			if (playerNum==1) {
				return "1P CP VS CP CP";
			} else {
				return "RANDOM";
			}
				case 1:
						return one + " " + two + " VS " + three + " " + four;
	
				case 2:
						return one + " " + three + " VS " + two + " " + four;
	
				case 3:
						return one + " " + four + " VS " + two + " " + three;
	
				default:
						return one + " " + two + " VS " + three + " " + four;
				}
    }

    public static string MoveMaxPlayer(int move)
    {
        MaxPlayer += move;
        if (MaxPlayer < 1)
        {
            MaxPlayer = 4;
        }
        else if (MaxPlayer > 4)
        {
            MaxPlayer = 1;
        }

		return MaxPlayer.ToString ();
    }

    public static string MoveTeamMode(int move)
    {
        TeamMode += move;
        int max = 3;
        if (MaxPlayer == 2)
        {
            max = 2;
        }
        if (TeamMode < 0)
        {
            TeamMode = max;
        }
        else if (TeamMode > max)
        {
            TeamMode = 0;
        }
        return ModeText();

    }

    protected override void Awake()
    {
        manager = this;

        MiniMap.ShowTag = true;


        if (network.IsHost)
        {
            network.NetworkLevelLoaded += OnMyNetworkLoadedLevel;
        }
    }

    void OnMyNetworkLoadedLevel() {

        start = false;
    }

    private void StartInstance() {
        start = true;
        networkPlayerData = new Dictionary<INetworkPlayer, MyByteStream>();

        //teamA,teamB又はteamB,teamAの組み合わせがそれぞれ１つずつ。それぞれに対しプレイヤーが２人。
        //人数に満たない分はNPCになる。

        string[] teams = null;
        int tm = TeamMode;
		int max = 3; //4Pだから

		if (MaxPlayer == 2) {
			max = 2;
		}

        if (TeamMode == 0)
        {
            tm = UnityEngine.Random.Range(1, max+1);
        }

		switch(tm){
			//参加人数4人
			case 1:
			default:
				teams = new string[] { "teamA", "teamA", "teamB", "teamB" };
				break;
			case 2:
				teams = new string[] { "teamA", "teamB", "teamA", "teamB" };
				break;
			case 3:
				teams = new string[] { "teamA", "teamB", "teamB", "teamA" }; 
				break;
		}

        for (int i = 0; i < teams.Length; i++)
        {
            //プレイヤー順序
            int number = 0;
            if (teams[i] == "teamA")
            {
                number = ++orderA;
            }
            else
            {
                number = ++orderB;
            }

            //プレイヤーからチームを選出
            if (i < network.PlayerList.Count)
            {
                INetworkPlayer player = network.PlayerList[i];
                pTagTable.Add(player, teams[i]);
                pNumber.Add(player, number);
            }
            //人数に満たない場合はNPCを召喚
            else
            {
                instantiateNPC(null, teams[i], number);
            }
        }



        MatchingManager.StartGame();
    }

    protected override void Update() {

        if (!screenOut && NetworkManager.GetMySelf() != null)
        {
            ScreenUtil.BlackScreenOut(null, false);
            screenOut = true;
        }

        //待機フラグ
        if (network.IsHost && !start)
        {
            //すべてのプレイヤーがシーンを読み込んだことを確認する
           bool load = true;
            for (int i = 0; i < network.PlayerList.Count; i++)
            {
                load &= network.PlayerList[i].LoadLevelID == network.MyPlayer.LoadLevelID;
            }
            if (load)
            {
                StartInstance();
            }
        }

        if (GameManager.isTimer)
        {
            TimeCount();
        }

        if (GameManager.ElapsedTime < 0) {
            GameManager.ElapsedTime = 0;
            if (network.IsHost)
            {
                this.gameSet();
            }

            TimerStop();
        }

    }


    public static void TimeStart() {

        if (manager != null) {
            manager.TimerStart(true);
            GameManager.ElapsedTime = time;
        }

    }

    public MyNetworkView instantiateNPC(EnemyData eData, string tag, int id)
    {
        if (eData == null)
        {
            int ndx = UnityEngine.Random.Range(0, npcData.Length);
            string key = npcData[ndx];
            eData = AG06Lib.EnemyDB[key];
        }
        Vector3 npos = Vector3.zero;
        if (tag == "teamA") {
            npos = new Vector2(-30f, 0f);
        }
        else if (tag == "teamB") {
            npos = new Vector2(30f, 0f);
        }
        MyNetworkView result = instantiateNPC(eData, tag, powlv, hplv, stalv, npos, id);
        return result;
    }

    public override MyNetworkView instantiateNPC(EnemyData eData, string tag, int powlv, int hplv, int stalv, Vector3 position, int id)
    {
        MyNetworkView view = base.instantiateNPC(eData, tag, powlv, hplv, stalv, position, id);

        npcTable.Add(view.viewID.ID, eData);

        return view;
    }


    public override string GetTag(UnitType type, INetworkPlayer owner)
    {
        if (owner != null && pTagTable.ContainsKey(owner))
        {
            return pTagTable[owner];
        }
        else
        {
            string str = "teamA";
            str = "teamB";

            if (type == UnitType.Player)
            {
                pTagTable.Add(owner, str);
            }

            return str;
        }
    }

    protected override List<Vector2> getPosList()
    {
        return stage.spawnPosition;
    }

    public override GameObject SerchTarget(GameObject origin, string attackTag = null)
    {
        float minVec = float.MaxValue;
        GameObject result = null;

        //プレイヤー
        foreach (Player unit in NetworkManager.GetPlayerUnits())
        {
            if (unit.tag == origin.tag)//チーム
            {
                continue;
            }

            if (unit.hpPer == 0)//死亡状態
            {
                continue;
            }

            Vector3 vec = origin.transform.localPosition - unit.transform.localPosition;
            bool isTagAttacked = (unit.tag == attackTag);
            float vecScore = getSearchScore(vec, unit.tag, unit.hpPer, isTagAttacked, true);

            if (vecScore < minVec)
            {
                minVec = vecScore;
                result = unit.gameObject;
            }
        }

        //NPC
        foreach (enemy02 unit in NetworkManager.GetEnemyUnits())
        {
            if (unit.tag == origin.tag)
            {
                continue;
            }
            if (unit.hpPer == 0)
            {
                continue;
            }

            Vector3 vec = origin.transform.localPosition - unit.transform.localPosition;
            bool isTagAttacked = (unit.tag == attackTag);
            float vecScore = getSearchScore(vec, unit.tag, unit.hpPer, isTagAttacked, false);

            if (vecScore < minVec)
            {
                minVec = vecScore;
                result = unit.gameObject;
            }
        }

        return result;
    }

    float getSearchScore(Vector2 distance, string targetTag, float hpPer, bool isAttacked, bool isPlayer)
    {
        float score = distance.sqrMagnitude;
        float value = score;

        if (isAttacked)
        {
            value -= 500;
        }
        if (isPlayer)
        {
            value -= 200;
        }
        value *= 0.6f;
        return value;
    }

    /// <summary>
    /// 死亡時に残機を減らし、残機が無くなるとゲーム終了するように
    /// </summary>
    public override void delenm(enemy02 enm) {

        if (enm.tag != "enm")
        {
            deadChr(enm.tag, true);

            //リスポーン
            int id = enm.networkView.viewID.ID;

            if (npcTable.ContainsKey(id))
            {
                EnemyData data = npcTable[id];
                npcTable.Remove(id);
                reSpawnNPC(enm, data, 5.0f);
            }
            else {
                Debug.Log("npc table none "+id);
                Debug.Log("npc table num " + npcTable.Count);
                foreach (KeyValuePair<int, EnemyData> pair in npcTable)
                {
                    Debug.Log("in id " + pair.Key);
                }
            }

        }
        else
        {
            base.delenm(enm);
        }

    }

    public override void deadPlayer(Player player)
    {
        deadChr(player.tag, false);

        reSpawn(player, 5.0f);
    }


    void deadChr(string tag, bool isCPU) {

        int life = pLife;
        if (isCPU)
        {
            life = nLife;
        }
        if (tag == "teamA")
        {
            if (teamALife > 0 && !isGameSet)
            {
                teamALife -= life;
                networkView.RPCMode("setLife", MyRPCMode.Others, 'a', life);
                if (teamALife <= 0)
                {
                    gameSet();
                }
            }
        }
        else if (tag == "teamB")
        {
            if (teamBLife > 0 && !isGameSet)
            {
                teamBLife -= life;
                networkView.RPCMode("setLife", MyRPCMode.Others, 'b', life);
                if (teamBLife <= 0)
                {
                    gameSet();
                }
            }
        }
    }

    [MyRPC]
    void setLife(char sw, int life) {
        switch (sw)
        {
            case 'a':
                teamALife -= life;
                break;
            case 'b':
                teamBLife -= life;
                break;
        }
    }

    void gameSet() {

        if (isGameSet)
        {
            return;
        }
        isGameSet = true;


        MatchingManager.GameSet();

        int teamAScore = 0;
        int teamBScore = 0;

        //勝敗の決定
        if (teamALife > teamBLife)
        {
            teamAScore = 1;
            teamBScore = -1;
        }
        else if (teamALife < teamBLife)
        {
            teamAScore = -1;
            teamBScore = 1;
        }
        else if (teamALife == teamBLife)
        {
            teamAScore = 0;
            teamBScore = 0;
        }

        //プレイヤーに結果を送信
        foreach (KeyValuePair<INetworkPlayer, string> pair in pTagTable)
        {
            INetworkPlayer player = pair.Key;
            string tag = pair.Value;

            int score = 0;
            if (tag == "teamA")
            {
                score = teamAScore;
            }
            else
            {
                score = teamBScore;
            }

            networkView.RPC("GameSet", player, score);
        }

    }


    [MyRPC]
    public override MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info) {

        string tag = GetTag(UnitType.Player, owner);
        networkPlayerData[owner] = pDataStream;

        int num = 0;
        if (pNumber.ContainsKey(owner)) {
            num = pNumber[owner];
        }

        Vector3 position = Vector3.zero;
        if (tag == "teamA")
        {
            position = new Vector2(-30f, 0f);
        }
        else if (tag == "teamB")
        {
            position = new Vector2(30f, 0f);
        }

        MyNetworkView view = spawnPlayer(owner, pDataStream, position, Quaternion.identity, false, num);

        return view;
    }

    protected override void OnDestroy() {

        MiniMap.ShowTag = false;

        if (manager == this)
        {
            manager = null;
        }

        if (network != null) {
            network.NetworkLevelLoaded -= OnMyNetworkLoadedLevel;
        }

        if (networkPlayerData != null)
        {
            networkPlayerData.Clear();
        }
        networkPlayerData = null;
        pTagTable.Clear();
        pTagTable = null;
        pNumber.Clear();
        pNumber = null;

        base.OnDestroy();
    }

    [Conditional("UNITY_EDITOR")]
    static void error(object msg) {
#if UNITY_EDITOR
        Debug.LogError(LABEL + msg);
#endif
    }


    [Conditional("UNITY_EDITOR")]
    static void Trace(object msg, bool addLine = true, bool dispConsole = true) {
#if UNITY_EDITOR
        DebugDispText.Trace(LABEL + msg, addLine, dispConsole, false, DEBUGKEY);
#endif
    }

    static void Trace(object[] msgs) {

        string result = string.Empty;
        foreach (object o in msgs)
        {
            result += o + " : ";
        }
    }

}
