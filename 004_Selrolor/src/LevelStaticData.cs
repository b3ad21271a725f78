/*
 * Builds per-level tables from spreadsheet rows: experience needed, the player level that unlocks
 * each training and team slot, and item rewards per level. Rows are indexed by their 1-based level
 * column, so level 1 lands at index 0. Both slot tables have five entries and index 0 is never
 * written, so it stays 0. Team-slot prices are read from ItemDatabase, and the reward getters look
 * up keys in the per-level item collections.
 */
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using System;
using FenvaLin.ResourcesManagement;

public class LevelStaticData
{
	private int[]										expRequiredForNextLevel;
	private int[]										levelRequiredForTrainingSlots;
	private int[]										levelRequiredForTeamSlots;
	private ItemsCollection[]							rewardsForLevels;
	public LevelStaticData(List<object> levelsSpreadsheet)
	{
		// Both per-level arrays are sized by row count, so the level numbers must run 1..row count
		// for the indexing below to stay in range.
		expRequiredForNextLevel = new int[levelsSpreadsheet.Count];
		levelRequiredForTrainingSlots = new int[5];
		levelRequiredForTeamSlots = new int[5];
		rewardsForLevels = new ItemsCollection[levelsSpreadsheet.Count];
		// Starting at 1 leaves slot index 0 at 0. At most four flagged levels are recorded per
		// table, and later flags are ignored.
		int nextIndexForTrainingSlot = 1;
		int nextIndexForTeamSlot = 1;
		foreach(Dictionary<string, object> level in levelsSpreadsheet)
		{
			int levelNumber = int.Parse(level["level"].ToString()) - 1;
			expRequiredForNextLevel[levelNumber] = int.Parse(level["points_req"].ToString());
			if(level.ContainsKey("training_slot_reward"))
			{
				if(int.Parse(level["training_slot_reward"].ToString()) == 1)
				{
					if(nextIndexForTrainingSlot < 5)
					{
						levelRequiredForTrainingSlots[nextIndexForTrainingSlot] = levelNumber + 1;
						nextIndexForTrainingSlot++;
					}
				}
			}
			if(level.ContainsKey("team_slot_reward"))
			{
				if(int.Parse(level["team_slot_reward"].ToString()) == 1)
				{
					if(nextIndexForTeamSlot < 5)
					{
						levelRequiredForTeamSlots[nextIndexForTeamSlot] = levelNumber + 1;
						nextIndexForTeamSlot++;
					}
				}
			}
			ItemsCollection rewardsForLevel = new ItemsCollection();
			string rewards = level["belvinia_items"].ToString();
			// The cell holds the body of a JSON object without braces, so the braces are added
			// before parsing. For example, "C_HARD":5 becomes {"C_HARD":5}, and each value is then
			// parsed as an unsigned integer.
			rewards = "{" + rewards + "}";
			Dictionary<string, object> rewardsDictionary = (Dictionary<string, object>)Helpers.JSONUtility.DeserializeSingle(rewards);
			foreach(KeyValuePair<string, object> entry in rewardsDictionary)
			{
				rewardsForLevel.Add(entry.Key, UInt32.Parse(entry.Value.ToString()));
			}
			rewardsForLevels[levelNumber] = rewardsForLevel;
		}
	}
	public int[] ExpRequiredForNextLevel
	{
		get
		{ 
			return expRequiredForNextLevel;
		}
	}
	public int[] LevelsRequiredForTrainingSlots
	{
		get
		{ 
			return levelRequiredForTrainingSlots;
		}
	}
	public int[] LevelsRequiredForTeamSlots
	{
		get
		{ 
			return levelRequiredForTeamSlots;
		}
	}
	public ItemsCollection[] RewardsForLevels
	{
		get
		{ 
			return rewardsForLevels;
		}
	}
	public int GetLevelRequiredForTrainingSlots(int trainingSlotsNum)
	{
		// Takes a 1-based count: 1 reads index 0, which the constructor leaves at 0, and 2 reads
		// the first flagged level.
		return levelRequiredForTrainingSlots[trainingSlotsNum - 1];

	}
	public int GetPlayerLevelNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		// An out-of-range index returns 0 instead of throwing.
		if( teamSlotIndex >= 0 && teamSlotIndex < levelRequiredForTeamSlots.Length )
			return levelRequiredForTeamSlots[teamSlotIndex];
		return 0;
	}
	public int GetSoftCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		List<InventoryItem> teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
		// The bounds are checked against the five-entry level table, not against the list returned
		// by ItemDatabase.
		if( teamSlotIndex >= 0 && teamSlotIndex < levelRequiredForTeamSlots.Length )
			return teamSlotsList[teamSlotIndex].GetSoftCurrencyPrice();
		return 0;
	}
	public int GetHardCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		List<InventoryItem> teamSlotsList = ItemDatabase.Instance.GetTeamSlotsList();
		if( teamSlotIndex >= 0 && teamSlotIndex < levelRequiredForTeamSlots.Length )
			return teamSlotsList[teamSlotIndex].GetHardCurrencyPrice();
		return 0;
	}
	public int GetTrainingSlotRewardForLevel(int level)
	{
		uint trainingSlotsNum = 0;
		// Tries the keys TrainingSlots_1 to TrainingSlots_5 and keeps the first nonzero value; a
		// missing key leaves zero, so the next key is tried. It reads the LevelStaticData held by
		// GameDataManager rather than this instance.
		for(int i = 1; i <= 5; ++i)
		{
			if(trainingSlotsNum == 0)
			{
				GameDataManager.Instance.LevelStaticData.RewardsForLevels[level - 1].TryGetValue("TrainingSlots_" + i, out trainingSlotsNum);
			}
		}
		return (int)trainingSlotsNum;
	}
	public int GetTeamSlotRewardForLevel(int level)
	{
		uint teamSlotsNum = 0;
		for(int i = 1; i <= 5; ++i)
		{
			if(teamSlotsNum == 0)
			{
				// Same search over TeamSlot_1 to TeamSlot_5, again on the instance held by
				// GameDataManager.
				GameDataManager.Instance.LevelStaticData.RewardsForLevels[level - 1].TryGetValue("TeamSlot_" + i, out teamSlotsNum);
			}
		}
		return (int)teamSlotsNum;
	}
	public int GetHardCurrencyRewardForLevel(int level)
	{
		uint hardCurrency = 0;
		// level is 1-based; a level with no C_HARD entry gives 0.
		RewardsForLevels[level - 1].TryGetValue("C_HARD", out hardCurrency);
		return (int)hardCurrency;
	}
}
