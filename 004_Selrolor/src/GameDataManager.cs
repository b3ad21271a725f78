/*
 * Holds the game's spreadsheet-driven static data and the player's saved dynamic state in one
 * singleton component, and tracks how long the game has run. Load fills the static fields once,
 * after the downloaded spreadsheets are ready, mostly through SaveHelper. LoadDynamicData must
 * come after it, because it builds career state from CareerStaticData and reads
 * JerseysStaticDataList. Player, multiplayer and tutorial state are not stored here; they are read
 * through from PlayerProfile. Many tuning values are read by position from GameConfigParams, each
 * with a built-in default when the list is null or too short. Update and OnApplicationPause
 * together keep the launch timer and server time in step when the app is backgrounded.
 */
using System.Collections.Generic;
using UnityEngine;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Resources;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using Selrolor.FenvaLin.Resources.Cyclist;
using Selrolor.FenvaLin.Resources.Team;
using Selrolor.FenvaLin.Resources.Jersey;
using Selrolor.FenvaLin.Resources.Etape;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin.WebAPIModels.Entities;
using Selrolor.FenvaLin.Resources.Event;
using Selrolor.FenvaLin.Consts;
using System.Linq;
using Selrolor.FenvaLin.MapLogic;
using System;
using Selrolor.Resources;
using FenvaLin.Player;
using Selrolor.FenvaLin.WeeklyEvent;
using Selrolor.FenvaLin.MultiplayerAPI;
using Selrolor.FenvaLin.DailyChallenge;
using Selrolor.FenvaLin.Competition;
using Selrolor.FenvaLin.Level;
using Selrolor.FenvaLin.Platform;
using Selrolor.FenvaLin.Utils;
using Selrolor.FenvaLin.Bike;
using Selrolor.WheelOfFortune;
using Selrolor.Authentication;
using Selrolor.Authentication.Utils;

/// <summary>
/// Universal "manager" holding a bunch of data.
/// </summary>
public class GameDataManager : Singleton<GameDataManager>
{
    /// <summary>
    /// Starts true before any load is attempted. LoadStaticData sets it to false first and back to
    /// true only at its end, so it stays false if any loader throws.
    /// </summary>
    public bool StaticDataLoadedCorrectly = true;
    /// <summary>
    /// Follows the same pattern for LoadDynamicData: false while loading, then true once the state
    /// and the free-kit pass are done, before the club settings reply arrives.
    /// </summary>
    public bool DynamicDataLoadedCorrectly = true;
    /// <summary>
    /// Written by the club settings callback in LoadDynamicData. It is turned off only when the
    /// server sends zero for the clubs setting, so missing settings or a request error leave clubs
    /// on.
    /// </summary>
    public bool ClubsEnabled = true;

    //static data
    public List<string> AvailableEnvironments;
    public List<JerseyStaticData> JerseysStaticDataList;
    public List<TeamStaticData> TeamsStaticDataList;
    public List<CyclistStaticData> CyclistsStaticDataList;
    /// <summary>
    /// Built with its constructor in LoadStaticData rather than loaded through SaveHelper.
    /// </summary>
    public BikeStaticData BikeStaticData; //no multiple Bike main models yet - only one set of paints
    public Dictionary<int, EtapeGateTypeStaticData> EtapeGateTypeStaticDataDictionary;
    public List<CyclistAIObjectiveStaticData> AIObjectiveStaticDataList;
    public CareerStaticData CareerStaticData;
    public List<float> CareerSeasonsDifficultiesList;
    public LevelStaticData LevelStaticData;
    /// <summary>
    /// Picks the ticket entry for the tour: index 1 when the profile has the BoughtPaidApp flag and
    /// the list has at least two entries, otherwise index 0. For example, with two entries and the
    /// flag false, the first entry is returned. An empty TicketsStaticData list makes the indexer
    /// throw.
    /// </summary>
    public TicketsStaticData TourTicketStaticData
    {
        get
        {
            var profile = Singleton<PlayerProfile>.Instance;
            bool boughtApp = profile.GetPropertyAsBool("BoughtPaidApp");
            return TicketsStaticData[(TicketsStaticData.Count > 1 && boughtApp) ? 1 : 0]; // we need to update this if there are more tours
        }
    }
    public List<MultiEventStaticData> WeeklyEventStaticDataList;
    public List<MultiEventStaticData> BronzeEventsStaticDataList;
    public List<MultiEventStaticData> SilverEventsStaticDataList;
    public List<MultiEventStaticData> GoldEventsStaticDataList;
    public List<MultiEventStaticData> OneDayEventsStaticDataList;
    /// <summary>
    /// Set only by LoadStaticData from SaveHelper.
    /// </summary>
    public int StarterPackAvailivilityInMinutes { get; private set; }
    /// <summary>
    /// Index 0 of GameConfigParams, defaulting to 5. Each tuning property below follows the same
    /// rule: it returns the entry at its fixed index when the list is long enough, otherwise a
    /// built-in default. For example, with GameConfigParams = [7, 4, 250] this gives 7,
    /// HarderToRideInHowSmallGroups gives 4, and IngameClimbersGravityImpact falls back to 0.2
    /// because index 3 does not exist.
    /// </summary>
    public float MoreDifficultTimeRiding 
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 0 ? GameConfigParams[0] : 5;
        }
    }
    /// <summary>
    /// Index 1, truncated by the int cast, so 4.9 in the data becomes 4.
    /// </summary>
    public int HarderToRideInHowSmallGroups
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 1 ? (int)GameConfigParams[1] : 5;
        }
    }
    /// <summary>
    /// Index 3. Index 2 has no property here because LoadStaticData copies it into
    /// Globals.MAX_CYCLIST_SKILL_RATING.
    /// </summary>
    public float IngameClimbersGravityImpact
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 3 ? GameConfigParams[3] : 0.2f;
        }
    }
    public float IngameClimbersEnergyImpactOnFlat
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 4 ? GameConfigParams[4] : 1;
        }
    }
    public float SlowDownWhenPerformingSlowDownAction
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 5 ? GameConfigParams[5] : 1;
        }
    }
    public float GameplaySpeedUpAfterALotCyclistsFinished
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 6 ? GameConfigParams[6] : 0.4f;
        }
    }
    public float EnergyRefillWhenUsingMorale
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 7 ? GameConfigParams[7] : 0.05f;
        }
    }
    public float EnergyConsumationModifier
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 8 ? GameConfigParams[8] : 1f;
        }
    }
    public float EnergyRegenerationModifierFlat
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 9 ? GameConfigParams[9] : 100f;
        }
    }
    public float EnergyRegenerationModifierLightAsc
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 10 ? GameConfigParams[10] : 50f;
        }
    }
    public float EnergyRegenerationModifierHardAsc
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 11 ? GameConfigParams[11] : 0f;
        }
    }
    public float EnergyRegenerationModifierLightDesc
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 12 ? GameConfigParams[12] : 110f;
        }
    }
    public float EnergyRegenerationModifierHardDesc
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 13 ? GameConfigParams[13] : 125f;
        }
    }
    /// <summary>
    /// Index 14, cast to int like index 1, with a default of 30.
    /// </summary>
    public int HowManyTilesBeforeGateOpponentsCantCollaborate
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 14 ? (int)GameConfigParams[14] : 30;
        }
    }
    /// <summary>
    /// Index 15 is the highest index this class reads, so any further entries in GameConfigParams
    /// go unused here.
    /// </summary>
    public float LeaderCantBeStrongerThanTeammatesMoreThan
    {
        get
        {
            return GameConfigParams != null && GameConfigParams.Count > 15 ? GameConfigParams[15] : 1.3f;
        }
    }

    public List<MultiplayerPlayerStaticData> TournamentsFakePlayerList;
    public List<PackEventStaticData> PackEventsStaticDataList;
    public List<DailyChallengeStaticData> DailyChallengesStaticDataList;
    public List<MultiRewardsConfig> MultiRewardsConfigDataList;
    public HeadToHeadStaticData HeadToHeadStaticData;
    public List<BikeRewardsConfigsStaticData> BikeRewardsConfigsStaticData;
    /// <summary>
    /// Backing list for TourTicketStaticData, filled in LoadStaticData.
    /// </summary>
    public List<TicketsStaticData> TicketsStaticData;
    public List<League> LeagueInfoList;
    public List<BelviniaLeagueStaticData> LeagueStaticDataList;
    public List<string> FlagsStaticDataList;
    public Dictionary<MoraleInfluenceType, int> MoraleInfluences;
    public Dictionary<MoraleItemType, int> MoraleItemsCost;
    public Dictionary<LeagueCategory, int> MoraleMaxValue;
    public List<TutorialStaticData> TutorialsStaticDataList;
    public TutorialAdvicesData TutorialAdvicesData;
    public List<CareerTweetData> TweetsStaticDataList;
    public List<SurveyStaticData> Surveys;
    public List<ClanRewardStaticData> ClanRewardStaticDataList;
    public List<BikePartMarketData> BikePartsMarketDataList;
    public MarketTimeLimitations ClanMarketTimeLimitations;
    public List<CustomMessageData> CustomMessagesData;
    public List<DailyRewardData> DailyRewardsList;
    public List<WoFConfiguration> WheelOfFortuneConfigs;
    public List<PromotionStaticData> PromotionsStaticDataList;
    /// <summary>
    /// Raw tuning values read by position through the properties above. The position of each value
    /// in the data decides its meaning, so reordering the source shifts every property.
    /// </summary>
    public List<float> GameConfigParams;


    //dynamic data (the "save" part)
    public CareerStateData CareerStateData;

    /// <summary>
    /// Forwards to PlayerProfile on every read, so this class keeps no reference of its own and
    /// returns whatever PlayerProfile currently holds.
    /// </summary>
    public PlayerStateData PlayerStateData
    {
        get
        {
            return PlayerProfile.Instance.PlayerStateData;
        }
    }

    public MultiplayerStateData MultiplayerStateData
    {
        get
        {
            return PlayerProfile.Instance.MultiplayerStateData;
        }
    }

    public Tutorial.TutorialStateData TutorialState
    {
        get
        {
            return PlayerProfile.Instance.TutorialState;
        }
    }

    //state
    public bool isStaticDataLoaded = false;
    /// <summary>
    /// Set at the very start of LoadDynamicData, before any loading, so a failure partway through
    /// is not retried by a later call.
    /// </summary>
    public bool isDynamicDataLoaded = false;

    /// <summary>
    /// Seconds of unscaled time added up in Update and returned by GetGameLaunchTime.
    /// </summary>
    private float gameLaunchedTime;
    /// <summary>
    /// Raised by OnApplicationPause so the next Update skips one frame's delta, keeping the frame
    /// that spans a pause out of the total.
    /// </summary>
    private bool toIgnoreNextDeltaTime;
    /// <summary>
    /// Mirrors the last pause status. While it is true, the next Update skips ServerTime.Update and
    /// clears it.
    /// </summary>
    private bool gameBackgrounded;

    private void Start()
    {
        // Connects the Tenjin SDK when the component starts; OnApplicationPause connects again on
        // every resume.
        Tenjin tenjinSDK = Tenjin.getInstance("YOUR_TENJIN_API_KEY");
        tenjinSDK.Connect();
    }

    public void Load()
    {
        // Runs only once, and only after the downloaded spreadsheets are ready. A call made
        // earlier does nothing, so callers must call again later.
        if (!isStaticDataLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded)
        {
            // Server time and languages are refreshed before the static data is read.
            ServerTime.Update();
            LocalizationManager.Instance.LoadLanguages();
            LoadStaticData();
            // Set only after LoadStaticData returns. If it throws, the flag stays false and a
            // later Load call tries again.
            this.isStaticDataLoaded = true;
        }
    }
    private void LoadStaticData()
    {
        StaticDataLoadedCorrectly = false;
        AvailableEnvironments = SaveHelper.LoadStaticAvailableEnvironmentsNames();
        JerseysStaticDataList = SaveHelper.LoadStaticJerseysData();
        CyclistsStaticDataList = SaveHelper.LoadStaticCyclistsData();
        // Cyclists and jerseys are loaded first because the team loader receives both lists.
        TeamsStaticDataList = SaveHelper.LoadStaticTeamsData(CyclistsStaticDataList, JerseysStaticDataList);
        BikeStaticData = new BikeStaticData();
        BikeRewardsConfigsStaticData = SaveHelper.LoadBikeRewardsConfigsStaticData();
        EtapeGateTypeStaticDataDictionary = SaveHelper.LoadStaticEtapeGateTypesData();
        AIObjectiveStaticDataList = SaveHelper.LoadCyclistAIObjectiveStaticDataList();
        CareerStaticData = SaveHelper.LoadStaticCareerData();
        CareerSeasonsDifficultiesList = SaveHelper.LoadCareerSeasonsDifficulties();
        TournamentsFakePlayerList = SaveHelper.LoadStaticTournamentsFakePlayersData();
        LevelStaticData = SaveHelper.LoadLevelStaticData();
        TicketsStaticData = SaveHelper.LoadTicketsStaticData();
        MultiRewardsConfigDataList = SaveHelper.LoadMultiRewardsConfig();
        // The five event lists use the same loader and differ only in the spreadsheet name passed
        // in.
        WeeklyEventStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_weekly_events");
        BronzeEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_bronze_events");
        SilverEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_silver_events");
        GoldEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2016_static_gold_events");
        OneDayEventsStaticDataList = SaveHelper.LoadEventsStaticData("fenvalin2017_static_one_day_events");
        PackEventsStaticDataList = SaveHelper.LoadPackEventsStaticData();
        DailyChallengesStaticDataList = SaveHelper.LoadDailyChallengesStaticData();
        HeadToHeadStaticData = SaveHelper.LoadHeadToHeadStaticData();
        LeagueStaticDataList = SaveHelper.LoadLeagueStaticDataList();
        FlagsStaticDataList = SaveHelper.LoadFlagsStaticDataList();
        MoraleInfluences = SaveHelper.LoadMoraleInfluencesStaticDataDictionary();
        MoraleItemsCost = SaveHelper.LoadMoraleItemsCostStaticDataDictionary();
        MoraleMaxValue = SaveHelper.LoadMoraleMaxValueStaticDataDictionary();
        TutorialsStaticDataList = SaveHelper.LoadTutorialsStaticDataList();
        TutorialAdvicesData = SaveHelper.LoadTutorialAdvicesData();
        TweetsStaticDataList = SaveHelper.LoadTweetsStaticData();
        Surveys = SaveHelper.LoadSurveysData();
        ClanRewardStaticDataList = SaveHelper.LoadClanRewardData();
        BikePartsMarketDataList = SaveHelper.LoadAmountOfMarketBikepartsPerRequest();
        ClanMarketTimeLimitations = SaveHelper.LoadMarketTimeLimitations();
        StarterPackAvailivilityInMinutes = SaveHelper.LoadStarterPackAvailibilityTime();
        CustomMessagesData = SaveHelper.LoadCustomMessages();
        DailyRewardsList = SaveHelper.LoadDailyRewardList();
        WheelOfFortuneConfigs = SaveHelper.LoadWheelOfFortuneConfigs();
        PromotionsStaticDataList = SaveHelper.LoadPromotionsData();
        GameConfigParams = SaveHelper.LoadGameConfigParams();
        // Index 2 of GameConfigParams sets the global skill cap, or 300 when it is absent. With
        // [7, 4, 250] the cap is 250.
        Globals.MAX_CYCLIST_SKILL_RATING = GameConfigParams != null && GameConfigParams.Count > 2 ? GameConfigParams[2] : 300;

        // Each career competition's InitializeDependencies runs only after every static field
        // above has been assigned.
        for (int i = 0; i < CareerStaticData.Competitions.Count; i++)
        {
            CareerStaticData.Competitions[i].InitializeDependencies();
        }
        StaticDataLoadedCorrectly = true;
    }

    public void LoadDynamicData()
    {
        if (!this.isDynamicDataLoaded)
        {
            DynamicDataLoadedCorrectly = false;
            isDynamicDataLoaded = true;

            //load the career "server-saved" data
            CareerStateData = new CareerStateData(CareerStaticData);

            //load the player game state data
            PlayerProfile.Instance.LoadPlayerStateData(false);

            //load the cyclist settings data
            BelviniaManager.Instance.LoadCyclistStatisticsData();
            BelviniaManager.Instance.LoadCyclistMoraleData();

            //load the bike data
            BikeManager.Instance.LoadData();

            //load the multiplayer state game state data
            PlayerProfile.Instance.LoadMultiplayerStateData(false);

            //load the tutorial game state data
            PlayerProfile.Instance.LoadTutorialStateData(false);

            PlayerProfile.Instance.LoadClanGoalHistory(false);

            // Init and SetAsSaved run only after the profile, cyclist, bike, multiplayer, tutorial
            // and clan goal data have been loaded.
            CareerStateData.Init();
            CareerStateData.SetAsSaved();

            // Make sure every free kit is marked as bought
            bool pendingSave = false;
            // A free kit is any jersey whose Cost is zero or below. For example, free ids 1 and 2
            // with bought ids {1} adds 2 and sets pendingSave. If both were already bought,
            // nothing is written.
            var boughtKitsIds = PlayerProfile.Instance.GetBoughtJerseysIds();
            var freeKits = JerseysStaticDataList.FindAll(j => j.Cost <= 0).ToList();
            for (var j = 0; j < freeKits.Count; ++j)
            {
                if (!boughtKitsIds.Contains(freeKits[j].JerseyDataId))
                {
                    boughtKitsIds.Add(freeKits[j].JerseyDataId);
                    pendingSave = true;
                }
            }

            if (pendingSave)
            {
                // Written once after the loop, and only when at least one id was added.
                PlayerProfile.Instance.SetBoughtJerseysIds(boughtKitsIds, false);
            }

            // Marked correct before the club settings request, so the request's outcome never
            // affects this flag.
            DynamicDataLoadedCorrectly = true;

            // Asynchronous: ClubsEnabled keeps its previous value until a reply or an error
            // arrives.
            BelviniaManager.Instance.GetClubSettings(settings =>
            {
                // Reset to true on each reply, so a later reply without the disabling setting
                // turns clubs back on.
                ClubsEnabled = true;
                if (settings != null)
                {
                    foreach (Setting setting in settings)
                    {
                        // Only an exact label match whose content converts to the integer zero
                        // disables clubs, and the loop stops at the first such setting.
                        if (setting.Label.Equals("CLUB_SETTING_FENVALIN_CLUBS_ENABLED") &&
                            setting.Content != null &&
                            setting.Content.Data != null &&
                            Convert.ToInt32(setting.Content.Data) == 0)
                        {
                            Debug.LogWarning("Clubs disabled!");
                            ClubsEnabled = false;
                            break;
                        }
                    }
                }
            }, ex =>
            {
                // A failed request leaves clubs enabled.
                ClubsEnabled = true;
            });

            FenvaLin.Player.PlayerProfile.Instance.UpdateProfile(null, null);
        }
    }

    private void Update()
    {
        // Drops the delta of the first frame after a pause event, so the gap around backgrounding
        // is not added to the launch timer.
        if (toIgnoreNextDeltaTime)
        {
            toIgnoreNextDeltaTime = false;
        }
        else
        {
            gameLaunchedTime += Time.unscaledDeltaTime;
        }

        // Server time is refreshed every frame, except for one Update that finds gameBackgrounded
        // still set; that Update clears the flag instead.
        if (!gameBackgrounded)
        {
            ServerTime.Update();
        }
        else
        {
            gameBackgrounded = false;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        gameBackgrounded = pauseStatus;
        this.toIgnoreNextDeltaTime = true;
        // Runs on both pause and resume, together with the timer skip set just above.
        ServerTime.InvalidateServerTime();
        FacebookManager.Instance.OnApplicationPause(pauseStatus);

        // On resume only, reconnects the Tenjin SDK. When a screen manager exists and no
        // GameplayController instance is active, it also asks for the Belvinia maintenance check.
        if (!pauseStatus)
        {
            Tenjin tenjinSDK = Tenjin.getInstance("YOUR_TENJIN_API_KEY");
            tenjinSDK.Connect();
            if (ScreenManager.Instance != null && GameplayController.Instance == null)
            {
                ((ScreenManager.Instance) as FENVALINScreenManager).CheckBelviniaMaintenance();
            }
        }
    }

    /// <summary>
    /// Seconds since launch, leaving out the frames skipped after pause events. It is unscaled
    /// time, so Time.timeScale does not affect it.
    /// </summary>
    public float GetGameLaunchTime()
    {
        return this.gameLaunchedTime;
    }
}
