/*
 * Runs a wave-based stage over the network. InitStage loads a stage definition, and the local
 * player's first spawn moves the state from wait to prepare. Update then moves prepare to play
 * after a short delay and polls waveCheck every frame. Enemies are created by network
 * instantiation and counted in enmCount, and waveCheck spawns the next wave only once that count
 * reaches zero; running out of waves leads to stageClear. A player death leads to stageFailed.
 * Both endings compute gold and progress, call the stageEnd hook and hand off to GameBehaviour,
 * while a static timer tracks ElapsedTime for rewards and boss rush records.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NetworkLib;

using VALRAVIO;
using Stage = VALRAVIO.Stage;
using Scenes = VALRAVIO.Scenes;
using Data = VALRAVIO.Data;


public class GameManager : MyMonoBehaviour {
	//---------------------------------------------------------------------------------------------
	// Debug
	//---------------------------------------------------------------------------------------------
	const string LABEL = "[GameManager]";
	const string DEBUGKEY = "game";

	//---------------------------------------------------------------------------------------------
	// Static Enum
	//---------------------------------------------------------------------------------------------
	public enum UnitType { Player, Enemy }

	//---------------------------------------------------------------------------------------------
	// Static
	//---------------------------------------------------------------------------------------------
	public static bool isChangeStatus = false;

	/// <summary>
	/// Copied from the current stage in InitStage; being static, they are shared by every manager
	/// instance.
	/// </summary>
	public static float wall_disturb = 0f;
	public static int wall_dmg = 0;
	
	//---------------------------------------------------------------------------------------------
	// Enum
	//---------------------------------------------------------------------------------------------
	protected enum GameState { wait, prepare, play, end };
	
	//---------------------------------------------------------------------------------------------
	// Field
	//---------------------------------------------------------------------------------------------
	protected Stage.StageDefine stage;
	public GameBehaviour gameBehaviour;
	
	/// <summary>
	/// Backing field for state: always assign through the property, because its setter runs side
	/// effects that writing _state would skip.
	/// </summary>
	GameState _state = GameState.wait;
	protected GameState state {
		get { return _state; }
		set {
			GameState before = _state;

			_state = value;
			// Moving from wait to prepare starts the timer from zero and plays stage.bgm, or
			// "stage" plus the first rank number (rank_snum[0] of 2 gives "stage2"). Boss rush
			// stages pause the timer again at once. Entering end stops the timer.
			if ( _state == GameState.prepare ) {
				// wait -> prepare
				if ( before == GameState.wait ) {
					TimerStart();
					string bgm;
					if ( stage.bgm != null ) {
						bgm = stage.bgm;
					}
					else {
						bgm = "stage" + stage.rank_snum[0];
					}
					AG06Lib.sound.playBGM(bgm);

					// ブラストラッシュであれば一時停止
					if ( stage.isBossRush ) {
						TimerStop();
					}
				}
				// Checked on every entry into prepare, not only the first, so an interlude can
				// also hide the local units; forcePrepare then holds prepare until startGame shows
				// them again.
				if ( GameBehaviour.isOpengin(stage, SceneManager.MyplayerData) ) {
					forcePrepare = true;
					CEnemy myself = NetworkManager.GetMySelf();
					if ( myself != null ) {
						myself.gameObject.SetActive(false);
					}
					Player localPlayer = null;
					foreach ( Player unit in NetworkManager.GetPlayerUnits() ) {
						if ( unit.owner.isLocal ) {
							localPlayer = unit;
						}
					}
					if ( localPlayer != null ) {
						localPlayer.gameObject.SetActive(false);
					}
				}
			}
			else if ( _state == GameState.end ) {
				TimerStop();
			}
		}
	}
	
	/// <summary>
	/// Time.time after which Update may move prepare to play; always set to the current time plus
	/// prepare_wait.
	/// </summary>
	protected float startTime;

	protected int currentWave;
	protected int waveNum;
	/// <summary>
	/// Live enemies plus pending delayed spawns; waveCheck waits for zero. bossAppear and
	/// growthEnem hold an extra count while their spawn is delayed.
	/// </summary>
	protected int enmCount;

	private int prepare_wait = 2;

	public int rushStage = 1;
	protected float prepareBossTime = 3f;

	protected VALRAVIO.Data.PlayerData pd;

	/// <summary>
	/// Shared timer in seconds: counts up in most scenes and down in the team scene, as TimeCount
	/// shows.
	/// </summary>
	public static float ElapsedTime;

	// 準備状態が強制されるか
	private bool forcePrepare;
	/// <summary>
	/// In boss rush, set when a wave is spawned so the next time the field empties pauses for an
	/// interlude instead of spawning; startGame clears it.
	/// </summary>
	public bool interlude;

	private Player player;
	private CEnemy cplayer;

	/// <summary>
	/// HP ratio thresholds for three and two stars in stageClear.
	/// </summary>
	private float clear3 = 0.75f;
	private float clear2 = 0.5f;

	private bool bossEffectSkip;

	/// <summary>
	/// Static, so the timer's running state is shared by all managers.
	/// </summary>
	protected static bool isTimer = false;
	private float oldNetworkTime;

	/// <summary>
	/// Saved player data streams keyed by owner; respawn reads the owner's entry, so it must be
	/// filled before that player respawns.
	/// </summary>
	public Dictionary<INetworkPlayer, MyByteStream> networkPlayerData;

	public static float hpper = 1.0f;
	//---------------------------------------------------------------------------------------------
	// MonoBehaviour Event
	//---------------------------------------------------------------------------------------------

	protected virtual void Awake() {
		// Starts from a fixed stage definition with no GameBehaviour, so no stage is shown yet.
		InitStage(VALRAVIO.AG06Lib.stageDB["stage_1_2"], null, false);

		// Battle royal scenes do not subscribe, so this manager never sends the spawnPlayer
		// request there.
		if ( SceneManager.currentScene != Scenes.Scene.Game_Network_BattleRoyal )
		{
			// ネットワーク　レベルロード完了時のコールバック
			network.NetworkLevelLoaded += new MyNetwork.NetworkEvent( OnMyNetworkLoadedLevel );
		}

		pd = SceneManager.MyplayerData;
	}

	/// <summary>
	/// Rebinds the manager to a stage and resets the wave counter. waveNum keeps its previous value
	/// when the stage has no wave list, and the GameBehaviour receives the stage only when
	/// isStageShow is set and gb is not null.
	/// </summary>
	public virtual void InitStage(Stage.StageDefine stage, GameBehaviour gb, bool isStageShow = true) {
		this.stage = stage;

		if ( stage.wave != null )
			this.waveNum = stage.wave.Count;

		this.gameBehaviour = gb;
		if ( gameBehaviour != null )
			gameBehaviour.enemy_remain = stage.enemyNum;

		wall_disturb = stage.wall_disturb;
		wall_dmg = stage.wall_dmg;

		currentWave = 0;
		if ( isStageShow && gameBehaviour != null )
			this.gameBehaviour.stage = stage;
	}
	
	/// <summary>
	/// Asks the server, through the spawnPlayer RPC, to create this client's player from its
	/// serialized player data, then fades out the black screen.
	/// </summary>
	protected void OnMyNetworkLoadedLevel() {
		// こっそり送信
		networkView.RPCMode("spawnPlayer", MyRPCMode.Server, network.MyPlayer, pd.getByteStream());
		ScreenUtil.BlackScreenOut(null, false);
	}
	
	/// <summary>
	/// Prepare becomes play once Time.time passes startTime and forcePrepare is clear; waveCheck
	/// then runs in that same frame and every later frame of play.
	/// </summary>
	protected virtual void Update() {
		if (isTimer) {
			TimeCount();
		}

		// 準備待ち
		if ( state == GameState.prepare
		  && forcePrepare == false
		  && Time.time > startTime)
		{
			state = GameState.play;
		}

		// ウェーブチェック
		if (state == GameState.play) {
			waveCheck();
		}
	}

	/// <summary>
	/// Pauses a boss rush between waves: forcePrepare keeps Update from returning to play, and only
	/// startGame clears it.
	/// </summary>
	private void Interlude() {
		forcePrepare = true;
		state = GameState.prepare;
		TimerStop();
		gameBehaviour.Interlude(currentWave);
	}

	/// <summary>
	/// Play resumes prepare_wait seconds after this call. With isStart it shows the local units
	/// hidden on entering prepare; otherwise it continues a boss rush by advancing rushStage,
	/// playing the boss BGM, healing and resuming the timer without a reset.
	/// </summary>
	public void startGame(bool isStart = true) {
		interlude = false;
		
		forcePrepare = false;
		startTime = Time.time + prepare_wait;

		if ( isStart ) {
			CEnemy myself = NetworkManager.GetMySelf();
			if ( myself != null ) {
				myself.gameObject.SetActive(true);
			}
			Player localPlayer = null;
			foreach ( Player unit in NetworkManager.GetPlayerUnits() ) {
				if ( unit.owner.isLocal ) {
					localPlayer = unit;
				}
			}
			if ( localPlayer != null ) {
				localPlayer.gameObject.SetActive(true);
			}
		}
		else {
			rushStage++;
			VALRAVIO.AG06Lib.sound.playBGM("boss");
			heal();
			TimerStart(false);
		}

	}

	/// <summary>
	/// Heals the local unit and the player by stage.heal percent of maxhealth over a two-second
	/// tween; maxhealth 200 with heal 30 gives healPoint 60. Each tick heals healPoint times the
	/// progress since oldval, truncated, and oldval moves only when at least one point was applied,
	/// so fractions accumulate instead of being lost. The tick at 1 heals healPoint minus what was
	/// already given, so the total is exactly healPoint.
	/// </summary>
	private void heal() {
		cplayer = NetworkManager.GetMySelf();
		int time = 2;
		int maxHP = cplayer.maxhealth;
		int heal = 0;
		int healPoint = (int)(maxHP * stage.heal / 100f);
		float oldval = 0;

		X2D.Animation.DTweener.AddTimer( time
									   , delegate(float val) {
											int _healval = 0;
											if ( val == 1f ) {
												_healval = healPoint - heal;
											}
											else {
												float per = val - oldval;
												_healval = (int)(healPoint * per);
												if ( _healval > 0 )
													oldval = val;
											}
											heal += _healval;
											cplayer.heal(_healval);
											player.heal(_healval);
										  });
	}

	/// <summary>
	/// The clear check comes before the interlude check, so the last wave goes straight to
	/// stageClear. In boss rush a wave spawn sets interlude, and the next empty field runs
	/// Interlude instead of spawning. After the increment currentWave counts from 1, hence the
	/// minus one when indexing stage.wave.
	/// </summary>
	private void waveCheck() {

		// 敵が残っているかチェック
		if ( enmCount > 0 )
			return;

		// ウェーブ終了確認
		if ( currentWave >= waveNum ) {
			stageClear();
			return;
		}

		// 間奏確認
		if ( interlude == false ) {
			if ( stage.isBossRush ) {
				interlude = true;
			}
		} else {
			Interlude();
			return;
		}

		// 敵が残っていなかったらウェーブを進める
		currentWave++;

		List<Data.EnemyData> enmdatas = stage.wave[currentWave - 1];

		// ポジション取得
		List<Vector2> posList = getPosList();

		
		// インスタンス作成
		foreach( Data.EnemyData ed in enmdatas ) {
			// ポジションをランダムで選択
			int index = Random.Range(0, posList.Count);
			// Positions are drawn independently, so several enemies may share one point.
			Vector2 npos = posList[index];

			// Bosses spawn after a delayed intro; bossAppear keeps enmCount above zero in the
			// meantime.
			if ( ed.isBoss ) {
				StartCoroutine( bossAppear( npos, ed, prepareBossTime, 3f ) );
			}
			else {
				instantiateEnemy( npos, ed );
			}
		}
	}

	/// <summary>
	/// Keeps spawn points whose viewport coordinates fall outside 0..1, so enemies appear off
	/// screen. If every point is visible, it falls back to the stage's full spawn list.
	/// </summary>
	protected virtual List<Vector2> getPosList() {
		List<Vector2> posList = new List<Vector2>();
		
		// カメラの外側から出現させる
		Camera currentCamera = cam.currentCam.camera;
		foreach ( Vector2 pos in stage.spawnPosition ) {
			Vector2 v = currentCamera.WorldToViewportPoint( pos );
			if ( 0 > v.x || v.x > 1 || 0 > v.y || v.y > 1 )  {
				posList.Add( pos );
			}
		}

		if ( posList.Count == 0 ) {
			Debug.Log( "can not be made ​​to appear to the enemy outside the camera" );
			posList = stage.spawnPosition;
		}
		return posList;
	}

	/// <summary>
	/// Holds one enmCount for the whole delay so waveCheck cannot advance; instantiateEnemy adds
	/// the boss's own count before the final decrement. The intro waits waitboss seconds with the
	/// BGM stopped for the last 0.3 (waitboss 3 gives 2.7 s, then 0.3 s), plays the boss sound and
	/// animation for sec seconds, then starts the boss BGM. In boss rush it plays for the first
	/// boss only and resumes the timer without a reset. The spawn point is drawn fresh afterwards.
	/// </summary>
	protected IEnumerator bossAppear( Vector3 pos, Data.EnemyData edata, float sec, float waitboss = 3.0f ) {
		enmCount++;
		if ( bossEffectSkip == false ) {
			float wait = 0.3f;
			if (waitboss > 0.3f) {
				yield return new WaitForSeconds( waitboss - wait );
				AG06Lib.sound.stopBGM();
				yield return new WaitForSeconds( wait );
			} else {
				AG06Lib.sound.stopBGM();
				yield return new WaitForSeconds( wait );
			}
			AG06Lib.sound.stopBGM();
			// BOSS表示SE
			AG06Lib.sound.playSE("45");
			gameBehaviour.bossAnim( sec );
			BackgroundManager.self.setBG();
			yield return new WaitForSeconds( sec );
			// BOSS表示SE
			AG06Lib.sound.stopSE("45");
			AG06Lib.sound.stopBGM();
			AG06Lib.sound.playBGM("boss");
			if ( stage.isBossRush ) {
				bossEffectSkip = true;
				// 一時停止解除
				TimerStart(false);
			}
		}

		// ポジション取得
		List<Vector2> poslist = getPosList();
		
		int index = Random.Range(0, poslist.Count);
		Vector2 npos = poslist[index];

		instantiateEnemy( npos, edata );

		enmCount--;
	}
	
	/// <summary>
	/// Sends tag, enemy id, stage level and an id of 0 as instantiation data, attaches an enemy02
	/// linked to this manager, registers it, and counts it in enmCount; delenm or growthEnem later
	/// decrements that count.
	/// </summary>
	protected virtual GameObject instantiateEnemy(Vector2 pos, Data.EnemyData eData) {
		string tag = GetTag( UnitType.Enemy, null );

		// インスタンス生成時の情報を作る
		MyByteStream stream = new MyByteStream();
		stream.Serialize(ref tag);
		stream.Serialize(ref eData.eid);
		stream.Serialize(ref stage.level);
		int id = 0;
		stream.Serialize(ref id);

		// インスタント生成
		MyNetworkView networkView = network.Instantiate(2, pos, Quaternion.identity, eData.model, stream, true);
		GameObject enmObj = networkView.gameObject;

		// コンポーネント取得
		enemy02 cenm = enmObj.AddComponent<enemy02>();
		//Status
		cenm.setStatus(eData.Status, eData.bullet, eData.growth, stage.level);

		cenm.mn = this;

		cenm.networkView = networkView;
		// The unit sends its own rotation only when the enemy data does not sync rotation.
		cenm.isUnitSendRotation = !eData.isSyncRotation;
		cenm.SetSync((MyNetworkRigidbody2D)networkView.observed);

		NetworkManager.AddEnemyUnit(cenm);

		enmCount++;

		return enmObj;
	}

	/// <summary>
	/// Like instantiateEnemy, but with explicit levels and id: the tag defaults to the player tag,
	/// hplv is sent where the stage level would be, and enmCount is not raised, so an NPC never
	/// holds back a wave.
	/// </summary>
	public virtual MyNetworkView instantiateNPC(Data.EnemyData eData, string tag, int powlv, int hplv, int stalv, Vector3 position, int id) {
		// インスタンス生成時の情報を作る
		if ( tag == null ) {tag = GetTag( UnitType.Player, null );}
		MyByteStream stream = new MyByteStream();
		stream.Serialize(ref tag);
		stream.Serialize(ref eData.eid);
		stream.Serialize(ref hplv);
		stream.Serialize(ref id);

		// インスタント生成
		MyNetworkView networkView = network.Instantiate(2, position, Quaternion.identity, eData.model, stream, true);
		GameObject enmObj = networkView.gameObject;
		
		// コンポーネント取得
		enemy02 cenm = enmObj.AddComponent<enemy02>();
		//Status
		cenm.setStatus(eData.Status, eData.bullet, eData.growth, powlv, hplv, stalv);

		cenm.mn = this;

		cenm.networkView = networkView;
		cenm.isUnitSendRotation = !eData.isSyncRotation;
		cenm.SetSync((MyNetworkRigidbody2D)networkView.observed);

		cenm.id = id;

		NetworkManager.AddEnemyUnit(cenm);

		return networkView;
	}

	/// <summary>
	/// Records the network time baseline that TimeCount measures from; isReset false resumes from
	/// the current ElapsedTime.
	/// </summary>
	protected void TimerStart(bool isReset = true) {
		isTimer = true;
		oldNetworkTime = network.Time;
		if( isReset )
			ElapsedTime = 0;
	}

	protected void TimerStop() {
		isTimer = false;
	}
	
	/// <summary>
	/// In the team scene ElapsedTime counts down by the network time passed since the last call, so
	/// network time going from 10.0 to 10.5 subtracts 0.5; elsewhere it counts up by frame time.
	/// </summary>
	protected void TimeCount() {
		if ( SceneManager.currentScene == Scenes.Scene.Game_Network_Team )
		{
			float progressionTime = network.Time - oldNetworkTime;
			ElapsedTime -= progressionTime;

			oldNetworkTime = network.Time;
		}
		else {
			ElapsedTime += Time.deltaTime;
		}
	}

	// 引数の内容をもとに、セットすべきタグ名を返します。
	public virtual string GetTag( UnitType type, INetworkPlayer owner )
	{
		// The base version ignores owner: players always get "pl1" and everything else "enm".
		string tag = string.Empty;

		if ( type == UnitType.Player ) {
			tag = "pl1";
		}
		else {
			tag = "enm";
		}

		return tag;
	}

	//---敵の位置把握
	public virtual GameObject SerchTarget( GameObject origin, string attackTag = null ) {
		// Base targeting ignores attackTag and asks NetworkManager for a player unit based on
		// origin's transform.
		return NetworkManager.SerachPlayerUnit( origin.transform );
	}

	/// <summary>
	/// An enemy with growth keeps its enmCount until growthEnem has spawned its successors, so the
	/// wave cannot be judged empty during the 0.3 s gap. enemy_remain drops here and rises again by
	/// the growth count later.
	/// </summary>
	public virtual void delenm(enemy02 enm) {
		network.Destroy(enm.GetComponent<MyNetworkView>(), true);
		if ( enm.growth != null ) {
			StartCoroutine( growthEnem( enm.growth, enm.transform.localPosition ) );
		}
		else {
			enmCount--;
		}
		if (gameBehaviour != null) gameBehaviour.enemy_remain--;
	}

	/// <summary>
	/// Each successor adds its own enmCount in instantiateEnemy before the parent's count is
	/// released at the end.
	/// </summary>
	IEnumerator growthEnem(Data.EnemyData[] growth, Vector2 pos ){
		yield return new WaitForSeconds(0.3f);
		foreach ( Data.EnemyData ed in growth ) {
			instantiateEnemy( pos, ed );
		}
		if ( gameBehaviour != null ) gameBehaviour.enemy_remain += growth.Length;
		enmCount--;
	}
	
	//プレイヤー死亡時
	public virtual void deadPlayer(Player player) {
		// In the base game any player death fails the stage.
		stageFailed();
	}

	public virtual void dmg( string attackTag, string dmgTag, int dmg, bool isdead ) {

	}
	
	/// <summary>
	/// Both endings return early once in end, so a second call does nothing; entering end also
	/// stops the timer.
	/// </summary>
	[MyRPC]
	protected virtual void stageClear() {
		if ( state == GameState.end ) {
			// 一応
			return;
		}
		state = GameState.end;
		interlude = false;

		

		//ドロップ金額
		int gold = AG06Lib.getGold(stage.rank_snum[0], stage.rank_snum[1]);
		// hpPer is read as a fraction: exactly 1 doubles the gold outside boss rush, and the same
		// value sets the stars below.
		float hp = NetworkManager.GetMySelf().hpPer;
		if ( hp == 1f && !stage.isBossRush ) {	// ブラストラッシュ以外でHPが満タンならお金2倍
			gold *= 2;
		}

		// ブラストラッシュであれば特別な報酬計算
		if ( stage.isBossRush ) {
			// Boss rush replaces the gold entirely rather than adding to it.
			gold = calcBossRushGold(true);
		}

		pd.Gold += gold;


		//星
		int star = 1;
		// Example: hpPer 0.6 is below 0.75 but at least 0.5, so it earns 2 stars.
		if ( hp >= clear3 ) {
			star = 3;
		}
		else if ( hp >= clear2 ) {
			star = 2;
		}



		// クリアステージ
		if ( stage.isBossRush == false ) {
			// A positive stage check raises the stage release flags, and the value 4 also raises
			// the character release flag.
			int stspost = pd.GetStageCheck(stage);
			if ( stspost > 0 ) {
				BaseBehaviour.stageRelease = true;
				BaseBehaviour.stageCheck = stspost;
				if ( stspost == 4 ) {
					BaseBehaviour.chrRelease = true;
				}
			}
			pd.SetClearStage(stage, star);
		}
		else {
			// Boss rush records the boss number, the elapsed time and the current character
			// instead of stars.
			int boss = stage.rank_snum[1];
			pd.setBossRush(boss, ElapsedTime, pd.ChrNum);
		}


		// キャラクターの解放
		bool release_chr = false;
		if ( stage.release_chr > 0 ) {
			release_chr = pd.ReleaseChr(stage.release_chr);
		}
		if ( release_chr ) {
			BaseBehaviour.chrRelease = true;
		}


		// 武器の解放
		bool release_weapon = false;
		if ( stage.release_weapon[0] > 0 ) {
			release_weapon = pd.ReleaseWeapon(stage.release_weapon[0], stage.release_weapon[1]);
		}
		if ( release_weapon ) {
			// The weapon flag is raised only when the released weapon belongs to the character in
			// use.
			if ( pd.ChrNum == pd.chrID(stage.release_weapon[0]) ) {
				// 今使用しているキャラクターで解放した武器のキャラクターが同じ場合
				BaseBehaviour.weaponRelease = true;
			}
		}

		
		// stageEnd runs before ClearBehaviour, so overrides finish their bookkeeping before the
		// result screen.
		stageEnd();

		// ステージクリア処理へ
		gameBehaviour.ClearBehaviour( gold, release_weapon, release_chr, star, true );
	}


	[MyRPC]
	protected virtual void stageFailed () {
		if ( state == GameState.end ) {
			// 一応
			return;
		}
		state = GameState.end;
		interlude = false;

		//敗北金額
		int gold = AG06Lib.getGold(stage.rank_snum[0], stage.rank_snum[1]);
		// Failure pays half the stage gold scaled by the share of waves finished: 1000 gold with
		// waveNum 5 and currentWave 3 gives 500 * 2/5 = 200.
		gold = (int)(((gold / 2.0f) * ((float)(currentWave-1) / (float)waveNum)));
		// ブラストラッシュであれば特別な報酬計算
		if ( stage.isBossRush ) {
			gold = calcBossRushGold(false);
			int boss = stage.rank_snum[1];
			// On failure the boss rush record gets the number of cleared waves where the win path
			// passes ElapsedTime.
			pd.setBossRush(boss, currentWave - 1, pd.ChrNum);
		}
		pd.Gold += gold;

		stageEnd();

		//ゲーム設定
		gameBehaviour.FailedBehaviour( gold, true );
	}

	/// <summary>
	/// Empty hook run by both endings before the GameBehaviour handoff.
	/// </summary>
	protected virtual void stageEnd() {

	}

	//ブラストラッシュ報酬金額
	private int calcBossRushGold(bool isWin)
	{
		// Waves cleared: all of currentWave on a win, one fewer on a loss.
		int recordWave = currentWave - 1;
		if (isWin)
			recordWave = currentWave;

		int addGold = 150;
		int timeGold = 10;
		// A normal boss rush pays 150 per squared wave and no time bonus. Otherwise it pays 250
		// per squared wave, plus on a win 20 for each second under 600, clamped at zero. A
		// non-normal win at wave 4 with ElapsedTime 250.7 gives 16*250 = 4000 plus 350*20 = 7000,
		// so 11000.
		bool isNomal = stage.isNomalBossRush();

		if (!isNomal)
		{
			addGold = 250;
			timeGold = 20;
		}

		addGold = recordWave * recordWave * addGold;
		if (isWin)
		{
			if (isNomal) {
				timeGold = 0;
			} else {
				timeGold = (600 - (int)ElapsedTime) * timeGold;
				if (timeGold < 0) {
					timeGold = 0;
				}
			}
		} else {
			timeGold = 0;
		}

		return addGold + timeGold;
	}

	/// <summary>
	/// RPC entry called by OnMyNetworkLoadedLevel; spawns at the stage's player position with no
	/// weapon change.
	/// </summary>
	[MyRPC]
	public virtual MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info) {
		return spawnPlayer( owner, pDataStream, false );
	}



	//プレイヤーの生成
	public virtual MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, bool isChangeWeapon) {
		// 初期位置の生成
		Vector3 position;
		position = stage.playerPosition;

		return spawnPlayer( owner, pDataStream, position, Quaternion.identity, isChangeWeapon, 0 );
	}



	//プレイヤーの生成
	public virtual MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, Vector3 postion, Quaternion rot, bool isChangeWeapon, int id ) {

		// タグの初期値
		string tag = GetTag( UnitType.Player, owner );

		// インスタンス生成時の情報を作る
		MyByteStream stream = new MyByteStream();
		// Instantiation data for the player: owner, its player data stream, tag, weapon-change
		// flag and id, in this order.
		stream.Serialize(ref owner);
		stream.Serialize(ref pDataStream);
		stream.Serialize(ref tag);
		stream.Serialize(ref isChangeWeapon);
		stream.Serialize(ref id);
		int recordSet = 1;
		
		// ネットワーク生成
		MyNetworkView networkView = network.Instantiate(3, postion, rot, recordSet, stream, true);

		// The player component links back to this manager.
		Player spawnPlayer = networkView.GetComponent<Player>();

		spawnPlayer.manager = this;
		

		

		// Only the local owner's spawn is kept in player, and only the first one moves wait to
		// prepare, which through the setter starts the timer and BGM.
		if ( network.MyPlayer == owner ) {
			player = spawnPlayer;
			
			// 準備開始
			if (state == GameState.wait ) {
				state = GameState.prepare;
				startTime = Time.time + prepare_wait;
			}
		}

		return networkView;
	}


	/// <summary>
	/// After time seconds, destroys the player and recreates it at a random spawn point from the
	/// owner's saved stream, keeping its weapon-change flag and id; a local owner's self reference
	/// is cleared first.
	/// </summary>
	protected void reSpawn(Player player, float time) {
		StartCoroutine(respawn(player, time));
	}

	IEnumerator respawn(Player player, float time) {
		yield return new WaitForSeconds(time);
		network.Destroy(player.networkView);

		// もっと楽な方法があればここも書き換えたい
		bool isChangeWeapon = player.isWeaponChange;

		INetworkPlayer owner = player.owner;
		if ( owner.isLocal ) {
			NetworkManager.SetMySelf(null);
		}
		
		List<Vector2> posList = getPosList();
		int index = Random.Range(0, posList.Count);

		// networkPlayerData must hold an entry for owner, or the dictionary lookup throws.
		spawnPlayer( owner, networkPlayerData[owner],
					posList[index],
					Quaternion.identity, isChangeWeapon, player.id );

	}
	
	
	/// <summary>
	/// The NPC replacement is created from the old unit's tag, levels and id before the old unit is
	/// destroyed.
	/// </summary>
	protected void reSpawnNPC(enemy02 e, Data.EnemyData edata, float time) {
		StartCoroutine(respawn(e, edata, time));
	}
	
	IEnumerator respawn(enemy02 e, Data.EnemyData edata, float time){
		yield return new WaitForSeconds(time);

		List<Vector2> posList = getPosList();
		int index = Random.Range(0, posList.Count);
		
		instantiateNPC(edata, e.tag, e.powlv, e.hplv, e.stalv, posList[index], e.id);
		
		network.Destroy(e.networkView);
	}

	/// <summary>
	/// Entering end stops the timer; the level-load handler is removed and scene references are
	/// dropped before the base cleanup.
	/// </summary>
	protected override void OnDestroy() {
		state = GameState.end;

		// 痕跡を片付ける
		VALRAVIO.NetworkGame.InstatiateMasterBullet.Clean();

		// ネットワーク　レベルロード完了時のコールバック解除
		if ( network != null ) {
			network.NetworkLevelLoaded -= new MyNetwork.NetworkEvent( OnMyNetworkLoadedLevel );
		}
		
		// 参照系
		stage = null;
		networkPlayerData = null;
		gameBehaviour = null;

		// 親クラスの OnDestroy を呼び出します
		base.OnDestroy();
	}
	/// <summary>
	/// Conditional on UNITY_EDITOR, so calls to these are removed from other builds.
	/// </summary>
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
}
