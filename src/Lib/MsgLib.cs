namespace Lib
{
    /// <summary>
    /// 言語ごとのメッセージ (Resources/data/msg.json)
    /// </summary>
    public static class MsgLib
    {
        private static string[] langKeys = { "jp", "en" };

        /// <summary>
        /// 今の言語 "jp" か "en"
        /// </summary>
        public static string langKey { get; private set; } = langKeys[0];

        /// <summary>
        /// 言語を切り替える (0:日本語 1:英語)。新しい言語のキーを返す
        /// </summary>
        public static string changeLang(int lang)
        {
            langKey = langKeys[lang];
            return langKey;
        }

        public static string get(string key)
        {
            Hash messages = (Hash)Hash.loadHashResource("data/msg")[langKey];
            return messages[key] as string;
        }
    }
}
