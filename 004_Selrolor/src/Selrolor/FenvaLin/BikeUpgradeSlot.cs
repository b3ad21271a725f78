/*
 * Manages one bike upgrade slot. A slot is locked, buyable, empty, or holds a cyclist's bike
 * upgrade that is awaiting a mechanic, in progress or ready to claim. Setup must run first: it
 * stores the slot's static data and callbacks and spawns the BikeCardView that shows the upgrade.
 * Refresh then works out the state from the player's last unlocked slot index and the given
 * upgrade data. It sets the flags that SlotTapped and Update read, and hands the visuals to the
 * card or to the slot's own lock, add and unlock elements. While in progress, Update asks the
 * owner for a refresh once the timer runs out.
 */
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class BikeUpgradeSlot : MonoBehaviour
    {
        #region SERIALIZABLE_FIELDS
        [SerializeField]
        private Image lockImage;
        [SerializeField]
        private Image addImage;
        [SerializeField]
        private GameObject loaderIndicator;
        [SerializeField]
        private GameObject unlockButtonParent;
        [SerializeField]
        private TextMeshProUGUI unlockCostLabel;
        [SerializeField]
        private Image unlockCostIcon;
        [SerializeField]
        private Sprite unlockCostSoftCurrencySprite;
        [SerializeField]
        private Sprite unlockCostHardCurrencySprite;
        [SerializeField]
        private GameObject cyclistBikeCardContainer;
        [SerializeField]
        private GameObject cyclistBikeCardPrefab;
        #endregion
        #region PRIVATE_FIELDS
        private RectTransform rectTransform;
        private BikeUpgradeData currentUpgradeData;
        private BikeCardView cyclistBikeCard;
        /// <summary>
        /// Called with this slot when it is tapped in an allowed state.
        /// </summary>
        private System.Action<BikeUpgradeSlot> selectedCallback;
        /// <summary>
        /// Asks the owner to refresh slots once an in-progress upgrade has no time left.
        /// </summary>
        private System.Action requestRefreshCallback;
        private BikeSlotStaticData bikeSlotStaticData;
        private float updateTimer;
        private bool isFree;
        /// <summary>
        /// True only for an empty slot flagged as the first available one; IsFree returns this
        /// rather than isFree.
        /// </summary>
        private bool isFreeAndAvailableToSelect;
        private bool isInProgress;
        private bool isAwaiting;
        private bool isLocked;
        #endregion
        #region UNITY_METHODS
        private void Update()
        {
            // Checks once a second. When time is up it keeps requesting a refresh every second
            // until a Refresh moves the slot out of the in-progress state.
            if (isInProgress && currentUpgradeData != null)
            {
                updateTimer -= Time.deltaTime;
                if (updateTimer <= 0)
                {
                    updateTimer = 1;
                    if (currentUpgradeData.RemainingTimeInSeconds <= 0)
                    {
                        if(requestRefreshCallback != null)
                        {
                            requestRefreshCallback();
                        }
                    }
                }
            }
        }
        #endregion
        #region PUBLIC_METHODS
        public void Setup(System.Action<BikeUpgradeSlot> _selectedCallback, System.Action _requestRefreshCallback, BikeSlotStaticData staticData)
        {
            selectedCallback = _selectedCallback;
            requestRefreshCallback = _requestRefreshCallback;
            bikeSlotStaticData = staticData;
            // The card is created under its container at unit scale. Its button is wired here with
            // existing listeners removed, so every tap on the card goes through SlotTapped.
            var obj = Instantiate(cyclistBikeCardPrefab, cyclistBikeCardContainer.transform);
            obj.transform.localScale = Vector3.one;
            cyclistBikeCard = obj.GetComponent<BikeCardView>();
            cyclistBikeCard.actionButton.onClick.RemoveAllListeners();
            cyclistBikeCard.actionButton.onClick.AddListener(SlotTapped);
        }

        /// <summary>
        /// Awaiting and locked slots ignore taps. Free, in-progress and claimable slots, and the
        /// buyable next slot, forward to the callback.
        /// </summary>
        public void SlotTapped()
        {
            if (!isAwaiting && !isLocked)
            {
                if(selectedCallback != null)
                {
                    selectedCallback(this);
                }
            }
        }

        /// <summary>
        /// Slot Number is 1-based while the unlocked index is 0-based, so this is true only for the
        /// slot right after the last unlocked one. With index 1 unlocked (slot Number 2), slot
        /// Number 3 can be bought.
        /// </summary>
        public bool CanBeBought()
        {
            return bikeSlotStaticData.Number == PlayerInventory.Instance.GetLastUnlockedBikeUpgradeSlotIndex() + 1 + 1;
        }

        /// <summary>
        /// Only the first price entry is used; returns null when the slot has no price list.
        /// </summary>
        public Price GetUnlockPrice()
        {
            return bikeSlotStaticData.Price != null ? bikeSlotStaticData.Price[0] : null;
        }

        public int GetIndex()
        {
            return bikeSlotStaticData.Number - 1;
        }

        public BikeUpgradeData GetCurrentBikeUpgradeData()
        {
            return currentUpgradeData;
        }

        /// <summary>
        /// The hard currency amount wins over soft. Returns "0" when there is no price or neither
        /// currency key is present. GetCurrencySprite follows the same order.
        /// </summary>
        public string GetPrintableUnlockPrice()
        {
            var price = GetUnlockPrice();
            if (price == null)
                return "0";
            if (price.ContainsKey("C_HARD"))
                return price["C_HARD"].ToString();
            if (price.ContainsKey("C_SOFT"))
                return price["C_SOFT"].ToString();
            return "0";
        }

        public Sprite GetCurrencySprite()
        {
            var price = GetUnlockPrice();
            if (price == null)
                return unlockCostSoftCurrencySprite;
            if (price.ContainsKey("C_HARD"))
                return unlockCostHardCurrencySprite;
            return unlockCostSoftCurrencySprite;
        }

        /// <summary>
        /// All flags are cleared first, so each refresh starts from scratch. A slot counts as
        /// unlocked when its 0-based index is at most the last unlocked index.
        /// </summary>
        public void Refresh(BikeUpgradeData upgradeData, bool mechanicAvailableForThisSlot, bool isFirstAvailableSlot)
        {
            int lastUnlockedSlot = PlayerInventory.Instance.GetLastUnlockedBikeUpgradeSlotIndex();
            currentUpgradeData = upgradeData;
            isFree = false;
            isFreeAndAvailableToSelect = false;
            isInProgress = false;
            isAwaiting = false;
            isLocked = false;
            if (bikeSlotStaticData.Number - 1 <= lastUnlockedSlot)
            {
                if (upgradeData != null)
                {
                    // The card is built from a new CyclistData made from the static data whose id
                    // matches the upgrade, with null as the second argument.
                    CyclistData cyclist = new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == upgradeData.GetCyclistId()), null);
                    PrepareForBikeUpgrade(cyclist);
                    // Zero or less remaining time means ready to claim. That sets no flag, so taps
                    // pass through. With time left, the slot runs only if a mechanic is available
                    // for it; otherwise it waits.
                    if (upgradeData.RemainingTimeInSeconds <= 0)
                    {
                        SetToClaimState(upgradeData);
                    }
                    else if (mechanicAvailableForThisSlot)
                    {
                        isInProgress = true;
                        SetInProgressState(upgradeData);
                    }
                    else
                    {
                        isAwaiting = true;
                        SetAwaitingState(upgradeData);
                    }
                }
                else
                {
                    isFree = true;
                    isFreeAndAvailableToSelect = isFirstAvailableSlot;
                    SetFreeState(isFirstAvailableSlot);
                }
            }
            else
            {
                // The next buyable slot is not flagged locked, so it accepts taps and shows the
                // unlock button with its price. Slots further on are locked and hide the button.
                isLocked = !CanBeBought();
                SetLockedState(!isLocked);
            }
        }

        private void PrepareForBikeUpgrade(CyclistData cyclist)
        {
            cyclistBikeCardContainer.gameObject.SetActive(true);
            cyclistBikeCard.PrepareForBikeUpgrade();
            cyclistBikeCard.buildCard(cyclist, false, false);
        }

        private void PrepareForCompleteBike()
        {
            cyclistBikeCardContainer.gameObject.SetActive(true);
            cyclistBikeCard.PrepareForCompleteBike();
        }

        private void SetToClaimState(BikeUpgradeData upgradeData)
        {
            cyclistBikeCard.ShowBikeUpgradeState(upgradeData, true, false, false);
        }

        private void SetInProgressState(BikeUpgradeData upgradeData)
        {
            cyclistBikeCard.ShowBikeUpgradeState(upgradeData, false,  true, false);
        }

        private void SetAwaitingState(BikeUpgradeData upgradeData)
        {
            cyclistBikeCard.ShowBikeUpgradeState(upgradeData, false, false, true);
        }

        private void SetFreeState(bool showAddImage)
        {
            lockImage.gameObject.SetActive(false);
            addImage.gameObject.SetActive(showAddImage);
            loaderIndicator.SetActive(false);
            unlockButtonParent.SetActive(false);
            cyclistBikeCardContainer.gameObject.SetActive(false);
        }

        private void SetLockedState(bool showUnlockButton)
        {
            lockImage.gameObject.SetActive(true);
            addImage.gameObject.SetActive(false);
            loaderIndicator.SetActive(false);
            unlockButtonParent.SetActive(showUnlockButton);
            unlockCostLabel.text = GetPrintableUnlockPrice();
            unlockCostIcon.sprite = GetCurrencySprite();
            cyclistBikeCardContainer.gameObject.SetActive(false);
        }

        public bool IsFree()
        {
            return isFreeAndAvailableToSelect;
        }
        #endregion

        /// <summary>
        /// Uses the same centre and width calculation as the card's, with the RectTransform fetched
        /// once and cached. Here the width is not zeroed when the slot extends past the screen
        /// edges.
        /// </summary>
        public Vector3 GetSlotPosition(out float widthOfRectangle)
        {
            Vector3[] corners = new Vector3[4];
            if(rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            rectTransform.GetWorldCorners(corners);
            Vector3 avgPos = Vector3.zero;
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            for (int i = 0; i < corners.Length; i++)
            {
                avgPos += corners[i];
                if (corners[i].x < minX)
                    minX = corners[i].x;
                if (corners[i].x > maxX)
                    maxX = corners[i].x;
            }
            widthOfRectangle = (maxX - minX) / Screen.width;
            return avgPos / corners.Length;
        }
    }
}
