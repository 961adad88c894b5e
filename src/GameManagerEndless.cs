/*
 * Runs an endless mode on top of GameManager, without scripted waves. Every checkInterval seconds
 * of network time, Update tops up the field with one random enemy while fewer than maxEnm are
 * alive. Destroyed enemies add their HP to point. A dead player respawns after five seconds
 * instead of failing the stage.
 */
using UnityEngine;
using System.Collections.Generic;

using NetworkLib;
using Data = VALRAVIO.Data;
using Stage = VALRAVIO.Stage;


public class GameManagerEndless : GameManager {
	//---------------------------------------------------------------------------------------------
	// Debug
	//---------------------------------------------------------------------------------------------
	const string LABEL = "[GameManagerEndless]";
	const string DEBUGKEY = "game";

	//---------------------------------------------------------------------------------------------
	// static
	//---------------------------------------------------------------------------------------------
	static List<Data.EnemyData> EnemyList;

	/// <summary>
	/// Builds the pool from every entry of EnemyDB on first use, then returns a random entry; the
	/// pool is static and shared by all instances.
	/// </summary>
	public static Data.EnemyData GetRandomEnemy() {
		if ( EnemyList == null ) {
			EnemyList = new List<Data.EnemyData>();
			foreach ( Data.EnemyData ed in VALRAVIO.AG06Lib.EnemyDB.Values ) {
				EnemyList.Add( ed );
			}
		}
		int i = Random.Range( 0, EnemyList.Count );
		Data.EnemyData enmdate = EnemyList[i];
		return enmdate;
	}
	
	//---------------------------------------------------------------------------------------------
	// field
	//---------------------------------------------------------------------------------------------
	private int maxEnm = 3;
	
	private int checkInterval = 3;
	
	
	
	
	private int spawnIndex = 0;
	
	public int point = 0;
	
	
	
	
	double oldTime = 0;
	
	//---------------------------------------------------------------------------------------------
	// MonoBehaviour Event
	//---------------------------------------------------------------------------------------------
	
	protected override void Update() {
		// 準備待ち
		if ( state == GameState.prepare
		     && Time.time > startTime) {
			state = GameState.play;
		}

		// 再生中であることを確認
		if (state != GameState.play ) { return; }
		
		// Unlike the base Update, there is no forcePrepare check, no timer and no waveCheck. With
		// checkInterval 3, a check runs once network time is more than 3 seconds past the last
		// one.
		if ( (network.Time - oldTime) > checkInterval ) {
			oldTime = network.Time;

			// 敵のチェック
			enmCheck();
		}
	}
	
	/// <summary>
	/// Adds at most one enemy per check. A boss drawn while NetworkManager.boss is set is redrawn
	/// by recursion.
	/// </summary>
	void enmCheck() {
		List<Vector2> posList = getPosList();
		
		// 敵が足りなかったら増やす
		if ( enmCount < maxEnm ) {
			Data.EnemyData ed = GetRandomEnemy();
			if ( ed.isBoss && NetworkManager.boss != null ) {
				enmCheck();
				return;
			}

			spawnIndex++;
			
			int index = Random.Range(0, posList.Count);
			Vector2 npos = posList[index];
			
			instantiateEnemy( npos, ed );
		}
	}

	public override void delenm(enemy02 enm) {
		// Points are the enemy's HP at removal, read before the base removes it.
		point += enm.HP;
		base.delenm(enm);
	}
	
	public override void deadPlayer(Player player) {
		// 復活
		reSpawn(player, 5f);
	}

	/// <summary>
	/// Makes the full spawnPlayer overload an RPC in this mode; it only forwards to the base.
	/// </summary>
	[MyRPC]
	public override MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, Vector3 postion, Quaternion rot, bool isChangeWeapon, int id ) {
		MyNetworkView view = base.spawnPlayer(owner, pDataStream, postion, rot, isChangeWeapon, id );

		return view;
	}

	protected override void OnDestroy() {
		// 親クラスの OnDestroy を呼び出します
		base.OnDestroy();
	}

	#region デバッグ
	[System.Diagnostics.ConditionalAttribute("UNITY_EDITOR")]
	static void error(System.Object msg) {
		
	}
	
	[System.Diagnostics.ConditionalAttribute("UNITY_EDITOR")]
	static void Trace(System.Object msg, bool addLine = true, bool dispConsole = true) {
		
	}
	
	static void Trace(System.Object[] msgs) {
		string msg = string.Empty;
		foreach ( System.Object obj in msgs ) {
			msg += obj + " : ";
		}
	}
	#endregion	
}
