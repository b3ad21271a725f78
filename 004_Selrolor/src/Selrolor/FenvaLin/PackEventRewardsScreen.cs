/*
 * Shows the pack won in a finished pack event with a congratulations text, and sends a single
 * claim request through MultiplayerStateData. PackEventController calls Setup before the screen is
 * used. Setup shows the claim button and clears the in-progress guard again, while ClaimRewards
 * hides the button and sets the guard until the next Setup.
 */
using System;
using Selrolor;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using TMPro;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public class PackEventRewardsScreen : MonoBehaviour
    {
        [SerializeField]
        private PackEventPackView packView;

        [SerializeField]
        private GameObject claimButton;

        [SerializeField]
        private TextMeshProUGUI textLabel;

        private Action<bool> rewardsClaimedCallback;
        
        private bool nameInitialized;

        private bool claimingRewardsInProgress;

        private ShopPackItem wonPack;
        
        private PackOpenModalController _packOpenModal;
        /// <summary>
        /// The modal is looked up lazily and cached. While ModalManager is missing or the lookup
        /// fails, the field stays null, and the lookup is tried again on the next access.
        /// </summary>
        private PackOpenModalController packOpenModal
        {
            get
            {
                if (_packOpenModal == null && ModalManager.Instance != null)
                {
                    _packOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
                }

                return _packOpenModal;
            }
        }


        public void Setup(Action<bool> _rewardsClaimedCallback, ShopPackItem _wonPack, PackEventStaticData _staticData)
        {
            rewardsClaimedCallback = _rewardsClaimedCallback;
            wonPack = _wonPack;
            claimButton.gameObject.SetActive(true);
            nameInitialized = false;
            claimingRewardsInProgress = false;
            
            // The won pack is highlighted and never greyed; a fill of 100 is clamped by Unity to a
            // full bar.
            packView.Setup(wonPack, null, true, false, 100);

            if (_staticData != null)
            {
                string eventName = _staticData.EventNameLocalized;
			
                // {1} is replaced with the event name wrapped in a colour tag; without static
                // data, the label is emptied.
                textLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CONGRATULATIONS_PACK_EVENT")
                    .Replace("{1}", "<color=#314A5CFF>" + eventName
                                                             + "</color>");
            }
            else
            {
                textLabel.text = String.Empty;
            }
        }

        public void ClaimRewards()
        {
            // Repeated taps are ignored until Setup runs again. The controller's claimed callback
            // calls Setup, which resets this flag.
            if (claimingRewardsInProgress)
            {
                return;
            }

            Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD");

            claimButton.gameObject.SetActive(false);
            claimingRewardsInProgress = true;
            
            // Claiming is done by MultiplayerStateData, which gets the pack-open modal. The screen
            // only forwards the success flag to its callback when one was given.
            GameDataManager.Instance.MultiplayerStateData.ClaimPackEventsRewardsAndFinish(success =>
            {
                if (rewardsClaimedCallback != null)
                {
                    rewardsClaimedCallback(success);
                }
            }, packOpenModal);
        }
    }
}
