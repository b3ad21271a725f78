using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selrolor.Tests.Sdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The in-race HUD of a career stage, driven through the handlers its buttons call: pause, fast-forward, autoplay,
// the action box and its buttons, the morale booster, the leader badge, the minimap's group boxes.
[Collection("Sdk")]
public class RaceHudTests
{
    public RaceHudTests(SdkFixture server)
    {
        Engine.Reset();
        server.Configure();
    }

    // the prefabs the HUD instantiates, by field name, with the controller the code takes from them
    static readonly Dictionary<string, Type> Prefabs = new Dictionary<string, Type>
    {
        { "InGameCardPrefab", typeof(InGameCardController) },
        { "PrefabActionButton", typeof(InGameActionButton) },
        { "prefabActionButton", typeof(InGameActionButton) },
        { "PrefabPeloton", typeof(InGameGroupUIController) },
        { "PrefabPin", typeof(TopologyPinController) },
        { "InGameObjectivePrefab", typeof(InGameObjectives) },
        { "PrefabSmallNotification", typeof(InGameSmallNotificationController) },
        { "PrefabStrategyCard", typeof(PreGameStrategyButtonController) },
        { "PrefabCyclistCard", typeof(PreGameCyclistCardController) },
    };

    // A UI asset object holding `controller` with its serialized fields set as the scene sets them: engine widgets and
    // the game's own widgets (wired in turn) each on its own object, the prefabs it instantiates, empty lists; all
    // inside it, so each copy has its own.
    static Component Part(string name, Type controller, Transform parent = null)
    {
        GameObject part = Engine.NewPrefab(name, typeof(RectTransform));
        if (typeof(TwoStatesButton).IsAssignableFrom(controller)) part.AddComponent<UnityEngine.UI.Button>(); // the button it takes from its own object
        part.transform.SetParent(parent);
        Component component = part.AddComponent(controller);
        for (Type type = controller; type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(component) != null || (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))) continue;
                if (field.FieldType == typeof(GameObject) && Prefabs.ContainsKey(field.Name))
                    field.SetValue(component, Part(field.Name, Prefabs[field.Name]).gameObject);
                else if (field.FieldType == typeof(UnityEngine.UI.Graphic)) // the graphic a widget animates
                    field.SetValue(component, Widget(field.Name, typeof(UnityEngine.UI.Image), part.transform));
                else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract
                    && !typeof(Cyclist).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(InGameCardController)) // set in the race
                    field.SetValue(component, Widget(field.Name, field.FieldType, part.transform));
                else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
            }
        CareerTests.Wire(component, part.transform);
        return component;
    }

    // a widget under the levels of the button or panel holding it (the code reaches up to four of them, all inside the part)
    static Component Widget(string name, Type type, Transform part)
    {
        Transform holder = part;
        for (int level = 0; level < 5; level++)
        {
            Transform parent = holder;
            holder = Engine.NewPrefab(name + level, typeof(RectTransform)).transform;
            holder.SetParent(parent);
        }
        return type.Assembly == typeof(GameplayUI).Assembly ? Part(name, type, holder) : holder.gameObject.AddComponent(type);
    }

    // The Gameplay scene's UI prefab: the top part (cyclist cards, action box) and the info bubbles, the bottom part
    // (minimap, group boxes, gate pins, objectives, pause/speed/autoplay).
    internal static GameObject GameplayUIPrefab()
    {
        GameObject prefab = Engine.NewPrefab("GameplayUI", typeof(GameplayUI));
        GameplayUI ui = prefab.GetComponent<GameplayUI>();
        ui.MainGameplayUIPrefab = Engine.NewPrefab("MainGameplayUI");
        Part("UIController", typeof(InGameTopUIController), ui.MainGameplayUIPrefab.transform);
        Part("MiddleUIController", typeof(InGameMiddleUIController), ui.MainGameplayUIPrefab.transform);
        ui.BottomGameplayUIPrefab = Engine.NewPrefab("BottomGameplayUI");
        var bottom = (InGameBottomUIController)Part("BottomUIController", typeof(InGameBottomUIController), ui.BottomGameplayUIPrefab.transform);
        bottom.PrefabPin.GetComponent<TopologyPinController>().Colors.AddRange(Enumerable.Repeat(Color.white, 9)); // a line colour per gate type
        return prefab;
    }

    // the stage's scene prepared: the riders on the start line, the race not started
    static GameplayController PreparedStage()
    {
        // the start scene's Controller, awake before the static data is there (it reads the minimal localization)
        FenvaLin.ResourcesManagement.DownloadedSpreadsheetData.SpreadsheetsLoaded = false;
        Singleton<Controller>.Instance.InitCheck();
        UnityEngine.Random.InitState(1);   // the race draws (attacks, breakaways) the same each run
        GameplayController controller = RaceStageTests.Stage();
        controller.GameplayUIPrefab = GameplayUIPrefab();
        Assert.True(Engine.RunUntil(() => controller.ScenePreparationStarted, 100000));
        return controller;
    }

    static GameplayController StartedStage()
    {
        GameplayController controller = PreparedStage();
        controller.StartGame();
        return controller;
    }

    // every frame of a stage, the HUD shows the race: a card per rider of the player's team, a pin per sprint or climb
    // on the minimap, the stage's objective, the race clock
    [Fact]
    public void TheHudFollowsAStageToItsEndWithoutAnError()
    {
        var errors = new List<string>();
        Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(condition + stack); };
        Application.logMessageReceived += log;
        GameplayController controller;
        try
        {
            controller = StartedStage();
            Assert.True(Engine.RunUntil(() => controller.Finished, 30000));
        }
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(errors);

        Assert.Equal(controller.PlayerLeader.Team.Cyclists.Select(c => c.Data.Name).OrderBy(n => n),
            GameplayUI.Instance.TopUI.CardsParent.GetComponentsInChildren<InGameCardController>(true).Select(c => c.LabelName.text).OrderBy(n => n));
        InGameBottomUIController bottom = GameplayUI.Instance.BottomUI;
        Assert.Equal(controller.Map.EtapeData.EtapeGatesData.Count(g => g.StaticData.Type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT || g.StaticData.IsMountainGate()),
            bottom.RectElementsContainer.GetComponentsInChildren<TopologyPinController>(true).Length);
        Assert.Single(bottom.ListInGameObjectives);
        Assert.NotEqual("0:00:00", bottom.LabelTimer.text);
    }

    // the quit button leaves the stage unfinished for the main menu: the race stops, nothing of it is kept
    [Fact]
    public void QuittingAStageDropsItForTheMainMenu()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.STAGE;
        SceneManager.LoadedScenes.Clear();

        GameplayUI.Instance.OnQuitClick();
        Assert.True(controller.Dropped);
        Assert.Equal(FENVALINScreenManager.ScreenToRedirectType.NONE, FENVALINScreenManager.SCREEN_TO_REDIRECT);
        Assert.Equal(new[] { "MainMenu" }, SceneManager.LoadedScenes);
        Assert.Null(controller.Map);
        Assert.DoesNotContain(FenvaLin.ResourcesManagement.PrefabDatabase.Instance.Prefabs, p => p.name.StartsWith("MapSpritesReferences_"));
        Assert.Contains("CareerStageQuit(", FenvaLin.Player.PlayerProfile.Instance.GetPropertyAsString("LAST_STEPS"));
        Assert.False(controller.IsPaused());
    }

    // the career's pre-race screen, in its panel of the race scene: on its start it pauses the prepared
    // stage with a card per rider of the player's team; an objective and a rider picked, its confirm button starts the race
    [Fact]
    public void ThePreRaceScreenStartsTheRaceOnConfirm()
    {
        GameplayController controller = PreparedStage();
        Transform panel = new GameObject("PreGameplayUI").transform;
        panel.SetParent(GameplayUI.Instance.transform);
        var prefab = (PreGameController)Part("PreGameController", typeof(PreGameController));
        prefab.PrefabCyclistCard.GetComponent<PreGameCyclistCardController>().ColorList.AddRange(Enumerable.Repeat(Color.white, 3)); // a label colour per league
        PreGameController preGame = UnityEngine.Object.Instantiate(prefab, panel);
        Engine.Frame();
        Assert.True(controller.IsPaused());
        Assert.False(GameplayUI.Instance.TopUI.transform.parent.gameObject.activeSelf);
        PreGameCyclistCardController[] cards = preGame.RectCyclistList.GetComponentsInChildren<PreGameCyclistCardController>();
        Assert.Equal(controller.PlayerCyclists.Select(c => c.Data.Name), cards.Select(c => c.LabelName.text));

        preGame.RectStrategyList.GetComponentsInChildren<PreGameStrategyButtonController>()[0].Click();
        cards[0].Click();
        Assert.Equal(1f, preGame.CanvasGroupToRaceButton.alpha);
        preGame.ConfirmButtonClicked();
        Assert.True(controller.Started);
        Assert.False(controller.IsPaused());
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(GameplayUI.Instance.TopUI.transform.parent.gameObject.activeSelf);
    }

    static InGameCardController Card(Cyclist cyclist) => GameplayUI.Instance.TopUI.GetRectTransformOfCard(cyclist).GetComponent<InGameCardController>();

    // a tap on the rider's card opens the action box; the action's button orders it
    static void ChooseAction(Cyclist cyclist, CyclistActionType action)
    {
        Card(cyclist).ToggleOpening();
        InGameActionButton button = GameplayUI.Instance.TopUI.InGameNotificationController.ListActionButtons.Single(b => b.Action == action);
        Assert.True(button.gameObject.activeSelf);
        button.Button.onClick.Invoke();
    }

    [Fact]
    public void PauseStopsTheRaceUntilItIsResumed()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        InGameBottomUIController bottom = GameplayUI.Instance.BottomUI;

        bottom.TogglePause();
        Assert.True(controller.IsPaused());
        Dictionary<Cyclist, float> positions = controller.Cyclists.ToDictionary(c => c, c => c.Position.x);
        Engine.RunFrames(30);
        Assert.All(controller.Cyclists, c => Assert.Equal(positions[c], c.Position.x));

        bottom.TogglePause();
        Engine.RunFrames(30);
        Assert.All(controller.Cyclists, c => Assert.True(c.Position.x > positions[c]));
    }

    [Fact]
    public void FastForwardRunsTheRaceClockFasterUntilAGateIsNear()
    {
        GameplayController controller = StartedStage();
        InGameBottomUIController bottom = GameplayUI.Instance.BottomUI;
        Assert.Equal("1.0x", bottom.FastForwardingLabel.text);
        Engine.RunFrames(30);

        bottom.ToogleFastForwarding();
        Assert.Equal("2.0x", bottom.FastForwardingLabel.text);
        float start = controller.EndTime;
        Engine.RunFrames(3);
        Assert.Equal(2 * 3 / 30f, controller.EndTime - start, 4);
        Assert.True(Engine.RunUntil(() => controller.GetFastForwardingSpeed() == 1f, 5000)); // a sprint or climb ahead
        Assert.Equal("1.0x", bottom.FastForwardingLabel.text);
    }

    [Fact]
    public void UnderAutoplayATappedCardOpensNoActionBox()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        InGameNotificationController actionBox = GameplayUI.Instance.TopUI.InGameNotificationController;

        GameplayUI.Instance.BottomUI.ToogleAutoplay();
        Assert.True(controller.AutoplayOn);
        Card(controller.PlayerCyclists[0]).ToggleOpening();
        Assert.False(actionBox.IsVisible());

        GameplayUI.Instance.BottomUI.ToogleAutoplay();
        Card(controller.PlayerCyclists[0]).ToggleOpening();
        Assert.True(actionBox.IsVisible());
    }

    [Fact]
    public void AnActionButtonOrdersTheRiderTheAction()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        Cyclist rider = controller.PlayerCyclists[0];

        ChooseAction(rider, CyclistActionType.OFFENSIVE_TRY_ESCAPE);
        Assert.Equal(CyclistActionType.OFFENSIVE_TRY_ESCAPE, rider.State.GetActionType());
        Engine.RunFrames(10);
        Assert.False(GameplayUI.Instance.TopUI.IsActionDialogBoxVisible());
    }

    [Fact]
    public void TheMoraleBoosterOfAnAttackingRiderSpendsItsMoraleForEnergy()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        Cyclist rider = controller.PlayerCyclists.First(c => c.MoralePoints > 0);
        ChooseAction(rider, CyclistActionType.OFFENSIVE_TRY_ESCAPE);
        float energy = rider.VirtualEnergy;

        Card(rider).UseMoraleClicked();
        Assert.True(rider.IsUsingMoraleBooster());
        Assert.Equal(0, rider.MoralePoints);
        Assert.True(rider.VirtualEnergy > energy);
    }

    [Fact]
    public void ALeaderBadgeDraggedOntoAnotherCardMakesThatRiderTheLeader()
    {
        GameplayController controller = StartedStage();
        Engine.RunFrames(30);
        InGameTopUIController top = GameplayUI.Instance.TopUI;
        Cyclist leader = controller.GameCamera.CameraFollowedCyclist;
        int order = Enumerable.Range(0, 5).First(o => top.GetCyclistBasedOnOrder(o) != leader);

        Card(leader).OnPointerDown();
        Assert.True(controller.LeaderIsBeingSelected);
        Assert.Equal(0.2f, Time.timeScale); // slowed while the finger is down
        Input.SetTouches(new Touch { position = new Vector2((0.14f + 0.18f * order) * Screen.width, 100), phase = TouchPhase.Moved });
        Engine.Frame();
        Input.SetTouches(); // the finger lifted over the card
        Engine.Frame();

        Assert.False(controller.LeaderIsBeingSelected);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(top.GetCyclistBasedOnOrder(order), controller.GameCamera.CameraFollowedCyclist);
        Assert.NotEqual(leader, controller.GameCamera.CameraFollowedCyclist);
    }

    // a rider of the player's team, not the leader, ordered to escape until out of the leader's sight
    static Cyclist Escaped(GameplayController controller)
    {
        Engine.RunFrames(30);
        Cyclist rider = controller.PlayerCyclists.First(c => c != controller.GameCamera.CameraFollowedCyclist);
        ChooseAction(rider, CyclistActionType.OFFENSIVE_TRY_ESCAPE);
        Assert.True(Engine.RunUntil(() => rider.IsInFrontOfMainPlayerGroup(), 5000));
        return rider;
    }

    [Fact]
    public void ARiderAwayFromTheMainGroupGetsItsActionsInTheSideBox()
    {
        Cyclist rider = Escaped(StartedStage());

        Card(rider).ToggleOpening();
        var sideBox = GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection;
        Assert.True(sideBox.IsVisible());
        InGameActionButton[] buttons = sideBox.GetComponentsInChildren<InGameActionButton>();
        Assert.Equal(CyclistExecutorStrategyHandler.GetPossibleActions(rider), buttons.Select(b => b.Action));
        buttons.Last().Button.onClick.Invoke();
        Assert.Equal(buttons.Last().Action, rider.State.GetActionType());
    }

    // the stage's objective, to finish in its top X, lights up once a rider of the player's team crosses the line in
    // that top, winner or not: here one ordered to escape halfway, caught by a few
    [Fact]
    public void TheTopXObjectiveLightsUpForARiderFinishingBehindTheWinner()
    {
        GameplayController controller = StartedStage();
        InGameObjectives objective = GameplayUI.Instance.BottomUI.ListInGameObjectives.Single();
        EtapeGateData finish = controller.Map.LastGateData;
        Cyclist rider = controller.PlayerCyclists.First(c => c != controller.GameCamera.CameraFollowedCyclist);
        Assert.True(Engine.RunUntil(() => rider.GetCurrentTile() > finish.StaticData.TilePosition / 2, 30000));
        ChooseAction(rider, CyclistActionType.OFFENSIVE_TRY_ESCAPE);
        Assert.False(objective.GreenBackground.activeSelf);

        Assert.True(Engine.RunUntil(() => finish.Ranking.Contains(rider.AssignedId), 30000));
        Assert.InRange(finish.Ranking.IndexOf(rider.AssignedId) + 1, 2, controller.Map.EtapeData.StaticData.ObjectivesStaticData.BeTopX);
        Engine.RunFrames(30); // the HUD refreshes the objective once a second
        Assert.True(objective.GreenBackground.activeSelf);
    }

    [Fact]
    public void HoldingAGroupBoxOfTheMinimapShowsThatGroup()
    {
        GameplayController controller = StartedStage();
        Cyclist rider = Escaped(controller);
        Cyclist leader = controller.GameCamera.CameraFollowedCyclist;
        Engine.RunFrames(30);
        InGameGroupUIController box = GameplayUI.Instance.BottomUI.RectElementsContainer.GetComponentsInChildren<InGameGroupUIController>(true).Single(g => g.ContainsCyclist(rider));
        Func<Cyclist, float> distance = c => Math.Abs(controller.GameCamera.Position.x - c.Position.x);

        box.OnPointerDown();
        Assert.True(Engine.RunUntil(() => distance(rider) < distance(leader), 600));
        box.OnPointerUp();
        Assert.True(Engine.RunUntil(() => distance(leader) < distance(rider), 600));
    }
}
