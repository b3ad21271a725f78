/*
 * Tracks the player's result against a stage's objectives: best stage rank, sprint points and
 * mountain points. It also holds the bike-part rewards drawn for those objectives. Claim grants
 * soft currency and bike parts, then XP, and only then marks the rewards claimed. The state is
 * saved as a compact JSON object with short keys, and loading accepts both the short keys and the
 * long field names.
 */
using Selrolor.Belvinia.Entities;
using Selrolor.StageBuilder;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using System;
using System.Collections.Generic;

public class EtapeObjectivesData
{
	public EtapeData EtapeDataReference;

	/// <summary>
	/// Zero means no rank has been recorded. IsAchieved only considers positive values.
	/// </summary>
	public int BeTopXRank;

	public int SprintPointsGathered;

	public int MountainPointsGathered;

	public bool RewardsClaimed;

	/// <summary>
	/// Set for the whole claim so that repeated Claim calls are ignored until the grant finishes or
	/// fails.
	/// </summary>
	private bool isNowClaiming;

	public List<BikePartItemReward> SelectedBikeRewards = new List<BikePartItemReward>();

	public EtapeObjectivesData(EtapeData etapeData)
	{
		EtapeDataReference = etapeData;

		Reset();
	}

	public void Reset()
	{
		BeTopXRank = 0;
		SprintPointsGathered = 0;
		MountainPointsGathered = 0;
		RewardsClaimed = false;
	}

	public void UpdateObjectives(int bestStageRank, int sprintPointsGathered, int mountainPointsGathered)
	{
		BeTopXRank = bestStageRank;
		SprintPointsGathered = sprintPointsGathered;
		MountainPointsGathered = mountainPointsGathered;

		// Each update replaces the previous draw with a new random one, which is then shortened
		// through CompetitionObjectivesData.ShortenBikePartsList.
		SelectedBikeRewards = BikeManager.RandomizeBikePartRewards(EtapeDataReference.StaticData.ObjectivesStaticData.RewardBikeConf, EtapeDataReference.StaticData.ObjectivesStaticData.RewardBikeCount);
		SelectedBikeRewards = CompetitionObjectivesData.ShortenBikePartsList(SelectedBikeRewards);
	}

	public bool IsAchieved()
	{
		// Meeting any one objective is enough, and objectives with a target of 0 are skipped.
		// Example: BeTopX 3 and BeTopXRank 2 returns true, while BeTopXRank 4 falls through to the
		// points checks.
		if (EtapeDataReference.StaticData.ObjectivesStaticData.BeTopX > 0)
		{
			if (BeTopXRank > 0)
			{
				if (EtapeDataReference.StaticData.ObjectivesStaticData.BeTopX >= BeTopXRank)
				{
					return true;
				}
			}
		}

		if (EtapeDataReference.StaticData.ObjectivesStaticData.MountainPointsToGather > 0)
		{
			if (EtapeDataReference.StaticData.ObjectivesStaticData.MountainPointsToGather <= MountainPointsGathered)
			{
				return true;
			}
		}

		if (EtapeDataReference.StaticData.ObjectivesStaticData.SprintPointsToGather > 0)
		{
			if (EtapeDataReference.StaticData.ObjectivesStaticData.SprintPointsToGather <= SprintPointsGathered)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsThereAnythingToClaim()
	{
		return IsAchieved() && !RewardsClaimed;
	}

	public void Claim(Action callback)
	{
		if (isNowClaiming)
		{
			return;
		}

		// Already-claimed rewards make this call do nothing, and callback is not invoked.
		if (!RewardsClaimed)
		{
			isNowClaiming = true;
			ItemsCollection itemsCollection = new ItemsCollection();
			itemsCollection.Add("C_SOFT", (uint)EtapeDataReference.StaticData.ObjectivesStaticData.RewardSoftCurrency);
			if (SelectedBikeRewards != null && SelectedBikeRewards.Count > 0)
			{
				itemsCollection = BikeManager.ParseBikeRewardsToItemsCollection(SelectedBikeRewards, itemsCollection);
			}
			Singleton<PlayerInventory>.Instance.AddItems(itemsCollection, delegate(bool success)
			{
				if (success)
				{
					// XP is granted only after the items succeed. RewardsClaimed is set in the XP
					// callback, so a failure in either step leaves the claim open.
					Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(EtapeDataReference.StaticData.ObjectivesStaticData.RewardPlayerExperience, delegate
					{
						RewardsClaimed = true;
						isNowClaiming = false;
						if (callback != null)
						{
							callback();
						}
					}, true);
					GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "XP", EtapeDataReference.StaticData.ObjectivesStaticData.RewardPlayerExperience, "Reward", "EtapeObjectivesReward");
				}
				else
				{
					// An unsuccessful result goes through the same handler as an inventory error,
					// so isNowClaiming is cleared and Claim can be called again.
					RewardsGivingError(new Exception("Reward items error"));
				}
			}, RewardsGivingError, null);
			// This event is sent right after the request, before the inventory result is known.
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), EtapeDataReference.StaticData.ObjectivesStaticData.RewardSoftCurrency, "Reward", "EtapeObjectivesReward");
		}
	}

	private void RewardsGivingError(Exception ex)
	{
		isNowClaiming = false;
		UnityEngine.Debug.LogError("EtapeObjectivesData::RewardsGivingError - ex: " + ((ex == null) ? "NULL" : ex.ToString()));
	}

	public Dictionary<string, object> SaveToJsonObject()
	{
		return SaveToJsonInternal(true);
	}

	public string SaveToJson()
	{
		return MiniJSON.JsonEncode(new System.Collections.Hashtable(SaveToJsonInternal(false)));
	}

	/// <summary>
	/// asObject decides whether each reward is nested as an object or as its JSON string. Zero
	/// counts and an unclaimed state are left out, and loading restores them to the same defaults.
	/// </summary>
	private Dictionary<string, object> SaveToJsonInternal(bool asObject)
	{
		var dict = new Dictionary<string, object>();

		if (BeTopXRank > 0)
		{
			dict.Add("T", BeTopXRank);
		}

		if (SprintPointsGathered > 0)
		{
			dict.Add("S", SprintPointsGathered);
		}

		if (MountainPointsGathered > 0)
		{
			dict.Add("M", MountainPointsGathered);
		}

		if (RewardsClaimed)
		{
			dict.Add("C", 1);
		}

		// Shortens the stored list itself, not just the saved copy, and at most four rewards are
		// written, as R0 to R3.
		SelectedBikeRewards = CompetitionObjectivesData.ShortenBikePartsList(SelectedBikeRewards);
		for (int i = 0; i < SelectedBikeRewards.Count && i < 4; i++)
		{
			if (asObject)
			{
				dict.Add("R" + i, SelectedBikeRewards[i].SaveToJsonObject());
			}
			else
			{
				dict.Add("R" + i, SelectedBikeRewards[i].SaveToJson());
			}
		}

		return dict;
	}

	public void LoadFromJson(string json)
	{
		if (json != null)
		{
			var data = (System.Collections.Hashtable)MiniJSON.JsonDecode(json);
			if (data != null)
			{
				LoadFromJsonInternal(data);
			}
		}
	}

	public void LoadFromJsonObject(object json)
	{
		if (json != null && json is Dictionary<string, object>)
		{
			var data = json as Dictionary<string, object>;
			LoadFromJsonInternal(new System.Collections.Hashtable(data));
		}
	}

	private void LoadFromJsonInternal(System.Collections.Hashtable data)
	{
		if (data != null)
		{
			if (data.ContainsKey("T"))
			{
				BeTopXRank = int.Parse(data["T"].ToString());
			}
			else if (data.ContainsKey("BeTopXRank"))
			{
				BeTopXRank = int.Parse((string)data["BeTopXRank"]);
			}
			else
			{
				BeTopXRank = 0;
			}

			if (data.ContainsKey("S"))
			{
				SprintPointsGathered = int.Parse(data["S"].ToString());
			}
			else if (data.ContainsKey("SprintPointsGathered"))
			{
				SprintPointsGathered = int.Parse((string)data["SprintPointsGathered"]);
			}
			else
			{
				SprintPointsGathered = 0;
			}

			if (data.ContainsKey("M"))
			{
				MountainPointsGathered = int.Parse(data["M"].ToString());
			}
			else if (data.ContainsKey("MountainPointsGathered"))
			{
				MountainPointsGathered = int.Parse((string)data["MountainPointsGathered"]);
			}
			else
			{
				MountainPointsGathered = 0;
			}

			if (data.ContainsKey("C"))
			{
				RewardsClaimed = int.Parse(data["C"].ToString()) == 1;
			}
			else if (data.ContainsKey("RewardsClaimed"))
			{
				RewardsClaimed = int.Parse((string)data["RewardsClaimed"]) == 1;
			}
			else
			{
				RewardsClaimed = false;
			}

			SelectedBikeRewards.Clear();
			// Reads entries at consecutive indices under either the R or the SelectedBikeReward_
			// key and stops at the first index that has neither. An R entry may be a JSON string
			// or a decoded object.
			for (int i = 0; i < 1000; i++)
			{
				if (data.ContainsKey("R" + i) || data.ContainsKey("SelectedBikeReward_" + i))
				{
					if (data.ContainsKey("R" + i))
					{
						if (data["R" + i] is string)
						{
							SelectedBikeRewards.Add(new BikePartItemReward((string)data["R" + i]));
						}
						else
						{
							SelectedBikeRewards.Add(new BikePartItemReward(data["R" + i], true));
						}
					}
					else if (data.ContainsKey("SelectedBikeReward_" + i))
					{
						SelectedBikeRewards.Add(new BikePartItemReward((string)data["SelectedBikeReward_" + i]));
					}
				}
				else
				{
					break;
				}
			}

			SelectedBikeRewards = CompetitionObjectivesData.ShortenBikePartsList(SelectedBikeRewards);
		}
	}
}
