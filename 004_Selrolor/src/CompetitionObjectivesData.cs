/*
 * Tracks a competition's five-tier objective progress: counters for each tier fed from race
 * results, achieved and claimed flags for each tier, and a set of bike-part rewards picked for the
 * next claim. UpdateObjectives adds one race's results to the current tier's counters, re-checks
 * every objective built by GetCurrentObjectives against the static targets, and picks rewards once
 * a claim becomes possible. Claim grants currency, parts and experience through chained
 * asynchronous callbacks. Only after the experience grant does it mark the tier claimed and move
 * to the next tier or to AllDone. State round-trips through keyed dictionaries, either as nested
 * objects or as a MiniJSON string, and loading also accepts an older set of longer key names.
 * CurrentStarToAchieve is 1-based, and the target tables and counters are read at that value minus
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FenvaLin.Player;
using Selrolor.FenvaLin;
using Selrolor.Belvinia.Entities;

/// <summary>
/// Holds one CompetitionStateData whose StaticData.ObjectivesStaticData supplies every target and
/// reward table; the flag arrays and counter lists here use indices 0..4 for tiers 1..5.
/// </summary>
public class CompetitionObjectivesData
{
    /// <summary>
    /// Number of tiers; sizes the flag arrays and counter lists and bounds CurrentStarToAchieve to
    /// 1..5.
    /// </summary>
    private const int OBJECTIVES_COUNT = 5;
    /// <summary>
    /// Cap on distinct bike-part rewards kept by ShortenBikePartsList.
    /// </summary>
    private const int MAX_SINGLE_OBJECTIVE_REWARD = 5;

    /// <summary>
    /// Short keys written by SaveToJsonInternal. Per-tier keys get the tier index appended, so
    /// SPRINT_POINTS_KEY for index 4 becomes "SP4", and reward keys get the list position, giving
    /// "R0", "R1" and so on.
    /// </summary>
    private const string CURRENT_STAR_TO_ACHIEVE_KEY = "Star";
    private const string ALL_DONE_KEY = "All";
    private const string IS_ACHIEVED_STAR = "Achv";
    private const string IS_CLAIMED_STAR = "Claim";
    private const string BE_TOP_1_KEY = "T1";
    private const string BE_TOP_X_KEY = "TX";
    private const string SPRINT_POINTS_KEY = "SP";
    private const string MOUNTAIN_POINTS_KEY = "MP";
    private const string BE_TOP_X_TIME_KEY = "TXT";
    private const string DEFEND_TIME_X_TIMES_KEY = "DTXT";
    private const string BE_TOP_X_SPRINT_KEY = "TXS";
    private const string DEFEND_SPRINT_X_TIMES_KEY = "DSX";
    private const string BE_TOP_X_MOUNTAIN_KEY = "TXM";
    private const string DEFEND_MOUNTAIN_X_TIMES_KEY = "DMXT";
    private const string SELECTED_BIKE_REWARD = "R";

    /// <summary>
    /// Longer keys used only as a fallback in LoadFromJsonInternal when the short key is absent;
    /// nothing in this class writes them.
    /// </summary>
    private const string OLD_CURRENT_STAR_TO_ACHIEVE_KEY = "CurrentStarToAchieve";
    private const string OLD_ALL_DONE_KEY = "AllDone";
    private const string OLD_IS_ACHIEVED_STAR = "IsAchieved_";
    private const string OLD_IS_CLAIMED_STAR = "IsClaimed_";
    private const string OLD_BE_TOP_1_KEY = "BeTop1_";
    private const string OLD_BE_TOP_X_KEY = "BeTopX_";
    private const string OLD_SPRINT_POINTS_KEY = "SprintPoints_";
    private const string OLD_MOUNTAIN_POINTS_KEY = "MountainPoints_";
    private const string OLD_BE_TOP_X_TIME_KEY = "BeTopXTime_";
    private const string OLD_DEFEND_TIME_X_TIMES_KEY = "DefendTimeXTimes_";
    private const string OLD_BE_TOP_X_SPRINT_KEY = "BeTopXSprint_";
    private const string OLD_DEFEND_SPRINT_X_TIMES_KEY = "DefendSprintXTimes_";
    private const string OLD_BE_TOP_X_MOUNTAIN_KEY = "BeTopXMountain_";
    private const string OLD_DEFEND_MOUNTAIN_X_TIMES_KEY = "DefendMountainXTimes_";
    private const string OLD_SELECTED_BIKE_REWARD = "SelectedBikeReward_";

    /// <summary>
    /// Source of the static objective tables and of SaveDynamicData, which is called after a
    /// successful claim; it must be set, with StaticData loaded, before any method that reads
    /// targets.
    /// </summary>
    public CompetitionStateData CompetitionReference;

    /// <summary>
    /// Number of tiers finished. With CurrentStarToAchieve at 3 it is 2; after the fifth tier is
    /// claimed, AllDone is true and it reports 5 while the star itself stays at 5.
    /// </summary>
    public int Performance { get { return AllDone ? OBJECTIVES_COUNT : CurrentStarToAchieve - 1; } }
    /// <summary>
    /// The 1-based tier currently being worked on. InitIfNeeded and loads without the key set it to
    /// 5, and Claim raises it by one per claimed tier, never past 5.
    /// </summary>
    public int CurrentStarToAchieve { get; private set; }
    public bool AllDone { get; private set; }
    /// <summary>
    /// Set by UpdateObjectives after counters change and cleared by InitIfNeeded; this class never
    /// reads it.
    /// </summary>
    public bool ShouldBeSaved { get; set; }

    /// <summary>
    /// Flags for each tier, at index tier - 1. Achieved is recomputed from the counters; claimed is
    /// set only inside the Claim success path.
    /// </summary>
    private bool[] IsObjectiveAchieved;
    private bool[] IsObjectiveRewardClaimed;
    /// <summary>
    /// Blocks a second Claim while the inventory and XP callbacks are pending. It is cleared on
    /// full success and on inventory failure, and it is not saved.
    /// </summary>
    private bool isNowClaiming = false;

    /// <summary>
    /// Every counter list is prefilled with five zeros by the constructor and changes only through
    /// UpdateObjectives or a load; saving omits zero values.
    /// </summary>
    private List<int> BeTop1AmountAchieved; //index - current star counter -1
    private List<int> BeTopXAmountAchieved; //index - current star counter -1
    private List<int> SprintPointsToGatherAchieved; //index - current star counter -1
    private List<int> MountainPointsToGatherAchieved; //index - current star counter -1
    private List<int> BeTopXTimeRankingAchieved; //index - current star counter -1
    private List<int> DefendTimeRankingJerseyXTimesAchieved; //index - current star counter -1
    private List<int> BeTopXSprintRankingAmountAchieved; //index - current star counter -1
    private List<int> DefendSprintRankingJerseyXTimesAchieved; //index - current star counter -1
    private List<int> BeTopXMountainRankingAmountAchieved; //index - current star counter -1
    private List<int> DefendMountainRankingJerseyXTimesAchieved; //index - current star counter -1

    /// <summary>
    /// Picked once, when a tier first becomes claimable. It is saved under "R" keys and merged into
    /// the items granted by Claim.
    /// </summary>
    public List<BikePartItemReward> SelectedBikeRewards = new List<BikePartItemReward>();

    /// <summary>
    /// Sizes the flag arrays and fills every counter list with five zeros, so any index 0..4 is
    /// valid even before a load.
    /// </summary>
    public CompetitionObjectivesData(CompetitionStateData _competitionReference)
    {
        CompetitionReference = _competitionReference;

        IsObjectiveAchieved = new bool[OBJECTIVES_COUNT];
        IsObjectiveRewardClaimed = new bool[OBJECTIVES_COUNT];

        BeTop1AmountAchieved = new List<int>();
        BeTopXAmountAchieved = new List<int>();
        SprintPointsToGatherAchieved = new List<int>();
        MountainPointsToGatherAchieved = new List<int>();
        BeTopXTimeRankingAchieved = new List<int>();
        DefendTimeRankingJerseyXTimesAchieved = new List<int>();
        BeTopXSprintRankingAmountAchieved = new List<int>();
        DefendSprintRankingJerseyXTimesAchieved = new List<int>();
        BeTopXMountainRankingAmountAchieved = new List<int>();
        DefendMountainRankingJerseyXTimesAchieved = new List<int>();

        int E01 = 0;
        for (int i = 0; i < OBJECTIVES_COUNT; i++)
        {
            BeTop1AmountAchieved.Add(E01);
            BeTopXAmountAchieved.Add(E01);
            SprintPointsToGatherAchieved.Add(E01);
            MountainPointsToGatherAchieved.Add(E01);
            BeTopXTimeRankingAchieved.Add(E01);
            DefendTimeRankingJerseyXTimesAchieved.Add(E01);
            BeTopXSprintRankingAmountAchieved.Add(E01);
            DefendSprintRankingJerseyXTimesAchieved.Add(E01);
            BeTopXMountainRankingAmountAchieved.Add(E01);
            DefendMountainRankingJerseyXTimesAchieved.Add(E01);
        }

        // Runs last and leaves the zeroed lists alone; it only sets the tier to 5 and clears
        // AllDone and ShouldBeSaved.
        InitIfNeeded();
    }

    /// <summary>
    /// Adds one race's results to the counters of the current tier only; other tiers are untouched.
    /// Every index here is CurrentStarToAchieve - 1 with no range check, so the tier must be within
    /// 1..5. Positions are ranks where 1 is first, so being within top X means position &lt;= table
    /// value.
    /// </summary>
    public void UpdateObjectives(int bestStageRanking, int sprintPointsGathered, int mountainPointsGathered, int currentBestOverallTimeRankingPosition, int currentBestOverallSprintRankingPosition, int currentBestOverallMountainRankingPosition, int previousBestOverallTimeRankingPosition, int previousBestOverallSprintRankingPosition, int previousBestOverallMountainRankingPosition, int finalBestTimeRankingPosition = Int32.MaxValue, int finalBestSprintRankingPosition = Int32.MaxValue, int finalBestMountainRankingPosition = Int32.MaxValue)
    {
        // A stage win also passes the top-X check below whenever the tier's BeTopX value is 1 or
        // more, so one race can raise both counters.
        if (bestStageRanking == 1)
        {
            BeTop1AmountAchieved[CurrentStarToAchieve - 1]++; //+ 1 in stage ranking for first place
        }

        // With BeTopX for the tier at 10, a best stage rank of 7 adds one and a rank of 11 adds
        // nothing.
        if (bestStageRanking <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopX[CurrentStarToAchieve - 1])
        {
            BeTopXAmountAchieved[CurrentStarToAchieve - 1]++;
        }

        // Points accumulate as sums, not as counts of races.
        SprintPointsToGatherAchieved[CurrentStarToAchieve - 1] += sprintPointsGathered;
        MountainPointsToGatherAchieved[CurrentStarToAchieve - 1] += mountainPointsGathered;

        // Compared with the final position, which defaults to Int32.MaxValue, so this counter
        // grows only when a caller passes a final time position. The sprint and mountain checks
        // below use the current overall position instead.
        if (finalBestTimeRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXTimeRanking[CurrentStarToAchieve - 1])
        {
            BeTopXTimeRankingAchieved[CurrentStarToAchieve - 1]++;
        }

        // A defence counts only when the rider led the time ranking both before and after this
        // stage; gaining or losing the lead adds nothing.
        if (previousBestOverallTimeRankingPosition == 1 && currentBestOverallTimeRankingPosition == 1) //defend after last stage too
        {
            DefendTimeRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
        }

        // Counted on every update where the current sprint position is within the tier's limit.
        // With a limit of 5, holding 3rd over four updates adds 4.
        if (currentBestOverallSprintRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRanking[CurrentStarToAchieve - 1])
        {
            BeTopXSprintRankingAmountAchieved[CurrentStarToAchieve - 1]++;
        }

        // Uses the same rule of leading both before and after the stage as the time jersey,
        // applied to the sprint ranking.
        if (previousBestOverallSprintRankingPosition == 1 && currentBestOverallSprintRankingPosition == 1) //defend after last stage too
        {
            DefendSprintRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
        }

        // Uses the same per-update top-X rule as the sprint ranking, applied to the mountain
        // ranking with the tier's mountain limit.
        if (currentBestOverallMountainRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRanking[CurrentStarToAchieve - 1])
        {
            BeTopXMountainRankingAmountAchieved[CurrentStarToAchieve - 1]++;
        }

        if (previousBestOverallMountainRankingPosition == 1 && currentBestOverallMountainRankingPosition == 1) //defend after last stage too
        {
            DefendMountainRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
        }

        // Refreshes the current tier's achieved flag from the new counters before the claimable
        // check below.
        UpdateCurrentObjectivesStateIfAchieved();

        // Rewards are picked only while the selection is empty, so later updates keep an existing
        // pick. The pick uses the last tier's config and count (index OBJECTIVES_COUNT - 1)
        // whatever the current tier is, and is then cut to five distinct labels.
        if (IsThereAnythingToClaim() && SelectedBikeRewards.Count <= 0)
        {
            SelectedBikeRewards = BikeManager.RandomizeBikePartRewards(CompetitionReference.StaticData.ObjectivesStaticData.RewardBikeConfig[OBJECTIVES_COUNT - 1], CompetitionReference.StaticData.ObjectivesStaticData.RewardBikeCount[OBJECTIVES_COUNT - 1]);
            SelectedBikeRewards = ShortenBikePartsList(SelectedBikeRewards);
        }

        // Set on every call, even when no counter changed.
        ShouldBeSaved = true;
    }

    /// <summary>
    /// Builds a new list holding the first item for each Item.label, in input order, and stops once
    /// five are kept. Labels A, A, B, C, D, E, F give A, B, C, D, E. Null in gives null out, and an
    /// empty list gives an empty list.
    /// </summary>
    public static List<BikePartItemReward> ShortenBikePartsList(List<BikePartItemReward> list)
    {
        if (list != null)
        {
            var split = new List<BikePartItemReward>();
            for (int i = 0; i < list.Count; i++)
            {
                if (split.Find(r => r.Item.label.Equals(list[i].Item.label)) == null)
                {
                    split.Add(list[i]);
                }
                // Checked after each add, so the loop ends as soon as the fifth distinct label is
                // stored.
                if (split.Count >= MAX_SINGLE_OBJECTIVE_REWARD)
                {
                    break;
                }
            }
            return split;
        }
        return null;
    }

    /// <summary>
    /// Sets the current tier's flag to true only if each listed objective has CurrentValue &gt;=
    /// TargetValue. A tier whose target tables are all zero lists nothing and counts as achieved at
    /// once. The flag is overwritten each time, so it can also go back to false.
    /// </summary>
    void UpdateCurrentObjectivesStateIfAchieved()
    {
        bool newState = true;
        List<CompetitionObjectivesSingleData> currentObjective = GetCurrentObjectives();
        for (int i = 0; i < currentObjective.Count; i++)
        {
            CompetitionObjectivesSingleData objective = currentObjective[i];
            if (objective.CurrentValue < objective.TargetValue)
            {
                newState = false;
            }
        }
        IsObjectiveAchieved[CurrentStarToAchieve - 1] = newState;
    }

    /// <summary>
    /// Refreshes the achieved flag first, so counters changed by a load are taken into account;
    /// true means the current tier is achieved and not yet claimed.
    /// </summary>
    public bool IsThereAnythingToClaim()
    {
        UpdateCurrentObjectivesStateIfAchieved();
        return IsObjectiveAchieved[CurrentStarToAchieve - 1] && !IsObjectiveRewardClaimed[CurrentStarToAchieve - 1];
    }

    /// <summary>
    /// Grants the current tier's reward in a chain: an inventory add, then an XP grant, and only
    /// inside the XP callback does it mark the tier claimed and advance. It returns without effect
    /// if a claim is pending or the tier is not claimable. The callback runs only after the full
    /// chain succeeds, never on inventory failure.
    /// </summary>
    public void Claim(Action callback)
    {
        if (isNowClaiming)
            return;

        if (IsObjectiveAchieved[CurrentStarToAchieve - 1] && !IsObjectiveRewardClaimed[CurrentStarToAchieve - 1])
        {
            isNowClaiming = true;
            // The popup is hidden in both inventory callbacks, before the XP grant finishes.
            Helpers.ShowWaitingPopup(true);

            // Soft-currency amount for the current tier; the uint cast below expects a
            // non-negative table value.
            int newSoftValue = CompetitionReference.StaticData.ObjectivesStaticData.RewardSoftCurrency[CurrentStarToAchieve - 1];
            Selrolor.Belvinia.Entities.ItemsCollection items = new ItemsCollection();
            items.Add("C_SOFT", (uint)newSoftValue);
            // Parsed bike parts go into the same collection, so currency and parts are sent in one
            // AddItems request.
            if (SelectedBikeRewards != null && SelectedBikeRewards.Count > 0)
            {
                items = BikeManager.ParseBikeRewardsToItemsCollection(SelectedBikeRewards, items);
            }
            // Code after this call, including the analytics below, runs whether AddItems later
            // succeeds or fails.
            Singleton<PlayerInventory>.Instance.AddItems(items, (success) =>
            {
                // The tier index is read when this callback runs; isNowClaiming keeps another
                // Claim from moving the tier in between.
                int newPXValue = CompetitionReference.StaticData.ObjectivesStaticData.RewardPlayerExperience[CurrentStarToAchieve - 1];

                Helpers.ShowWaitingPopup(false);

                Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(newPXValue, () =>
                {
                    // Claiming tier 4 moves to 5; claiming tier 5 leaves the star at 5 and sets
                    // AllDone, so the index stays in range.
                    IsObjectiveRewardClaimed[CurrentStarToAchieve - 1] = true;
                    if (CurrentStarToAchieve < OBJECTIVES_COUNT)
                    {
                        CurrentStarToAchieve++;
                    } else
                    {
                        AllDone = true;
                    }

                    isNowClaiming = false;
                    // Saved through the competition state right after advancing, so a later load
                    // sees the new tier.
                    CompetitionReference.SaveDynamicData();

                    if (callback != null)
                    {
                        callback();
                    }
                });

                // Sent once GrantXP returns, which may be before its completion callback runs.
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "XP", newPXValue, "Reward", "CareerObjectivesReward");
            }, (ex) =>
            {
                // On inventory failure nothing is marked claimed and the tier stays, so Claim can
                // be called again.
                isNowClaiming = false;
                Helpers.ShowWaitingPopup(false);
                Debug.LogError("CompetitionObjectivesData::Claim - giving currency error: " + ex);
            });

            // The currency name is sent with its underscore removed, as CSOFT.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "C_SOFT".Replace("_", String.Empty), newSoftValue, "Reward", "CareerObjectivesReward");

            // For each selected part, reports the player's current inventory count of that type at
            // that level, under an event name built from the type and level.
            for (int i = 0; i < SelectedBikeRewards.Count; i++)
            {
                int newLevel = SelectedBikeRewards[i].Item.Level;
                int amount = Singleton<PlayerInventory>.Instance.GetAmountOfBikeParts(SelectedBikeRewards[i].Item.Type, newLevel);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + SelectedBikeRewards[i].Item.Type.ToString() + newLevel, amount);
            }
        }
    }

    /// <summary>
    /// Nested form: each reward entry is the dictionary from that reward's SaveToJsonObject.
    /// </summary>
    public Dictionary<string, System.Object> SaveToJsonObject()
    {
        return SaveToJsonInternal(true);
    }

    /// <summary>
    /// String form: the whole dictionary is MiniJSON-encoded, and each reward entry is already a
    /// JSON string, so rewards end up as strings inside the string.
    /// </summary>
    public string SaveToJson()
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false)));
    }

    /// <summary>
    /// The tier is always written, and AllDone only when true. Flags and counters are written only
    /// when true or above zero, so the load defaults of false and 0 rebuild the omitted values.
    /// Values are stored as strings such as "True" and "3", matching the string casts on load.
    /// </summary>
    Dictionary<string, System.Object> SaveToJsonInternal(bool asObject)
    {
        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();

        data.Add(CURRENT_STAR_TO_ACHIEVE_KEY, CurrentStarToAchieve);

        if (AllDone)
            data.Add(ALL_DONE_KEY, AllDone);

        // Starts at OBJECTIVES_COUNT - 1, so the loop runs once, for index 4, and only the fifth
        // tier's flags and counters are written, as keys like "Achv4", "T14" and "SP4".
        for (int i = OBJECTIVES_COUNT - 1; i < OBJECTIVES_COUNT; i++)
        {
            if (i < IsObjectiveAchieved.Length && IsObjectiveAchieved[i])
            {
                data.Add(IS_ACHIEVED_STAR + i.ToString(), IsObjectiveAchieved[i].ToString());
            }

            if (i < IsObjectiveRewardClaimed.Length && IsObjectiveRewardClaimed[i])
            {
                data.Add(IS_CLAIMED_STAR + i.ToString(), IsObjectiveRewardClaimed[i].ToString());
            }

            if (i < BeTop1AmountAchieved.Count && BeTop1AmountAchieved[i] > 0)
            {
                data.Add(BE_TOP_1_KEY + i.ToString(), BeTop1AmountAchieved[i].ToString());
            }

            if (i < BeTopXAmountAchieved.Count && BeTopXAmountAchieved[i] > 0)
            {
                data.Add(BE_TOP_X_KEY + i.ToString(), BeTopXAmountAchieved[i].ToString());
            }

            if (i < SprintPointsToGatherAchieved.Count && SprintPointsToGatherAchieved[i] > 0)
            {
                data.Add(SPRINT_POINTS_KEY + i.ToString(), SprintPointsToGatherAchieved[i].ToString());
            }

            if (i < MountainPointsToGatherAchieved.Count && MountainPointsToGatherAchieved[i] > 0)
            {
                data.Add(MOUNTAIN_POINTS_KEY + i.ToString(), MountainPointsToGatherAchieved[i].ToString());
            }

            if (i < BeTopXTimeRankingAchieved.Count && BeTopXTimeRankingAchieved[i] > 0)
            {
                data.Add(BE_TOP_X_TIME_KEY + i.ToString(), BeTopXTimeRankingAchieved[i].ToString());
            }

            if (i < DefendTimeRankingJerseyXTimesAchieved.Count && DefendTimeRankingJerseyXTimesAchieved[i] > 0)
            {
                data.Add(DEFEND_TIME_X_TIMES_KEY + i.ToString(), DefendTimeRankingJerseyXTimesAchieved[i].ToString());
            }

            if (i < BeTopXSprintRankingAmountAchieved.Count && BeTopXSprintRankingAmountAchieved[i] > 0)
            {
                data.Add(BE_TOP_X_SPRINT_KEY + i.ToString(), BeTopXSprintRankingAmountAchieved[i].ToString());
            }

            if (i < DefendSprintRankingJerseyXTimesAchieved.Count && DefendSprintRankingJerseyXTimesAchieved[i] > 0)
            {
                data.Add(DEFEND_SPRINT_X_TIMES_KEY + i.ToString(), DefendSprintRankingJerseyXTimesAchieved[i].ToString());
            }

            if (i < BeTopXMountainRankingAmountAchieved.Count && BeTopXMountainRankingAmountAchieved[i] > 0)
            {
                data.Add(BE_TOP_X_MOUNTAIN_KEY + i.ToString(), BeTopXMountainRankingAmountAchieved[i].ToString());
            }

            if (i < DefendMountainRankingJerseyXTimesAchieved.Count && DefendMountainRankingJerseyXTimesAchieved[i] > 0)
            {
                data.Add(DEFEND_MOUNTAIN_X_TIMES_KEY + i.ToString(), DefendMountainRankingJerseyXTimesAchieved[i].ToString());
            }
        }
        // Saving also replaces SelectedBikeRewards with the shortened copy before writing it.
        SelectedBikeRewards = CompetitionObjectivesData.ShortenBikePartsList(SelectedBikeRewards);
        // Reward keys use consecutive positions from 0; the load loop relies on this because it
        // stops at the first missing position.
        for (int i = 0; i < SelectedBikeRewards.Count; i++)
        {
            if (asObject)
            {
                data.Add(SELECTED_BIKE_REWARD + i.ToString(), SelectedBikeRewards[i].SaveToJsonObject());
            }
            else
            {
                data.Add(SELECTED_BIKE_REWARD + i.ToString(), SelectedBikeRewards[i].SaveToJson());
            }
        }

        return data;
    }

    /// <summary>
    /// A null string, or a decode that yields null, leaves the state unchanged; the decoded root is
    /// cast to Hashtable.
    /// </summary>
    public void LoadFromJson(string json)
    {
        if (json != null)
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
            if (data != null)
            {
                LoadFromJsonInternal(data);
            }
        }
    }

    /// <summary>
    /// Only a Dictionary&lt;string, object&gt; is accepted; any other type is ignored without
    /// error.
    /// </summary>
    public void LoadFromJsonObject(System.Object json)
    {
        if (json != null && json is Dictionary<string, System.Object>)
        {
            Dictionary<string, System.Object> data = json as Dictionary<string, System.Object>;
            LoadFromJsonInternal(new Hashtable(data));
        }
    }

    /// <summary>
    /// Resets the tier, AllDone and ShouldBeSaved through InitIfNeeded. For each value it then
    /// prefers the short key, falls back to the old long key and otherwise uses a default. A value
    /// that is present but does not parse makes the Parse call throw.
    /// </summary>
    void LoadFromJsonInternal(Hashtable data)
    {
        InitIfNeeded();

        if (data != null)
        {
            if (data.ContainsKey(CURRENT_STAR_TO_ACHIEVE_KEY))
            {
                // Parsing through ToString accepts either a number from the decoder or a string;
                // the old key is cast to string, so it needs a string value.
                CurrentStarToAchieve = int.Parse(data[CURRENT_STAR_TO_ACHIEVE_KEY].ToString());
            }
            else if (data.ContainsKey(OLD_CURRENT_STAR_TO_ACHIEVE_KEY))
            {
                CurrentStarToAchieve = int.Parse((string)data[OLD_CURRENT_STAR_TO_ACHIEVE_KEY]);
            }
            else
            {
                CurrentStarToAchieve = OBJECTIVES_COUNT; //higher limit is added to CurrentStarToAchieve so setting it to the highest as the current level is the best possible way to go
            }

            // Uses the same order of short key, then old key; saves omit AllDone when it is false,
            // so a missing key means false.
            if (data.ContainsKey(ALL_DONE_KEY))
            {
                AllDone = bool.Parse(data[ALL_DONE_KEY].ToString());
            }
            else if (data.ContainsKey(OLD_ALL_DONE_KEY))
            {
                AllDone = bool.Parse((string)data[OLD_ALL_DONE_KEY]);
            }
            else
            {
                AllDone = false;
            }

            // Like the save loop, this runs only for index 4; other indices keep whatever this
            // instance already held.
            for (int i = OBJECTIVES_COUNT - 1; i < OBJECTIVES_COUNT; i++)
            {
                // Values are cast to string before bool.Parse or int.Parse, matching how
                // SaveToJsonInternal writes them.
                if (i < IsObjectiveAchieved.Length && data.ContainsKey(IS_ACHIEVED_STAR + i.ToString()))
                {
                    IsObjectiveAchieved[i] = bool.Parse((string)data[IS_ACHIEVED_STAR + i.ToString()]);
                }
                else if (i < IsObjectiveAchieved.Length && data.ContainsKey(OLD_IS_ACHIEVED_STAR + i.ToString()))
                {
                    IsObjectiveAchieved[i] = bool.Parse((string)data[OLD_IS_ACHIEVED_STAR + i.ToString()]);
                }
                else
                {
                    // A missing key resets the value to false here, or to 0 for the counters
                    // below, matching the saver, which omits those values.
                    IsObjectiveAchieved[i] = false;
                }

                if (i < IsObjectiveRewardClaimed.Length && data.ContainsKey(IS_CLAIMED_STAR + i.ToString()))
                {
                    IsObjectiveRewardClaimed[i] = bool.Parse((string)data[IS_CLAIMED_STAR + i.ToString()]);
                }
                else if (i < IsObjectiveRewardClaimed.Length && data.ContainsKey(OLD_IS_CLAIMED_STAR + i.ToString()))
                {
                    IsObjectiveRewardClaimed[i] = bool.Parse((string)data[OLD_IS_CLAIMED_STAR + i.ToString()]);
                }
                else
                {
                    IsObjectiveRewardClaimed[i] = false;
                }

                if (i < BeTop1AmountAchieved.Count && data.ContainsKey(BE_TOP_1_KEY + i.ToString()))
                {
                    BeTop1AmountAchieved[i] = int.Parse((string)data[BE_TOP_1_KEY + i.ToString()]);
                }
                else if (i < BeTop1AmountAchieved.Count && data.ContainsKey(OLD_BE_TOP_1_KEY + i.ToString()))
                {
                    BeTop1AmountAchieved[i] = int.Parse((string)data[OLD_BE_TOP_1_KEY + i.ToString()]);
                }
                else
                {
                    BeTop1AmountAchieved[i] = 0;
                }

                if (i < BeTopXAmountAchieved.Count && data.ContainsKey(BE_TOP_X_KEY + i.ToString()))
                {
                    BeTopXAmountAchieved[i] = int.Parse((string)data[BE_TOP_X_KEY + i.ToString()]);
                }
                else if (i < BeTopXAmountAchieved.Count && data.ContainsKey(OLD_BE_TOP_X_KEY + i.ToString()))
                {
                    BeTopXAmountAchieved[i] = int.Parse((string)data[OLD_BE_TOP_X_KEY + i.ToString()]);
                }
                else
                {
                    BeTopXAmountAchieved[i] = 0;
                }

                if (i < SprintPointsToGatherAchieved.Count && data.ContainsKey(SPRINT_POINTS_KEY + i.ToString()))
                {
                    SprintPointsToGatherAchieved[i] = int.Parse((string)data[SPRINT_POINTS_KEY + i.ToString()]);
                }
                else if (i < SprintPointsToGatherAchieved.Count && data.ContainsKey(OLD_SPRINT_POINTS_KEY + i.ToString()))
                {
                    SprintPointsToGatherAchieved[i] = int.Parse((string)data[OLD_SPRINT_POINTS_KEY + i.ToString()]);
                }
                else
                {
                    SprintPointsToGatherAchieved[i] = 0;
                }

                if (i < MountainPointsToGatherAchieved.Count && data.ContainsKey(MOUNTAIN_POINTS_KEY + i.ToString()))
                {
                    MountainPointsToGatherAchieved[i] = int.Parse((string)data[MOUNTAIN_POINTS_KEY + i.ToString()]);
                }
                else if (i < MountainPointsToGatherAchieved.Count && data.ContainsKey(OLD_MOUNTAIN_POINTS_KEY + i.ToString()))
                {
                    MountainPointsToGatherAchieved[i] = int.Parse((string)data[OLD_MOUNTAIN_POINTS_KEY + i.ToString()]);
                }
                else
                {
                    MountainPointsToGatherAchieved[i] = 0;
                }


                if (i < BeTopXTimeRankingAchieved.Count && data.ContainsKey(BE_TOP_X_TIME_KEY + i.ToString()))
                {
                    BeTopXTimeRankingAchieved[i] = int.Parse((string)data[BE_TOP_X_TIME_KEY + i.ToString()]);
                }
                else if (i < BeTopXTimeRankingAchieved.Count && data.ContainsKey(OLD_BE_TOP_X_TIME_KEY + i.ToString()))
                {
                    BeTopXTimeRankingAchieved[i] = int.Parse((string)data[OLD_BE_TOP_X_TIME_KEY + i.ToString()]);
                }
                else
                {
                    BeTopXTimeRankingAchieved[i] = 0;
                }

                if (i < DefendTimeRankingJerseyXTimesAchieved.Count && data.ContainsKey(DEFEND_TIME_X_TIMES_KEY + i.ToString()))
                {
                    DefendTimeRankingJerseyXTimesAchieved[i] = int.Parse((string)data[DEFEND_TIME_X_TIMES_KEY + i.ToString()]);
                }
                else if (i < DefendTimeRankingJerseyXTimesAchieved.Count && data.ContainsKey(OLD_DEFEND_TIME_X_TIMES_KEY + i.ToString()))
                {
                    DefendTimeRankingJerseyXTimesAchieved[i] = int.Parse((string)data[OLD_DEFEND_TIME_X_TIMES_KEY + i.ToString()]);
                }
                else
                {
                    DefendTimeRankingJerseyXTimesAchieved[i] = 0;
                }

                if (i < BeTopXSprintRankingAmountAchieved.Count && data.ContainsKey(BE_TOP_X_SPRINT_KEY + i.ToString()))
                {
                    BeTopXSprintRankingAmountAchieved[i] = int.Parse((string)data[BE_TOP_X_SPRINT_KEY + i.ToString()]);
                }
                else if (i < BeTopXSprintRankingAmountAchieved.Count && data.ContainsKey(OLD_BE_TOP_X_SPRINT_KEY + i.ToString()))
                {
                    BeTopXSprintRankingAmountAchieved[i] = int.Parse((string)data[OLD_BE_TOP_X_SPRINT_KEY + i.ToString()]);
                }
                else
                {
                    BeTopXSprintRankingAmountAchieved[i] = 0;
                }

                if (i < DefendSprintRankingJerseyXTimesAchieved.Count && data.ContainsKey(DEFEND_SPRINT_X_TIMES_KEY + i.ToString()))
                {
                    DefendSprintRankingJerseyXTimesAchieved[i] = int.Parse((string)data[DEFEND_SPRINT_X_TIMES_KEY + i.ToString()]);
                }
                else if (i < DefendSprintRankingJerseyXTimesAchieved.Count && data.ContainsKey(OLD_DEFEND_SPRINT_X_TIMES_KEY + i.ToString()))
                {
                    DefendSprintRankingJerseyXTimesAchieved[i] = int.Parse((string)data[OLD_DEFEND_SPRINT_X_TIMES_KEY + i.ToString()]);
                }
                else
                {
                    DefendSprintRankingJerseyXTimesAchieved[i] = 0;
                }

                if (i < BeTopXMountainRankingAmountAchieved.Count && data.ContainsKey(BE_TOP_X_MOUNTAIN_KEY + i.ToString()))
                {
                    BeTopXMountainRankingAmountAchieved[i] = int.Parse((string)data[BE_TOP_X_MOUNTAIN_KEY + i.ToString()]);
                }
                else if (i < BeTopXMountainRankingAmountAchieved.Count && data.ContainsKey(OLD_BE_TOP_X_MOUNTAIN_KEY + i.ToString()))
                {
                    BeTopXMountainRankingAmountAchieved[i] = int.Parse((string)data[OLD_BE_TOP_X_MOUNTAIN_KEY + i.ToString()]);
                }
                else
                {
                    BeTopXMountainRankingAmountAchieved[i] = 0;
                }

                if (i < DefendMountainRankingJerseyXTimesAchieved.Count && data.ContainsKey(DEFEND_MOUNTAIN_X_TIMES_KEY + i.ToString()))
                {
                    DefendMountainRankingJerseyXTimesAchieved[i] = int.Parse((string)data[DEFEND_MOUNTAIN_X_TIMES_KEY + i.ToString()]);
                }
                else if (i < DefendMountainRankingJerseyXTimesAchieved.Count && data.ContainsKey(OLD_DEFEND_MOUNTAIN_X_TIMES_KEY + i.ToString()))
                {
                    DefendMountainRankingJerseyXTimesAchieved[i] = int.Parse((string)data[OLD_DEFEND_MOUNTAIN_X_TIMES_KEY + i.ToString()]);
                }
                else
                {
                    DefendMountainRankingJerseyXTimesAchieved[i] = 0;
                }
            }
            // Cleared first, so a load replaces the selection instead of appending to it.
            SelectedBikeRewards.Clear();
            // Reads R0, R1 and so on until the first position where neither the short key nor the
            // old key exists, up to 1000 entries.
            for (int i = 0; i < 1000; i++)//I don't like while(true)
            {
                if (data.ContainsKey(SELECTED_BIKE_REWARD + i.ToString()) || data.ContainsKey(OLD_SELECTED_BIKE_REWARD + i.ToString()))
                {
                    if (data.ContainsKey(SELECTED_BIKE_REWARD + i.ToString()))
                    {
                        // A string value comes from the string save form; any other value is
                        // passed to the object constructor with true.
                        if (data[SELECTED_BIKE_REWARD + i.ToString()] is string)
                        {
                            SelectedBikeRewards.Add(new BikePartItemReward((string)data[SELECTED_BIKE_REWARD + i.ToString()]));
                        }
                        else
                        {
                            SelectedBikeRewards.Add(new BikePartItemReward(data[SELECTED_BIKE_REWARD + i.ToString()], true));
                        }
                    }
                    else if (data.ContainsKey(OLD_SELECTED_BIKE_REWARD + i.ToString()))
                    {
                        // Values under the old key are always cast to string.
                        SelectedBikeRewards.Add(new BikePartItemReward((string)data[OLD_SELECTED_BIKE_REWARD + i.ToString()]));
                    }
                }
                else
                {
                    break;
                }
            }
            // Cut to at most five distinct labels, the same as on save.
            SelectedBikeRewards = CompetitionObjectivesData.ShortenBikePartsList(SelectedBikeRewards);
        }
    }

    /// <summary>
    /// Resets on every call with no check: the tier to 5, AllDone to false and ShouldBeSaved to
    /// false. Flags, counters and rewards are left as they are.
    /// </summary>
    public void InitIfNeeded()
    {
        CurrentStarToAchieve = OBJECTIVES_COUNT; //higher limit is added to CurrentStarToAchieve so setting it to the highest as the current level is the best possible way to go
        AllDone = false;
        ShouldBeSaved = false;
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Builds a new list with one entry for each objective kind whose table value at the current
    /// tier is above zero, in a fixed order; kinds with zero are not required for that tier. For
    /// the three top-X kinds, TargetValue is the required count and TargetValueSpecial is the
    /// position limit. With BeTopX 10, BeTopXAmount 3 and a counter of 5, the entry is TargetValue
    /// 3, CurrentValue 3 and TargetValueSpecial 10.
    /// </summary>
    public List<CompetitionObjectivesSingleData> GetCurrentObjectives()
    {
        List<CompetitionObjectivesSingleData> result = new List<CompetitionObjectivesSingleData>();
        if (GetNextLevelBeTop1Amount() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.BE_TOP_1_STAGE_RANKING;
            obj.TargetValue = GetNextLevelBeTop1Amount();
            // Clamped, so a counter past the target shows as exactly the target.
            obj.CurrentValue = Mathf.Min(GetCurrentLevelBeTop1Amount(), obj.TargetValue);
            result.Add(obj);
        }

        // Gated by the position limit, not the amount; a limit with a zero amount gives an entry
        // with TargetValue 0, which counts as met.
        if (GetNextLevelBeTopX() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.BE_TOP_X_STAGE_RANKING;
            obj.TargetValue = GetNextLevelBeTopXAmount();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXAmount(), obj.TargetValue);
            obj.TargetValueSpecial = GetNextLevelBeTopX();
            result.Add(obj);
        }

        if (GetNextLevelSprintPointsToGather() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.SPRINT_POINTS;
            obj.TargetValue = GetNextLevelSprintPointsToGather();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelSprintPointsToGather(), obj.TargetValue);
            result.Add(obj);
        }

        if (GetNextLevelMountainPointsToGather() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.MOUNTAIN_POINTS;
            obj.TargetValue = GetNextLevelMountainPointsToGather();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelMountainPointsToGather(), obj.TargetValue);
            result.Add(obj);
        }

        if (GetNextLevelBeTopXTimeRanking() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.BE_TOP_X_TIME_RANKING;
            obj.TargetValue = GetNextLevelBeTopXTimeRanking();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXTimeRanking(), obj.TargetValue);
            result.Add(obj);
        }

        if (GetNextLevelDefendTimeRankingJerseyXTimes() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY;
            obj.TargetValue = GetNextLevelDefendTimeRankingJerseyXTimes();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelDefendTimeRankingJerseyXTimes(), obj.TargetValue);
            result.Add(obj);
        }

        if (GetNextLevelBeTopXSprintRanking() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.BE_TOP_X_SPRINT_RANKING;
            obj.TargetValue = GetNextLevelBeTopXSprintRankingAmount();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXSprintRankingAmount(), obj.TargetValue);
            obj.TargetValueSpecial = GetNextLevelBeTopXSprintRanking();
            result.Add(obj);
        }

        if (GetNextLevelDefendSprintRankingJerseyXTimes() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY;
            obj.TargetValue = GetNextLevelDefendSprintRankingJerseyXTimes();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelDefendSprintRankingJerseyXTimes(), obj.TargetValue);
            result.Add(obj);
        }

        if (GetNextLevelBeTopXMountainRanking() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING;
            obj.TargetValue = GetNextLevelBeTopXMountainRankingAmount();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXMountainRankingAmount(), obj.TargetValue);
            obj.TargetValueSpecial = GetNextLevelBeTopXMountainRanking();
            result.Add(obj);
        }

        if (GetNextLevelDefendMountainRankingJerseyXTimes() > 0)
        {
            CompetitionObjectivesSingleData obj = new CompetitionObjectivesSingleData();
            obj.Type = CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY;
            obj.TargetValue = GetNextLevelDefendMountainRankingJerseyXTimes();
            obj.CurrentValue = Mathf.Min(GetCurrentLevelDefendMountainRankingJerseyXTimes(), obj.TargetValue);
            result.Add(obj);
        }

        return result;
    }

    /// <summary>
    /// Each GetNextLevel getter returns the static table value for the current tier, or 0 when
    /// CurrentStarToAchieve is outside 1..5, so callers see no target instead of an index error.
    /// </summary>
    public int GetNextLevelBeTop1Amount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTop1Amount[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopX()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopX[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXAmount[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelSprintPointsToGather()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.SprintPointsToGather[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelMountainPointsToGather()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.MountainPointsToGather[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXTimeRanking()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXTimeRanking[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelDefendTimeRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.DefendTimeRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXSprintRanking()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRanking[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXSprintRankingAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRankingAmount[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelDefendSprintRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.DefendSprintRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXMountainRanking()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRanking[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelBeTopXMountainRankingAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRankingAmount[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelDefendMountainRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.DefendMountainRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
    }

    /// <summary>
    /// The reward getters follow the same rule; Claim reads the same tables directly, without the
    /// range check.
    /// </summary>
    public int GetNextLevelRewardSoftCurrency()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.RewardSoftCurrency[CurrentStarToAchieve - 1] : 0;
    }

    public int GetNextLevelRewardExperience()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? CompetitionReference.StaticData.ObjectivesStaticData.RewardPlayerExperience[CurrentStarToAchieve - 1] : 0;
    }


    /// <summary>
    /// Each GetCurrentLevel getter returns this instance's counter for the current tier under the
    /// same 1..5 rule; tier 2 reads index 1.
    /// </summary>
    public int GetCurrentLevelBeTop1Amount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? BeTop1AmountAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelBeTopXAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? BeTopXAmountAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelSprintPointsToGather()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? SprintPointsToGatherAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelMountainPointsToGather()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? MountainPointsToGatherAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelBeTopXTimeRanking()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? BeTopXTimeRankingAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelDefendTimeRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? DefendTimeRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelBeTopXSprintRankingAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? BeTopXSprintRankingAmountAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelDefendSprintRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? DefendSprintRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelBeTopXMountainRankingAmount()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? BeTopXMountainRankingAmountAchieved[CurrentStarToAchieve - 1] : 0;
    }

    public int GetCurrentLevelDefendMountainRankingJerseyXTimes()
    {
        return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= OBJECTIVES_COUNT ? DefendMountainRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
    }
}
