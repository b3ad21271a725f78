/*
 * Grants a one-time reward of 100000 soft and 1000 hard currency, tracked by the
 * ClaimedFirstWeekReward profile property. Claim starts the grant and shows a waiting popup. The
 * success callback marks the property, updates the profile and closes the modal. Any failure
 * switches the modal into an error state in which the button only closes it.
 */
using System;
using TMPro;
using FenvaLin.Player;
using FenvaLin.Localization;
using UnityEngine.UI;

namespace FenvaLin.UI
{
    public class SpecialRewardModalController : AbstractModalController
    {
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;
        public TextMeshProUGUI ButtonLabel;
        public TextMeshProUGUI SoftCurrencyRewardLabel;
        public TextMeshProUGUI HardCurrencyRewardLabel;

        public Button ButtonReference;

        private bool error;

        void Start()
        {
            // These fixed amounts must stay equal to the ones granted in Claim.
            this.SoftCurrencyRewardLabel.text = (100000).ToString();
            this.HardCurrencyRewardLabel.text = (1000).ToString();
        }

        #region Event Handlers
        public void Claim()
        {
            int softCurrencyReward = 100000;
            int hardCurrencyReward = 1000;

            // Set by RewardClaimedErrorCallback, so after a failure the same button closes the
            // modal instead of retrying.
            if(this.error)
            {
                this.Close();
                return;
            }

            // A reward already claimed just closes the modal without a new grant.
            if(PlayerProfile.Instance.GetPropertyAsBool("ClaimedFirstWeekReward") == false)
            {
                PlayerInventory.Instance.AddCurrencies(softCurrencyReward, hardCurrencyReward, this.RewardClaimedCallback, this.RewardClaimedErrorCallback, null);
                this.ButtonReference.gameObject.SetActive(false);
                BelviniaManager.Instance.ShowWaitingPopup(true);
            }
            else
            {
                this.Close();
            }
        }

        private void RewardClaimedCallback(bool success)
        {
            BelviniaManager.Instance.ShowWaitingPopup(false);
            if(success)
            {
                PlayerProfile.Instance.SetProperty("ClaimedFirstWeekReward", true);

                PlayerProfile.Instance.UpdateProfile(null);

                this.Close();

                if(this.ScreenManager is FENVALINScreenManager)
                    (this.ScreenManager as FENVALINScreenManager).refreshUI();
            }
            else
            {
                // A false result is handled like an exception, with a null argument.
                this.RewardClaimedErrorCallback(null);
            }
        }

        private void RewardClaimedErrorCallback(Exception ex)
        {
            BelviniaManager.Instance.ShowWaitingPopup(false);
            if(this.DescriptionLabel != null)
            {
                this.DescriptionLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SPECIAL_REWARD_ERROR_DESCRIPTION");
            }
            if(this.ButtonLabel != null)
            {
                this.ButtonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CLOSE");
            }
            this.error = true;
            // Claim hid the button; showing it again lets the player close the modal.
            this.ButtonReference.gameObject.SetActive(true);
        }
        #endregion
    }
}
