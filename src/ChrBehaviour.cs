/*
 * Runs a character-select screen with a dress-up panel and purchase flows. setLayout builds one
 * plate and one button per character, then selects the saved character. For a locked character,
 * selectChr attaches a billing button that starts a purchase. Purchase results come back through
 * resultPurchaseShow, which unlocks the plate and re-selects. The dress-up panel lays out one slot
 * per body entry and shows a 3D model that a separate camera draws on chrLayer. Shared state is
 * selectChrNumber, billingNumber, selectDressNumber and the current chr instance, which is
 * destroyed before each new model is created.
 */
using UnityEngine;
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.Lib;
using VALRAVIO.Scenes.parts;
using X2D;
using X2D.Display;
using GooglePlayGames;


class ChrBehaviour : BaseBehaviour {

	string					path = "tex/test/";
	/// <summary>
	/// Its length, 15, sets the number of dress slots and textures in showDressup and showDress.
	/// </summary>
	string[]				body = {string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
									string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
									string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
	int						selectChrNumber = 1;
	/// <summary>
	/// Gold deducted by execBuyDress for a dress bought in-game.
	/// </summary>
	int		 				dressGold = 50000;

	GUIButton				billing;
	int						billingNumber;
	int						selectDressNumber;
	GameObject[] 			chrs;
	GUIObj					dressup;
	GUIObj					purchaseDressUp;
	GUIObj					buyDressUp;
	Bitmap[] 				dress;
	GameObject 				chr;
	GameObject				camObj;
	/// <summary>
	/// The doll camera's cullingMask and every model renderer use this layer, so only the dress-up
	/// model appears in that camera.
	/// </summary>
	static int 				chrLayer = 10;
	
	
	// Use this for initialization
	void Start () {
		chrRelease = false;
		billingInit ();
		// The layout must load before setLayout, which reads sprites and rects from it by ID.
		spriteController.ChangeLayout ("sys/layout/chr_"+Lib.MsgLib.langKey, 0);
		setLayout ();
		ScreenUtil.BlackScreenOut (layer);
	}
	
	
	/// <summary>
	/// レイアウトセット
	/// </summary>
	protected override void setLayout(){
		base.setLayout ();
		int	maxchr = 1;
		maxchr = VersionManager.AppChrNum;

		// The array is sized maxchr+1 so that indexes match the 1-based character numbers; index 0
		// stays empty.
		chrs = new GameObject[maxchr+1];
		// キャラ画像
		for (int i = 1; i < maxchr+1; i++) {
			createChrPlate("layout/part/"+i, i);
			setChrButton(i);
		}
		// レイアウトのボタン
		foreach(string id in new string[]{"set", "dress", "login", "board", "ad_all", "ad_wall"}){
			setButton(spriteController.Get(id));
		}
		// 購入ボタン (ロック中のキャラを選ぶと出る)
		billing = (GUIButton)SetGUIButton(layer, true, "billing", "mada");
		// This runs after billing is created, so selectChr can attach or detach the billing
		// button.
		selectChr (pdata.ChrNum);

		PlayGamesPlatform.DebugLogEnabled = false;
		PlayGamesPlatform.Activate();
		// Sign-in is only requested when useSocial is 1 and the user is not already authenticated.
		if(PlayerData.useSocial == 1 && !Social.localUser.authenticated){
			Social.localUser.Authenticate( (success) => {
			});
		}
		googlePlayTest();
	}
	
	void googlePlayTest(){
	}

	
	// プレートの作成
	//  chrID      : キャラ番号
	void createChrPlate(string path, int chrID){
		// Non-available plates get a suffix, for example "layout/part/3" becomes "layout/part/3a"
		// when isReleaseChr also fails, or "3b" when it passes.
		if(!pdata.isAvailableChr(chrID)){
			if(!pdata.isReleaseChr(chrID)){
				path += "a";
			} else {
				path += "b";
			}
		}
		// ボタンではなくて2重で呼ばれるからanimation不要
		chrs[chrID] = addPlate(path,  spriteController.GetLayoutRect(chrID+"l"), -1, null, null);
	}
	
	// キャラボタンの生成
	//  chrID	: キャラ番号
	void setChrButton(int chrID){
		// chrID 3 gives "03", the same ID that _InputController_MouseUp matches to call
		// selectChr(3).
		string layoutID = string.Format("{0:00}", chrID);
		X2D.DSpriteManager.SpriteObject s = spriteController.Get (layoutID);
		setButton(s);
		if(!pdata.isAvailableChr(chrID)){
			if(!pdata.isReleaseChr(chrID)){
				setButtonTexture(s, layoutID+"a");
			}else {
				setButtonTexture(s, layoutID+"b");
			}
		}
	}

	
	
	/// <summary>
	/// 入力処理
	/// </summary>
	protected override void _InputController_MouseUp(Vector2 mousepos, GUIObj hitobj, int fingerID){
		// A miss returns before the base handler runs.
		if(hitobj == null){
			return;
		}
		base._InputController_MouseUp (mousepos, hitobj, fingerID);
		switch (hitobj.ID) {
		case "01": 
			sound.playSE(OK_SE);
			selectChr(1);
			break;
		case "02":
			sound.playSE(OK_SE);
			selectChr(2);
			break;
		case "03":
			sound.playSE(OK_SE);
			selectChr(3);
			break;
		case "04": 
			sound.playSE(OK_SE);
			selectChr(4);
			break;
		case "05": 
			sound.playSE(OK_SE);
			selectChr(5);
			break;
		case "06": 
			sound.playSE(OK_SE);
			selectChr(6);
			break;
		case "billing":
			sound.playSE(OK_SE);
			BillingChr();
			break;
		case "dress":
			// The panel only opens for a character that passes isAvailableChr.
			if(pdata.isAvailableChr(selectChrNumber)){
				showDressup();
			}
			break;
		case "end":
			hideDressup();
			break;
		case "yes":
			execBuyDress();
			break;
		case "no":
			hiddenBuyDress();
			break;
		case "dressBilling":
			sound.playSE(OK_SE);
			BillingDress();
			hiddenPurchaseDress();
			break;
		case "purchaseEnd":
			hiddenPurchaseDress();
			break;
		default:
			// Slot IDs are built in showDressup as "_NN" or "pNN", and this prefix selects which
			// one was clicked.
			if(hitobj.ID != null && hitobj.ID.Length > 0 && hitobj.ID[0] == '_'){
				selectDress(hitobj.ID, true);
			}else if(hitobj.ID != null && hitobj.ID.Length > 0 && hitobj.ID[0] == 'p'){
				selectDress(hitobj.ID, false);
			}
			break;
		case "login":
			Social.localUser.Authenticate( (success) => {
				if (success) {
					Debug.Log("success");
				}else {
					Debug.Log("failed");
				}
			});
			break;
		case "board":
			Social.ShowLeaderboardUI();
			
			break;
		case "ad_all":
			AdService.PopupAd();
			break;
		case "ad_wall":
			AdService.WallAd();
			break;
		}
			
	}
	
	void selectChr(int number){
		selectChrNumber = number;
		for(int i = 1; i < chrs.Length; i++){
			GameObject plate = chrs[i];
			if(number == i){
				plate.SetActive(true);
			}else {
				plate.SetActive(false);
			}
		}
		if(pdata.isAvailableChr(number)){
			if(billing != null && billing.Parent != null){
				billing.Parent.RemoveChild(billing);
			}
			pdata.ChrNum = number;
		}else {
			// The number is stored so BillingChr and resultPurchaseShow know which character is
			// being bought.
			billingNumber = number;
			Texture tex = null;
			if(billing != null && billing.Parent == null){
				layer.AddChild(billing);
			}
			if(pdata.isReleaseChr(number)){
				int	id = number;
				// Characters 6 and 5 share a texture and a product, so 6 uses "5k" here, just as
				// "chr05" is used in BillingChr.
				if(id == 6){
					id = 5;
				}
				
				tex = billing.SetTexture(getTexture(true, id + "k"));
				billing.IsMouseEnabled = true;
			}else {
				tex = billing.SetTexture(getTexture(true, "mada", false));
				billing.IsMouseEnabled = false;
			}
			setCenterGUI(billing, tex);
		}
	}
	
	void selectDress(string id, bool isAvailable){
		// For example, "_07" or "p07" both give 7. The prefix was fixed when the panel was first
		// built, so IsAvailableDress is checked again here.
		selectDressNumber = int.Parse(id.Substring(1, id.Length-1));
		// The old model is destroyed before showChr creates a new one, so only one model exists at
		// a time.
		Destroy(chr);
		showChr (selectDressNumber);
		if(isAvailable || pdata.IsAvailableDress(selectDressNumber)){
			pdata.DressNum = selectDressNumber;
		}else if(pdata.IsDressGoods(selectDressNumber)){
			showPurchaseDress();
		}else{
			showBuyDress();
		}
	}

	void showDressup () {
		if(dressup == null){
			dressup = new GUIObj(DScreen.BaseRect);
			dressup.IsMouseEnabled = true;
			dressup.ID = "end";

			GUIObj background = SetGUI(dressup, false, "kami", new Rect(250, 85, 385, 352));
			background.IsMouseEnabled = true;
			background.ID = string.Empty;

			dress = new Bitmap[body.Length];
			float x = 0.0f;
			float y = 0.0f;
			for(int i = 0; i < body.Length; ++i){
				// For slot i=7, row is 1 and column is 2, which places it at x = rect.x+120 and y
				// = rect.y+60. The 60×60 click area starts 45 in, which centres it in the 150×150
				// bitmap.
				int row = i/5;
				int column = i - (5*row);
				x = -20 + background.Rect.x + 70*column;
				y = -20 + background.Rect.y + 80*row;
				dress[i] = new Bitmap(new Rect(x, y, 150, 150), null);
				string dressID = "_";
				if(!pdata.IsAvailableDress(i)){
					dressID = "p";
				}
				dressup.AddChild(dress[i]);
				Rect cRect = new Rect(x+45, y+45, 60, 60);
				GUIObj clickObj = new GUIObj(cRect);
				clickObj.IsMouseEnabled = true;

				clickObj.ID = string.Format(dressID+"{0:00}", i);
				dressup.AddChild(clickObj);
			}
			camObj = new GameObject("doll camera");
			Camera camera = camObj.AddComponent<Camera>();
			camera.clearFlags = CameraClearFlags.Depth;
			// 1<<10 is 1024, so this camera only renders the model's layer. Depth clearing lets
			// the model draw over the GUI.
			camera.cullingMask = 1<<chrLayer;
			camera.orthographic = true;
			camera.orthographicSize = 8;
			camera.near = 0.1f;
			camera.far = 10;
			camera.transform.position = new Vector3(0.0f, 0.0f, -1.0f);
			camera.depth = 3;
		} 
		// The camera and slots are built once, but textures and the model are refreshed on every
		// open.
		showDress();
		showChr (pdata.DressNum);
		layer.AddChild(dressup);
	}

	void hideDressup() {
		layer.RemoveChild(dressup);
		Destroy(chr);
	}

	/// <summary>
	/// The model path comes from modelDB through getModelID, so the dress number decides which
	/// prefab is loaded.
	/// </summary>
	void showChr (int dressNum){
		chr = Instantiate(Resources.Load(AG06Lib.modelDB[pdata.getModelID(dressNum)].modelPath), 
				                 new Vector3(-9.0f, -2.0f, 5.0f), Quaternion.identity) as GameObject;
		MeshRenderer[] renderers = chr.GetComponentsInChildren<MeshRenderer>();
		// Each child with a MeshRenderer is moved to chrLayer; without this the doll camera would
		// not draw them.
		for(int i = 0; i < renderers.Length; ++i){
			MeshRenderer renderer = renderers[i];
			renderer.gameObject.layer = chrLayer;
		}
		chr.layer = chrLayer;
	}

	void hiddenChr() {
		Destroy(chr);
		chr = null;
	}
	
	void showDress(){
		string rese = path+string.Format("c{0:000}", 1);
		for(int i = 0; i < body.Length;++i){
			dress[i].SetTexture(Resources.Load(rese+body[i]+"body") as Texture);
			if(!pdata.IsAvailableDress(i)){
				// Dresses that fail IsAvailableDress are drawn at half opacity.
				dress[i].Color.a = 0.5f;
			} else {
				dress[i].Color.a = 1.0f;
			}
		}
	}

	void showPurchaseDress(){
		if(purchaseDressUp == null){
			purchaseDressUp = new GUIObj(DScreen.BaseRect);
			purchaseDressUp.IsMouseEnabled = true;
			purchaseDressUp.ID = "purchaseEnd";
			SetGUI(purchaseDressUp, false, "kami", new Rect(250, 85, 385, 352));

			SetGUIButton(purchaseDressUp, true, new Rect(239, 243, 335, 78), "2k", "dressBilling");
		}
		layer.AddChild(purchaseDressUp);
	}

	void hiddenPurchaseDress() {
		purchaseDressUp.Parent.RemoveChild(purchaseDressUp);
	}

	void showBuyDress(){
		if(buyDressUp == null){
			buyDressUp = new GUIObj(DScreen.BaseRect);
			buyDressUp.IsMouseEnabled = true;

			SetGUI(buyDressUp, false, "kami", new Rect(250, 85, 385, 352));
			SetGUIButton(buyDressUp, true, new Rect(257, 254, 117, 67), "yes");
			SetGUIButton(buyDressUp, true, new Rect(441, 254, 117, 67), "no");
		}
		layer.AddChild(buyDressUp);
	}
	
	void hiddenBuyDress(){
		buyDressUp.Parent.RemoveChild(buyDressUp);
	}

	void execBuyDress(){
		Debug.Log(pdata.Gold+" "+dressGold);
		// 金額が足りない場合購入できない
		if(pdata.Gold >= dressGold && !pdata.IsAvailableDress(selectDressNumber)) {
			pdata.Gold -= dressGold;
			pdata.DressNum = selectDressNumber;
			// 購入している情報に更新
			PlayerData.setBuyDress(selectDressNumber);
			showDress();
		}
		hiddenBuyDress();
	}

	void BillingChr(){

		int	id = billingNumber;
		// Character 6 bills as "chr05", so buying one unlocks both, as resultPurchaseShow shows.
		if(id == 6){
			id = 5;
		}
		string productID = string.Format("chr{0:00}", id);
		purchase(productID);					// 課金申請
	}

	void BillingDress(){
		
		string productID = string.Format("dress{0:00}", selectDressNumber);
		purchase(productID);					// 課金申請
	}

	/// <summary>
	/// 課金結果セット
	/// </summary>
	protected override void resultPurchaseShow(string id){
		// A zero billingNumber means nothing was pending here, so the saved character stands in.
		if(billingNumber == 0){
			billingNumber = pdata.ChrNum;
		}
		int	max = billingNumber;
		if(max == 6){
			max = 5;
		}


		int		chrID = 0;
		// "chr05" yields "05", which becomes chrID 5. That ID names the button to restore, and
		// "layout/part/5" is the plate texture to restore.
		int.TryParse(id.Substring(3, 2), out chrID);
		string	pid = id.Substring(3, 2);
		X2D.DSpriteManager.SpriteObject s = spriteController.Get (pid);
		setSpriteOverride(s, pid, TextAnchor.MiddleCenter);
		chrs[chrID].renderer.material.mainTexture = (Texture2D)Resources.Load("layout/part/"+chrID);
		// Buying 5 also restores character 6's button and plate, which share its product.
		if(chrID == 5){
			s = spriteController.Get ("06");
			setSpriteOverride(s, "06", TextAnchor.MiddleCenter);
			chrs[6].renderer.material.mainTexture = (Texture2D)Resources.Load("layout/part/"+6);
		}

		// The pending selection is only re-selected when it matches the bought product, so billing
		// 6 re-selects 6 after "chr05". The selection also switches from the billing button to
		// unlocked.
		if(max == chrID){
			selectChr (billingNumber);
		}
		billingNumber = 0;
	}


	protected override void OnDestroy(){
		// When startChr is still 0 on leaving, it takes the chosen character and the stage data is
		// reset through StageClear and StageInit.
		if(SceneManager.MyplayerData.startChr == 0){
			SceneManager.MyplayerData.startChr = SceneManager.MyplayerData.ChrNum;
			AG06Lib.StageClear();
			AG06Lib.StageInit();
		}

		// The panels, camera and model are created lazily, so each is released only if it exists.
		if (dressup != null) {
			dressup.Dispose();
		}
		if (purchaseDressUp != null) {
			purchaseDressUp.Dispose();
		}
		if (buyDressUp != null) {
			buyDressUp.Dispose();
		}
		if (camObj != null) {
			Destroy(camObj);
		}
		
		if(chr != null){
			Destroy(chr);
		}
		chr = null;
		base.OnDestroy ();
	}
	
}
