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
            var eidSt = ekey.Remove(0, 4); //キーの先頭4文字を除いた部分をIDとして取り出す
            data.eid = int.Parse(eidSt);
            int bty = 0;
            if (src.ContainsKey("bullet") == false) bty = data.eid;
            else
            {
                string bt = src["bullet"] as string;
                bty = int.Parse(bt);
            }
            data.bullet = AG06Lib.getBulletDic(bty);
            
            foreach (DictionaryEntry kvp in src)
            {
                if (kvp.Key as string == "bullet")
                {
                    //上で処理済み
                    continue;
                }
                else if (kvp.Key as string == "boss")
                {
                    string bo = kvp.Value as string;
                    bool.TryParse(bo, out data.isBoss);
                }
                else if (kvp.Key as string == "model")
                {
                    string mo = kvp.Value as string;
                    data.model = int.Parse(mo);
                }
                else if (kvp.Key as string == "colrad")
                {
                    string cl = kvp.Value as string;
                    data.colrad = float.Parse(cl);
                }
                else if (kvp.Key as string == "form_x")
                {
                    string fx = kvp.Value as string;
                    data.form_x = float.Parse(fx);
                }
                else if (kvp.Key as string == "form_y")
                {
                    string fy = kvp.Value as string;
                    data.form_y = float.Parse(fy);
                }
                else if (kvp.Key as string == "dead")
                {
                    string deadses = kvp.Value as string;
                    data.deadSrc = deadses.Split(',');
                }
                else
                {
                    string bk = kvp.Key as string;
                    string bv = kvp.Value as string;
                    int biv = int.Parse(bv);
                    data.Status.Add(bk, biv);
                    if (bk == "recoiler" && biv > 0)
                    {
                        data.isSyncRotation = false;
                    }
                }
            }

            if (data.form_x > 0 && data.form_y > 0) data.colrad = -1;
            return data;
        }
    }
}
