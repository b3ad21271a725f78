/*
 * Holds one player's state for the current daily challenge: its static data, the started flag,
 * participation counts, claimed participation tiers and the bike-part rewards drawn for the
 * player's rank. SaveToJSON and LoadFromJSON persist this state, and loading looks the static data
 * up again by challenge ID. Leaderboard calls run in order: FetchCurrentLeaderboardsAndRanks first
 * stores the leaderboard and then the player's score entry in rank, and Rank, Score, the score
 * submits and the reward methods all read that stored entry. Reward claims go through
 * PlayerInventory.AddItems and report analytics events.
 */
using UnityEngine;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.StageBuilder;
using FenvaLin.Player;
using System;
using System.Collections;
using System.Collections.Generic;

public class DailyChallengeData
{
	/// <summary>
	/// Must be set, through Init or LoadFromJSON, before any method that reads it, such as
	/// CanLaunchStage and the reward methods.
	/// </summary>
	public DailyChallengeStaticData StaticData;

	public bool IsStarted { get; private set; }

	public int Participations { get; private set; }
	public int ParticipationRewardsClaimed { get; private set; }

	private string LEADERBOARD_NAME { get { return "LB_DAILY_CHALLENGE"; } }

    private Leaderboard leaderboard;
    /// <summary>
    /// The player's own leaderboard entry. It is set by the fetch and submit callbacks, and Rank
    /// and Score are derived from it.
    /// </summary>
    private Score rank;

    public int Rank { get { return MultiEventData.GetPlayerRank(rank); } }
    public int Score { get { return MultiEventData.GetPlayerScore(rank); } }

    /// <summary>
    /// Drawn once per challenge by SelectBikeRewards and saved under the keys SelectedBikeReward_0,
    /// _1 and so on, so the same parts are shown and granted after a reload.
    /// </summary>
    public List<Selrolor.FenvaLin.BikePartItemReward> SelectedBikeRewards = new List<Selrolor.FenvaLin.BikePartItemReward>();

	public DailyChallengeData()
	{
		IsStarted = false;
	}

	public void Init(DailyChallengeStaticData staticData)
	{
		// A null value is only logged and is still stored, so later calls that read StaticData
		// will fail.
		if (staticData == null)
		{
			Debug.LogError("Daily challenge static data is null! This should never be the case!");
		}

		StaticData = staticData;
		IsStarted = false;
		Participations = 0;
		ParticipationRewardsClaimed = 0;
	}

	public string SaveToJSON()
	{
		var hashtable = new Hashtable();

		// With no static data the result is an empty JSON object, and loading it leaves every
		// field unchanged.
		if (StaticData != null)
		{
			hashtable["ID"] = StaticData.ChallengeID;
			hashtable["IsStarted"] = IsStarted;
			hashtable["Participations"] = Participations;
			hashtable["ParticipationRewardsClaimed"] = ParticipationRewardsClaimed;

			for (int i = 0; i < SelectedBikeRewards.Count; i++)
			{
				hashtable["SelectedBikeReward_" + i] = SelectedBikeRewards[i].SaveToJson();
			}
		}

		return MiniJSON.JsonEncode(hashtable);
	}

	public void LoadFromJSON(string json)
	{
		if (json != null)
		{
			var hashtable = (Hashtable)MiniJSON.JsonDecode(json);
			if (hashtable == null)
				return;

			if (hashtable.ContainsKey("ID"))
			{
				string challengeId = hashtable["ID"].ToString();
				// If no static entry has the saved ID, Find returns null and StaticData becomes
				// null.
				StaticData = Singleton<GameDataManager>.Instance.DailyChallengesStaticDataList.Find(ev => ev.ChallengeID == challengeId);
			}

			if (hashtable.ContainsKey("IsStarted"))
			{
				IsStarted = bool.Parse(hashtable["IsStarted"].ToString());
			}

			if (hashtable.ContainsKey("Participations"))
			{
				Participations = int.Parse(hashtable["Participations"].ToString());
			}

			if (hashtable.ContainsKey("ParticipationRewardsClaimed"))
			{
				ParticipationRewardsClaimed = int.Parse(hashtable["ParticipationRewardsClaimed"].ToString());
			}

			// Rewards are read at consecutive indices and stop at the first missing index,
			// matching the order SaveToJSON writes them. The bound of 1000 caps the loop.
			SelectedBikeRewards.Clear();
			for (int i = 0; i < 1000; i++)
			{
				if (hashtable.ContainsKey("SelectedBikeReward_" + i))
				{
					SelectedBikeRewards.Add(new Selrolor.FenvaLin.BikePartItemReward((string)hashtable["SelectedBikeReward_" + i]));
				}
				else
				{
					break;
				}
			}
		}
	}

	public void StartChallenge()
	{
		IsStarted = true;
	}

	public void LaunchStage()
	{
		// Participations stops growing at MaxParticipations. For example, with a maximum of 3 a
		// fourth launch leaves the count at 3.
		if (CanLaunchStage())
		{
			Participations++;
		}
	}

    public bool CanLaunchStage()
    {
        return Participations < StaticData.MaxParticipations;
    }
	
	public void SubmitScores(int achievedScore)
	{
		if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
		{
			return;
        }

		// The submitted value adds to the stored score. A stored 120 plus an achievedScore of 30
		// sends 150, and the returned entry replaces rank.
		if (Score >= 0)
		{
            BelviniaLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, Score + achievedScore, Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id, score => { rank = score; }, null);
		}

    }

	public void SubmitZeroScores()
	{
		if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
		{
			return;
        }

		// Only submits when Score is negative, so a player who already has a non-negative score is
		// not reset to 0.
		if (Score < 0)
		{
            BelviniaLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, 0, Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id, score => { rank = score; }, null);
		}
    }

    public void GetScores(int limit, int offset, Action<List<Score>> callback)
    {
        // Returns without calling callback when no leaderboard has been fetched yet.
        if (leaderboard == null)
            return;

        List<string> fields = new List<string>();
        fields.Add("Nationality");
        fields.Add("Jersey");
        fields.Add("UniqueTeamName");
        fields.Add("FacebookId");

        BelviniaLeaderboardsRequests.GetLeaderboardScores(new ScoreFilteringParameters { LeaderboardId = leaderboard.Id, Limit = (uint)limit, Offset = (uint)offset, WithProfileData = fields }, callback, null);
    }

	public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
	{
		// The leaderboard name is built by BelviniaManager from the challenge's start and end
		// times and the base name.
		string leaderboardName = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_NAME);
		FetchLeaderboards(leaderboardName, () =>
		{
			if (callback != null)
			{
				callback();
			}
		}, errorCallback);
	}

	public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
	{
		// Ranks are fetched inside the leaderboard callback because GetScoreOfPlayer needs the
		// leaderboard that FetchLeaderboards stores. When the challenge is outdated, nothing is
		// fetched and callback runs at once.
		if (!Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
		{
			FetchCurrentLeaderboards(() =>
			{
				FetchCurrentLeaderboardsRanks(() =>
				{
					if (callback != null)
					{
						callback();
					}
				});
			}, errorCallback);
		}
		else
		{
			if (callback != null)
			{
				callback();
			}
		}
	}

	void FetchCurrentLeaderboards(Action callback, Action<Exception> errorCallback)
	{
		this.FetchLeaderboards(LEADERBOARD_NAME, callback, errorCallback);
	}

	void FetchLeaderboards(string leaderboardName, Action callback, Action<Exception> errorCallback)
	{
		BelviniaLeaderboardsRequests.GetLeaderboard(leaderboardName, lb =>
		{
			leaderboard = lb;
			if (callback != null)
			{
				callback();
			}
		}, ex =>
		{
			if (errorCallback != null)
			{
				errorCallback(ex);
			}
			if (callback != null)
			{
				callback();
			}
		});
	}

	public void FetchCurrentLeaderboardsRanks(Action callback)
	{
		// A failed request and a missing leaderboard both end here with null, so rank is cleared
		// and callback always runs.
		Action<Score> OnGetRank = score =>
		{
			rank = score;
			if (rank != null)
			{
				if (rank.Value != null)
				{
					if (rank.Value > 0)
					{
						CheckExploitPossibility((int)rank.Value);
					}
				}
			}

			if (callback != null)
			{
				callback();
			}
		};

		if (leaderboard != null)
		{
			BelviniaLeaderboardsRequests.GetScoreOfPlayer(leaderboard, Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id, OnGetRank, ex => { OnGetRank(null); });
		}
		else
		{
			OnGetRank(null);
		}
    }

	void CheckExploitPossibility(int points)
	{
		// The value read from the score entry caps Participations. With MaxParticipations 3 and a
		// value of 5, Participations becomes 3 and CanLaunchStage returns false.
		if (points >= StaticData.MaxParticipations)
		{
			Participations = StaticData.MaxParticipations;
		}
	}

	public bool IsThereAnythingToClaim()
	{
		// Calls GetRewards, so checking for rewards also draws the bike rewards if none were drawn
		// yet.
		var rewards = GetRewards(Rank);
		return rewards.Count > 0;
	}

	void ClaimJerseyRewards(int rank, Action<bool> callback)
	{
		ItemsCollection itemsCollection = GetRewards(rank);

		// Analytics cover only the rank rewards. The bike parts are merged into the collection
		// afterwards and are not logged here.
		if (itemsCollection.Count > 0)
		{
			foreach (KeyValuePair<string, uint> kv in itemsCollection)
			{
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, kv.Key.Replace("_", string.Empty), kv.Value, "Reward", "DailyChallengeMainReward");
			}
		}

		itemsCollection = Selrolor.FenvaLin.BikeManager.ParseBikeRewardsToItemsCollection(SelectedBikeRewards, itemsCollection);

		if (itemsCollection.Count > 0)
		{
			// callback gets the inventory result first. The quantity events for each selected bike
			// part are sent after it.
			Singleton<PlayerInventory>.Instance.AddItems(itemsCollection, (success) => {
				if (callback != null)
				{
					callback(success);
				}

				for (int i = 0; i < SelectedBikeRewards.Count; i++)
				{
					BikePartType bptype = SelectedBikeRewards[i].Item.Type;
					int itemLevel = SelectedBikeRewards[i].Item.Level;
					int current = Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(bptype, itemLevel);
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + bptype.ToString() + itemLevel, current);
				}
			}, null, null);
		}
		else
		{
			// With nothing to grant, callback receives false and the inventory is not touched.
			if (callback != null)
			{
				callback(false);
			}
		}

	}

	public ItemsCollection GetRewards(int rank)
	{
		ItemsCollection combinedItems = new ItemsCollection();

		// Only the rank's item reward goes into the returned collection. The bike parts stay in
		// SelectedBikeRewards, and ClaimJerseyRewards merges them in later.
		Helpers.AddItemsToItemCollection(ref combinedItems, StaticData.GetRewardForRank(rank));

		SelectBikeRewards(rank);
		return combinedItems;
	}

	void SelectBikeRewards(int rank)
	{
		// Draws only while the list is empty. Once rewards are chosen, later calls keep them even
		// if the rank changes.
		if (SelectedBikeRewards.Count <= 0)
		{
			var generatedBikePartItems = new List<FenvaLin.ResourcesManagement.BikePartItem>();
			var rewardFound = StaticData.GetRewardDataForRank(rank);
			if (rewardFound != null)
			{
				generatedBikePartItems.AddRange(Selrolor.FenvaLin.BikeManager.RandomizeBikePartRewardsNotUnique(rewardFound.bikeRewardsDataReference, rewardFound.bikeRewardsCountOverride));
			}

			// If the rank has no reward data, the list stays empty and the draw is tried again on
			// the next call.
			if (generatedBikePartItems != null && generatedBikePartItems.Count > 0)
			{
				SelectedBikeRewards = Selrolor.FenvaLin.BikeManager.GetUniqueBikeRewardsList(generatedBikePartItems);
			}
		}
	}

	public uint GetMyCurrencyReward(string rewardType)
	{
		// Makes sure bike rewards are drawn for the current rank before the currency amount of the
		// given type is read from that rank's reward.
		SelectBikeRewards(Rank);

		return MultiEventData.GetMyJerseyCurrencyReward(StaticData.GetRewardForRank(Rank), rewardType);
	}

	public void ClaimRewardsAndFinish(Action<bool> callback)
	{
		ClaimJerseyRewards(Rank, callback);
	}

	public void ClaimParticipationReward(Action callback)
	{
		int toClaimIndex = -1;
		// Tiers are counted from 1, and ParticipationRewardsClaimed is the number of tiers already
		// claimed. Example: tiers need 1, 3 and 5 participations, 1 is claimed and Participations
		// is 4. Tier 2 qualifies and tier 3 does not, so toClaimIndex is 2.
		for (int i = 1; i <= StaticData.ParticipationRewards.Length; i++)
		{
			if (i > ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[i - 1].participationsNeeded)
			{
				toClaimIndex = i;
			}
		}

		ItemsCollection reward = new ItemsCollection();

		// Adds every unclaimed tier up to toClaimIndex into one grant. When no tier qualifies,
		// toClaimIndex stays -1 and the collection stays empty.
		for (int i = 1; i <= toClaimIndex; i++)
		{
			if (i > ParticipationRewardsClaimed)
			{
				Helpers.AddItemsToItemCollection(ref reward, StaticData.ParticipationRewards[i - 1].reward);
			}
		}

		if (reward.Count > 0)
		{
			Singleton<PlayerInventory>.Instance.AddItems(reward, (success) => {
				// The claimed count moves forward only inside the inventory callback. callback is
				// passed to SaveMultiplayerStateData and is also invoked directly.
				ParticipationRewardsClaimed = toClaimIndex;
				Singleton<PlayerProfile>.Instance.SaveMultiplayerStateData(callback, true);
				if (callback != null)
				{
					callback();
				}
			}, null, null);

			foreach (KeyValuePair<string, uint> kv in reward)
			{
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, kv.Key.Replace("_", string.Empty), kv.Value, "Reward", "DailyChallengeParticipationReward");
			}
		}
	}

	public ParticipationReward GetParticipationRewardToClaim()
	{
		// Indexed from 0 here, so the condition i >= ParticipationRewardsClaimed picks the same
		// first unclaimed tier that ClaimParticipationReward counts from 1. Returns null when no
		// unclaimed tier has enough participations.
		for (int i = 0; i < StaticData.ParticipationRewards.Length; i++)
		{
			if (i >= ParticipationRewardsClaimed && Participations >= StaticData.ParticipationRewards[i].participationsNeeded)
			{
				return StaticData.ParticipationRewards[i];
			}
		}

		return null;
	}
}
