/*
 * Finds or hosts a team-game room and keeps doing so across matches from one persistent instance.
 * Awake on the first instance hooks the network events and asks for the room list; the list
 * handler joins the first waiting room with a free seat or starts a server, and a started server
 * opens a waiting room and loads the match. StartGame and GameSet switch the room's comment
 * between playing and waiting, so searches skip matches in progress.
 */
using UnityEngine;
using NetworkLib;
using VALRAVIO;
using VALRAVIO.Scenes;
using X2D.Animation;

/// <summary>
/// チーム戦のマッチング。チーム戦のシーンに置く。最初のものが残って試合から試合へ続き、後のシーンのものは消える。
/// ルームを探して入り、入れるルームが無ければ自分がホストになる。空いた席は NetworkGameManagerTeam が NPC で埋める
/// </summary>
public class MatchingManager : MonoBehaviour
{
	private const string GAME_TYPE = "jp.ash.ag06.team";
	private const string ROOM_NAME = "team";
	private const string ROOM_WAIT = "TEAM_WAIT";
	private const string ROOM_PLAY = "TEAM_PLAY";
	private const int PORT = 25002;

	public static MatchingManager manager;
	/** 自分で切断した */
	public static bool IsManualDisconnect = false;

	private MyNetwork network;

	void Awake()
	{
		// A later scene's copy removes itself, leaving the first instance and its event hooks in
		// charge.
		if (manager != null)
		{
			Destroy(gameObject);
			return;
		}
		manager = this;
		DontDestroyOnLoad(gameObject);

		network = NetworkManager.useNetwork;
		network.MasterServerEvent += OnMyMasterServerEvent;
		network.FailedToConnect += OnFailedConnect;
		network.ServerInitialized += OnMyServerInitialized;
		network.DisconnectedFromServer += OnMyDisconnectedFromServer;

		if (!network.IsConnected)
		{
			searchRoom();
		}
	}

	/// <summary>
	/// ホスト: チーム分けと NPC が済んだ。試合中はルームに入れず、自分のプレイヤーを出して時間を計り始める
	/// </summary>
	public static void StartGame()
	{
		MyNetwork network = manager.network;
		network.ChangeRoomInfo(GAME_TYPE, ROOM_NAME, ROOM_PLAY);
		NetworkGameManagerTeam.manager.networkView.RPCMode("spawnPlayer", MyRPCMode.Server, network.MyPlayer, SceneManager.MyplayerData.getByteStream());
		NetworkGameManagerTeam.TimeStart();
	}

	/// <summary>
	/// ホスト: 勝敗が決まった。ルームはまた次の試合を待つ
	/// </summary>
	public static void GameSet()
	{
		manager.network.ChangeRoomInfo(GAME_TYPE, ROOM_NAME, ROOM_WAIT);
	}

	/// <summary>
	/// 次の試合。isChange なら今のルームを出て相手を探し直す。そうでなければ同じルームで、ホストが試合を読み直す
	/// </summary>
	public static void ContinueGame(bool isChange)
	{
		if (isChange)
		{
			manager.network.Disconnect();
			manager.searchRoom();
		}
		else if (manager.network.IsHost)
		{
			manager.loadGame();
		}
	}

	/// <summary>
	/// マルチをやめる。ホストならルームを消す (この後に切断される)
	/// </summary>
	public static void ExitMulti()
	{
		if (manager.network.IsHost)
		{
			manager.network.RemoveRoom();
		}
	}

	/// <summary>
	/// マッチングを片付ける。isCallerLoad が false ならステージ選択へ戻る (true なら呼び出し側が戻す)
	/// </summary>
	public void ClearMatching(bool isCallerLoad)
	{
		// Unhooking and clearing the statics lets the next scene's MatchingManager become the
		// manager and hook afresh instead of destroying itself.
		network.MasterServerEvent -= OnMyMasterServerEvent;
		network.FailedToConnect -= OnFailedConnect;
		network.ServerInitialized -= OnMyServerInitialized;
		network.DisconnectedFromServer -= OnMyDisconnectedFromServer;
		network = null;
		manager = null;
		IsManualDisconnect = false;
		Destroy(gameObject);

		if (!isCallerLoad)
		{
			ScreenUtil.BlackScreenOn(null, delegate(CompleteFuncArg a) {
				SceneManager.LoadScene(Scene.Stage);
			}, true);
		}
	}

	private void searchRoom()
	{
		network.ClearRoomList();
		network.RequestRoomList(GAME_TYPE);
	}

	private void OnMyMasterServerEvent(MyMasterServerEvent msEvent)
	{
		// Also ignores a list that arrives after a connection has been made, so a late list does
		// not start a second join.
		if (msEvent != MyMasterServerEvent.RoomListReceived || network.IsConnected)
		{
			return;
		}
		foreach (MyHostData room in network.RoomList)
		{
			if (room.comment == ROOM_WAIT && room.playerNum < room.playerLimit)
			{
				network.Connect(room);
				return;
			}
		}
		//入れるルームが無い -> ホスト
		network.StartServer(NetworkGameManagerTeam.MaxPlayer - 1, PORT);
	}

	private void OnFailedConnect(MyNetworkConnectionError error)
	{
		// A failed join falls back to hosting, as an empty room list does; the host takes one of
		// the MaxPlayer seats, so with 4 players the server would accept 3 connections.
		network.StartServer(NetworkGameManagerTeam.MaxPlayer - 1, PORT);
	}

	private void OnMyServerInitialized()
	{
		network.CreateRoom(GAME_TYPE, ROOM_NAME, ROOM_WAIT);
		//試合のシーンを読んでいる間なら、その読み込みが試合になる
		loadGame();
	}

	private void OnMyDisconnectedFromServer(MyNetworkDisconnection reason)
	{
		// Only a disconnect this side asked for tears the matching down; any other disconnect
		// leaves it in place.
		if (IsManualDisconnect)
		{
			ClearMatching(false);
		}
	}

	private void loadGame()
	{
		SceneManager.LoadScene(Scene.Game_Network_Team, Scene.Game_Network_Team.ToString(), AG06Lib.stageDB["team"]);
	}
}
