/*
 * Builds one enemy definition from a Hash of string values and the key it was stored under. read
 * first picks the bullet table, then walks every entry: known keys fill their own fields, and any
 * other key goes into Status as an integer. After the loop, a positive form_x and form_y together
 * override colrad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lib;

namespace VALRAVIO.Data
{
    public class EnemyData
    {
        public bool isBoss;
        public int eid;
        public float colrad = 100;
        public float form_x = -1, form_y = -1;
        public int model;
        public bool isSyncRotation = true;
        public Dictionary<string, int> Status = new Dictionary<string, int>();
        public EnemyData[] growth;
        public string[] deadSrc;
        public Dictionary<string, int> bullet;

        public static EnemyData read(Hash src, string ekey)
        {
            EnemyData data = new EnemyData();
            // int.Parse throws if the rest of the key is not numeric; for example "abcd7" gives 7.
            data.eid = int.Parse(ekey.Remove(0, 4)); //キーの先頭4文字を除いた部分をIDとして取り出す
            int bty = 0;
            // With no "bullet" entry, the bullet table id defaults to the enemy's own id.
            if (src.ContainsKey("bullet") == false) bty = data.eid;
            else
            {
                bty = int.Parse(src["bullet"] as string);
            }
            data.bullet = AG06Lib.getBulletDic(bty);
            
            // The bullet table is already chosen before this loop, so the "bullet" entry is
            // skipped here.
            foreach (DictionaryEntry kvp in src)
            {
                if (kvp.Key as string == "bullet")
                {
                    //上で処理済み
                    continue;
                }
                else if (kvp.Key as string == "boss")
                {
                    // An unparseable value leaves isBoss false rather than throwing.
                    bool.TryParse(kvp.Value as string, out data.isBoss);
                }
                else if (kvp.Key as string == "model")
                {
                    data.model = int.Parse(kvp.Value as string);
                }
                else if (kvp.Key as string == "colrad")
                {
                    data.colrad = float.Parse(kvp.Value as string);
                }
                else if (kvp.Key as string == "form_x")
                {
                    data.form_x = float.Parse(kvp.Value as string);
                }
                else if (kvp.Key as string == "form_y")
                {
                    data.form_y = float.Parse(kvp.Value as string);
                }
                else if (kvp.Key as string == "dead")
                {
                    data.deadSrc = (kvp.Value as string).Split(',');
                }
                else
                {
                    string bk = kvp.Key as string;
                    // Any unrecognised key must hold an integer string, or int.Parse throws.
                    int biv = int.Parse(kvp.Value as string);
                    data.Status.Add(bk, biv);
                    // A positive "recoiler" status turns off rotation syncing; zero or a negative
                    // value keeps the default true.
                    if (bk == "recoiler" && biv > 0)
                    {
                        data.isSyncRotation = false;
                    }
                }
            }

            // This runs after the loop, so it overrides any "colrad" entry. For example, form_x 40
            // and form_y 20 give colrad -1, while the default -1 for either one leaves colrad
            // unchanged.
            if (data.form_x > 0 && data.form_y > 0) data.colrad = -1;
            return data;
        }
    }
}
