/*
 * Abstract base for Unity menu screens that owns one root GUI layer and builds every shared popup
 * on it. Awake attaches that layer to the scene stage, hooks the global mouse events, caches the
 * sprite controller, player data and sound, and sets the language texture folder. Popups such as
 * options, first-start options, reset confirmation, messages, wait, restore result and billing
 * error are built lazily on first show and then only re-attached to or detached from that layer.
 * _InputController_MouseUp dispatches on the clicked object's ID to scene loads, popup toggles and
 * setters that store settings in PlayerData and tint paired on/off buttons. Static fields let
 * ShowMsg and TestMessage reach the live instance, and OnDestroy saves and tears everything down
 * through Dispose.
 */
using UnityEngine;
using X2D;
using DSpriteManager = X2D.DSpriteManager;
using Lib;
using Lib.Sound;
using X2D.Display;
using X2D.Animation;
using VALRAVIO.Data;
using VALRAVIO.Scenes;
using VALRAVIO.Scenes.parts;


/// <summary>
/// メニューの basebehaviour
/// </summary>
public abstract class BaseBehaviour : MonoBehaviour
{
//static─────────────
    public static BaseBehaviour currentBehaviour;
    public static bool weaponRelease;
    public static bool chrRelease;
    public static bool stageRelease;
    public static int stageCheck;
    public static bool multiNew;
    
    protected static bool noticeBossRush;
    /// <summary>
    /// Sound-effect keys passed to sound.playSE; OK_SE is played on most presses, and CANCEL_SE
    /// only on the reset-confirmation "no2" button.
    /// </summary>
    protected static string OK_SE = "41";
    protected static string CANCEL_SE = "42";
    /// <summary>
    /// Public lookup tables that turn an index into an image key; index 0 of BulletToImg maps to an
    /// empty key.
    /// </summary>
    public static string[] BulletToImg = new string[]{ string.Empty, "no", "mr", "ho", "np", "re" };
    public static string[] ChargeToImg = new string[] { "ch", "nomr" };
    /// <summary>
    /// Indexed by (int)DayOfWeek, which runs from Sunday = 0 to Saturday = 6, so all seven entries
    /// are reachable; setLayout uses it as the weekday UV key.
    /// </summary>
    public static string[] DayOfWeekToImg = new string[]{"sun", "m", "tu", "w", "th", "f", "sa"};
    private static int sscount = 0;
    /// <summary>
    /// Set true by TestMessage and by expiry pruning in TestUpdate, and reset to false at the end
    /// of TestUpdate.
    /// </summary>
    private static bool isChangeText = false;
    /// <summary>
    /// Shared by all instances: TestMessage appends entries with an expiry time, and TestUpdate
    /// drops expired ones and prints the rest.
    /// </summary>
    private static System.Collections.Generic.List<msg> msgQue = new System.Collections.Generic.List<msg>();
    /// <summary>
    /// Cap on msgQue length; with 10, adding an 11th message removes the oldest one at index 0.
    /// </summary>
    private static int count = 10;
//NonStatic───────────
    protected PlayerData pdata;
    protected SoundController sound; 
    
    /// <summary>
    /// Taken from GUIController in Awake; every layout rect and UV key lookup in this class goes
    /// through it, so it must be set before any SetGUI, setSpriteOverride or setNum call.
    /// </summary>
    protected DSpriteManager.SpriteController spriteController;
    
    /// <summary>
    /// Root of everything this behaviour shows; popups are added to and removed from it through the
    /// layer property, and Dispose disposes it.
    /// </summary>
    private GUIObj baseLayer;
    protected GUIObj layer { get { return baseLayer; } }
    
    /// <summary>
    /// Holds the difficulty popup from popupSelectDifficulty until closePopup disposes it.
    /// </summary>
    private GUIObj popup;
    /// <summary>
    /// Update calls OnBackButton only while this is true; OnBackButton clears it, so repeated
    /// Escape presses during the fade start the title load only once.
    /// </summary>
    protected bool isOnbackEnable = true;
    
    /// <summary>
    /// Records which popup is open; setBGM and the on/off click handlers test for Popup.Start to
    /// change their sound behaviour.
    /// </summary>
    protected Popup currentPopup = Popup.Title;

    protected enum Popup
    {
        Title, Start, Option, End, Confirm, Help, Credit
    }
    
    /// <summary>
    /// The options popup and the first-start popup each add one button to every list, so each list
    /// holds up to two entries, and index i in an "on" list pairs with index i in its "off" list;
    /// the setters rely on that pairing.
    /// </summary>
    protected System.Collections.Generic.List<GUIObj> BGMon = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> BGMoff = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> SEon = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> SEoff = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> jp = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> en = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> leaderBoardOn = new System.Collections.Generic.List<GUIObj>(2);
    protected System.Collections.Generic.List<GUIObj> leaderBoardOff = new System.Collections.Generic.List<GUIObj>(2);
    
    /// <summary>
    /// Popup roots created on first show and reused on later shows.
    /// </summary>
    protected GUIObj option, end, resetconf, startop;
    
    /// <summary>
    /// Language index captured when the options popup opens; ChangeLang compares PlayerData.Lang
    /// against it to detect a change.
    /// </summary>
    protected int currentLang;

    /// <summary>
    /// Builds the options popup on the first call and only re-attaches the cached one later; the
    /// language is captured before anything else so hiddenOption can tell whether it changed while
    /// the popup was open.
    /// </summary>
    protected void showOption()
    {
        currentLang = PlayerData.Lang;
        currentPopup = Popup.Option;
        if (option == null)
        {
            option = new GUIObj(new UnityEngine.Rect());
            // Added first so the mask lies under every control and its mouse-enabled area stops
            // clicks reaching the screen below.
            option.AddChild( createMask() );
            SetGUI(option, false, "kami");
            SetGUI(option, false, "bgmse");
            SetGUI(option, false, "Language");
            
            // The first string is both the layout-rect key and the click ID, the second is the
            // texture name; for example "on1" places an "on" texture whose clicks arrive as ID
            // "on1".
            BGMon.Add(SetGUIButton(option, false, "on1", "on"));
            BGMoff.Add(SetGUIButton(option, false, "off1", "off"));
            SEon.Add(SetGUIButton(option, false, "on2", "on"));
            SEoff.Add(SetGUIButton(option, false, "off2", "off"));
			leaderBoardOn.Add(SetGUIButton (option, false, "on3", "on"));
			leaderBoardOff.Add(SetGUIButton (option , false, "off3", "off"));
            jp.Add(SetGUIButton(option, false, "jpn"));
            en.Add(SetGUIButton(option, false, "English"));
            SetGUIButton(option, true, "reset");
            
            // On the title scene the close button uses the common "title" texture; elsewhere it
            // shows the language texture "modoru" but keeps the ID "title", so the same click case
            // closes it.
            if (SceneManager.currentScene == Scene.Title)
                SetGUIButton(option, true, "title");
            else
                SetGUIButton(option, true, "title", "modoru", "title");

            // The label text is read from MsgLib once, when the popup is first built.
            X2D.Display.TextField txtLeader = new TextField(MsgLib.get("leaderboard_conf"), new UnityEngine.Rect(245,215,100,40), X2D.Display.GUIStyles.Get("multi_label_b"));
            option.AddChild(txtLeader);        	
			
            // Applying the stored settings after the buttons exist gives the new buttons the right
            // tints; setBGM also starts or stops the BGM here.
            setBGM(PlayerData.BGM);
            setSE(PlayerData.SE);
            setLang(PlayerData.Lang);
			setLeaderBoard(PlayerData.useSocial);
        }
        layer.AddChild(option);
    }
    
    /// <summary>
    /// Detaches the options popup but keeps it for reuse, applies any language chosen in it, and
    /// returns the popup state to Title.
    /// </summary>
    protected void hiddenOption()
    {
        layer.RemoveChild(option);
        ChangeLang();
        currentPopup = Popup.Title;

    }
    /// <summary>
    /// Same settings controls as the options popup, but closed by the "firstst" start button;
    /// currentPopup is set to Start before building, so the setBGM call during the build goes to
    /// its stop branch instead of starting the BGM.
    /// </summary>
    protected void showStartOp()
    {
        currentPopup = Popup.Start;
        if (startop == null)
        {
            startop = new GUIObj(new UnityEngine.Rect());
            startop.AddChild( createMask() );
            SetGUI(startop, false, "kami");
            SetGUI(startop, false, "bgmse");
            SetGUI(startop, false, "Language");
            
            BGMon.Add(SetGUIButton(startop, false, "on1", "on"));
            BGMoff.Add(SetGUIButton(startop, false, "off1", "off"));
            SEon.Add(SetGUIButton(startop, false, "on2", "on"));
            SEoff.Add(SetGUIButton(startop, false, "off2", "off"));
			leaderBoardOn.Add(SetGUIButton (startop, false, "on3", "on"));
			leaderBoardOff.Add(SetGUIButton (startop , false, "off3", "off"));
            jp.Add(SetGUIButton(startop, false, "jpn"));
            en.Add(SetGUIButton(startop, false, "English"));
            SetGUIButton(startop, true, "firstst","start");

            X2D.Display.TextField txtLeader = new TextField(MsgLib.get("leaderboard_conf"), new UnityEngine.Rect(245,215,100,40), X2D.Display.GUIStyles.Get("multi_label_b"));
            startop.AddChild(txtLeader);        	
            setBGM(PlayerData.BGM);
            setSE(PlayerData.SE);
            setLang(PlayerData.Lang);
			setLeaderBoard(PlayerData.useSocial);
        }
        layer.AddChild(startop);
    }
    
    /// <summary>
    /// Detaches the first-start popup, applies any language change, and returns the popup state to
    /// Title.
    /// </summary>
    protected void hiddenStartOp()
    {
        layer.RemoveChild(startop);
        ChangeLang();
        currentPopup = Popup.Title;
    }
    
    /// <summary>
    /// Builds the reset confirmation once; its message and yes/no textures come from the language
    /// folder, and the buttons answer to IDs "yes2" and "no2".
    /// </summary>
    protected void showConfirmReset()
    {
        currentPopup = Popup.Confirm;
        if (resetconf == null)
        {
            resetconf = new GUIObj(new UnityEngine.Rect());
            resetconf.AddChild(createMask());
            SetGUI(resetconf, false, "kami");
            SetGUI(resetconf, true, "delconf");
            SetGUIButton(resetconf, true, "yes2", "yes");
            SetGUIButton(resetconf, true, "no2", "no");
        }
        layer.AddChild(resetconf);
    }
    /// <summary>
    /// Detaches the confirmation; the click handlers reopen the options popup right after this.
    /// </summary>
    protected void hiddenConfirmReset()
    {
        layer.RemoveChild(resetconf);
        currentPopup = Popup.Title;
    }
    
    /// <summary>
    /// Stores the language index and shows the chosen button at full alpha and the other at 0.25.
    /// An index other than 0 or 1 is stored but leaves the tints as they were. The loop runs over
    /// jp.Count and also indexes en, so both lists must be filled in pairs.
    /// </summary>
    protected void setLang(int index)
    {
        PlayerData.Lang = index;
        if (PlayerData.Lang == 0)
        {
            for (int i = 0; i < jp.Count; i++)
            {
                jp[i].Color = new UnityEngine.Color(1, 1, 1, 1);
                en[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
            }
        }
        else if (PlayerData.Lang == 1)
        {
            for (int i = 0; i < jp.Count; i++)
            {
                jp[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
                en[i].Color = new UnityEngine.Color(1, 1, 1, 1);
            }
        }
    }
    
    /// <summary>
    /// befor is true only when the setting actually changes. The mute flag and the button tints
    /// follow the new value. Playback: turning BGM on outside the Start popup restarts "garage" if
    /// the setting changed, or if it stayed on but another track is playing; turning it off, or any
    /// call while the Start popup is open, stops the BGM.
    /// </summary>
    protected void setBGM(bool isSound)
    {
        bool befor = PlayerData.BGM != isSound;
        PlayerData.BGM = isSound;
        if (PlayerData.BGM)
        {
            SoundController.BGMMuted = false;
            for (int i = 0; i < BGMon.Count; i++)
            {
                BGMon[i].Color = new UnityEngine.Color(1, 1, 1, 1);
                BGMoff[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
            }
        }
        else
        {
            SoundController.BGMMuted = true;
            for (int i = 0; i < BGMon.Count; i++)
            {
                BGMon[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
                BGMoff[i].Color = new UnityEngine.Color(1, 1, 1, 1);
            }
        }
        
        if (isSound && currentPopup != Popup.Start)
        {
            if( befor || SoundController._bgmch.ID != "garage")
                sound.playBGM("garage", 1);
        }
        else
        {
            sound.stopBGM(0, 0);
        }
    }

    protected void setSE(bool isSound)
    {
        // Runs as a coroutine: StartCoroutine executes up to the first yield at once, so switching
        // on applies immediately, while switching off applies one frame later.
        StartCoroutine(setSEExec(isSound));
    }

    protected System.Collections.IEnumerator setSEExec(bool isSound)
    {
        if (!isSound)
        {
            yield return 0;
        }

        PlayerData.SE = isSound;
        if (PlayerData.SE)
        {
            SoundController.SEMuted = false;
            for (int i = 0; i < SEon.Count; i++)
            {
                SEon[i].Color = new UnityEngine.Color(1, 1, 1, 1);
                SEoff[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
            }
        }
        else
        {
            SoundController.SEMuted = true;
            for (int i = 0; i < SEon.Count; i++)
            {
                SEon[i].Color = new UnityEngine.Color(1, 1, 1, 0.25f);
                SEoff[i].Color = new UnityEngine.Color(1, 1, 1, 1);
            }
        }
    }

	/// <summary>
	/// Only 1 counts as on; the click handler passes 1 for on and -1 for off, and any other value
	/// shows the off tints. The loop count is read from SEon, which the popup builders fill in step
	/// with the leaderboard lists.
	/// </summary>
	protected void setLeaderBoard(int useSocial)
	{
		PlayerData.useSocial = useSocial;
		bool useSocialBool = false;
		if (useSocial == 1)
			useSocialBool = true;
		
		if (useSocialBool)
		{
			for (int i = 0; i < SEon.Count; ++i)
			{
				leaderBoardOn[i].Color = new UnityEngine.Color(1, 1, 1, 1);
				leaderBoardOff[i].Color = new UnityEngine.Color(1,1,1,0.25f);
			}

		}
		else
		{
			for (int i = 0; i < SEon.Count; ++i)
			{
				leaderBoardOn[i].Color = new UnityEngine.Color(1,1,1,0.25f);
				leaderBoardOff[i].Color = new UnityEngine.Color(1,1,1,1);
			}
		}
	}

    /// <summary>
    /// After DataManager.ResetData, pdata is re-read from SceneManager so it no longer points at
    /// the previous player data object.
    /// </summary>
    protected void resetData()
    {
        DataManager.ResetData();
        pdata = SceneManager.MyplayerData;
    }
    
    /// <summary>
    /// 言語対応
    /// </summary>
    protected void ChangeLang(bool isChangeLayout = true)
    {
        if (PlayerData.Lang == currentLang)
            return;
        
        currentLang = PlayerData.Lang;
        
        MsgLib.changeLang(PlayerData.Lang);
        
        setLangpath();
        
        if (!isChangeLayout)
            return;
    }
    
    /// <summary>
    /// Folder for language-dependent textures: commonpath + MsgLib.langKey + "/". It is set in
    /// Awake and again whenever ChangeLang switches language.
    /// </summary>
    protected string langpath { get; private set; }
    
    /// <summary>
    /// Must run after MsgLib.changeLang; otherwise the path keeps the previous language key.
    /// </summary>
    protected void setLangpath()
    {
        langpath = commonpath + MsgLib.langKey + "/";
    }
    
//------------GUI等共通処理---------------

    private System.Collections.Generic.List<UnityEngine.GameObject> plates = new System.Collections.Generic.List<UnityEngine.GameObject>();
    /// <summary>
    /// World position of the viewport's lower-left corner, taken in Awake; addPlate subtracts it to
    /// turn a screen-size point into a world-space width and height.
    /// </summary>
    private UnityEngine.Vector3 scOrigin;
    /// <summary>
    /// Gap between two day-digit sprites in the title layout, measured in setLayout; setNum and its
    /// callers use it as digit spacing, so setLayout must run first.
    /// </summary>
    protected float numdx;

    /// <summary>
    /// Root folder for textures that do not depend on language.
    /// </summary>
    protected string commonpath = "layout/GUI/";

    //スクリーンオーバーレイ
    protected virtual void setLayout()
    {
        addPlate("layout/part/bb", DScreen.BaseRect, -2);
        if(SoundController._bgmch.ID != "garage")
            sound.playBGM("garage", 1);
        // GUIボタンを配置
        DSpriteManager.SpriteObject tag = spriteController.Get("sta");
        // Skipping setButton leaves the current scene's own button without mouse input, so it
        // cannot reload its own scene.
        if (SceneManager.currentScene != Scene.Status)
        {
            setButton(tag, 5);
        }
        
        tag = spriteController.Get("chara");
        if (SceneManager.currentScene != Scene.Chr)
        {
            setButton(tag, 5);
        }
        // Kept even when it was not made clickable, because showCheck only needs its Rect.
        var charaButton = tag;
        
        tag = spriteController.Get("stage");
        if (SceneManager.currentScene != Scene.Stage)
        {
            setButton(tag, 5);
        }
        var stageButton = tag;
        
        tag = spriteController.Get("kesi");
        setButton(tag, 5);
        
        tag = spriteController.Get("op");
        setButton(tag, 5);

        // 上の展示
        spriteController.setLayoutDictionary("sys/layout/title_" + MsgLib.langKey);
        
        // These flags are static, so a release noticed in one menu scene still shows its marker in
        // the next one that calls setLayout.
        if (stageRelease)
            showCheck(stageButton.Rect);

        if (chrRelease)
            showCheck(charaButton.Rect);

        var dt = System.DateTime.Today;
        PlayerData mine = SceneManager.MyplayerData;

        DSpriteManager.SpriteObject mon11 = spriteController.Get("1");
        DSpriteManager.SpriteObject day11 = spriteController.Get("5");
        DSpriteManager.SpriteObject day2 = spriteController.Get("6");
        DSpriteManager.SpriteObject dow = spriteController.Get("m");
        DSpriteManager.SpriteObject nam = spriteController.Get("name1");

        // 日付の幅を取得
        numdx = day2.Rect.x - day11.Rect.x - day11.Rect.width;
        
        // 月
        char[] mon = dt.Month.ToString().ToCharArray();
        // A one-digit month uses the single month slot; a two-digit month borrows the x positions
        // of the two day slots on the month's row, so December draws '1' where day11 is and '2'
        // where day2 is.
        if (mon.Length == 1)
        {
            setSpriteOverride(mon11.Rect, mon[0].ToString(), "mon11", mon11.Depth);
        }
        else
        {
            UnityEngine.Rect rect1 = day11.Rect;
            UnityEngine.Rect rect2 = day2.Rect;
            rect1.y = mon11.Rect.y;
            rect2.y = mon11.Rect.y;
            setSpriteOverride(rect1, mon[0].ToString(), "mon21", mon11.Depth);
            setSpriteOverride(rect2, mon[1].ToString(), "mon22", mon11.Depth);
        }
        // 日
        char[] day = dt.Day.ToString().ToCharArray();
        // A one-digit day takes mon11's x on the day row, so it lines up under a one-digit month.
        if (day.Length == 1)
        {
            UnityEngine.Rect rect1 = mon11.Rect;
            rect1.y = day11.Rect.y;
            setSpriteOverride(rect1, day[0].ToString(), "day11", day11.Depth);
        }
        else
        {
            setSpriteOverride(day11.Rect, day[0].ToString(), "day21", day11.Depth);
            setSpriteOverride(day2.Rect, day[1].ToString(), "day22", day2.Depth);
        }
        setSpriteOverride(dow, DayOfWeekToImg[(int)dt.DayOfWeek]);
        // The name sprite's UV key is "name" followed by the character number, for example "name3"
        // for ChrNum 3.
        setSpriteOverride(nam, "name" + mine.ChrNum);
        
        // 役目を終えたスプライトを削除
        spriteController.RemoveSprite(mon11);
        // With mon11 just above, the template sprites are removed because the digits were added as
        // new sprites with their own IDs; the templates were only needed for their positions.
        spriteController.RemoveSprite(day11);
        spriteController.RemoveSprite(day2);
    }


    /// <summary>
    /// Places a 76x23 "check" bitmap 5 px right of the rect's left edge and 5 px below its bottom;
    /// for rect (100,50,80,40) it lands at (105,95). The looked-up layout rect is replaced by this
    /// one. It then starts a blinking coroutine.
    /// </summary>
    protected GUIObj showCheck(UnityEngine.Rect rect)
    {
        var x = rect.x + 5;
        var y = rect.y + rect.height + 5;
        var check = SetGUI(layer, false, string.Empty, "check");
        check.Rect = new UnityEngine.Rect(x,y,76,23);
        StartCoroutine(checkAnim(check));
        return check;
    }

    /// <summary>
    /// The parent is captured once at the start, because the object is detached during the blink.
    /// After one second the object alternates between attached and detached every second, until it
    /// reports IsDisposed.
    /// </summary>
    private System.Collections.IEnumerator checkAnim(GUIObj obj)
    {
        var before = obj.Parent;
        yield return new UnityEngine.WaitForSeconds(1);
        while (!obj.IsDisposed)
        {
            if (obj.Parent == null)
                before.AddChild(obj);
            else
                before.RemoveChild(obj);
            
            yield return new UnityEngine.WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Creates an empty container that is attached to the given layer at once with a mask
    /// underneath; when isPaper is set it also adds the paper background at (210,85,385,352).
    /// Callers add their buttons afterwards.
    /// </summary>
    protected GUIObj popUpBase(GUIObj layer, bool isPaper)
    {
        GUIObj popup = new GUIObj(new UnityEngine.Rect());
        layer.AddChild(popup);
        
        popup.AddChild( createMask() );

        if (isPaper)
        {
            GUIObj paper = SetGUI(popup, false, "kami");
            paper.Rect = new UnityEngine.Rect(210, 85, 385, 352);
        }
        
        return popup;
    }
    
    /// <summary>
    /// 直接Textureを設定
    /// </summary>
    /// <param name="addLayer">追加場所</param>
    /// <param name="islang">言語対応</param>
    /// <param name="rect">描画位置</param>
    /// <param name="tex">背景画像（空白はrect）</param>
    /// <param name="isSetTexture">中央寄せ</param>
    protected Bitmap SetGUI(GUIObj addLayer, bool islang, string rect, string tex = null, bool isSetTexture = false)
    {
        if (tex == null)
            tex = rect;

        var hrect = spriteController.GetLayoutRect(rect);
        return SetGUI(addLayer, islang, tex, hrect, isSetTexture);
    }

    /// <summary>
    /// Loads the texture from the language folder or the common folder, wraps it in a Bitmap added
    /// to addLayer, and returns it.
    /// </summary>
    protected Bitmap SetGUI(GUIObj addLayer, bool islang, string tex, UnityEngine.Rect rect, bool isSetTexture = false)
    {
        string path = null;
        if (islang)
            path = langpath + tex;
        else
            path = commonpath + tex;
        
        UnityEngine.Texture ntex = (UnityEngine.Texture)UnityEngine.Resources.Load(path);
        
        Bitmap gbg = new Bitmap(rect, ntex);
        addLayer.AddChild(gbg);
        // Centring keeps the rect's centre and takes the texture's size: rect (100,100,200,80)
        // with a 120x40 texture becomes (140,120,120,40). Texture width and height are ints, so
        // halving an odd size rounds down.
        if (isSetTexture)
        {
            // 画像の中央に合わせる
            gbg.Rect.x = gbg.Rect.x + gbg.Rect.width/2 - ntex.width/2;
            gbg.Rect.y = gbg.Rect.y + gbg.Rect.height/2 - ntex.height/2;
            gbg.Rect.width = ntex.width;
            gbg.Rect.height = ntex.height;
        }
        return gbg;
    }

    /// <summary>
    /// Builds the same language or common path as SetGUI and loads the texture from Resources.
    /// </summary>
    protected UnityEngine.Texture getTexture(bool islang, string tex, bool isPlatformDependent = false)
    {
        string path = null;
        if (islang)
            path = langpath + tex;
        else
            path = commonpath + tex;
        
        if (isPlatformDependent)
        {
            
        }
        
        return (UnityEngine.Texture)UnityEngine.Resources.Load(path);
    }
    
    /// <summary>
    /// 言語対応のボタンを作成
    /// </summary>
    /// <param name="addLayer">追加するレイヤー</param>
    /// <param name="islang">言語対応するか</param>
    /// <param name="tex">画像名</param>
    /// <param name="id">id名</param>
    protected GUIObj SetGUIButton(GUIObj addLayer, bool islang, string rect, string tex = null, string id = null, bool isPlatformDependent = false)
    {
        if (tex == null)
            tex = rect;
        
        if (id == null)
            id = rect;
        
        var hrect = spriteController.GetLayoutRect(rect);
        return SetGUIButton(addLayer, islang, hrect, tex, id, isPlatformDependent);
    }

    /// <summary>
    /// Here the ID defaults to the texture name; popupSelectDifficulty passes texture "selectbgl"
    /// with ID "easy", so clicks arrive as "easy".
    /// </summary>
    protected GUIObj SetGUIButton(GUIObj addLayer, bool islang, UnityEngine.Rect rect, string tex, string id = null, bool isPlatformDependent = false)
    {
        if (id == null)
            id = tex;
        
        UnityEngine.Texture ntex = getTexture(islang, tex, isPlatformDependent);
        
        GUIButton gtex = new GUIButton(rect, ntex, id);
        addLayer.AddChild(gtex);
        
        return gtex;
    }
    
    /// <summary>
    /// ポップアップ用
    /// </summary>
    protected GUIObj createMask()
    {
        Bitmap mask = new Bitmap(DScreen.BaseRect, BitmapAssets.Black);
        mask.Color.a = 0.45f;
        mask.IsMouseEnabled = true;
        mask.ID = "overmask";
        return mask;
    }
    
    /// <summary>
    /// Same centring as SetGUI with isSetTexture: the centre is kept and the size becomes the
    /// texture's size.
    /// </summary>
    protected void setCenterGUI(GUIObj guiObj, UnityEngine.Texture tex)
    {
        guiObj.Rect.x = guiObj.Rect.x + guiObj.Rect.width/2 - tex.width/2;
        guiObj.Rect.width = tex.width;
        guiObj.Rect.y = guiObj.Rect.y + guiObj.Rect.height/2 - tex.height/2;
        guiObj.Rect.height = tex.height;
    }
    
    /// <summary>
    /// SpriteObjectにUVテキストをセット
    /// </summary>
    /// <param name="so">対象のSpriteObject</param>
    /// <param name="uvKey">UVテキストのキー</param>
    /// <param name="pos">上書きしたRectの表示位置</param>
    protected void setSpriteOverride(DSpriteManager.SpriteObject so, string uvKey, UnityEngine.TextAnchor pos = UnityEngine.TextAnchor.MiddleCenter, bool isUpDown = false)
    {
        setSpriteOverride(so, spriteController.GetLayoutUV(uvKey), pos, 1, isUpDown);
    }
    
    /// <summary>
    /// SpriteObjectにUVテキストをセット
    /// </summary>
    /// <param name="so">対象のSpriteObject</param>
    /// <param name="pos">上書きしたRectの表示位置</param>
    protected void setSpriteOverride(DSpriteManager.SpriteObject so, UnityEngine.Rect uv, UnityEngine.TextAnchor pos, float scale = 1, bool isUpDown = false)
    {
        switch (pos)
        {
            case UnityEngine.TextAnchor.UpperRight:
            case UnityEngine.TextAnchor.MiddleRight:
            case UnityEngine.TextAnchor.LowerRight:
                so.Rect.x = so.Rect.x + so.Rect.width - uv.width*scale;
                break;
            case UnityEngine.TextAnchor.UpperCenter:
            case UnityEngine.TextAnchor.MiddleCenter:
            case UnityEngine.TextAnchor.LowerCenter:
                so.Rect.x = so.Rect.x + so.Rect.width/2 - uv.width/2 * scale;
                break;
        }
        switch (pos)
        {
            case UnityEngine.TextAnchor.LowerLeft:
            case UnityEngine.TextAnchor.LowerCenter:
            case UnityEngine.TextAnchor.LowerRight:
                so.Rect.y = so.Rect.y + so.Rect.height - uv.height*scale;
                break;
            case UnityEngine.TextAnchor.MiddleLeft:
            case UnityEngine.TextAnchor.MiddleCenter:
            case UnityEngine.TextAnchor.MiddleRight:
                so.Rect.y = so.Rect.y + so.Rect.height/2 - uv.height/2 * scale;
                break;
        }
        so.SetTexture(uv);
        so.SetSize(uv.width * scale , uv.height * scale);
        if (isUpDown)
        {
            so.SetUpTexture(uv);
            so.SetDownTexture(uv);
        }
    }
    
    /// <summary>
    /// Adds a new sprite of UV size times scale, centred on the given rect's centre: rect
    /// (0,0,40,40) with a 20x30 UV gives (10,5,20,30). Rect is a struct, so the caller's rect is
    /// not changed.
    /// </summary>
    protected void setSpriteOverride(UnityEngine.Rect rect, string uvKey, string id, int depth, float scale = 1)
    {
        UnityEngine.Vector2 mvec = new UnityEngine.Vector2(rect.x + rect.width/2, rect.y + rect.height/2);
        UnityEngine.Rect uv = spriteController.GetLayoutUV(uvKey);
        rect.x = mvec.x - uv.width/2 * scale;
        rect.y = mvec.y - uv.height/2 * scale;
        
        rect.width = uv.width * scale;
        rect.height = uv.height * scale;
        
        DSpriteManager.SpriteObject result = new DSpriteManager.SpriteObject(id, rect, uv, depth);
        
        spriteController.AddSprite(result);
    }
    
    /// <summary>
    /// Draws an integer as one digit sprite per character, reusing sprites from old where possible.
    /// With isRightButtom set, origin is the bottom-right corner and digits run leftwards. For 42,
    /// origin x 200, numdx 4 and 10-wide digits, '2' goes at x 190 and '4' at 176. Otherwise the
    /// characters are reversed and laid rightwards from origin x, so '4' goes at 200 and '2' at
    /// 214.
    /// </summary>
    protected DSpriteManager.SpriteObject[] setNum(DSpriteManager.SpriteObject[] old, UnityEngine.Vector2 origin, int num, int depth, string id, bool isRightButtom = true, string uvSuf = "", float scale = 1)
    {
        // 1桁ずつ分解
        char[] c = num.ToString().ToCharArray();
        
        if (!isRightButtom)
            System.Array.Reverse(c);

        // 日付の描かれている幅を取得
        float hdx = numdx;
        if (!isRightButtom)
            hdx *= -1;
        float dx = origin.x + hdx;

        DSpriteManager.SpriteObject[] results = old;
        
        // A new array is made when old is missing or too short; even then, the existing old
        // sprites are reused for the indices they cover, and only the rest are created with IDs id
        // + index.
        if (old == null || c.Length > old.Length)
            results = new DSpriteManager.SpriteObject[c.Length];
        
        for (int i = c.Length-1; i >= 0; i--)
        {
            string cStr = uvSuf + c[i].ToString();
            
            UnityEngine.Rect ouv = spriteController.GetLayoutUV(cStr);

            float px = dx - hdx;
            if (isRightButtom)
                px -= ouv.width * scale;
            UnityEngine.Rect nmrect = new UnityEngine.Rect( px, origin.y - ouv.height * scale, ouv.width * scale, ouv.height * scale );

            DSpriteManager.SpriteObject nmob = null;
            // Reused sprites take the new digit, size, position and depth, and are shown again in
            // case an earlier shorter number hid them.
            if (old != null && old.Length > i)
            {
                nmob = old[i];
                nmob.SetTexture(ouv);
                nmob.SetSize(nmrect.width, nmrect.height);
                nmob.SetPostion(new UnityEngine.Vector2(nmrect.x, nmrect.y));
                nmob.SetDrawLayer(depth);
                if (nmob.IsHidden())
                    nmob.SetHidden(false);
            }
            else
            {
                nmob = new DSpriteManager.SpriteObject(id + i, nmrect, ouv, depth);
                spriteController.AddSprite(nmob);
            }
            
            results[i] = nmob;
            
            dx = px;
            if (!isRightButtom)
                dx += ouv.width * scale;
        }

        // Leftover sprites beyond the digit count are hidden, not removed, so a later longer
        // number can reuse them; when old was long enough, the returned array still contains them.
        if (old != null)
        {
            for (int i = c.Length; i < old.Length; i++)
            {
                DSpriteManager.SpriteObject nmob = old[i];
                nmob.SetHidden(true);
            }
        }
            
        
        return results;
    }
    
    /// <summary>
    /// Lays the number out bottom-right with setNum, then shifts every returned sprite, hidden ones
    /// included, by one dx. center 0 gives dx = -numdx/2. center &gt; 0 uses sprite center-1: dx =
    /// origin.x - x + width/2, so x 190, width 10 and origin x 200 give 15. center &lt; 0 uses
    /// sprite -center-1: dx = origin.x - x - numdx/2.
    /// </summary>
    protected DSpriteManager.SpriteObject[] setNumCenter(DSpriteManager.SpriteObject[] old,UnityEngine.Vector2 origin, int num, int depth, string id, int center)
    {
        float size = origin.x + numdx;
        var spriteObjects = setNum(old, origin, num, depth, id);

        float dx = 0;
        if (center == 0)
        {
            var ntotaldx = origin.x - size;
            dx = ntotaldx / 2;
        }
        else if (center > 0)
        {
            dx = origin.x - spriteObjects[center-1].Rect.x + spriteObjects[center-1].Rect.width/2;
        }
        else if (center < 0)
        {
            dx = origin.x - spriteObjects[-center-1].Rect.x - numdx/2;
        }
        
        foreach (var so in spriteObjects)
        {
            so.SetPostion(new UnityEngine.Vector2(so.Rect.x + dx, so.Rect.y));
        }
        return spriteObjects;
    }
	
	
	/// <summary>
	/// Computes exactly as setNumCenter does, with the same bottom-right setNum layout and the same
	/// three center cases.
	/// </summary>
	protected DSpriteManager.SpriteObject[] setNumLeft(DSpriteManager.SpriteObject[] old,UnityEngine.Vector2 origin, int num, int depth, string id, int center)
	{
		float size = origin.x + numdx;
		var spriteObjects = setNum(old, origin, num, depth, id);
		
		float dx = 0;
		if (center == 0)
		{
			var ntotaldx = origin.x - size;
			dx = ntotaldx / 2;
		}
		else if (center > 0)
		{
			dx = origin.x - spriteObjects[center-1].Rect.x + spriteObjects[center-1].Rect.width/2;
		}
		else if (center < 0)
		{
			dx = origin.x - spriteObjects[-center-1].Rect.x - numdx/2;
		}
		
		foreach (var so in spriteObjects)
		{
			so.SetPostion(new UnityEngine.Vector2(so.Rect.x + dx, so.Rect.y));
		}
		return spriteObjects;
	}	
    
    /// <summary>
    /// Centres the UV image in the sprite's rect and also uses it for the up and down states, so
    /// pressing the button does not bring back the old image.
    /// </summary>
    protected void setButtonTexture(DSpriteManager.SpriteObject tag, string uvKey)
    {
        UnityEngine.Rect uv = spriteController.GetLayoutUV(uvKey);

        setSpriteOverride(tag, uv, UnityEngine.TextAnchor.MiddleCenter);
        tag.SetUpTexture(uv);
        tag.SetDownTexture(uv);
    }
    
    /// <summary>
    /// Enables mouse input and sets a pressed-state rect moved dy pixels down; with the default 5,
    /// a rect at y 300 is drawn at y 305 while held.
    /// </summary>
    protected void setButton(DSpriteManager.SpriteObject so, float dy = 5)
    {
        so.IsMouseEnabled = true;
        //  down時専用矩形データの作成 (大事)
        UnityEngine.Rect downRect = so.Rect;
        downRect.y += dy;
        so.SetDownRect(downRect);
    }

    /// <summary>
    /// Expects six sprites: minute tens, minute units, second tens, second units, and the first two
    /// millisecond digits. 1:05.432 formats to "01", "05" and "432" and shows 0,1,0,5,4,3. Only the
    /// parts that differ from the previous call are redrawn, and milliseconds use mscale.
    /// </summary>
    protected void setTime(DSpriteManager.SpriteObject[] sprites, System.TimeSpan ts, float scale = 1, float mscale = 1)
    {
        UnityEngine.TextAnchor ta = UnityEngine.TextAnchor.MiddleCenter;
        
        if (oldTimeSpan.Minutes != ts.Minutes)
        {
            string min = string.Format("{0:00}", ts.Minutes);
            setSpriteOverride(sprites[0], spriteController.GetLayoutUV (min [0].ToString ()), ta, scale);
            setSpriteOverride(sprites[1], spriteController.GetLayoutUV (min [1].ToString ()), ta, scale);
        }
        if (oldTimeSpan.Seconds != ts.Seconds)
        {
            string sec = string.Format("{0:00}", ts.Seconds);
            setSpriteOverride( sprites[2], spriteController.GetLayoutUV (sec [0].ToString ()), ta, scale);
            setSpriteOverride( sprites[3], spriteController.GetLayoutUV (sec [1].ToString ()), ta, scale);
        }
        if (oldTimeSpan.Milliseconds != ts.Milliseconds)
        {
            string msec = string.Format("{0:000}", ts.Milliseconds);
            setSpriteOverride( sprites[4], spriteController.GetLayoutUV (msec[0].ToString ()), ta, mscale);
            setSpriteOverride( sprites[5], spriteController.GetLayoutUV (msec[1].ToString ()), ta, mscale);
        }

        // Saved after drawing, so the next call compares against the time that is now on screen.
        oldTimeSpan = ts;
    }

    /// <summary>
    /// Starts at TimeSpan.MinValue, whose parts are negative, so the first call with a non-negative
    /// time redraws every digit group.
    /// </summary>
    System.TimeSpan oldTimeSpan = System.TimeSpan.MinValue;

    
    /// <summary>
    /// 3DObjectを指定の場所にセット
    /// </summary>
    /// <param name="texture">背景画像 pngなら透明処理が行われる)</param>
    /// <param name="depth">指定の前後面（-)</param>
    /// <param name="plate">枠生成済みの場合はそこに</param>
    /// <param name="origin">プレートを乗っける空GO 動かす際に使用</param>
    /// <returns></returns>
    protected UnityEngine.GameObject addPlate(string texture, UnityEngine.Rect rect, int depth = 1, UnityEngine.GameObject plate = null, UnityEngine.GameObject origin = null, bool isChangeShader = true)
    {
        var ntex = (UnityEngine.Texture)UnityEngine.Resources.Load(texture);
        return addPlate(ntex, rect, depth, plate, origin, texture, isChangeShader);
    }

    /// <summary>
    /// Builds a textured quad for a GUI rect. plate is created when missing and origin defaults to
    /// plate; origin is recorded so Dispose can destroy it. The quad size comes from the texture's
    /// pixel size times the screen scale, not from rect, so rect supplies only the position.
    /// </summary>
    protected UnityEngine.GameObject addPlate(UnityEngine.Texture tex, UnityEngine.Rect rect, int depth = 1, UnityEngine.GameObject plate = null, UnityEngine.GameObject origin = null, string pname = "", bool isChangeShader = true)
    {
        if (plate == null)
        {
            // メッシュの生成
            plate = new UnityEngine.GameObject();
        }
        
        // gameobjectは一度のみセットする
        if (origin == null)
        {
            origin = plate;
        }

        origin.name = pname;
        plates.Add(origin);
        plate.layer = 9;

        UnityEngine.MeshRenderer renderer = plate.renderer as UnityEngine.MeshRenderer;
        if (renderer == null)
        {
            renderer = plate.AddComponent<UnityEngine.MeshRenderer>();
        }
        // When isChangeShader is off, the existing material is kept and only its texture and
        // render queue change.
        if (isChangeShader)
        {
            renderer.material = new UnityEngine.Material(UnityEngine.Shader.Find("Particles/Alpha Blended"));
        }
        renderer.sharedMaterial.mainTexture = tex;
        // Queue 10000 + depth, so a larger depth draws later among these plates.
        renderer.sharedMaterial.renderQueue = 10000 + depth;
        
        UnityEngine.MeshFilter meshFilter = plate.AddComponent<UnityEngine.MeshFilter>();

        meshFilter.mesh = new UnityEngine.Mesh();
        UnityEngine.Mesh mesh = meshFilter.sharedMesh;
        mesh.name = "CustomPanel";
        
        // Converts the texture's scaled pixel size to a world point and subtracts the viewport
        // origin, giving the quad's world width and height.
        var xy = spriteController.Camera.ScreenToWorldPoint(new UnityEngine.Vector2(tex.width * DScreen.ScreenScaleX, tex.height * DScreen.ScreenScaleY));
        UnityEngine.Vector2 mxy = xy - scOrigin;

        UnityEngine.Vector3[] vertices = new[]{
            new UnityEngine.Vector3(-0.5f * mxy.x, 0.5f * mxy.y, 0), 
            new UnityEngine.Vector3(0.5f * mxy.x, 0.5f * mxy.y, 0), 
            new UnityEngine.Vector3(0.5f * mxy.x, -0.5f * mxy.y, 0), 
            new UnityEngine.Vector3(-0.5f * mxy.x, -0.5f * mxy.y, 0),
        };
        
        for (int i = 0; i < vertices.Length; i++)
        {
            // Euler(0,0,0) is the identity rotation, so the vertices keep the centred layout
            // above.
            vertices[i] = UnityEngine.Quaternion.Euler(0, 0, 0) * vertices[i];
        }
        
        mesh.vertices = vertices;

        mesh.triangles = new[] { 0, 1, 2, 2, 3, 0 };

        mesh.uv = new[] {
            new UnityEngine.Vector2(0, 1), 
            new UnityEngine.Vector2(1, 1), 
            new UnityEngine.Vector2(1, 0), 
            new UnityEngine.Vector2(0, 0),
        };

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        origin.transform.parent = spriteController.Camera.transform;
        // rect.y is measured from the top, so it is flipped with Screen.height - ...; BlackRect
        // offsets move the point into the drawn area.
        var zpos = spriteController.Camera.ScreenToWorldPoint(new UnityEngine.Vector2(rect.x * DScreen.ScreenScaleX + DScreen.BlackRect.width, UnityEngine.Screen.height - (rect.y * DScreen.ScreenScaleY + DScreen.BlackRect.height) ));
        float PlaneDepth = spriteController.Manager.transform.localPosition.z / 100;
        // Each depth step moves the plate along z by a hundredth of the manager's local z, offset
        // from the manager's world z.
        var qzpos = spriteController.Manager.transform.position.z - PlaneDepth * depth;
        // The quad is centred on its pivot, so it is shifted half its size right and down to put
        // its top-left corner at the converted point.
        origin.transform.position = new UnityEngine.Vector3(zpos.x + mxy.x/2, zpos.y - mxy.y /2, qzpos);
        return origin;
    }
    
    /// <summary>
    /// Each entry of the resource's "layout" table has a key "uvKey,spriteId[,...]" and a value
    /// "x,y,w,h,depth". Key "a,b" with value "10,20,30,40,2" and odepth 5 adds sprite "b" at
    /// (10,20,30,40) with depth 7. Keys need at least two parts.
    /// </summary>
    protected void addLayout(string path, int odepth)
    {
        Hash hs = Hash.loadHashResource(path, true, "data", true, true);
        
        foreach (System.Collections.DictionaryEntry de in (Hash)hs["layout"])
        {
            string keys = (string)de.Key;
            string[] keytable = keys.Split(new char[]{','});
            string key1 = keytable[0];
            string key2 = keytable[1];
            string key3 = ((keytable.Length >= 3) ? keytable[2] : string.Empty);
            
            string values = (string)de.Value;
            string[] valuetable = values.Split(new char[]{','});
            float[] valuel = new float[5];
            for (int i = 0; i < valuetable.Length; i++)
            {
                // Missing or unparsable values leave that slot at 0.
                float.TryParse(valuetable[i], out valuel[i]);
            }
            
            var rect = new UnityEngine.Rect(valuel[0], valuel[1], valuel[2], valuel[3]);
            int layout = (int)valuel[4];
            DSpriteManager.SpriteObject so = new DSpriteManager.SpriteObject(key2, rect, spriteController.GetLayoutUV(key1), layout + odepth);
            spriteController.AddSprite(so);
        }
    }

    //ビリングデータ初期化
    protected void billingInit()
    {
        VALRAVIO.AG06Lib.setSenderUnityName(name);
        VALRAVIO.AG06Lib.GetAccount();
    }

    /// <summary>
    /// Once setup has reported that billing is not supported, shows the error popup instead of
    /// starting a purchase.
    /// </summary>
    protected void purchase(string skuID)
    {
        if (isSupportNot)
        {
            showSupportNot();
            return;
        }

        VALRAVIO.AG06Lib.purchase(skuID);

    }

    /// <summary>
    /// Parses "type:data" and acts on the type. arg must contain a colon, because index 1 is read
    /// unconditionally.
    /// </summary>
    protected virtual void NativeBillingCallResult(string arg)
    {
        string[] tempArray = arg.Split(':');
        string resultType = tempArray[0];
        string resData = tempArray[1];

        if (resultType == VALRAVIO.AG06Lib.RESULT_SUCCESS_INVENTORY || resultType == VALRAVIO.AG06Lib.RESULT_PURCHASE_SUCCESS || resultType == VALRAVIO.AG06Lib.RESULT_PURCHASE_ALREADY_OWNED)
        {
            // Only a new purchase resets player status from the purchase data; inventory and
            // already-owned results skip that step.
            if (resultType == VALRAVIO.AG06Lib.RESULT_PURCHASE_SUCCESS)
            {
                pdata.resetStatusFromPurchase(resData);
            }
            // The result screen is shown only when SetPurchase reports that the item was added.
            var isAdd = VALRAVIO.AG06Lib.SetPurchase(resData, true);
            if (isAdd)
                resultPurchaseShow(resData);
            
        }
        else if (resultType == VALRAVIO.AG06Lib.RESULT_SUPPORT_NOT || resultType == VALRAVIO.AG06Lib.RESULT_FAILED_INVENTORY)
        {
            // The first two failures restart setup; the third checks the stored accounts, finishes
            // setup, and marks billing unsupported when the failure was the not-supported kind.
            failedCount++;
            if (failedCount > 2)
            {
                VALRAVIO.AG06Lib.CheckAccountPurchase(accounts);
                setupFinish();
                if (resultType == VALRAVIO.AG06Lib.RESULT_SUPPORT_NOT)
                {
                    isSupportNot = true;
                }
                
            }
            else
            {
                VALRAVIO.AG06Lib.startSetupBilling();
            }
        }
        else if (resultType == VALRAVIO.AG06Lib.GET_ACCOUNT)
        {
            // The data is a comma list of accounts; the first becomes the current account before
            // setup starts.
            var ret = resData.Split(',');
            accounts = ret;
            VALRAVIO.Data.PlayerData.CurrentAccount = ret[0];
            VALRAVIO.AG06Lib.startSetupBilling();
        }
        else if (resultType == VALRAVIO.AG06Lib.RESULT_END_INVENTORY)
        {
            setupFinish();
        }
        else if (resultType == VALRAVIO.AG06Lib.ASYNC_OPERATION_FAILED)
        {
            UnityEngine.Debug.LogError("billing exception");
        }
    }

    public int failedCount;

    /// <summary>
    /// Subclass hook, called only after SetPurchase reports a newly added item.
    /// </summary>
    protected virtual void resultPurchaseShow(string id)
    {

    }

    /// <summary>
    /// Subclass hook, called when inventory loading ends or after setup gives up on the third
    /// failure.
    /// </summary>
    protected virtual void setupFinish()
    {
        
    }
    
    protected bool isSupportNot;
    protected string[] accounts;

    protected GUIObj support;
    
    
    /// <summary>
    /// Built once. A full-screen mouse-enabled panel with ID "sup_not" takes a click anywhere and
    /// hides the popup, and the error image comes from the language folder.
    /// </summary>
    private void showSupportNot()
    {
        if (support == null)
        {
            support = new GUIObj(new UnityEngine.Rect());
            support.AddChild(createMask());
            
            var panel = support.AddChild(new GUIObj(DScreen.BaseRect));
            panel.IsMouseEnabled = true;
            panel.ID = "sup_not";
            var bg = SetGUI(support, true, "error");
            bg.Rect = new UnityEngine.Rect(185,200,429,81);
        }

        layer.AddChild(support);
    }
    
    private void hiddenSupportNot()
    {
        layer.RemoveChild(support);
    }

    protected GUIObj restoreGui;
    protected Bitmap restore_success;
    protected Bitmap restore_fail;

    /// <summary>
    /// Both result images are built once at the same rect, and each call attaches only the one that
    /// matches the result. A full-screen "restore_call" panel hides the popup on any click.
    /// </summary>
    public void showRestoreEnd(bool succsess)
    {
        if (restoreGui == null)
        {
            restoreGui = new GUIObj(new UnityEngine.Rect());
            restoreGui.AddChild(createMask());
            
            var panel = restoreGui.AddChild(new GUIObj(DScreen.BaseRect));
            panel.IsMouseEnabled = true;
            panel.ID = "restore_call";
            
            var bg = SetGUI(restoreGui, true, "restore_fin");
            bg.Rect = new UnityEngine.Rect(248,214,304,52);
            restore_success = bg;
            
            bg = SetGUI(restoreGui, true, "restore_fail");
            bg.Rect = new UnityEngine.Rect(248,214,304,52);
            restore_fail = bg;
        }

        if (succsess)
        {
            if (restore_success.Parent == null)
                restoreGui.AddChild(restore_success);
            
            if (restore_fail.Parent != null)
                restoreGui.RemoveChild(restore_fail);
        }
        else
        {
            if (restore_fail.Parent == null)
                restoreGui.AddChild(restore_fail);
            
            if (restore_success.Parent != null)
                restoreGui.RemoveChild(restore_success);
        }
        

        layer.AddChild(restoreGui);
    }

    public void hiddenRestoreEnd()
    {
        layer.RemoveChild(restoreGui);
    }

    protected GUIObj waitGui;
    /// <summary>
    /// Turns off all GUI mouse input until hiddenWait; unlike the other popups it has no panel that
    /// closes on click.
    /// </summary>
    public void showWait()
    {
        GUIController.IsMouseEnabled = false;
        if (waitGui == null)
        {
            waitGui = new GUIObj(new UnityEngine.Rect());
            waitGui.AddChild(createMask());
            
            var bg = SetGUI(waitGui, true, "wait");
            bg.Rect = new UnityEngine.Rect(248,214,304,52);
        }
        layer.AddChild(waitGui);
    }
    
    /// <summary>
    /// Turns input back on even if the wait popup was never shown, and detaches it only if it is
    /// attached.
    /// </summary>
    public void hiddenWait()
    {
        GUIController.IsMouseEnabled = true;
        if (waitGui != null)
        {
            if( waitGui.Parent != null)
                layer.RemoveChild(waitGui);
        }
    }

    /// <summary>
    /// Static entry point. While a scene is loading, or while the network team scene is current and
    /// isTeamScreenShow is false, it hands off to a coroutine on SceneManager.manager. Otherwise it
    /// shows the message at once through currentBehaviour.
    /// </summary>
    public static void ShowMsg(string key, bool isTeamScreenShow = false)
    {

        if (SceneManager.IsLoading || (isTeamScreenShow == false && SceneManager.currentScene == Scene.Game_Network_Team))
        {
            SceneManager.manager.StartCoroutine(waitMsg(key, isTeamScreenShow));
            return;
        }
        currentBehaviour.showMsg(key);
    }

    /// <summary>
    /// Polls every frame until the blocking condition clears, then waits two more frames before
    /// reading currentBehaviour, so the message goes to whichever behaviour is current by then.
    /// </summary>
    private static System.Collections.IEnumerator waitMsg(string key, bool isTeamScreenShow)
    {
        while (SceneManager.IsLoading || (isTeamScreenShow == false && SceneManager.currentScene == Scene.Game_Network_Team))
        {
            yield return 0;
        }
        yield return 0;
        yield return 0;
        currentBehaviour.showMsg(key);
    }

    GUIObj msgObj;
    Bitmap msgText;
    /// <summary>
    /// Built once with a zero-size text bitmap at (400,240). Each call centres the new texture on
    /// the bitmap's current centre: a 200x60 image gives (300,210,200,60), and the centre stays at
    /// (400,240) for later calls. Calling again while shown only swaps the image.
    /// </summary>
    protected virtual void showMsg(string key)
    {
        if (msgObj == null)
        {
            msgObj = new GUIObj(new UnityEngine.Rect());
            msgObj.AddChild(createMask());
            
            var panel = msgObj.AddChild(new GUIObj(DScreen.BaseRect));
            panel.IsMouseEnabled = true;
            panel.ID = "msg_call";
            
            SetGUI(msgObj, false, "kami", new UnityEngine.Rect(210, 85, 385, 352));
            
            msgText = new Bitmap(new UnityEngine.Rect(400,240, 0, 0), null);
            msgObj.AddChild(msgText);
        }

        var itex = getTexture(true, key);

        msgText.SetTexture(itex);
        msgText.Rect.x = msgText.Rect.x + msgText.Rect.width/2 - itex.width/2;
        msgText.Rect.y = msgText.Rect.y + msgText.Rect.height/2 - itex.height/2;
        msgText.Rect.width = itex.width;
        msgText.Rect.height = itex.height;
        
        if (msgObj.Parent == null)
            layer.AddChild(msgObj);
    }
    
    /// <summary>
    /// Detaches from whatever parent holds the message popup, if any, and keeps it for reuse.
    /// </summary>
    public void hiddenMsg()
    {
        if (msgObj != null)
        {
            if( msgObj.Parent != null)
                msgObj.Parent.RemoveChild(msgObj);
        }
    }



    TextField testmsg;

    /// <summary>
    /// Adds the text field to SceneManager.TestScreen; TestUpdate writes to it from then on.
    /// </summary>
    private void TestStart(GUIObj layer)
    {
        testmsg = (TextField)SceneManager.TestScreen.AddChild(new TextField(string.Empty, new UnityEngine.Rect(300,0,500,400), X2D.Display.GUIStyles.Get("test3")));
    }
    
    /// <summary>
    /// Returns at once until TestStart has made the text field. Whether the header is shown is
    /// decided before expired entries are pruned.
    /// </summary>
    private void TestUpdate()
    {
        if (testmsg == null)
            return;
        
        string msg = string.Empty;
        if (msgQue.Count != 0)
        {
            msg = "[Test Message]\n";
        }
        for (int i = 0; i < msgQue.Count; i++)
        {
            var m = msgQue[i];
            if(UnityEngine.Time.time > m.endtime)
            {
                msgQue.Remove(m);
                isChangeText = true;
                // Steps back after a removal so the entry that moved into index i is not skipped.
                i--;
            }
        }
        
        for (int i = 0; i < msgQue.Count; i++)
        {
            var m = msgQue[i];
            msg += m.text + "\n";
        }
        isChangeText = false;
        testmsg.Text = msg;
    }
    
    /// <summary>
    /// Expiry is measured in Time.time: at 12 s with the default 7 s, the message disappears after
    /// 19 s.
    /// </summary>
    public static void TestMessage(string text, float time_sec = 7)
    {
        msgQue.Add(new msg(){ endtime = UnityEngine.Time.time + time_sec, text = text });
        if (msgQue.Count > count)
        {
            msgQue.RemoveAt(0);
        }
        isChangeText = true;
    }

    /// <summary>
    /// Waits for the end of the frame so the back buffer holds the finished frame, copies the whole
    /// screen into an RGB24 texture, and shows it as a plate at (0,100) for five seconds before
    /// destroying both.
    /// </summary>
    protected System.Collections.IEnumerator Capture(string filePath)
    {
        yield return new UnityEngine.WaitForEndOfFrame();

        // バックバッファの内部位置のピクセルデータを取得
        int width = UnityEngine.Screen.width;
        int height = UnityEngine.Screen.height;
        //normal
        UnityEngine.Texture2D tex = new UnityEngine.Texture2D(width, height, UnityEngine.TextureFormat.RGB24, false);
        tex.ReadPixels(new UnityEngine.Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        UnityEngine.GameObject go = addPlate(tex, new UnityEngine.Rect(0,100,0,0), 1, null, null, "test", true);
        yield return new UnityEngine.WaitForSeconds(5);
        UnityEngine.Object.Destroy(tex);
        UnityEngine.Object.Destroy(go);

        byte[] bytes = tex.EncodeToPNG();
        
    }
    
    /// <summary>
    /// Renders the main camera into an 800x480 render texture and reads it back while that texture
    /// is active. The active texture and the camera target are reset to null so the camera draws to
    /// the screen again. The copy is shown for five seconds and then destroyed.
    /// </summary>
    protected System.Collections.IEnumerator CaptureRender(string filePath)
    {
        yield return new UnityEngine.WaitForEndOfFrame();
        int width = 800;
        int height = 480;

        UnityEngine.RenderTexture rtex = new UnityEngine.RenderTexture(width, height, 0);
        UnityEngine.Camera.main.targetTexture = rtex;
        UnityEngine.Camera.main.Render ();
        UnityEngine.Texture2D tex = new UnityEngine.Texture2D (rtex.width, rtex.height, UnityEngine.TextureFormat.RGB24, false);
        UnityEngine.Debug.Log( width + " " + height);

        UnityEngine.RenderTexture.active = rtex;
        tex.ReadPixels (new UnityEngine.Rect (0, 0, rtex.width, rtex.height), 0, 0);
        tex.Apply ();
        
        UnityEngine.RenderTexture.active = null;
        UnityEngine.Camera.main.targetTexture = null;


        UnityEngine.GameObject go = addPlate(tex, new UnityEngine.Rect(0,100,0,0), 1, null, null, "test", true);
        yield return new UnityEngine.WaitForSeconds(5);
        UnityEngine.Object.Destroy(tex);
        UnityEngine.Object.Destroy(go);
        UnityEngine.Object.Destroy(rtex);
        
        byte[] bytes = tex.EncodeToPNG();
    }

    /// <summary>
    /// The clickable object is an invisible GUIObj carrying the ID, and the label is added
    /// separately to the same layer; the label is what is returned, while clicks are matched by the
    /// button's ID.
    /// </summary>
    protected GUIObj addtestBt(float left, float top, float width, float height, string id, string text, GUIObj layer)
    {
        GUIObj button = new GUIObj(new UnityEngine.Rect(left, top, width, height));
        button.IsMouseEnabled = true;
        button.ID = id;
        layer.AddChild(button);
        GUIObj label = layer.AddChild(new TextField(text, new UnityEngine.Rect(left, top, width, height), X2D.Display.GUIStyles.Get("test"), false));
        return label;
    }


    /// <summary>
    /// Order matters: currentBehaviour is set here (skipped for MultiBehaviour) so static messages
    /// reach this screen. scOrigin must be taken before any addPlate call, and langpath must be set
    /// before any language texture loads.
    /// </summary>
    protected virtual void Awake()
    {
        GUIController.IsMouseEnabled = true;

        if (!(this is MultiBehaviour))
        {
            currentBehaviour = this;
        }
        
        baseLayer = new GUIObj(new UnityEngine.Rect());
        SceneManager.ScreenStage.AddChild(baseLayer);

        GUIController.Event.MouseDown += _InputController_MouseDown;
        GUIController.Event.MouseUp += _InputController_MouseUp;

        spriteController = GUIController.SpriteController;

        scOrigin = spriteController.Camera.ViewportToWorldPoint(UnityEngine.Vector2.zero);

        pdata = SceneManager.MyplayerData;
        sound = VALRAVIO.AG06Lib.sound;

        setLangpath();
    }
    
    /// <summary>
    /// Empty hook; subclasses override it for press handling.
    /// </summary>
    protected virtual void _InputController_MouseDown(UnityEngine.Vector2 mousepos, X2D.Display.GUIObj hitobj, int fingerID)
    {
        
    }
    
    /// <summary>
    /// Routes button releases by the clicked object's ID; a release over nothing is ignored. Scene
    /// changes first turn off mouse input so nothing else can be pressed during the fade, and load
    /// the scene in the fade's completion callback.
    /// </summary>
    protected virtual void _InputController_MouseUp(UnityEngine.Vector2 mousepos, X2D.Display.GUIObj hitobj, int fingerID)
    {
        if (hitobj == null)
            return;
        
        switch (hitobj.ID)
        {
            // The "sta" button loads the Ranking scene.
            case "sta":
                GUIController.IsMouseEnabled = false;
                sound.playSE(OK_SE, 1, 0, 0);
                ScreenUtil.BlackScreenOn(layer, a =>
                {
                    SceneManager.LoadScene(Scene.Ranking);
                });
                break;
            case "chara":
                GUIController.IsMouseEnabled = false;
                sound.playSE(OK_SE, 1, 0, 0);
                ScreenUtil.BlackScreenOn(layer, a =>
                {
                    SceneManager.LoadScene(Scene.Chr);
                });
                break;

            case "level":
                GUIController.IsMouseEnabled = false;
                sound.playSE(OK_SE, 1, 0, 0);
                ScreenUtil.BlackScreenOn(layer, a =>
                {
                    SceneManager.LoadScene(Scene.Level);
                });
                break;

            case "set":
                GUIController.IsMouseEnabled = false;
                sound.playSE(OK_SE, 1, 0, 0);
                ScreenUtil.BlackScreenOn(layer, a =>
                {
                    SceneManager.LoadScene(Scene.Weapon);
                });
                break;
            // Opens the difficulty popup instead of changing scene.
            case "stage":
                sound.playSE(OK_SE, 1, 0, 0);
                popupSelectDifficulty();
                break;
            case "easy":
                // Difficulty values 1, 2 and 3 are written to the new player data before
                // startStage loads the stage.
                SceneManager.MyplayerDataNew.difficulty = 1;
                startStage();
                break;
            case "nomal":
                SceneManager.MyplayerDataNew.difficulty = 2;
                startStage();
                break;
            case "hard":
                SceneManager.MyplayerDataNew.difficulty = 3;
                startStage();
                break;
            case "closePopup":
                sound.playSE(OK_SE, 1, 0, 0);
                closePopup();
                break;
            case "kesi":
                GUIController.IsMouseEnabled = false;
                sound.playSE(OK_SE, 1, 0, 0);
                ScreenUtil.BlackScreenOn(layer, a =>
                {
                    SceneManager.LoadScene(Scene.Title);
                });
                break;
            
                #region オートボタン領域

            // These IDs belong to the full-screen panels of the built-once popups, so a click
            // anywhere closes them.
            case "sup_not":
                hiddenSupportNot();
                break;

            case "restore_call":
                hiddenRestoreEnd();
                break;
            
            case "msg_call":
                hiddenMsg();
                break;
            
            case "op":
                sound.playSE(OK_SE, 1, 0, 0);
                showOption();
                break;
            
            case "jpn":
                setLang(0);
                break;
            
            case "English":
                setLang(1);
                break;
            
            // On/off presses play the OK sound except while the first-start popup is open; "off2"
            // plays none at all.
            case "on1":
                if (currentPopup != Popup.Start)
                    sound.playSE(OK_SE, 1, 0, 0);
                
                setBGM(true);
                break;
                
            case "off1":
                if (currentPopup != Popup.Start)
                    sound.playSE(OK_SE, 1, 0, 0);
                
                setBGM(false);
                break;
                
            case "on2":
                if (currentPopup != Popup.Start)
                    sound.playSE(OK_SE, 1, 0, 0);
                
                setSE(true);
                break;
                
            case "off2":
                setSE(false);
                break;
                
            case "on3":
                if (currentPopup != Popup.Start)
                    sound.playSE(OK_SE, 1, 0, 0);
                
                setLeaderBoard(1);
                break;
                
            case "off3":
                if (currentPopup != Popup.Start)
                    sound.playSE(OK_SE, 1, 0, 0);
                
                // Off is stored as -1; setLeaderBoard treats any value other than 1 as off.
                setLeaderBoard(-1);
                break;
                
            // Closes the options popup and saves the system data.
            case "title":
                sound.playSE(OK_SE, 1, 0, 0);
                hiddenOption();
                DataManager.SaveSys();
                break;
                
            // BGM is started here because setBGM stops it while the Start popup is current;
            // hiddenStartOp has already reset the popup state to Title.
            case "firstst":
                sound.playSE(OK_SE, 1, 0, 0);
                hiddenStartOp();
                DataManager.SaveSys();
                sound.playSE(OK_SE, 1, 0, 0);
                sound.playBGM("garage", 1);
                break;
                
            // The options popup is detached before the confirmation opens so only one popup is
            // attached at a time; both answers reopen options, which re-attaches the cached popup.
            case "reset":
                sound.playSE(OK_SE, 1, 0, 0);
                hiddenOption();
                showConfirmReset();
                break;

            // The ID string is matched as written and calls AG06Lib.iOSRestore.
            case "resotre":
                VALRAVIO.AG06Lib.iOSRestore();
                break;

            case "yes2":
                sound.playSE(OK_SE, 1, 0, 0);
                resetData();
                hiddenConfirmReset();
                showOption();
                break;
                
            case "no2":
                sound.playSE(CANCEL_SE, 1, 0, 0);
                hiddenConfirmReset();
                showOption();
                break;
                #endregion
        }
    }

    /// <summary>
    /// Builds a new popup each time and stores it in popup for closePopup. Buttons share the
    /// "selectbgl" texture with IDs "easy" and "hard", and each has a text label child. The close
    /// button uses the language texture "modoru" with ID "closePopup".
    /// </summary>
    private void popupSelectDifficulty()
    {
        popup = popUpBase(layer,true);
        GUIObj gui = null;
        int dx = 267;
        int dy = 49;
        gui  = SetGUIButton(popup, false, new UnityEngine.Rect(270,130,dx,dy), "selectbgl", "easy");
        gui.AddChild(new TextField("Easy", new UnityEngine.Rect(0,0,dx,dy), X2D.Display.GUIStyles.Get("multi_label_b")));

        gui  = SetGUIButton(popup, false, new UnityEngine.Rect(270,210,dx,dy), "selectbgl", "hard");
        gui.AddChild(new TextField("Hard", new UnityEngine.Rect(0,0,dx,dy), X2D.Display.GUIStyles.Get("multi_label_b")));
        gui  = SetGUIButton(popup, true, new UnityEngine.Rect(270,300,dx,dy), "modoru", "closePopup");
    }

    /// <summary>
    /// Disposes the difficulty popup and clears the field so the next "stage" press builds a fresh
    /// one.
    /// </summary>
    private void closePopup()
    {
        popup.Dispose();
        popup = null;
    }

    /// <summary>
    /// Blocks input and plays the OK sound. It looks up the "stage_1_2" definition before the fade,
    /// so the callback loads that definition's scene in offline game mode.
    /// </summary>
    private void startStage()
    {
        GUIController.IsMouseEnabled = false;
        sound.playSE(OK_SE, 1, 0, 0);
        var ndef = VALRAVIO.AG06Lib.stageDB["stage_1_2"];
        
        ScreenUtil.BlackScreenOn(layer, a =>
        {
            SceneManager.LoadScene(Scene.Game_Offline, ndef.loadScene, ndef);
        });
    }

	// Update is called once per frame
	protected virtual void Update ()
	{
		// Unity also reports the Android back button as Escape, so this covers both.
		if (Input.GetKeyUp(KeyCode.Escape) && isOnbackEnable)
		{
            OnBackButton();
		}
	}
    
    /// <summary>
    /// Disconnects an open network connection before fading back to the title scene.
    /// </summary>
    protected virtual void OnBackButton()
    {
        isOnbackEnable = false;
        if (NetworkManager.useNetwork.IsConnected)
        {
            NetworkManager.useNetwork.Disconnect();
        }
        
        ScreenUtil.BlackScreenOn(layer, a =>
        {
            SceneManager.LoadScene(Scene.Title);
        });
    }

    protected bool stopCheckAnim;

    /// <summary>
    /// Saves only when the player data has a nonzero start character, then releases the test text
    /// field and runs Dispose.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (SceneManager.MyplayerData.startChr != 0)
            DataManager.Save();

        if (testmsg != null)
        {
            testmsg.Dispose();
            testmsg = null;
        }
        pdata = null;
        Dispose();
    }

    private bool isDispose;

    /// <summary>
    /// currentBehaviour is cleared before the guard, so every call releases it. Everything else
    /// runs once. The mouse handlers are removed so the global event no longer calls this object.
    /// </summary>
    public void Dispose()
    {
        if (currentBehaviour == this)
            currentBehaviour = null;

        if (isDispose)
            return;
        isDispose = true;

        if (support != null)
            support.Dispose();
        support = null;

        if (restoreGui != null)
            restoreGui.Dispose();
        restoreGui = null;
        restore_success = null;
        restore_fail = null;

        if (waitGui != null)
            waitGui.Dispose();
        waitGui = null;

        if (msgObj != null)
            msgObj.Dispose();
        msgObj = null;

        // plates holds the origin objects from addPlate, so destroying them removes the quads
        // parented under them as well.
        foreach (var plateObj in plates)
        {
            if (plateObj != null)
                UnityEngine.Object.Destroy(plateObj);
        }

        GUIController.Event.MouseDown -= _InputController_MouseDown;
        GUIController.Event.MouseUp -= _InputController_MouseUp;

        if (!baseLayer.IsDisposed)
            baseLayer.Dispose();
        baseLayer = null;

        if (GUIController.SpriteController != null)
            GUIController.SpriteController.RemoveSpriteAll();
        spriteController = null;
        popup = null;
    }

    /// <summary>
    /// Test message entry; endtime is in Time.time seconds.
    /// </summary>
    private struct msg
    {
        public float endtime;
        public string text;
    }
}
