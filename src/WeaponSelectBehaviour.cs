/*
 * Drives the weapon loadout screen, where the player fills two equip slots stored in pdata from
 * the unlocked weapons. setLayout turns each unlocked weapon button into a hidden draggable sprite
 * above a static copy, and hides the buttons and name labels of locked weapons. Pressing one of
 * the listed button IDs shows and drags its sprite. On release, DragEnd equips the weapon into the
 * slot whose enlarged drop area holds the point, or into the last tapped slot if the pointer
 * barely moved. changeEquip writes pdata, and swaps the two slots when the weapon already sits in
 * the other one.
 */
using UnityEngine;
using X2D.DSpriteManager;
using X2D.Display;
using NetworkLib;
using Lib;
using X2D.Animation;
using VALRAVIO;

public class WeaponSelectBehaviour : BaseBehaviour {

	private const string e1key = "a1";
	private const string e2key = "a2";	
	/// <summary>
	/// Slot (1 or 2) that a click-equip targets; tapping a slot changes it.
	/// </summary>
	private int eid = 1;

	private SpriteObject Equip1;
	private SpriteObject[] weapon_text = new SpriteObject[3];
	private SpriteObject Equip2;

	private Rect eq1;
	private Rect eq2;

	private Vector2 dragStart;

	private void Start(){
		weaponRelease = false;

		spriteController.ChangeLayout("sys/layout/wep_"+MsgLib.langKey,0);
		setLayout();
		ScreenUtil.BlackScreenOut(layer,false);
	}

	protected override void setLayout() {
		base.setLayout();

		float add_size = 60;
		SpriteObject slot = spriteController.Get (e1key);
		setButton(slot,5);
		Equip1 = slot;


		// The drop area extends the slot 30 left and 30 above, and is 60 wider and 90 taller; e.g.
		// a slot at (100,200,80,80) gives (70,170,140,170).
		eq1 = new Rect(slot.Rect.x - add_size/2, slot.Rect.y - add_size/2 , slot.Rect.width + add_size, slot.Rect.height + add_size *1.5f);
		setButtonTexture (Equip1, BulletToImg [pdata.Weapon1]);

		slot = spriteController.Get (e2key);
		setButton (slot, 5);
		Equip2 = slot;


		eq2 = new Rect (slot.Rect.x - add_size / 2, slot.Rect.y - add_size / 2, slot.Rect.width + add_size, slot.Rect.height + add_size *1.5f);
		setButtonTexture (Equip2, BulletToImg [pdata.Weapon2]);

		//embed weapon parts
		for (int i = 1; i < BulletToImg.Length; i++) {	
			// Index 0 is skipped, which matches ImgToBullet returning 0 for an unknown id.
			string key = BulletToImg [i];
			SpriteObject button = spriteController.Get (key);

			//release check
			if (!pdata.isReleaseWeapon (i)) {
				button.SetHidden (true);
				continue;
			}

			Rect uv = spriteController.GetLayoutUV (button.ID);
			Rect rect = spriteController.GetLayoutRect (button.ID);

			// The r_ copy stays as the visible icon. The original button becomes the drag sprite,
			// drawn at layer 1000 and hidden until pressed.
			SpriteObject icon = new SpriteObject ("r_" + button.ID, rect, uv, button.Depth);
			spriteController.AddSprite (icon);

			button.IsDrag = true;
			button.IsMouseEnabled = true;
			button.SetDrawLayer (1000);
			button.SetHidden(true);


		}

		////////////////ウエポン名制御

		//ショットガン
		if (!pdata.isReleaseWeapon (5)) {
			// Name labels are looked up through MsgLib keys and hidden for locked weapons 5, 3 and
			// 4.
			spriteController.Get (MsgLib.get ("layout/wep3")).SetHidden (true);
		}

		//ボンバー
		if (!pdata.isReleaseWeapon (3)) {
			spriteController.Get (MsgLib.get ("layout/wep4")).SetHidden (true);
		}
		
		//バウンドボム
		if (!pdata.isReleaseWeapon (4)) {
			spriteController.Get (MsgLib.get ("layout/wep5")).SetHidden (true);
		}


	}
	protected override void _InputController_MouseUp (Vector2 mousepos,GUIObj hitobj,int fingerID){
		if(hitobj == null){
			return;
		}

		// The base handler runs before slot selection.
		base._InputController_MouseUp (mousepos, hitobj,fingerID);

		switch(hitobj.ID){
		case e1key:
			sound.playSE(OK_SE,1f,0f,0);
			eid = 1;
			break;
		case e2key:
			sound.playSE(OK_SE,1f,0f,0);
			eid = 2;
			break;
		}

	}

	protected override void _InputController_MouseDown (UnityEngine.Vector2 mousepos, GUIObj hitobj,int fingerID) {
		if(hitobj == null){
			return;
		}

		switch(hitobj.ID){
		case "no":
		case "mr":
		case "re":
		case "ho":
		case "np":
			sound.playSE(OK_SE,1f,0f,0);
			// Handlers are attached on each press and removed in DragEnd, so they do not pile up
			// across drags.
			hitobj.DragEndEvent += DragEnd;
			hitobj.DragUpdateEvent += DragUpdate;
			
			SpriteObject spo = hitobj as SpriteObject;
			spo.SetHidden(false);
			hitobj.DragStart(mousepos, fingerID);
			// The scaled start point is kept for the click test in DragEnd, and the sprite is
			// moved under the pointer at once.
			dragStart = mousepos.Scale();
			DragUpdate(hitobj, dragStart);

			break;
			}
	}

	private void DragUpdate(GUIObj sender, Vector2 pos) {
		SpriteObject spo = sender as SpriteObject;
		if (spo != null) {
			// Places the sprite so that its bottom centre sits at the pointer.
			Vector2 start = new Vector2 (pos.x - sender.Rect.width / 2, pos.y - sender.Rect.height);
			spo.SetPostion (start);
		}
	}
	
	private void DragEnd(GUIObj sender, Vector2 pos) {
		bool changed = false;
		if(eq1.Contains(pos)){
			eid = 1;
			changed = changeEquip(ImgToBullet(sender.ID));
			
		}else if(eq2.Contains(pos)){
			eid = 2;
			changed = changeEquip(ImgToBullet(sender.ID));
		}
		// A move of under 10 units (squared 100) counts as a click and equips into the current
		// slot, even right after a drop equip.
		if((dragStart - pos).sqrMagnitude < 100){
			//クリックで着せ替え
			changed = changeEquip(ImgToBullet(sender.ID));
		}


		// changeEquip returns true on every path, so the cancel sound plays only when no slot was
		// hit and the pointer moved 10 or more.
		if(changed){
			sound.playSE(OK_SE,1f,0f,0);
		}else{
			sound.playSE(CANCEL_SE,1f,0f,0);
		}

		sender.DragEndEvent -= DragEnd;
		sender.DragUpdateEvent -= DragUpdate;
		
		SpriteObject spo = sender as SpriteObject;
		if (spo != null) {
			// The drag sprite returns to its layout position and is hidden again.
			Rect nrect = spriteController.GetLayoutRect (sender.ID);
			spo.SetPostion (new Vector2(nrect.x , nrect.y));
			spo.SetHidden (true);
		}
	}

	private int ImgToBullet(string id){
		for (int i = 0; i < BulletToImg.Length; i++) {
			if (id == BulletToImg [i]) {
				return i;
			}
		}
		// Unknown ids map to 0.
		return 0;
	}
	
	private bool changeEquip(int kid){
		bool same = false;
		if (eid == 1) {
			// If the weapon is already in the other slot, both slots swap instead; e.g. Weapon1 2,
			// Weapon2 4, eid 1 and kid 4 give Weapon1 4 and Weapon2 2.
			if (pdata.Weapon2 == kid) {
				same = true;
			} else {
				pdata.Weapon1 = kid;
				setButtonTexture(Equip1,BulletToImg[pdata.Weapon1]);
			}
		} else {
			if (pdata.Weapon1 == kid) {
				same = true;
			} else {
				pdata.Weapon2 = kid;
				setButtonTexture(Equip2,BulletToImg[pdata.Weapon2]);
			}
		}
		
		//スワップしてEID1に置く
		if (same) {
			int temp = pdata.Weapon2;
			int temp2 = pdata.Weapon1;
			
			pdata.Weapon1 = temp;
			pdata.Weapon2 = temp2;
			setButtonTexture (Equip1, BulletToImg [pdata.Weapon1]);
			setButtonTexture (Equip2, BulletToImg [pdata.Weapon2]);
		}
		return true;
	}

	protected override void OnDestroy() {
		// Slot sprite references are dropped before the base teardown runs.
		Equip1 = null;
		Equip2 = null;
		base.OnDestroy();
	}
}
