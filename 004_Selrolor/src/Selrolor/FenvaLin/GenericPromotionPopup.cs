using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using FenvaLin.Localization;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// The popup that offers a started promotion: its title, text, price (in game currency or real money)
    /// and the time left; confirming buys it through the promotion.
    /// </summary>
    public class GenericPromotionPopup : AbstractModalController
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private TextMeshProUGUI timerLabel;
        [SerializeField]
        private Text costLabel;

        private PromotionData promotion;
        private bool fromMainHub;
        private float timerUpdateTimer;

        protected override void Update()
        {
            timerUpdateTimer -= Time.deltaTime;
            if(timerUpdateTimer <= 0)
            {
                timerUpdateTimer = 1;
                UpdateTimer();
            }
        }

        public void Setup(PromotionData promotionData, bool openedFromMainHub, bool keepClosed)
        {
            promotion = promotionData;
            fromMainHub = openedFromMainHub;
            titleLabel.text = LocalizationManager.Instance.GetLocalizedString(promotion.StaticData.TitleLocalizationId);
            descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString(promotion.GetPopupDescriptionId());
            costLabel.text = promotion.GetIAPPackage_NullAllowed() != null ? promotion.GetRealMoneyPrice() : promotion.StaticData.PriceQuantity.ToString();
            UpdateTimer();
            if(!keepClosed)
            {
                ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void ConfirmTapped()
        {
            promotion.PurchaseConfirmed(() => {
                Close(null);
            }, true, false, fromMainHub);
        }

        public void CancelTapped()
        {
            promotion.HandleAnalytics(true, false, true, fromMainHub);
            Close(null);
        }

        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<Action> callbacks = null)
        {
            Disable();
        }

        private void UpdateTimer()
        {
            if(promotion == null)
            {
                return;
            }

            TimeSpan span = promotion.PromotionEndTime.Subtract(ServerTime.Now);
            timerLabel.text = span >= TimeSpan.Zero ? Helpers.GetTimeLeftString(span) : "0:00:00";
        }
    }
}
