/*
 * Runs a free-for-all score mode. GetTag gives each player or NPC a "pl" tag with a ScoreData
 * entry, dmg adds points to the attacker's entry, and every 5 seconds of local time the entries
 * are sorted and ranked. Ranks feed SerchTarget, which picks the live unit of another tag with the
 * lowest search score. NPCs whose units die are respawned from their stored enemy data, and player
 * deaths are ignored.
 */
using VALRAVIO;
using UnityEngine;
using System.Collections.Generic;
using NetworkLib;
using System.Diagnostics;
using VALRAVIO.NetworkGame;

public class NetworkGameManagerBR : GameManager {
	
	private const string LABEL = "[NetworkGameManagerBR]";
	private const string DEBUGKEY = "game";
	/// <summary>
	/// int.MaxValue seconds puts EndTime beyond any real session length.
	/// </summary>
	public int GameTime = int.MaxValue;

	string[] npcData ={"enem101", "enem102", "enem103", "enem104", "enem105",
		"enem201", "enem202", "enem203", "enem204", "enem205", 
		"enem301", "enem302", "enem303", "enem304", "enem305" };
	
	int defeatscore = 100;

	public MatchingGameManager gm;
	public Dictionary<string, ScoreData> tagToPoint = new Dictionary<string, ScoreData> ();
	public List<ScoreData> rankData = new List<ScoreData>();
	public List<int> allocateID = new List<int>(){1, 2, 3, 4, 5, 6, 7, 8};
	int sendInterval = 5;
	float EndTime;
	float sendTime;
	
	int count = 1;

	public static void SetBR(bool isBR = true){
	}

	protected override void Update ()
	{
		if (state != GameState.play) {
			return;
		}

		if(Time.time > sendTime){
			sendTime = Time.time + sendInterval;
			sendRanking();
		}

		if(Time.time > EndTime){
			timeEnd();
		}
	}

	void GameStart ()
	{
		EndTime = Time.time + GameTime;
	}

	void timeEnd ()
	{
		state = GameState.end;
		sendRanking(false);

		gm.EndBR ();
	}

	public void DisconnectedPlayer(INetworkPlayer p){
		ScoreData disdata = null;
		foreach(var data in rankData){
			if(data.player == p){
				disdata = data;
			}
		}
		if (disdata == null) {
			return;
		}
		rankData.Remove(disdata);
		tagToPoint.Remove(disdata.view.tag);
	}

	/// <summary>
	/// Sorts by score, highest first, and numbers ranks from 1; equal scores may swap order between
	/// calls because List.Sort is not stable.
	/// </summary>
	private void sendRanking(bool isSend = true)
	{
		rankData.Sort(scoreSort);
		for (int i = 0; i < rankData.Count; i++) {
			rankData[i].rank = i + 1;
		}
	}

	private int scoreSort(ScoreData a, ScoreData b){
		if (a.score < b.score) {
			return 1;
		} else if (a.score > b.score) {
			return -1;
		} else {
			return 0;
		}
	}

	public override string GetTag (UnitType type, INetworkPlayer owner)
	{
		string tag = string.Empty;
		if (type == UnitType.Player) {
			if(owner != null){
				// A registered owner keeps its tag; a null owner skips this lookup, so each NPC
				// gets a new tag and a new entry.
				foreach(var par in tagToPoint){
					if(par.Value.player == owner){
						return par.Key;
					}
				}
			}

			tag = "pl" + count.ToString();
			++count;

			ScoreData data = new ScoreData(){
				player = owner,
			};

			if (!tagToPoint.ContainsKey (tag)) {
				tagToPoint.Add (tag, data);	
			}

			rankData.Add(data);

			if (owner == null) {
				// NPCs start at 200 points, so they rank above players who have scored less.
				data.score = 200;
			}

		} else {
			tag = "enm";
		}

		
		return tag;
	}

	public override GameObject SerchTarget (GameObject origin, string attackTag = null)
	{
		// The lowest score wins; units with the origin's tag or with hpPer exactly 0 are skipped,
		// and on ties the earlier unit is kept, with players checked before enemies.
		float sarchScore = float.MaxValue;
		GameObject result = null;

		foreach (Player player in NetworkManager.GetPlayerUnits()) {
			if (player.tag == origin.tag) {
				continue;
			}

			if (player.hpPer == 0) {
				continue;
			}

			Vector3 dis = origin.transform.localPosition - player.transform.localPosition;
			bool isAttacked = player.tag == attackTag;

			float score = getSearchScore (dis, player.tag, player.hpPer, isAttacked, true);

			if (score < sarchScore) {
				sarchScore = score;
				result = player.gameObject;
			}
		}

		foreach (enemy02 enm in NetworkManager.GetEnemyUnits()) {
			if (enm.tag == origin.tag) {
				continue;
			}

			if (enm.hpPer == 0) {
				continue;
			}

			Vector3 dis = origin.transform.localPosition - enm.transform.localPosition;
			bool isAttacked = enm.tag == attackTag;

			float score = getSearchScore (dis, enm.tag, enm.hpPer, isAttacked, false);

			if (score < sarchScore) {
				sarchScore = score;
				result = enm.gameObject;
			}
		}

		return result;
	}

	private float getSearchScore (Vector2 distance, string targetTag, float hpPer, bool isAttacked, bool isPlayer)
	{
		// The score is the squared distance, minus 500 for the unit whose tag equals attackTag and
		// 200 for players, plus rank squared times 100; below 20% hp the two parts are blended as
		// rank*0.2 + score*0.6. Example: offset (30, 40) gives 2500, so a player ranked 2 gets
		// 2300 + 400 = 2700, or 80 + 1380 = 1460 at 10% hp. Tags without an entry, such as "enm",
		// add 0.
		float dis = distance.sqrMagnitude;
		float rank = 0;
		if(tagToPoint.ContainsKey(targetTag)){
			rank = tagToPoint[targetTag].rank;
		}
		rank = rank*rank * 100;

		float score = dis;
		if (isAttacked) {
			score -= 500;
		}
		if (isPlayer) {
			score -= 200;
		}

		if (hpPer < 0.2) {
			score = rank * 0.2f + score * 0.6f;
		} else {
			score += rank;
		}

		return score;
	}

	// NPC は npcData のキャラクターで、復活用に ScoreData に残す
	public override MyNetworkView instantiateNPC (VALRAVIO.Data.EnemyData eData, string tag, int powlv, int hplv, int stalv, Vector3 position, int id)
	{
		if (eData == null) {
			eData = AG06Lib.EnemyDB [npcData [Random.Range (0, npcData.Length)]];
		}
		MyNetworkView view = base.instantiateNPC (eData, tag, powlv, hplv, stalv, position, id);
		// Indexing throws if the tag has no entry, so the tag must have come from GetTag for a
		// player-type unit.
		tagToPoint [view.tag].edata = eData;
		return view;
	}

	public override void delenm (enemy02 enm)
	{
		// Any unit not tagged "enm" is an NPC with an entry, and it is respawned from its stored
		// data instead of being removed.
		if(enm.tag!="enm"){
			ScoreData data = tagToPoint[enm.tag];
			reSpawnNPC(enm, data.edata, 5);
		}else{
			base.delenm(enm);
		}
	}
	
	public override void deadPlayer (Player player)
	{
	}

	public override void dmg (string attackTag, string dmgTag, int dmg, bool isdead)
	{
		int pnt = dmg;

		if (isdead) {
			pnt += defeatscore;
		}
		
		// Points are damage plus 100 on a kill, so 30 damage that kills scores 130. Zero-damage
		// hits score nothing, and attackers without an entry, such as "enm", are ignored.
		if (dmg != 0 && tagToPoint.ContainsKey (attackTag)) {
			tagToPoint [attackTag].score += pnt;
		}
	}
	
	[MyRPC]
	public override MyNetworkView spawnPlayer (INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info)
	{
		MyNetworkView view = base.spawnPlayer (owner, pDataStream, info);
		ScoreData data = tagToPoint [view.tag];
		data.view = view;

		return view;
	}

	public override MyNetworkView spawnPlayer (INetworkPlayer owner, MyByteStream pDataStream, Vector3 postion, Quaternion rot, bool isChangeWeapon, int id)
	{
		// The id argument is replaced by 0.
		MyNetworkView view = base.spawnPlayer (owner, pDataStream, postion, rot, isChangeWeapon, 0);
		
		// The local player's first spawn during prepare starts play and the timer.
		if (network.MyPlayer == owner && state == GameState.prepare) {
			state = GameState.play;
			GameStart ();
		}
		
		float time = EndTime - network.Time;

		ScoreData data = tagToPoint [view.tag];
		data.view = view;

		return view;
	}
	
	protected override void OnDestroy ()
	{
		tagToPoint.Clear ();
		allocateID.Clear ();
		tagToPoint = null;
		allocateID = null;
		base.OnDestroy ();
	}

	[Conditional("UNITY_EDITOR")]
	static void error (object msg)
	{
	}
	
	[Conditional("UNITY_EDITOR")]
	static void Trace (object msg, bool addLine = true, bool dispConsole = true)
	{
	}
	
	static void Trace (object[] msgs)
	{
		string result = string.Empty;
		foreach (object msg in msgs) {
			result += msg + " : ";
		}
	}
	
	
}
