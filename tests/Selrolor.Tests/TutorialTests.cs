using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Belvinia.Services;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TeamScene;

// The mandatory tutorial: the menu scene starting the step the profile holds, an outgame scenario, an in-game
// tutorial stage and the results popup that follows it.
[Collection("Sdk")]
public class TutorialTests : System.IDisposable
{
    readonly SdkFixture server;

    public TutorialTests(SdkFixture server)
    {
        this.server = server;
    }

    // the tutorial's flags and the start's resources are statics the next test must not find
    public void Dispose()
    {
        TutorialController.INGAME_TUTORIAL_V = TutorialController.INGAME_TUTORIAL_IV = TutorialController.INGAME_TUTORIAL_III = TutorialController.INGAME_TUTORIAL_II = TutorialController.INGAME_TUTORIAL_I = false;
        TutorialController.OUTGAME_TUTORIAL_V = TutorialController.OUTGAME_TUTORIAL_IV = TutorialController.OUTGAME_TUTORIAL_III = TutorialController.OUTGAME_TUTORIAL_II = TutorialController.OUTGAME_TUTORIAL_I = false;
        TutorialController.TUTORIAL_BREAK_I = false;
        BelviniaManager.ResourcesInitializer = null;
        Time.timeScale = 1;
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.NONE;
    }

    // The menu scene's screen manager with its tutorial objects, the tutorial on as the scene has it.
    static FENVALINScreenManager TutorialMenu(params System.Type[] modals)
    {
        FENVALINScreenManager menu = Menu(modals);
        ModalManager.Instance.transform.SetParent(menu.transform);   // its modals shown for their Awake, then hidden on Start
        menu.TutorialController = Make<TutorialController>("TutorialController");
        menu.TutorialController.TutorialResultsPopup = Make<TutorialResultsPopup>("TutorialResultsPopup");
        menu.TutorialController.TutorialResultsPopup.ScreenManager = menu;
        menu.TutorialController.tutorialRewards = null;   // Setting is not serializable: the scene leaves the list unset
        menu.TutorialController.EnabledTutorial = true;
        menu.TutorialController.gameObject.SetActive(true);
        menu.screenList = new AbstractScreen[0];
        menu.interactiveElementsList = null;
        return menu;
    }

    // The race scene the tutorial menu loads: the stage and its UI as the race tests set them up, and the tutorial's UI.
    static GameplayController TutorialStage(out InGameTopUIController top)
    {
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("Gameplay"), 2000));
        Engine.Frame();   // the load clears the menu scene
        Make<TutorialUI>("TutorialUI").gameObject.SetActive(true);
        GameplayController controller = RaceStageTests.Stage("CountrysideUnitedKingdom");
        controller.GameplayUIPrefab = RaceHudTests.GameplayUIPrefab();
        Set(controller, "winParticlesAnimation", new GameObject("WinParticles"));   // a player's win plays it
        // the environment bundle (the map's sprites) is not served: the scene goes on as once it is loaded
        UnityEngine.Object.DestroyImmediate(GameObject.Find("EnvironmentDownloader"));
        Call(controller, "EnvironmentLoaded");
        Engine.Frame();
        Set(GameplayUI.Instance, "canvasGroup", GameplayUI.Instance.gameObject.AddComponent<CanvasGroup>());   // faded by a win
        top = GameplayUI.Instance.TopUI;
        return controller;
    }

    [Fact]
    public void ANewPlayerStartsOnTheFirstInGameTutorial()
    {
        NewPlayer(server, StartingInventory());
        FENVALINScreenManager menu = TutorialMenu();
        menu.gameObject.SetActive(true);

        Assert.True(TutorialController.INGAME_TUTORIAL_I);
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("Gameplay"), 2000));
        Assert.Equal(1001, Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().StaticData.CompetitionId);
    }

    // A profile made before the tutorial got its break steps (app 1.3.4) moves two steps on, once.
    [Fact]
    public void AProfileFromBeforeTheUpdateMovesItsTutorialStepOnOnce()
    {
        NewPlayer(server, StartingInventory());
        PlayerProfile.Instance.SetProperty("PrflCretedOnAppVer", "1.2.0");
        PlayerProfile.Instance.SetTutorialStep(5);
        TutorialMenu().gameObject.SetActive(true);
        Assert.Equal(7, PlayerProfile.Instance.GetTutorialStep());
        Assert.True(TutorialController.OUTGAME_TUTORIAL_II);

        TutorialMenu().gameObject.SetActive(true);
        Assert.Equal(7, PlayerProfile.Instance.GetTutorialStep());
    }

    // Outgame tutorial III: train the team's sprinter from his card, claim what the training gave, then on to in-game IV.
    [Fact]
    public void TheThirdOutgameTutorialGoesThroughATrainingToTheNextInGameTutorial()
    {
        NewPlayer(server, StartingInventory(), hard: 1000);
        PlayerProfile.Instance.SetTutorialStep((int)GlobalTutorialStep.OUTGAME_III);
        GameDataManager.Instance.PlayerStateData.TeamDataList[0] = new TeamData(null, true, false, PlayerInventory.Instance.BoughtCyclistsIds.Take(5).ToArray());
        FENVALINScreenManager menu = TutorialMenu(typeof(ChoiceTrainingModalController), typeof(BenefitsTrainingModalController), typeof(NotEnoughCashModalController));
        var waiting = Make<AbstractModalController>("OpaqueWaitingModal", ModalManager.Instance.transform);
        ModalManager.Instance.modalNames.Add("OpaqueWaitingModal");
        ModalManager.Instance.modals.Add(waiting);
        var team = Make<TeamManagmentScreen>("TeamManagmentScreen");
        team.TeamPageView.contentList = new List<PageView.PageContent> { new PageView.PageContent { label = "team", container = new GameObject("team").AddComponent<RectTransform>() }, new PageView.PageContent { label = "training", container = new GameObject("training").AddComponent<RectTransform>() } };
        team.trainingController.gameObject.SetActive(false);   // the cards' page is not built here: the step's frame is placed on no card
        team.gameObject.SetActive(true);
        menu.TeamManagment = team;
        var scenario = Make<ThirdOutgameTutorialScenario>("ThirdOutgameTutorial");
        for (int i = 0; i < 4; i++) scenario.ListTutorialSteps.Add(Make<OutgameTutorialPart>("part" + i));
        scenario.TutorialController = menu.TutorialController;
        menu.TutorialController.ListTutorial.Add(scenario);
        menu.gameObject.SetActive(true);
        Engine.Frame();
        Assert.Equal(0, scenario.CurrentStep);

        CyclistData sprinter = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists.Find(c => c.StaticData.Type == CyclistType.SPRINTER);
        var card = Card();
        card.IsForTraining = true;
        card.gameObject.SetActive(true);
        card.buildCard(sprinter);
        card.CardTapped();
        Engine.Frame();
        Assert.Equal(1, scenario.CurrentStep);
        ModalManager.Instance.GetModal<ChoiceTrainingModalController>("ChoiceTrainingModal").onConfirm();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetTutorialStep() == 12, 20000));
        Assert.Equal(2, scenario.CurrentStep);

        card.SpeedUp();
        Assert.True(Engine.RunUntil(() => scenario.CurrentStep == 3, 20000));
        scenario.ClaimBenefitsClicked();
        Assert.True(Engine.RunUntil(() => TutorialController.INGAME_TUTORIAL_IV, 2000));
        Assert.True(Engine.RunUntil(() => SceneManager.LoadedScenes.Contains("Gameplay"), 200));
    }

    // In-game tutorial III from the menu: the stage paused on each explanation until tapped, a rider sent for supplies
    // by his action, the race to its end; back in the menu the results popup gives the ingame_part_3 reward.
    [Fact]
    public void TheThirdInGameTutorialRunsItsStageAndItsResultsPopupGivesItsReward()
    {
        NewPlayer(server, StartingInventory());
        GameDataManager.Instance.PlayerStateData.TeamDataList[0] = new TeamData(null, true, false, PlayerInventory.Instance.BoughtCyclistsIds.Take(5).ToArray());
        // the start's resources as ItemDatabaseLoading loads them, with the tutorial rewards' settings
        BelviniaManager.ResourcesInitializer = new Selrolor.Resources.ResourcesInitializer(Registry.FileResourceRequestFactory, Registry.ExternalDownloadRequestFactory, Registry.ProtocolSerializer, Registry.PlatformURL.Scheme);
        SdkFixture.Run(BelviniaManager.ResourcesInitializer.Initialize());
        PlayerProfile.Instance.SetTutorialStep(9);
        TutorialMenu().gameObject.SetActive(true);

        GameplayController controller = TutorialStage(out InGameTopUIController top);
        TutorialUI.Instance.I3_BRING_SUPPLIES = Make<IngameTutorialStepUIWithMovingRectangle>("I3_BRING_SUPPLIES");
        TutorialUI.Instance.I3_WAIT_FOR_RIDER_COMBACK = Make<IngameTutorialStepUIWithMovingRectangle>("I3_WAIT_FOR_RIDER_COMBACK");
        var tutorial = (GameplayControllerHandlerTutorial)controller.Adaptee;
        controller.StartGame();
        Assert.Equal(IngameTutorialStep.I3_PELETON_EXPLANATION, tutorial.TutorialStep);
        var tapped = new[] { IngameTutorialStep.I3_PELETON_EXPLANATION, IngameTutorialStep.I3_CYCLIST_BOX_BARS_EXPLANATION, IngameTutorialStep.I3_POWER_BAR_WARNING, IngameTutorialStep.I3_END_THE_RACE, IngameTutorialStep.I3_WAITING_FOR_END };
        var seen = new List<IngameTutorialStep>();
        int soft = PlayerInventory.Instance.SoftCurrencyAmount, xp = GameDataManager.Instance.PlayerStateData.XP;
        Assert.True(Engine.RunUntil(() =>
        {
            if (seen.LastOrDefault() != tutorial.TutorialStep) seen.Add(tutorial.TutorialStep);
            if (tapped.Contains(tutorial.TutorialStep) && TutorialController.INGAME_TUTORIAL_III)
                TutorialUI.Instance.Tapped();
            else if (tutorial.TutorialStep == IngameTutorialStep.I3_BRING_SUPPLIES)
                top.InGameNotificationController.ListActionButtons.Find(b => b.Action == CyclistActionType.RECOVER_BRING_SUPPLIES).Clicked();
            return SceneManager.LoadedScenes.Contains("MainMenu");
        }, 30000));
        Assert.Equal(Enumerable.Range((int)IngameTutorialStep.I3_PELETON_EXPLANATION, 8).Select(i => (IngameTutorialStep)i), seen);
        Assert.Equal(10, PlayerProfile.Instance.GetTutorialStep());

        Engine.Frame();   // the load clears the race scene
        FENVALINScreenManager menu = TutorialMenu();
        menu.gameObject.SetActive(true);
        TutorialResultsPopup popup = menu.TutorialController.TutorialResultsPopup;
        Assert.True(popup.gameObject.activeSelf);
        popup.CustomClose();
        Assert.True(Engine.RunUntil(() => PlayerProfile.Instance.GetTutorialStep() == 11, 2000));
        Assert.Equal(soft + 1000, PlayerInventory.Instance.SoftCurrencyAmount);
        Assert.Equal(xp + 15, GameDataManager.Instance.PlayerStateData.XP);
    }

    // In-game tutorial V: a normal stage of the first competition, its advices read first, then a hint frame pointing
    // at a card with an action to take, until the stage is finished.
    [Fact]
    public void TheFifthInGameTutorialPointsAtActionsThroughItsStage()
    {
        NewPlayer(server, StartingInventory());
        GameDataManager.Instance.PlayerStateData.TeamDataList[0] = new TeamData(null, true, false, PlayerInventory.Instance.BoughtCyclistsIds.Take(5).ToArray());
        PlayerProfile.Instance.SetTutorialStep(15);
        TutorialMenu().gameObject.SetActive(true);
        GameplayController controller = TutorialStage(out InGameTopUIController top);
        Assert.IsType<GameplayControllerHandlerNormal>(controller.Adaptee);
        controller.StartGame();
        IngameTutorialAdvices advices = TutorialUI.Instance.I6_ADDITIONAL_ADVICES;
        Assert.True(advices.gameObject.activeSelf);   // the stage's advices first, the race waiting until they are read
        bool pointed = false;
        Assert.True(Engine.RunUntil(() =>
        {
            if (advices.gameObject.activeSelf) advices.Tapped();
            pointed |= TutorialUI.Instance.I5_MOVING_RECTANGLE.targetObject != null;
            return pointed && controller.Finished;
        }, 30000));
    }
}
