/*
 * Holds a multi-event's configuration: participation milestones and three jersey prize tables,
 * each a list of rank bands. A rank matches a band when HighThreshold ≤ rank ≤ LowThreshold, and
 * the first matching band in the array wins. For a match, every reward key gets the amount
 * rewardMultiplierByXPLevel times the player's current level, and the stored amounts are ignored.
 * The Get…RewardForRank methods return a new collection, while the Get…RewardDataForRank methods
 * write that collection back into the shared PrizeReward and return it.
 */
using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

/// <summary>
/// Pairs a participation count with an item collection.
/// </summary>
public class ParticipationReward
{
	public int  participationsNeeded { get; private set; }
	public ItemsCollection   reward;
	
	public ParticipationReward(int _participations, ItemsCollection _reward)
	{
		participationsNeeded    = _participations;
        reward                  = _reward;
	}
    public UInt32   SoftCurrencyReward
    {
        get
        {
            // Scans for the key C_SOFT; returns 0 when reward is null or has no such key.
            UInt32 returnValue = 0;
            if(reward != null)
            { 
                // Find added soft currency reward:
                foreach(KeyValuePair<string, UInt32> rewardItem in reward)
                {
                    if(rewardItem.Key == "C_SOFT")
                    {
                        returnValue = rewardItem.Value;
                        break;
                    }
                }
            }
            return returnValue;
        }
    }
}

/// <summary>
/// One rank band of a prize table. The constructor takes the low threshold before the high one.
/// </summary>
public class PrizeReward
{
    public int HighThreshold { get; private set; }
    public int LowThreshold { get; private set; }
    public ItemsCollection reward;
    public Selrolor.FenvaLin.BikeRewardsConfigsStaticData  bikeRewardsDataReference;
    public int bikeRewardsCountOverride;
    /// <summary>
    /// Per-level factor: each reward key is granted this value times the player's level.
    /// </summary>
    public int rewardMultiplierByXPLevel;

    public PrizeReward(int _lowThreshold, int _highThreshold, ItemsCollection _reward, Selrolor.FenvaLin.BikeRewardsConfigsStaticData _bikeRewardsDataReference, int _bikeRewardsCountOverride, int _rewardMultiplierByXPLevel)
    {
        HighThreshold                   = _highThreshold;
        LowThreshold                    = _lowThreshold;
        reward                          = _reward;
        bikeRewardsDataReference        = _bikeRewardsDataReference;
        bikeRewardsCountOverride        = _bikeRewardsCountOverride;
        rewardMultiplierByXPLevel       = _rewardMultiplierByXPLevel;
    }
}

public class MultiEventStaticData
{
	
	public string                       EventID;
	public CompetitionType              Type;
	public string                       EventName;
	public string                       EventNameShort;
	public long                         StageEtapeId;
    public string                       StageImage;
	public int                          MaxStageParticipations;
	public DateTime                     StartTime;
	public DateTime                     EndTime;

	public ParticipationReward[]        ParticipationRewards; 

	public PrizeReward[]			 YellowJerseyRewards;
	public PrizeReward[]			 GreenJerseyRewards;
	public PrizeReward[]			 PolkaDotJerseyRewards;
	
    /// <summary>
    /// Returns the same value as MaxStageParticipations.
    /// </summary>
    public int  MaxtotalParticipations
	{
		get { return MaxStageParticipations; }
	}
	
	public ItemsCollection GetYellowJerseyRewardForRank(int rank, TournamentType type)
	{
		foreach(PrizeReward pr in YellowJerseyRewards)
		{
			// Example: a band with Low 10 and High 4 matches ranks 4..10, and a multiplier of 50
			// at level 3 gives 150 for every key. When no band matches, the method returns null.
			if(rank <= (int)pr.LowThreshold && rank >= (int)pr.HighThreshold)
			{
				var itemsCollection = new ItemsCollection();
				foreach (var keyValuePair in pr.reward)
				{
					itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
				}

				return itemsCollection;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Same band rule and level scaling as the yellow table, applied to GreenJerseyRewards.
	/// </summary>
	public ItemsCollection GetGreenJerseyRewardForRank(int rank, TournamentType type)
	{
		foreach(PrizeReward pr in GreenJerseyRewards)
		{
			if(rank <= pr.LowThreshold && rank >= pr.HighThreshold)
			{
				var itemsCollection = new ItemsCollection();
				foreach (var keyValuePair in pr.reward)
				{
					itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
				}

				return itemsCollection;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Same band rule and level scaling as the yellow table, applied to PolkaDotJerseyRewards.
	/// </summary>
	public ItemsCollection GetPolkaDotJerseyRewardForRank(int rank, TournamentType type)
	{
		foreach(PrizeReward pr in PolkaDotJerseyRewards)
		{
			if(rank <= pr.LowThreshold && rank >= pr.HighThreshold)
			{
				var itemsCollection = new ItemsCollection();
				foreach (var keyValuePair in pr.reward)
				{
					itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
				}
				
				return itemsCollection;
			}
		}
		return null;
	}

    // Reward by data

    public PrizeReward GetYellowJerseyRewardDataForRank(int rank, TournamentType type)
    {
        foreach(PrizeReward pr in YellowJerseyRewards)
        {
            if(rank <= pr.LowThreshold && rank >= pr.HighThreshold)
            {
                // Only the keys of pr.reward are read, so the stored amounts never affect the
                // result.
                var itemsCollection = new ItemsCollection();
                foreach(var keyValuePair in pr.reward)
                {
                    itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
                }

                // Overwrites the reward of the shared table entry. Because only keys are read,
                // later calls still yield the same keys with amounts for the level at that time.
                pr.reward = itemsCollection;
                return pr;
            }
        }
        return null;
    }

    public PrizeReward GetGreenJerseyRewardDataForRank(int rank, TournamentType type)
    {        
        foreach(PrizeReward pr in GreenJerseyRewards)
        {
            if(rank <= pr.LowThreshold && rank >= pr.HighThreshold)
            {
                var itemsCollection = new ItemsCollection();
                foreach (var keyValuePair in pr.reward)
                {
                    itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
                }
                
                // Writes the scaled collection back into the GreenJerseyRewards entry, as in the
                // yellow variant.
                pr.reward = itemsCollection;
                return pr;
            }
        }
        return null;
    }

    public PrizeReward GetPolkaDotJerseyRewardDataForRank(int rank, TournamentType type)
    {
        foreach(PrizeReward pr in PolkaDotJerseyRewards)
        {
            if(rank <= pr.LowThreshold && rank >= pr.HighThreshold)
            {
                var itemsCollection = new ItemsCollection();
                foreach(var keyValuePair in pr.reward)
                {
                    itemsCollection.Add(keyValuePair.Key, (uint)(pr.rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level));
                }
				
                // Writes the scaled collection back into the PolkaDotJerseyRewards entry, as in
                // the yellow variant.
                pr.reward = itemsCollection;
                return pr;
            }
        }
        return null;
    }
}
