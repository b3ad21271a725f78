using System.Linq;
using FenvaLin.Player;
using TMPro;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TeamScene;

// Career, weekly events, the daily challenge, head-to-head and leagues driven from their screens' handlers, the
// screens made as the menu scene holds them, against the server stand-in.
[Collection("Sdk")]
public class CareerScreenTests
{
    readonly SdkFixture server;

    public CareerScreenTests(SdkFixture server)
    {
        this.server = server;
    }

    // a menu screen as the scene holds it: its canvas and animator, its serialized objects made, these UI parts laid out
    static T Screen<T>(string name, params string[] uiParts) where T : AbstractScreen
    {
        T screen = TeamScene.Screen<T>(name);
        foreach (string part in uiParts)
            Get<Component>(screen, part).gameObject.AddComponent<RectTransform>();
        screen.gameObject.SetActive(true);
        return screen;
    }

    // a serialized list of the scene holding n made objects
    static void Items<T>(object target, string field, int n) where T : Component
    {
        Get<System.Collections.Generic.List<T>>(target, field).AddRange(Enumerable.Range(0, n).Select(i => Make<T>(field + i)));
    }

    // the menu scene's screen manager showing the hub, whose buttons lead to the leagues and the multi-events
    internal static FENVALINScreenManager MenuOnHub(params System.Type[] modals)
    {
        FENVALINScreenManager menu = HubScene(modals);
        Engine.Frame();   // the hub opens
        return menu;
    }

    // the menu scene's objects showing the hub, before its first frame
    internal static FENVALINScreenManager HubScene(params System.Type[] modals)
    {
        FENVALINScreenManager menu = Menu(modals.Concat(new[] { typeof(LeagueRewardsModal) }).ToArray());
        menu.MainScreen = Make<MainScreen>("main_screen");
        foreach (string button in new[] { "leaguesButton", "multiplayerButton" })
        {
            Get<Component>(menu.MainScreen, button).gameObject.AddComponent<Button>();
            Get<Component>(menu.MainScreen, button).gameObject.AddComponent<Animator>();
        }
        // the event button turning to the next event each second (its least), its stage-of-the-day label and pack image
        // each in a box it shows and hides
        Component events = Get<Component>(menu.MainScreen, "multiplayerButton");
        Set(events, "exchangeContentTime", 1f);
        foreach (string shown in new[] { "stageOfTheDayLabel", "packImage" })
        {
            Transform box = new GameObject(shown + "Box").transform;
            box.SetParent(events.transform);
            Get<Component>(events, shown).transform.SetParent(box);
        }
        menu.MainScreen.gameObject.AddComponent<Canvas>();
        menu.MainScreen.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        menu.MainScreen.gameObject.SetActive(true);
        menu.currentScreen = menu.MainScreen;
        menu.currentScreen.Build();
        return menu;
    }

    // a ranking list as the scene holds it: its scroll's content laying out the row template, which holds the
    // project's ElementView
    static void RowTemplate(Selrolor.UI.InfiniteVerticalScroll list)
    {
        list.content = new GameObject("content").AddComponent<VerticalLayoutGroup>().GetComponent<RectTransform>();
        list.content.SetParent(list.transform);
        RankingDetailContainer row = Make<RankingDetailContainer>("RankingRow", list.content);
        row.gameObject.AddComponent<RectTransform>();
        row.gameObject.AddComponent<Selrolor.UI.Samples.ElementView>();
        row.gameObject.SetActive(true);
    }

    // the server time the game reads moved on (its clock is read again as the next test's player loads)
    static void MinutesPass(int minutes)
    {
        var offset = typeof(ServerTime).GetField("offset", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        offset.SetValue(null, (System.TimeSpan)offset.GetValue(null) + System.TimeSpan.FromMinutes(minutes));
    }

    // the rows the list shows
    static RankingDetailContainer[] Rows(Selrolor.UI.InfiniteVerticalScroll list)
    {
        return list.content.GetComponentsInChildren<RankingDetailContainer>();
    }

    // the first competition run with the player's team
    static CompetitionStateData CareerRun()
    {
        CareerStateData career = GameDataManager.Instance.CareerStateData;
        career.InitInside();
        CompetitionStateData competition = career.CompetitionStateDataList[0];
        career.SetSelectedCompetition(competition.StaticData.CompetitionId);
        competition.InitializeWithTeam(new TeamData(null, true, false));
        return competition;
    }

    // the menu scene's stages screen: the energy panel's card prefab, fill and morale buttons for five riders
    static StagesScreen StagesScreen(FENVALINScreenManager menu)
    {
        StagesScreen stages = Screen<StagesScreen>("StagesScreen");
        stages.EnergyFill.PrefabCard = Card().gameObject;
        stages.EnergyFill.PrefabCard.SetActive(true);
        stages.EnergyFill.cardList = new CyclistCardView[0];
        Items<TwoStatesButton>(stages.EnergyFill, "Buttons", 5);
        Items<Button>(Get<Selrolor.FenvaLin.MoraleFillController>(stages.EnergyFill, "moraleFillController"), "moraleButtons", 5);
        menu.StageScreen = stages;
        menu.MainScreen.CareerCardList.targetScreen = stages;
        return stages;
    }

    [Fact]
    public void ACompetitionsCardOpensItsStagesWhoseStartButtonAsksForTheRaceOfTheStageReached()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        CompetitionStateData competition = CareerRun();
        competition.UnlockNextEtapeIfNeeded(competition.EtapesDataList[0].StaticData.EtapeId, 1);
        Wait((ok, fail) => competition.SaveDynamicData(ok, true));
        competition.Reset(false, false, false);

        StagesScreen stages = StagesScreen(menu);
        menu.MainScreen.CareerCardList.Redirect(competition.StaticData.CompetitionId);
        Assert.True(Engine.RunUntil(() => menu.currentScreen == stages, 2000));
        Assert.Equal(competition.PlayerTeam.Cyclists.Count, stages.EnergyFill.cardList.Length);

        SceneManager.LoadedScenes.Clear();
        Get<Button>(stages.EnergyFill, "startButton").onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.Equal(competition.EtapesDataList[1].StaticData.EtapeId, competition.SelectedEtapeId);
    }

    // a competition's save the server refused once is sent again by the profile's autosave, and its state's fetch refused
    // once opens nothing: the next opening loads the stage reached
    [Fact]
    public void ACompetitionsStageReachedSurvivesARefusedSaveAndARefusedFetch()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        CompetitionStateData competition = CareerRun();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().CompetitionRelationId != null, 2000));   // its first save made the career relation
        Wait((ok, fail) => competition.SaveDynamicData(ok, true));   // which the profile keeps
        competition.UnlockNextEtapeIfNeeded(competition.EtapesDataList[0].StaticData.EtapeId, 1);
        server.Fault("{\"path\":\"/relations\",\"method\":\"PUT\",\"status\":400,\"count\":1}");
        competition.SaveDynamicData(null, true);
        Engine.RunFrames(160);   // the profile's autosave, every 5 s
        Wait((ok, fail) => PlayerProfile.Instance.LoadPlayerProfile(ok, fail));   // the player loaded again
        competition.Reset(false, false, false);

        StagesScreen stages = StagesScreen(menu);
        server.Fault("{\"path\":\"/relations/\",\"method\":\"GET\",\"status\":400,\"count\":1}");
        menu.MainScreen.CareerCardList.Redirect(competition.StaticData.CompetitionId);
        Engine.RunFrames(90);
        Assert.NotSame(stages, menu.currentScreen);
        menu.MainScreen.CareerCardList.Redirect(competition.StaticData.CompetitionId);
        Assert.True(Engine.RunUntil(() => menu.currentScreen == stages, 2000));
        Assert.Equal(competition.EtapesDataList[1].StaticData.EtapeId, competition.CurrentEtapeId);
    }

    // the bronze event running now, its data made as the hub opened
    static MultiEventStaticData BronzeEvent()
    {
        MultiEventStaticData bronze = GameDataManager.Instance.MultiplayerStateData.GetMultiEventData(TournamentType.BRONZE_ONLY).StaticData;
        Assert.True(bronze.StartTime < ServerTime.Now && ServerTime.Now < bronze.EndTime);
        return bronze;
    }

    // the menu scene's weekly event screen, its start box knowing it, its rankings' row template
    static WeeklyScreen WeeklyScreen(FENVALINScreenManager menu)
    {
        WeeklyScreen weekly = Screen<WeeklyScreen>("WeeklyScreen", "WeeklyEventMultiplayerRanking");
        menu.WeeklyEventScreen = weekly;
        weekly.setScreenManager(menu);
        weekly.WeeklyEventLaunchStage.WeeklyScreen = weekly;
        RowTemplate(weekly.WeeklyEventMultiplayerRanking.rowContainer);
        return weekly;
    }

    [Fact]
    public void TheHubsMultiEventButtonOpensTheEventWhoseLaunchEntersItsLeaderboardsAndAsksForTheRace()
    {
        string named = "WEEKLY " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        foreach (string name in new[] { null, named })   // two players who raced the event, the first before naming his team
        {
            NewPlayer(server, StartingInventory());
            if (name != null) Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, name, unique => ok()));
            WeeklyScreen earlier = WeeklyScreen(MenuOnHub());
            earlier.Setup(TournamentType.BRONZE_ONLY);
            earlier.WeeklyEventLaunchStage.LaunchButton.onClick.Invoke();
        }
        NewPlayer(server, StartingInventory());
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        FENVALINScreenManager menu = MenuOnHub();
        MultiEventStaticData bronze = BronzeEvent();
        WeeklyScreen weekly = WeeklyScreen(menu);
        var multiplayerButton = Get<MainHubMultiplayerButton>(menu.MainScreen, "multiplayerButton");

        Assert.True(Engine.RunUntil(() => Get<TournamentType>(multiplayerButton, "currentContentType") == TournamentType.BRONZE_ONLY, 2000));
        multiplayerButton.GetComponent<Button>().onClick.Invoke();
        Assert.Same(weekly, menu.currentScreen);
        Assert.Equal("0/" + bronze.MaxStageParticipations, weekly.WeeklyEventLaunchStage.ParticipationsLabel.text);

        SceneManager.LoadedScenes.Clear();
        int tickets = GameDataManager.Instance.PlayerStateData.TourTickets;
        weekly.WeeklyEventLaunchStage.LaunchButton.onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.Equal(tickets - 1, GameDataManager.Instance.PlayerStateData.TourTickets);
        MultiEventData launched = multiplayer.SelectedMultiEventData;
        Assert.Equal(TournamentType.BRONZE_ONLY, launched.TournamentType);
        Assert.Equal(1, launched.StageParticipations);
        Assert.True(Engine.RunUntil(() => launched.YellowScore == 0 && launched.GreenScore == 0 && launched.PolkaScore == 0, 2000));
        // the race's opponents, which it waits for: the player who named his team among them, the other passed over
        Assert.True(Engine.RunUntil(() => multiplayer.CurrentMultiplayerOpponents.Any(team => team.MultiplayerOpponentName == named), 2000));
    }

    [Fact]
    public void WithNoTourTicketLeftTheEventsLaunchOffersThePlayPassInsteadOfTheRace()
    {
        NewPlayer(server, StartingInventory());
        WeeklyScreen weekly = WeeklyScreen(MenuOnHub(typeof(NotEnoughStaminaModalController)));
        weekly.Setup(TournamentType.BRONZE_ONLY);
        GameDataManager.Instance.PlayerStateData.ConsumeTourTicket(GameDataManager.Instance.PlayerStateData.TourTickets, false);

        SceneManager.LoadedScenes.Clear();
        weekly.WeeklyEventLaunchStage.LaunchButton.onClick.Invoke();
        Assert.Empty(SceneManager.LoadedScenes);
        Assert.True(ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal").IsStillOpen());
        MultiEventData bronze = GameDataManager.Instance.MultiplayerStateData.GetMultiEventData(TournamentType.BRONZE_ONLY);
        Assert.False(bronze.IsStarted);
        Assert.Equal(0, bronze.StageParticipations);
    }

    [Fact]
    public void BackFromTheStagesItNeedsTheEventsStartBoxGivesTheParticipationRewardOnce()
    {
        NewPlayer(server, StartingInventory(), soft: 1000);
        WeeklyScreen weekly = WeeklyScreen(MenuOnHub());
        ParticipationReward first = GameDataManager.Instance.MultiplayerStateData.GetMultiEventData(TournamentType.BRONZE_ONLY).StaticData.ParticipationRewards[0];
        for (int i = 0; i < first.participationsNeeded; i++, weekly = WeeklyScreen(MenuOnHub()))
        {
            weekly.Setup(TournamentType.BRONZE_ONLY);
            Assert.Equal(1000, PlayerInventory.Instance.SoftCurrencyAmount);
            weekly.WeeklyEventLaunchStage.LaunchButton.onClick.Invoke();
        }

        weekly.Setup(TournamentType.BRONZE_ONLY);
        Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == 1000 + (int)first.SoftCurrencyReward, 2000));
        weekly.Setup(TournamentType.BRONZE_ONLY);
        Engine.RunFrames(30);
        Assert.Equal(1000 + (int)first.SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
    }

    [Fact]
    public void AnEventEndedFifteenMinutesAgoGivesTheRewardsOfThePlayersRanksOnceAsTheHubOpensAndTheNextOneStarts()
    {
        NewPlayer(server, StartingInventory());
        MenuOnHub();
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        multiplayer.StartEvent(TournamentType.BRONZE_ONLY);
        MultiEventData played = multiplayer.GetMultiEventData(TournamentType.BRONZE_ONLY);
        played.FetchCurrentLeaderboardsAndRanks(played.SubmitZeroScores);
        Assert.True(Engine.RunUntil(() => played.YellowScore == 0 && played.GreenScore == 0 && played.PolkaScore == 0, 2000));
        played.SubmitScores(100, 100, 100);   // the best in each jersey
        Assert.True(Engine.RunUntil(() => played.YellowScore == 100 && played.GreenScore == 100 && played.PolkaScore == 100, 2000));

        // the event ends now and the next one starts; 16 minutes on the hub opens again
        MultiEventStaticData next = GameDataManager.Instance.BronzeEventsStaticDataList.Find(e => e != played.StaticData);
        next.StartTime = played.StaticData.EndTime = ServerTime.Now;
        next.EndTime = ServerTime.Now.AddDays(7);
        MinutesPass(16);
        int hard = PlayerInventory.Instance.HardCurrencyAmount;
        int reward = (int)(played.StaticData.GetYellowJerseyRewardForRank(1, TournamentType.BRONZE_ONLY)["C_HARD"] + played.StaticData.GetGreenJerseyRewardForRank(1, TournamentType.BRONZE_ONLY)["C_HARD"]
            + played.StaticData.GetPolkaDotJerseyRewardForRank(1, TournamentType.BRONZE_ONLY)["C_HARD"]);
        MenuOnHub();
        Assert.True(Engine.RunUntil(() => multiplayer.GetMultiEventData(TournamentType.BRONZE_ONLY)?.StaticData == next && PlayerInventory.Instance.HardCurrencyAmount == hard + reward, 2000));
        Assert.Equal(new[] { 1, 1, 1 }, new[] { played.YellowRank, played.GreenRank, played.PolkaRank });

        MenuOnHub();
        Engine.RunFrames(30);
        Assert.Equal(hard + reward, PlayerInventory.Instance.HardCurrencyAmount);
        Assert.Same(next, multiplayer.GetMultiEventData(TournamentType.BRONZE_ONLY).StaticData);
    }

    [Fact]
    public void BackFromAnEventsStageTheWeeklyScreenShowsThePlayersRanksAndScoresInTheEventsRankings()
    {
        NewPlayer(server, StartingInventory());
        Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, "WEEKLY " + System.Guid.NewGuid().ToString("N").Substring(0, 6), unique => ok()));
        MenuOnHub();
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        multiplayer.StartEvent(TournamentType.BRONZE_ONLY);
        MultiEventData bronze = multiplayer.GetMultiEventData(TournamentType.BRONZE_ONLY);
        bronze.FetchCurrentLeaderboardsAndRanks(bronze.SubmitZeroScores);
        Assert.True(Engine.RunUntil(() => bronze.YellowScore == 0 && bronze.GreenScore == 0 && bronze.PolkaScore == 0, 2000));
        bronze.SubmitScores(1, 5, 3);   // the stage's points, as its end submits them
        Assert.True(Engine.RunUntil(() => bronze.YellowScore == 1 && bronze.GreenScore == 5 && bronze.PolkaScore == 3, 2000));

        WeeklyScreen weekly = WeeklyScreen(MenuOnHub());
        weekly.Setup(TournamentType.BRONZE_ONLY);
        Assert.Equal("5", weekly.WeeklyEventMyRanksScreen.GreenScoreLabel.text);
        Assert.Equal(bronze.PolkaRank.ToString(), weekly.WeeklyEventMyRanksScreen.PolkaRankLabel.text);
        WeeklyEventMultiplayerRanking rankings = weekly.WeeklyEventMultiplayerRanking;
        Assert.True(Engine.RunUntil(() => rankings.PlayerRank.labelTime.text == "1" && Rows(rankings.rowContainer).Any(row => row.labelRider.text == PlayerProfile.Instance.UniqueTeamName), 2000));
        Assert.Equal(bronze.YellowRank.ToString(), rankings.PlayerRank.labelRanking.text);
        RankingDetailContainer mine = Rows(rankings.rowContainer).Single(row => row.labelRider.text == PlayerProfile.Instance.UniqueTeamName);
        Assert.Equal(new[] { bronze.YellowRank.ToString(), "1" }, new[] { mine.labelRanking.text, mine.labelTime.text });

        rankings.ShowGreenRanking();
        Assert.True(Engine.RunUntil(() => rankings.PlayerRank.labelTime.text == "5" && Rows(rankings.rowContainer).Any(row => row.labelRider.text == PlayerProfile.Instance.UniqueTeamName && row.labelTime.text == "5"), 2000));
    }

    // the daily challenge running now, its data made as the hub opened
    static DailyChallengeStaticData TodaysChallenge()
    {
        DailyChallengeStaticData today = GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData;
        Assert.True(today.StartTime < ServerTime.Now && ServerTime.Now < today.EndTime);
        return today;
    }

    // the hub's daily challenge window holding its start page as the scene does: the labels and places of its reward
    // tiers, its challenge's end calling the hub back
    static DailyChallengeStartScreen ChallengeWindow()
    {
        MainScreen hub = (MainScreen)MenuOnHub().MainScreen;
        var window = Make<DailyChallengeStartScreen>("DailyChallengeStartScreen", Get<GameObject>(hub, "dailyChallengeWindow").transform);
        Items<TextMeshProUGUI>(window, "rewardsRanks", 3);
        Items<TextMeshProUGUI>(window, "rewardsQuantitySoft", 3);
        Items<TextMeshProUGUI>(window, "rewardsQuantityHard", 3);
        Items<RectTransform>(window, "bikePartsRewardsIconsParent", 3);
        Set(window, "bikePartsRewardPrefab", Make<BikePartRewardUI>("BikePartReward").gameObject);
        Set(window, "changeToRewardsScreenDelegate", new UnityEngine.Events.UnityEvent());
        Get<UnityEngine.Events.UnityEvent>(window, "changeToRewardsScreenDelegate").AddListener(hub.RefreshEvents);
        window.gameObject.SetActive(true);
        return window;
    }

    [Fact]
    public void TheHubsDailyChallengeWindowShowsTodaysChallengeAndTheRewardsOfItsRankTiers()
    {
        NewPlayer(server, StartingInventory());
        DailyChallengeStartScreen window = ChallengeWindow();
        DailyChallengeStaticData today = TodaysChallenge();
        Engine.RunFrames(2);

        Assert.EndsWith(": 0/" + today.MaxParticipations, Get<TextMeshProUGUI>(window, "participationsLabel").text);
        Assert.Equal("2-10", Get<System.Collections.Generic.List<TextMeshProUGUI>>(window, "rewardsRanks")[1].text);
        Assert.Equal((today.Rewards[0].rewardMultiplierByXPLevel * GameDataManager.Instance.PlayerStateData.Level).ToString(), Get<System.Collections.Generic.List<TextMeshProUGUI>>(window, "rewardsQuantitySoft")[0].text);
        BikePartRewardUI[] parts = Get<System.Collections.Generic.List<RectTransform>>(window, "bikePartsRewardsIconsParent")[0].GetComponentsInChildren<BikePartRewardUI>(true);
        Assert.Equal(Selrolor.FenvaLin.BikeManager.GetAllPossibleRewards(today.Rewards[0].bikeRewardsDataReference, today.Rewards[0].bikeRewardsCountOverride).Count, parts.Length);
        Assert.StartsWith("x", parts[0].Amount.text);
    }

    // the menu scene's daily challenge screen, set up as the hub opens it: its team page
    static DailyChallengeTeamSelectionScreen DailyChallengeScreen()
    {
        MenuOnHub();
        DailyChallengeScreen screen = Screen<DailyChallengeScreen>("DailyChallengeScreen", "myRanksAndLeaderboards");
        Set(Get<DailyChallengeMyRankScreen>(screen, "myRanksAndLeaderboards"), "bikePartsRewardPrefab", Make<BikePartRewardUI>("BikePartReward").gameObject);
        RowTemplate(Get<Selrolor.UI.InfiniteVerticalScroll>(Get<DailyChallengeMyRankScreen>(screen, "myRanksAndLeaderboards"), "rowContainer"));
        var teamPage = Get<DailyChallengeTeamSelectionScreen>(screen, "teamSelectionWithParticipationRewards");
        teamPage.DailyChallengeScreen = screen;
        screen.Build();
        screen.Setup();
        return teamPage;
    }

    [Fact]
    public void AChallengeEndedFifteenMinutesAgoGivesTheRewardsOfThePlayersRankOnceFromTheHubsWindowAndTheNextOneStarts()
    {
        NewPlayer(server, StartingInventory(), soft: 1000);
        DailyChallengeStartScreen window = ChallengeWindow();
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        multiplayer.StartDailyChallenge();
        DailyChallengeData played = multiplayer.CurrentDailyChallengeData;
        played.FetchCurrentLeaderboardsAndRanks(played.SubmitZeroScores);
        Assert.True(Engine.RunUntil(() => played.Score == 0, 2000));
        played.SubmitScores(100);   // the best of the day
        Assert.True(Engine.RunUntil(() => played.Score == 100, 2000));

        // the challenge ends now and the next one starts; 16 minutes on, the window calls the hub back
        DailyChallengeStaticData next = GameDataManager.Instance.DailyChallengesStaticDataList.Find(c => c != played.StaticData);
        next.StartTime = played.StaticData.EndTime = ServerTime.Now;
        next.EndTime = ServerTime.Now.AddDays(1);
        int reward = (int)played.StaticData.GetRewardForRank(1)["C_SOFT"];
        MinutesPass(16);
        Assert.True(Engine.RunUntil(() => multiplayer.CurrentDailyChallengeData?.StaticData == next && PlayerInventory.Instance.SoftCurrencyAmount == 1000 + reward, 2000));
        Assert.Equal(1, played.Rank);
        Assert.True(window.gameObject.activeInHierarchy);

        Engine.RunFrames(30);
        Assert.Equal(1000 + reward, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Same(next, multiplayer.CurrentDailyChallengeData.StaticData);
    }

    [Fact]
    public void PlayingTheDailyChallengeEntersItsLeaderboardAsksForTheRaceAndItsRankScreenShowsThePlayerAndItsParticipationReward()
    {
        NewPlayer(server, StartingInventory(), soft: 1000);
        MenuOnHub();
        DailyChallengeStaticData today = TodaysChallenge();
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        SceneManager.LoadedScenes.Clear();
        DailyChallengeScreen().PlayButton.onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.True(multiplayer.IsPlayingDailyChallengeMode);
        Assert.Equal(1, multiplayer.CurrentDailyChallengeData.Participations);
        Assert.True(Engine.RunUntil(() => multiplayer.CurrentDailyChallengeData.Score == 0, 2000));

        // back in the menu scene
        var ranks = Get<DailyChallengeMyRankScreen>(DailyChallengeScreen().DailyChallengeScreen, "myRanksAndLeaderboards");
        RankingDetailContainer player = Get<RankingDetailContainer>(ranks, "playerRank");
        Assert.True(Engine.RunUntil(() => player.labelTime.text == "0", 2000));
        int rank = multiplayer.CurrentDailyChallengeData.Rank;   // behind the other tests' players with a score
        Assert.True(rank > 0);
        Assert.Equal(rank.ToString(), player.labelRanking.text);
        Assert.StartsWith(rank + "<", Get<TextMeshProUGUI>(ranks, "rankLabel").text);
        var rows = Get<Selrolor.UI.InfiniteVerticalScroll>(ranks, "rowContainer");
        Assert.True(Engine.RunUntil(() => Rows(rows).Any(row => row.labelRanking.text == rank.ToString()), 2000));
        Assert.Equal(Enumerable.Range(1, Rows(rows).Length).Select(n => n.ToString()), Rows(rows).Select(row => row.labelRanking.text));   // a row a player

        // the first race reached the first participation reward: given as the page showed, once
        ParticipationReward first = today.ParticipationRewards[0];
        Assert.Equal(1, first.participationsNeeded);
        Assert.True(Engine.RunUntil(() => PlayerInventory.Instance.SoftCurrencyAmount == 1000 + (int)first.SoftCurrencyReward, 2000));
        DailyChallengeScreen();
        Engine.RunFrames(30);
        Assert.Equal(1000 + (int)first.SoftCurrencyReward, PlayerInventory.Instance.SoftCurrencyAmount);
    }

    // the head-to-head and leagues screen of the menu scene, once the hub has the leagues: its play panel's loader in its
    // own box, the row prefabs of its lists, the scouting popup's card prefab and places
    static HeadToHeadLeaguesScreen HeadToHeadScreen()
    {
        FENVALINScreenManager menu = MenuOnHub(typeof(HeadToHeadScoutingModal));
        Assert.True(Engine.RunUntil(() => BelviniaManager.Instance.AllLeaguesDataInitialized(), 2000));
        var scouting = ModalManager.Instance.GetModal<HeadToHeadScoutingModal>("HeadToHeadScoutingModal");
        Set(scouting, "cyclistCardPrefab", Card().gameObject);
        Set(scouting, "myTeamCardsParent", new GameObject("mine").transform);
        Set(scouting, "theirTeamCardsParent", new GameObject("theirs").transform);
        HeadToHeadLeaguesScreen screen = Screen<HeadToHeadLeaguesScreen>("LeaguesScreen");
        Image loader = Get<Image>(Get<HeadToHeadLeaguesScreenPlay>(screen, "play"), "loaderIcon");
        var box = new GameObject("loaderBox");
        box.transform.SetParent(loader.transform.parent);
        loader.transform.SetParent(box.transform);
        Set(Get<HeadToHeadLeaguesScreenRivals>(screen, "rivals"), "rivalElementPrefab", Make<HeadToHeadLeaguesRivalRow>("RivalRow").gameObject);
        Set(Get<LeaguesScreenGroupRanking>(screen, "groupRanking"), "rankingRowPrefab", Make<RankingDetailContainer>("GroupRow").gameObject);
        Set(Get<LeaguesScreenGlobalsRanking>(screen, "globalsRanking"), "rankingRowPrefab", Make<RankingDetailContainer>("GlobalRow").gameObject);
        Set(Get<LeaguesScreenLeaguesInfo>(screen, "leaguesInfo"), "leagueInfoPrefab", Make<LeagueInfoUI>("LeagueInfo").gameObject);
        menu.LeaguesScreen = screen;
        return screen;
    }

    // the hub's leagues button leads there once the leagues and the matches are known
    static void GoToLeagues(HeadToHeadLeaguesScreen screen)
    {
        var leaguesButton = Get<MainHubLeaguesButton>(((FENVALINScreenManager)ScreenManager.Instance).MainScreen, "leaguesButton");
        Assert.True(Engine.RunUntil(() => { leaguesButton.Clicked(); return ScreenManager.Instance.currentScreen == screen; }, 2000));
    }

    [Fact]
    public void TheHeadToHeadScreenFindsARivalScoutsHisTeamAndPlaysTheMatchAgainstHim()
    {
        NewPlayer(server, StartingInventory());
        string rivalName = "RIVALS " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        PlayerProfile.Instance.SetLeagueInternalName("bronze");
        Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, rivalName, unique => ok()));
        NewPlayer(server, StartingInventory());
        HeadToHeadLeaguesScreen screen = HeadToHeadScreen();
        var play = Get<HeadToHeadLeaguesScreenPlay>(screen, "play");
        GoToLeagues(screen);
        Assert.True(Engine.RunUntil(() => Get<bool>(play, "rivalSelectedAndLoaded"), 2000));
        HeadToHeadRivalData rival = Get<HeadToHeadRivalData>(play, "selectedRival");
        Assert.Equal(rivalName, rival.Name);   // the player of the league who played last
        Assert.Equal(rival.Name, Get<TextMeshProUGUI>(play, "nameLabel").text);

        play.ScoutTapped();
        var scouting = ModalManager.Instance.GetModal<HeadToHeadScoutingModal>("HeadToHeadScoutingModal");
        Assert.True(scouting.IsStillOpen());
        Assert.Equal(rival.Name, Get<TextMeshProUGUI>(scouting, "theirTeamName").text);
        Assert.Equal(rival.Team.Cyclists.Count, Get<Transform>(scouting, "theirTeamCardsParent").childCount);

        SceneManager.LoadedScenes.Clear();
        play.PlayTapped();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.Same(rival, BelviniaManager.Instance.GetCurrentHeadToHeadRival());
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        Assert.True(multiplayer.IsPlayingHeadToHeadMode && multiplayer.MultiplayerGameStarted);
        Assert.Equal(GameDataManager.Instance.PlayerStateData.TeamDataList[0].GetCyclistIdsArray(), multiplayer.SelectedTeam.GetCyclistIdsArray());
    }

    [Fact]
    public void AMatchPlayedAgainstARivalIsListedAsHisTurnWithItsScore()
    {
        NewPlayer(server, StartingInventory());
        string rivalName = "RIVAL " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        PlayerProfile.Instance.SetLeagueInternalName("bronze");
        Wait((ok, fail) => PlayerProfile.Instance.SetUniqueTeamName(false, rivalName, unique => ok()));
        NewPlayer(server, StartingInventory());
        HeadToHeadRivalData rival = null;
        BelviniaManager.Instance.SelectNewRival(r => rival = r, "bronze");
        Assert.True(Engine.RunUntil(() => rival != null, 2000));
        CareerTests.MatchStarted(rival);
        BelviniaManager.Instance.PlayRivalFinished(rival, true);   // the first match won
        Assert.True(Engine.RunUntil(() => { BelviniaManager.Instance.UpdateHeadToHead(); return BelviniaManager.Instance.AllHeadToHeadDataInitialized(); }, 2000));

        HeadToHeadLeaguesScreen screen = HeadToHeadScreen();
        GoToLeagues(screen);
        HeadToHeadLeaguesRivalRow row = Get<System.Collections.Generic.List<GameObject>>(Get<HeadToHeadLeaguesScreenRivals>(screen, "rivals"), "rows")
            .Select(r => r.GetComponent<HeadToHeadLeaguesRivalRow>()).Single(r => r != null);
        Assert.Equal(rivalName, Get<TextMeshProUGUI>(row, "rivalNameLabel").text);
        Assert.False(Get<Button>(row, "playButton").gameObject.activeSelf);
        Assert.EndsWith(" 1", Get<TextMeshProUGUI>(row, "winsCountLabel").text);
        Assert.EndsWith("\n1/" + GameDataManager.Instance.HeadToHeadStaticData.RemachesCount, Get<TextMeshProUGUI>(row, "matchesCountLabel").text);
    }

    [Fact]
    public void ANewPlayersFirstLeagueIsAnnouncedAndTheLeaguesScreenShowsHisGroupRankTheBestPlayersAndTheLeagues()
    {
        NewPlayer(server, StartingInventory());
        HeadToHeadLeaguesScreen screen = HeadToHeadScreen();
        var announcement = ModalManager.Instance.GetModal<LeagueRewardsModal>("LeagueRewardsModal");
        Assert.True(Engine.RunUntil(announcement.IsStillOpen, 2000));
        Assert.True(Get<GameObject>(announcement, "laurels").activeSelf);
        announcement.CustomConfirm();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetLeagueInternalName() == "bronze", 2000));

        // a match won: its fans submitted and the leagues set up again, as the result popup does (one fan, so that the
        // other tests' players of the league keep their ranks)
        Selrolor.Belvinia.Entities.Score season = null;
        BelviniaManager.Instance.SubmitLeagueScore(1, score => season = score);
        Assert.True(Engine.RunUntil(() => season != null, 2000));
        BelviniaManager.Instance.SetupLeagues();
        var leaguesButton = Get<MainHubLeaguesButton>(((FENVALINScreenManager)ScreenManager.Instance).MainScreen, "leaguesButton");
        Assert.True(Engine.RunUntil(() => Get<TextMeshProUGUI>(leaguesButton, "fansLabel").text == "201", 2000));
        GoToLeagues(screen);

        var group = Get<LeaguesScreenGroupRanking>(screen, "groupRanking");
        Assert.Equal(BelviniaManager.Instance.GetPlayerLeagueRank().ToString(), Get<TextMeshProUGUI>(group, "playerHighlightedRank").text);
        Assert.Equal("1", Get<TextMeshProUGUI>(group, "playerHighlightedPoints").text);
        var best = Get<LeaguesScreenGlobalsRanking>(screen, "globalsRanking");   // only the top league's players rank there
        Assert.Equal(BelviniaManager.Instance.GetBestLeaguePlayersScores().Count, Get<GameObject>(best, "rankingRowsParent").transform.childCount);
        Assert.Equal(BelviniaManager.Instance.GetBestLeaguePlayersScores().Count == 0, Get<GameObject>(best, "emptyRankingInfoParent").activeSelf);
        var leagues = Get<LeaguesScreenLeaguesInfo>(screen, "leaguesInfo");
        Assert.Equal(GameDataManager.Instance.LeagueInfoList.Count, Get<GameObject>(leagues, "leagueInfoParent").transform.childCount);
    }

    [Fact]
    public void FromTheSecondStageTheStagesScreenShowsTheTourTimeRanking()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        CompetitionStateData competition = CareerRun();
        competition.UnlockNextEtapeIfNeeded(competition.EtapesDataList[0].StaticData.EtapeId, 1);
        var riders = competition.TourCyclists;
        for (int i = 0; i < riders.Count; i++)
            riders[i].TotalTime = 14400 + (riders.Count - i) * 30;   // the first stage's times: the last rider the fastest
        StagesScreen stages = StagesScreen(menu);
        stages.Rankings.DetailPrefab = Make<RankingDetailContainer>("RankingRow").gameObject;
        Items<TeamButtonsTabs>(stages.Rankings, "FiltersButtonList", 5);   // time, mountain, sprint, additional, team
        stages.Build();

        Assert.True(Get<Button>(stages.EnergyFill, "rankingButton").gameObject.activeSelf);
        stages.EnergyFill.RankingsButtonTapped();
        Assert.True(stages.Rankings.gameObject.activeSelf);
        RankingDetailContainer[] rows = stages.Rankings.DetailList.GetComponentsInChildren<RankingDetailContainer>(true);
        Assert.Equal(riders.Count, rows.Length);
        Assert.Equal("1", rows[0].labelRanking.text);
        Assert.Equal(riders[riders.Count - 1].StaticData.Name, rows[0].labelRider.text);
    }

    [Fact]
    public void OnARestDayTheReplacementsLeftAreShownAndNoneLeftLocksTheTeam()
    {
        NewPlayer(server, StartingInventory());
        MenuOnHub();
        CompetitionStateData competition = CareerRun();
        competition.ReplaceCyclist(0, competition.PlayerTeam.Cyclists[1]);
        var restDay = Make<RestDaysController>("RestDays");
        restDay.gameObject.SetActive(true);
        Engine.Frame();
        Assert.Equal((competition.StaticData.MaxReplacementsAllowed - 1).ToString(), restDay.PointsAvaliable1.text);
        Assert.False(restDay.TeamController.blockListeners);

        while (competition.ReplacementsLeft > 0)
            competition.ReplaceCyclist(0, competition.PlayerTeam.Cyclists[1]);
        restDay = Make<RestDaysController>("RestDays");
        restDay.gameObject.SetActive(true);
        Engine.Frame();
        Assert.Equal("0", restDay.PointsAvaliable2.text);
        Assert.True(restDay.TeamController.blockListeners);
    }

    [Fact]
    public void TheHubsCareerHasACardPerCompetitionOnlyTheSeasonsCurrentOneOpenAndItsTapEntersItsFirstStageWithThePlayersTeam()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        StagesScreen stages = StagesScreen(menu);
        CareersCardsList list = menu.MainScreen.CareerCardList;
        var card = Make<CompetitionStepCardView>("CareerStepCard");
        card.gameObject.AddComponent<RectTransform>();
        card.gameObject.AddComponent<LayoutElement>();
        card.gameObject.SetActive(true);
        list.cardPrefab = card.gameObject;
        list.draggedPanel.parentPanel = new GameObject("panel").AddComponent<RectTransform>();
        Items<RectTransform>(list.draggedPanel, "starterContents", 2);   // the hub's windows
        list.draggedPanel.placedControllers = new RectTransform[0];
        list.draggedPanel.gameObject.AddComponent<RectTransform>();
        list.Build();

        Assert.Equal(GameDataManager.Instance.CareerStateData.CompetitionStateDataList.Count, list.CareerStepsCards.Count);
        CompetitionStepCardView first = list.CareerStepsCards[0], second = list.CareerStepsCards[1];
        Assert.True(first.LetsGoParent.activeSelf && !first.lockPanel.activeSelf);
        Assert.True(second.lockPanel.activeSelf && !second.LetsGoParent.activeSelf);
        var ordered = GameDataManager.Instance.CareerStateData.CompetitionStateDataList.OrderBy(c => c.StaticData.Order).ToList();
        Assert.Equal(ordered[0].StaticData.Name, first.competitionStepLabel.text);

        GameDataManager.Instance.CareerStateData.SetSelectedCompetition(ordered[1].StaticData.CompetitionId);
        first.mainButton.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => menu.currentScreen == stages, 2000));
        Assert.Same(ordered[0], GameDataManager.Instance.CareerStateData.GetSelectedCompetition());
        // not started before: started with the player's team, whose riders the screen shows
        Assert.True(ordered[0].IsInProgress);
        Assert.Equal(GameDataManager.Instance.PlayerStateData.TeamDataList[0].GetCyclistIdsArray(), ordered[0].PlayerTeam.GetCyclistIdsArray());
        Assert.Equal(ordered[0].PlayerTeam.Cyclists.Count, stages.EnergyFill.cardList.Length);

        SceneManager.LoadedScenes.Clear();
        Get<Button>(stages.EnergyFill, "startButton").onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.Equal(ordered[0].EtapesDataList[0].StaticData.EtapeId, ordered[0].SelectedEtapeId);

        // the Gameplay scene races that stage with the player's riders to its finish
        Engine.Frame();
        Assert.True(Selrolor.Tests.StartFilesTests.RunFilesLoading());   // the start's files: the AI networks and the bundles' manifest
        GameplayController race = RaceStageTests.Stage(ordered[0].EtapesDataList[0].StaticData.EnvironmentTypeName);
        Make<TutorialUI>("TutorialUI").gameObject.SetActive(true);   // the scene's tutorial layer, which shows the stage's advices
        Assert.True(Engine.RunUntil(() => race.ScenePreparationStarted, 100000));
        race.StartGame();
        for (IngameTutorialAdvices advices = TutorialUI.Instance.I6_ADDITIONAL_ADVICES; advices.gameObject.activeSelf; ) advices.Tapped();   // the stage's advices read
        Assert.True(Engine.RunUntil(() => race.Finished, 30000));
        Assert.Equal(ordered[0].PlayerTeam.GetCyclistIdsArray().OrderBy(id => id), race.Cyclists.Where(c => c.IsPlayerCyclist).Select(c => c.Data.StaticData.CyclistId).OrderBy(id => id));
    }

    [Fact]
    public void LeavingACompetitionFromItsObjectivesMovesTheSeasonOnToTheNextOneTheLastIncluded()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        StagesScreen stages = StagesScreen(menu);
        Set(stages, "customPrevScreen", menu.MainScreen);   // its back leads to the hub
        var objectives = Make<ObjectivesController>("Objectives");
        var ordered = GameDataManager.Instance.CareerStateData.CompetitionStateDataList.OrderBy(c => c.StaticData.Order).ToList();
        foreach (CompetitionStateData next in ordered.Skip(1))
        {
            menu.MainScreen.CareerCardList.Redirect(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());   // the season's current card
            Assert.True(Engine.RunUntil(() => menu.currentScreen == stages, 2000));
            objectives.LeaveCompetition();
            Assert.Equal(next.StaticData.CompetitionId, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
            Assert.Same(next, GameDataManager.Instance.CareerStateData.GetSelectedCompetition());
            Assert.Same(menu.MainScreen, menu.currentScreen);
        }
    }

    // the morale items the stage gave join the inventory, each loaded as its item
    [Fact]
    public void BackFromAStageWonTheResultsPopupTweetsAndGivesTheStageObjectivesRewardsAndItsMoraleItems()
    {
        var errors = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Error) errors.Add(condition); };
        NewPlayer(server, StartingInventory(), soft: 5000);
        FENVALINScreenManager menu = MenuOnHub(typeof(CareerResultsPopup));
        CareerTweetModal tweets = CareerTests.Modal<CareerTweetModal>("CareerTweetModal");
        CompetitionStateData competition = CareerRun();
        EtapeObjectivesStaticData objective = competition.EtapesDataList[0].StaticData.ObjectivesStaticData;
        competition.GetLastPlayedStageObjective().UpdateObjectives(1, 0, 0);   // the race's result: the stage won
        competition.PlayerWonLastStage = true;
        competition.ClosestEnemyTeam = "RIVALS";
        int xp = GameDataManager.Instance.PlayerStateData.XP, moraleItemsReceived = PlayerProfile.Instance.GetMoraleItemsReceived();
        CareerResultsPopup.MoraleItemsToGive = new System.Collections.Generic.List<MoraleItemType> { MoraleItemType.ATTENTION_FROM_DIRECTOR, MoraleItemType.SPA, MoraleItemType.SPONSOR, MoraleItemType.PRESS_CONFERENCE };
        StagesScreen(menu).ShowResults();

        CareerResultsPopup results = menu.CareerResultsPopup;
        Assert.True(results.IsStillOpen());
        Assert.True(tweets.IsStillOpen());
        Assert.StartsWith("+" + objective.RewardSoftCurrency + " ", Get<TextMeshProUGUI>(results, "softRewardLabel").text);
        results.CustomClose();
        Assert.True(Engine.RunUntil(() => !results.IsStillOpen(), 2000));
        Assert.Equal(5000 + objective.RewardSoftCurrency, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Equal(xp + objective.RewardPlayerExperience, GameDataManager.Instance.PlayerStateData.XP);
        Assert.True(competition.GetLastPlayedStageObjective().RewardsClaimed);
        Application.logMessageReceived += log;
        try { Wait((ok, fail) => PlayerInventory.Instance.LoadPlayerInventory(ok, fail)); }
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(errors);
        PlayerInventory inventory = PlayerInventory.Instance;
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { inventory.MoraleItemDirectorAttention, inventory.MoraleItemSpa, inventory.MoraleItemSponsor, inventory.MoraleItemPressConference });
        Assert.Equal(moraleItemsReceived + 4, PlayerProfile.Instance.GetMoraleItemsReceived());
    }

    // the stage's rewards refused by the server: the popup closes all the same, its coins not given
    [Fact]
    public void WhenTheStagesRewardsAreRefusedTheResultsPopupClosesAllTheSame()
    {
        NewPlayer(server, StartingInventory(), soft: 5000);
        FENVALINScreenManager menu = MenuOnHub(typeof(CareerResultsPopup));
        CareerTests.Modal<CareerTweetModal>("CareerTweetModal");
        CompetitionStateData competition = CareerRun();
        competition.GetLastPlayedStageObjective().UpdateObjectives(1, 0, 0);   // the stage won
        competition.PlayerWonLastStage = true;
        StagesScreen(menu).ShowResults();

        CareerResultsPopup results = menu.CareerResultsPopup;
        server.Fault("{\"path\":\"/inventories/\",\"method\":\"POST\",\"status\":400,\"count\":1}");
        results.CustomClose();
        Assert.True(Engine.RunUntil(() => !results.IsStillOpen(), 2000));
        Assert.Equal(5000, PlayerInventory.Instance.SoftCurrencyAmount);
    }
}
