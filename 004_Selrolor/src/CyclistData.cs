/*
 * Holds the live state of one cyclist: a link to the cyclist's static data and team, race energy,
 * ranking points, jersey flags and per-stage counters. Training and bike data are resolved on
 * demand from one of three sources, in order: a multiplayer snapshot for opponents' cyclists,
 * predefined values, or the training and bike managers. Eleven skill-set objects are created with
 * a back-reference to this instance; they add the current training benefit to each static skill
 * value, and their averages feed the overall rating. State is written to a sparse keyed dictionary
 * or JSON string and read back by LoadFromJsonInternal, which resets every absent key to the same
 * default the writer omits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using FenvaLin.ResourcesManagement;
using UnityEngine;

public class CyclistData
{
    public static float MAX_SKILL_VALUE = 100;

    public CyclistStaticData StaticData;

    public TeamData TeamData;
    public bool IsPlayerSelectedLeader;

    /// <summary>
    /// Set only by LoadFromJsonInternal from the "Trained" key, and cleared on every load.
    /// </summary>
    private TrainingBenefits _trainingDataMultiplayer;
    private TrainingBenefits _predefinedTrainingData;
    /// <summary>
    /// Resolution order: for a cyclist on a multiplayer team that is not the player's, the loaded
    /// snapshot if there is one; then the predefined benefits; then a fresh manager lookup. The
    /// manager result is not cached, so every read, including each skill-set read, queries the
    /// manager again.
    /// </summary>
    public TrainingBenefits TrainingData
    {
        get
        {
            if (TeamData != null && TeamData.IsMultiplayer && !TeamData.IsPlayerTeam)
            {
                if (_trainingDataMultiplayer != null)
                {
                    return _trainingDataMultiplayer;
                }
            }

            if (_predefinedTrainingData != null)
            {
                return _predefinedTrainingData;
            }

            return TrainingManager.Instance.GetCurrentBenefitsForCyclist(StaticData.CyclistId);
        }

    }

    /// <summary>
    /// Filled from the "Bike_n" keys on load, or created as a default by the BikeData getter when
    /// no complete set of keys was loaded.
    /// </summary>
    public BikeData _bikeDataMultiplayer;
    public BikeData _bikeData;
    /// <summary>
    /// A cyclist on a multiplayer team that is not the player's never reaches the manager: a
    /// missing snapshot is replaced by a new default BikeData, which is then kept.
    /// </summary>
    public BikeData BikeData
    {
        get
        {
            if (TeamData != null && TeamData.IsMultiplayer && !TeamData.IsPlayerTeam)
            {
                if (_bikeDataMultiplayer == null)
                {
                    _bikeDataMultiplayer = new BikeData(null, true);
                }
                return _bikeDataMultiplayer;
            }

            if (_bikeData != null)
            {
                return _bikeData;
            }

            // The manager result is cached in _bikeData, so later manager changes are not seen; a
            // null result is looked up again on the next read.
            _bikeData = BikeManager.Instance.GetCurrentBikeForCyclist(StaticData.CyclistId);
            return _bikeData;
        }

    }

    #region Skills

    /// <summary>
    /// 10000 is the default: the writer omits it, and both the loader and Reset restore it, so the
    /// three places must keep the same value.
    /// </summary>
    public float Energy = 10000;

    public CyclistSkillsSetData PelotonSkillWithTraining;
    public CyclistSkillsSetData SharingEffortSkillWithTraining;
    public CyclistSkillsSetData PuttingEffortSkillWithTraining;
    public CyclistSkillsSetData SlipstreamingSkillWithTraining;
    public CyclistSkillsSetData CreateTrainSkillWithTraining;
    public CyclistSkillsSetData AttackWithTrainSkillWithTraining;
    public CyclistSkillsSetData SprintingWithTeammateSkillWithTraining;
    public CyclistSkillsSetData GivingAllSkillWithTraining;
    public CyclistSkillsSetData TryToEscapeSkillWithTraining;
    public CyclistSkillsSetData FollowEscapeSkillWithTraining;
    public CyclistSkillsSetData AwaitAndTryToFinishSkillWithTraining;

    #endregion

    #region Statistics

    public float TotalTime;
    public int SprintPoints;
    public int MountainPoints;
    public int CombinedRankingPoints;
    public JerseyType JerseyType;
    public bool IsTimeRankingJerseyWearer;
    public bool IsMountainRankingJerseyWearer;
    public bool IsSprintRankingJerseyWearer;
    public bool IsAdditionalRankingJerseyWearer;
    public int EtapesWon;
    public int StagesCountThatHadMainJersey;
    public int StagesCountThatHadSprintJersey;
    public int StagesCountThatHadMountainJersey;
    public int StagesCountThatHadAdditionalJersey;

    #endregion

    #region Properties

    /// <summary>
    /// Mean flat effect over the eleven skill sets. Each set adds the same
    /// TrainingData.FlatBenefit, so training moves the mean by exactly that amount: static effects
    /// summing to 550 with a benefit of 5 give (550 + 55) / 11 = 55. The skill-set fields exist
    /// only if static data was present at construction or load.
    /// </summary>
    public float StatFlatEaseWithTraining
    {
        get
        {
            float totalSkills = PelotonSkillWithTraining.FlatMainEffectWithTraining +
                                SharingEffortSkillWithTraining.FlatMainEffectWithTraining +
                                PuttingEffortSkillWithTraining.FlatMainEffectWithTraining +
                                SlipstreamingSkillWithTraining.FlatMainEffectWithTraining +
                                CreateTrainSkillWithTraining.FlatMainEffectWithTraining +
                                AttackWithTrainSkillWithTraining.FlatMainEffectWithTraining +
                                SprintingWithTeammateSkillWithTraining.FlatMainEffectWithTraining +
                                GivingAllSkillWithTraining.FlatMainEffectWithTraining +
                                TryToEscapeSkillWithTraining.FlatMainEffectWithTraining +
                                FollowEscapeSkillWithTraining.FlatMainEffectWithTraining +
                                AwaitAndTryToFinishSkillWithTraining.FlatMainEffectWithTraining;
            return totalSkills / 11f;
        }
    }

    /// <summary>
    /// Same averaging as the flat stat, using mountain effects and MountainBenefit.
    /// </summary>
    public float StatMountainEaseWithTraining
    {
        get
        {
            float totalSkills = PelotonSkillWithTraining.MountainMainEffectWithTraining +
                                SharingEffortSkillWithTraining.MountainMainEffectWithTraining +
                                PuttingEffortSkillWithTraining.MountainMainEffectWithTraining +
                                SlipstreamingSkillWithTraining.MountainMainEffectWithTraining +
                                CreateTrainSkillWithTraining.MountainMainEffectWithTraining +
                                AttackWithTrainSkillWithTraining.MountainMainEffectWithTraining +
                                SprintingWithTeammateSkillWithTraining.MountainMainEffectWithTraining +
                                GivingAllSkillWithTraining.MountainMainEffectWithTraining +
                                TryToEscapeSkillWithTraining.MountainMainEffectWithTraining +
                                FollowEscapeSkillWithTraining.MountainMainEffectWithTraining +
                                AwaitAndTryToFinishSkillWithTraining.MountainMainEffectWithTraining;
            return totalSkills / 11f;
        }
    }

    public string Name {
        get
        {
            return StaticData.Name;
        }
    }
    
    #endregion

    #region Constructors

    /// <summary>
    /// Skill sets are built only when static data is given; an instance created with null can get
    /// them later from LoadFromJsonInternal once the "D" key resolves to static data.
    /// </summary>
    public CyclistData(CyclistStaticData data, TeamData teamData = null)
    {
        StaticData = data;
        this.TeamData = teamData;
        if (StaticData != null)
        {
            CreateSkillsWithTraining();
        }        
    }

    /// <summary>
    /// Each set keeps a reference to this instance and reads StaticData and TrainingData on every
    /// access, so later changes to either are reflected without rebuilding.
    /// </summary>
    private void CreateSkillsWithTraining()
    {
        PelotonSkillWithTraining = new CyclistSkillsSetData(SkillSetType.PELOTON_SKILL, this);
        SharingEffortSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SHARING_EFFORT, this);
        PuttingEffortSkillWithTraining = new CyclistSkillsSetData(SkillSetType.PUTTING_EFFORT, this);
        SlipstreamingSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SLIPSTREAMING, this);
        CreateTrainSkillWithTraining = new CyclistSkillsSetData(SkillSetType.CREATE_TRAIN, this);
        AttackWithTrainSkillWithTraining = new CyclistSkillsSetData(SkillSetType.ATTACK_WITH_TRAIN, this);
        SprintingWithTeammateSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SPRINTING_WITH_TEAMMATE, this);
        GivingAllSkillWithTraining = new CyclistSkillsSetData(SkillSetType.GIVING_ALL, this);
        TryToEscapeSkillWithTraining = new CyclistSkillsSetData(SkillSetType.ESCAPING, this);
        FollowEscapeSkillWithTraining = new CyclistSkillsSetData(SkillSetType.FOLLOWING_ESCAPE, this);
        AwaitAndTryToFinishSkillWithTraining = new CyclistSkillsSetData(SkillSetType.AWAITING_AND_TRY_TO_FINISH, this);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Replaces the manager lookup in TrainingData; passing null restores it. A loaded multiplayer
    /// snapshot still takes precedence for opponents' cyclists.
    /// </summary>
    public void SetPredefinedTrainingData(TrainingBenefits benefits)
    {
        _predefinedTrainingData = benefits;
    }

    /// <summary>
    /// Builds a sparse record: each value equal to its default is left out, and the loader restores
    /// that default for any missing key, so a round trip keeps the state. The first parameter does
    /// not change the output.
    /// </summary>
    private Dictionary<string, object> SaveToJsonInternal(bool asObject, bool saveTrainingAndBikeForMultiplayer = false)
    {
        Dictionary<string, object> returnData = new Dictionary<string, object>();
        if (Energy != 10000)
        {
            // Energy is truncated to an integer, so 9876.7 is stored as 9876.
            returnData.Add("E", (int)Energy);
        }
        if (TotalTime > 0)
        {
            returnData.Add("T", TotalTime);
        }
        if (SprintPoints > 0)
        {
            returnData.Add("S", SprintPoints);
        }
        if (MountainPoints > 0)
        {
            returnData.Add("M", MountainPoints);
        }
        // Stored as the enum's integer value; the loader casts it back.
        if (JerseyType != JerseyType.TEAM_JERSEY)
        {
            returnData.Add("J", (int)JerseyType);
        }
        // Flags are written as 1, but the loader checks only whether the key is present.
        if (IsTimeRankingJerseyWearer)
        {
            returnData.Add("TTop", 1);
        }
        if (IsMountainRankingJerseyWearer)
        {
            returnData.Add("MTop", 1);
        }
        if (IsSprintRankingJerseyWearer)
        {
            returnData.Add("STop", 1);
        }
        if (IsAdditionalRankingJerseyWearer)
        {
            returnData.Add("ATop", 1);
        }
        if (EtapesWon > 0)
        {
            returnData.Add("Won", EtapesWon);
        }
        if (StagesCountThatHadMainJersey > 0)
        {
            returnData.Add("TCount", StagesCountThatHadMainJersey);
        }
        if (StagesCountThatHadSprintJersey > 0)
        {
            returnData.Add("SCount", StagesCountThatHadSprintJersey);
        }
        if (StagesCountThatHadMountainJersey > 0)
        {
            returnData.Add("MCount", StagesCountThatHadMountainJersey);
        }
        if (StagesCountThatHadAdditionalJersey > 0)
        {
            returnData.Add("ACount", StagesCountThatHadAdditionalJersey);
        }
        // The id is always written, so StaticData must be non-null here; the loader requires this
        // key.
        returnData.Add("D", StaticData.CyclistId);
        if (IsPlayerSelectedLeader)
        {
            returnData.Add("IsL", 1);
        }

        // Goes through the TrainingData and BikeData getters, so an opponent's cyclist writes its
        // snapshot values, and reading BikeData may trigger and cache a manager lookup.
        if (saveTrainingAndBikeForMultiplayer)
        {
            if (TrainingData != null)
            {
                returnData.Add("Trained", TrainingData.CardLevel.ToString());
            }

            if (BikeData != null)
            {
                // One "Bike_<enum int>" key per part type, each value stored as a string; the
                // loader restores a bike only when all of these keys are present.
                foreach (BikePartType partType in Enum.GetValues(typeof(BikePartType)))
                {
                    returnData.Add("Bike_" + ((int)partType), BikeData.GetCurrentLevel(partType).ToString());
                }
            }
        }

        return returnData;
    }

    public Dictionary<string, object> SaveToJsonObject(bool saveTrainingAndBikeForMultiplayer = false)
    {
        return SaveToJsonInternal(true, saveTrainingAndBikeForMultiplayer);
    }

    public string SaveToJson(bool saveTrainingAndBikeForMultiplayer = false)
    {
        // Same record as SaveToJsonObject, wrapped in a Hashtable so MiniJSON can encode it.
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false, saveTrainingAndBikeForMultiplayer)));
    }

    /// <summary>
    /// A null string or a decode that yields null leaves the current state untouched.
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
    /// Only a Dictionary&lt;string, object&gt; is loaded; any other object type is ignored without
    /// error.
    /// </summary>
    public void LoadFromJsonObject(object json)
    {
        if (json == null)
        {
            return;
        }

        if (json is Dictionary<string, object>)
        {
            Dictionary<string, object> result = json as Dictionary<string, object>;
            LoadFromJsonInternal(new Hashtable(result));
        }
    }

    /// <summary>
    /// Overwrites rather than merges: every statistic is set either from its key or to its default.
    /// Values go through ToString before parsing, so numbers and numeric strings both load.
    /// </summary>
    private void LoadFromJsonInternal(Hashtable data, int forcedJerseyId = -1)
    {
        if (data != null)
        {
            // The short key wins; "ENRG" and, further down, "Jersey" are read only when the short
            // key is missing.
            if (data.ContainsKey("E"))
            {
                Energy = Helpers.StringToFloat(data["E"].ToString());
            }
            else if (data.ContainsKey("ENRG"))
            {
                Energy = Helpers.StringToFloat(data["ENRG"].ToString());
            }
            else
            {
                Energy = 10000;
            }
            if (data.ContainsKey("T"))
            {
                TotalTime = Helpers.StringToFloat(data["T"].ToString());
            }
            else
            {
                TotalTime = 0;
            }
            if (data.ContainsKey("S"))
            {
                SprintPoints = int.Parse(data["S"].ToString());
            }
            else
            {
                SprintPoints = 0;
            }
            if (data.ContainsKey("M"))
            {
                MountainPoints = int.Parse(data["M"].ToString());
            }
            else
            {
                MountainPoints = 0;
            }
            if (data.ContainsKey("J"))
            {
                JerseyType = (JerseyType)int.Parse(data["J"].ToString());
            }
            else if (data.ContainsKey("Jersey"))
            {
                JerseyType = (JerseyType)int.Parse(data["Jersey"].ToString());
            }
            else
            {
                JerseyType = JerseyType.TEAM_JERSEY;
            }

            // Presence alone sets each flag, matching the writer, which emits these keys only when
            // true.
            IsTimeRankingJerseyWearer = data.ContainsKey("TTop");
            IsMountainRankingJerseyWearer = data.ContainsKey("MTop");
            IsSprintRankingJerseyWearer = data.ContainsKey("STop");
            IsAdditionalRankingJerseyWearer = data.ContainsKey("ATop");

            if (data.ContainsKey("Won"))
            {
                EtapesWon = int.Parse(data["Won"].ToString());
            }
            else
            {
                EtapesWon = 0;
            }

            if (data.ContainsKey("TCount"))
            {
                StagesCountThatHadMainJersey = int.Parse(data["TCount"].ToString());
            }
            else
            {
                StagesCountThatHadMainJersey = 0;
            }

            if (data.ContainsKey("SCount"))
            {
                StagesCountThatHadSprintJersey = int.Parse(data["SCount"].ToString());
            }
            else
            {
                StagesCountThatHadSprintJersey = 0;
            }

            if (data.ContainsKey("MCount"))
            {
                StagesCountThatHadMountainJersey = int.Parse(data["MCount"].ToString());
            }
            else
            {
                StagesCountThatHadMountainJersey = 0;
            }

            if (data.ContainsKey("ACount"))
            {
                StagesCountThatHadAdditionalJersey = int.Parse(data["ACount"].ToString());
            }
            else
            {
                StagesCountThatHadAdditionalJersey = 0;
            }

            if (data.ContainsKey("IsL"))
            {
                IsPlayerSelectedLeader = int.Parse(data["IsL"].ToString()) == 1;
            }
            else
            {
                IsPlayerSelectedLeader = false;
            }

            // "D" is required: a missing key makes the Hashtable indexer return null, and ToString
            // on it throws. An id with no matching static data sets StaticData to null.
            int cyclistId = int.Parse(data["D"].ToString());
            StaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistId);
            // Skill sets are built once; a second load keeps the existing ones, which follow the
            // new StaticData through their back-reference.
            if (StaticData != null && PelotonSkillWithTraining == null)
            {
                CreateSkillsWithTraining();
            }

            // Cleared first, so loading a record without "Trained" removes any earlier snapshot.
            _trainingDataMultiplayer = null;
            if (data.ContainsKey("Trained"))
            {
                int cardLevel = int.Parse((string) data["Trained"]);
                // LeagueLevel is one-based and the list is zero-based: LeagueLevel 2 uses list 1,
                // and card level 3 then uses entry 2 of that list.
                int leagueLevelIndex = (int)StaticData.LeagueLevel - 1;
                if (TrainingManager.Instance != null && TrainingManager.Instance.TrainingStaticDataList != null &&
                    TrainingManager.Instance.TrainingStaticDataList.Count > 1)
                {
                    // Card levels outside 1..Count leave the snapshot null, and TrainingData falls
                    // back to predefined or manager data.
                    if (cardLevel > 0 && cardLevel <= TrainingManager.Instance.TrainingStaticDataList[leagueLevelIndex].Count)
                    {
                        _trainingDataMultiplayer = new TrainingBenefits(null, cardLevel, TrainingManager.Instance.TrainingStaticDataList[leagueLevelIndex][cardLevel - 1].Benefits.Stats);
                    }
                }
            }

            // A partial set of bike keys counts as none: the snapshot stays null and the getter
            // supplies a default bike.
            _bikeDataMultiplayer = null;
            bool foundAllBikeParts = true;
            foreach (BikePartType level in System.Enum.GetValues(typeof(BikePartType)))
            {
                if (!data.ContainsKey("Bike_" + (int)level))
                {
                    foundAllBikeParts = false;
                    break;
                }
            }
            if (foundAllBikeParts)
            {
                // Each part starts at level 1; part types whose integer value is outside 0..4 keep
                // no entry and are skipped.
                int[] bikePartLevels = new int[]{1,1,1,1,1};
                foreach (BikePartType level in System.Enum.GetValues(typeof(BikePartType)))
                {
                    int levelInt = (int)level;
                    string levelKey = "Bike_" + levelInt;
                    if (data.ContainsKey(levelKey) && levelInt >= 0 && levelInt < bikePartLevels.Length)
                    {
                        bikePartLevels[levelInt] = int.Parse(data[levelKey].ToString());
                    }
                }
                _bikeDataMultiplayer = new BikeData(null, false);
                _bikeDataMultiplayer.AssignDifferentLevels(bikePartLevels);
            }



        }
    }

    /// <summary>
    /// Clears energy and race statistics only; the leader choice, static data, team and training or
    /// bike data are kept.
    /// </summary>
    public void Reset()
    {
        Energy = 10000;

        TotalTime = 0;
        MountainPoints = 0;
        SprintPoints = 0;
        JerseyType = global::JerseyType.TEAM_JERSEY;
        IsTimeRankingJerseyWearer = false;
        IsMountainRankingJerseyWearer = false;
        IsSprintRankingJerseyWearer = false;
        IsAdditionalRankingJerseyWearer = false;

        EtapesWon = 0;
        StagesCountThatHadMainJersey = 0;
        StagesCountThatHadSprintJersey = 0;
        StagesCountThatHadMountainJersey = 0;
        StagesCountThatHadAdditionalJersey = 0;
    }

    /// <summary>
    /// Uses the team's configured leader when the team has static data; otherwise the first cyclist
    /// in the team list counts as leader. A cyclist without a team is never the leader.
    /// </summary>
    public bool IsLeader()
    {
        if (TeamData != null)
        {
            if (TeamData.StaticData != null)
            {
                return TeamData.StaticData.LeaderCyclistStaticDataRefrence == StaticData;
            }
            else
            {
                return TeamData.Cyclists[0] == this;
            }
        }
        return false;
    }

    /// <summary>
    /// Bike upgrade level plus the mean of the flat and mountain stats: bike level 3 with stats 50
    /// and 40 gives 3 + 45 = 48. Without a bike the bike part counts as 1.
    /// </summary>
    public float GetOverallValue()
    {
        int bikeLevelValue = 1;
        if (BikeData != null)
        {
            bikeLevelValue = BikeData.GetOverallUpgradesLevel();
        }

        float skillsValue = (StatFlatEaseWithTraining + StatMountainEaseWithTraining) / 2f;

        return bikeLevelValue + skillsValue;
    }

    /// <summary>
    /// Returns the current overall value plus one; the upgrade item does not enter the computation.
    /// </summary>
    public float GetOverallValueAfterBikeUpgrade(BikeUpgradeItem upgradeItem)
    {
        float overallNow = GetOverallValue();
        float overallNext = overallNow + 1;
        return overallNext;
    }

    /// <summary>
    /// Shifts the current value by the change in the mean of flat and mountain benefits, matching
    /// how every skill set adds those benefits. Current 4/2 (mean 3) and next 8/6 (mean 7) add 4.
    /// The result agrees with GetOverallValue only when currentBenefits is the TrainingData now in
    /// effect.
    /// </summary>
    public float GetOverallValueAfterTraining(TrainingBenefits currentBenefits, TrainingBenefits nextBenefits)
    {
        float overallNow = GetOverallValue();
        float overallNext = overallNow + ((nextBenefits.FlatBenefit + nextBenefits.MountainBenefit) / 2f - (currentBenefits.FlatBenefit + currentBenefits.MountainBenefit) / 2f);
        return overallNext;
    }

    public bool IsTeammate(Cyclist cyclist)
    {
        return IsTeammate(cyclist.Data);
    }

    /// <summary>
    /// Without a team nobody is a teammate. Any two cyclists on player teams count as teammates
    /// even if their TeamData objects differ; otherwise membership in this team's cyclist list
    /// decides.
    /// </summary>
    public bool IsTeammate(CyclistData cyclistData)
    {
        if (TeamData == null)
        {
            return false;
        }

        if (TeamData.IsPlayerTeam && cyclistData.TeamData.IsPlayerTeam)
        {
            return true;
        }

        return TeamData.Cyclists.Contains(cyclistData);
    }

    /// <summary>
    /// Looked up by cyclist id in the player state, so StaticData must be set.
    /// </summary>
    public bool IsBusyWithTour()
    {
        return GameDataManager.Instance.PlayerStateData.IsCyclistBusyWithTour(StaticData.CyclistId);
    }

    #endregion
}
