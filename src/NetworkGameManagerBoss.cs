/*
 * Runs the same timed wave spawning as the wave mode, except that each other player counts as
 * three enemies against the cap. The local player's units are tagged "boss" and every other unit
 * "other". When the local player's unit spawns, the "intoBoss" RPC goes to all and the timer
 * starts, and the owner of every spawned player is sent the remaining time.
 */
using VALRAVIO.Data;
using UnityEngine;
using System.Collections.Generic;
using NetworkLib;
using System.Diagnostics;

public class NetworkGameManagerBoss : GameManager {
	
	private const string LABEL = "[NetworkGameManagerBoss]";
	private const string DEBUGKEY = "game";
	public int GameTime = 300;
	
	int maxEnm = 10;
	float playerPerEnm = 3;
	int checkInterval = 1;
	List<EnemyData> currentList;
	int spawnIndex;
	double oldTime;
	
	float EndTime;
	
	protected override void Update ()
	{
		if (state != GameState.play) {
			base.Update ();
			return;	
		}
		
		if (network.Time - oldTime > checkInterval) {
			oldTime = network.Time;
			enmCheck ();
		}
		
		if (network.Time > EndTime) {
			timeClear ();
		}
	}
	
	void GameStart ()
	{
		EndTime = network.Time + GameTime;
	}
	
	void enmCheck ()
	{
		if (currentList == null || spawnIndex > (currentList.Count - 1)) {
			currentWave++;
			if (currentWave > waveNum) {
				currentWave = 1;
			}
			currentList = stage.wave [currentWave - 1];
			spawnIndex = 0;
		}

		int listCount = NetworkManager.GetOtherPlayer ().Count;
		
		List<Vector2> posList = getPosList ();
		
		// Example: with two others and 3 enemies, 3 + 6 = 9 spawns one; with 4 enemies, 10 reaches
		// the cap and none spawns.
		if (enmCount + listCount * playerPerEnm < maxEnm) {
			
			var enemy = currentList [spawnIndex];
			spawnIndex++;
			
			int index = Random.Range (0, posList.Count);
			Vector2 rndPos = posList [index];
			
			GameObject enm = instantiateEnemy (rndPos, enemy);
		}
	}
	
	void timeClear ()
	{
		networkView.RPC ("stageClear", network.MyPlayer); 
		networkView.RPCMode ("stageFailed", MyRPCMode.Others);
	}
	
	public override string GetTag (UnitType type, INetworkPlayer owner)
	{
		string tag = "other";
		// Only the owner decides the tag; the unit type is ignored.
		if (owner == network.MyPlayer) {
			tag = "boss";	
		}
		
		return tag;
	}
	
	public override void delenm (enemy02 enm)
	{
		base.delenm (enm);
	}
	
	public override void deadPlayer (Player player)
	{
		
		// The local player's death fails it and clears the others; another player's death ends the
		// game and fails only that player.
		if (player.owner == network.MyPlayer) {
			networkView.RPC ("stageFailed", network.MyPlayer);
			networkView.RPCMode ("stageClear", MyRPCMode.Others);
		} else {
			state = GameState.end;
			networkView.RPC ("stageFailed", player.owner);
		}
		
		
	}
	
	[MyRPC]
	public override MyNetworkView spawnPlayer (INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info)
	{
		return base.spawnPlayer (owner, pDataStream, info);
	}
	
	public override MyNetworkView spawnPlayer (INetworkPlayer owner, MyByteStream pDataStream, Vector3 postion, Quaternion rot, bool isChangeWeapon, int id)
	{
		MyNetworkView view = base.spawnPlayer (owner, pDataStream, postion, rot, isChangeWeapon, id);
		
		if (owner == network.MyPlayer) {
			view.RPCMode ("intoBoss", MyRPCMode.All_Server);
		}
		
		if (network.MyPlayer == owner) {
			GameStart ();
		}
		
		// For the local player this is the full GameTime just set; for others it is whatever
		// remains of the local timer.
		float time = EndTime - network.Time;

		networkView.RPC("sendEndTime", owner, time);
		
		return view;
	}
	
	protected override void OnDestroy ()
	{
		currentList = null;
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
