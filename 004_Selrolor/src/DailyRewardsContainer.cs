using System;
using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;

// The daily rewards on the main hub: the reward of each day in a row (the alternative one where the player can't
// receive it, e.g. an owned cyclist), and the claim of today's: coming back the day after the last claim goes one
// day further (staying on the last day), missing a day starts again from the first
public class DailyRewardsContainer : MonoBehaviour
{
    public class DayEntry : MonoBehaviour
    {
        public Text rewardLabel;
        public GameObject claimedMark;
        public GameObject activeMark;
        public int currentBikePartType;

        public void Setup(DailyRewardData reward, bool claimed, bool active)
        {
            if (reward.isBikeParts && !active)
            {
                currentBikePartType = UnityEngine.Random.Range(0, Enum.GetNames(typeof(BikePartType)).Length);
            }
            rewardLabel.text = reward.isCurrency ? Mathf.Max(reward.softCurrency, reward.hardCurrency).ToString() : reward.isBikeParts ? reward.bikePartsAmount.ToString() : string.Empty;
            claimedMark.SetActive(claimed);
            activeMark.SetActive(active);
        }
    }

    [SerializeField]
    private List<DayEntry> dayEntries;

    private Dictionary<int, DailyRewardData> currentRewards;

    public static int GetDayNumber(DateTime date)
    {
        return (int)(date.Date - new DateTime(1970, 1, 1)).TotalDays;
    }

    // the day in a row today's reward belongs to, or 0 when it was already claimed today
    public static int GetDayInRowToClaim(int lastClaimDay, int lastDayInRow, int today, int maxDay)
    {
        if (lastClaimDay == today)
        {
            return 0;
        }
        return lastClaimDay > 0 && lastClaimDay == today - 1 ? Mathf.Min(lastDayInRow + 1, maxDay) : 1;
    }

    public static Dictionary<int, DailyRewardData> GetCurrentRewards(List<DailyRewardData> rewardsList)
    {
        var rewards = new Dictionary<int, DailyRewardData>();
        for (int i = 0; i < rewardsList.Count; i++)
        {
            DailyRewardData reward = rewardsList[i];
            if (reward.AlternativeFlag == 0 ? reward.IsPossibleToReceive() : !rewards.ContainsKey(reward.DayInRow))
            {
                rewards[reward.DayInRow] = reward;
            }
        }
        return rewards;
    }

    private int GetDayInRowToClaim()
    {
        int maxDay = 0;
        foreach (int day in currentRewards.Keys)
        {
            maxDay = Math.Max(maxDay, day);
        }
        return GetDayInRowToClaim(Singleton<PlayerProfile>.Instance.GetDayOfLastDailyReward(), Singleton<PlayerProfile>.Instance.GetDaysInRow_DailyReward(), GetDayNumber(ServerTime.Now), maxDay);
    }

    public void Setup(Dictionary<int, DailyRewardData> rewards = null)
    {
        currentRewards = rewards ?? GetCurrentRewards(Singleton<GameDataManager>.Instance.DailyRewardsList);
        int dayToClaim = GetDayInRowToClaim();
        int lastDayInRow = dayToClaim == 0 ? Singleton<PlayerProfile>.Instance.GetDaysInRow_DailyReward() : dayToClaim - 1;
        for (int i = 0; i < dayEntries.Count; i++)
        {
            int day = i + 1;
            dayEntries[i].gameObject.SetActive(currentRewards.ContainsKey(day));
            if (currentRewards.ContainsKey(day))
            {
                dayEntries[i].Setup(currentRewards[day], day <= lastDayInRow, day == dayToClaim);
            }
        }
    }

    public DayEntry GetActiveDayEntry(int dayInRow)
    {
        return dayEntries[dayInRow - 1];
    }

    // offers today's reward in its modal, if not claimed yet; confirming gives it to the player
    public void OfferDailyRewardIfAvailable()
    {
        Setup();
        if (TutorialController.IsMandatoryTutorialInProgress())
        {
            return;
        }
        int dayInRow = GetDayInRowToClaim();
        if (dayInRow == 0 || !currentRewards.ContainsKey(dayInRow))
        {
            return;
        }

        ClaimDailyRewardModal modal = ModalManager.Instance.GetModal<ClaimDailyRewardModal>("ClaimDailyRewardModal");
        modal.setData(currentRewards, dayInRow);
        modal.confirmCallback = () => ClaimReward(modal, currentRewards[dayInRow], dayInRow);
        modal.Open();
    }

    private void ClaimReward(ClaimDailyRewardModal modal, DailyRewardData reward, int dayInRow)
    {
        Action<bool> onGiven = success =>
        {
            if (!success)
            {
                modal.StopLoadingAndRestoreButton();
                return;
            }
            Singleton<PlayerProfile>.Instance.SetDayOfLastDailyReward(GetDayNumber(ServerTime.Now));
            Singleton<PlayerProfile>.Instance.SetDaysInRow_DailyReward(dayInRow, true);
            modal.StopLoadingAndRestoreButton();
            modal.Close();
            Setup();
            (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();
        };

        if (reward.isPack)
        {
            PacksController.GiveCyclistPack(reward.packName, true, null, onGiven);
            return;
        }

        var items = reward.isBikeParts ? reward.GenerateBikeParts((BikePartType)GetActiveDayEntry(dayInRow).currentBikePartType)
            : reward.isCyclist ? reward.GenerateCyclist()
            : reward.isBikeSlot ? reward.GenerateBikeSlot()
            : reward.GenerateCurrency();
        Singleton<PlayerInventory>.Instance.AddItems(items, onGiven, ex => modal.StopLoadingAndRestoreButton());
    }
}
