/*
 * Caches Unity assets loaded by Resources.Load in two static dictionaries. One is keyed by an
 * integer model key whose path is looked up in AG06Lib.modelDB; the other is keyed by the resource
 * path itself. Repeat calls return the cached object until Clean empties both.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALRAVIO.Data
{
    /// <summary>
    /// 資源檔存取
    /// </summary>
    class ResourcesManager
    {
        /// <summary>
        /// 字典表
        /// </summary>
        static Dictionary<int, Object> resourcesTableInt = new Dictionary<int, Object>();
        /// <summary>
        /// Separate from the int cache, so an int key and a path string never share an entry.
        /// </summary>
        static Dictionary<string, Object> resourcesTableString = new Dictionary<string, Object>();

        /// <summary>
        /// 取得資源
        /// </summary>
        /// <param name="modelKey"></param>
        /// <returns></returns>
        public static Object GetResurces(int modelKey)
        {
            // 檢查字典表是否存在
            if (resourcesTableInt.ContainsKey(modelKey))
            {
                return resourcesTableInt[modelKey];
            }
            // 取得Path
            ModelData data = AG06Lib.modelDB[modelKey];
            // 載入
            Object _object = UnityEngine.Resources.Load(data.modelPath);
            // 儲存在字典表
            resourcesTableInt.Add(modelKey, _object);

            // A null from a failed Load is cached too, so later calls return null without
            // retrying.
            return _object;
        }

        /// <summary>
        /// The string key is used directly as the Resources path, with no modelDB lookup.
        /// </summary>
        public static Object GetResurces(string modelKey)
        {
            // 檢查字典表是否存在
            if (resourcesTableString.ContainsKey(modelKey))
            {
                return resourcesTableString[modelKey];
            }
            
            // 載入
            Object _object = UnityEngine.Resources.Load(modelKey);
            // 儲存在字典表
            resourcesTableString.Add(modelKey, _object);

            return _object;
        }

        /// <summary>
        /// 清空字典表
        /// </summary>
        public static void Clean()
        {
            // Clearing only drops these references; it does not unload the assets.
            resourcesTableInt.Clear();
            resourcesTableString.Clear();
        }
    }
}
