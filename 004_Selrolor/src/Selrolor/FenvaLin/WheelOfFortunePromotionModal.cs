/*
 * Shows a limited-time offer for a pack of spin tokens. Setup stores the offer's end time, fills
 * in the description and cost, and opens the modal through ScreenManager. Update refreshes the
 * countdown label about once a second against ServerTime, and Escape closes the modal. Confirm
 * hands the purchase to the wheel screen and closes only through that purchase's success callback.
 * Cancel and Escape close straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Selrolor;
using TMPro;
using FenvaLin.Localization;
using DG.Tweening;

namespace Selrolor.FenvaLin
{
    public class WheelOfFortunePromotionModal : AbstractModalController
    {
        [SerializeField]
        private TextMeshProUGUI timerLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;
        [SerializeField]
        private Text costLabel;

        private float timerUpdateTimer;
        private DateTime offerEnd;

        protected override void Update()
        {
            timerUpdateTimer -= Time.deltaTime;
            // timerUpdateTimer starts at 0, so the label is filled on the first frame and then
            // about once per second.
            if(timerUpdateTimer <= 0)
            {
                timerUpdateTimer = 1;
                UpdateTimer();
            }

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                Close(null);
            }
        }

        public void Setup(string costString, int amount, DateTime endTime)
        {
            offerEnd = endTime;
            // The "{1}" placeholder in the localized text is replaced by the amount, wrapped in a
            // red TextMeshPro color tag.
            descriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WOF_TOKEN_PACK_SPECIAL_OFFER_DESCRIPTION").Replace("{1}", "<color=#FF4242FF>" + amount.ToString() +"</color>");
            costLabel.text = costString;
            ScreenManager.Instance.OpenInteractiveElement(this);
        }

        /// <summary>
        /// PurchaseTokenPack runs this callback only when the purchase succeeds, so a failed or
        /// cancelled purchase leaves the modal open.
        /// </summary>
        public void ConfirmTapped()
        {
            (ScreenManager.Instance as FENVALINScreenManager).WheelOfFortuneScreen.PurchaseTokenPack(() => {
                Close(null);
            });
        }

        public void CancelTapped()
        {
            Close(null);
        }

        /// <summary>
        /// Leaving this modal only disables it; the next screen and the callbacks are ignored.
        /// </summary>
        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<Action> callbacks = null)
        {
            Disable();
        }

        private void UpdateTimer()
        {
            TimeSpan span = offerEnd.Subtract(ServerTime.Now);
            // Once the offer has ended the span is negative, so a zeroed time is shown instead of
            // formatting it.
            if (span >= TimeSpan.Zero)
            {
                timerLabel.text = Helpers.GetTimeLeftString(span);
            }
            else
            {
                timerLabel.text = "0:00:00";
            }
        }
    }
}
