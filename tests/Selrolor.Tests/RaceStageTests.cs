using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FenvaLin.Player;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;

// A career stage run from the player loop: the Gameplay scene's controller with its prefabs, the first competition
// started with the player's team after the start's files are loaded, frames until the stage is finished: the riders split into
// groups, gates give points, all finish ranked.
// The in-race UI is built only as far as GameplayUI's Awake finds it (its controllers' inner widgets stay unset).
[Collection("Sdk")]
public class RaceStageTests
{
    public RaceStageTests(SdkFixture server)
    {
        Engine.Reset();
        server.Configure();
    }

    // the cyclist prefab's parts that the cyclist's animation finds by name
    static readonly (string, System.Type[])[] CyclistParts =
    {
        ("Container/Animation/Main", new[] { typeof(CyclistAnimationMain), typeof(SpriteRenderer) }),
        ("Container/Animation/Jersey", new[] { typeof(CyclistAnimationJersey), typeof(SpriteRenderer) }),
        ("Container/Animation/Outline", new[] { typeof(Animator) }),
        ("Container/Shadow/Sprite", new[] { typeof(SpriteRenderer) }),
        ("Container/Shadow/LeaderIndicator", new System.Type[0]),
        ("Container/EffortIndicator/Sprite", new[] { typeof(SpriteRenderer) }),
        ("Container/TrailsConteiner", new[] { typeof(Animation) }),
        ("Container/TrailsConteiner/Trail/Sprite0", new[] { typeof(SpriteRenderer) }),
        ("Container/TrailsConteiner/Trail/Sprite1", new[] { typeof(SpriteRenderer) }),
        ("Container/TrailsConteiner/Trail/Sprite2", new[] { typeof(SpriteRenderer) }),
        ("Container/NameLabelsParent/NameLabel", new[] { typeof(TextMesh) }),
        ("Container/NameLabelsParent/NameShadowLabel", new[] { typeof(TextMesh) }),
        ("Container/SelectionIndicator/Sprite", new[] { typeof(SpriteRenderer), typeof(Animation) }),
        ("Container/PointsAquiredAnimation", new[] { typeof(CyclistPointsAquiredAnimation) }),
        ("Container/MoraleParticles", new[] { typeof(ParticleSystem) }),
        ("Container/EnergySpendingParticleAnimation", new[] { typeof(ParticleSystem) }),
        ("Container/SpecialityImage/Sprinter", new[] { typeof(SpriteRenderer) }),
        ("Container/SpecialityImage/Climber", new[] { typeof(SpriteRenderer) }),
        ("Container/SpecialityImage/Rouler", new[] { typeof(SpriteRenderer) }),
        ("Container/SpecialityImage/Barouder", new[] { typeof(SpriteRenderer) }),
    };

    // a UI prefab with its named controllers, their serialized fields filled
    static GameObject UIPrefab(string name, params (string child, System.Type controller)[] children)
    {
        GameObject prefab = Engine.NewPrefab(name);
        foreach (var c in children)
        {
            GameObject child = Engine.NewPrefab(c.child, c.controller);
            CareerTests.Wire(child.GetComponent(c.controller));
            foreach (FieldInfo part in c.controller.GetFields().Where(f => f.FieldType == typeof(InGameApproachingGateNotificationController)))
            {
                Component notification = new GameObject(part.Name).AddComponent(part.FieldType);
                CareerTests.Wire(notification);
                part.SetValue(child.GetComponent(c.controller), notification);
            }
            child.transform.SetParent(prefab.transform);
        }
        return prefab;
    }

    internal static GameplayController Stage()
    {
        return Stage(0);
    }

    // the stage of the career's competition at this place (each has ten teams, as many as its results rank)
    internal static GameplayController Stage(int competitionIndex)
    {
        // the start's files: the spreadsheets, the AI networks and the asset bundle manifest
        Assert.True(Selrolor.Tests.StartFilesTests.RunFilesLoading());
        CareerTests.NewPlayer();
        bool items = false;
        FenvaLin.ResourcesManagement.ItemDatabase.Instance.LoadItemDatabase(() => PlayerInventory.Instance.LoadPlayerInventory(() => items = true), null);
        Assert.True(Engine.RunUntil(() => items, 2000));
        CareerStateData career = Singleton<GameDataManager>.Instance.CareerStateData;
        career.InitInside();
        CompetitionStateData competition = career.CompetitionStateDataList[competitionIndex];
        competition.InitializeWithTeam(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[0], true, false));
        career.SetSelectedCompetition(competition.StaticData.CompetitionId);
        EtapeData etape = competition.EtapesDataList.First(e => e.StaticData.MapFileName == "map_mountain_01" && !Singleton<GameDataManager>.Instance.TutorialAdvicesData.AvailableAdvices.ContainsKey((int)e.StaticData.EtapeId));
        competition.SelectedEtapeId = etape.StaticData.EtapeId;

        return Stage(etape.StaticData.EnvironmentTypeName);
    }

    // The Gameplay scene of the selected stage: its controller with its prefabs; it then downloads and loads the environment's bundle.
    internal static GameplayController Stage(string environment)
    {
        GameObject sprites = Engine.NewPrefab("MapSpritesReferences_" + environment, typeof(MapSpritesReferences));
        foreach (FieldInfo list in typeof(MapSpritesReferences).GetFields().Where(f => f.FieldType.IsGenericType)) // serialized lists are empty, not null
            list.SetValue(sprites.GetComponent<MapSpritesReferences>(), System.Activator.CreateInstance(list.FieldType));
        new GameObject("PrefabDatabase").AddComponent<FenvaLin.ResourcesManagement.PrefabDatabase>().Prefabs.Add(sprites);
        GameObject scene = new GameObject("GameplayController");
        scene.SetActive(false);
        GameplayController controller = scene.AddComponent<GameplayController>();
        controller.CyclistPrefab = Engine.NewPrefab("Cyclist");
        foreach (var (path, types) in CyclistParts)
        {
            Transform parent = controller.CyclistPrefab.transform;
            foreach (string name in path.Split('/'))
            {
                Transform child = parent.Find(name) ?? Engine.NewPrefab(name).transform;
                child.SetParent(parent);
                parent = child;
            }
            foreach (System.Type type in types) CareerTests.Wire(parent.gameObject.AddComponent(type));
        }
        controller.GameplayUIPrefab = Engine.NewPrefab("GameplayUI", typeof(GameplayUI));
        GameplayUI ui = controller.GameplayUIPrefab.GetComponent<GameplayUI>();
        ui.MainGameplayUIPrefab = UIPrefab("MainGameplayUI", ("UIController", typeof(InGameTopUIController)), ("MiddleUIController", typeof(InGameMiddleUIController)));
        ui.BottomGameplayUIPrefab = UIPrefab("BottomGameplayUI", ("BottomUIController", typeof(InGameBottomUIController)));
        foreach (FieldInfo field in typeof(GameplayController).GetFields().Where(f => f.Name.StartsWith("TrackGate") || f.Name == "RestockZonePrefab"))
            field.SetValue(controller, Engine.NewPrefab(field.Name));
        controller.MainCamera = new GameObject("MainCamera").AddComponent<Camera>();
        controller.CyclistCamera = new GameObject("CyclistCamera").AddComponent<Camera>();
        controller.ForegroundsCamera = new GameObject("ForegroundsCamera").AddComponent<Camera>();
        scene.SetActive(true);
        return controller;
    }

    [Fact]
    public void AStageRunsFromTheStartToItsResults()
    {
        UnityEngine.Random.InitState(1);   // the race draws (attacks, breakaways) the same each run
        GameplayController controller = Stage();
        // the environment bundle is downloaded and loaded (its PrefabDatabase a blank placeholder: the one above holds the map's sprites)
        Assert.True(Engine.RunUntil(() => controller.ScenePreparationStarted, 100000));
        Assert.True(controller.Cyclists.Count > 0);
        controller.StartGame();

        // at each regrouping before the finish, riders next to each other are in one group within the splitting gap, in two past the merging gap
        List<Group> groups = controller.Groups;
        int mostGroups = 1;
        Cyclist[] liveRanking = null;
        Assert.True(Engine.RunUntil(() =>
        {
            // at each refresh of the live time ranking once riders are in, the two first still riding keep their road order on it
            Cyclist[] live = Singleton<StatisticsHelper>.Instance.TimeRanking;
            List<Cyclist> riding = controller.Cyclists.Where(c => !c.Finished).ToList();
            if (live != liveRanking && riding.Count > 1 && riding.Count < controller.Cyclists.Count)
                Assert.True(System.Array.IndexOf(live, riding[0]) < System.Array.IndexOf(live, riding[1]));
            liveRanking = live;
            if (controller.Groups != groups && !controller.Cyclists.Any(c => c.Finished))
            {
                groups = controller.Groups;
                List<Cyclist> order = controller.Cyclists.OrderByDescending(c => c.Position.x).ToList();
                for (int i = 1; i < order.Count; i++)
                {
                    float gap = order[i - 1].Position.x - order[i].Position.x;
                    Assert.True(order[i].Group == order[i - 1].Group ? gap < Globals.GROUPS_SPLITTING_GAP + 0.1f : gap > Globals.GROUPS_MERGING_GAP - 0.1f);
                }
                mostGroups = System.Math.Max(mostGroups, groups.Count);
            }
            return controller.Finished;
        }, 30000));
        Assert.True(mostGroups > 1);

        EtapeGateData finish = Enumerable.Range(0, controller.Map.LengthInTiles).Select(controller.Map.GetGate).Last(g => g != null);
        Assert.Equal(controller.Cyclists.Count, finish.Ranking.Count);
        Assert.Contains(controller.Cyclists, c => c.VirtualSprintPoints > 0);
        Cyclist[] ranking = Singleton<StatisticsHelper>.Instance.TimeRanking;
        Assert.Equal(controller.Cyclists.Count, ranking.Length);
        Assert.All(ranking, c => Assert.True(c.Finished));
    }
}
