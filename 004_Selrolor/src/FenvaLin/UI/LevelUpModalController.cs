/*
 * Shows the rewards for a reached level and grants them when the player claims. PrepareToShow must
 * run first: it stores the rewards and the callback, fills the currency labels and toggles the
 * slot indicators. ClaimedClicked then sends the rewards to the player inventory. On success it
 * saves the player state, passing the stored callback, and closes; on failure it shows an error
 * message and re-enables claiming.
 */
using System;
using System.Linq;
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

namespace FenvaLin.UI
{
    public class LevelUpModalController : AbstractModalController
    {
        [SerializeField]
        private GameObject claimButtonReference;

        public TextMeshProUGUI levelReachedLabel;
        public TextMeshProUGUI softCurrencyLabel;
        public TextMeshProUGUI hardCurrencyLabel;

        public Image softCurrencyIcon;
        public Image hardCurrencyIcon;

        public GameObject teamSlot;
        public GameObject trainingSlot;
        public GameObject accessToTextContainer;

        private int currentLevel;
        private ItemsCollection rewards;
        private Action callback;
        /// <summary>
        /// Guards against a second claim while a request is pending; it is reset by PrepareToShow
        /// and by the failure callback.
        /// </summary>
        private bool claimingStarted;

        #region AbstractModalController overriders

        public override void Close(UnityEngine.Object param = null)
        {
            base.Close(param);
            // The UI refresh is skipped during the mandatory tutorial, but the modal still closes.
            if (TutorialController.IsMandatoryTutorialInProgress()) return;

            ((FENVALINScreenManager)this.ScreenManager).updateUI();
        }
        #endregion

        public void ClaimedClicked()
        {
            if(claimingStarted == true) return;

            this.claimingStarted = true;

            // Hiding the button keeps the player from starting another claim until the request
            // fails.
            if(claimButtonReference != null)
            {
                claimButtonReference.gameObject.SetActive(false);
            }

            PlayerInventory.Instance.AddItems(rewards,
                success =>
                {
                    PlayerProfile.Instance.SavePlayerStateData(callback);
                    Close();
                },
                ex =>
                {
                    ((FENVALINScreenManager)global::ScreenManager.Instance).DisappearingMessageModal.Setup(Localization.LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER") + ", " + Localization.LocalizationManager.Instance.GetLocalizedString("ID_TRY_AGAIN"));
                    claimButtonReference.gameObject.SetActive(true);
                    this.claimingStarted = false;
                });

            // These events are sent in the same call as the request, once for each attempt that
            // passes the guard, including retries after a failure; underscores are removed from
            // keys, so TeamSlot_1 becomes TeamSlot1.
            foreach (var reward in rewards)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, reward.Key.Replace("_", string.Empty), reward.Value, "Reward", "LevelUpReward");
            }
        }

        #region play animation

        public void PrepareToShow(int levelReached, ItemsCollection _rewards, Action _callback)
        {
            this.currentLevel = levelReached;
            this.rewards = _rewards;
            this.callback = _callback;

            this.claimingStarted = false;
            if (claimButtonReference != null)
            {
                claimButtonReference.gameObject.SetActive(true);
            }

            this.levelReachedLabel.text = levelReached.ToString();

            uint softCurrency = 0;
            rewards.TryGetValue("C_SOFT", out softCurrency);
            this.softCurrencyLabel.text = softCurrency.ToString();
            // A zero amount hides the label, the icon and the icon's grandparent container, so a
            // reward without soft currency shows no soft-currency row.
            this.softCurrencyLabel.gameObject.SetActive(softCurrency != 0);
            this.softCurrencyIcon.gameObject.SetActive(softCurrency != 0);
            this.softCurrencyIcon.transform.parent.parent.gameObject.SetActive(softCurrency != 0);

            uint hardCurrency = 0;
            rewards.TryGetValue("C_HARD", out hardCurrency);
            this.hardCurrencyLabel.text = hardCurrency.ToString();
            this.hardCurrencyLabel.gameObject.SetActive(hardCurrency != 0);
            this.hardCurrencyIcon.gameObject.SetActive(hardCurrency != 0);
            this.hardCurrencyIcon.transform.parent.parent.gameObject.SetActive(hardCurrency != 0);

            bool hasTeamSlot = false;
            // Only the suffixes 1 to 5 are checked, so TeamSlot_3 shows the team slot but
            // TeamSlot_6 does not.
            for (int i = 1; i <= 5; i++)
            {
                if (this.rewards.ContainsKey("TeamSlot_" + i))
                {
                    hasTeamSlot = true;
                    break;
                }
            }

            teamSlot.SetActive(hasTeamSlot);

            bool hasTrainingSlot = false;
            for (int i = 1; i <= 5; i++)
            {
                if (this.rewards.ContainsKey("TrainingSlots_" + i))
                {
                    hasTrainingSlot = true;
                    break;
                }
            }

            trainingSlot.SetActive(hasTrainingSlot);

            // The access text appears when either kind of slot is rewarded.
            accessToTextContainer.SetActive(hasTeamSlot || hasTrainingSlot);

            // Logs every reward key and amount; ElementAt walks the collection once for each
            // index.
            for (int i = 0; i < this.rewards.Count; i++)
            {
                var itemPair = this.rewards.ElementAt(i);
                Debug.Log(itemPair.Key + " " + itemPair.Value);
            }
        }

        #endregion
    }
}
