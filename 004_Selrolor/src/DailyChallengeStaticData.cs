/*
 * Describes one daily challenge and turns a finishing rank into a prize. Both lookups walk Rewards
 * in array order and take the first band where HighThreshold <= rank <= LowThreshold. They set
 * every reward key's amount to the multiplier times the player's current level.
 */
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using System;

public class DailyChallengeStaticData
{
    public string ChallengeID;
    public DateTime StartTime;
    public DateTime EndTime;
    public string ChallengeName;
    public CyclistAIObjectiveType OpponentStrategy;
    public JerseyType JerseyType;
    public int MaxParticipations;
    public ParticipationReward[] ParticipationRewards;
    public PrizeReward[] Rewards;

    /// <summary>
    /// Returns a new ItemsCollection, or null if no band matches. Only the keys of reward.reward
    /// are read. Example: multiplier 3 at player level 5 gives each key an amount of 15.
    /// </summary>
    public ItemsCollection GetRewardForRank(int rank)
    {
        foreach (PrizeReward reward in Rewards)
        {
            if (rank <= reward.LowThreshold && rank >= reward.HighThreshold)
            {
                ItemsCollection items = new ItemsCollection();
                foreach (var item in reward.reward)
                {
                    items.Add(item.Key, (uint)(reward.rewardMultiplierByXPLevel * Singleton<GameDataManager>.Instance.PlayerStateData.Level));
                }
                return items;
            }
        }
        return null;
    }

    public PrizeReward GetRewardDataForRank(int rank)
    {
        foreach (PrizeReward reward in Rewards)
        {
            if (rank <= reward.LowThreshold && rank >= reward.HighThreshold)
            {
                ItemsCollection items = new ItemsCollection();
                foreach (var item in reward.reward)
                {
                    items.Add(item.Key, (uint)(reward.rewardMultiplierByXPLevel * Singleton<GameDataManager>.Instance.PlayerStateData.Level));
                }
                // This assignment compiles inside foreach only if PrizeReward is a reference type,
                // so the stored Rewards entry itself now holds the scaled collection.
                reward.reward = items;
                return reward;
            }
        }
        return null;
    }
}
