using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TeamScene;

// The mandatory tutorial (#13): the menu scene starting the step the profile holds, an outgame scenario, an in-game
// tutorial stage and the results popup that follows it.
[Collection("Sdk")]
public class TutorialTests
{
    readonly SdkFixture server;

    public TutorialTests(SdkFixture server)
    {
        this.server = server;
    }

    // The menu scene's screen manager with its tutorial objects, the tutorial on as the scene has it.
    static FENVALINScreenManager TutorialMenu(params System.Type[] modals)
    {
        FENVALINScreenManager menu = Menu(modals);
        ModalManager.Instance.transform.SetParent(menu.transform);   // its modals shown for their Awake, then hidden on Start
        menu.TutorialController = Make<TutorialController>("TutorialController");
        menu.TutorialController.TutorialResultsPopup = Make<TutorialResultsPopup>("TutorialResultsPopup");
        menu.TutorialController.EnabledTutorial = true;
        menu.TutorialController.gameObject.SetActive(true);
        menu.screenList = new AbstractScreen[0];
        menu.interactiveElementsList = null;
        return menu;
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
}
