/*
 * Ad provider contract: activate, chance-based popups, wall ads and exit popups.
 */
namespace VALRAVIO.Lib
{
    /// <summary>
    /// 広告
    /// </summary>
    interface IAd
    {
        void activate();

        void PopupAd(int probability, string gameObjectName);

        void WallAd();

        void exitPopupAd(string gameObjectName);
    }
}
