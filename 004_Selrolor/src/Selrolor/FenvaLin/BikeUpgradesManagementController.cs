using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// The bike screen's upgrade slots: the ongoing upgrades fill the unlocked slots in order, each worked on when it
    /// is the next job of its mechanic (else it awaits him), the first free slot offers a new upgrade.
    /// A finished upgrade is claimed by tapping it; the free slot opens the bike of the first rider who can upgrade.
    /// </summary>
    public class BikeUpgradesManagementController : MonoBehaviour
    {
        public List<BikeUpgradeSlot> Slots;
        public GameObject MechanicSlotsWorkingData;
        public BikeScreen BikeScreen;

        public void Reset()
        {
            List<BikeSlotStaticData> slotsStaticData = BikeManager.Instance.GetBikeSlotsStaticData();
            for (int i = 0; i < Slots.Count && i < slotsStaticData.Count; i++)
            {
                Slots[i].Setup(SlotSelected, Refresh, slotsStaticData[i]);
            }
            Refresh();
        }

        public void Refresh()
        {
            List<BikeUpgradeData> upgrades = BikeManager.Instance.GetOngoingUpgrades();
            int unlockedMechanics = Singleton<PlayerInventory>.Instance.GetLastUnlockedMechanicSlotIndex() + 1;
            bool firstFreeSlot = true;

            for (int i = 0; i < Slots.Count; i++)
            {
                BikeUpgradeData upgrade = i < upgrades.Count ? upgrades[i] : null;
                bool worked = upgrade != null && upgrade.MechanicIndex >= 0 && upgrade.MechanicIndex < unlockedMechanics &&
                    !upgrades.Exists(u => u != upgrade && u.MechanicIndex == upgrade.MechanicIndex && u.RemainingTimeInSeconds > 0 && u.RemainingTimeInSeconds < upgrade.RemainingTimeInSeconds);

                Slots[i].Refresh(upgrade, worked, upgrade == null && firstFreeSlot);
                if (upgrade == null && i <= Singleton<PlayerInventory>.Instance.GetLastUnlockedBikeUpgradeSlotIndex())
                {
                    firstFreeSlot = false;
                }
            }
        }

        public void ShowMechanicSlotsWorkingData(bool show)
        {
            MechanicSlotsWorkingData.SetActive(show);
        }

        private void SlotSelected(BikeUpgradeSlot slot)
        {
            BikeUpgradeData upgrade = slot.GetCurrentBikeUpgradeData();
            if (upgrade != null)
            {
                if (upgrade.RemainingTimeInSeconds <= 0)
                {
                    BikeManager.Instance.FinishBikeUpgrade(upgrade, Refresh);
                }
                return;
            }

            if (slot.IsFree())
            {
                CyclistData rider = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList.SelectMany(t => t.Cyclists)
                    .FirstOrDefault(c => BikeManager.Instance.CanBikeBeUpgraded(c.BikeData, c));
                if (rider != null)
                {
                    BikeScreen.CyclistBikeSelected(rider.StaticData.CyclistId);
                }
            }
        }
    }
}
