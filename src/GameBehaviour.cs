/*
 * Runs the in-game HUD and the end-of-stage flow on top of BaseBehaviour. Start picks a gauge
 * layout for normal, boss-rush or team stages, and setLayout then wires up the sprites that Update
 * refreshes every frame from the local player, the other players, the boss and the game timer.
 * Pointer and back-button input drive a small state machine of opening scroll, pause popup and
 * result screen, which share isPause, isEndBehaviour and pauseReleaseStep. Pausing sets
 * Time.timeScale to 0, and resuming ramps it back up over several frames through pauseRelease.
 * ClearBehaviour, FailedBehaviour and Interlude are public entry points that show a banner, then
 * results, then leave through ReturnGrage or Restart.
 */
using VALRAVIO;
using VALRAVIO.Data;
using VALRAVIO.NetworkGame;
using VALRAVIO.Scenes;
using VALRAVIO.Stage;
using Lib;
using NetworkLib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using X2D;
using X2D.Animation;
using X2D.Display;

public class GameBehaviour : BaseBehaviour
{
    /// <summary>
    /// Per-radar-level minimap tables: Start indexes both by pdata.Radar, or by
    /// NetworkGameManagerTeam.radar in team stages, so each must have an entry for every radar
    /// value in use.
    /// </summary>
    public static float[] mapUpdate,mapsize; 
    /// <summary>
    /// Stays null until Update finds the local player through NetworkManager.GetMySelf; HP and
    /// weapon overlays are skipped until then.
    /// </summary>
    private Cplayer myPlayer;
    private NetworkController controller;
    public GameManager gamemanager;
    private X2D.DSpriteManager.SpriteObject hp;
    /// <summary>
    /// Full width of the HP bar, captured once at layout, so that Update can scale it by hpPer
    /// without the width shrinking from frame to frame.
    /// </summary>
    private float hpWidth;
    private Rect hpUV;
    protected X2D.DSpriteManager.SpriteObject bhp,bhpDown;
    private float bhpWidth;
    private Rect bhpUV;
    private X2D.DSpriteManager.SpriteObject[] hps;
    private bool setChr;
    private X2D.DSpriteManager.SpriteObject w1;
    /// <summary>
    /// Full height of the weapon overlay sprites, used as the reference when they are shrunk by
    /// fire percentage or refilled on weapon change.
    /// </summary>
    private float overheight;
    private X2D.DSpriteManager.SpriteObject w2;
    private Rect overUV;

    private MiniMap minimap;
    private Radar radar;
    public StageDefine stage;
    public int enemy_remain;
    /// <summary>
    /// Starts at -1 so the first comparison with any non-negative enemy_remain differs and the
    /// counter digits get drawn.
    /// </summary>
    protected int enemy_remain_old = -1;
    protected X2D.DSpriteManager.SpriteObject[] enemy_num;
    /// <summary>
    /// Seconds for which the hit sprite stays visible after CEnemy.HitTime.
    /// </summary>
    private float hitshow = 1f;
    private X2D.DSpriteManager.SpriteObject hit;
    private X2D.DSpriteManager.SpriteObject[] stageSprite;

    /// <summary>
    /// Ratios of the timer digit sprite heights to the digit glyph UV height; they stay 1 unless
    /// the stage shows a timer.
    /// </summary>
    private float tscale = 1f, mscale = 1f;
    private X2D.DSpriteManager.SpriteObject[] timeSprite;

    private GUIObj opening;
    private GUIObj opneing_bg;
    private GUIObj opening_text;

    protected X2D.DSpriteManager.SpriteObject result;
    protected X2D.DSpriteManager.SpriteObject result_bg, result_lang;
    private X2D.DSpriteManager.SpriteObject[] result_gold;
    protected X2D.DSpriteManager.SpriteObject result_clear;
    protected X2D.DSpriteManager.SpriteObject overBG;

    private GUIObj popUP;
    private float prevChangeTime;
    private bool isPause;

    public MyNetworkView scView;
    /// <summary>
    /// Counts the frames left in the smooth resume; while it is above zero, pauseRelease raises
    /// timeScale once per Update.
    /// </summary>
    protected int pauseReleaseStep;

    /// <summary>
    /// Set by the first of restart, return, clear or fail; it blocks pausing, the back button and
    /// any second clear or fail call.
    /// </summary>
    protected bool isEndBehaviour;
    protected bool iswin;

    private MyNetworkView view;
    /// <summary>
    /// Network time recorded by testSend, against which echoClient measures the round trip.
    /// </summary>
    private double netSendTime;


    protected virtual void Start()
    {
        // The layout has to be loaded before setLayout runs, because every sprite lookup there
        // goes by name in this layout.
        if (stage.isBossRush)
        {
            spriteController.ChangeLayout("sys/layout/gageboss_" + MsgLib.langKey, 0);
        }
        else if (stage.isTeam)
        {
            spriteController.ChangeLayout("sys/layout/gageteam_" + MsgLib.langKey, 0);
        }
        else
        {
            spriteController.ChangeLayout("sys/layout/gage_" + MsgLib.langKey, 0);
        }


        cam.SetCenter(new Vector2(0.5f, 0.5f));
        setLayout();

        X2D.DSpriteManager.SpriteObject map = spriteController.Get("map1");
        // The minimap background is drawn at half alpha.
        Color mapColor = new Color(1, 1, 1, 0.5f);
        map.SetColor(mapColor);
        X2D.DSpriteManager.SpriteObject player = spriteController.Get("player");
        X2D.DSpriteManager.SpriteObject teki = spriteController.Get("teki");
        X2D.DSpriteManager.SpriteObject boss = spriteController.Get("boss");

        // The radar level picks the minimap scale and update values from the static tables; team
        // stages use the team manager's shared value instead.
        int chr = pdata.Radar;
        if (stage.isTeam)
        {
            chr = NetworkGameManagerTeam.radar;
        }

        // The template sprites' rects and UVs are passed in before they are removed below, so the
        // minimap keeps its own copies of their geometry.
        minimap = new MiniMap(map.Rect, map.Rect.width / 2f, mapsize[chr], true, spriteController, mapUpdate[chr]);
        minimap.InitTextrue(spriteController.GetLayoutUV("player"),
            spriteController.GetLayoutUV("teki"),
            spriteController.GetLayoutUV("teki"),
            spriteController.GetLayoutUV("boss"),
            player.Rect,
            teki.Rect,
            teki.Rect,
            boss.Rect);
        var home = spriteController.Get("map2");
        // Walls go just under map2, and enemies, boss and self go above the map in that order, so
        // the local marker is drawn on top.
        minimap.walldepth = home.Depth - 1;
        minimap.enemydepth = map.Depth + 1;
        minimap.bossdepth = map.Depth + 2;
        minimap.mydepth = map.Depth + 3;
        spriteController.RemoveSprite(player);
        spriteController.RemoveSprite(teki);
        spriteController.RemoveSprite(boss);

        // The radar is only made when there is no team manager.
        if (NetworkGameManagerTeam.manager == null)
        {
            radar = new Radar(X2D.DScreen.BaseRect, spriteController, true);
            radar.bossDepth = 1;
        }

        if (!stage.isTeam)
        {
            // The pause button takes the right half of the map rect: a map at x 10 with width 100
            // gives a button at x 60 with width 50.
            Rect r = map.Rect;
            r.width /= 2f;
            r.x += r.width;
            X2D.DSpriteManager.SpriteObject pauseBt = new X2D.DSpriteManager.SpriteObject("pause_bt", r, new Rect(), map.Depth);
            spriteController.AddSprite(pauseBt);
            pauseBt.IsMouseEnabled = true;
        }
        else
        {
            spriteController.RemoveSprite(spriteController.Get("teisi"));    
        }

        // Fades in from black once the HUD is built.
        ScreenUtil.BlackScreenOut(layer,true);
    }

    protected override void setLayout()
    {
        // The character button takes the texture named "0" plus ChrNum, so ChrNum 3 gives "03".
        X2D.DSpriteManager.SpriteObject now = spriteController.Get("01");
        setButtonTexture(now, "0" + pdata.ChrNum);
        setButton(now, 5f); 

        Dictionary<int, int[]> wepons = new Dictionary<int, int[]>()
        {
            {1, new int[] {1, 4}},
            {2, new int[] {2, 3}},
            {3, new int[] {2, 5}},
            {4, new int[] {1, 4}},
            {5, new int[] {2, 4}},
            {6, new int[] {2, 5}},
        };

        overUV = spriteController.GetLayoutUV("off");
    
        // Each weapon slot shows its bullet image, with an "off" overlay sprite one depth above
        // it; Update shrinks these overlays to show fire percentage.
        now = spriteController.Get("off1");
        now.SetTexture(spriteController.GetLayoutUV(BulletToImg[pdata.Weapon1]));
        w1 = new X2D.DSpriteManager.SpriteObject("o1", now.Rect, overUV, now.Depth + 1);
        spriteController.AddSprite(w1);
        overheight = w1.Rect.height;

        now = spriteController.Get("off2");
        now.SetTexture(spriteController.GetLayoutUV(BulletToImg[pdata.Weapon2]));
        w2 = new X2D.DSpriteManager.SpriteObject("o2", now.Rect, overUV, now.Depth + 1);
        spriteController.AddSprite(w2);

        hp = spriteController.Get("bar");
        hpWidth = hp.Rect.width;
        bhp = spriteController.Get("bar2");
        bhpWidth = bhp.Rect.width;
        bhpDown = spriteController.Get("sitsji2");

        hpUV = spriteController.GetLayoutUV("bar");
        bhpUV = spriteController.GetLayoutUV("bar2");

        // Team mode builds three HP bars with portraits: hps[0] for the local player, hps[1] for
        // the moved boss bar and hps[2] for a copy below it. Sprites that belong only to solo play
        // are removed.
        if (stage.isTeam)
        {
            hps = new X2D.DSpriteManager.SpriteObject[3];

            int hpx = -51;
            int hpy = 89;

            int bhpx = -50;
            int bhpy = 59;

            float s = 0.4f;
            Rect chrRect = spriteController.GetLayoutRect("01");
            chrRect.width *= s;
            chrRect.height *= s;

            int dep = bhp.Depth;

            spriteController.RemoveSprite(spriteController.Get("3"));
            spriteController.RemoveSprite(spriteController.Get("4"));
            spriteController.RemoveSprite(spriteController.Get("nokori"));
            spriteController.RemoveSprite(spriteController.Get("stage_boss"));
            spriteController.RemoveSprite(spriteController.Get("1"));
            spriteController.RemoveSprite(spriteController.Get("2"));

            hit = spriteController.Get("hit");
            // In team mode the hit indicator is moved down by 100.
            hit.SetPostion(new Vector2(hit.Rect.x, hit.Rect.y + 100));

            

            now = new X2D.DSpriteManager.SpriteObject("bar0", hp.Rect, spriteController.GetLayoutUV("bar"), dep);
            now.Rect.x += hpx;
            now.Rect.y += hpy;
            spriteController.AddSprite(now);
            hps[0] = now;

            // The frame is cut by 30 in both the rect and the UV, so the shortened frame keeps its
            // scale instead of stretching.
            Rect sitsujiRect = spriteController.GetLayoutRect("sitsji");
            sitsujiRect.height -= 30;
            Rect sitsujiUV = spriteController.GetLayoutUV("sitsji");
            sitsujiUV.height -= 30;
            now = new X2D.DSpriteManager.SpriteObject("bar0_", sitsujiRect, sitsujiUV, dep - 1);
            now.Rect.x += hpx;
            now.Rect.y += hpy;
            spriteController.AddSprite(now);


            // The portrait sprites get an empty UV here; Update sets their textures once all three
            // other members are known.
            chrRect.x = 15;
            chrRect.y = 125;
            now = new X2D.DSpriteManager.SpriteObject("chr0", chrRect, new Rect(), dep);
            spriteController.AddSprite(now);

            

            hps[1] = bhp;
            bhp.SetPostion(new Vector2(bhp.Rect.x + bhpx, bhp.Rect.y + 11));
            X2D.DSpriteManager.SpriteObject sitsiji0 = spriteController.Get("sitsji2");
            sitsiji0.SetPostion(new Vector2(sitsiji0.Rect.x + bhpx, sitsiji0.Rect.y + 11));

            chrRect.x = 740;
            chrRect.y = 130;
            now = new X2D.DSpriteManager.SpriteObject("chr2", chrRect, new Rect(), dep);
            spriteController.AddSprite(now);
            now = new X2D.DSpriteManager.SpriteObject("bar3", bhp.Rect, spriteController.GetLayoutUV("bar2"), dep);
            now.Rect.y += bhpy;
            spriteController.AddSprite(now);

            hps[2] = now;

            now = new X2D.DSpriteManager.SpriteObject("bar3_", sitsiji0.Rect, spriteController.GetLayoutUV("sitsji2"), dep - 1);
            now.Rect.y += bhpy;
            spriteController.AddSprite(now);


            chrRect.x = 740;
            chrRect.y = 186;
            now = new X2D.DSpriteManager.SpriteObject("chr3", chrRect, new Rect(), dep);
            spriteController.AddSprite(now);
        }
        else
        {
            // Outside team mode the boss bar stays hidden until a boss appears in Update.
            bhp.SetHidden(true);
            bhpDown.SetHidden(true);
        }

        hit = spriteController.Get("hit");

        if (!stage.isTeam)
        {
            // The remaining-enemy counter: index 0 is the ones digit on sprite "4" and index 1 is
            // the tens digit on sprite "3".
            enemy_num = new X2D.DSpriteManager.SpriteObject[2];
            enemy_num[0] = spriteController.Get("4");
            enemy_num[1] = spriteController.Get("3");
        }


        //リザルト
        result = spriteController.Get("miniwin");
        result.SetHidden(true);
        result_gold = new X2D.DSpriteManager.SpriteObject[5];
        for (int i = 0; i < result_gold.Length; i++)
        {
            // Sprite names run in reverse, so result_gold[0] is "z5" and result_gold[4] is "z1";
            // showResult fills them from the lowest digit upward.
            result_gold[i] = spriteController.Get("z" + (result_gold.Length - i));
            result_gold[i].SetHidden(true);
        }
        result_bg = spriteController.Get("kami");
        result_bg.SetHidden(true);

        switch (MsgLib.langKey)
        {
            case "en":
                // result_lang exists only for "en" and stays null in other languages, which is why
                // showResult and hiddenResult check it.
                result_lang = spriteController.Get("coin");
                result_lang.SetHidden(true);
                break;
        }

        result_clear = spriteController.Get("a");
        result_clear.SetHidden(true);


        overBG = spriteController.Get("poseback");
        // The poseback texture is sampled from a region inset by one unit on each side of its
        // layout UV.
        var r = spriteController.GetLayoutUV("poseback");
        r.x += 1;
        r.y += 1;
        r.width -= 2;
        r.height -= 2;
        overBG.SetTexture(r);
        overBG.SetHidden(true);



        if (stage != null)
        {
            // Only boss-rush and team stages get a timer; timeSprite stays null otherwise, so
            // Update skips setTime.
            if (stage.isBossRush || stage.isTeam)
            {
                timeSprite = new X2D.DSpriteManager.SpriteObject[8];
                timeSprite[0] = spriteController.Get("m1");
                timeSprite[1] = spriteController.Get("m2");
                timeSprite[2] = spriteController.Get("s1");
                timeSprite[3] = spriteController.Get("s2");
                timeSprite[4] = spriteController.Get("ms1");
                timeSprite[5] = spriteController.Get("ms2");
                timeSprite[6] = spriteController.Get("double");
                timeSprite[7] = spriteController.Get("TIME");

                Rect numUV = spriteController.GetLayoutUV("3");
                // The glyph "3" gives the digit UV height: a 30-high minute sprite over a 20-high
                // glyph gives tscale 1.5.
                tscale = timeSprite[0].Rect.height / numUV.height;
                mscale = timeSprite[4].Rect.height / numUV.height;
            }
        }



        // With the opening shown, StartAnim is put off until OpeningEnd.
        if (stage != null && isOpengin(stage,pdata))
        {
            Opening();
        }
        else
        {
            StartAnim();
        }

    }


    /// <summary>
    /// The opening plays only when all three hold: the stage flag, ChrNum 1 and the "jp" language
    /// key.
    /// </summary>
    public static bool isOpengin(StageDefine stage, PlayerData pdata)
    {
        return stage.opening && pdata.ChrNum == 1 && MsgLib.langKey == "jp";
    }

    private void StartAnim()
    {
        X2D.DSpriteManager.SpriteObject start = spriteController.Get("start");
        // Fades the "start" sprite's alpha from 1 to 0 and hides it once the tween completes.
        DTweener.AddTween(start, 1.5f, 0.5f, 1f, 0f, DTweener.Types.Alpha, delegate(CompleteFuncArg a)
        {
            start.SetHidden(true);
        });
    }

    protected override void Update()
    {
        base.Update();
        // This runs first, so that a resume in progress advances by one step per frame.
        pauseRelease();

        if (minimap != null)
        {
            minimap.Update();
        }

        if (radar != null)
        {
            radar.Update();
        }


        // Shows the hit sprite for hitshow seconds after the last CEnemy.HitTime, and only changes
        // its visibility when that state flips.
        if (UnityEngine.Time.time - CEnemy.HitTime <= hitshow)
        {
            if (hit.IsHidden())
            {
                hit.SetHidden(false);
            }
        }
        else if (!hit.IsHidden())
        {
            hit.SetHidden(true);
        }

        //プレイヤーのHP
        if (myPlayer != null)
        {

            // Cropping the UV width and the sprite width by the same hpPer cuts the bar off rather
            // than squashing it: with hpPer 0.5 and a 200-wide bar, both halve to 100.
            Rect newUV = new Rect(hpUV.x, hpUV.y, hpUV.width * myPlayer.hpPer, hpUV.height);
            hp.SetTexture(newUV);
            hp.SetSize(hpWidth * myPlayer.hpPer, hp.Rect.height);

            // Note that only oldh, in sprite units, is applied below; newh is in UV units.
            float newh = overUV.height * (1f - myPlayer.firePer);
            float oldh = overheight * (1f - myPlayer.firePer);

            if (myPlayer.WeaponID == 1)
            {

                // The bottom edge stays fixed while the top moves down: with a 40-high overlay and
                // firePer 0.25, oldh is 30 and y moves down by 10.
                w1.Rect.y = w1.Rect.y + w1.Rect.height - oldh;
                w1.Rect.height = oldh;
                w1.SetSize(w1.Rect.width, w1.Rect.height);
            }
            else
            {
                w2.Rect.y = w2.Rect.y + w2.Rect.height - oldh;
                w2.Rect.height = oldh;
                w2.SetSize(w2.Rect.width, w2.Rect.height);
            }


            newh = overUV.height * (1f - myPlayer.firePer_c);
            oldh = overheight * (1f - myPlayer.firePer_c);
        }
        else
        {
            CEnemy playermy = NetworkManager.GetMySelf();
            if (playermy != null)
            {
                // Caches the local player and its controller once found; OnWeaponChange relies on
                // controller having been set here.
                myPlayer = (Cplayer)playermy;
                controller = playermy.GetComponent<NetworkController>();
            }
        }

        if (stage.isTeam && myPlayer != null)
        {
            List<CEnemy> otherplayers = NetworkManager.GetOtherPlayer();
            List<CEnemy> otherenemys = NetworkManager.GetEnemys();
            bool cre = false;
            if (!setChr)
            {
                // Portrait textures are set only on the single frame when the other members first
                // add up to three; cre is false on every later frame.
                if (otherplayers.Count + otherenemys.Count == 3)
                {
                    cre = true;
                    setChr = true;
                }
            }

            // The three slots index other players first and then enemies: with 2 other players and
            // 1 enemy, slot 2 gives num 0 and takes otherenemys[0].
            for (int i = 0; i < 3; i++)
            {
                CEnemy nowplay = null;
                int num = i;
                if (num < otherplayers.Count)
                {
                    nowplay = otherplayers[num];
                }
                
                if (nowplay == null)
                {
                    num -= otherplayers.Count;
                    if (num < otherenemys.Count)
                    {
                        nowplay = otherenemys[num];
                    }
                }

                if (nowplay != null)
                {
                    int chrid = nowplay.chrID;
                    bool fil = false;
                    X2D.DSpriteManager.SpriteObject now = null;
                    Rect r = new Rect();
                    // A chrID above 10 is brought down by 10 and marks the portrait for a dark
                    // overlay, so 13 shows portrait "03" with a filter.
                    if (chrid > 10)
                    {
                        chrid -= 10;
                        fil = true;
                    }
                    // The member sharing the local player's tag goes to the top bar, a member with
                    // first set goes to hps[1], and any other to hps[2].
                    if (nowplay.thisTag == myPlayer.thisTag)
                    {
                        showHP(hps[0], hpUV, nowplay);
                        if (cre)
                        {
                            now = spriteController.Get("chr0");
                            r = spriteController.GetLayoutUV(string.Format("{0:00}", chrid));
                            now.SetTexture(r);
                        }
                        
                    }
                    else if(nowplay.first)
                    {
                        showHP(hps[1],bhpUV,nowplay);
                        if (cre)
                        {
                            now = spriteController.Get("chr2");
                            r = spriteController.GetLayoutUV(string.Format("{0:00}", chrid));
                            now.SetTexture(r);
                        }
                        
                    }
                    else
                    {
                        showHP(hps[2], bhpUV, nowplay);
                        if (cre)
                        {
                            now = spriteController.Get("chr3");
                            r = spriteController.GetLayoutUV(string.Format("{0:00}", chrid));
                            now.SetTexture(r);
                        }
                        
                    }
                    if (now != null && fil)
                    {
                        // Adds a copy of the portrait with "_fil" on its ID, one depth higher and
                        // tinted half-transparent black.
                        now = new X2D.DSpriteManager.SpriteObject(now.ID + "_fil", now.Rect, r, now.Depth + 1);
                        spriteController.AddSprite(now);

                        now.SetColor(new Color(0, 0, 0, 0.5f));
                    }
                }
            }
        }
        else if (NetworkManager.boss != null)
        {
            // The first frame with a boss shows the boss bar and hides the enemy counter;
            // hideInterlude reverses this.
            if (bhp.IsHidden())
            {
                bhp.SetHidden(false);
                bhpDown.SetHidden(false);
                for (int i = 0; i < enemy_num.Length; i++)
                {
                    spriteController.Get("nokori").SetHidden(true);
                    enemy_num[i].SetHidden(true);
                }
            }
            // The boss bar is cropped by the boss's hpPer in the same way as the player bar.
            Rect newUV = new Rect(bhpUV.x, bhpUV.y, bhpUV.width * NetworkManager.boss.hpPer, bhpUV.height);
            bhp.SetTexture(newUV);
            bhp.SetSize(bhpWidth * NetworkManager.boss.hpPer, bhp.Rect.height);
        }
        else if (enemy_remain != enemy_remain_old && bhp.IsHidden())
        {
            enemy_remain_old = enemy_remain;
            int dr = enemy_remain;

            // Capped to two digits, since there are only two digit sprites: 123 shows as 99.
            if (dr > 99)
            {
                dr = 99;
            }

            string str = dr.ToString();
            for (int i = 0; i < enemy_num.Length; i++)
            {
                // Digits are read from the right: for "7", slot 0 gets '7' and slot 1 has index
                // -1, so it is hidden.
                int newkey = str.Length - 1 - i;
                if (newkey < 0)
                {
                    enemy_num[i].SetHidden(true);
                }
                else
                {
                    setSpriteOverride(enemy_num[i], str[newkey].ToString(), TextAnchor.MiddleCenter, false);
                    enemy_num[i].SetHidden(false);
                }
            }
        }
        else
        {
            // In every other case the boss bar is drawn at zero width.
            Rect newUV = new Rect(bhpUV.x, bhpUV.y, 0, bhpUV.height);
            bhp.SetTexture(newUV);
            bhp.SetSize(0, bhp.Rect.height);
        }

        if (stageSprite != null)
        {
            string str = gamemanager.rushStage.ToString();

            setSpriteOverride(stageSprite[0], str[0].ToString(), TextAnchor.MiddleCenter, false);

            if (str.Length > 1)
            {
                setSpriteOverride(stageSprite[1], str[1].ToString(), TextAnchor.MiddleCenter, false);
            }
            else
            {
                stageSprite[1].SetHidden(true);
            }
        }

        if (timeSprite != null)
        {
            // The elapsed game seconds become a TimeSpan that setTime spreads over the minute,
            // second and fraction sprites.
            var time = TimeSpan.FromSeconds(GameManager.ElapsedTime);
            setTime(timeSprite, time, tscale, mscale);
        }
    }

    private void showHP(X2D.DSpriteManager.SpriteObject hp, Rect mhpUV, CEnemy player)
    {
        float p = player.hpPer;
        Rect newUV = new Rect(mhpUV.x, mhpUV.y, mhpUV.width * p, mhpUV.height);
        hp.SetTexture(newUV);
        // hps[0] is scaled against the player bar width and the other bars against the boss bar
        // width, since the copies were made from those two sprites.
        hp.SetSize((hp == hps[0] ? hpWidth : bhpWidth) * p, hp.Rect.height);
    }

    protected override void _InputController_MouseUp(UnityEngine.Vector2 mousepos, GUIObj hitobj, int fingerID)
    {
        // A null hit returns before the base handler runs.
        if (hitobj == null)
            return;
        base._InputController_MouseUp(mousepos, hitobj, fingerID);

        // While paused, only the three popup buttons are handled and every other ID is ignored.
        if (isPause)
        {
            switch (hitobj.ID)
            {
                case "saikai":
                    // Resuming sets NetworkController.pause and then ramps timeScale back up
                    // through hiddenPause; the back button does the same.
                    NetworkController.pause = true;
                    sound.playSE(BaseBehaviour.OK_SE);
                    hiddenPause();
                    break;
                case "yarinaosi":
                    GUIController.IsMouseEnabled = false;
                    sound.playSE(BaseBehaviour.OK_SE);
                    // Time is put back to normal and tweens are reset before the fade, and
                    // isEndBehaviour blocks any further input paths.
                    UnityEngine.Time.timeScale = 1f;
                    DTweener.Reset();
                    isEndBehaviour = true;
                    ScreenUtil.BlackScreenOn(layer, delegate(CompleteFuncArg a)
                    {
                        // The reload coroutine is started on SceneManager.manager, not on this
                        // behaviour.
                        SceneManager.manager.StartCoroutine(Restart());
                    }, true);
                    break;
                case "modoru":
                    GUIController.IsMouseEnabled = false;
                    sound.playSE(BaseBehaviour.OK_SE);
                    UnityEngine.Time.timeScale = 1f;
                    DTweener.Reset();
                    isEndBehaviour = true;
                    ScreenUtil.BlackScreenOn(layer, delegate(CompleteFuncArg a)
                    {
                        SceneManager.LoadScene(Scene.Chr);
                    }, true);
                    
                    break;
            }
        }
        else
        {
            switch (hitobj.ID)
            {
                case "opening_skip":
                    OpeninSkip();
                    break;
                case "opening_end":
                    OpeningEnd();
                    break;

                case "end":
                    UnityEngine.Time.timeScale = 1f;
                    // firstEnd is a hook that returns false here; an override that returns true
                    // takes the click, resumes smoothly and stops before the normal exit.
                    if (firstEnd())
                    {
                        smoothPauseEnd();
                        return;
                    }
                    sound.playSE(BaseBehaviour.OK_SE);
                    // iswin is the value saved by showResult; a won stage with an ending shows the
                    // ending screen first.
                    if (stage.ending && iswin)
                    {
                        ending();
                    }
                    else
                    {
                        GUIController.IsMouseEnabled = false;
                        if (stage.isBossRush)
                        {
                            ReturnGrage(Scene.Chr);
                        }
                        else
                        {
                            ReturnGrage(Scene.Chr);
                        }
                    }

                    break;
                case "ending":
                    UnityEngine.Time.timeScale = 1f;
                    sound.playSE(BaseBehaviour.OK_SE);
                    GUIController.IsMouseEnabled = false;
                    ReturnGrage(Scene.Chr);
                    break;
                case "ending2":
                    smoothPauseEnd();
                    // Shows the result screen with zero gold and no unlocks, using the stored
                    // iswin.
                    showResult(iswin, 0, false, false, null, 0);
                    break;
                case "yes_l":
                    // Stores the choice as 1 or -1 and saves it before leaving; only the yes
                    // branch calls the yes_l hook.
                    PlayerData.useSocial = 1;
                    this.yes_l();
                    DataManager.SaveSys();
                    GUIController.IsMouseEnabled = false;
                    UnityEngine.Time.timeScale = 1f;
                    sound.playSE(BaseBehaviour.OK_SE);
                    ReturnGrage(Scene.Chr);
                    break;
                case "no_l":
                    PlayerData.useSocial = -1;
                    DataManager.SaveSys();
                    GUIController.IsMouseEnabled = false;
                    UnityEngine.Time.timeScale = 1f;
                    sound.playSE(BaseBehaviour.OK_SE);
                    ReturnGrage(Scene.Chr);
                    break;
                case "pause_bt":
                    sound.playSE(BaseBehaviour.OK_SE);
                    // Once isEndBehaviour is set, pausing is ignored; the player's ButtonUp is
                    // called before the popup opens.
                    if (!isEndBehaviour)
                    {
                        if (myPlayer != null)
                        {
                            myPlayer.ButtonUp();
                        }
                        showPause();
                    }
                    break;
                case "01":
                    OnWeaponChange();
                    break;
            }
        }
    }

    /// <summary>
    /// Hook called after the "yes_l" choice is stored and before it is saved; it does nothing here.
    /// </summary>
    protected virtual void yes_l()
    {

    }


    protected virtual bool firstEnd()
    {
        return false;
    }

    /// <summary>
    /// Presses less than 0.5 seconds after the last accepted one are ignored. The overlay of the
    /// slot other than the one WeaponID reports after the change call is refilled to full
    /// overheight, keeping its bottom edge in place.
    /// </summary>
    protected void OnWeaponChange()
    {
        if (UnityEngine.Time.time - prevChangeTime < .5f)
            return;
        prevChangeTime = UnityEngine.Time.time;
        sound.playSE(BaseBehaviour.OK_SE);
        if (myPlayer != null)
        {
            controller.OnChangeWeapon();
            if (myPlayer.WeaponID == 1)
            {
                w2.Rect.y = w2.Rect.y + w2.Rect.height - overheight;
                w2.SetTexture(overUV);
                w2.SetSize(w2.Rect.width, overheight);
            }
            else
            {
                w1.Rect.y = w1.Rect.y + w1.Rect.height - overheight;
                w1.SetTexture(overUV);
                w1.SetSize(w1.Rect.width, overheight);
            }
        }
    }

    /// <summary>
    /// Back goes through the same states as clicks. During the opening it skips the scroll if the
    /// background still takes clicks, and ends the opening if not. Otherwise it toggles the pause;
    /// nothing happens once the stage has ended.
    /// </summary>
    protected override void OnBackButton()
    {
        if (!isEndBehaviour)
        {
            if (opening != null)
            {
                if (opneing_bg.IsMouseEnabled)
                {
                    OpeninSkip();
                }
                else
                {
                    OpeningEnd();
                }
            }
            else if (!isPause)
            {
                if (myPlayer != null)
                {
                    myPlayer.ButtonUp();
                }
                showPause();
            }
            else
            {
                NetworkController.pause = true;
                hiddenPause();
            }
        }

    }

    /// <summary>
    /// Shows the warning prefab for time seconds: the back layer fades in to alpha 0.8, fades out
    /// near the end, and then both the object and its material are destroyed.
    /// </summary>
    public void bossAnim(float time)
    {
        UnityEngine.GameObject obj = (GameObject)Resources.Load("layout/part/warning");
        UnityEngine.GameObject go = (GameObject)UnityEngine.GameObject.Instantiate(obj);
        UnityEngine.GameObject back = go.transform.FindChild("back").gameObject;
        UnityEngine.GameObject front = go.transform.FindChild("front").gameObject;

        addPlate("layout/part/wback", new Rect(-.5f, -.5f, 0, 0), 1, back, go, false);
        addPlate("layout/part/wfront", new Rect(-.5f, -.5f, 0, 0), 1, front, go,true);


        back.transform.localScale *= 1.01f;
        front.transform.localScale *= 1.01f;

        go.name = "warning";

        //出現時間
        float start_kt = .6f;

        //最終的なアルファ
        float start = 0f;
        float end = .8f;
        Material m = back.renderer.material;
        Color c = new Color(1f, 1f, 1f, start);
        // Reading renderer.material gives a per-renderer material instance, which is why m is
        // destroyed on its own at the end.
        m.color = c;

        DTweener.AddTimer(start_kt, (val) =>
        {
            //backのアルファ値
            float a = val * (end - start);
            // val is scaled over the 0 to 0.8 range, so val 0.5 gives alpha 0.4.
            c.a = a;
            m.color = c;
        });

        //消えはじめる時間
        float end_kt = .2f;
        // The fade-out starts end_kt plus 0.1 before the end: with time 3 it runs from 2.7 to 2.9,
        // and the object goes at 3.
        DTweener.AddTimer(time - (end_kt + .1f), end_kt, (val) =>
        {
            //backのアルファ値
            float a = end - val * (end - start);
            c.a = a;
            m.color = c;
        });

        GameObject.Destroy(go, time);
        GameObject.Destroy(m, time);
    }

    /// <summary>
    /// Builds a full-screen catcher with ID "opening_end", a clickable background with ID
    /// "opening_skip", and the character's text image. The text scrolls up from below the screen to
    /// y 0, and the tween's completion disables the background's clicks.
    /// </summary>
    private void Opening()
    {
        opening = new GUIObj(X2D.DScreen.BaseRect);
        opening.IsMouseEnabled = true;
        opening.ID = "opening_end";
        layer.AddChild(opening);

        opneing_bg = new Bitmap(DScreen.BaseRect, (Texture2D)Resources.Load("layout/GUI/op_bg"));
        string tPass = "layout/GUI/op_text" + pdata.ChrNum;
        opening_text = new Bitmap(DScreen.BaseRect, (Texture2D)Resources.Load(tPass));

        opneing_bg.ID = "opening_skip";
        opening_text.Rect.y = DScreen.BaseRect.height;
        opneing_bg.IsMouseEnabled = true;

        opening.AddChild(opneing_bg);
        opening.AddChild(opening_text);

        float time = 10.0f;
        DTweener.AddTween(opening_text, 1f, time, DScreen.BaseRect.height, 0f, DTweener.Types.Y, delegate( CompleteFuncArg a)
        {
            opneing_bg.IsMouseEnabled = false;
        });
    }

    private void OpeninSkip()
    {
        // After the tweens are reset, the text is put in its final position and the background's
        // clicks are turned off here, leaving the same state the scroll's completion callback
        // sets.
        DTweener.Reset();
        ScreenUtil.BlackScreenRemove();
        opening_text.Rect.y = 0f;
        opneing_bg.IsMouseEnabled = false;
    }

    private void OpeningEnd()
    {
        StartAnim();
        // Starts the game and then disposes the opening; clearing the references makes
        // OnBackButton's opening check false from then on.
        gamemanager.startGame(true);
        
        opening.Dispose();

        opening = null;
        opening_text = null;
        opneing_bg = null;
    }

    private void ending()
    {
        // Shows the character's ending image with a full-screen "ending" catcher and stops time;
        // the "ending" click sets timeScale back to 1.
        string p = "layout/ed0" + pdata.ChrNum;
        addPlate(p, DScreen.BaseRect, 1, null, null, true);
        GUIObj g = layer.AddChild(new GUIObj(DScreen.BaseRect));
        g.IsMouseEnabled = true;
        g.ID = "ending";
        sound.playBGM("garage");
        UnityEngine.Time.timeScale = 0f;
    }


    /// <summary>ポーズ
    /// 
    /// </summary>
    private void showPause()
    {
        isPause = true;
        UnityEngine.Time.timeScale = 0f;
        // Clearing the step stops a resume in progress, which would otherwise lift timeScale above
        // 0 while paused. The popup is built once and added again on each pause.
        pauseReleaseStep = 0;
        if (popUP == null)
        {
            popUP = new GUIObj(new Rect());
            popUP.AddChild(createMask());

            SetGUI(popUP, false, "pose", "kami");

            SetGUIButton(popUP, true, "saikai");
            SetGUIButton(popUP, true, "yarinaosi");
            SetGUIButton(popUP, true, "modoru");
        }
        layer.AddChild(popUP);
    }

    private void hiddenPause()
    {
        isPause = false;
        smoothPauseEnd();
        layer.RemoveChild(popUP);
    }

    /// <summary>
    /// Together with pauseRelease this resumes over four frames: timeScale 0.1, then 0.4, 0.6, 0.8
    /// and 1.0 as the step counts down from 4 to 0.
    /// </summary>
    protected void smoothPauseEnd()
    {
        UnityEngine.Time.timeScale = 0.1f;
        pauseReleaseStep = 4;
    }

    private void pauseRelease()
    {
        if (pauseReleaseStep > 0)
        {
            pauseReleaseStep--;
            UnityEngine.Time.timeScale = 1f - (pauseReleaseStep * .2f);
        }
    }

    /// <summary>
    /// Only the first of this and FailedBehaviour has any effect. The win banner shows for a
    /// 2-second timer and is then either replaced by the results or just hidden when nextShow is
    /// false.
    /// </summary>
    public void ClearBehaviour(int gold, bool weapon_release, bool chr_release,int clear,bool nextShow=true)
    {
        if (isEndBehaviour)
            return;
        isEndBehaviour = true;
        GameObject go = showWin(true);
        DTweener.AddTween(null, 0f, 2f, 1f, 1f, DTweener.Types.Timer, delegate(CompleteFuncArg a)
        {
            if (nextShow)
            {
                showResult(true, gold, weapon_release, chr_release, go, clear);
            }
            else
            {
                go.SetActive(false);
            }
        });
    }

    public void FailedBehaviour(int gold, bool nextShow=true)
    {
        if (isEndBehaviour)
            return;
        isEndBehaviour = true;

        AG06Lib.sound.stopBGM(0, 0);
        AG06Lib.sound.playSE("failed", 1, 0.4f, 0);

        UnityEngine.GameObject obj = (GameObject)Resources.Load("layout/part/bound");

        UnityEngine.GameObject go = (GameObject)UnityEngine.GameObject.Instantiate(obj);
        go.name = "lose";
        GameObject plate = go.transform.GetChild(0).gameObject;

        string p = "layout/part/" + MsgLib.langKey + "/lose";
        Texture t = (Texture)Resources.Load(p);
        // Centres the lose image: a 960-wide screen with a 400-wide texture gives x 280.
        float containerXC = (DScreen.BaseRect.width - t.width) / 2;
        float containerYC = (DScreen.BaseRect.height - t.height) / 2;

        addPlate(t, new Rect(containerXC, containerYC, 0, 0), 1, plate, go, string.Empty,true);
        DTweener.AddTween(null, 0f, 2f, 1f, 1f, DTweener.Types.Timer, delegate(CompleteFuncArg a)
        {
            if (nextShow)
            {
                showResult(false, gold, false, false, go, 0);
            }
            else
            {
                go.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Picks the banner. Boss-rush and team stages show "win" at the end and "next" between rounds;
    /// other stages show "perfect" only when hpPer is exactly 1 and "win" otherwise. The image is
    /// centred on the screen.
    /// </summary>
    private GameObject showWin(bool isEnd, int num = 0)
    {
        AG06Lib.sound.stopBGM(0, 0);
        AG06Lib.sound.playSE("clear", 1, 0.4f, 0);

        UnityEngine.GameObject obj = (GameObject)Resources.Load("layout/part/rightIn");
        UnityEngine.GameObject go = (GameObject)UnityEngine.GameObject.Instantiate(obj);
        go.name = "win";
        UnityEngine.GameObject plate = go.transform.GetChild(0).gameObject;
        string p = null;
        if (stage.isBossRush || stage.isTeam)
        {
            if (isEnd)
            {
                p = "layout/part/" + MsgLib.langKey + "/win";
            }
            else
            {
                p = "layout/part/" + MsgLib.langKey + "/next";
            }
        }
        else if (myPlayer.hpPer == 1f)
        {
            p = "layout/part/" + MsgLib.langKey + "/perfect";
        }
        else
        {
            p = "layout/part/" + MsgLib.langKey + "/win";
        }
        Texture t = (Texture)Resources.Load(p);
        float containerXC = (DScreen.BaseRect.width - t.width) / 2;
        float containerYC = (DScreen.BaseRect.height - t.height) / 2;

        // Between boss-rush rounds in "jp", a round number image is added in front, and the main
        // image moves right by half its width: an 80-wide number shifts it by 40.
        if (stage.isBossRush && !isEnd && MsgLib.langKey == "jp")
        {
            p = "layout/part/jp/" + num;
            Texture n = (Texture)Resources.Load(p);

            float x = 0f;
            float y = containerYC - 10;
            containerXC += n.width / 2f;
            UnityEngine.GameObject numPlate = new UnityEngine.GameObject("num");
            addPlate(n, new Rect(x, y, 0, 0), 1, numPlate, null, string.Empty,true);
            numPlate.transform.parent = plate.transform;
            numPlate.transform.position = new UnityEngine.Vector3(20f + numPlate.transform.position.x, numPlate.transform.position.y, numPlate.transform.position.z);
        }

        addPlate(t, new Rect(containerXC, containerYC, 0, 0), 1, plate, go, string.Empty, true);

        return go;
    }

    /// <summary>
    /// Shows the "next" banner between rounds and resumes play after a 3-second timer.
    /// </summary>
    public void Interlude(int num)
    {
        GameObject go = showWin(false,num);
        DTweener.AddTween(null, 0f, 3f, 1f, 1f, DTweener.Types.Timer, delegate(CompleteFuncArg a)
        {
            hideInterlude(go);
        });
    }

    private void hideInterlude(GameObject resultAnim)
    {
        bhp.SetHidden(true);
        bhpDown.SetHidden(true);
        spriteController.Get("nokori").SetHidden(false);
        // Clearing the boss makes Update leave the boss branch, so the counter path comes back.
        NetworkManager.boss = null;
        UnityEngine.Object.Destroy(resultAnim);
        gamemanager.startGame(false);
    }

    protected virtual void showResult(bool iswin, int gold, bool weapon_release, bool chr_release,GameObject resultAnim, int clear)
    {
        // Stores the outcome for the later "end" click, which uses it to decide whether to show
        // the ending.
        this.iswin = iswin;
        
        if (resultAnim != null)
        {
            resultAnim.SetActive(false);
        }

        result_bg.SetHidden(false);
        overBG.SetHidden(false);
        if (result_lang != null)
        {
            result_lang.SetHidden(false);
        }

        if (iswin)
        {
            setSpriteOverride(result, "miniwin", TextAnchor.MiddleCenter, false);
        }
        else
        {
            setSpriteOverride(result, "minilose", TextAnchor.MiddleCenter, false);
        }
        result.SetHidden(false);

        string key = gold.ToString();
        int digit=0;
        // Gold digits are written from the lowest one: 250 puts '0' on result_gold[0] ("z5"), '5'
        // on [1] and '2' on [2].
        for (int i = key.Length - 1; i >= 0; i--)
        {
            result_gold[digit].SetHidden(false);
            setSpriteOverride(result_gold[digit], "z" + key[i], TextAnchor.LowerCenter, false);
            digit++;
        }

        // Clear rank 2 maps to "b", 3 to "a" and any other positive value to "c"; boss-rush stages
        // show no rank.
        if (clear > 0 && !stage.isBossRush)
        {
            string c = "c";     //銅
            if (clear == 2)
            {
                c = "b";        //B
            }
            else if (clear == 3)
            {
                c = "a";        //A     
            }
            setSpriteOverride(result_clear, c, TextAnchor.MiddleCenter, false);
            result_clear.SetHidden(false);
        }

        // Unlocks make the results stay 2 timer units instead of 1 before the "end" catcher is
        // added.
        int time = 1;
        if (weapon_release)
        {
            time = 2;


            //武装開放
            int chr = pdata.chrID(stage.release_weapon[0]);
            char[] w = new char[] { 'y', 'b', 'k' };
            // release_weapon[1] values 3, 4 and 5 pick 'y', 'b' and 'k': character 2 with value 4
            // gives "02b".
            char n = w[(stage.release_weapon[1] - 3)];
            string pass = ("0" + chr) + n;
            SetGUI(layer, true, "01k", pass, true);

        }

        if (chr_release)
        {
            time = 2;
            //刺客開放
            int chr = pdata.chrID(stage.release_chr);
            string[] chrs = new string[] { string.Empty, string.Empty, "toji", "kill" };
            // Only character IDs 2 and 3 get a named image here; ID 1 and IDs of 4 or more show
            // nothing.
            if (chr != 1 && chr < chrs.Length)
            {
                string c = chrs[chr];
                X2D.Display.Bitmap p = SetGUI(layer, true, "01k", c, true);
                p.Rect.y -= 5;
                if (MsgLib.langKey == "en")
                {
                    p.Rect.x += 15;
                }
            }
        }

        // After the delay, a full-screen "end" catcher is added, and the next click goes to the
        // "end" case.
        DTweener.AddTween(null, 0f, time, 0f, 0f, DTweener.Types.Timer, delegate(CompleteFuncArg a)
        {
            GUIObj g = layer.AddChild(new GUIObj(DScreen.BaseRect));
            g.ID = "end";
            g.IsMouseEnabled = true;
        });
    }

    /// <summary>
    /// Hides every sprite that showResult shows, including result_lang when it exists.
    /// </summary>
    protected void hiddenResult()
    {
        result.SetHidden(true);
        result_bg.SetHidden(true);
        if (result_lang != null)
        {
            result_lang.SetHidden(true);
        }
        for (int i = 0; i < result_gold.Length; i++)
        {
            result_gold[i].SetHidden(true);
        }
        result_clear.SetHidden(true);

        overBG.SetHidden(true);
    }

    /// <summary>
    /// Fades to black, ends the network session if one is connected, then loads the target scene. A
    /// MatchingGameManager on this object handles the end itself; without one, the connection is
    /// just closed.
    /// </summary>
    public void ReturnGrage(Scene menu = Scene.Chr)
    {
        ScreenUtil.BlackScreenOn(layer, delegate(CompleteFuncArg a)
        {
            if (NetworkManager.useNetwork.IsConnected)
            {
                MatchingGameManager m = GetComponent<MatchingGameManager>();
                if (m != null)
                {
                    m.OnGameEnd();
                }
                else
                {
                    NetworkManager.useNetwork.Disconnect();
                }


            }
            SceneManager.LoadScene(menu);
        }, true);
    }


    public IEnumerator Restart()
    {
        // OnDestroy nulls stage, so a local copy is taken before the first yield to keep it usable
        // after scene loads. Each yield return 0 waits one frame.
        StageDefine tmstage = stage;
        yield return 0;

        //シーンをオフラインモードでロードする．
        //このシーンでメモリを解放させておかない
        //と次のロードでアウトオブメモリが起きる可能性がある
        SceneManager.LoadScene(Scene.empty);
        yield return 0;
        yield return 0;
        yield return 0;
        SceneManager.LoadScene(Scene.Game_Offline, tmstage.loadScene, tmstage);
    }


    /// <summary>
    /// Records the current network time as the start of a ping round trip that echoClient finishes.
    /// </summary>
    private void testSend()
    {
        if (view == null)
        {
            view = GetComponent<MyNetworkView>();
        }
        netSendTime = view.network.Time;
        
    }

    [MyRPC]
    private void reciveServer(INetworkMessageInfo info)
    {
        if (view == null)
        {
            view = GetComponent<MyNetworkView>();
        }
        // Replies straight to the sender with echoClient, so the sender can time the round trip.
        view.RPC("echoClient", info.sender);
    }

    [MyRPC]
    private void echoClient(INetworkMessageInfo info)
    {
 
        int ping = view.network.GetAveragePing(info.sender);
        // Round trip in milliseconds: a send at 10.000 and an echo at 10.085 give 85.
        int trip = Mathf.RoundToInt((float)(view.network.Time - netSendTime) * 1000);
        TestMessage("ping -> " + ping + " msec , trip -> " + trip + " msec", 7f);
    }

    /// <summary>
    /// Makes a new SpriteManager under the sprite camera, copies the current manager's local
    /// transform, layer and render queue setting onto it, and swaps it in as the controller's
    /// manager.
    /// </summary>
    private void changeSpriteManager()
    {
        SpriteManager n = new SpriteManager();
        n.renderer.material.renderQueue = 10000;
        n.transform.parent = spriteController.Camera.transform;
        var t = spriteController.Manager.transform;
        n.transform.localScale = t.localScale;
        n.transform.localPosition = t.localPosition;
        n.transform.localRotation = t.localRotation;

        n.gameObject.layer = 9;
        spriteController.Manager = n;
    }


    /// <summary>
    /// Drops the HUD and player references, clears the minimap, and disposes the pause popup if it
    /// was ever built, before the base cleanup runs.
    /// </summary>
    protected override void OnDestroy()
    {
        myPlayer = null;
        controller = null;

        minimap.Clearn();
        minimap = null;

        radar = null;

        view = null;

        stage = null;

        hp = null;
        bhp = null;
        hps = null;
        bhpDown = null;

        w1 = null;
        w2 = null;

        enemy_num = null;

        hit = null;

        stageSprite = null;

        timeSprite = null;

        if (popUP != null)
        {
            popUP.Dispose();
        }
        popUP = null;

        base.OnDestroy();
    }
}
