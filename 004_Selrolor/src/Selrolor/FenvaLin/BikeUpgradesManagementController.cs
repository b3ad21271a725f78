using System.Collections.Generic;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    // The bike screen's upgrades page: the player's riders (tapping one opens his bike), the upgrade slots with the
    // upgrades under way, and the mechanics working on them (a new one can be hired, and an ad can shorten an upgrade)
    public class BikeUpgradesManagementController : MonoBehaviour
    {
        [SerializeField]
        private List<BikeUpgradeSlot> upgradeSlots;
        [SerializeField]
        private GameObject cyclistCardPrefab;
        [SerializeField]
        private Transform cyclistCardsParent;
        [SerializeField]
        private GameObject mechanicSlotsWorkingParent;
        [SerializeField]
        private List<TextMeshProUGUI> mechanicTimeLabels;
        [SerializeField]
        private List<Button> buyMechanicButtons;
        [SerializeField]
        private Button reduceTimeByAdButton;

        private List<CyclistCardView> cyclistCards = new List<CyclistCardView>();
        private bool slotsSetUp;

        public void Reset()
        {
            if (!slotsSetUp)
            {
                slotsSetUp = true;
                List<BikeSlotStaticData> slotsStaticData = BikeManager.Instance.GetBikeSlotsStaticData();
                for (int i = 0; i < upgradeSlots.Count && i < slotsStaticData.Count; i++)
                {
                    upgradeSlots[i].Setup(SlotSelected, Refresh, slotsStaticData[i]);
                }
                for (int i = 0; i < buyMechanicButtons.Count; i++)
                {
                    int mechanicIndex = i;
                    buyMechanicButtons[i].onClick.AddListener(() => BuyMechanic(mechanicIndex));
                }
                reduceTimeByAdButton.onClick.AddListener(ReduceTimeByAd);
            }

            List<int> boughtCyclistsIds = PlayerInventory.Instance.BoughtCyclistsIds;
            List<CyclistStaticData> cyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => boughtCyclistsIds.Contains(c.CyclistId));
            for (int i = cyclistCards.Count; i < cyclists.Count; i++)
            {
                CyclistCardView card = Instantiate(cyclistCardPrefab, cyclistCardsParent).GetComponent<CyclistCardView>();
                card.actionButton.onClick.AddListener(card.CardTapped);
                cyclistCards.Add(card);
            }
            for (int i = 0; i < cyclistCards.Count; i++)
            {
                cyclistCards[i].gameObject.SetActive(i < cyclists.Count);
                if (i < cyclists.Count)
                {
                    cyclistCards[i].buildCard(new CyclistData(cyclists[i]), true);
                }
            }

            Refresh();
        }

        public void Refresh()
        {
            List<BikeUpgradeData> upgrades = BikeManager.Instance.GetOngoingUpgrades();
            bool firstFreeSlotFound = false;
            for (int i = 0; i < upgradeSlots.Count; i++)
            {
                BikeUpgradeData upgrade = i < upgrades.Count ? upgrades[i] : null;
                bool isFirstFreeSlot = upgrade == null && !firstFreeSlotFound && i <= PlayerInventory.Instance.GetLastUnlockedBikeUpgradeSlotIndex();
                firstFreeSlotFound |= isFirstFreeSlot;
                upgradeSlots[i].Refresh(upgrade, upgrade != null && !upgrade.IsUpgradeInQueue(), isFirstFreeSlot);
            }

            int unlockedMechanics = PlayerInventory.Instance.GetLastUnlockedMechanicSlotIndex() + 1;
            for (int i = 0; i < buyMechanicButtons.Count; i++)
            {
                buyMechanicButtons[i].gameObject.SetActive(i == unlockedMechanics && BikeManager.Instance.GetMechanicStaticData(i) != null);
            }
            reduceTimeByAdButton.gameObject.SetActive(GetUpgradeToReduceByAd() != null && AdsManager.Instance.CheckIfRewardedAdsAvailable(AdsManager.TypeOfRewardedAdvertisement.SPEEDUP_UPGRADE) && AdsManager.Instance.ConditionsForRewardFulfilled(AdsManager.TypeOfRewardedAdvertisement.SPEEDUP_UPGRADE));
            ShowMechanicSlotsWorkingData(mechanicSlotsWorkingParent.activeSelf);
        }

        public void ShowMechanicSlotsWorkingData(bool show)
        {
            mechanicSlotsWorkingParent.SetActive(show);
            if (!show)
            {
                return;
            }
            List<BikeUpgradeData> upgrades = BikeManager.Instance.GetOngoingUpgrades();
            int unlockedMechanics = PlayerInventory.Instance.GetLastUnlockedMechanicSlotIndex() + 1;
            for (int i = 0; i < mechanicTimeLabels.Count; i++)
            {
                int busyTime = 0;
                foreach (BikeUpgradeData upgrade in upgrades)
                {
                    if (upgrade.MechanicIndex == i && upgrade.RemainingTimeInSeconds > busyTime)
                    {
                        busyTime = upgrade.RemainingTimeInSeconds;
                    }
                }
                mechanicTimeLabels[i].gameObject.SetActive(i < unlockedMechanics);
                mechanicTimeLabels[i].text = busyTime > 0 ? Helpers.GetTimeLeftString(busyTime) : string.Empty;
            }
        }

        private void SlotSelected(BikeUpgradeSlot slot)
        {
            BikeUpgradeData upgrade = slot.GetCurrentBikeUpgradeData();
            BikeScreen bikeScreen = (ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen;
            if (upgrade != null)
            {
                if (upgrade.RemainingTimeInSeconds <= 0)
                {
                    bikeScreen.ShowWaitingForServerOverlay();
                    BikeManager.Instance.FinishBikeUpgrade(upgrade, UpgradeDone);
                }
                else if (!upgrade.IsUpgradeInQueue())
                {
                    bikeScreen.ShowWaitingForServerOverlay();
                    BikeManager.Instance.SpeedUpBikeUpgrade(upgrade, UpgradeDone);
                }
            }
            else if (slot.CanBeBought())
            {
                if (PlayerInventory.Instance.HasEnoughResourcesForPrice(slot.GetUnlockPrice()))
                {
                    bikeScreen.ShowWaitingForServerOverlay();
                    BikeManager.Instance.BuyNewBikeSlot(slot.GetIndex() + 1, UpgradeDone);
                }
                else
                {
                    ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                }
            }
        }

        private void UpgradeDone()
        {
            ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).ShowWaitingForServerOverlay(false);
            Refresh();
        }

        private void BuyMechanic(int mechanicIndex)
        {
            MechanicStaticData mechanic = BikeManager.Instance.GetMechanicStaticData(mechanicIndex);
            if (!PlayerInventory.Instance.HasEnoughResourcesForPrice(mechanic.Price[0]))
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                return;
            }
            ((ScreenManager.Instance as FENVALINScreenManager).BikeScreen as BikeScreen).ShowWaitingForServerOverlay();
            BikeManager.Instance.BuyNewMechanic(mechanicIndex, UpgradeDone);
        }

        private BikeUpgradeData GetUpgradeToReduceByAd()
        {
            return BikeManager.Instance.GetOngoingUpgrades().Find(u => u.RemainingTimeInSeconds > 0 && !u.IsUpgradeInQueue());
        }

        private void ReduceTimeByAd()
        {
            BikeUpgradeData upgrade = GetUpgradeToReduceByAd();
            if (upgrade != null)
            {
                AdsManager.Instance.ShowRewardedAdvertisement(AdsManager.TypeOfRewardedAdvertisement.SPEEDUP_UPGRADE, () => BikeManager.Instance.ReduceTimeOfBikeUpgrade(upgrade, Refresh));
            }
        }
    }
}
