/*
 * Holds both the static settings and purchase records shared by the whole app and the saved
 * progress of one player. Per-character values live in flat arrays and bit masks indexed by
 * character number, and most getters read the slot of the current ChrNum. Unlocks are addressed by
 * order, which chrID turns into a character number by counting from the first chosen character.
 * serialize both writes and reads the instance fields in one fixed order, so getByteStream and
 * getPlayerData round-trip a save.
 */
using System.Collections.Generic;
using NetworkLib;
using VALRAVIO.Stage;

namespace VALRAVIO.Data
{
    /// <summary>
    /// プレイヤーデータ : 設定 (static) とプレイヤーの進行
    /// </summary>
    public class PlayerData
    {
        //─── 設定 (DataManager.SaveSys) ───
        public static int Lang;             // 0:日本語 1:英語
        public static bool BGM = true;
        public static bool SE = true;
        public static int useSocial;        // 1:ランキングに参加 -1:参加しない 0:未確認
        public static string CurrentAccount;
        // 課金アイテム : sku → 購入したアカウント
        public static Dictionary<string, string> purchase = new Dictionary<string, string>();
        // ゴールドで買ったドレス
        public static List<int> buyDress = new List<int>();

        public const int StatusNum = 5;     // HP, Power, Charge, Stability, Radar
        public const int GoldDressNum = 10; // これより先のドレスは課金アイテム
        public const int BaseWeaponNum = 2; // 最初から使える武器

        //─── 進行 (DataManager.Save) ───
        public int ChrNum = 1;
        public int startChr;                // 最初に選んだキャラ (0:未選択)
        public int DressNum;
        public int Gold;
        public int Weapon1 = 1;
        public int Weapon2 = 2;
        public int Win;
        public int Lose;
        public int Draw;

        /// <summary>
        /// Five slots per character, with character c starting at c*StatusNum; the +1 lets
        /// character numbers up to AppChrNum index directly.
        /// </summary>
        private int[] status = new int[(VersionManager.AppChrNum + 1) * StatusNum];   // キャラごと
        /// <summary>
        /// Bit c set means character c is unlocked; the first chosen character counts as unlocked
        /// without a bit.
        /// </summary>
        private int releaseChr;                                                      // キャラ番号のビット
        private int[] releaseWeapon = new int[VersionManager.AppChrNum + 1];         // キャラごとの武器番号のビット
        private Dictionary<int, int> stageStar = new Dictionary<int, int>();         // rank*100+snum → 星
        private float[] bossRushTime = new float[3];                                 // [ボス番号] 最速クリア
        private int[] bossRushWave = new int[3];                                     // [ボス番号] 最高ウェーブ
        private int[] bossRushChr = new int[3];

        //─── ステータス ───
        public void SetStatus(int slot, int val)
        {
            // With ChrNum 2, Power (slot 1) is stored at 2*5+1 = 11.
            status[ChrNum * StatusNum + slot] = val;
        }

        public int HP { get { return status[ChrNum * StatusNum]; } }
        public int Power { get { return status[ChrNum * StatusNum + 1]; } }
        public int Charge { get { return status[ChrNum * StatusNum + 2]; } }
        public int Stability { get { return status[ChrNum * StatusNum + 3]; } }
        public int Radar { get { return status[ChrNum * StatusNum + 4]; } }

        // 弾の番号 (AG06Lib.getBulletDic)
        public int wID1 { get { return Weapon1; } }
        public int wID2 { get { return Weapon2; } }
        /// <summary>
        /// The charge shot bullet follows the character: character 3 uses bullet 13.
        /// </summary>
        public int wID_charge { get { return 10 + ChrNum; } }

        public int ModelID { get { return getModelID(DressNum); } }

        /// <summary>
        /// キャラとドレスのモデル番号 (ドレスのモデルがなければキャラのモデル)
        /// </summary>
        public int getModelID(int dress)
        {
            // Character 3 with dress 2 gives 302 if the model table has it, otherwise 300.
            int id = ChrNum * 100 + dress;
            return AG06Lib.modelDB.ContainsKey(id) ? id : ChrNum * 100;
        }

        //─── キャラ ───
        /// <summary>
        /// 解放順 order (1 が最初のキャラ) のキャラ番号
        /// </summary>
        public int chrID(int order)
        {
            // With AppChrNum at 6 and first character 3, order 1 gives 3, order 4 gives 6 and
            // order 5 wraps to (2+4)%6+1 = 1.
            int first = startChr != 0 ? startChr : ChrNum;
            return (first - 1 + order - 1) % VersionManager.AppChrNum + 1;
        }

        public bool isReleaseChr(int chr)
        {
            return chr == startChr || (releaseChr & (1 << chr)) != 0;
        }

        /// <summary>
        /// 使えるキャラか : 最初の一人を選ぶまではどれでも、その後は最初のキャラと買ったキャラ
        /// </summary>
        public bool isAvailableChr(int chr)
        {
            // The SKU chr05 makes both character 5 and character 6 available, matching the shared
            // reset in resetStatusFromPurchase.
            return startChr == 0 || chr == startChr || purchase.ContainsKey(string.Format("chr{0:00}", chr == 6 ? 5 : chr));
        }

        /// <summary>
        /// 解放順 order のキャラを解放する。新しく解放したら true
        /// </summary>
        public bool ReleaseChr(int order)
        {
            int chr = chrID(order);
            if (isReleaseChr(chr))
            {
                return false;
            }
            releaseChr |= 1 << chr;
            return true;
        }

        /// <summary>
        /// 課金で買ったキャラのステータスを初期値に戻す
        /// </summary>
        public void resetStatusFromPurchase(string sku)
        {
            if (!sku.StartsWith("chr"))
            {
                return;
            }
            // Reads the two digits after "chr", so chr05 gives 5; a shorter SKU or non-digits
            // there throws, and character 5 also zeroes character 6's slots.
            int chr = int.Parse(sku.Substring(3, 2));
            for (int i = 0; i < StatusNum; i++)
            {
                status[chr * StatusNum + i] = 0;
                if (chr == 5)
                {
                    status[6 * StatusNum + i] = 0;
                }
            }
        }

        //─── 武器 ───
        public bool isReleaseWeapon(int weapon)
        {
            // Checks the current ChrNum's mask, while ReleaseWeapon picks a character by unlock
            // order; weapons up to BaseWeaponNum are always usable and have no bit.
            return weapon <= BaseWeaponNum || (releaseWeapon[ChrNum] & (1 << weapon)) != 0;
        }

        /// <summary>
        /// 解放順 order のキャラの武器を解放する。新しく解放したら true
        /// </summary>
        public bool ReleaseWeapon(int order, int weapon)
        {
            int chr = chrID(order);
            // Base weapons and already set bits return false, so only a newly set bit reports
            // true.
            if (weapon <= BaseWeaponNum || (releaseWeapon[chr] & (1 << weapon)) != 0)
            {
                return false;
            }
            releaseWeapon[chr] |= 1 << weapon;
            return true;
        }

        //─── ドレス ───
        public bool IsDressGoods(int dress)
        {
            return dress >= GoldDressNum;
        }

        public bool IsAvailableDress(int dress)
        {
            // Dress 0 is always available; any other dress needs a gold purchase in buyDress or a
            // store SKU such as dress12.
            return dress == 0 || buyDress.Contains(dress) || purchase.ContainsKey(string.Format("dress{0:00}", dress));
        }

        public static void setBuyDress(int dress)
        {
            if (!buyDress.Contains(dress))
            {
                buyDress.Add(dress);
            }
        }

        //─── ステージ ───
        /// <summary>
        /// 初めてのクリアならステージ番号、クリア済みなら 0
        /// </summary>
        public int GetStageCheck(StageDefine stage)
        {
            // The check uses the rank*100+stage key, so the same stage number in another rank
            // counts separately.
            return stageStar.ContainsKey(stageKey(stage)) ? 0 : stage.rank_snum[1];
        }

        public void SetClearStage(StageDefine stage, int star)
        {
            int key = stageKey(stage);
            // Only a higher star count overwrites, so a replay with fewer stars keeps the best.
            if (!stageStar.ContainsKey(key) || stageStar[key] < star)
            {
                stageStar[key] = star;
            }
        }

        private static int stageKey(StageDefine stage)
        {
            // Rank 1, stage 4 gives key 104; keys stay distinct while stage numbers are below 100.
            return stage.rank_snum[0] * 100 + stage.rank_snum[1];
        }

        /// <summary>
        /// ボスラッシュのクリアタイム (速いほうを残す)
        /// </summary>
        public void setBossRush(int boss, float time, int chr)
        {
            // A time of 0 means never cleared, so the first clear always records, together with
            // the character that set it.
            if (bossRushTime[boss] == 0 || time < bossRushTime[boss])
            {
                bossRushTime[boss] = time;
                bossRushChr[boss] = chr;
            }
        }

        /// <summary>
        /// ボスラッシュで倒れたときのウェーブ数 (多いほうを残す)
        /// </summary>
        public void setBossRush(int boss, int wave, int chr)
        {
            // A float time picks the overload above and an int wave picks this one; waves are kept
            // only while the boss has no clear time.
            if (bossRushTime[boss] == 0 && wave > bossRushWave[boss])
            {
                bossRushWave[boss] = wave;
                bossRushChr[boss] = chr;
            }
        }

        //─── 通信とセーブ ───
        public MyByteStream getByteStream()
        {
            MyByteStream stream = new MyByteStream();
            serialize(stream);
            return stream;
        }

        public static PlayerData getPlayerData(MyByteStream stream)
        {
            PlayerData data = new PlayerData();
            // Copies the bytes into a new stream and runs serialize on it to fill a fresh
            // instance; fields outside serialize keep their defaults.
            data.serialize(new MyByteStream(stream.ToArray(), null));
            return data;
        }

        // 書き込みと読み込みで同じ順番
        private void serialize(MyByteStream s)
        {
            // One method serves both directions, so adding, removing or reordering a field here
            // changes the save format and breaks reading older data.
            s.Serialize(ref ChrNum);
            s.Serialize(ref startChr);
            s.Serialize(ref DressNum);
            s.Serialize(ref Gold);
            s.Serialize(ref Weapon1);
            s.Serialize(ref Weapon2);
            s.Serialize(ref Win);
            s.Serialize(ref Lose);
            s.Serialize(ref Draw);
            s.Serialize(ref releaseChr);
            for (int i = 0; i < status.Length; i++)
            {
                s.Serialize(ref status[i]);
            }
            for (int i = 0; i < releaseWeapon.Length; i++)
            {
                s.Serialize(ref releaseWeapon[i]);
            }
            for (int i = 0; i < bossRushTime.Length; i++)
            {
                s.Serialize(ref bossRushTime[i]);
                s.Serialize(ref bossRushWave[i]);
                s.Serialize(ref bossRushChr[i]);
            }
            // When reading, count is replaced by the stored count, the keys list is empty, and
            // each key and star start at 0 until Serialize fills them; when writing, the same
            // value is put back.
            int count = stageStar.Count;
            s.Serialize(ref count);
            List<int> keys = new List<int>(stageStar.Keys);
            for (int i = 0; i < count; i++)
            {
                int key = s.isWriting ? keys[i] : 0;
                int star = s.isWriting ? stageStar[key] : 0;
                s.Serialize(ref key);
                s.Serialize(ref star);
                stageStar[key] = star;
            }
        }
    }
}
