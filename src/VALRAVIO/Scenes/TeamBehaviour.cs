/*
 * Runs the team match scene on top of GameBehaviour: it redraws a pair of heart sprites for each
 * team from the team manager's lives, handles the end-of-game result, and offers a follow-up panel
 * with restart, exit and change buttons. Update waits until both the team manager and the local
 * player exist, then feeds life changes into setHeart. The GameSet RPC records the result in
 * pdata, plays a result banner, and after a timer calls showNextGame, which the end button can
 * also call. The panel is built lazily, detached on restart, reused, and disposed in OnDestroy.
 */
using UnityEngine;
using X2D;
using X2D.DSpriteManager;
using X2D.Animation;
using X2D.Display;
using NetworkLib;
using VALRAVIO;
using Lib;

namespace VALRAVIO.Scenes
{
	class TeamBehaviour:GameBehaviour
	{
		private const string MSG_WAIT = "mes1";
		private const string MSG_END = "mes2";
		private const string MSG_DISCON = "mes3";
		private const string RESTART = "re";
		private const string CHANGE = "change";
		private const string EXIT = "exit2";

		private int lifeA = 0;
		private int lifeB = 0;
		/// <summary>
		/// Four heart sprites, two for each team, picked by setHeart.
		/// </summary>
		protected SpriteObject[] heart;
		/// <summary>
		/// Two UV sets of three entries each, 0..2 and 3..5, indexed by setHeart's clamped step
		/// plus an offset of 3 for the other set.
		/// </summary>
		private Rect[] heartUV;
	
		
		private NetworkGameManagerTeam manager = null;
		private CEnemy player = null;

		private GUIObj nextGameObj = null;

		public TeamBehaviour (){
		}

		protected override void setLayout ()
		{
			base.setLayout ();

			heart = new SpriteObject[4];
			heart [0] = spriteController.Get ("heart1");
			heart [1] = spriteController.Get ("heart2");
			heart [2] = spriteController.Get ("heart3");
			heart [3] = spriteController.Get ("heart4");
			heartUV = new Rect[6];

			heartUV [0] = spriteController.GetLayoutUV ("ao0");
			heartUV [1] = spriteController.GetLayoutUV ("ao1");
			heartUV [2] = spriteController.GetLayoutUV ("ao");
			heartUV [3] = spriteController.GetLayoutUV ("aka0");
			heartUV [4] = spriteController.GetLayoutUV ("aka1");
			heartUV [5] = spriteController.GetLayoutUV ("aka");
		}

		protected override void Update ()
		{
			base.Update ();
			if (manager != null && player != null) {
				// Only one team is refreshed per frame; when both lives change together, team B's
				// change is picked up on the next frame, once lifeA already matches.
				if (lifeA != manager.teamALife) {
					lifeA = manager.teamALife;
					// Each heart step is 5 life points, so life 17 gives 3, and a negative life is
					// clamped to 0.
					int val = lifeA/5;
					if (val < 0) {
						val = 0;
					}
					setHeart (val,"teamA");				
				} else if (lifeB != manager.teamBLife) {
					lifeB = manager.teamBLife;
					int val = lifeB/5;
					if (val < 0) {
						val = 0;
					}
					setHeart (val,"teamB");
				}
			} else {
				// Retried every frame until both are non-null; no hearts are redrawn before that.
				manager = NetworkGameManagerTeam.manager;
				player = NetworkManager.GetMySelf ();		
			}

		}
		/**
	 * num一つの文に対して、val1とval2の２つの値を用いて表示を決定する
	 */
		private void setHeart(int life,string team)
		{
			// The first heart covers steps 0..2 and the second covers steps 2..4, each clamped to
			// 0..2; e.g. step 3 gives val1 2 and val2 1, step 1 gives 1 and 0, step 4 or more
			// gives 2 and 2.
			int val1 = life;
			int val2 = life - 2;
			if (val1 < 0) {
				val1 = 0;
			} else if (val1 > 2) {
				val1 = 2;
			}
			if (val2 < 0) {
				val2 = 0;
			} else if (val2 > 2) {
				val2 = 2;
			}

			int j = 1;
			int i = 0;

			// The local player's own team uses sprites 1 and 0 with UVs 0..2, and the other team
			// uses sprites 2 and 3 with UVs 3..5.
			if (player.tag != team) {
				val1 += 3;
				val2 += 3;

				j = 2;
				i = 3;
			}
			
			heart [j].SetTexture (heartUV [val1]);
			heart [i].SetTexture (heartUV [val2]);
		
		}		

		protected override void _InputController_MouseUp (Vector2 mousepos, GUIObj hitobj, int fingerID)
		{
			if (hitobj == null) {
				return;
			}
			switch(hitobj.ID){			
			case "end":
				showNextGame();
				break;
			case RESTART:
				// Mouse input is turned off before each network request, so the panel cannot
				// trigger another request while this one runs.
				GUIController.IsMouseEnabled = false;
				hiddenNextGame();
				ShowMsg("msg_wait",true);
				MatchingManager.ContinueGame(false);
				break;
			case EXIT:
				GUIController.IsMouseEnabled = false;
				// The manual-disconnect flag is set before disconnecting; when already offline,
				// only the matching state is cleared.
				MatchingManager.IsManualDisconnect = true;
				if (NetworkManager.MainNetwork.IsConnected) {
					MatchingManager.ExitMulti();
					NetworkManager.MainNetwork.Disconnect();
				} else {
					MatchingManager.manager.ClearMatching(false);
				}
				break;
			case CHANGE:
				GUIController.IsMouseEnabled = false;
				MatchingManager.ContinueGame(true);
				break;
			case "01":
				OnWeaponChange();
				break;
			case "msg_call":
				hiddenMsg();
				break;
			}
		}

		protected override void OnBackButton ()
		{
		}

		[MyRPC]
		private void GameSet (int result)
		{

			// Ignored once the scene is ending.
			if (isEndBehaviour) {
				return;
			}
				NetworkManager.MainNetwork.MyPlayer.LoadLevelID = 0;
				resultAnimation(result);
				// Any result other than 1, -1 or 0 changes no counter.
				if (result == 1){
					//勝った
					pdata.Win = pdata.Win+1;
				}else if (result == -1){
					//負け
					pdata.Lose = pdata.Lose+1;
				}else if(result == 0){
					//引き分け
					pdata.Draw = pdata.Draw+1;
				}

				// The follow-up panel appears when this timer completes, unless the end button has
				// already shown it.
				DTweener.AddTween(null, 0f, 3f, 1f, 1f,DTweener.Types.Timer, delegate(CompleteFuncArg a) {

					showNextGame();
				});

		}

		private void showNextGame(){
			// With no connection there is no rematch: matching is cleared and the Stage scene
			// loads behind a black screen.
			if(!NetworkManager.MainNetwork.IsConnected){
				MatchingManager.manager.ClearMatching(true);
				ScreenUtil.BlackScreenOn(layer, delegate(CompleteFuncArg a) {
					
					SceneManager.LoadScene(Scene.Stage);

					
				},true);
				return;
			}

			// Built once and kept after being hidden, so later restarts reuse the same panel.
			if (nextGameObj == null) {
				nextGameObj = new GUIObj (new Rect (0, 0, 0, 0));
				nextGameObj.AddChild(createMask());
				SetGUI(nextGameObj, false, "pose", "kami");
				GUIObj obj = SetGUIButton(nextGameObj, true, RESTART);
				GUIObj bo = SetGUIButton(nextGameObj, true, EXIT);
				SetGUIButton(nextGameObj, true, CHANGE);
			}

			// The parent check keeps the panel from being added twice when both the timer and the
			// end button call this.
			if (nextGameObj.Parent == null) {
				layer.AddChild (nextGameObj);
			}
		}
		private void hiddenNextGame(){
			// Only detaches the panel; it is disposed in OnDestroy.
			if (nextGameObj != null && nextGameObj.Parent != null) {
				nextGameObj.Parent.RemoveChild (nextGameObj);
			}
		}


		private void resultAnimation(int result){
			string name_prefab = null;
			// The texture path depends on the language key. A win uses the rightIn prefab and the
			// clear sound, while draw and lose share the bound prefab and the failed sound. The
			// lose texture name differs for the jp key.
			string name_texture_head = "layout/part/" + MsgLib.langKey;
			string se = "clear";
			switch (result) {
				
			case 1:
				name_prefab = "layout/part/rightIn";
				name_texture_head += "/m_win";
				se = "clear";
				break;
			case 0:
				name_prefab = "layout/part/bound";
				name_texture_head += "/m_draw";	
				se = "failed";
				break;
			case -1:
				name_prefab = "layout/part/bound";
				if(MsgLib.langKey == "jp")
					name_texture_head += "/lose";
				else
					name_texture_head += "/m_lose";				
				se = "failed";
				break;
			}
			sound.stopBGM(0f,0f);
			sound.playSE(se,1f,0.4f,0);

			GameObject obj_prefab = (GameObject)Resources.Load(name_prefab);
			GameObject root = (GameObject)GameObject.Instantiate (obj_prefab);
			root.name = "result";
			GameObject msgRoot = root.transform.GetChild(0).gameObject;
			
			Texture tex = (Texture)Resources.Load (name_texture_head);
			// Centres the texture on the base screen; e.g. a base width of 960 and a texture width
			// of 400 give x = 280.
			float x = (DScreen.BaseRect.width - tex.width) / 2;
			float y = (DScreen.BaseRect.height - tex.height) / 2;
			addPlate (tex, new Rect (x, y, 0, 0), 1, msgRoot, root);
			
			// The banner is deactivated, not destroyed, when the timer completes.
			DTweener.AddTween (null, 0f, 2f, 1f, 1f, DTweener.Types.Timer, delegate(CompleteFuncArg a) {
				root.SetActive (false);
				});
		}

		private void EndMatcing ()
		{

		}

		protected override void OnDestroy ()
		{
			manager = null;
			player = null;
			// The panel is disposed before the base teardown runs.
			if (nextGameObj != null) {
				nextGameObj.Dispose ();
			}
			nextGameObj = null;
			base.OnDestroy ();
		}
	}
}
