using System.Linq;
using FenvaLin.Player;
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

    // a menu screen as the scene holds it: its canvas and animator, its serialized objects made
    static T Screen<T>(string name) where T : AbstractScreen
    {
        T screen = Make<T>(name);
        screen.gameObject.AddComponent<Canvas>();
        screen.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        screen.gameObject.SetActive(true);
        return screen;
    }

    // a serialized list of the scene holding n made objects
    static void Items<T>(object target, string field, int n) where T : Component
    {
        Get<System.Collections.Generic.List<T>>(target, field).AddRange(Enumerable.Range(0, n).Select(i => Make<T>(field + i)));
    }

    // the menu scene's screen manager showing the hub, whose buttons lead to the leagues and the multi-events
    static FENVALINScreenManager MenuOnHub(params System.Type[] modals)
    {
        FENVALINScreenManager menu = Menu(modals);
        menu.MainScreen = Make<MainScreen>("main_screen");
        foreach (string button in new[] { "leaguesButton", "multiplayerButton" })
        {
            Get<Component>(menu.MainScreen, button).gameObject.AddComponent<Button>();
            Get<Component>(menu.MainScreen, button).gameObject.AddComponent<Animator>();
        }
        menu.MainScreen.gameObject.AddComponent<Canvas>();
        menu.MainScreen.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        menu.MainScreen.gameObject.SetActive(true);
        menu.currentScreen = menu.MainScreen;
        menu.currentScreen.Build();
        return menu;
    }

    [Fact]
    public void ACompetitionsCardOpensItsStagesWhoseStartButtonAsksForTheRaceOfTheStageReached()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = MenuOnHub();
        CareerStateData career = GameDataManager.Instance.CareerStateData;
        career.InitInside();
        CompetitionStateData competition = career.CompetitionStateDataList[0];
        competition.InitializeWithTeam(new TeamData(null, true, false));
        competition.UnlockNextEtapeIfNeeded(competition.EtapesDataList[0].StaticData.EtapeId, 1);
        Wait((ok, fail) => competition.SaveDynamicData(ok, true));
        competition.Reset(false, false, false);

        StagesScreen stages = Screen<StagesScreen>("StagesScreen");
        stages.EnergyFill.PrefabCard = Card().gameObject;
        stages.EnergyFill.PrefabCard.SetActive(true);
        stages.EnergyFill.cardList = new CyclistCardView[0];
        Items<TwoStatesButton>(stages.EnergyFill, "Buttons", 5);
        Items<Button>(Get<Selrolor.FenvaLin.MoraleFillController>(stages.EnergyFill, "moraleFillController"), "moraleButtons", 5);
        var cards = Make<CareersCardsList>("CareersCardsList");
        cards.targetScreen = stages;
        cards.Redirect(competition.StaticData.CompetitionId);
        Assert.True(Engine.RunUntil(() => menu.currentScreen == stages, 2000));
        Assert.Equal(competition.PlayerTeam.Cyclists.Count, stages.EnergyFill.cardList.Length);

        SceneManager.LoadedScenes.Clear();
        Get<Button>(stages.EnergyFill, "startButton").onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        Assert.Equal(competition.EtapesDataList[1].StaticData.EtapeId, competition.SelectedEtapeId);
    }

    [Fact]
    public void TheHubsMultiEventButtonOpensTheEventWhoseLaunchEntersItsLeaderboardsAndAsksForTheRace()
    {
        NewPlayer(server, StartingInventory());
        MultiEventStaticData bronze = GameDataManager.Instance.BronzeEventsStaticDataList[0];
        bronze.StartTime = ServerTime.Now.AddDays(-1);
        bronze.EndTime = ServerTime.Now.AddDays(1);
        MultiplayerStateData multiplayer = GameDataManager.Instance.MultiplayerStateData;
        Assert.False(multiplayer.IsPlayerEventOutdated(TournamentType.BRONZE_ONLY));
        FENVALINScreenManager menu = MenuOnHub();
        WeeklyScreen weekly = Screen<WeeklyScreen>("WeeklyScreen");
        menu.WeeklyEventScreen = weekly;
        weekly.WeeklyEventLaunchStage.WeeklyScreen = weekly;
        var multiplayerButton = Get<MainHubMultiplayerButton>(menu.MainScreen, "multiplayerButton");

        Assert.True(Engine.RunUntil(() => Get<TournamentType>(multiplayerButton, "currentContentType") == TournamentType.BRONZE_ONLY, 2000));
        multiplayerButton.GetComponent<Button>().onClick.Invoke();
        Assert.Same(weekly, menu.currentScreen);
        Assert.Equal("0/" + bronze.MaxStageParticipations, weekly.WeeklyEventLaunchStage.ParticipationsLabel.text);

        SceneManager.LoadedScenes.Clear();
        weekly.WeeklyEventLaunchStage.LaunchButton.onClick.Invoke();
        Assert.Equal(new[] { "Gameplay" }, SceneManager.LoadedScenes);
        MultiEventData launched = multiplayer.SelectedMultiEventData;
        Assert.Equal(TournamentType.BRONZE_ONLY, launched.TournamentType);
        Assert.Equal(1, launched.StageParticipations);
        Assert.True(Engine.RunUntil(() => launched.YellowScore == 0 && launched.GreenScore == 0 && launched.PolkaScore == 0, 2000));
    }
}
