using System.Collections.Generic;
using System.Linq;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;

// The race's rules on a career stage just started (RaceStageTests.Stage, the start's files and AI networks loaded):
// what each cyclist action needs and does, energy, and the AI's objectives and their networks.
[Collection("Sdk")]
public class RaceRulesTests
{
    static GameplayController started;
    readonly SdkFixture server;

    public RaceRulesTests(SdkFixture server)
    {
        this.server = server;
    }

    // the stage a second after the start, the riders in one peloton; one that is not ridden on is kept for the next test
    GameplayController Race(bool ridden)
    {
        if (!ridden && started != null)
        {
            return started;
        }
        Engine.Reset();
        server.Configure();
        GameplayController race = RaceStageTests.Stage();
        Assert.True(Engine.RunUntil(() => race.ScenePreparationStarted, 100000));
        UnityEngine.Random.InitState(1); // the race draws (attacks, breakaways) the same each run
        race.StartGame();
        Engine.RunFrames(30);
        Assert.Single(race.Groups);
        started = ridden ? null : race;
        return race;
    }

    // a player's rider (no strategy takes his actions over) in the peloton with his teammates
    static Cyclist Rider(GameplayController race)
    {
        return race.PlayerCyclists.First(c => c != race.GameCamera.CameraFollowedCyclist);
    }

    // Whether a rider in the peloton may take an action, then once his energy is spent (100 left)
    [Theory]
    [InlineData(CyclistActionType.GROUP_MATCH_PACE, true, false)]
    [InlineData(CyclistActionType.GROUP_REACH_FRONT, true, false)]
    [InlineData(CyclistActionType.GROUP_SHARE_EFFORT, false, false)]          // shared in a group away from the peloton
    [InlineData(CyclistActionType.SPRINTING_CREATE_TRAIN, true, false)]       // teammates in his group to make the train
    [InlineData(CyclistActionType.OFFENSIVE_TRY_ESCAPE, true, false)]
    [InlineData(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, true, false)]
    [InlineData(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP, false, false)]    // only from a group ahead of the peloton
    [InlineData(CyclistActionType.RECOVER_BRING_SUPPLIES, true, false)]
    [InlineData(CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE, true, true)]
    public void AnActionIsPossibleInThePelotonOnlyWithEnergyLeft(CyclistActionType action, bool possible, bool possibleWhenSpent)
    {
        Cyclist rider = Rider(Race(false));

        Assert.Equal(possible, CyclistState.IsPossible(rider, action));
        float energy = rider.VirtualEnergy;
        rider.VirtualEnergy = 100;
        Assert.Equal(possibleWhenSpent, CyclistState.IsPossible(rider, action));
        rider.VirtualEnergy = energy;
    }

    // The AI objectives are those whose network the start's files brought (data/files/*.eg); a team takes the first its
    // stage and team allow: an escape for every third team, else a final sprint on the flat, points in the mountains.
    [Theory]
    [InlineData(3, true, CyclistAIObjectiveType.WIN_BY_ESCAPE)]
    [InlineData(3, false, CyclistAIObjectiveType.WIN_BY_ESCAPE)]
    [InlineData(9, false, CyclistAIObjectiveType.FOCUS_ON_POINTS)]
    [InlineData(1, false, CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT)]
    [InlineData(1, true, CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS)]
    public void ATeamTakesTheFirstObjectiveItsStageAllows(int teamId, bool mountain, CyclistAIObjectiveType expected)
    {
        Race(false);
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        EtapeData etape = competition.EtapesDataList.First(e => (e.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN) == mountain);

        TeamStaticData team = new TeamStaticData { TeamId = teamId, CyclistsStaticDataReferencesList = Singleton<GameDataManager>.Instance.TeamsStaticDataList[0].CyclistsStaticDataReferencesList };

        CyclistAIObjectiveStaticData objective = AIManager.SelectObjectiveForTeam(new TeamData(team, false, false), etape);

        Assert.Equal(expected, objective.Type);
        Assert.NotNull(objective.GetNeuralNetwork());
    }

    // The leader carrying an objective rates his eagerness with its network: the escape network makes him attack from
    // the peloton at once, the final sprint's keeps him in it until the finish nears.
    [Theory]
    [InlineData(CyclistAIObjectiveType.WIN_BY_ESCAPE, true)]
    [InlineData(CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT, false)]
    public void TheObjectivesNetworkDecidesTheLeadersAttack(CyclistAIObjectiveType type, bool attacks)
    {
        GameplayController race = Race(true);
        CyclistAIObjectiveStaticData objective = Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Find(o => o.Type == type);
        Cyclist leader = race.Teams.First(t => !t.Data.IsPlayerTeam).Leader;

        leader.AssignStrategyHandler(true, objective, AIManager.GetPointOfInterest(objective, leader), AIManager.GetRival(objective, leader), leader, false);

        Assert.Equal(attacks, leader.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE);
        Assert.InRange(leader.ExecutorStrategy.Effort, 0.01f, 0.99f);
    }

    // A stage of a ten-team competition ridden (at the game's fast-forward) to its results: the next stage is unlocked,
    // the riders keep their energy (at least 5000) and the player has 12 energy points to give for the next one, the
    // morale items won wait for the career results, the riders' morale is saved, and the menu is asked for on the stage screen.
    [Fact]
    public void TheResultsUnlockTheNextStageKeepTheEnergyAndGoBackToTheStageScreen()
    {
        Engine.Reset();
        server.Configure();
        GameplayController race = RaceStageTests.Stage(1);
        Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetTutorialStep(4); // past the tutorial that gives the player's energy points for him
        Assert.True(Engine.RunUntil(() => race.ScenePreparationStarted, 100000));
        race.StartGame();
        GameObject miniMap = new GameObject("MiniMap"); // the bottom bar's minimap, its panel (two levels up) hidden by the results
        miniMap.transform.SetParent(new GameObject("Panel").transform);
        miniMap.transform.parent.SetParent(new GameObject("Bar").transform);
        miniMap.SetActive(false);
        GameplayUI.Instance.BottomUI.MiniMap = miniMap.AddComponent<MiniMap>();
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        EtapeData played = competition.GetSelectedEtapeData();
        CareerResultsPopup.MoraleItemsToGive.Clear();
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.NONE;
        race.SetFastForwardingSpeed(4f);

        Assert.True(Engine.RunUntil(() => race.Finished, 30000));
        Dictionary<CyclistData, float> energy = race.PlayerCyclists.ToDictionary(c => c.Data, c => c.VirtualEnergy);
        Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 3000));

        Assert.Equal(FENVALINScreenManager.ScreenToRedirectType.STAGE, FENVALINScreenManager.SCREEN_TO_REDIRECT);
        Assert.Equal(competition.EtapesDataList.Single(e => e.StaticData.EtapeNumber == played.StaticData.EtapeNumber + 1).StaticData.EtapeId, competition.CurrentEtapeId);
        Assert.All(energy, e => Assert.Equal(Mathf.Max(5000f, e.Value), e.Key.Energy));
        Assert.Equal(12, competition.EnergyPointsAvailable);
        Assert.NotEmpty(CareerResultsPopup.MoraleItemsToGive);
        Assert.All(energy.Keys, d => Assert.Equal(Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(d.StaticData.CyclistId).MoraleValue.ToString(), SaveHelper.LoadData("CMorale_" + d.StaticData.CyclistId)));
    }

    // A player's rider takes the action (his teammates riding at the peloton's pace), then eight seconds are ridden: an attack
    // leaves the peloton and spends energy, riding in the peloton recovers it (a spent rider's too), supplies brought
    // from the team car give each teammate 3500 (mates' energy: the sign of its change, or at least this much more).
    [Theory]
    [InlineData(CyclistActionType.OFFENSIVE_TRY_ESCAPE, 5000, true, -1, 1)]
    [InlineData(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, 5000, true, -1, 1)]
    [InlineData(CyclistActionType.GROUP_MATCH_PACE, 5000, false, 1, 1)]
    [InlineData(CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE, 100, false, 1, 1)]
    [InlineData(CyclistActionType.RECOVER_BRING_SUPPLIES, 5000, false, 1, 3500)]
    public void AnActionMovesTheRiderAndSpendsOrRecoversEnergy(CyclistActionType action, float energy, bool leavesThePeloton, int riderEnergy, int matesEnergy)
    {
        GameplayController race = Race(true);
        Cyclist rider = Rider(race);
        List<Cyclist> mates = rider.Team.Cyclists.Where(c => c != rider).ToList();
        mates.ForEach(c => c.VirtualEnergy = 5000);
        rider.VirtualEnergy = energy;

        CyclistState.MakeAction(rider, action);
        Engine.RunFrames(240);

        Assert.Equal(leavesThePeloton, rider.Position.x - race.Peloton.GroupBegining > Globals.GROUPS_SPLITTING_GAP);
        Assert.Equal(riderEnergy, System.Math.Sign(rider.VirtualEnergy - energy));
        Assert.All(mates, c => Assert.True(matesEnergy > 1 ? c.VirtualEnergy >= 5000 + matesEnergy : System.Math.Sign(c.VirtualEnergy - 5000) == matesEnergy));
    }
}
