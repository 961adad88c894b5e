/*
 * Drives a matchmaking loop. While searching or waiting for a battle-royal room to fill, the
 * player plays an endless mode on a separate offline MyNetwork. When the host starts, every peer
 * is switched to battle royal on the main network. Init wires handlers on both networks, schedules
 * the offline level load and begins room search. Connection events, RPCs and failed requests then
 * move the flow along: peers register with the server through spawnPlayer, the server answers with
 * ChangeMode, and startCallBR/reciveSpwan spawn each player. Points from both modes add up in
 * point, and the player's pose and weapon state carry across mode switches through
 * isPositionMyBuffer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NetworkLib;

namespace VALRAVIO.NetworkGame
{
    public class MatchingGameManager : MonoBehaviour
    {
        private bool isEndless;
        private bool isBR;
        private GameManager gameManager;
        private GameBehaviour gamebehaviour;
        /// <summary>
        /// Time.time when this peer began hosting; Update starts battle royal waitTime seconds
        /// later.
        /// </summary>
        private float startTime_room;
        private int point;
        private int point_tmp;
        private bool isChangeWeapon;
        /// <summary>
        /// Pose and weapon state saved when a mode ends; while isPositionMyBuffer is true, the next
        /// spawn uses them once instead of the default spawn.
        /// </summary>
        private Vector2 position;
        private Quaternion rotation;
        private bool isPositionMyBuffer;
        private RoomMatching roomMatching;
        private MyNetwork main;
        private MyNetworkView mainView;
        private MyNetwork offline;
        private MyNetworkView offlineView;
        /// <summary>
        /// True from the scheduled offline load until that level finishes; spawning, mode changes
        /// and the start countdown wait on it.
        /// </summary>
        private bool isLevelLoading;
        /// <summary>
        /// Flipped on each OnApplicationPause call.
        /// </summary>
        private bool isBackGround;
        /// <summary>
        /// Failed master-server requests since the last search began.
        /// </summary>
        private int count;
        /// <summary>
        /// Room size: a join that reaches it starts battle royal at once, and NPCs fill the battle
        /// royal up to it.
        /// </summary>
        private int MaxPlayerNum = 5;
        /// <summary>
        /// Seconds a hosted room waits before starting battle royal.
        /// </summary>
        private int waitTime = 20;
        /// <summary>
        /// Bounds for the random delay before searching again.
        /// </summary>
        private int serachFast = 3;
        private int serachSlow = 15;
        /// <summary>
        /// Registration data per owner on the main network, filled by spawnPlayer on the server.
        /// </summary>
        private Dictionary<INetworkPlayer, MyByteStream> playerData = new Dictionary<INetworkPlayer, MyByteStream>();
        /// <summary>
        /// Registration data on the offline network; only the local player is added.
        /// </summary>
        private Dictionary<INetworkPlayer, MyByteStream> playerData_offline = new Dictionary<INetworkPlayer, MyByteStream>();
        private int offlineViewID = 11;

        public static bool setBR = false;

        /// <summary>
        /// Leaves the component disabled, so the Update countdown is off until this peer hosts.
        /// Starts the offline level load after 5 seconds and the room search immediately.
        /// </summary>
        public void Init(MyNetworkView mainView, GameBehaviour gb)
        {
            gamebehaviour = gb;
            gb.stage = AG06Lib.stageDB["br1"];
            main = mainView.network;
            this.mainView = mainView;
            Vector3 serverObjVec = main.serverObjVec;
            string serverObjTag = main.serverObjTag;
            enabled = false;
            // A second network with NetworkType.None runs endless mode locally, independent of
            // room connections.
            offline = new MyNetwork(NetworkType.None, false, serverObjVec, serverObjTag);
            offline.networkMono.name += " offline";
            offlineView = gameObject.AddComponent<MyNetworkView>();
            offlineView.viewID = offline.viewManager.ReservedSceneViewID(offlineViewID);
            offline.NetworkLevelLoaded += OnMyNetworkLoadedLevel;
            main.PlayerDisconnected += OnMyPlayerDisconnected;
            main.DisconnectedFromServer += OnMyDisconnectedFromServer;
            main.PlayerConnected += OnMyPlayerConnected;
            VALRAVIO.Data.PlayerData myData = SceneManager.MyplayerData;
            playerData_offline.Add(offline.MyPlayer, myData.getByteStream());
            main.ServerInitialized += OnMyServerInitialized;
            main.ConnectedToServer += OnConnected;
            main.PlayerLevelLoaded += OnPlayerLoaded;
            main.FailedToRoomRequest += OnFailedToReqest;
            StartCoroutine(levelLoad(5f));
            roomMatching = new RoomMatching(main, MatchingType.BattleRoyal);
            StartCoroutine(searchNewRoom(0f));
        }

        /// <summary>
        /// Once the offline level is up, the main network takes its root object. When not
        /// connected, or when hosting, this peer registers via spawnPlayer; connected clients
        /// register from bufferload instead.
        /// </summary>
        private void OnMyNetworkLoadedLevel()
        {
            isLevelLoading = false;
            main.serverRootObj = offline.serverRootObj;
            if (!main.IsConnected || main.IsHost)
            {
                VALRAVIO.Data.PlayerData myData = SceneManager.MyplayerData;
                mainView.RPCMode("spawnPlayer", MyRPCMode.Server, main.MyPlayer, myData.getByteStream());
                main.MyPlayer.LoadLevelID = 100;
            }
            ScreenUtil.BlackScreenOut(null, false);
        }

        private void OnPlayerLoaded(INetworkPlayer player)
        {
            player.LoadLevelID = 100;
        }

        /// <summary>
        /// A request for endless while already in endless is ignored. Leaving endless saves the
        /// pose and removes its units. The new manager is endless on the offline view, or battle
        /// royal on the main view on the host only; other peers are left with no manager when
        /// switching to battle royal.
        /// </summary>
        [MyRPC]
        private void ChangeMode(bool toEndless)
        {
            if (isEndless && toEndless)
            {
                return;
            }
            if (isEndless)
            {
                EndEndless();
            }
            if (gameManager != null)
            {
                Destroy(gameManager);
            }
            gameManager = null;
            if (toEndless)
            {
                gameManager = gameObject.AddComponent<GameManagerEndless>();
                gameManager.networkView = offlineView;
                startEndless();
            }
            else if (main.IsHost)
            {
                NetworkGameManagerBR brManager = gameObject.AddComponent<NetworkGameManagerBR>();
                brManager.gm = this;
                gameManager = brManager;
                gameManager.networkView = mainView;
                startBR();
            }
        }

        private void startEndless()
        {
            isEndless = true;
            Camera.main.orthographicSize = 12f;
            setBR = false;
            gameManager.InitStage(AG06Lib.stageDB["br1"], null, false);
            INetworkPlayer myPlayer = offline.MyPlayer;
            // Uses a buffered pose once, then clears it; otherwise the default spawn.
            if (isPositionMyBuffer)
            {
                gameManager.spawnPlayer(myPlayer, playerData_offline[myPlayer], position, rotation, isChangeWeapon, 0);
                isPositionMyBuffer = false;
            }
            else
            {
                gameManager.spawnPlayer(myPlayer, playerData_offline[myPlayer], null);
            }
            gameManager.networkPlayerData = playerData_offline;
        }

        private void startBR()
        {
            gameManager.InitStage(AG06Lib.stageDB["br1"], null, false);
            gameManager.networkPlayerData = playerData;
            // E.g. 3 connected players with MaxPlayerNum 5 gives 2 NPCs; none when the room is
            // full.
            int npcNum = MaxPlayerNum - main.PlayerList.Count;
            if (npcNum > 0)
            {
                for (int i = 0; i < npcNum; i++)
                {
                    gameManager.instantiateNPC(null, null, 5, 5, 5, Vector3.zero, 0);
                }
            }
            // Every peer, the host included, is then asked for its own spawn.
            mainView.RPCMode("startCallBR", MyRPCMode.All);
        }

        /// <summary>
        /// Each peer replies to the host with reciveSpwan: with its buffered pose, or with the pose
        /// of its live endless unit, which is then reinitialized. A dead unit is destroyed and a
        /// default spawn requested. While the level is loading, only the camera and setBR change
        /// and no reply is sent.
        /// </summary>
        [MyRPC]
        private void startCallBR(INetworkMessageInfo info)
        {
            Camera.main.orthographicSize = 24f;
            setBR = true;
            if (isLevelLoading)
            {
                return;
            }
            isBR = true;
            NetworkGameManagerBR.SetBR(true);
            CEnemy mySelf = NetworkManager.GetMySelf();
            if (isPositionMyBuffer)
            {
                mainView.RPC("reciveSpwan", info.sender, position, rotation.eulerAngles.z, isChangeWeapon);
                isPositionMyBuffer = false;
            }
            else if (mySelf == null)
            {
                mainView.RPC("reciveSpwan", info.sender);
            }
            else
            {
                Cplayer player = mySelf.GetComponent<Cplayer>();
                if (player.isDead)
                {
                    offline.Destroy(player.networkView);
                    NetworkManager.DelMySelf(mySelf);
                    mainView.RPC("reciveSpwan", info.sender);
                    return;
                }
                Vector2 pos = mySelf.transform.localPosition;
                float angle = mySelf.transform.localRotation.eulerAngles.z;
                bool isWeaponChange = player.WeaponID == 2;
                player.reInit();
                mainView.RPC("reciveSpwan", info.sender, pos, angle, isWeaponChange);
            }
        }

        /// <summary>
        /// Runs on the host. The sender must already be registered by spawnPlayer; otherwise the
        /// dictionary lookup throws.
        /// </summary>
        [MyRPC]
        private void reciveSpwan(Vector2 pos, float angle, bool isChangeWeapon, INetworkMessageInfo info)
        {
            INetworkPlayer sender = info.sender;
            MyByteStream data = playerData[sender];
            gameManager.spawnPlayer(info.sender, data, pos, Quaternion.Euler(0f, 0f, angle), isChangeWeapon, 0);
        }

        [MyRPC]
        private void reciveSpwan(INetworkMessageInfo info)
        {
            INetworkPlayer sender = info.sender;
            MyByteStream data = playerData[sender];
            gameManager.spawnPlayer(info.sender, data, null);
        }

        /// <summary>
        /// Adds half the endless score to point (integer division: 7 gives 3), destroys all offline
        /// units and buffers the local player's pose and weapon state.
        /// </summary>
        private void EndEndless()
        {
            isEndless = false;
            GameManagerEndless endless = (GameManagerEndless)gameManager;
            point += endless.point / 2;
            foreach (Player player in NetworkManager.GetPlayerUnits())
            {
                offline.Destroy(player.networkView);
                if (player.owner.isLocal)
                {
                    NetworkManager.SetMySelf(null);
                    position = player.transform.localPosition;
                    rotation = player.transform.localRotation;
                    isChangeWeapon = player.isWeaponChange;
                    isPositionMyBuffer = true;
                }
            }
            foreach (enemy02 enemy in NetworkManager.GetEnemyUnits())
            {
                offline.Destroy(enemy.networkView);
            }
        }

        /// <summary>
        /// Host only: sends each player its score and pose through endCallBR, destroys all units,
        /// then disconnects.
        /// </summary>
        public void EndBR()
        {
            NetworkGameManagerBR brManager = (NetworkGameManagerBR)gameManager;
            Dictionary<string, ScoreData> tagToPoint = brManager.tagToPoint;
            foreach (Player player in NetworkManager.GetPlayerUnits())
            {
                // Scores are looked up by the unit's tag.
                ScoreData score = tagToPoint[player.tag];
                int playerPoint = score.score;
                Transform playerTransform = player.transform;
                Vector2 pos = playerTransform.localPosition;
                float angle = playerTransform.localRotation.eulerAngles.z;
                mainView.RPC("endCallBR", score.player, playerPoint, pos, angle, player.isWeaponChange);
                main.Destroy(player.networkView);
            }
            foreach (enemy02 enemy in NetworkManager.GetEnemyUnits())
            {
                main.Destroy(enemy.networkView);
            }
            main.Disconnect();
        }

        /// <summary>
        /// Banks the battle-royal score and buffers the pose for the next endless spawn; point_tmp
        /// is cleared so the disconnect handler adds nothing more.
        /// </summary>
        [MyRPC]
        private void endCallBR(int point, Vector2 pos, float angle, bool isWeaponChange)
        {
            isBR = false;
            NetworkGameManagerBR.SetBR(false);
            this.point += point;
            point_tmp = 0;
            position = pos;
            rotation = Quaternion.Euler(0f, 0f, angle);
            isChangeWeapon = isWeaponChange;
            isPositionMyBuffer = true;
        }

        /// <summary>
        /// Runs only while hosting. Once waitTime has passed, all peers are told to start battle
        /// royal; the check stops once isBR is set.
        /// </summary>
        private void Update()
        {
            if (!isBR && !isLevelLoading && Time.time - startTime_room > waitTime)
            {
                mainView.RPCMode("ChangeMode", MyRPCMode.All, false);
            }
        }

        /// <summary>
        /// Going to background ends a hosted battle royal for everyone, or otherwise just
        /// disconnects. Coming back schedules a new search.
        /// </summary>
        private void OnApplicationPause()
        {
            isBackGround = !isBackGround;
            if (isBackGround)
            {
                if (isBR && main.IsHost)
                {
                    EndBR();
                }
                else
                {
                    main.Disconnect();
                }
            }
            else
            {
                // Integer Random.Range excludes the maximum, so the delay is 3 to 14 seconds.
                int sec = Random.Range(serachFast, serachSlow);
                StartCoroutine(searchNewRoom(sec));
            }
        }

        /// <summary>
        /// Same ending rule as going to background.
        /// </summary>
        public void OnGameEnd()
        {
            if (isBR && main.IsHost)
            {
                EndBR();
            }
            else
            {
                main.Disconnect();
            }
        }

        private void OnMsg(string text)
        {
            BaseBehaviour.TestMessage(text, 7f);
        }

        private void OnMsg(string text, float sec)
        {
            BaseBehaviour.TestMessage(text, sec);
        }

        /// <summary>
        /// Server-side registration, always returning null.
        /// </summary>
        [MyRPC]
        private MyNetworkView spawnPlayer(INetworkPlayer owner, MyByteStream pDataStream, INetworkMessageInfo info)
        {
            // A duplicate owner is ignored.
            if (playerData.ContainsKey(owner))
            {
                return null;
            }
            playerData.Add(owner, pDataStream);
            // A newcomer during a running battle royal is switched straight into it.
            if (isBR)
            {
                mainView.RPC("ChangeMode", info.sender, false);
                mainView.RPC("startCallBR", info.sender);
                return null;
            }
            // The join that fills the room starts battle royal for all; e.g. with MaxPlayerNum 5,
            // the fifth player. Earlier joiners are sent to endless.
            if (main.PlayerList.Count >= MaxPlayerNum)
            {
                mainView.RPCMode("ChangeMode", MyRPCMode.All, false);
            }
            else
            {
                mainView.RPC("ChangeMode", info.sender, true);
            }
            return null;
        }

        /// <summary>
        /// Banks point_tmp and clears registrations. Unless the app is in background, it schedules
        /// a new search and returns to endless if the offline level is loaded.
        /// </summary>
        private void OnMyDisconnectedFromServer(MyNetworkDisconnection reason)
        {
            enabled = false;
            if (isBR)
            {
                isBR = false;
            }
            point += point_tmp;
            point_tmp = 0;
            playerData.Clear();
            if (!isBackGround)
            {
                int sec = Random.Range(serachFast, serachSlow);
                StartCoroutine(searchNewRoom(sec));
                if (!isLevelLoading)
                {
                    ChangeMode(true);
                }
            }
        }

        private void OnMyPlayerConnected(INetworkPlayer player)
        {
            OnMsg("Player接続 " + main.PlayerList.Count);
        }

        /// <summary>
        /// Removes the player's registration and tells a battle-royal manager, if one exists.
        /// </summary>
        private void OnMyPlayerDisconnected(INetworkPlayer player)
        {
            if (playerData != null && playerData.ContainsKey(player))
            {
                playerData.Remove(player);
            }
            NetworkGameManagerBR brManager = gameManager as NetworkGameManagerBR;
            if (brManager != null)
            {
                brManager.DisconnectedPlayer(player);
            }
        }

        /// <summary>
        /// Waits sec seconds when positive, then restarts matching with the failure counter reset.
        /// </summary>
        private IEnumerator searchNewRoom(float sec = 0)
        {
            if (sec > 0f)
            {
                yield return new WaitForSeconds(sec);
            }
            count = 0;
            roomMatching.StartMatching();
        }

        /// <summary>
        /// On becoming host: starts the countdown and enables Update, lists the room after 1 s, and
        /// registers the local player if the level is loaded; otherwise OnMyNetworkLoadedLevel does
        /// it.
        /// </summary>
        private void OnMyServerInitialized()
        {
            startTime_room = Time.time;
            enabled = true;
            StartCoroutine(registRoom(1f));
            if (!isLevelLoading)
            {
                main.MyPlayer.LoadLevelID = 100;
                VALRAVIO.Data.PlayerData myData = SceneManager.MyplayerData;
                mainView.RPCMode("spawnPlayer", MyRPCMode.Server, main.MyPlayer, myData.getByteStream());
            }
        }

        /// <summary>
        /// Lists the room with the status BR_WAIT after the delay.
        /// </summary>
        private IEnumerator registRoom(float sec)
        {
            yield return new WaitForSeconds(sec);
            main.CreateRoom(RoomMatching.GameName, "auto", "BR_WAIT");
        }

        private void stopRoom()
        {
            OnMsg("PLAY 登録");
            main.ChangeRoomInfo(RoomMatching.GameName, "auto", "BR_PLAY");
            main.RemoveRoom();
        }

        private void OnConnected()
        {
            StartCoroutine(bufferload());
        }

        /// <summary>
        /// Polls every 0.1 s until the offline level is loaded, then loads the current level on the
        /// main network and registers with the server.
        /// </summary>
        private IEnumerator bufferload()
        {
            while (isLevelLoading)
            {
                yield return new WaitForSeconds(0.1f);
            }
            main.CurrentLevelLoad(false);
            VALRAVIO.Data.PlayerData pd = SceneManager.MyplayerData;
            mainView.RPCMode("spawnPlayer", MyRPCMode.Server, main.MyPlayer, pd.getByteStream());
        }

        /// <summary>
        /// Sets isLevelLoading before the wait so other handlers hold off for its whole length.
        /// </summary>
        private IEnumerator levelLoad(float sec)
        {
            isLevelLoading = true;
            yield return new WaitForSeconds(sec);
            offline.LevelLoad("BG1", false);
        }

        /// <summary>
        /// After the first failure it retries: it registers the room again when hosting, and
        /// otherwise matches again.
        /// </summary>
        private void OnFailedToReqest()
        {
            OnMsg("マスターサーバーへのリクエストに失敗。");
            count++;
            // From the second failure on, a peer that is not hosting (component still disabled)
            // starts its own server instead.
            if (count >= 2)
            {
                OnMsg("マスターサーバーに接続できていない？");
                if (!enabled)
                {
                    roomMatching.startServer();
                }
                return;
            }
            if (main.IsConnected && main.IsHost)
            {
                OnMsg("部屋を再度登録");
                StartCoroutine(registRoom(1f));
            }
            else
            {
                OnMsg("部屋を再検索");
                roomMatching.ReMatching();
            }
        }

        private void TestInit()
        {
            roomMatching.OnMsg += OnMsg;
        }

        /// <summary>
        /// Unsubscribes every handler and releases both networks and the registration tables.
        /// </summary>
        private void OnDestroy()
        {
            main.Disconnect();
            if (main != null)
            {
                main.PlayerDisconnected -= OnMyPlayerDisconnected;
                main.DisconnectedFromServer -= OnMyDisconnectedFromServer;
                main.ServerInitialized -= OnMyServerInitialized;
                main.ConnectedToServer -= OnConnected;
                main.FailedToRoomRequest -= OnFailedToReqest;
                main.PlayerConnected -= OnMyPlayerConnected;
                main.PlayerLevelLoaded -= OnPlayerLoaded;
            }
            roomMatching.Clean();
            roomMatching = null;
            main = null;
            offline.NetworkLevelLoaded -= OnMyNetworkLoadedLevel;
            offline.Clean();
            offline = null;
            offlineView = null;
            gameManager = null;
            playerData.Clear();
            playerData = null;
            playerData_offline.Clear();
            playerData_offline = null;
        }
    }
}
