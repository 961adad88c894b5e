/*
 * Runs the title screen: it lays out the sprites for the current language, shows the startup
 * settings on a first run, fades in, and on a tap moves to character select.
 */
using UnityEngine;
using X2D;
using X2D.Display;
using VALRAVIO.Scenes;

/// <summary>
/// タイトル: 初回は起動時の設定、タップでキャラクター選択へ
/// </summary>
public class TitleBehaviour : BaseBehaviour
{
	void Start()
	{
		spriteController.ChangeLayout("sys/layout/title_" + Lib.MsgLib.langKey, 0);
		if (Lib.DataManager.IsFirstRun)
		{
			showStartOp();
		}
		ScreenUtil.BlackScreenOut(layer);
	}

	protected override void _InputController_MouseUp(Vector2 mousepos, GUIObj hitobj, int fingerID)
	{
		if (hitobj == null && currentPopup == Popup.Title)
		{
			// Input is switched off before the fade so a second tap cannot start another
			// transition.
			GUIController.IsMouseEnabled = false;
			sound.playSE(OK_SE, 1, 0, 0);
			ScreenUtil.BlackScreenOn(layer, a =>
			{
				SceneManager.LoadScene(Scene.Chr);
			});
			return;
		}
		base._InputController_MouseUp(mousepos, hitobj, fingerID);
	}
}
