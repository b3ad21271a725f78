using System;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    // A promotion just started, offered in a popup: its title and text, the time left and its price; confirming buys it
    public class GenericPromotionPopup : AbstractModalController
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private TextMeshProUGUI timerLabel;
        [SerializeField]
        private TextMeshProUGUI costLabel;

        private PromotionData promotion;
        private bool fromShop;
        private bool fromMainHub;
        private float timerUpdateTimer;

        protected override void Update()
        {
            base.Update();
            timerUpdateTimer -= Time.deltaTime;
            if (timerUpdateTimer <= 0)
            {
                timerUpdateTimer = 1;
                TimeSpan span = promotion.PromotionEndTime.Subtract(ServerTime.Now);
                timerLabel.text = span >= TimeSpan.Zero ? Helpers.GetTimeLeftString(span) : "0:00:00";
            }
        }

        public void Setup(PromotionData promotionData, bool fromShop, bool fromMainHub)
        {
            promotion = promotionData;
            this.fromShop = fromShop;
            this.fromMainHub = fromMainHub;
            titleLabel.text = LocalizationManager.Instance.GetLocalizedString(promotion.StaticData.TitleLocalizationId);
            descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString(promotion.GetPopupDescriptionId());
            costLabel.text = promotion.StaticData.PriceQuantity > 0 ? promotion.StaticData.PriceQuantity.ToString() : promotion.GetRealMoneyPrice();
            timerUpdateTimer = 0;
            promotion.HandleAnalytics(true, false, !fromShop, fromMainHub);
            ScreenManager.Instance.OpenInteractiveElement(this);
        }

        public override void onConfirm()
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            promotion.PurchaseConfirmed(() => Close(null), !fromShop, false, fromMainHub);
        }
    }
}
