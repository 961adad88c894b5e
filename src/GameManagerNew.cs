/*
 * Runs a scored survival mode on top of GameManager. Every checkInterval seconds of network time
 * it spawns the next wave from stageWave, and NextStage steps through floors and stages while the
 * stage definition from Awake stays in use. Each kill adds the current combo count to point:
 * delenm resets the combo window and player hits in dmg extend it. Player death stops spawning and
 * ends through stageFailed. stageEnd stores the score and reports it through Unity's Social API,
 * and neither ending pays gold.
 */
using UnityEngine;
using System.Collections.Generic;

using NetworkLib;
using Data = VALRAVIO.Data;
using Stage = VALRAVIO.Stage;


public class GameManagerNew : GameManager {
	//---------------------------------------------------------------------------------------------
	// Debug
	//---------------------------------------------------------------------------------------------
	const string LABEL = "[GameManagerEndless]";
	const string DEBUGKEY = "game";
	/// <summary>
	/// Fixed status levels written into the player data in Awake, at indices 0 to 4 in declaration
	/// order.
	/// </summary>
	const int chrHP = 3;
	const int chrPower = 5;
	const int chrCharge = 5;
	const int chrStability = 5;
	const int chrRadar = 5;
	const float maxComboTime = 2f;
	const float dmgComboTime = 1f;

	public int point = 0;
	public int totalWave = 0;
	protected List<List<Data.EnemyData>> stageWave;
	//---------------------------------------------------------------------------------------------
	// field
	//---------------------------------------------------------------------------------------------
	private int checkInterval = 7;
	
	private bool playerDead = false;
	
	private double oldTime = 0;
	
	private int stageNum = 1;
	private int floorNum = 0;

	private int round = 1;
	private bool endRound = false;

	public bool highScore = false;
	
	public float endComboTime = 0f;
	public float comboTime = 1.0f;
	public int ComboNum = 0;
	public int maxCombo = 0;
	//---------------------------------------------------------------------------------------------
	// MonoBehaviour Event
	//---------------------------------------------------------------------------------------------

	protected override void Awake(){

		// Replaces the base Awake: keeps stage_1_2 as the stage definition, overrides the player's
		// statuses and calls NextStage, so stageWave holds the waves of stage_1_1 before any
		// spawn.
		InitStage(VALRAVIO.AG06Lib.stageDB["stage_1_2"], null, false);

		pd = SceneManager.MyplayerData;
		pd.SetStatus(0,chrHP);
		pd.SetStatus(1,chrPower);
		pd.SetStatus(2,chrCharge);
		pd.SetStatus(3,chrStability);
		pd.SetStatus(4,chrRadar);
		NextStage();

		if ( SceneManager.currentScene != VALRAVIO.Scenes.Scene.Game_Network_BattleRoyal )
		{
			// ネットワーク　レベルロード完了時のコールバック 
			network.NetworkLevelLoaded += new MyNetwork.NetworkEvent( OnMyNetworkLoadedLevel );	
		}
			
	}
	
	public override void InitStage(Stage.StageDefine stage, GameBehaviour gb, bool isStageShow = true ) {
		base.InitStage(stage, gb, isStageShow);

		// Difficulty 1, 2 and 3 give spawn intervals of 7, 6 and 5 seconds; any other value keeps
		// the current interval.
		switch ( SceneManager.MyplayerDataNew.difficulty ) {
			case 1://どうくつかんたん
				checkInterval = 7;
				break;
			case 2://どうくつふつう
				checkInterval = 6;
				break;
			case 3://どうくつむずかし
				checkInterval = 5;
				break;
		}
		
		GameManager.wall_disturb = 3;

		// The level is reset to 1 on the passed stage definition itself; NextStage raises it in
		// later rounds.
		stage.level = 1;
		
		// enemy_remain starts at zero because this mode counts it up per spawn in instantiateEnemy
		// instead of using the stage's enemy number.
		if ( gameBehaviour != null )
			gameBehaviour.enemy_remain = 0;
	}
	
	
	protected override void Update() {
		// 準備待ち
		if ( state == GameState.prepare && Time.time > startTime) {
			state = GameState.play;
		}
		
		// 再生中であることを確認
		if (state != GameState.play) { return; }
		
		// Spawning stops for good once the player has died.
		if ( (network.Time - oldTime) > checkInterval && playerDead == false ) {
			oldTime = network.Time;
			
			enmCheck();
		}
	}
	
	/// <summary>
	/// Each call spawns a whole wave, however many enemies remain. A boss gets half the boss prep
	/// time and no pre-wait, and oldTime is pushed forward by the same amount so the next wave
	/// comes that much later. Once the floor's waves are used up, NextStage loads the next floor.
	/// </summary>
	void enmCheck() {
		List<Vector2> posList = getPosList();
		
		totalWave++;
		currentWave++;
		List<Data.EnemyData> enmdatas = stageWave[currentWave-1];
		foreach( Data.EnemyData ed in enmdatas ) {
			// ポジションをランダムで選択
			int index = Random.Range(0, posList.Count);
			Vector2 npos = posList[index];
			
			if ( ed.isBoss ) {
				StartCoroutine( bossAppear( npos, ed, prepareBossTime / 2.0f, 0f ) );
				oldTime += prepareBossTime / 2.0f;
			}
			else {
				instantiateEnemy( npos, ed );
			}
		}

		if (stageWave.Count <= currentWave) {	// 敵が湧かなくなったら次のステージに
			NextStage();
		}
	}

	/// <summary>
	/// Advances floor 1..10, then stage 1..3, then starts a new round with stage.level raised up to
	/// 5. From stage 3, floor 10: floor 11 rolls to stage 4, which rolls to a new round, so the
	/// next name is "stage_1_1".
	/// </summary>
	private void NextStage() {
		floorNum++;
		if (floorNum > 10) {
			stageNum++;
			floorNum = 1;
			if (stageNum > 3) {
				if (stage.level < 5) {
					stage.level++;
				}
				round++;
				if (round >= int.MaxValue) {
					endRound = true;
				}
				stageNum = 1;
			}
		}
		string stname = "stage_" + stageNum + "_" + floorNum;
		VALRAVIO.Stage.StageDefine nextStage = VALRAVIO.AG06Lib.stageDB[stname];
		// Only the wave list comes from the next stage; spawn points and player position still
		// come from the stage set in InitStage.
		stageWave = nextStage.wave;
		currentWave = 0;
	}

	/// <summary>
	/// Ends with three stars, no gold and no releases.
	/// </summary>
	protected override void stageClear() {
		if ( state == GameState.end ) {
			// 一応
			return;
		}
		state = GameState.end;
		interlude = false;
		
		stageEnd();

		// ステージクリア処理へ
		gameBehaviour.ClearBehaviour( 0, false, false, 3, true );
	}


	protected override void stageFailed () {
		if ( state == GameState.end ) {
			// 一応
			return;
		}
		state = GameState.end;
		interlude = false;

		stageEnd();

		//ゲーム設定
		gameBehaviour.FailedBehaviour( 0, true );
	}

	/// <summary>
	/// Closes the last combo into maxCombo, saves the score through the player data (its result
	/// goes into highScore) and submits it.
	/// </summary>
	protected override void stageEnd() {
		if (ComboNum > maxCombo) maxCombo = ComboNum;
		highScore = SceneManager.MyplayerDataNew.addGameScore(pd.ChrNum, point, totalWave, maxCombo);
		sendScore();
	}

	/// <summary>
	/// Runs only when useSocial is 1; authenticates first if needed, then reports point to the
	/// board keyed by the character number and ignores the result.
	/// </summary>
	public void sendScore() {
		if(VALRAVIO.Data.PlayerData.useSocial == 1){
		Dictionary<int, string> boardIdMap = new Dictionary<int, string> {
			{ 1, "YOUR_LEADERBOARD_ID_1" },
			{ 2, "YOUR_LEADERBOARD_ID_2" },
			{ 3, "YOUR_LEADERBOARD_ID_3" },
			{ 4, "YOUR_LEADERBOARD_ID_4" },
			{ 5, "YOUR_LEADERBOARD_ID_5" },
			{ 6, "YOUR_LEADERBOARD_ID_6" }
		};
		if (!Social.localUser.authenticated) {
			Social.localUser.Authenticate ((bool success) => {
				if (success) {
					Social.ReportScore(point,
					                   boardIdMap[pd.ChrNum],
					                   (bool success_l) => {}
					);
				}
			});
		} else {
			Social.ReportScore(point,
			                   boardIdMap[pd.ChrNum],
			                   (bool success) => {}
			);
		}
		}	
	}

	/// <summary>
	/// Player hits extend an open combo window by one second, capped at two seconds ahead; an
	/// expired window is not extended. At time 10 with the window ending at 11.8, it becomes 12.8
	/// and is capped to 12.
	/// </summary>
	public override void dmg( string attackTag, string dmgTag, int dmg, bool isdead ) {
		if ( attackTag == "pl1" ) {
			if ( endComboTime >= Time.time ) {
				endComboTime += 1f;
				if ( endComboTime - Time.time > 2f )
					endComboTime = Time.time + 2f;
			}
		}
	}

	/// <summary>
	/// If the window has closed, the old combo is saved to maxCombo and a new window opens for
	/// comboTime seconds. Each kill adds its place in the combo, so three kills in one window score
	/// 1+2+3 = 6.
	/// </summary>
	public override void delenm(enemy02 enm) {
		if ( endComboTime < Time.time ) {
			if (ComboNum > maxCombo) maxCombo = ComboNum;
			ComboNum = 0;
			endComboTime = Time.time + comboTime;
		}
		ComboNum++;
		point += ComboNum;
		base.delenm(enm);
		// Cancels the growth count that growthEnem adds back, since instantiateEnemy here already
		// adds one per successor.
		if ( enm.growth != null && gameBehaviour != null ) gameBehaviour.enemy_remain -= enm.growth.Length;
	}

	protected override GameObject instantiateEnemy(Vector2 pos, Data.EnemyData eData) {
		if ( gameBehaviour != null ) gameBehaviour.enemy_remain++;
		return base.instantiateEnemy(pos, eData);
	}
	
	/// <summary>
	/// Stops further spawning before the base fails the stage.
	/// </summary>
	public override void deadPlayer(Player player) {
		playerDead = true;
		base.deadPlayer(player);
	}

	/// <summary>
	/// Skips the three-argument base overload and spawns directly at stage.playerPosition with id
	/// 0.
	/// </summary>
	[MyRPC]
	public override MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info) {
		Vector3 position = stage.playerPosition;
		int id = 0;
		bool isChangeWeapon = false;
		MyNetworkView view = base.spawnPlayer(owner, pDataStream, position, Quaternion.identity, isChangeWeapon, id );

		// 維持する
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
