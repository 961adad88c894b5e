/*
 * Turns a JSON text asset from Resources into nested Hash tables with every scalar kept as a
 * string, and caches the result per path and option set. convert walks the parsed tree
 * recursively; loadHashResource then picks the optional root entry and stores what it returns.
 */
using System.Collections;
using LitJson;
using UnityEngine;

namespace Lib
{
    /// <summary>
    /// 文字列、文字列配列、入れ子の Hash を値に持つ Hashtable
    /// </summary>
    public class Hash : Hashtable
    {
        private static Hashtable cache = new Hashtable();

        /// <summary>
        /// Resources の JSON を Hash にして返す
        /// </summary>
        /// <param name="path">Resources 内のパス</param>
        /// <param name="isCache">読んだ Hash を覚えておき、次からはそれを返す</param>
        /// <param name="root">返す最上位の項目 (null なら全体)</param>
        /// <param name="isArray">配列を string[] にする (false なら添字をキーにした Hash)</param>
        /// <param name="isTrim">文字列の前後の空白を除く</param>
        public static Hash loadHashResource(string path, bool isCache = true, string root = null, bool isArray = true, bool isTrim = true)
        {
            // The key holds every option, so the same file loaded with different options is cached
            // separately.
            string key = path + "|" + root + "|" + isArray + "|" + isTrim;
            if (isCache && cache.ContainsKey(key))
            {
                return (Hash)cache[key];
            }

            TextAsset text = (TextAsset)Resources.Load(path);
            Hash hash = (Hash)convert(JsonMapper.ToObject(text.text), isArray, isTrim);
            if (root != null)
            {
                // The root's value is cast to Hash, so root has to name a JSON object.
                hash = (Hash)hash[root];
            }

            if (isCache)
            {
                cache[key] = hash;
            }
            return hash;
        }

        private static object convert(JsonData data, bool isArray, bool isTrim)
        {
            if (data == null)
            {
                return null;
            }
            if (data.IsObject)
            {
                Hash hash = new Hash();
                foreach (DictionaryEntry de in (IDictionary)data)
                {
                    hash[de.Key] = convert((JsonData)de.Value, isArray, isTrim);
                }
                return hash;
            }
            if (data.IsArray)
            {
                Hash items = new Hash();
                string[] strings = new string[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    // With isArray the string[] keeps only items that are strings: ["a", {"b": 1}]
                    // becomes {"a", null}.
                    items[i.ToString()] = convert(data[i], isArray, isTrim);
                    strings[i] = items[i.ToString()] as string;
                }
                return isArray ? (object)strings : items;
            }
            // Numbers come back as their text too, so 3 becomes "3".
            string s = data.ToString();
            return isTrim ? s.Trim() : s;
        }
    }
}
