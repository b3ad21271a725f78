/*
 * Stores small per-profile string values through ES2. Turns downloaded spreadsheet rows, each a
 * string-keyed dictionary, into the game's static data objects, and parses map XML into stage
 * height profiles, gates and messages. Profile-scoped keys are built as key + "_" + the current
 * profile id, with TIMESTAMP_NAME appended for timestamps. Each spreadsheet loader reads its sheet
 * from DownloadedSpreadsheetData and removes it there before parsing any row. Call order matters:
 * LoadStaticTeamsData needs the lists from LoadStaticCyclistsData and LoadStaticJerseysData. The
 * career, event, daily challenge and head to head loaders also read bike reward and multi reward
 * configs from GameDataManager.Instance, so those must already be filled.
 */
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using System.IO;
using System.Xml;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Belvinia.Logging;
using System;
using UnityEngine;


/// <summary>
/// Static class with no fields of its own. Values live in ES2, in DownloadedSpreadsheetData or in
/// the objects each loader returns. The profile-keyed methods read
/// Singleton&lt;PlayerProfile&gt;.Instance.GetProfile().Id directly, so they need GetProfile() to
/// return a profile whenever they are called.
/// </summary>
public static class SaveHelper
{

    /// <summary>
    /// Sheet names used as lookup keys in DownloadedSpreadsheetData. A loader passes its constant
    /// first to LoadSpreadsheet and then to RemoveSpreadsheet, so renaming a sheet only means
    /// changing the constant here.
    /// </summary>
    public const string JERSEYS_SPREADSHEET_NAME                                    = "fenvalin2016_static_jerseys";
    public const string TEAMS_SPREADSHEET_NAME                                      = "fenvalin2016_static_teams";
    public const string CYCLISTS_SPREADSHEET_NAME                                   = "fenvalin2016_static_cyclists";
    public const string COMPETITIONS_SPREADSHEET_NAME                               = "fenvalin2016_static_competitions";
    public const string ETAPES_SPREADSHEET_NAME                                     = "fenvalin2016_static_etapes";
    public const string SEASONS_DIFFICULTIES_SPREADSHEET_NAME                       = "fenvalin2016_static_career_seasons_difficulty";
    public const string ETAPE_GATE_TYPES_SPREADSHEET_NAME                           = "fenvalin2016_static_etape_gate_types";
    public const string LEVELS_SPREADSHEET_NAME                                     = "fenvalin2016_static_leveldata";
    public const string TICKETS_SPREADSHEET_NAME                                    = "fenvalin2016_static_tickets";
    public const string WEEKLY_EVENTS_SPREADSHEET_NAME                              = "fenvalin2016_static_weekly_events";
    public const string BRONZE_EVENTS_SPREADSHEET_NAME                              = "fenvalin2016_static_bronze_events"; 
    public const string SILVER_EVENTS_SPREADSHEET_NAME                              = "fenvalin2016_static_silver_events";
    public const string GOLD_EVENTS_SPREADSHEET_NAME                                = "fenvalin2016_static_gold_events";
    public const string ONE_DAY_EVENTS_SPREADSHEET_NAME                             = "fenvalin2017_static_one_day_events";
    public const string PACK_EVENTS_SPREADSHEET_NAME                                = "fenvalin2017_static_pack_events";
    public const string MULTI_REWARDS_CONFIG_SPREADSHEET_NAME                       = "fenvalin2017_static_multi_rewards_config";
    public const string DAILY_CHALLENGES_SPREADSHEET_NAME                           = "fenvalin2016_static_daily_challenges";
    public const string HEAD_TO_HEAD_SPREADSHEET_NAME                               = "fenvalin2016_static_head_to_head";
    public const string BIKE_REWARDS_CONFIGS_SPREADSHEET_NAME                       = "fenvalin2016_static_bike_rewards_configs";
    public const string MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME                   = "fenvalin2016_static_multiplayer_additional_players";
    public const string ENVIRONMENTS_SPREADSHEET_NAME                               = "fenvalin2016_static_environments";
    public const string LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME                   = "fenvalin2016_static_leaguesLevelUpRewards";
    public const string FLAGS_NAMES_SPREADSHEET_NAME                                = "fenvalin2016_static_flags";
    public const string MORALE_INFLUENCES_SPREADSHEET_NAME                          = "fenvalin2016_static_morale_influences";
    public const string MORALE_ITEMS_COST_SPREADSHEET_NAME                          = "fenvalin2016_static_morale_items_cost";
    public const string MORALE_MAX_SPREADSHEET_NAME                                 = "fenvalin2016_static_morale_max";
    public const string TUTORIALS_SPREADSHEET_NAME                                  = "fenvalin2016_static_tutorials";
    public const string TUTORIAL_ADVICES_SPREADSHEET_NAME                           = "fenvalin2017_tutorial_advices";
    public const string SURVEYS_SPREADSHEET_NAME                                    = "fenvalin2016_static_surveys";
    public const string GAME_CONFIG_SPREADSHEET_NAME                                = "fenvalin2016_static_gameplay_config";
    /// <summary>
    /// Suffix placed after the profile-scoped key, which keeps timestamps in their own entry beside
    /// the value they belong to. For key "Shop" and profile id 42, the value lives at "Shop_42" and
    /// its timestamp at "Shop_42.timestamp".
    /// </summary>
    public const string TIMESTAMP_NAME                                              = ".timestamp";
    public const string CLAN_REWARD_SPREADSHEET_NAME                                = "fenvalin2017_static_clan_reward_config";
    public const string CLAN_MARKET_BIKEPARTS_SPREADSHEET_NAME                      = "fenvalin2017_static_bike_exchange_config";
    public const string CLAN_MARKET_REQUEST_TIME_LIMITATIONS_SPREADSHEET_NAME       = "fenvalin2017_static_bike_exchange_market_times_config";
    public const string STARTER_PACK_AVAILIBILITY_TIME_NAME                        = "fenvalin_static_starter_pack_availibility_time";
    public const string CUSTOM_MESSAGE_SPREADSHEET_NAME                             = "fenvalin2017_static_enter_game_information_popup";
    public const string DAILY_REWARDS_SPREADSHEET_NAME                              = "fenvalin2017_static_daily_rewards_data";
    public const string CAREER_TWEETS_SPREADSHEET_NAME                              = "fenvalin2017_static_career_tweets_data";
    public const string WHEEL_OF_FORTUNE_CONFIGS_SPREADSHEET_NAME                   = "fenvalin2017_static_wheel_of_fortune_rewards";
    public const string PROMOTIONS_SPREADSHEET_NAME                                 = "fenvalin2017_static_promotions";


    /// <summary>
    /// Writes the version under the fixed key "DataVersion" with no profile suffix. Unlike
    /// SaveData(key, value), the stored version is not scoped to a profile.
    /// </summary>
    public static void SaveDataVersion(string version)
    {
        string key = "DataVersion";
        ES2.Save(version, key);
    }




    /// <summary>
    /// Returns string.Empty rather than null when nothing was saved. A missing version therefore
    /// compares unequal to any non-empty version string, and callers need no null check.
    /// </summary>
    public static string LoadDataVersion()
    {
        string key = "DataVersion";
        return ES2.Exists(key) ? ES2.Load<string>(key) : string.Empty;
    }



    /// <summary>
    /// Stores the literal string "true" under the key exactly as given. It writes to the bare key,
    /// whereas HasSavedData and LoadData append "_" and the profile id before they look anything
    /// up.
    /// </summary>
    public static void SaveData(string key)
    {
        ES2.Save("true", key);
    }


    /// <summary>
    /// Scopes the key to the current profile: key "Shop" with profile id 42 is stored as "Shop_42".
    /// Reassigning the parameter only changes the local copy, so the caller's string stays as it
    /// was.
    /// </summary>
    public static void SaveData(string key, string value)
    {
        key = key + "_" + Singleton<PlayerProfile>.Instance.GetProfile().Id;
        ES2.Save(value, key);
    }




    /// <summary>
    /// Builds the same profile-scoped key as SaveData(key, value) and then appends TIMESTAMP_NAME.
    /// A value and its timestamp can therefore share one base key without overwriting each other.
    /// </summary>
    public static void SaveTimestamp(string key, string value)
    {
        key = key + "_" + Singleton<PlayerProfile>.Instance.GetProfile().Id;
        ES2.Save(value, key + TIMESTAMP_NAME);
    }







    /// <summary>
    /// Looks up the profile-scoped key that SaveData(key, value) writes. It does not see the
    /// timestamp entry, nor the bare key written by the one-argument SaveData.
    /// </summary>
    public static bool HasSavedData(string key)
    {
        key = key + "_" + Singleton<PlayerProfile>.Instance.GetProfile().Id;

        return ES2.Exists(key);
    }




    /// <summary>
    /// Returns null, not an empty string, when the profile-scoped key is absent, so callers can
    /// tell a missing value from a stored empty one.
    /// </summary>
    public static string LoadData(string key)
    {
        key = key + "_" + Singleton<PlayerProfile>.Instance.GetProfile().Id;

        return ES2.Exists(key) ? ES2.Load<string>(key) : null;
    }








    /// <summary>
    /// Builds key + "_" + id + TIMESTAMP_NAME in one expression, the same order SaveTimestamp uses.
    /// Both methods must keep this order or saved timestamps can no longer be found. Returns null
    /// when nothing is stored.
    /// </summary>
    public static string LoadTimestamp(string key)
    {
        key = key + "_" + Singleton<PlayerProfile>.Instance.GetProfile().Id + TIMESTAMP_NAME;

        return ES2.Exists(key) ? ES2.Load<string>(key) : null;
    }




    /// <summary>
    /// Hands the key to ES2.Delete unchanged, with no profile suffix. To remove a value stored by
    /// SaveData(key, value), the caller has to pass the full suffixed key, such as "Shop_42".
    /// </summary>
    public static void DeleteData(string key)
    {
        ES2.Delete(key);
    }

    /// <summary>
    /// Builds the gate scoring table for each competition type, keyed by the sheet's type column.
    /// Dictionary.Add throws ArgumentException if two rows share a type, so the sheet must hold at
    /// most one row per type.
    /// </summary>
    public static Dictionary<int, EtapeGateTypeStaticData> LoadStaticEtapeGateTypesData()
    {
        Dictionary<int, EtapeGateTypeStaticData> dataDictionary = new Dictionary<int, EtapeGateTypeStaticData>();

        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(ETAPE_GATE_TYPES_SPREADSHEET_NAME);
        // The sheet is removed right after it is read and before any row is parsed. If a later row
        // throws, the sheet is already gone from DownloadedSpreadsheetData. The other loaders
        // follow the same read-then-remove order.
        DownloadedSpreadsheetData.RemoveSpreadsheet(ETAPE_GATE_TYPES_SPREADSHEET_NAME);

        // Each row is cast to Dictionary<string, object>, so a row of another type throws
        // InvalidCastException. A missing column throws KeyNotFoundException, and a non-integer
        // cell makes int.Parse throw. Any of these aborts the whole load.
        foreach (Dictionary<string, object> entry in data)
        {
            EtapeGateTypeStaticData staticData = new EtapeGateTypeStaticData();

            // The same parsed number is the dictionary key and, cast to CompetitionType, the
            // stored type. The key therefore always equals (int)CompetitionTypeId for that entry.
            int typeId = int.Parse(entry["type"].ToString());

            staticData.CompetitionTypeId = (CompetitionType)typeId;
            // Only the value 1 turns doubling on; 0, 2 or any other integer leaves it off.
            staticData.ShouldPointsBeDoubledForMountainGatesOnFinishLine = int.Parse(entry["mountain_finish_double"].ToString()) == 1;
            // Each point column is a separate string turned into an int array by
            // Helpers.ParseStringToIntArray. This method applies no length check, so arrays of
            // different lengths per column pass through as they are.
            staticData.SprintFinishFlat = Helpers.ParseStringToIntArray(entry["sprint_finish_flat"].ToString());
            staticData.SprintFinishMediumMountains = Helpers.ParseStringToIntArray(entry["sprint_finish_medium"].ToString());
            staticData.SprintFinishHardMountains = Helpers.ParseStringToIntArray(entry["sprint_finish_hard"].ToString());
            staticData.SprintFinishTimeTrial = Helpers.ParseStringToIntArray(entry["sprint_finish_time_trial"].ToString());
            staticData.SprintIntermediate = Helpers.ParseStringToIntArray(entry["sprint_intermediate"].ToString());
            staticData.MountainHC = Helpers.ParseStringToIntArray(entry["mountain_hc"].ToString());
            staticData.MountainCAT1 = Helpers.ParseStringToIntArray(entry["mountain_1"].ToString());
            staticData.MountainCAT2 = Helpers.ParseStringToIntArray(entry["mountain_2"].ToString());
            staticData.MountainCAT3 = Helpers.ParseStringToIntArray(entry["mountain_3"].ToString());
            staticData.MountainCAT4 = Helpers.ParseStringToIntArray(entry["mountain_4"].ToString());
            staticData.BonusTimeOnArrival = Helpers.ParseStringToIntArray(entry["bonus_time"].ToString());

            dataDictionary.Add(typeId, staticData);

        }

        return dataDictionary;
    }

    /// <summary>
    /// Returns jerseys in sheet order. JerseyColors is filled in color1, color2, color3 order, so
    /// index 0 always comes from color1.
    /// </summary>
    public static List<JerseyStaticData> LoadStaticJerseysData()
    {
        List<JerseyStaticData> dataList = new List<JerseyStaticData>();

        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(JERSEYS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(JERSEYS_SPREADSHEET_NAME);

        foreach (Dictionary<string, object> entry in data)
        {
            JerseyStaticData staticData = new JerseyStaticData();
            staticData.JerseyDataId                 = int.Parse(entry["id"].ToString());
            // Every '#' is removed before Helpers.GetColorFromHex runs, so "#FF0000" and "FF0000"
            // reach it as the same string.
            staticData.JerseyColors.Add(Helpers.GetColorFromHex(entry["color1"].ToString().Replace("#", string.Empty)));
            staticData.JerseyColors.Add(Helpers.GetColorFromHex(entry["color2"].ToString().Replace("#", string.Empty)));
            staticData.JerseyColors.Add(Helpers.GetColorFromHex(entry["color3"].ToString().Replace("#", string.Empty)));
            staticData.JerseyPatternId              = int.Parse(entry["pattern_id"].ToString());
            staticData.Cost                         = int.Parse(entry["cost"].ToString());
            staticData.Name                         = entry["name"].ToString();
            // The league number is cast to LeagueCategory without a range check, so an undefined
            // number is stored as it is.
            staticData.League                       = (LeagueCategory)int.Parse(entry["league"].ToString());

            dataList.Add(staticData);
        }

        return dataList;
    }

    /// <summary>
    /// Needs both lists already loaded: cyclists from LoadStaticCyclistsData and jerseys from
    /// LoadStaticJerseysData. Besides returning teams, it changes the passed cyclist objects by
    /// setting TeamStaticDataReference and IsLeader. Teams and cyclists then point at each other
    /// through shared objects.
    /// </summary>
    public static List<TeamStaticData> LoadStaticTeamsData(List<CyclistStaticData> cyclistsStaticDataList, List<JerseyStaticData> jerseyStaticDataList)
    {
        List<TeamStaticData> dataList = new List<TeamStaticData>();

        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(TEAMS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(TEAMS_SPREADSHEET_NAME);

        foreach (Dictionary<string, object> entry in data)
        {
            TeamStaticData staticData = new TeamStaticData();
            staticData.TeamId = int.Parse(entry["id"].ToString());
            // Removes " junior" and " senior" wherever they occur, so "Blue Riders senior" becomes
            // "Blue Riders". Cyclist names get the same treatment in LoadStaticCyclistsData.
            staticData.Name = entry["name"].ToString().Replace(" junior", string.Empty).Replace(" senior", string.Empty);
            staticData.Nationality = entry["nationality"].ToString();

            // The five rider columns must each hold an integer; an empty cell makes int.Parse
            // throw even if the team has fewer riders.
            int cyclist1IdFromCsv = int.Parse(entry["rider1"].ToString());
            int cyclist2IdFromCsv = int.Parse(entry["rider2"].ToString());
            int cyclist3IdFromCsv = int.Parse(entry["rider3"].ToString());
            int cyclist4IdFromCsv = int.Parse(entry["rider4"].ToString());
            int cyclist5IdFromCsv = int.Parse(entry["rider5"].ToString());
            staticData.CyclistsStaticDataReferencesList = new List<CyclistStaticData>();
            // Scans the whole cyclist list once per team, so the work grows with teams times
            // cyclists. Members are added in the cyclist list's order, not in rider1 to rider5
            // order. A rider id with no matching cyclist is skipped without error, which leaves
            // fewer than five members.
            for (int i = 0; i < cyclistsStaticDataList.Count; i++)
            {
                CyclistStaticData currentCyclistStaticData = cyclistsStaticDataList[i];
                if (currentCyclistStaticData.CyclistId == cyclist1IdFromCsv || currentCyclistStaticData.CyclistId == cyclist2IdFromCsv || currentCyclistStaticData.CyclistId == cyclist3IdFromCsv || currentCyclistStaticData.CyclistId == cyclist4IdFromCsv || currentCyclistStaticData.CyclistId == cyclist5IdFromCsv)
                {
                    staticData.CyclistsStaticDataReferencesList.Add(currentCyclistStaticData);
                    // If one cyclist id appears in two teams, both member lists include that
                    // cyclist. The back reference points to whichever team row comes later,
                    // because each assignment overwrites the one before.
                    currentCyclistStaticData.TeamStaticDataReference = staticData;
                }

                // rider1 decides the leader. If rider1 matches no cyclist,
                // LeaderCyclistStaticDataRefrence is not set here and no cyclist of this team gets
                // IsLeader.
                if (currentCyclistStaticData.CyclistId == cyclist1IdFromCsv)
                {
                    staticData.LeaderCyclistStaticDataRefrence = currentCyclistStaticData;
                    currentCyclistStaticData.IsLeader = true;
                }
            }

            int jerseyId = int.Parse(entry["jersey_id"].ToString());
            // List.Find returns null when no jersey has that id. A bad jersey_id therefore leaves
            // JerseyStaticDataReference null instead of throwing.
            staticData.JerseyStaticDataReference = jerseyStaticDataList.Find(j => j.JerseyDataId == jerseyId);

            dataList.Add(staticData);
        }

        return dataList;
    }

    /// <summary>
    /// Builds cyclists in sheet order. TeamStaticDataReference and IsLeader start as null and
    /// false, so LoadStaticTeamsData, run later with this list, is what sets them.
    /// </summary>
    public static List<CyclistStaticData> LoadStaticCyclistsData()
    {
        List<CyclistStaticData> dataList = new List<CyclistStaticData>();

        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CYCLISTS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CYCLISTS_SPREADSHEET_NAME);

        foreach (Dictionary<string, object> entry in data)
        {
            CyclistStaticData staticData = new CyclistStaticData();
            staticData.CyclistId                        = int.Parse(entry["cyclist_id"].ToString());
            // Same " junior" and " senior" removal as team names, e.g. "Adam senior" becomes
            // "Adam".
            staticData.Name                             = entry["name"].ToString().Replace(" junior", string.Empty).Replace(" senior", string.Empty);
            staticData.Age                              = int.Parse(entry["age"].ToString());
            // Weight goes through Helpers.StringToFloat, while height and age use int.Parse. A
            // fractional height such as "180.5" makes int.Parse throw.
            staticData.Weight                           = Helpers.StringToFloat(entry["weight"].ToString());
            staticData.Height                           = int.Parse(entry["height"].ToString());
            staticData.Nationality                      = entry["nationality"].ToString();
            staticData.Portrait                         = entry["portrait"].ToString();
            staticData.AvailableInShop                  = Helpers.StringToBool(entry["shop_visible"].ToString());
            // speciality and league are cast to their enums without validation, so an unknown
            // number is kept as an undefined enum value.
            staticData.Type                             = (CyclistType)int.Parse(entry["speciality"].ToString());
            staticData.LeagueLevel                      = (LeagueCategory)int.Parse(entry["league"].ToString());
            staticData.TeamStaticDataReference          = null;
            staticData.IsLeader                         = false;
            // Columns action1 to action11 are raw strings handed to the CyclistSkillsSetStaticData
            // constructor, which parses them. The pairing of each action column with a skill field
            // is defined only in these lines.
            staticData.PelotonSkill                     = new CyclistSkillsSetStaticData(entry["action1"].ToString());
            staticData.SharingEffortSkill               = new CyclistSkillsSetStaticData(entry["action2"].ToString());
            staticData.PuttingEffortSkill               = new CyclistSkillsSetStaticData(entry["action3"].ToString());
            staticData.SlipstreamingSkill               = new CyclistSkillsSetStaticData(entry["action4"].ToString());
            staticData.CreateTrainSkill                 = new CyclistSkillsSetStaticData(entry["action5"].ToString());
            staticData.AttackWithTrainSkill             = new CyclistSkillsSetStaticData(entry["action6"].ToString());
            staticData.SprintingWithTeammateSkill       = new CyclistSkillsSetStaticData(entry["action7"].ToString());
            staticData.GivingAllSkill                   = new CyclistSkillsSetStaticData(entry["action8"].ToString());
            staticData.TryToEscapeSkill                 = new CyclistSkillsSetStaticData(entry["action9"].ToString());
            staticData.FollowEscapeSkill                = new CyclistSkillsSetStaticData(entry["action10"].ToString());
            staticData.AwaitAndTryToFinishSkill         = new CyclistSkillsSetStaticData(entry["action11"].ToString());

            dataList.Add(staticData);
        }

        return dataList;
    }

    /// <summary>
    /// Builds the career in two passes: competitions first, then etapes attached to them by c_id.
    /// The etape pass searches dataTemplate.Competitions, so the passes cannot be swapped. Both
    /// passes resolve bike reward configs through
    /// GameDataManager.Instance.BikeRewardsConfigsStaticData, which must already hold them.
    /// </summary>
    public static CareerStaticData LoadStaticCareerData()
    {
        CareerStaticData dataTemplate = new CareerStaticData();

        List<object> competitionsData = DownloadedSpreadsheetData.LoadSpreadsheet(COMPETITIONS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(COMPETITIONS_SPREADSHEET_NAME);

        foreach (Dictionary<string, object> entry in competitionsData)
        {
            CompetitionStaticData competitionStaticData     = new CompetitionStaticData();
            competitionStaticData.CompetitionId             = int.Parse(entry["id"].ToString());
            // Competitions are added in sheet order. Order is stored as read and is not used to
            // sort anything here.
            competitionStaticData.Order                     = int.Parse(entry["order"].ToString());
            competitionStaticData.IsActive                  = int.Parse(entry["active"].ToString()) == 1;
            competitionStaticData.NameLocalizationId        = entry["name"].ToString();
            competitionStaticData.BoxImageName              = entry["box_img"].ToString();
            competitionStaticData.LogoImageName             = entry["logo"].ToString();
            competitionStaticData.LogoImageAssetBundle      = entry["lo_bu"].ToString();
            competitionStaticData.TypeRawValue              = int.Parse(entry["type"].ToString());

            // TypeRawValue keeps the sheet number, and Type is derived from it. 1 selects the type
            // under case 1, while 0 and any other value, such as 2 or -1, fall to the default
            // case's type.
            switch (competitionStaticData.TypeRawValue)
            {
                case 0:
                default:
                    competitionStaticData.Type = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
                    break;

                case 1:
                    competitionStaticData.Type = CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION;
                    break;
            }


            // The highest league digit in the comma list decides the set. "3" anywhere adds GOLD,
            // SILVER and BRONZE; otherwise "2" adds SILVER and BRONZE; otherwise "1" adds BRONZE.
            // For "1,3" the result is all three leagues, and an empty or unmatched cell leaves the
            // list empty. Items must match exactly, so " 3" with a space does not count.
            competitionStaticData.AllowedRiders             = new List<LeagueCategory>();
            string allowedRidersString = entry["allowed_riders"].ToString();
            string[] allowedRidersStringCorrectFormat = allowedRidersString.Split(',');
            if (allowedRidersStringCorrectFormat.Contains("3"))
            {
                competitionStaticData.AllowedRiders.Add(LeagueCategory.GOLD);
                competitionStaticData.AllowedRiders.Add(LeagueCategory.SILVER);
                competitionStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
            }
            else if (allowedRidersStringCorrectFormat.Contains("2"))
            {
                competitionStaticData.AllowedRiders.Add(LeagueCategory.SILVER);
                competitionStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
            }
            else if (allowedRidersStringCorrectFormat.Contains("1"))
            {
                competitionStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
            }


            competitionStaticData.ParticipatingTeamsIdList              = new List<int>();
            competitionStaticData.ParticipatingTeamsOverridenStrengthsList = new List<float>();

            // Each comma item has the form teamId-strength, e.g. "12-1.5,7-0.9" gives ids [12, 7]
            // and strengths [1.5, 0.9], and the two lists stay index-aligned. An item without '-'
            // throws IndexOutOfRangeException at teamDataString[1]. An empty cell throws in
            // int.Parse.
            string participatingTeamsString = entry["teams"].ToString();
            string[] participatingTeamsStringCorrectFormat = participatingTeamsString.Split(',');
            for (int i = 0; i < participatingTeamsStringCorrectFormat.Length; i++)
            {
                string[] teamDataString = participatingTeamsStringCorrectFormat[i].Split('-');
                int teamId = int.Parse(teamDataString[0]);
                float teamOverrideStrength = Helpers.StringToFloat(teamDataString[1]);
                
                competitionStaticData.ParticipatingTeamsIdList.Add(teamId);
                competitionStaticData.ParticipatingTeamsOverridenStrengthsList.Add(teamOverrideStrength);
            }


            competitionStaticData.RecommendedBikeLevel                      = int.Parse(entry["recom_bike"].ToString());
            // The team rating is parsed as a float and truncated to int, so "45.9" becomes 45.
            competitionStaticData.RecommendedTeamRating                     = (int)Helpers.StringToFloat(entry["recom_team"].ToString());

            // The optional recom column is split on both '/' and '-'. "40/30-1.2-1.05" yields
            // ["40", "30", "1.2", "1.05"], and items 2 and 3 become the bike and team season
            // multipliers, here 1.2 and 1.05. When the column is absent or has too few parts, each
            // missing multiplier defaults to 1.1.
            string recommendedMaybeWithMultipliers = entry.ContainsKey("recom") ? entry["recom"].ToString() : null;
            string[] recommendedRatingsStringCorrectFormat = recommendedMaybeWithMultipliers != null ? recommendedMaybeWithMultipliers.Split(new char[] { '/', '-' }) : null;

            competitionStaticData.RecommendedBikeLevelSeasonMultiplier      = recommendedRatingsStringCorrectFormat != null && recommendedRatingsStringCorrectFormat.Length > 2 ? Helpers.StringToFloat(recommendedRatingsStringCorrectFormat[2]) : 1.1f;
            competitionStaticData.RecommendedTeamLevelSeasonMultiplier      = recommendedRatingsStringCorrectFormat != null && recommendedRatingsStringCorrectFormat.Length > 3 ? Helpers.StringToFloat(recommendedRatingsStringCorrectFormat[3]) : 1.1f;

            competitionStaticData.ImageName                 = entry["image"].ToString();
            competitionStaticData.ImageBundleName           = entry["i_bundle"].ToString();

            // RestDaysList stays null unless at least one value is positive: "0" leaves it null,
            // while "5,0,12" gives [5, 12]. Code reading it has to treat null as "no rest days".
            // An empty cell throws in int.Parse.
            competitionStaticData.RestDaysList = null;
            string restDaysString = entry["rest_days"].ToString();
            string[] restDaysStringCorrectFormat = restDaysString.Split(',');
            for (int i = 0; i < restDaysStringCorrectFormat.Length; i++)
            {
                int restDay = int.Parse(restDaysStringCorrectFormat[i]);
                if (restDay > 0)
                {
                    if (competitionStaticData.RestDaysList == null)
                    {
                        competitionStaticData.RestDaysList = new List<int>();
                    }
                    competitionStaticData.RestDaysList.Add(restDay);
                }
            }

            // replace_max must be an integer; no default is applied when it is missing.
            competitionStaticData.MaxReplacementsAllowed                = int.Parse(entry["replace_max"].ToString());

            competitionStaticData.ObjectivesStaticData                  = new CompetitionObjectivesStaticData();
            // Objective columns are comma-separated integer lists parsed by GetListFromString, so
            // "100,200,300" gives [100, 200, 300]. An empty cell throws because int.Parse fails on
            // the empty item.
            competitionStaticData.ObjectivesStaticData.RewardSoftCurrency = GetListFromString(entry["o_reward_soft"].ToString());
            competitionStaticData.ObjectivesStaticData.RewardPlayerExperience = GetListFromString(entry["o_reward_xp"].ToString());



            // Bike reward config ids are turned into objects from
            // GameDataManager.Instance.BikeRewardsConfigsStaticData. An id with no match adds
            // null, which keeps positions aligned with the id list. The lambda captures the loop
            // variable i, but Find runs at once within the same pass, so each lookup sees the
            // current index.
            List<int> bikeRewardsConfigIds = GetListFromString(entry["o_reward_bike_conf"].ToString(), ',');
            List<BikeRewardsConfigsStaticData> bikeRewardConfigs = new List<BikeRewardsConfigsStaticData>();
            for (int i = 0; i < bikeRewardsConfigIds.Count; i++)
            {
                bikeRewardConfigs.Add(GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == bikeRewardsConfigIds[i]));
            }
            competitionStaticData.ObjectivesStaticData.RewardBikeConfig = bikeRewardConfigs;


            competitionStaticData.ObjectivesStaticData.RewardBikeCount = GetListFromString(entry["o_reward_bike_count"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTop1Amount = GetListFromString(entry["o_top1_amount"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopX = GetListFromString(entry["o_topx"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXAmount = GetListFromString(entry["o_topx_amount"].ToString());
            competitionStaticData.ObjectivesStaticData.SprintPointsToGather = GetListFromString(entry["o_sprint_points"].ToString());
            competitionStaticData.ObjectivesStaticData.MountainPointsToGather = GetListFromString(entry["o_mount_points"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXTimeRanking = GetListFromString(entry["o_topx_time"].ToString());
            competitionStaticData.ObjectivesStaticData.DefendTimeRankingJerseyXTimes = GetListFromString(entry["o_time_defend"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXSprintRanking = GetListFromString(entry["o_topx_sprint"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXSprintRankingAmount = GetListFromString(entry["o_topx_sprint_amount"].ToString());
            competitionStaticData.ObjectivesStaticData.DefendSprintRankingJerseyXTimes = GetListFromString(entry["o_sprint_defend"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXMountainRanking = GetListFromString(entry["o_topx_mount"].ToString());
            competitionStaticData.ObjectivesStaticData.BeTopXMountainRankingAmount = GetListFromString(entry["o_topx_mount_amount"].ToString());
            competitionStaticData.ObjectivesStaticData.DefendMountainRankingJerseyXTimes = GetListFromString(entry["o_mount_defend"].ToString());

            // Starts empty and is filled by the etape pass below. A competition without etapes
            // ends with an empty list rather than null.
            competitionStaticData.EtapeStaticDataList                   = new List<EtapeStaticData>();

            dataTemplate.Competitions.Add(competitionStaticData);
        }

        List<object> etapesData = DownloadedSpreadsheetData.LoadSpreadsheet(ETAPES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(ETAPES_SPREADSHEET_NAME);

        // Etapes are appended to their competition in sheet order. num is stored as read and is
        // not used for sorting, so the sheet should list stages in the order they are meant to
        // appear.
        foreach (Dictionary<string, object> entry in etapesData)
        {
            EtapeStaticData etapeStaticData = new EtapeStaticData();
            etapeStaticData.CompetitionId               = int.Parse(entry["c_id"].ToString());
            // The etape id is parsed as long, unlike the int ids used elsewhere in this loader.
            etapeStaticData.EtapeId                     = long.Parse(entry["id"].ToString());
            etapeStaticData.EtapeNumber                 = int.Parse(entry["num"].ToString());
            etapeStaticData.NameLocalizationId          = entry["name"].ToString();
            etapeStaticData.NameLocalizationParam       = entry["name_p"].ToString();
            etapeStaticData.DayOfTheWeek                = int.Parse(entry["weekday"].ToString());
            etapeStaticData.DayOfTheMonth               = int.Parse(entry["day"].ToString());
            etapeStaticData.Month                       = int.Parse(entry["month"].ToString());
            etapeStaticData.Year                        = int.Parse(entry["year"].ToString());
            etapeStaticData.StartCity                   = entry["s_city"].ToString();
            etapeStaticData.EndCity                     = entry["e_city"].ToString();
            // Distance is parsed as a float and truncated, so "98.7" becomes 98.
            etapeStaticData.DistanceKM                  = (int)Helpers.StringToFloat(entry["dist"].ToString());
            // mode, finish, terrain and sub_t are cast to their enums without range checks.
            etapeStaticData.Type                        = (EtapeType)int.Parse(entry["mode"].ToString());
            etapeStaticData.BestTimeTrialTime           = Helpers.StringToFloat(entry["b_tt"].ToString());
            etapeStaticData.WorstTimeTrialTime          = Helpers.StringToFloat(entry["w_tt"].ToString());
            etapeStaticData.DifficultyMultiplier        = Helpers.StringToFloat(entry["difficulty_mul"].ToString());
            etapeStaticData.PlayerEnergyMultiplier = Helpers.StringToFloat(entry["pl_ener"].ToString());
            etapeStaticData.MapFileName                 = entry["map"].ToString();
            etapeStaticData.EnvironmentTypeName         = entry["env"].ToString();
            etapeStaticData.FinishType                  = (EtapeFinishType)int.Parse(entry["finish"].ToString());
            etapeStaticData.TimeSpaceContinuumCurvatureParam = Helpers.StringToFloat(entry["time_s"].ToString());
            etapeStaticData.TimeFakingMultiplicator     = Helpers.StringToFloat(entry["time_m"].ToString());
            etapeStaticData.TerrainType                 = (EtapeTerrainType)int.Parse(entry["terrain"].ToString());
            etapeStaticData.SubType                     = (EtapeSubType)int.Parse(entry["sub_t"].ToString());
            etapeStaticData.IsMythical                  = int.Parse(entry["is_myth"].ToString()) == 1;
            etapeStaticData.Country                     = entry["cntr"].ToString();

            etapeStaticData.ObjectivesStaticData        = new EtapeObjectivesStaticData();
            etapeStaticData.ObjectivesStaticData.RewardSoftCurrency = int.Parse(entry["o_reward_soft"].ToString());
            etapeStaticData.ObjectivesStaticData.RewardPlayerExperience = int.Parse(entry["o_reward_xp"].ToString());
            // The bike config is matched against o_rew_bike_conf, and the cell is parsed again for
            // every element Find tests; no match yields null. Unlike competitions, etape
            // objectives are single integers, not lists.
            etapeStaticData.ObjectivesStaticData.RewardBikeConf = GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == int.Parse(entry["o_rew_bike_conf"].ToString()));
            etapeStaticData.ObjectivesStaticData.RewardBikeCount = int.Parse(entry["o_rew_bike_count"].ToString());
            etapeStaticData.ObjectivesStaticData.BeTopX = int.Parse(entry["o_topx"].ToString());
            etapeStaticData.ObjectivesStaticData.SprintPointsToGather = int.Parse(entry["o_sprint_points"].ToString());
            etapeStaticData.ObjectivesStaticData.MountainPointsToGather = int.Parse(entry["o_mount_points"].ToString());

            // An etape whose c_id matches no parsed competition is built but then dropped: it is
            // attached nowhere and does not appear in the returned data.
            CompetitionStaticData referenceCompetition = dataTemplate.Competitions.Find(c => c.CompetitionId == etapeStaticData.CompetitionId);
            if (referenceCompetition != null)
            {
                referenceCompetition.EtapeStaticDataList.Add(etapeStaticData);
            }
        }

        return dataTemplate;
    }

    /// <summary>
    /// Returns multipliers in row order and keeps no other column. A row's position in the list is
    /// the only link to how it is used.
    /// </summary>
    public static List<float> LoadCareerSeasonsDifficulties()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(SEASONS_DIFFICULTIES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(SEASONS_DIFFICULTIES_SPREADSHEET_NAME);
        List<float> multipierList = new List<float>();
        foreach (Dictionary<string, object> entry in data)
        {
            float multiplier = Helpers.StringToFloat(entry["multiplier"].ToString());
            multipierList.Add(multiplier);
        }

        return multipierList;
    }

    /// <summary>
    /// Splits on one separator, ',' by default, and parses each item with int.Parse: "3;5;8" with
    /// ';' gives [3, 5, 8]. Empty items are not skipped, so "3,,5" or an empty string throws
    /// FormatException. Spaces around a number are accepted by int.Parse.
    /// </summary>
    static List<int> GetListFromString(string values, char splittingChar = ',')
    {
        List<int> resultList = new List<int>();
        
        string[] allIntsToConvert = values.Split(splittingChar);

        for (int i = 0; i < allIntsToConvert.Length; i++)
        {
            int convertedInt = int.Parse(allIntsToConvert[i]);
            resultList.Add(convertedInt);
        }

        return resultList;
    }

    /// <summary>
    /// Same split as GetListFromString, but each item goes through Helpers.StringToFloat.
    /// LoadBikeRewardsConfigsStaticData uses it with ';', e.g. "0.5;0.3;0.2" gives three floats.
    /// </summary>
    static List<float> GetFloatListFromString(string values, char splittingChar = ',')
    {
        List<float> resultList = new List<float>();
        
        string[] allIntsToConvert = values.Split(splittingChar);

        for (int i = 0; i < allIntsToConvert.Length; i++)
        {
            float convertedFloat = Helpers.StringToFloat(allIntsToConvert[i]);
            resultList.Add(convertedFloat);
        }

        return resultList;
    }

    /// <summary>
    /// Loads the map text from Resources at "Data/Maps/" plus MapFileName and parses it with the
    /// overload below. If no TextAsset exists at that path, mapAsset is null and reading .text
    /// throws NullReferenceException.
    /// </summary>
    public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etapeData)
    {
        TextAsset mapAsset = Resources.Load("Data/Maps/" + etapeData.MapFileName) as TextAsset;

        LoadStaticEtapeGatesAndMessages(etapeData, mapAsset.text);
    }

    /// <summary>
    /// Parses map XML into the given etape. The "data" element supplies the road row, turned into
    /// RawData heights, and the gate row, turned into gates including start and finish. Each
    /// "objectgroup" supplies objects that either add properties to a gate at the same tile or
    /// become messages. Gates must exist before an objectgroup is read, so the data element has to
    /// come earlier in the XML, or every object becomes a message.
    /// </summary>
    public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etapeData, string mapFileText)
    {
        List<EtapeGateStaticData> dataEtapeGatesList = new List<EtapeGateStaticData>();
        List<EtapeMessageStaticData> dataEtapeMessagesList = new List<EtapeMessageStaticData>();

        StringReader xmlStringReader = new StringReader(mapFileText);

        //get xml data
        using (XmlReader xmlReader = XmlReader.Create(xmlStringReader))
        {
            while (xmlReader.Read())
            {
                if (xmlReader.IsStartElement())
                {
                    switch (xmlReader.Name)
                    {
                        case "data":
                            // Moves from the data start tag to the next node, whose Value is taken
                            // as line-separated rows.
                            xmlReader.Read();
                            StringReader mapLayerData = new StringReader(xmlReader.Value);

                            // The first line is read and discarded. The second line is the road
                            // row and the third the gate row, so their order in the text is fixed.
                            string firstLine = mapLayerData.ReadLine();

                            string layerDataStatusRow = mapLayerData.ReadLine();
                            string[] layerDataStatusRowArray = layerDataStatusRow.Split(',');
                            string[] mapArrayValues = new string[layerDataStatusRowArray.Length];
                            for (int index = 0; index < mapArrayValues.Length; index++)
                            {
                                mapArrayValues[index] = layerDataStatusRowArray[index];
                            }

                            // Builds a running height profile that starts at 0. LIGHT_ASC adds 1,
                            // HARD_ASC adds 2, LIGHT_DESC subtracts 1 and HARD_DESC subtracts 2;
                            // any other road type keeps the level. The height after road item j is
                            // stored at index j+1.
                            int[] rawDataTable = new int[mapArrayValues.Length];
                            int i = 1;
                            int rawHeightValue = 0;

                            rawDataTable[0] = rawHeightValue;

                            // The last split item of the road row is never mapped. For items
                            // LIGHT_ASC, HARD_ASC, LIGHT_DESC plus a trailing fourth item, RawData
                            // becomes [0, 1, 3, 2]: four entries for a row of four items.
                            for (int j = 0; j < (mapArrayValues.Length - 1); j++)
                            {
                                string mapItemString = mapArrayValues[j];
                                MapRoadType currentMapRoadType = MapRoadType_TMXMapping.GetMapRoadType(mapItemString);

                                if (currentMapRoadType == MapRoadType.LIGHT_ASC)
                                {
                                    rawHeightValue++;
                                }
                                else if (currentMapRoadType == MapRoadType.HARD_ASC)
                                {
                                    rawHeightValue += 2;
                                }
                                else if (currentMapRoadType == MapRoadType.LIGHT_DESC)
                                {
                                    rawHeightValue -= 1;
                                }
                                else if (currentMapRoadType == MapRoadType.HARD_DESC)
                                {
                                    rawHeightValue -= 2;
                                }

                                rawDataTable[i] = rawHeightValue;
                                i++;
                            }
                            etapeData.RawData = rawDataTable;

                            //check gates:
                            string dataEtapeLayerStatusRow = mapLayerData.ReadLine();
                            // Walks the gate row up to but not including its last split item. For
                            // a row of n items, tiles 0 to n-2 are examined.
                            string[] dataEtapeLayerStatusRowArray = dataEtapeLayerStatusRow.Split(',');

                            for (int j = 0; j < dataEtapeLayerStatusRowArray.Length - 1; j++)
                            {
                                EtapeGateType gateType = EtapeGateType.NONE;
                                // Convert.ToInt32 throws on a cell that is not an integer. The
                                // switch maps only the listed values to gate types; any other
                                // integer leaves the type NONE and creates no gate.
                                switch (System.Convert.ToInt32(dataEtapeLayerStatusRowArray[j]))
                                {
                                    //hardcoded, its my gates ids from tiled
                                    case 21:
                                        gateType = EtapeGateType.GATE_TYPE_RESTOCK;
                                        break;
                                    case 20:
                                        gateType = EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT;
                                        break;
                                    case 33:
                                        gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_HC;
                                        break;
                                    case 34:
                                        gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_1;
                                        break;
                                    case 35:
                                        gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_2;
                                        break;
                                    case 36:
                                        gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_3;
                                        break;
                                    case 37:
                                        gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_4;
                                        break;
                                    default:
                                        break;
                                }

                                if (gateType != EtapeGateType.NONE)
                                {
                                    EtapeGateStaticData dataEtapeGate = new EtapeGateStaticData();
                                    dataEtapeGate.Type = gateType;
                                    // A gate's TilePosition is its index in the gate row. The
                                    // objectgroup case reaches the same index space by dividing an
                                    // object's x by 32.
                                    dataEtapeGate.TilePosition = j;
                                    dataEtapeGatesList.Add(dataEtapeGate);
                                }

                                // On the last tile examined (j equal to n-2), a typed gate already
                                // at that tile becomes the finish line and keeps its own type.
                                // Otherwise a new GATE_TYPE_FINISH_LINE gate named after EndCity
                                // is added. For a row of 10 items the finish sits at tile 8, and
                                // LastGateStaticData points at it in both cases.
                                if (j == dataEtapeLayerStatusRowArray.Length - 2)
                                {
                                    EtapeGateStaticData dataFinishGate = dataEtapeGatesList.Find(g => g.TilePosition == j);

                                    if (dataFinishGate != null)
                                    {
                                        dataFinishGate.IsFinishLine = true;
                                        etapeData.LastGateStaticData = dataFinishGate;
                                    }
                                    else
                                    {
                                        dataFinishGate = new EtapeGateStaticData();
                                        dataFinishGate.Type                 = EtapeGateType.GATE_TYPE_FINISH_LINE;
                                        dataFinishGate.Name                 = etapeData.EndCity;
                                        dataFinishGate.TilePosition         = j;
                                        dataFinishGate.IsFinishLine         = true;
                                        dataEtapeGatesList.Add(dataFinishGate);
                                        etapeData.LastGateStaticData = dataFinishGate;
                                    }
                                }

                                // A start gate named after StartCity is added at tile 0 whenever
                                // the row has at least two items. It comes after any typed gate at
                                // tile 0, so two gates can share position 0. With exactly two
                                // items, tile 0 gets the finish gate first and then the start
                                // gate.
                                if (j == 0)
                                {
                                    EtapeGateStaticData dataStartGate   = new EtapeGateStaticData();
                                    dataStartGate.Type                  = EtapeGateType.GATE_TYPE_START_LINE;
                                    dataStartGate.Name                  = etapeData.StartCity;
                                    dataStartGate.TilePosition          = j;
                                    dataStartGate.IsFinishLine          = false;
                                    dataEtapeGatesList.Add(dataStartGate);
                                }
                            }
                            break;

                        case "objectgroup":
                            // Reads nodes until the next node named objectgroup, normally its end
                            // tag, and handles each object start element inside. An object's x is
                            // divided by 32 and truncated toward zero, so x = 650 gives tile 20.
                            while (xmlReader.Read() && xmlReader.Name != "objectgroup")
                            {
                                if ((xmlReader.NodeType != XmlNodeType.EndElement) && (xmlReader.Name == "object"))
                                {
                                    xmlReader.MoveToAttribute("x");
                                    int xPos = (int)((System.Convert.ToDecimal(xmlReader.Value) / 32));

                                    bool found = false;
                                    // An object whose tile matches a gate adds its properties to
                                    // that gate. Only name, summitlength and summitpercent are
                                    // read; other property names are ignored.
                                    foreach (EtapeGateStaticData dataEtapeGate in dataEtapeGatesList)
                                    {
                                        if (dataEtapeGate.TilePosition == xPos)
                                        {
                                            found = true;
                                            // ReadToFollowing jumps to the object's properties
                                            // element. The inner loop stops at the next node named
                                            // properties, its end tag, before the outer loop
                                            // continues with the next object.
                                            xmlReader.ReadToFollowing("properties");

                                            //read properties for matching gate position, as name, summit length and value
                                            while (xmlReader.Read() && xmlReader.Name != "properties")
                                            {
                                                if (xmlReader.Name == "property")
                                                {
                                                    xmlReader.MoveToAttribute("name");
                                                    switch (xmlReader.Value)
                                                    {
                                                        case "name":
                                                            xmlReader.MoveToAttribute("value");
                                                            dataEtapeGate.Name = xmlReader.Value;
                                                            break;
                                                        case "summitlength":
                                                            xmlReader.MoveToAttribute("value");
                                                            // Commas are turned into dots before
                                                            // Helpers.StringToFloat, so a value written as "2,5"
                                                            // is read from the string "2.5".
                                                            dataEtapeGate.SummitLength = Helpers.StringToFloat(xmlReader.Value.Replace(",", "."));
                                                            break;
                                                        case "summitpercent":
                                                            xmlReader.MoveToAttribute("value");
                                                            dataEtapeGate.SummitPercentage = Helpers.StringToFloat(xmlReader.Value.Replace(",", "."));
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // An object at a tile with no gate becomes a message at that
                                    // tile. It keeps the name property and the speech property,
                                    // stored as LocalizationTag, and ignores the rest.
                                    if (!found)
                                    {
                                        //add message if name not found - its not gate
                                        EtapeMessageStaticData dataEtapeMessage     = new EtapeMessageStaticData();
                                        dataEtapeMessage.TilePosition               = xPos;
                                        xmlReader.ReadToFollowing("properties");

                                        while (xmlReader.Read() && xmlReader.Name != "properties")
                                        {
                                            if (xmlReader.Name == "property")
                                            {
                                                xmlReader.MoveToAttribute("name");
                                                switch (xmlReader.Value)
                                                {
                                                    case "name":
                                                        xmlReader.MoveToAttribute("value");
                                                        dataEtapeMessage.Name = xmlReader.Value;
                                                        break;
                                                    case "speech":
                                                        xmlReader.MoveToAttribute("value");
                                                        dataEtapeMessage.LocalizationTag = xmlReader.Value;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }

                                        dataEtapeMessagesList.Add(dataEtapeMessage);
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            xmlReader.Close();
        }

        // Arrays are copied from the lists in order of creation: any typed gate at tile 0, the
        // start gate, later typed gates by tile, and a newly created finish gate last. They are
        // not sorted by TilePosition.
        etapeData.EtapeGatesStaticData      = dataEtapeGatesList.ToArray();
        etapeData.EtapeMessagesStaticData   = dataEtapeMessagesList.ToArray();

        // Each gate, including start and finish, gets its etape back reference only after parsing
        // ends, so no parsing step can rely on it.
        foreach (EtapeGateStaticData dataEtapeGate in dataEtapeGatesList)
        {
            dataEtapeGate.EtapeStaticDataReference = etapeData;
        }
    }

    /// <summary>
    /// Keeps only rows whose done cell is exactly the string "1"; "1.0", " 1" and "0" are all left
    /// out. Only the names are returned, in sheet order.
    /// </summary>
    public static List<string> LoadStaticAvailableEnvironmentsNames()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(ENVIRONMENTS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(ENVIRONMENTS_SPREADSHEET_NAME);

        List<string> datalist = new List<string>();
        foreach (Dictionary<string, object> entry in data)
        {
            if (entry["done"].ToString() == "1")
            {
                datalist.Add(entry["environment_name"].ToString());
            }
        }

        return datalist;
    }

    /// <summary>
    /// Spaces are removed from names, so "Team Red" becomes "TeamRed". Only the five cyclist ids
    /// come from the sheet: each fake player gets training level 0 and bike part upgrade level 1 in
    /// all five slots.
    /// </summary>
    public static List<MultiplayerPlayerStaticData> LoadStaticTournamentsFakePlayersData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME);
        List<MultiplayerPlayerStaticData> datalist = new List<MultiplayerPlayerStaticData>();
        foreach (Dictionary<string, object> entry in data)
        {
            MultiplayerPlayerStaticData multiplayerFakePlayerStaticData = new MultiplayerPlayerStaticData();
            multiplayerFakePlayerStaticData.Id                  = int.Parse(entry["id"].ToString());
            multiplayerFakePlayerStaticData.Name                = entry["name"].ToString().Replace(" ", string.Empty);

            multiplayerFakePlayerStaticData.Cyclist1Id           = int.Parse(entry["c1_id"].ToString());
            multiplayerFakePlayerStaticData.Cyclist2Id           = int.Parse(entry["c2_id"].ToString());
            multiplayerFakePlayerStaticData.Cyclist3Id           = int.Parse(entry["c3_id"].ToString());
            multiplayerFakePlayerStaticData.Cyclist4Id          = int.Parse(entry["c4_id"].ToString());
            multiplayerFakePlayerStaticData.Cyclist5Id          = int.Parse(entry["c5_id"].ToString());

            multiplayerFakePlayerStaticData.Cyclist1TrainingLevel    = 0;
            multiplayerFakePlayerStaticData.Cyclist2TrainingLevel    = 0;
            multiplayerFakePlayerStaticData.Cyclist3TrainingLevel    = 0;
            multiplayerFakePlayerStaticData.Cyclist4TrainingLevel    = 0;
            multiplayerFakePlayerStaticData.Cyclist5TrainingLevel    = 0;

            multiplayerFakePlayerStaticData.BikePart1UpgradeLevel    = 1;
            multiplayerFakePlayerStaticData.BikePart2UpgradeLevel    = 1;
            multiplayerFakePlayerStaticData.BikePart3UpgradeLevel    = 1;
            multiplayerFakePlayerStaticData.BikePart4UpgradeLevel    = 1;
            multiplayerFakePlayerStaticData.BikePart5UpgradeLevel    = 1;

            datalist.Add(multiplayerFakePlayerStaticData);
        }

        return datalist;
    }

    /// <summary>
    /// Parses whichever sheet name is passed, so one method serves any sheet with this column
    /// layout. Each row gets three participation rewards and three prize tiers for each of three
    /// jerseys. It reads GameDataManager.Instance.MultiRewardsConfigDataList at indices 1, 2 and 3,
    /// so that list needs at least four entries. Bike configs come from
    /// BikeRewardsConfigsStaticData, where an unknown id yields null.
    /// </summary>
    public static List<MultiEventStaticData> LoadEventsStaticData(string spreadsheetName)
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(spreadsheetName);
        DownloadedSpreadsheetData.RemoveSpreadsheet(spreadsheetName);
        List<MultiEventStaticData> dataList = new List<MultiEventStaticData>();

        foreach (Dictionary<string, object> entry in data)
        {
            MultiEventStaticData multiEventStaticData       = new MultiEventStaticData();
            multiEventStaticData.EventID                    = entry["event_id"].ToString();
            // type is optional; when the column is absent, the type is the CompetitionType with
            // value 0.
            multiEventStaticData.Type                       = (CompetitionType)(entry.ContainsKey("type") ? int.Parse(entry["type"].ToString()) : 0);
            // Convert.ToDateTime reads the cell with the current culture, so the sheet's date
            // format has to be one that culture can parse.
            multiEventStaticData.StartTime                  = Convert.ToDateTime(entry["date_begin"].ToString());
            multiEventStaticData.EndTime                    = Convert.ToDateTime(entry["date_end"].ToString());
            multiEventStaticData.EventName                  = entry["event_name"].ToString();
            // short_name is optional and falls back to the literal "ID_MULTIPLAYER", not to
            // event_name. LoadPackEventsStaticData handles its short name the other way.
            multiEventStaticData.EventNameShort             = entry.ContainsKey("short_name") ? entry["short_name"].ToString() : "ID_MULTIPLAYER";
            multiEventStaticData.StageEtapeId               = long.Parse(entry["stage_etapeId"].ToString());
            multiEventStaticData.StageImage                 = entry["stage_image"].ToString();
            multiEventStaticData.MaxStageParticipations     = int.Parse(entry["stage_max_participations"].ToString());
            multiEventStaticData.ParticipationRewards       = new ParticipationReward[3];
            multiEventStaticData.YellowJerseyRewards        = new PrizeReward[3];
            multiEventStaticData.GreenJerseyRewards         = new PrizeReward[3];
            multiEventStaticData.PolkaDotJerseyRewards      = new PrizeReward[3];

            // i runs from 1 to 3 to match the column numbers, such as "p1_req" or
            // "yellow_tier3_start_pos". Arrays are filled at i-1, so tier 1 lands at index 0.
            for (int i = 1; i < 4; i++)
            {
                //PARTICIPATION REWARDS
                int requirement = int.Parse(entry["p" + i + "_req"].ToString());
                ItemsCollection reward = new ItemsCollection();
                // Each reward collection holds one item: the type name from the *_reward_type
                // column and an amount parsed as uint. A negative amount such as "-5" throws
                // OverflowException.
                reward.Add(entry["p" + i + "_reward_type"].ToString(), uint.Parse(entry["p" + i + "_reward"].ToString()));
                multiEventStaticData.ParticipationRewards[i - 1] = new ParticipationReward(requirement, reward);

                //YELLOW JERSEY REWARDS
                int positionStart = int.Parse(entry["yellow_tier" + i + "_start_pos"].ToString());
                int positionEnd = int.Parse(entry["yellow_tier" + i + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(entry["yellow_tier" + i + "_reward_type"].ToString(), uint.Parse(entry["yellow_tier" + i + "_reward"].ToString()));
                int bikeRewardConfYellow = int.Parse(entry["yellow_tier" + i + "_reward_bike_conf"].ToString());
                int bikePartsAmountOPtionalYellow = int.Parse(entry["yellow_tier" + i + "_reward_bike_count"].ToString());

                // PrizeReward takes the end position before the start position, the reverse of the
                // order they are read above. The yellow jersey draws its tier i-1 from
                // MultiRewardsConfigDataList[2].
                multiEventStaticData.YellowJerseyRewards[i - 1] = new PrizeReward(positionEnd, 
                    positionStart, 
                    reward, 
                    GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == bikeRewardConfYellow),
                    bikePartsAmountOPtionalYellow,
                    GameDataManager.Instance.MultiRewardsConfigDataList[2].GetTier(i - 1));

                //GREEN JERSEY REWARDS
                positionStart = int.Parse(entry["green_tier" + i + "_start_pos"].ToString());
                positionEnd = int.Parse(entry["green_tier" + i + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(entry["green_tier" + i + "_reward_type"].ToString(), uint.Parse(entry["green_tier" + i + "_reward"].ToString()));
                int bikeRewardConfGreen = int.Parse(entry["green_tier" + i + "_reward_bike_conf"].ToString());
                int bikePartsAmountGreen = int.Parse(entry["green_tier" + i + "_reward_bike_count"].ToString());

                // Green jersey tiers follow the same pattern but draw from
                // MultiRewardsConfigDataList[1].
                multiEventStaticData.GreenJerseyRewards[i - 1] = new PrizeReward(positionEnd, 
                    positionStart, 
                    reward, 
                    GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == bikeRewardConfGreen),
                    bikePartsAmountGreen,
                    GameDataManager.Instance.MultiRewardsConfigDataList[1].GetTier(i - 1));

                //POLKA DOT JERSEY REWARDS
                positionStart = int.Parse(entry["polka_tier" + i + "_start_pos"].ToString());
                positionEnd = int.Parse(entry["polka_tier" + i + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(entry["polka_tier" + i + "_reward_type"].ToString(), uint.Parse(entry["polka_tier" + i + "_reward"].ToString()));
                int bikeRewardConfPolka = int.Parse(entry["polka_tier" + i + "_reward_bike_conf"].ToString());
                int bikePartsAmountPolka = int.Parse(entry["polka_tier" + i + "_reward_bike_count"].ToString());

                // Polka dot jersey tiers draw from MultiRewardsConfigDataList[3], the highest
                // index this method needs.
                multiEventStaticData.PolkaDotJerseyRewards[i - 1] = new PrizeReward(positionEnd, 
                    positionStart, 
                    reward, 
                    GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == bikeRewardConfPolka),
                    bikePartsAmountPolka,
                    GameDataManager.Instance.MultiRewardsConfigDataList[3].GetTier(i - 1));
            }
            
            dataList.Add(multiEventStaticData);
        }

        return dataList;
    }

    /// <summary>
    /// Returns configs in row order with no id column, so a row is identified only by its position.
    /// The event and daily challenge loaders read MultiRewardsConfigDataList by positions 0 to 3,
    /// which makes the sheet's row order significant.
    /// </summary>
    public static List<MultiRewardsConfig> LoadMultiRewardsConfig()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(MULTI_REWARDS_CONFIG_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(MULTI_REWARDS_CONFIG_SPREADSHEET_NAME);
        List<MultiRewardsConfig> dataList = new List<MultiRewardsConfig>();

        foreach (Dictionary<string, object> entry in data)
        {
            MultiRewardsConfig config   = new MultiRewardsConfig();
            config.Tier1                = int.Parse(entry["tier1"].ToString());
            config.Tier2                = int.Parse(entry["tier2"].ToString());
            config.Tier3                = int.Parse(entry["tier3"].ToString());

            dataList.Add(config);
        }

        return dataList;
    }

    /// <summary>
    /// Optional columns have defaults. Without type, the type has value 0. short_n falls back to
    /// the event name; theme, b_bundle and b_image fall back to null; notif falls back to 0. The
    /// remaining columns are required and throw KeyNotFoundException when missing.
    /// </summary>
    public static List<PackEventStaticData> LoadPackEventsStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(PACK_EVENTS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(PACK_EVENTS_SPREADSHEET_NAME);
        List<PackEventStaticData> dataList = new List<PackEventStaticData>();

        foreach (Dictionary<string, object> entry in data)
        {
            PackEventStaticData mult            = new PackEventStaticData();
            mult.EventID                        = entry["id"].ToString();
            mult.StartTime                      = Convert.ToDateTime(entry["d_b"].ToString());
            mult.EndTime                        = Convert.ToDateTime(entry["d_e"].ToString());
            mult.Type                           = (CompetitionType)(entry.ContainsKey("type") ? int.Parse(entry["type"].ToString()) : 0);

            mult.EventName                      = entry["name"].ToString();
            mult.EventNameShort                 = entry.ContainsKey("short_n") ? entry["short_n"].ToString() : mult.EventName;
            mult.ThemeName                      = entry.ContainsKey("theme") ? entry["theme"].ToString() : null;
            mult.BGBundleName                   = entry.ContainsKey("b_bundle") ? entry["b_bundle"].ToString() : null;
            mult.BGImageName                    = entry.ContainsKey("b_image") ? entry["b_image"].ToString() : null;
            mult.LogoName                       = entry["logo"].ToString();
            mult.AmountOfComingSoonNotifications                      = entry.ContainsKey("notif") ? int.Parse(entry["notif"].ToString()) : 0;
            mult.StageEtapeId                   = long.Parse(entry["etapeId"].ToString());
            // The four reward levels each pair an integer from pN_p with the raw string from pN_r,
            // and PackRewardStaticData parses them. There are always exactly four levels, one per
            // pair of columns.
            mult.RewardLevel1 = new PackRewardStaticData(int.Parse(entry["p1_p"].ToString()), entry["p1_r"].ToString());
            mult.RewardLevel2 = new PackRewardStaticData(int.Parse(entry["p2_p"].ToString()), entry["p2_r"].ToString());
            mult.RewardLevel3 = new PackRewardStaticData(int.Parse(entry["p3_p"].ToString()), entry["p3_r"].ToString());
            mult.RewardLevel4 = new PackRewardStaticData(int.Parse(entry["p4_p"].ToString()), entry["p4_r"].ToString());
            mult.TopXLevel1 = int.Parse(entry["top_x_1"].ToString());
            mult.TopXLevel1Points = int.Parse(entry["top_x_1_p"].ToString());
            mult.TopXLevel2 = int.Parse(entry["top_x_2"].ToString());
            mult.TopXLevel2Points = int.Parse(entry["top_x_2_p"].ToString());
            mult.SprintPointsModificator = int.Parse(entry["s_p_d"].ToString());
            mult.MountainPointsModificator = int.Parse(entry["m_p_d"].ToString());

            dataList.Add(mult);
        }

        return dataList;
    }

    /// <summary>
    /// Parses daily challenges in sheet order, each with three participation rewards and three
    /// prize tiers drawn from MultiRewardsConfigDataList[0]. Bike configs are resolved by id and
    /// become null when no id matches.
    /// </summary>
    public static List<DailyChallengeStaticData> LoadDailyChallengesStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(DAILY_CHALLENGES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(DAILY_CHALLENGES_SPREADSHEET_NAME);
        List<DailyChallengeStaticData> dataList = new List<DailyChallengeStaticData>();

        foreach (Dictionary<string, object> entry in data)
        {
            DailyChallengeStaticData multiEventStaticData           = new DailyChallengeStaticData();
            multiEventStaticData.ChallengeID                        = entry["id"].ToString();
            multiEventStaticData.StartTime                          = Convert.ToDateTime(entry["date_begin"].ToString());
            multiEventStaticData.EndTime                            = Convert.ToDateTime(entry["date_end"].ToString());
            multiEventStaticData.ChallengeName                      = entry["event_name"].ToString();
            string opponentStrategyString                           = entry["opponents_strat"].ToString();
            // Matching is exact and case-sensitive. "final_sprint" and "escape" map to their
            // types; anything else, including "Escape" or an empty cell, gives
            // GENERAL_CLASSIFICATION.
            multiEventStaticData.OpponentStrategy                   = opponentStrategyString.Equals("final_sprint") ? CyclistAIObjectiveType.FINAL_SPRINT
                                                                    : opponentStrategyString.Equals("escape") ? CyclistAIObjectiveType.ESCAPER
                                                                    : CyclistAIObjectiveType.GENERAL_CLASSIFICATION;
            string jerseyTypeString                                 = entry["jersey"].ToString();
            // "sprint", "mountain" and "team" map to their jersey types; any other text gives
            // YELLOW.
            multiEventStaticData.JerseyType                         = jerseyTypeString.Equals("sprint") ? JerseyType.SPRINT
                                                                    : jerseyTypeString.Equals("mountain") ? JerseyType.MOUNTAIN
                                                                    : jerseyTypeString.Equals("team") ? JerseyType.TEAM
                                                                    : JerseyType.YELLOW;
            multiEventStaticData.MaxParticipations                  = int.Parse(entry["max_participations"].ToString());

            multiEventStaticData.ParticipationRewards               = new ParticipationReward[3];
            multiEventStaticData.Rewards                            = new PrizeReward[3];

            // Same 1-to-3 numbering as the event loader: columns "tier1_*" to "tier3_*" fill
            // indices 0 to 2. PrizeReward again receives the end position first.
            for (int i = 1; i < 4; i++)
            {
                //PARTICIPATION REWARDS
                int requirement = int.Parse(entry["p" + i + "_req"].ToString());
                ItemsCollection reward = new ItemsCollection();
                reward.Add(entry["p" + i + "_reward_type"].ToString(), uint.Parse(entry["p" + i + "_reward"].ToString()));
                multiEventStaticData.ParticipationRewards[i - 1] = new ParticipationReward(requirement, reward);

                //PRIZES
                int positionStart = int.Parse(entry["tier" + i + "_start_pos"].ToString());
                int positionEnd = int.Parse(entry["tier" + i + "_end_pos"].ToString());
                int bikeConf = int.Parse(entry["tier" + i + "_reward_bike_conf"].ToString());
                int bikePartsAmountOPtional = int.Parse(entry["tier" + i + "_reward_bike_count"].ToString());
                reward = new ItemsCollection();
                reward.Add(entry["tier" + i + "_reward_type"].ToString(), uint.Parse(entry["tier" + i + "_reward"].ToString()));
                
                multiEventStaticData.Rewards[i - 1] = new PrizeReward(positionEnd, 
                    positionStart, 
                    reward, 
                    GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == bikeConf),
                    bikePartsAmountOPtional,
                    GameDataManager.Instance.MultiRewardsConfigDataList[0].GetTier(i - 1));
            }

            dataList.Add(multiEventStaticData);
        }

        return dataList;
    }

    /// <summary>
    /// Reads only the first row; the break after it ignores the rest. An empty sheet returns a
    /// HeadToHeadStaticData with its fields left as its constructor set them.
    /// </summary>
    public static HeadToHeadStaticData LoadHeadToHeadStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(HEAD_TO_HEAD_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(HEAD_TO_HEAD_SPREADSHEET_NAME);
        HeadToHeadStaticData headToHeadStaticData = new HeadToHeadStaticData();
        foreach (Dictionary<string, object> entry in data)
        {
            headToHeadStaticData.GameplayPlaypassCost       = int.Parse(entry["playpass_cost"].ToString());
            headToHeadStaticData.RemachesCount              = int.Parse(entry["remaches_count"].ToString());
            headToHeadStaticData.ExpirationTime             = int.Parse(entry["expiration_time"].ToString());
            // The bike config is resolved by reward_bike_conf against
            // GameDataManager.Instance.BikeRewardsConfigsStaticData; no match leaves
            // RewardBikeConf null.
            headToHeadStaticData.RewardBikeConf = GameDataManager.Instance.BikeRewardsConfigsStaticData.Find((BikeRewardsConfigsStaticData b) => b.Id == int.Parse(entry["reward_bike_conf"].ToString()));
            headToHeadStaticData.RewardBikeCount = int.Parse(entry["reward_bike_count"].ToString());
            
            break;
        }

        return headToHeadStaticData;
    }

    /// <summary>
    /// The career, event, daily challenge and head to head loaders look configs up by Id in
    /// GameDataManager.Instance.BikeRewardsConfigsStaticData, so that list has to hold them first.
    /// Ids are not checked for uniqueness here; List.Find there returns the first match.
    /// </summary>
    public static List<BikeRewardsConfigsStaticData> LoadBikeRewardsConfigsStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(BIKE_REWARDS_CONFIGS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(BIKE_REWARDS_CONFIGS_SPREADSHEET_NAME);
        List<BikeRewardsConfigsStaticData> datalist = new List<BikeRewardsConfigsStaticData>();
        foreach (Dictionary<string, object> entry in data)
        {
            BikeRewardsConfigsStaticData bikeRewardsConfigsStaticData   = new BikeRewardsConfigsStaticData();
            bikeRewardsConfigsStaticData.Id                             = int.Parse(entry["id"].ToString());
            // Unlike most list columns in this class, parts_level and probability are split on
            // ';'. For example, "1;2;3" gives [1, 2, 3].
            bikeRewardsConfigsStaticData.BikePartsLevelsDependencyOnPlayerLevel = GetListFromString(entry["parts_level"].ToString(), ';');
            bikeRewardsConfigsStaticData.HigherLevelRewards             = int.Parse(entry["parts_higher_level"].ToString());
            bikeRewardsConfigsStaticData.HigherLevelRewardsProbability  = Helpers.StringToFloat(entry["parts_higher_level_prob"].ToString());
            bikeRewardsConfigsStaticData.BikePartsTypesSelectionProbability = GetFloatListFromString(entry["probability"].ToString(), ';');
            // diversity turns separate selection on only when its value is exactly 1.
            bikeRewardsConfigsStaticData.EachBikePartTypeSelectedSeparately = int.Parse(entry["diversity"].ToString()) == 1;
            bikeRewardsConfigsStaticData.DefaultCountOfGivenBikeParts       = int.Parse(entry["default_count"].ToString());
            datalist.Add(bikeRewardsConfigsStaticData);
        }

        return datalist;
    }

    /// <summary>
    /// Tries one network for each CyclistAIObjectiveType value, in enum order, with the file name
    /// from CyclistAIObjectiveTypeHelpers. RemoveNeuralNetwork runs whether or not loading
    /// succeeded. A null container is skipped, so the list can have fewer entries than the enum has
    /// values. Each kept entry passes through AIManager.CreatePreConditions before it is added.
    /// </summary>
    public static List<CyclistAIObjectiveStaticData> LoadCyclistAIObjectiveStaticDataList()
    {
        List<CyclistAIObjectiveStaticData> cyclistAIObjectiveStaticDataList = new List<CyclistAIObjectiveStaticData>();
        foreach (CyclistAIObjectiveType currentObjectiveType in Enum.GetValues(typeof(CyclistAIObjectiveType)))
        {
            string currentNetworkFileName                           = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(currentObjectiveType);
            BasicNetworkContainer currentNetworkContainer           = DownloadedEncogData.LoadNeuralNetwork(currentNetworkFileName);
            DownloadedEncogData.RemoveNeuralNetwork(currentNetworkFileName);

            if (currentNetworkContainer != null)
            {
                CyclistAIObjectiveStaticData data                   = new CyclistAIObjectiveStaticData(currentObjectiveType, 0, currentNetworkContainer);
                AIManager.CreatePreConditions(data);
                cyclistAIObjectiveStaticDataList.Add(data);
            }
        }

        return cyclistAIObjectiveStaticDataList;
    }

    /// <summary>
    /// Passes the raw rows to the LevelStaticData constructor, which parses them itself; the sheet
    /// is removed before that happens.
    /// </summary>
    public static LevelStaticData LoadLevelStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(LEVELS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(LEVELS_SPREADSHEET_NAME);
        LevelStaticData datalist = new LevelStaticData(data);

        return datalist;
    }

    /// <summary>
    /// Maps each row to one league entry through named constructor arguments. The league name stays
    /// a string and the five rewards are integers; an empty reward cell throws.
    /// </summary>
    public static List<BelviniaLeagueStaticData> LoadLeagueStaticDataList()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME);
        List<BelviniaLeagueStaticData> datalist = new List<BelviniaLeagueStaticData>();
        foreach (Dictionary<string, object> entry in data)
        {
            datalist.Add(new BelviniaLeagueStaticData(
                leagueInternalName: entry["league"].ToString(),
                softCurrencyReward: int.Parse(entry["soft_reward"].ToString()),
                hardCurrencyReward: int.Parse(entry["hard_reward"].ToString()),
                headToHeadMatchSoftReward: int.Parse(entry["head_to_head_match_soft_reward"].ToString()),
                headToHeadMatchXpReward: int.Parse(entry["head_to_head_match_xp_reward"].ToString()),
                headToHeadMatchFansReward: int.Parse(entry["head_to_head_match_fans_reward"].ToString()))
                );
        }

        return datalist;
    }

    /// <summary>
    /// Returns flag names in sheet order; no filtering or de-duplication is done.
    /// </summary>
    public static List<string> LoadFlagsStaticDataList()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(FLAGS_NAMES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(FLAGS_NAMES_SPREADSHEET_NAME);
        List<string> datalist = new List<string>();
        foreach (Dictionary<string, object> entry in data)
        {
            datalist.Add(entry["flag"].ToString());
        }

        return datalist;
    }

    /// <summary>
    /// influence_id is cast to MoraleInfluenceType and used as the key; a repeated id makes
    /// Dictionary.Add throw ArgumentException.
    /// </summary>
    public static Dictionary<MoraleInfluenceType, int> LoadMoraleInfluencesStaticDataDictionary()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(MORALE_INFLUENCES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(MORALE_INFLUENCES_SPREADSHEET_NAME);

        Dictionary<MoraleInfluenceType, int> dictionary = new Dictionary<MoraleInfluenceType, int>();
        foreach (Dictionary<string, object> entry in data)
        {
            dictionary.Add((MoraleInfluenceType)int.Parse(entry["influence_id"].ToString()), int.Parse(entry["influence_value"].ToString()));
        }

        return dictionary;
    }

    /// <summary>
    /// Translates each influence id into the item type of the same name. An influence other than
    /// the three listed keeps the initial PRESS_CONFERENCE.
    /// </summary>
    public static Dictionary<MoraleItemType, int> LoadMoraleItemsCostStaticDataDictionary()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(MORALE_ITEMS_COST_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(MORALE_ITEMS_COST_SPREADSHEET_NAME);

        Dictionary<MoraleItemType, int> dictionary = new Dictionary<MoraleItemType, int>();
        foreach (Dictionary<string, object> entry in data)
        {
            MoraleItemType itemType = MoraleItemType.PRESS_CONFERENCE;
            switch ((MoraleInfluenceType)int.Parse(entry["influence_id"].ToString()))
            {
                case MoraleInfluenceType.PRESS_CONFERENCE:
                    itemType = MoraleItemType.PRESS_CONFERENCE;
                    break;
                case MoraleInfluenceType.SPA:
                    itemType = MoraleItemType.SPA;
                    break;
                case MoraleInfluenceType.SPONSOR:
                    itemType = MoraleItemType.SPONSOR;
                    break;
            }
            
            // Two rows that resolve to the same item type, including through that fallback, make
            // Dictionary.Add throw.
            dictionary.Add(itemType, int.Parse(entry["item_cost"].ToString()));
        }

        return dictionary;
    }

    /// <summary>
    /// Keyed by the league number cast to LeagueCategory; a repeated league makes Dictionary.Add
    /// throw.
    /// </summary>
    public static Dictionary<LeagueCategory, int> LoadMoraleMaxValueStaticDataDictionary()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(MORALE_MAX_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(MORALE_MAX_SPREADSHEET_NAME);

        Dictionary<LeagueCategory, int> dictionary = new Dictionary<LeagueCategory, int>();
        foreach (Dictionary<string, object> entry in data)
        {
            dictionary.Add((LeagueCategory)int.Parse(entry["league"].ToString()), int.Parse(entry["max"].ToString()));
        }

        return dictionary;
    }

    /// <summary>
    /// Hands each row's etape id and localization id to TutorialAdvicesData.AddEtape in sheet
    /// order. The etape id is parsed as int here, while etape ids elsewhere in this class are
    /// parsed as long.
    /// </summary>
    public static TutorialAdvicesData LoadTutorialAdvicesData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(TUTORIAL_ADVICES_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(TUTORIAL_ADVICES_SPREADSHEET_NAME);

        TutorialAdvicesData tutorialAdvicesData = new TutorialAdvicesData();

        foreach (Dictionary<string, object> entry in data)
        {
            int etapeId = int.Parse(entry["etape_id"].ToString());
            string locId = entry["loc_id"].ToString();

            tutorialAdvicesData.AddEtape(etapeId, locId);
        }

        return tutorialAdvicesData;
    }

    /// <summary>
    /// Groups rows into tutorials by consecutive id: a new TutorialStaticData starts whenever a
    /// row's id differs from the previous row's. Ids 1, 1, 2, 1 give three tutorials, because the
    /// second run of 1 starts a new group. The first row must not have the NONE id, or no group
    /// exists yet to add its step to.
    /// </summary>
    public static List<TutorialStaticData> LoadTutorialsStaticDataList()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(TUTORIALS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(TUTORIALS_SPREADSHEET_NAME);

        List<TutorialStaticData> tutorialStaticDataList = new List<TutorialStaticData>();
        TutorialStaticData referenceToSetForNewData     = null;
        TutorialType currentReadTutorialType            = TutorialType.NONE;
        foreach (Dictionary<string, object> tutorialStepsData in data)
        {
            TutorialType tutorialType = (TutorialType)int.Parse(tutorialStepsData["id"].ToString());
            if (currentReadTutorialType != tutorialType)
            {
                referenceToSetForNewData = new TutorialStaticData();
                tutorialStaticDataList.Add(referenceToSetForNewData);
                currentReadTutorialType = tutorialType;
            }

            TutorialStepStaticData tutorialStepStaticData       = new TutorialStepStaticData();
            tutorialStepStaticData.TutorialType                 = (TutorialType)int.Parse(tutorialStepsData["id"].ToString());
            tutorialStepStaticData.StepNumber                   = int.Parse(tutorialStepsData["num"].ToString());
            tutorialStepStaticData.PersonImageName              = tutorialStepsData["image"].ToString();
            tutorialStepStaticData.PositionIndex                = int.Parse(tutorialStepsData["pos"].ToString());
            // loc_id is optional and becomes string.Empty when missing; action and pause are true
            // only for the value 1.
            tutorialStepStaticData.TextLocalizationId           = tutorialStepsData.ContainsKey("loc_id") ? tutorialStepsData["loc_id"].ToString() : string.Empty;
            tutorialStepStaticData.IsSpecialActionNeeded        = int.Parse(tutorialStepsData["action"].ToString()) == 1;
            tutorialStepStaticData.ShouldPauseGameplay          = int.Parse(tutorialStepsData["pause"].ToString()) == 1;
            tutorialStepStaticData.ScreenToTriggerOn            = tutorialStepsData["screen"].ToString();

            referenceToSetForNewData.Steps.Add(tutorialStepStaticData);
        }

        return tutorialStaticDataList;
    }

    /// <summary>
    /// Guards against a null sheet and returns an empty list, while most loaders here would throw
    /// on null. Each row is handed to the CareerTweetData constructor as it is.
    /// </summary>
    public static List<CareerTweetData> LoadTweetsStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CAREER_TWEETS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CAREER_TWEETS_SPREADSHEET_NAME);

        List<CareerTweetData> careerTweetDataList = new List<CareerTweetData>();

        if (data != null)
        {
            foreach (Dictionary<string, object> careerData in data)
            {
                CareerTweetData singleTweetData = new CareerTweetData(careerData);
                careerTweetDataList.Add(singleTweetData);
            }
        }
        

        return careerTweetDataList;
    }

    /// <summary>
    /// Keeps only the value column, in row order. The list is positional: a parameter is known only
    /// by its index, so inserting or reordering rows shifts every later parameter.
    /// </summary>
    public static List<float> LoadGameConfigParams()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(GAME_CONFIG_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(GAME_CONFIG_SPREADSHEET_NAME);

        List<float> gameConfigurationParams = new List<float>();

        foreach (Dictionary<string, object> configEntry in data)
        {
            gameConfigurationParams.Add(Helpers.StringToFloat(configEntry["value"].ToString()));
        }


        return gameConfigurationParams;
    }

    /// <summary>
    /// Dates go through Convert.ToDateTime with the current culture. The per-language columns are
    /// stored as raw strings, one field each.
    /// </summary>
    public static List<SurveyStaticData> LoadSurveysData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(SURVEYS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(SURVEYS_SPREADSHEET_NAME);

        List<SurveyStaticData> surveyStaticDataList = new List<SurveyStaticData>();

        foreach (Dictionary<string, object> surveyEntry in data)
        {
            SurveyStaticData surveyStaticData = new SurveyStaticData();
            surveyStaticData.Id = int.Parse(surveyEntry["id"].ToString());
            surveyStaticData.StartDate = System.Convert.ToDateTime(surveyEntry["start_date"].ToString());
            surveyStaticData.EndDate = System.Convert.ToDateTime(surveyEntry["end_date"].ToString());
            surveyStaticData.SoftCurrencyReward = int.Parse(surveyEntry["soft_reward"].ToString());
            surveyStaticData.HardCurrencyReward = int.Parse(surveyEntry["hard_reward"].ToString());
            surveyStaticData.SurveyLinkEnglish = surveyEntry["english"].ToString();
            surveyStaticData.SurveyLinkFrench = surveyEntry["french"].ToString();
            surveyStaticData.SurveyLinkPolish = surveyEntry["polish"].ToString();
            surveyStaticData.SurveyLinkPortuguese = surveyEntry["portuguese"].ToString();
            surveyStaticData.SurveyLinkSpanish = surveyEntry["spanish"].ToString();
            surveyStaticData.SurveyLinkGerman = surveyEntry["german"].ToString();
            surveyStaticData.SurveyLinkDanish = surveyEntry["danish"].ToString();
            surveyStaticData.SurveyLinkItalian = surveyEntry["italian"].ToString();
            surveyStaticData.SurveyLinkNorwegian = surveyEntry["norwegian"].ToString();

            surveyStaticDataList.Add(surveyStaticData);
        }

        return surveyStaticDataList;
    }

    /// <summary>
    /// Gets the names from ES2.GetFiles with an empty path and passes each to ES2.Delete. Unlike
    /// the other save methods, no profile id is involved.
    /// </summary>
    public static void ResetAllSavedData()
    {
        string[] filesNames = ES2.GetFiles(string.Empty);
        for (int i = 0; i < filesNames.Length; i++)
        {
            ES2.Delete(filesNames[i]);
        }
    }

    /// <summary>
    /// refill_price is parsed as uint, so a negative value throws OverflowException. max_num and
    /// refill_time are plain ints.
    /// </summary>
    public static List<TicketsStaticData> LoadTicketsStaticData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(TICKETS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(TICKETS_SPREADSHEET_NAME);

        List<TicketsStaticData> ticketsStaticDataList = new List<TicketsStaticData>();

        foreach (Dictionary<string, object> ticketsDataFromDownloadedSpreadsheet in data)
        {
            TicketsStaticData ticketsDataTemplate = new TicketsStaticData();
            ticketsDataTemplate.MaxTickets = int.Parse(ticketsDataFromDownloadedSpreadsheet["max_num"].ToString());
            ticketsDataTemplate.MinutesToRefill = int.Parse(ticketsDataFromDownloadedSpreadsheet["refill_time"].ToString());
            ticketsDataTemplate.RefillPrice = uint.Parse(ticketsDataFromDownloadedSpreadsheet["refill_price"].ToString());

            ticketsStaticDataList.Add(ticketsDataTemplate);
        }

        return ticketsStaticDataList;
    }

    /// <summary>
    /// One entry per row in sheet order. pack_reward_name stays a string, and the other three
    /// columns must be integers.
    /// </summary>
    public static List<ClanRewardStaticData> LoadClanRewardData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CLAN_REWARD_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CLAN_REWARD_SPREADSHEET_NAME);

        List<ClanRewardStaticData> clanRewardStaticData = new List<ClanRewardStaticData>();

        foreach (Dictionary<string, object> clanRewardStaticDataEntry in data)
        {
            ClanRewardStaticData dataTemplate               = new ClanRewardStaticData();
            dataTemplate.RequiredClanFans                   = int.Parse(clanRewardStaticDataEntry["fans_req"].ToString());
            dataTemplate.PlayerFansGoalMultiplier           = int.Parse(clanRewardStaticDataEntry["player_fans_goal_multiplier"].ToString());
            dataTemplate.PackRewardName                     = clanRewardStaticDataEntry["pack_reward_name"].ToString();
            dataTemplate.ClanRewardLengthInMinutes          = int.Parse(clanRewardStaticDataEntry["clan_reward_length"].ToString());

            clanRewardStaticData.Add(dataTemplate);
        }

        return clanRewardStaticData;
    }

    /// <summary>
    /// Each row becomes a BikePartMarketData built from the label, the element count and the cost,
    /// in sheet order.
    /// </summary>
    public static List<BikePartMarketData> LoadAmountOfMarketBikepartsPerRequest()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CLAN_MARKET_BIKEPARTS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CLAN_MARKET_BIKEPARTS_SPREADSHEET_NAME);

        List<BikePartMarketData> clanMarketBikepartsList = new List<BikePartMarketData>();

        foreach (Dictionary<string, object> bikepartsData in data)
        {
            string nameOfPart       = bikepartsData["label"].ToString();
            int amountInRequest     = int.Parse(bikepartsData["elements_in_request"].ToString());
            int costOfRequest = int.Parse(bikepartsData["cost_of_request"].ToString());

            BikePartMarketData bikepartData = new BikePartMarketData(nameOfPart, amountInRequest, costOfRequest);

            clanMarketBikepartsList.Add(bikepartData);
        }

        return clanMarketBikepartsList;
    }

    /// <summary>
    /// Every row overwrites the same object, so with several rows the last one wins. An empty sheet
    /// returns the fields as MarketTimeLimitations starts them.
    /// </summary>
    public static MarketTimeLimitations LoadMarketTimeLimitations()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CLAN_MARKET_REQUEST_TIME_LIMITATIONS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CLAN_MARKET_REQUEST_TIME_LIMITATIONS_SPREADSHEET_NAME);

        MarketTimeLimitations marketTimeLimitations = new MarketTimeLimitations();

        foreach (Dictionary<string, object> marketTimeLimitationsData in data)
        {
            marketTimeLimitations.minutesAfterRequestsVanishes              = int.Parse(marketTimeLimitationsData["minutes_after_request_vanishes"].ToString());
            marketTimeLimitations.minutesAfterRequestIsNotActive            = int.Parse(marketTimeLimitationsData["minutes_how_long_request_is_valid"].ToString());
            marketTimeLimitations.minutesAfterNextRequestCanBeMadeAfterPrev = int.Parse(marketTimeLimitationsData["minutes_after_next_requst_can_be_made"].ToString());
            marketTimeLimitations.minutesAfterDonationsVanishes             = int.Parse(marketTimeLimitationsData["minutes_after_donations_vanishes"].ToString());
        }

        return marketTimeLimitations;
    }

    /// <summary>
    /// Returns 60 * 48 = 2880 minutes unless the first row is a dictionary holding
    /// minutes_available. A null or empty sheet, a first row of another type, or a missing column
    /// all keep 2880. A present but non-integer value still makes int.Parse throw.
    /// </summary>
    public static int LoadStarterPackAvailibilityTime()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(STARTER_PACK_AVAILIBILITY_TIME_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(STARTER_PACK_AVAILIBILITY_TIME_NAME);

        int result = 60 * 48; //48h

        if (data != null && data.Count > 0)
        {
            var dataEntry = data[0] as Dictionary<string, object>;

            if (dataEntry != null && dataEntry.ContainsKey("minutes_available"))
            {
                result = int.Parse(dataEntry["minutes_available"].ToString());
            }
        }

        return result;
    }

    /// <summary>
    /// Dates use DateTime.Parse with the current culture. Pack_Name is optional and becomes
    /// string.Empty, and staminaRefill is true only for the value 1. Column names here are
    /// case-sensitive as written, e.g. "ID" and "C_SOFT".
    /// </summary>
    public static List<CustomMessageData> LoadCustomMessages()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(CUSTOM_MESSAGE_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(CUSTOM_MESSAGE_SPREADSHEET_NAME);

        List<CustomMessageData> customMessageList = new List<CustomMessageData>();

        foreach (Dictionary<string, object> dataAsDictionary in data)
        {
            CustomMessageData cmData = new CustomMessageData();

            cmData.ID               = int.Parse(dataAsDictionary["ID"].ToString());
            cmData.dateStart        = DateTime.Parse(dataAsDictionary["date_start"].ToString());
            cmData.dateEnd          = DateTime.Parse(dataAsDictionary["date_end"].ToString());
            cmData.title            = dataAsDictionary["message_title"].ToString();
            cmData.bodyText         = dataAsDictionary["message_body"].ToString();
            cmData.countOfDisplays  = int.Parse(dataAsDictionary["count"].ToString());
            cmData.softCurrency     = int.Parse(dataAsDictionary["C_SOFT"].ToString());
            cmData.hardCurrency     = int.Parse(dataAsDictionary["C_HARD"].ToString());

            if (dataAsDictionary.ContainsKey("Pack_Name"))
            {
                cmData.packNameLockID = dataAsDictionary["Pack_Name"].ToString();
            }
            else
            {
                cmData.packNameLockID = string.Empty;
            }

            cmData.staminaRefill    = int.Parse(dataAsDictionary["stamina_refill"].ToString()) == 1 ? true : false;
            cmData.bikeConf         = int.Parse(dataAsDictionary["reward_bike_conf"].ToString());
            cmData.bikeCount        = int.Parse(dataAsDictionary["reward_bike_count"].ToString());

            customMessageList.Add(cmData);
        }


        return customMessageList;
    }

    /// <summary>
    /// Guards against a null sheet. Each row is passed whole to the DailyRewardData constructor,
    /// which reads its own columns.
    /// </summary>
    public static List<DailyRewardData> LoadDailyRewardList()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(DAILY_REWARDS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(DAILY_REWARDS_SPREADSHEET_NAME);

        List<DailyRewardData> dataList = new List<DailyRewardData>();

        if (data != null)
        {
            foreach (Dictionary<string, object> entry in data)
            {
                DailyRewardData drData = new DailyRewardData(entry);

                dataList.Add(drData);

            } 
        }

        return dataList;
    }

    public static List<Selrolor.WheelOfFortune.WoFConfiguration> LoadWheelOfFortuneConfigs()
    {
        /*
         "fenvalin2017_static_wheel_of_fortune_rewards" spreadsheet was changed 
         so its not standard anymore and WoFConfiguration class can not be loaded directly from this table 
         because it contains multiple configs AND because config price isn't given in supportive columns.
         Instead we have numerous columns with single reward information.
         That's why we should handle this as a custom case. 
         */

        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(WHEEL_OF_FORTUNE_CONFIGS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(WHEEL_OF_FORTUNE_CONFIGS_SPREADSHEET_NAME);

        List<Selrolor.WheelOfFortune.WoFConfiguration> dataList = new List<Selrolor.WheelOfFortune.WoFConfiguration>();
        
        if (data != null)
        {
            //Contains immediately collected orders for loaded configs.
            Dictionary<int, List<Selrolor.WheelOfFortune.WoFReward>> orders = new Dictionary<int, List<Selrolor.WheelOfFortune.WoFReward>>();
            //Contains pairs: WoF config ID -> config's price.
            Dictionary<int, int> configIdsPricesPairs = new Dictionary<int, int>();
            
            // Rows for one config_id may sit anywhere in the sheet. Each row adds one reward to
            // that id's list in row order, and only the first row's config_price for an id is
            // kept.
            foreach (Dictionary<string, object> row in data)
            {
                int configId = int.Parse(row["config_id"].ToString());
                int configPrice = int.Parse(row["config_price"].ToString());

                /*
                 * Note: in spreadsheet exisis extra column "prize_price" in case of individual prices for the prizes. In case of supportive column "config_price" intersection - 
                 * individual prizes prices will be skipped and prizes will cost what is defined in "config_price" column only.
                 */  
                if ( !(configIdsPricesPairs.ContainsKey(configId)) )
                {
                    //Add pair: WoF config ID -> config's price.
                    configIdsPricesPairs.Add(configId, configPrice);
                }

                //Collect rewards with orders.
                int order = int.Parse(row["order"].ToString());
                string name = row["name"].ToString();
                int quantity = int.Parse(row["quantity"].ToString());
                float probability = Helpers.StringToFloat(row["probability"].ToString());
                // The reward's order, name, quantity and probability are read from each row, and
                // row order within a config is kept. Sorting by the order value, if any, is left
                // to the reward or configuration types.
                WoFRewardFenvaLin rewardFenvaLin = new WoFRewardFenvaLin(order, name, quantity, probability);
                if ( !(orders.ContainsKey(configId)) )
                {
                    //Set a new list.
                    orders.Add(configId, new List<Selrolor.WheelOfFortune.WoFReward>() { rewardFenvaLin });
                }
                else
                {
                    //Appemd existing list.
                    orders[configId].Add(rewardFenvaLin);
                }
            }
            /*
             * Since immediately collect rewards with orders and remember config's prices, 
             * now we fetch this information as a config to the final fata list.
             * Create one custom WoF conifg for each pair from loaded.
             */
            foreach (int configId in orders.Keys)
            {
                // Produces one configuration for each config_id. Rows (id 5, price 100), (id 5,
                // price 120) and (id 7, price 50) give config 5 with two rewards at price 100 and
                // config 7 with one reward at price 50. Output order follows the enumeration of
                // orders.Keys.
                Selrolor.WheelOfFortune.WoFConfiguration config = new Selrolor.WheelOfFortune.WoFConfiguration(configId, orders[configId], configIdsPricesPairs[configId]);
                dataList.Add(config);
            }
        }
        return dataList;
    }
    

    /// <summary>
    /// Builds promotions, tolerating a null sheet, and returns them sorted by Priority, highest
    /// first. Several columns hold small comma lists whose positions fill separate fields, and
    /// missing positions fall back to defaults.
    /// </summary>
    public static List<PromotionStaticData> LoadPromotionsData()
    {
        List<object> data = DownloadedSpreadsheetData.LoadSpreadsheet(PROMOTIONS_SPREADSHEET_NAME);
        DownloadedSpreadsheetData.RemoveSpreadsheet(PROMOTIONS_SPREADSHEET_NAME);

        List<PromotionStaticData> dataList = new List<PromotionStaticData>();
        if(data != null)
        {
            foreach(Dictionary<string, object> promotionEntry in data)
            {
                PromotionStaticData promotionStaticData = new PromotionStaticData();

                promotionStaticData.Id = int.Parse(promotionEntry["id"].ToString());
                promotionStaticData.IsActive = int.Parse(promotionEntry["active"].ToString()) == 1;
                promotionStaticData.Type = int.Parse(promotionEntry["type"].ToString());
                // priority is optional and defaults to 0. It is used only for the final sort.
                promotionStaticData.Priority = promotionEntry.ContainsKey("priority") ? int.Parse(promotionEntry["priority"].ToString()) : 0;
                promotionStaticData.IsPossibleToBuyOnlyOnce = int.Parse(promotionEntry["one_time"].ToString()) == 1;
                int[] payerQuality = Helpers.TryParseStringToIntArray(promotionEntry["payer_quality"].ToString()); /* Dolary / platynowe wydane */
                // Helpers.TryParseStringToIntArray may return null. Item 0 becomes the spend
                // requirement and item 1 the purchase count, each 0 when missing, so "50" gives 50
                // and 0.
                promotionStaticData.AmountOfUSDollarsSpentRequired = payerQuality != null && payerQuality.Length > 0 ? payerQuality[0] : 0;
                promotionStaticData.AmountOfIAPMadeRequired = payerQuality != null && payerQuality.Length > 1 ? payerQuality[1] : 0;
                promotionStaticData.HowManyDaysNotPlayedToTriggerPromotion = int.Parse(promotionEntry["not_played"].ToString());

                promotionStaticData.WhenToShow = int.Parse(promotionEntry["when"].ToString());
                promotionStaticData.WhenToShowScreenName = promotionEntry["screen"].ToString();
                // COMPETITION IDS + STAGE NUMBER + STAGE WON
                int[] paywallReached = Helpers.TryParseStringToIntArray(promotionEntry.ContainsKey("wall") ? promotionEntry["wall"].ToString() : null);
                // wall is optional. With three or more items, the first three become the
                // competition list, item 3 the stage and item 4 the lose trigger. "1,2,3,4" sets
                // the list [1, 2, 3] and stage 4 and leaves the lose trigger unset. One or two
                // items set nothing at all.
                if (paywallReached != null)
                {
                    if (paywallReached.Length > 2)
                    {
                        promotionStaticData.PaywallReached_ListOfCompetitions = new List<int>() { paywallReached[0], paywallReached[1], paywallReached[2] }; 
                    }
                    if (paywallReached.Length > 3)
                    {
                        promotionStaticData.PaywallReached_AfterWhichStageToTrigger = paywallReached[3]; 
                    }
                    if (paywallReached.Length > 4)
                    {
                        promotionStaticData.PaywallReached_TriggerAfterLose = paywallReached[4];
                    }
                }

                // COMPETITION IDS + DAYS WON / LOST
                int[] gameplay = Helpers.TryParseStringToIntArray(promotionEntry.ContainsKey("ingame") ? promotionEntry["ingame"].ToString() : null);
                // ingame follows the same layout: three competition ids, then stages lost in a
                // row, then stages won in a row. "4,5,6,2" sets the ids [4, 5, 6] and a losing
                // streak of 2.
                if (gameplay != null)
                {
                    if (gameplay.Length > 2)
                    {
                        promotionStaticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason = new List<int>() { gameplay[0], gameplay[1], gameplay[2] }; 
                    }
                    if (gameplay.Length > 3)
                    {
                        promotionStaticData.Gameplay_AmountOfStagesLostInARow = gameplay[3]; 
                    }
                    if (gameplay.Length > 4)
                    {
                        promotionStaticData.Gameplay_AmountOfStagesWonInARow = gameplay[4];
                    }
                }



                // The sheet value is multiplied by 60 to fill the minute field, so 3 becomes 180.
                // time further down is scaled the same way.
                promotionStaticData.RequirementOfTimeNotTriggeredBeforeInMin = int.Parse(promotionEntry["time_trig"].ToString()) * 60;
                promotionStaticData.TitleLocalizationId = promotionEntry["loc_title"].ToString();
                string locPopup = promotionEntry["loc_popup"].ToString();
                // When loc_popup parses as a list, the list is kept and the single id becomes
                // string.Empty. Otherwise the list is null and the raw string serves as the single
                // id.
                promotionStaticData.PopupTextLocalizationIdsList = Helpers.ReadStringAsListOfStrings(locPopup);
                promotionStaticData.PopupTextLocalizationId = promotionStaticData.PopupTextLocalizationIdsList != null ? string.Empty : locPopup;
                promotionStaticData.ShopTextLocalizationId = promotionEntry["loc_shop"].ToString();
                promotionStaticData.TimeInMinutes = int.Parse(promotionEntry["time"].ToString()) * 60;
                int[] renewTimes = Helpers.TryParseStringToIntArray(promotionEntry["renew_time"].ToString());
                // renew_time gives up to three values, each multiplied by 60. A missing first
                // value defaults to 1440, a missing second copies the first, and a missing third
                // copies the second. "12" gives 720, 720, 720; "12,24" gives 720, 1440, 1440; a
                // null parse result gives 1440 for all three.
                promotionStaticData.RenewTimeInMinutes = renewTimes != null && renewTimes.Length > 0 ? renewTimes[0] * 60 : 1440; // 24h
                promotionStaticData.RenewTimeInMinutesWhenNotBought = renewTimes != null && renewTimes.Length > 1 ? renewTimes[1] * 60 : promotionStaticData.RenewTimeInMinutes;
                promotionStaticData.RenewTimeInMinutesWhenNotBoughtTwoTimesInARow = renewTimes != null && renewTimes.Length > 2 ? renewTimes[2] * 60 : promotionStaticData.RenewTimeInMinutesWhenNotBought;
                string priceIAPString = promotionEntry["price_iap"].ToString();
                // Both IAP price columns follow the same rule as loc_popup: either a list with an
                // empty single value, or no list and the raw string as the single value.
                promotionStaticData.PriceIAPsDefaultList = Helpers.ReadStringAsListOfStrings(priceIAPString);
                promotionStaticData.PriceIAPDefault = promotionStaticData.PriceIAPsDefaultList != null ? string.Empty : priceIAPString;
                string priceIAPStringSecond = promotionEntry["price_iap_other_group"].ToString();
                promotionStaticData.PriceIAPsListOtherGroup = Helpers.ReadStringAsListOfStrings(priceIAPStringSecond);
                promotionStaticData.PriceIAPOtherGroup = promotionStaticData.PriceIAPsListOtherGroup != null ? string.Empty : priceIAPStringSecond;

                promotionStaticData.PriceQuantity = int.Parse(promotionEntry["price"].ToString());
                promotionStaticData.PriceItemType = promotionEntry["price_currency"].ToString();

                promotionStaticData.SoftCurrencyToGive = int.Parse(promotionEntry["p_soft"].ToString());
                promotionStaticData.HardCurrencyToGive = int.Parse(promotionEntry["p_hard"].ToString());
                promotionStaticData.StaminaToGive = int.Parse(promotionEntry["p_stamina"].ToString());
                promotionStaticData.BikePartsAmountToGive = int.Parse(promotionEntry["p_bike_parts"].ToString());
                promotionStaticData.PackNameToGive = promotionEntry["p_pack"].ToString();
                // Values are taken in pairs, gated by length above 1, 3 and 5. "5,2,7" sets rarity
                // 5 and training minimum 2, but 7 is ignored because the next pair needs four
                // items. Every unset field is -1.
                int[] cyclistDetails = Helpers.TryParseStringToIntArray(promotionEntry["p_cyclist_data"].ToString());
                promotionStaticData.CyclistToGive_RarityDecider = cyclistDetails != null && cyclistDetails.Length > 1 ? cyclistDetails[0] : -1;
                promotionStaticData.CyclistToGive_TrainingMinimum = cyclistDetails != null && cyclistDetails.Length > 1 ? cyclistDetails[1] : -1;
                promotionStaticData.CyclistToGive_TrainingLevelGold_LowerThanAvg = cyclistDetails != null && cyclistDetails.Length > 3 ? cyclistDetails[2] : -1;
                promotionStaticData.CyclistToGive_TrainingLevelSilver_LowerThanAvg = cyclistDetails != null && cyclistDetails.Length > 3 ? cyclistDetails[3] :-1;
                promotionStaticData.CyclistToGive_TrainingLevelMin = cyclistDetails != null && cyclistDetails.Length > 5 ? cyclistDetails[4] : -1;
                promotionStaticData.CyclistToGive_TrainingLevelMax = cyclistDetails != null && cyclistDetails.Length > 5 ? cyclistDetails[5] : -1;


                dataList.Add(promotionStaticData);
            }
        }

        if(dataList.Count > 0)
        {
            // OrderByDescending is stable, so equal priorities keep their sheet order: priorities
            // 0, 5, 0 become 5, 0, 0 with the two zeros in their original order.
            dataList = dataList.OrderByDescending(p => p.Priority).ToList();
        }

        return dataList;
    }
}
