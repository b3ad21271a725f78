using System;
using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;

// The daily rewards of the days in a row, a day entry each: for each day the reward the player's XP reaches,
// or its alternative when the player can't receive it (a rider already owned); the days before today's one are claimed, and
// today's one too once it is.
// Today's reward is offered once a day: coming back the day after the last claim goes one day further (staying on the
// last day), missing a day starts again from the first
public class DailyRewardsContainer : MonoBehaviour
{
	[SerializeField]
	private List<DailyRewardDayEntry> dayEntries;

	// sets the day entries up; answers the day in a row today's reward belongs to, or 0 when it was already claimed today
	public int Setup(Dictionary<int, DailyRewardData> currentRewards = null)
	{
		if (currentRewards == null)
		{
			currentRewards = GetCurrentRewards();
		}
		int maxDay = 0;
		foreach (int day in currentRewards.Keys)
		{
			maxDay = Math.Max(maxDay, day);
		}
		int lastDayInRow = Singleton<PlayerProfile>.Instance.GetDaysInRow_DailyReward();
		int dayToClaim = GetDayInRowToClaim(Singleton<PlayerProfile>.Instance.GetDayOfLastDailyReward(), lastDayInRow, GetDayNumber(ServerTime.Now), maxDay);
		int dayInRow = dayToClaim == 0 ? lastDayInRow : dayToClaim;
		for (int i = 0; i < dayEntries.Count; i++)
		{
			int day = i + 1;
			DailyRewardData reward;
			dayEntries[i].gameObject.SetActive(currentRewards.TryGetValue(day, out reward));
			if (reward != null)
			{
				dayEntries[i].Setup(reward, day < dayInRow || dayToClaim == 0 && day == dayInRow, day == dayInRow);
			}
		}
		return dayToClaim;
	}

	public DailyRewardDayEntry GetActiveDayEntry(int dayInRow)
	{
		return dayEntries[dayInRow - 1];
	}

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

	// offers today's reward in its modal, if not claimed yet; confirming gives it to the player
	public void OfferDailyRewardIfAvailable()
	{
		Dictionary<int, DailyRewardData> currentRewards = GetCurrentRewards();
		int dayInRow = Setup(currentRewards);
		if (dayInRow == 0 || !currentRewards.ContainsKey(dayInRow) || TutorialController.IsMandatoryTutorialInProgress())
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
			modal.StopLoadingAndRestoreButton();
			if (success)
			{
				Singleton<PlayerProfile>.Instance.SetDayOfLastDailyReward(GetDayNumber(ServerTime.Now));
				Singleton<PlayerProfile>.Instance.SetDaysInRow_DailyReward(dayInRow, true);
				modal.Close();
				Setup();
				(ScreenManager.Instance as FENVALINScreenManager).refreshUI();
			}
		};

		if (reward.isPack)
		{
			PacksController.GiveCyclistPack(reward.packName, true, null, onGiven);
			return;
		}

		Selrolor.Belvinia.Entities.ItemsCollection items = reward.isBikeParts ? reward.GenerateBikeParts((BikePartType)GetActiveDayEntry(dayInRow).currentBikePartType)
			: reward.isCyclist ? reward.GenerateCyclist()
			: reward.isBikeSlot ? reward.GenerateBikeSlot()
			: reward.GenerateCurrency();
		Singleton<PlayerInventory>.Instance.AddItems(items, onGiven, ex => modal.StopLoadingAndRestoreButton());
	}

	private Dictionary<int, DailyRewardData> GetCurrentRewards()
	{
		int xp = Singleton<PlayerProfile>.Instance.GetXP();
		Dictionary<int, DailyRewardData> rewards = new Dictionary<int, DailyRewardData>();
		foreach (DailyRewardData reward in Singleton<GameDataManager>.Instance.DailyRewardsList)
		{
			if (reward.XpRequired > xp || !reward.IsPossibleToReceive())
			{
				continue;
			}
			DailyRewardData chosen;
			if (!rewards.TryGetValue(reward.DayInRow, out chosen) || reward.XpRequired > chosen.XpRequired
				|| (reward.XpRequired == chosen.XpRequired && reward.AlternativeFlag < chosen.AlternativeFlag))
			{
				rewards[reward.DayInRow] = reward;
			}
		}
		return rewards;
	}
}
