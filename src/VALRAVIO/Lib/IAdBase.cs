/*
 * Implements IAd with a constructor and methods whose bodies are empty, so every call through this
 * type does nothing.
 */
using UnityEngine;

namespace VALRAVIO.Lib
{
    class IAdBase : IAd
    {
        public IAdBase()
        { }

        public void activate()
        { }

        public void PopupAd(int probability, string gameObjectName)
        { }

        public void WallAd()
        { }

        public void exitPopupAd(string gameObjectName)
        { }
    }
}
