/*
 * Tracks one player's progress in a multi-stage cycling event and links it to three jersey
 * leaderboards: yellow, green and polka-dot. Init or LoadFromJSON sets the tournament type and
 * static event data. FetchCurrentLeaderboardsAndRanks then resolves the three leaderboards and the
 * player's current Score on each. SubmitZeroScores and SubmitScores write totals back, and the
 * server's returned Score replaces the cached one. Stage participations, participation claims and
 * the randomly chosen bike-part rewards persist through SaveToJSON/LoadFromJSON. Jersey and
 * participation rewards are computed from the static data and added to the player inventory.
 */
using System;
using System.Collections;
using Selrolor.FenvaLin;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using Selrolor.Belvinia.Services;

public class MultiEventData
{
    /// <summary>
    /// Chooses the leaderboard base names below and, on load, which static event list is searched
    /// for the saved EventID.
    /// </summary>
    public TournamentType TournamentType;

    /// <summary>
    /// Read by CanLaunchStage, the reward lookups and CheckExploitPossibility without a null check,
    /// so it must be set before those run.
    /// </summary>
    public MultiEventStaticData StaticData;

    /// <summary>
    /// Set only by FetchLeaderboards, one per jersey, and left null when that lookup fails; the
    /// score and rank requests skip a null leaderboard.
    /// </summary>
    private Leaderboard YellowJerseyLeaderboard;
    private Leaderboard GreenJerseyLeaderboard;
    private Leaderboard PolkaDotJerseyLeaderboard;

    private static Leaderboard ChancesToWinCyclistTimeRankingLeaderboard;
    private static Leaderboard ChancesToWinCyclistSprintRankingLeaderboard;
    private static Leaderboard ChancesToWinCyclistMountainRankingLeaderboard;

    /// <summary>
    /// Player's own Score entry per jersey, set by the rank fetch and by submit callbacks; null
    /// means not yet known, which the properties below turn into rank 0 and score -1.
    /// </summary>
    private Score yellowRank;
    private Score greenRank;
    private Score polkaRank;

    /// <summary>
    /// Bike-part rewards picked once by SelectBikePartsRewards and saved with the event, so a
    /// reload shows and grants the same random picks.
    /// </summary>
    public List<BikePartItemReward> SelectedBikeRewardsYellow = new List<BikePartItemReward>();
    public List<BikePartItemReward> SelectedBikeRewardsGreen  = new List<BikePartItemReward>();
    public List<BikePartItemReward> SelectedBikeRewardsPolka  = new List<BikePartItemReward>();

    public MultiEventData()
    {
        IsStarted = false;
    }

    public bool IsStarted { get; private set; }
    public int StageParticipations { get; private set; }
    public int ParticipationRewardsClaimed { get; private set; } 
    /// <summary>
    /// Equals StageParticipations; participation reward thresholds are compared against it.
    /// </summary>
    public int ParticipationsInTotal
    {
        get { return StageParticipations; }
    }

    /// <summary>
    /// Rank on the yellow leaderboard, or 0 when no Score with a rank is cached.
    /// </summary>
    public int YellowRank
    {
        get { return GetPlayerRank(yellowRank); }
    }
    public int GreenRank
    {
        get { return GetPlayerRank(greenRank); }
    }
    public int PolkaRank
    {
        get { return GetPlayerRank(polkaRank); }
    }

    /// <summary>
    /// Points on the yellow leaderboard, or -1 when no Score with a value is cached; SubmitScores
    /// and SubmitZeroScores branch on this sentinel.
    /// </summary>
    public int YellowScore
    {
        get { return GetPlayerScore(yellowRank); }
    }
    public int GreenScore
    {
        get { return GetPlayerScore(greenRank); }
    }
    public int PolkaScore
    {
        get { return GetPlayerScore(polkaRank); }
    }

    /// <summary>
    /// Base leaderboard name for the current tournament type; any unlisted type falls back to the
    /// weekly name. The green and polka properties follow the same mapping.
    /// </summary>
    private string LEADERBOARD_YELLOW_NAME {
        get {
            switch (this.TournamentType) {
                case TournamentType.STANDARD:       return "LB_WEEKLY_EVENT_YELLOW";
                case TournamentType.BRONZE_ONLY:    return "LB_BRONZE_EVENT_YELLOW";
                case TournamentType.SILVER_ONLY:    return "LB_SILVER_EVENT_YELLOW";
                case TournamentType.GOLD_ONLY:      return "LB_GOLD_EVENT_YELLOW";
                case TournamentType.ONE_DAY_EVENT:  return "LB_ONE_DAY_EVENT_YELLOW";
                default:                            return "LB_WEEKLY_EVENT_YELLOW";
            }
        }
    }

    private string LEADERBOARD_GREEN_NAME {
        get {
            switch (this.TournamentType) {
                case TournamentType.STANDARD:       return "LB_WEEKLY_EVENT_GREEN";
                case TournamentType.BRONZE_ONLY:    return "LB_BRONZE_EVENT_GREEN";
                case TournamentType.SILVER_ONLY:    return "LB_SILVER_EVENT_GREEN";
                case TournamentType.GOLD_ONLY:      return "LB_GOLD_EVENT_GREEN";
                case TournamentType.ONE_DAY_EVENT:  return "LB_ONE_DAY_EVENT_GREEN";
                default:                            return "LB_WEEKLY_EVENT_GREEN";
            }
        }
    }

    private string LEADERBOARD_POLKA_NAME {
        get {
            switch (this.TournamentType) {
                case TournamentType.STANDARD:       return "LB_WEEKLY_EVENT_POLKA";
                case TournamentType.BRONZE_ONLY:    return "LB_BRONZE_EVENT_POLKA";
                case TournamentType.SILVER_ONLY:    return "LB_SILVER_EVENT_POLKA";
                case TournamentType.GOLD_ONLY:      return "LB_GOLD_EVENT_POLKA";
                case TournamentType.ONE_DAY_EVENT:  return "LB_ONE_DAY_EVENT_POLKA";
                default:                            return "LB_WEEKLY_EVENT_POLKA";
            }
        }
    }

    /// <summary>
    /// Resets progress counters for a new event; a null staticData is logged but still stored, so
    /// later members that read StaticData would fail.
    /// </summary>
    public void Init(MultiEventStaticData staticData, TournamentType tournamentType)
    {
        if (staticData == null)
        {
            UnityEngine.Debug.LogError("Weekly event static data is null! This should never be the case!");
        }

        StaticData = staticData;
        this.TournamentType = tournamentType;
        
        IsStarted = false;
        StageParticipations = 0;
        ParticipationRewardsClaimed = 0;
    }

    /// <summary>
    /// Writes an empty object when StaticData is null. Each bike reward is stored under its own key
    /// with a zero-based suffix, for example SelectedBikeRewardGreen_0, _1, which LoadFromJSON
    /// reads back in order.
    /// </summary>
    public string SaveToJSON()
    {
        Hashtable ht = new Hashtable();
        if (StaticData != null)
        {
            ht["EventID"] = StaticData.EventID;
            ht["TournamentType"] = this.TournamentType.ToString();
            ht["IsStarted"] = IsStarted;
            // The key name differs from the property name; LoadFromJSON reads the same key.
            ht["RightStageParticipations"] = StageParticipations;
            ht["ParticipationRewardsClaimed"] = ParticipationRewardsClaimed;
            for (int i = 0; i < SelectedBikeRewardsYellow.Count; i++)
            {
                ht["SelectedBikeRewardYellow_" + i] = SelectedBikeRewardsYellow[i].SaveToJson();
            }
            for (int i = 0; i < SelectedBikeRewardsGreen.Count; i++)
            {
                ht["SelectedBikeRewardGreen_" + i] = SelectedBikeRewardsGreen[i].SaveToJson();
            }
            for (int i = 0; i < SelectedBikeRewardsPolka.Count; i++)
            {
                ht["SelectedBikeRewardPolka_" + i] = SelectedBikeRewardsPolka[i].SaveToJson();
            }
        }

        return MiniJSON.JsonEncode(ht);
    }

    /// <summary>
    /// Keys missing from the saved data leave the current values in place, but the three reward
    /// lists are always cleared and rebuilt.
    /// </summary>
    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);

            if (data == null)
            {
                return;
            }
            
            // Must come before the EventID lookup, because the tournament type decides which
            // static list is searched; parsing ignores letter case.
            if (data.ContainsKey("TournamentType"))
            {
                this.TournamentType = (TournamentType)Enum.Parse(typeof(TournamentType), data["TournamentType"].ToString(), true);
            }

            if (data.ContainsKey("EventID"))
            {
                string eventId = data["EventID"].ToString();

                // List.Find returns null when no entry has the saved EventID, so StaticData can
                // end up null here.
                switch (this.TournamentType) {
                    case TournamentType.STANDARD:       StaticData = GameDataManager.Instance.WeeklyEventStaticDataList.Find(ev => ev.EventID == eventId); break;
                    case TournamentType.BRONZE_ONLY:    StaticData = GameDataManager.Instance.BronzeEventsStaticDataList.Find(ev => ev.EventID == eventId); break;
                    case TournamentType.SILVER_ONLY:    StaticData = GameDataManager.Instance.SilverEventsStaticDataList.Find(ev => ev.EventID == eventId); break;
                    case TournamentType.GOLD_ONLY:      StaticData = GameDataManager.Instance.GoldEventsStaticDataList.Find(ev => ev.EventID == eventId); break;
                    case TournamentType.ONE_DAY_EVENT:  StaticData = GameDataManager.Instance.OneDayEventsStaticDataList.Find(ev => ev.EventID == eventId); break;
                    default:                            StaticData = GameDataManager.Instance.WeeklyEventStaticDataList.Find(ev => ev.EventID == eventId); break;
                }
            }

            if (data.ContainsKey("IsStarted"))
            {
                IsStarted = Boolean.Parse(data["IsStarted"].ToString());
            }

            if (data.ContainsKey("RightStageParticipations"))
            {
                StageParticipations = Int32.Parse(data["RightStageParticipations"].ToString());
            }

            if (data.ContainsKey("ParticipationRewardsClaimed"))
            {
                ParticipationRewardsClaimed = Int32.Parse(data["ParticipationRewardsClaimed"].ToString());
            }

            this.SelectedBikeRewardsYellow.Clear();
            // Reads consecutive suffixes from 0 and stops at the first missing one or after 1000
            // entries; keys _0, _1 and _3 load two rewards.
            for (int i = 0; i < 1000; i++)
            {
                if (data.ContainsKey("SelectedBikeRewardYellow_" + i))
                {
                    SelectedBikeRewardsYellow.Add(new BikePartItemReward((string)data["SelectedBikeRewardYellow_" + i]));
                }
                else
                {
                    break;
                }
            }

            this.SelectedBikeRewardsGreen.Clear();
            for (int i = 0; i < 1000; i++)
            {
                if (data.ContainsKey("SelectedBikeRewardGreen_" + i))
                {
                    SelectedBikeRewardsGreen.Add(new BikePartItemReward((string)data["SelectedBikeRewardGreen_" + i]));
                }
                else
                {
                    break;
                }
            }

            this.SelectedBikeRewardsPolka.Clear();
            for (int i = 0; i < 1000; i++)
            {
                if (data.ContainsKey("SelectedBikeRewardPolka_" + i))
                {
                    SelectedBikeRewardsPolka.Add(new BikePartItemReward((string)data["SelectedBikeRewardPolka_" + i]));
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only sets the flag; counters are not reset here.
    /// </summary>
    public void StartEvent()
    {
        IsStarted = true;
    }

    /// <summary>
    /// Counts a stage only while below the static limit, so the count never passes
    /// MaxStageParticipations through this method.
    /// </summary>
    public void LaunchStage()
    {
        if (CanLaunchStage())
        {
            StageParticipations++;                          
        }
    }

    public bool CanLaunchStage()
    {
        return StageParticipations < StaticData.MaxStageParticipations;
    }

        
    /// <summary>
    /// Reads the Rank field of the Score, not its point value.
    /// </summary>
    public static int GetPlayerRank(Score score)
    {
        if (score == null || !score.Rank.HasValue)
        {
            return 0;
        }
        return score.Rank.Value;
    }

    public static int GetPlayerScore(Score score)
    {
        if (score == null || !score.Value.HasValue)
        {
            return -1;
        }
        return score.Value.Value;
    }
        
        
    /// <summary>
    /// Adds the stage points to each cached total and submits the sum, skipping any jersey whose
    /// total is unknown (-1). With a cached yellow total of 40 and yellowScore 12, 52 is submitted.
    /// Nothing is sent when the event is outdated for this tournament type.
    /// </summary>
    public void SubmitScores(int yellowScore, int greenScore, int polkaScore)
    {
        if (GameDataManager.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType))
        {
            return;
        }

        if (YellowScore >= 0)
        {
            // The server's returned Score replaces the cache, so the next call adds to the new
            // total.
            SubmitScoreToLeaderboard(YellowJerseyLeaderboard, YellowScore + yellowScore, score => { yellowRank = score; });
        }
        if (GreenScore >= 0)
        {
            SubmitScoreToLeaderboard(GreenJerseyLeaderboard, GreenScore + greenScore, score => { greenRank = score; });
        }
        if (PolkaScore >= 0)
        {
            SubmitScoreToLeaderboard(PolkaDotJerseyLeaderboard, PolkaScore + polkaScore, score => { polkaRank = score; });
        }
    }

    /// <summary>
    /// Creates a 0 entry only on jerseys where no score is cached, which lets SubmitScores add to
    /// them afterwards; jerseys with a known score are left alone.
    /// </summary>
    public void SubmitZeroScores()
    {
        if (GameDataManager.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType))
        {
            return;
        }    
        if (YellowScore < 0)
        {
            SubmitScoreToLeaderboard(YellowJerseyLeaderboard, 0, score => { yellowRank = score; });
        }
        if (GreenScore < 0)
        {
            SubmitScoreToLeaderboard(GreenJerseyLeaderboard, 0, score => { greenRank = score; });
        }
        if (PolkaScore < 0)
        {
            SubmitScoreToLeaderboard(PolkaDotJerseyLeaderboard, 0, score => { polkaRank = score; });
        }
    }

    /// <summary>
    /// Submits under the current profile id; no error callback is passed, so a failed submit leaves
    /// the cached Score unchanged.
    /// </summary>
    private void SubmitScoreToLeaderboard(Leaderboard leaderboard, int score, Action<Score> callback)
    {
        BelviniaLeaderboardsRequests.SubmitLeaderboardScore(leaderboard, score, PlayerProfile.Instance.GetProfile().Id, callback, null);
    }

    /// <summary>
    /// Does nothing, and never calls the callback, if the yellow leaderboard has not been fetched.
    /// </summary>
    public void GetYellowScores(int limit, int offset, Action<List<Score>> callback)
    {
        if (YellowJerseyLeaderboard == null)
        {
            return;
        }

        GetScores(YellowJerseyLeaderboard, limit, offset, callback);

    }

    public void GetGreenScores(int limit, int offset, Action<List<Score>> callback)
    {
        if (GreenJerseyLeaderboard == null)
        {
            return;
        }

        GetScores(GreenJerseyLeaderboard, limit, offset, callback);
    }

    public void GetPolkaScores(int limit, int offset, Action<List<Score>> callback)
    {
        if (PolkaDotJerseyLeaderboard == null)
        {
            return;
        }

        GetScores(PolkaDotJerseyLeaderboard, limit, offset, callback);
    }

    /// <summary>
    /// Requests one page of scores with the listed profile fields attached to each entry; limit and
    /// offset are cast to uint, so they should not be negative.
    /// </summary>
    private void GetScores(Leaderboard leaderboard, int limit, int offset, Action<List<Score>> callback)
    {
        List<string> profileKeys = new List<string>();
        profileKeys.Add("Nationality");
        profileKeys.Add("Jersey");
        profileKeys.Add("UniqueTeamName");
        profileKeys.Add("FacebookId");

        BelviniaLeaderboardsRequests.GetLeaderboardScores(new ScoreFilteringParameters()
        {
            LeaderboardId = leaderboard.Id,
            Limit = (uint)limit,
            Offset = (uint)offset,
            WithProfileData = profileKeys
        }, callback, null);
    }        

    /// <summary>
    /// Resolves the leaderboards using names built from the event's start and end times plus the
    /// base name, unlike FetchCurrentLeaderboards, which passes the base names unchanged.
    /// </summary>
    public void FetchLeaderboardsFromStaticData(Action callback, Action<Exception> errorCallback)
    {
        string yellowLeaderboardName = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_YELLOW_NAME);
        string greenLeaderboardName = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_GREEN_NAME);
        string polkaLeaderboardName = BelviniaManager.GetLeaderBoardNameFromDates(StaticData.StartTime, StaticData.EndTime, LEADERBOARD_POLKA_NAME);

        FetchLeaderboards(yellowLeaderboardName, greenLeaderboardName, polkaLeaderboardName, () =>
        {
            if (callback != null)
            {
                callback();
            }
        }, errorCallback);
    }

    /// <summary>
    /// When the event is outdated, no request is made and the callback runs right away; otherwise
    /// the leaderboards are fetched first, because the rank step needs them.
    /// </summary>
    public void FetchCurrentLeaderboardsAndRanks(Action callback, Action<Exception> errorCallback = null)
    {
        if (!GameDataManager.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType))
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

    private void FetchCurrentLeaderboards(Action callback, Action<Exception> errorCallback)
    {
        FetchLeaderboards(LEADERBOARD_YELLOW_NAME, LEADERBOARD_GREEN_NAME, LEADERBOARD_POLKA_NAME, callback, errorCallback);
    }

    /// <summary>
    /// Fetches yellow, then green, then polka, one after another, by defining the handlers in
    /// reverse order. A failed lookup reports to errorCallback and continues with a null
    /// leaderboard. The final callback therefore runs once, and errorCallback may run up to three
    /// times.
    /// </summary>
    private void FetchLeaderboards(string yellowName, string greenName, string polkaName, Action callback, Action<Exception> errorCallback)
    {
        Action<Leaderboard> OnGetPolkaLB = delegate (Leaderboard lb)
        {
            PolkaDotJerseyLeaderboard = lb;

            if (callback != null)
            {
                callback();
            }
        };

        Action<Leaderboard> OnGetGreenLB = delegate(Leaderboard lb)
        {
            GreenJerseyLeaderboard = lb;

            BelviniaLeaderboardsRequests.GetLeaderboard(polkaName, OnGetPolkaLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }

                OnGetPolkaLB(null);
            });
        };

        Action<Leaderboard> OnGetYellowLB = delegate(Leaderboard lb)
        {
            YellowJerseyLeaderboard = lb;

            BelviniaLeaderboardsRequests.GetLeaderboard(greenName, OnGetGreenLB, (ex) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }

                OnGetGreenLB(null);
            });
        };

        BelviniaLeaderboardsRequests.GetLeaderboard(yellowName, OnGetYellowLB, (ex) =>
        {
            if (errorCallback != null)
            {
                errorCallback(ex);
            }

            OnGetYellowLB(null);
        });
    }

    /// <summary>
    /// Asks for the player's Score on yellow, then green, then polka in sequence. A missing
    /// leaderboard or a failed request stores null for that jersey and moves on, so the callback
    /// always runs once at the end.
    /// </summary>
    public void FetchCurrentLeaderboardsRanks(Action callback)
    {
        Action<Score> OnGetPolkaRank = delegate(Score score)
        {
            polkaRank = score;
            if (polkaRank != null)
            {
                if (polkaRank.Value.HasValue)
                {
                    // The Score's point value, not its rank, is passed to the check, and only when
                    // it is above zero.
                    if (polkaRank.Value.Value > 0)
                    {
                        CheckExploitPossibility(polkaRank.Value.Value, JerseyType.MOUNTAIN_RANKING_JERSEY);
                    }
                }
            }

            if (callback != null)
            {
                callback();
            }
        };

        Action<Score> OnGetGreenRank = delegate(Score score)
        {
            greenRank = score;
            if (greenRank != null)
            {
                if (greenRank.Value.HasValue)
                {
                    if (greenRank.Value.Value > 0)
                    {
                        CheckExploitPossibility(greenRank.Value.Value, JerseyType.SPRINT_RANKING_JERSEY);
                    }
                }
            }

            if (PolkaDotJerseyLeaderboard != null)
            {
                BelviniaLeaderboardsRequests.GetScoreOfPlayer(PolkaDotJerseyLeaderboard, PlayerProfile.Instance.GetProfile().Id, OnGetPolkaRank, (ex) =>
                {
                    OnGetPolkaRank(null);
                });
            }
            else
            {
                OnGetPolkaRank(null);
            }
        };

        Action<Score> OnGetYellowRank = delegate(Score score)
        {
            yellowRank = score;
            if (yellowRank != null)
            {
                if (yellowRank.Value.HasValue)
                {
                    if (yellowRank.Value.Value > 0)
                    {
                        CheckExploitPossibility(yellowRank.Value.Value, JerseyType.TIME_RANKING_JERSEY);
                    }
                }
            }

            if (GreenJerseyLeaderboard != null)
            {
                BelviniaLeaderboardsRequests.GetScoreOfPlayer(GreenJerseyLeaderboard, PlayerProfile.Instance.GetProfile().Id, OnGetGreenRank, (ex) =>
                {
                    OnGetGreenRank(null);
                });
            }
            else
            {
                OnGetGreenRank(null);
            }
        };

        if (YellowJerseyLeaderboard != null)
        {
            BelviniaLeaderboardsRequests.GetScoreOfPlayer(YellowJerseyLeaderboard, PlayerProfile.Instance.GetProfile().Id, OnGetYellowRank, (ex) =>
            {
                OnGetYellowRank(null);
            });
        }
        else
        {
            OnGetYellowRank(null);
        }
    }

    /// <summary>
    /// Compares the player's points on one jersey to the most reachable. For yellow that limit is
    /// MaxtotalParticipations. For sprint and mountain it is the maximum points per stage times
    /// MaxStageParticipations; with 10 points per stage and 5 stages, 50 or more triggers it. When
    /// triggered, the stage count is set to the limit, so CanLaunchStage returns false from then
    /// on.
    /// </summary>
    private void CheckExploitPossibility(int points, JerseyType jersey)
    {
        bool anyExploit = false;

        if (jersey == JerseyType.TIME_RANKING_JERSEY)
        {
            anyExploit = points >= StaticData.MaxtotalParticipations;
        }
        else if (jersey == JerseyType.SPRINT_RANKING_JERSEY || jersey == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {

            int maxPointsAfterAllRights = GameDataManager.Instance.MultiplayerStateData.MaxGainedPointsInStage(this, jersey) *
                                      StaticData.MaxStageParticipations;
            anyExploit = (points >= maxPointsAfterAllRights);
        }
        if (anyExploit)
        {
            StageParticipations = StaticData.MaxStageParticipations;
        }
    }

    /// <summary>
    /// Logs analytics for the currency rewards, then merges the three bike-part lists by item name.
    /// If yellow and green each hold one part of the same name, with quantities 1 and 2, the merged
    /// entry has quantity 3. The merged parts are added to the reward collection and granted in one
    /// inventory call.
    /// </summary>
    private void ClaimJerseyRewards(int yellowRank, int greenRank, int polkaDotRank, Action<bool> callback)
    {       
        // GetJerseyRewards also selects bike parts when none are chosen yet, so the lists read
        // below are filled by this point.
        ItemsCollection reward = GetJerseyRewards(yellowRank, greenRank, polkaDotRank);
        if (reward.Count > 0)
        {
            foreach (KeyValuePair<string, uint> item in reward)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                    GameAnalyticsSDK.GAResourceFlowType.Source,
                    item.Key.Replace("_", string.Empty),
                    item.Value,
                    "Reward",
                    "WeeklyEventMainReward"
                );
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MultiEvent:Rewards:" + item.Key.Replace("_", string.Empty), item.Value);
            }
        }
        
        List<BikePartItemReward> allBikePartsRewards = new List<BikePartItemReward>();
        if (SelectedBikeRewardsYellow.Count > 0)
        {
            allBikePartsRewards.AddRange(SelectedBikeRewardsYellow);
        }
        for (int i = 0; i < SelectedBikeRewardsGreen.Count; i++)
        {
            BikePartItemReward foundYellow = allBikePartsRewards.Find(b => b.Item.ItemName.Equals(SelectedBikeRewardsGreen[i].Item.ItemName));
            if (foundYellow != null)
            {
                foundYellow.Quantity += SelectedBikeRewardsGreen[i].Quantity;
            }
            else
            {
                allBikePartsRewards.Add(SelectedBikeRewardsGreen[i]);
            }
        }
        for (int i = 0; i < SelectedBikeRewardsPolka.Count; i++)
        {
            BikePartItemReward foundYellow = allBikePartsRewards.Find(b => b.Item.ItemName.Equals(SelectedBikeRewardsPolka[i].Item.ItemName));
            if (foundYellow != null)
            {
                foundYellow.Quantity += SelectedBikeRewardsPolka[i].Quantity;
            }
            else
            {
                allBikePartsRewards.Add(SelectedBikeRewardsPolka[i]);
            }
        }

        reward = BikeManager.ParseBikeRewardsToItemsCollection(allBikePartsRewards, reward);
        // When there is nothing to grant, the callback gets false; otherwise it gets the inventory
        // result, and bike-part quantity analytics are sent after it.
        if (reward.Count > 0)
        {
            PlayerInventory.Instance.AddItems(reward, success =>
            {
                if (callback != null)
                {
                    callback(success);
                }
                for (int i = 0; i < allBikePartsRewards.Count; i++)
                {
                    int level = allBikePartsRewards[i].Item.Level;
                    int currentPartQuantity = PlayerInventory.Instance.GetAmountOfBikeParts(allBikePartsRewards[i].Item.Type, level);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BikeParts:Quantity:" + allBikePartsRewards[i].Item.Type.ToString() + level, currentPartQuantity);
                }
            }, null, null);
        }
        else
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
        
    /// <summary>
    /// Merges the three jersey rewards for the given ranks into one collection, and as a side
    /// effect fixes the bike-part picks for those ranks if none exist.
    /// </summary>
    public ItemsCollection GetJerseyRewards(int yellowRank, int greenRank, int polkaDotRank)
    {
        ItemsCollection rewardOnAccount = new ItemsCollection();

        Helpers.AddItemsToItemCollection(ref rewardOnAccount, StaticData.GetYellowJerseyRewardForRank(yellowRank, this.TournamentType));
        Helpers.AddItemsToItemCollection(ref rewardOnAccount, StaticData.GetGreenJerseyRewardForRank(greenRank, this.TournamentType));
        Helpers.AddItemsToItemCollection(ref rewardOnAccount, StaticData.GetPolkaDotJerseyRewardForRank(polkaDotRank, this.TournamentType));

        SelectBikePartsRewards(yellowRank, greenRank, polkaDotRank);

        return rewardOnAccount;
    }

    /// <summary>
    /// Randomizes only when all three lists are empty, so picks made earlier or loaded from save
    /// are kept even if ranks change later. A jersey with no reward entry for its rank keeps its
    /// empty list.
    /// </summary>
    private void SelectBikePartsRewards(int yellowRank, int greenRank, int polkaDotRank)
    {
        if (SelectedBikeRewardsYellow.Count <= 0 && SelectedBikeRewardsGreen.Count <= 0 && SelectedBikeRewardsPolka.Count <= 0)
        {
            PrizeReward rewardYellow = StaticData.GetYellowJerseyRewardDataForRank(yellowRank, this.TournamentType);
            PrizeReward rewardGreen = StaticData.GetGreenJerseyRewardDataForRank(greenRank, this.TournamentType);
            PrizeReward rewardPolka = StaticData.GetPolkaDotJerseyRewardDataForRank(polkaDotRank, TournamentType);

            if (rewardYellow != null)
            {
                SelectedBikeRewardsYellow = BikeManager.RandomizeBikePartRewards(rewardYellow.bikeRewardsDataReference, rewardYellow.bikeRewardsCountOverride);
            }
            if (rewardGreen != null)
            {
                SelectedBikeRewardsGreen = BikeManager.RandomizeBikePartRewards(rewardGreen.bikeRewardsDataReference, rewardGreen.bikeRewardsCountOverride);
            }
            if (rewardPolka != null)
            {
                SelectedBikeRewardsPolka = BikeManager.RandomizeBikePartRewards(rewardPolka.bikeRewardsDataReference, rewardPolka.bikeRewardsCountOverride);
            }
        }
    }
        
    /// <summary>
    /// Selects bike parts with the current ranks first, so the reward screen and the later claim
    /// use the same picks.
    /// </summary>
    public uint GetMyYellowJerseyCurrencyReward(string rewardType)
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank, this.TournamentType), rewardType);
    }

    /// <summary>
    /// Uses a fixed reward key; the green and polka variants below use their own keys.
    /// </summary>
    public uint GetMyYellowJerseyChancesReward()
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetYellowJerseyRewardForRank(YellowRank, this.TournamentType), "CHANCE_LV_T");
    }

    public uint GetMyGreenJerseyCurrencyReward(string rewardType)
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank, this.TournamentType), rewardType);
    }

    public uint GetMyGreenJerseyChancesReward()
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetGreenJerseyRewardForRank(GreenRank, this.TournamentType), "CHANCE_LV_S");
    }

    public uint GetMyPolkaJerseyCurrencyReward(string rewardType)
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank, this.TournamentType), rewardType);
    }

    public uint GetMyPolkaJerseyChancesReward()
    {
        SelectBikePartsRewards(YellowRank, GreenRank, PolkaRank);

        return GetMyJerseyCurrencyReward(StaticData.GetPolkaDotJerseyRewardForRank(PolkaRank, this.TournamentType), "CHANCE_LV_M");
    }

    /// <summary>
    /// Returns the amount of the first entry whose key equals rewardType, or 0 when the collection
    /// is null or has no such key.
    /// </summary>
    public static uint GetMyJerseyCurrencyReward(ItemsCollection reward, string rewardType)
    {
        uint rewardAmount = 0;
        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> item in reward)
            {
                if (item.Key == rewardType)
                {
                    rewardAmount = item.Value;
                    break;
                }
            }
        }
        return rewardAmount;
    }

    /// <summary>
    /// Uses the cached ranks, so the ranks should be fetched before claiming.
    /// </summary>
    public void ClaimRewardsAndFinish(Action<bool> callback)
    {
        ClaimJerseyRewards(YellowRank, GreenRank, PolkaRank, callback);
    }

    /// <summary>
    /// Finds the highest reward index, counted from 1, that is unclaimed and reached, then grants
    /// every unclaimed reward up to it. With thresholds 1, 3 and 5, one reward claimed and 4
    /// participations, index 2 is chosen and only the second reward is granted. When nothing
    /// qualifies, no items are added and the callback is not called.
    /// </summary>
    public void ClaimParticipationReward(Action callback)
    {
        int rewardIndex = -1;
        for (int i = 1; i <= StaticData.ParticipationRewards.Length; i++)
        {
            if (i > ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[i - 1].participationsNeeded)
            {
                rewardIndex = i;
            }
        }

        ItemsCollection reward = new ItemsCollection();
        for (int i = 1; i <= rewardIndex; i++)
        {
            if (i > ParticipationRewardsClaimed)
            {
                Helpers.AddItemsToItemCollection(ref reward, StaticData.ParticipationRewards[i - 1].reward);
            }
        }       

        if (reward.Count > 0)
        {
            PlayerInventory.Instance.AddItems(reward, success =>
            {
                // The claimed count advances only inside the inventory callback, and the state is
                // saved after it.
                ParticipationRewardsClaimed = rewardIndex;

                PlayerProfile.Instance.SaveMultiplayerStateData(callback, true);

                if (callback != null)
                {
                    callback();
                }
            }, null, null);

            foreach (KeyValuePair<string, uint> item in reward)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                    GameAnalyticsSDK.GAResourceFlowType.Source, 
                    item.Key.Replace("_", string.Empty), 
                    item.Value, 
                    "Reward", 
                    "WeeklyEventParticipationReward"
                );
            }
        }
    }

    /// <summary>
    /// Returns the first reward, counted from 0, at or past the claimed count whose threshold is
    /// met, or null when none qualifies; with two rewards claimed the search starts at the third.
    /// </summary>
    public ParticipationReward GetParticipationRewardToClaim()
    {
        for (int i = 0; i < StaticData.ParticipationRewards.Length; i++)
        {
            if (i >= ParticipationRewardsClaimed && ParticipationsInTotal >= StaticData.ParticipationRewards[i].participationsNeeded)
            {
                return StaticData.ParticipationRewards[i];
            }
        }
        return null;
    }

    public static void SubmitCurrentChancesToLeaderboards()
    {
    }
}
