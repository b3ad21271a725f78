using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;

// The daily rewards of the days in a row, a day entry each: for each day the reward the player's XP reaches,
// or its alternative when the player can't receive it (a rider already owned); the days before the current one are claimed
public class DailyRewardsContainer : MonoBehaviour
{
	[SerializeField]
	private List<DailyRewardDayEntry> dayEntries;

	public void Setup(Dictionary<int, DailyRewardData> currentRewards = null)
	{
		if (currentRewards == null)
		{
			currentRewards = GetCurrentRewards();
		}
		int dayInRow = Singleton<PlayerProfile>.Instance.GetDaysInRow_DailyReward();
		for (int i = 0; i < dayEntries.Count; i++)
		{
			int day = i + 1;
			DailyRewardData reward;
			dayEntries[i].gameObject.SetActive(currentRewards.TryGetValue(day, out reward));
			if (reward != null)
			{
				dayEntries[i].Setup(reward, day < dayInRow, day == dayInRow);
			}
		}
	}

	public DailyRewardDayEntry GetActiveDayEntry(int dayInRow)
	{
		return dayEntries[dayInRow - 1];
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
