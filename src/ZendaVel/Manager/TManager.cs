/*
 * Hands out a GameObject per name through a static table: the first request for a name creates and
 * caches one, and later requests for that name return the cached object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZendaVel.Manager
{
    class TManager : MonoBehaviour
    {
        static Dictionary<string, GameObject> managerTable = new Dictionary<string, GameObject>();

        #region publicFunc
        public static GameObject getManagerObject(string name = "Manager")
        {
            if (managerTable.ContainsKey(name))
            {
                return managerTable[name];
            }

            GameObject newManager = new GameObject(name);

            managerTable.Add(name, newManager);

            return newManager;
        }
        #endregion

    }
}
