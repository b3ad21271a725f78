using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    public static class MoraleItemsShop
    {
        /// <summary>
        /// The spin token pack offer is shown while its promotion runs (the saved date is its end) and its IAP is known.
        /// </summary>
        public static bool ShouldDisplayWoFTokenPackPromotion()
        {
            WheelOfFortuneScreen wheelOfFortuneScreen = (ScreenManager.Instance as FENVALINScreenManager).WheelOfFortuneScreen as WheelOfFortuneScreen;
            return Singleton<PlayerProfile>.Instance.GetLastWoFPromotionDate() > ServerTime.Now
                && wheelOfFortuneScreen != null && wheelOfFortuneScreen.GetTokenPackIAP() != null;
        }
    }
}
