/*
 * Drives matchmaking on top of MyNetwork: StartMatching asks for the room list, and when the list
 * arrives while unconnected, FindRoom either joins a random open room or hosts a new one. Rooms
 * already tried are remembered by address and GUID and skipped on the next pass. A failed
 * connection requests the list again, at most twice per StartMatching. A socket or thread creation
 * failure also moves hosting to the next port.
 */
using UnityEngine;
using System.Collections.Generic;

using NetworkLib;

namespace VALRAVIO.NetworkGame
{
	internal class RoomMatching
	{

		public static string GameName = "jp.ash.ag06";

		private MyNetwork	mainNetwork;
		private MatchingType  type;


		public delegate void OnEvent(string srt);

		public event OnEvent OnMsg;
		public int MaxPlayer = 8 ;
		public int RandomMax = 6 ;
		private int port = 25002;

		public RoomMatching(MyNetwork mainNetwork, MatchingType type = MatchingType.NONE)
		{
			this.mainNetwork = mainNetwork;
			this.type = type;
			mainNetwork.MasterServerEvent	+= OnMyMasterServerEvent;
			mainNetwork.FailedToConnect		+= OnFailedConnect;
		}


		public void StartMatching(){
			if( OnMsg != null ) OnMsg("ルーム検索");
			count = 0;
			mainNetwork.ClearRoomList();

			mainNetwork.RequestRoomList( GameName );
		}
		private int count;
		public void ReMatching(){
			count ++;
			if(count >=3) return;
			mainNetwork.ClearRoomList();

			mainNetwork.RequestRoomList( GameName );
		}


		private class roomData
		{
			public MyHostData room;
			public Ping ping;
		}


		private List<string> ConnectHist = new List<string>();
		public void FindRoom(){


			// Integer Random.Range excludes the upper bound, so max falls between RandomMax and
			// MaxPlayer inclusive, 6 to 8 by default.
			int max = Random.Range(RandomMax, MaxPlayer+1);

			List<roomData> RoomList = new List<roomData>();
			List<string> History = new List<string>();

			foreach(var room in mainNetwork.RoomList){
				if(type == MatchingType.BattleRoyal
				   && room.comment == RoomState.BR_PLAY.ToString()) continue;

				if(room.playerNum >= room.playerLimit
				   || room.playerNum >= max) continue;

				string roomID = getRoomID ( room );

				foreach(string hist in ConnectHist)
				{
					if(roomID == hist) { //ハッシュ
						History.Add( hist );
					}else{

					}
				}
				if(History.Contains(roomID)) continue;

				roomData info = new roomData();
				info.room = room;
				RoomList.Add(info);
			}
			// Only tried rooms that are still listed and passed the filters survive, so a room
			// dropped from the list can be tried again later.
			ConnectHist = History;



			//対戦カードなし -> サーバー側
			if(RoomList.Count == 0){
				if( OnMsg != null ) OnMsg("ルーム数 0 -> START SERVER" );

				// Hosting passes MaxPlayer - 1, which is 7 by default.
				mainNetwork.StartServer( MaxPlayer - 1, port );

			}else{ //クライアント側

				if( OnMsg != null ) OnMsg("ルーム数 " + mainNetwork.RoomList.Length + " -> Conneect" );

				int ran = Random.Range(0, RoomList.Count);
				var target = RoomList[ran].room;

				mainNetwork.Connect(target);
				// Recording the target lets the retry after a failed connect skip it.
				ConnectHist.Add( getRoomID(target) );
			}
		}

		public void startServer(){
			if( OnMsg != null ) OnMsg("Call -> START SERVER" );

			mainNetwork.StartServer( MaxPlayer - 1, port );
		}



		private string getRoomID(MyHostData room){
			return room.ip + ":" +room.GUID;
		}
		
		private void OnMyMasterServerEvent(MyMasterServerEvent msEvent)
		{
			if(OnMsg != null) OnMsg("マッチングサーバーから応答 : " + msEvent);

			// A list that arrives once connected is ignored.
			if(msEvent == MyMasterServerEvent.RoomListReceived && !mainNetwork.IsConnected){
				FindRoom();
			}
		}


		private void OnFailedConnect( MyNetworkConnectionError error )
		{
			if(error == MyNetworkConnectionError.CreateSocketOrThreadFailure){ //接続に必要なソケット又はスレッドを作成できない場合
				// port is read only by StartServer, so the next hosting attempt uses the new port.
				port ++;
			}

			ReMatching();
		}

		private void msg(string text, float sec)
		{
			BaseBehaviour.TestMessage( text, sec );
		}




//テストようですよ
		private void TestInit(){
		}

		private void TestClean(){
		}
//テストようですよ




		public void Clean(){
			mainNetwork.MasterServerEvent -= OnMyMasterServerEvent;
			mainNetwork.FailedToConnect -= OnFailedConnect;
			mainNetwork = null;

		}

	}
}
