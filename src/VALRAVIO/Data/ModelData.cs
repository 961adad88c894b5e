namespace VALRAVIO.Data
{
    /// <summary>
    /// モデル定義 (Resources/data/model.json)
    /// </summary>
    public class ModelData
    {
        public bool isJoint;            // 関節モデル (キャラ、ボス)
        public string modelPath;        // Resources のプレハブ
        public string showBoss;         // ボス登場で見せるプレハブ
        public float modelsize = 1;
        public string script;           // cbase の派生クラス名 (null なら cbase)
    }
}
