/*
 * Runs the normal stage race as a handler that GameplayController drives through the `adapter`
 * passed to the constructor. Start registers the adapter's cyclists with StatisticsHelper, lines
 * them up at the start from those rankings, and optionally starts the fifth in-game tutorial.
 * InstantiateCyclistsAndTeams builds the Team objects from the selected competition, with the
 * player team first. The per-frame hooks refresh name labels every few seconds, refresh the
 * virtual time ranking on a fast-forward-scaled timer, and update jerseys. When the stage ends,
 * the StageFinished coroutine applies objectives, morale, statistics and tutorial progress, then
 * hands over to the base coroutine. OnDestroy clears the ranking that Start began.
 */
using System.Collections.Generic;
using System.Linq;
using Constants;
using DG.Tweening;
using Facebook.Unity;
using Selrolor.Belvinia.Common.Networking;
using Selrolor.Belvinia.Entities.Models.Gameplay;
using Selrolor.Belvinia.Entities.Models.Morale;
using Selrolor.Belvinia.Services;
using Selrolor.Resources;
using FenvaLin.FacebookPage;
using FenvaLin.GameData;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameplayControllerHandlerNormal : GameplayControllerHandlerGeneric
{
    #region Utilities

    private bool isChampsSoundPlaying;

    #endregion

    #region Initialization

    /// <summary>
    /// Countdown in seconds for UpdateShownCyclistNames. It starts at 1, so the first label refresh
    /// comes after about one second; after that the timer is reset to 3 seconds.
    /// </summary>
    protected float displayedCyclistNamesTimer = 1;


    #endregion

    #region Ingame Tutorial

    /// <summary>
    /// Created in Start only when one of the two tutorial flags is set; it stays null otherwise, so
    /// Update skips it.
    /// </summary>
    private FifthIngameTutorialHandler ingameTutorialHandler;


    #endregion

    #region Virtual time ranking

    /// <summary>
    /// Countdown for UpdateVirtualTimeRanking in fast-forward-scaled seconds, reset to 5 each time
    /// the ranking is recomputed.
    /// </summary>
    private float virtualTimeRankingUpdateTimes = 5f;

    #endregion

    /// <summary>
    /// Passes the controller to the base class, which exposes it as `adapter` for every method
    /// below.
    /// </summary>
    public GameplayControllerHandlerNormal(GameplayController _adapter)
        : base(_adapter)
    {
    }

    public override void Start()
    {
        // StartRanking is given adapter.Cyclists, and SetStartPositionOfCyclists below sorts by
        // StatisticsHelper's rankings, so the ranking is started before positioning.
        base.Start();

        Singleton<StatisticsHelper>.Instance.StartRanking(adapter.Cyclists);

        // The progress value moves to 0.85 before positioning and to 1 once positioning has
        // finished.
        StartingProgress = 0.85f;

        //Setting initial cyclists state
        SetStartPositionOfCyclists();

        StartingProgress = 1f;

        // Either tutorial flag shows the moving rectangle and creates the tutorial handler; each
        // flag then logs its own first-step design event.
        if (TutorialController.TUTORIAL_BREAK_I || TutorialController.INGAME_TUTORIAL_V)
        {
            TutorialUI.Instance.I5_MOVING_RECTANGLE.gameObject.SetActive(true);
            // Passes null targets, so the rectangle starts with nothing to point at.
            TutorialUI.Instance.I5_MOVING_RECTANGLE.SetTarget(null, null);

            ingameTutorialHandler = new FifthIngameTutorialHandler();

            if (TutorialController.TUTORIAL_BREAK_I)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:" + (adapter.Map.EtapeData.StaticData.EtapeNumber <= 1 ? "IngameTutorial_Break_1" : "IngameTutorial_Break_1") + ":Step01");
            }

            if (TutorialController.INGAME_TUTORIAL_V)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:IngameTutorial_5:Step01");
            }
        }
    }

    public override void Update()
    {
        // Base update runs first; the tutorial handler then ticks only when Start created it.
        base.Update();

        // Handling Ingame Tutorial
        if (ingameTutorialHandler != null)
        {
            ingameTutorialHandler.MakeUpdate();
        }
    }

    public override void OnDestroy()
    {
        // Clears the ranking only if the singleton instance is still available during teardown.
        if (Singleton<StatisticsHelper>.Instance != null)
        {
            Singleton<StatisticsHelper>.Instance.ClearRanking();
        }
    }

    /// <summary>
    /// instantiate every cyclist in dis-activated state
    /// </summary>
    protected override void InstantiateCyclistsAndTeams()
    {
        // OrderByDescending on a bool puts the player team (true) first, and the stable sort keeps
        // the other teams in their stored order. Player cyclists therefore get the lowest running
        // ids below.
        List<TeamData> teams = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().TourTeams.OrderByDescending(t => t.IsPlayerTeam).ToList();

        Helpers.AssertError(teams != null && teams.Count > 0, "GameplayControllerHandlerNormal::InstantiateCyclistsAndTeams - teams list is empty!");

        GameObject cyclistsContainer = new GameObject("Cyclists");

        // Both arrays assume five cyclists per team; for example, 22 teams give 110 slots. They
        // are indexed by the running id `i`.
        cyclistsOrderedById = new Cyclist[teams.Count * 5];
        cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];

        // The running id goes up for active and inactive cyclists alike, so ids stay contiguous
        // from 0 to teams.Count*5-1 across all teams.
        int i = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);

            // In performance mode, only some cyclists of each team get full scene objects; the
            // others are kept as inactive cyclists.
            if (GameplayController.Instance.ShouldOptimizePerformance)
            {
                // The leader gets +10000, so a leader always sorts first; the rest sort by flat
                // plus mountain stat. For example, a leader with 60+70 scores 10130, above a
                // non-leader with 80+85=165.
                List<CyclistData> sortedCyclists = teamData.Cyclists.OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining).ToList();

                Helpers.AssertError(sortedCyclists.Count == 5, "GameplayControllerHandlerNormal::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");

                // The player team keeps all five cyclists active; every other team keeps its top
                // three.
                int amountOfActiveTeamCyclists = teamData.IsPlayerTeam ? 5 : 3;

                for (int cyclistIndex = 0; cyclistIndex < sortedCyclists.Count; cyclistIndex++)
                {
                    if (cyclistIndex < amountOfActiveTeamCyclists)
                    {
                        Cyclist cyclistObj = CreateCyclistObject(sortedCyclists[cyclistIndex], cyclistsContainer, i++, teamData.IsPlayerTeam);
                        team.AddCyclist(cyclistObj);
                    }
                    else
                    {
                        // Inactive cyclists get no container and go into InactiveCyclists instead
                        // of AddCyclist, so the team tracks them separately.
                        Cyclist cyclistObj = CreateInactiveCyclistObject(sortedCyclists[cyclistIndex], i++, teamData.IsPlayerTeam);
                        team.InactiveCyclists.Add(cyclistObj);
                    }
                }
            }
            else
            {
                // Outside performance mode, every cyclist is active and only the leader is moved
                // to the front.
                List<CyclistData> sortedCyclists = teamData.Cyclists.OrderByDescending(c => c.IsLeader()).ToList();

                foreach (CyclistData cyclistData in sortedCyclists)
                {
                    Cyclist cyclistObj = CreateCyclistObject(cyclistData, cyclistsContainer, i++, teamData.IsPlayerTeam);
                    team.AddCyclist(cyclistObj);
                }
            }

            // Init runs after every cyclist has been added to the team.
            team.Init();

            adapter.Teams.Add(team);
        }

        // Locating the container away from sight after the initialization phase
        cyclistsContainer.transform.localPosition = new Vector3(10000, 10000, 10000);
    }

    #region Cyclist positioning

    protected override void SetStartPositionOfCyclists()
    {
        // Each of these four lines takes the team of the leader of one ranking. It is null when
        // the helper is missing or the ranking is empty, and then the team bonus below can only
        // match a cyclist whose TeamData is also null.
        TeamData bestTimeRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.TimeRanking != null && Singleton<StatisticsHelper>.Instance.TimeRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.TimeRanking[0].Data.TeamData : null;
        TeamData bestSprintRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.SprintRanking != null && Singleton<StatisticsHelper>.Instance.SprintRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.SprintRanking[0].Data.TeamData : null;
        TeamData bestMoutainRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.MountainRanking != null && Singleton<StatisticsHelper>.Instance.MountainRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.MountainRanking[0].Data.TeamData : null;
        TeamData bestAdditionalRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.AdditionalRanking != null && Singleton<StatisticsHelper>.Instance.AdditionalRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.AdditionalRanking[0].Data.TeamData : null;

        var teams = GameplayController.Instance.Teams;

        for (int i = 0; i < teams.Count; i++)
        {
            // The team value is cast to int, so its fractional part is dropped before it becomes a
            // positioning bonus.
            teams[i].PositioningFactor = (int) teams[i].Data.GetValue();
        }

        // A lower key places a cyclist earlier. The key is the main ranking index minus these
        // bonuses: 10000 per jersey (sprint and mountain count only with points above zero), 2000
        // for a player cyclist, 1000 per ranking that the cyclist's team leads, and the team's
        // PositioningFactor. For example, a player at index 3 with factor 50 gets -2047; a
        // yellow-jersey wearer at index 0 with factor 40 gets -10040 and goes ahead.
        List<Cyclist> cyclists = adapter.Cyclists.OrderBy(c => Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(c) - ((c.Data.IsTimeRankingJerseyWearer ? 10000 : 0) + (c.Data.IsSprintRankingJerseyWearer && c.Data.SprintPoints > 0 ? 10000 : 0) + (c.Data.IsMountainRankingJerseyWearer && c.Data.MountainPoints > 0 ? 10000 : 0) + (c.Data.IsAdditionalRankingJerseyWearer ? 10000 : 0) + (c.IsPlayerCyclist ? 2000 : 0) + ((c.Data.TeamData == bestTimeRankingTeam ? 1000 : 0) + (c.Data.TeamData == bestSprintRankingTeam && c.Data.SprintPoints > 0 ? 1000 : 0) + (c.Data.TeamData == bestMoutainRankingTeam && c.Data.MountainPoints > 0 ? 1000 : 0) + (c.Data.TeamData == bestAdditionalRankingTeam ? 1000 : 0) + c.Team.PositioningFactor))).ToList();

        for (int i = 0; i < cyclists.Count; i++)
        {
            // A cyclist holding several jerseys is placed by the first matching branch. The time
            // jersey sits furthest forward, at x=18; the other jersey wearers sit at x=17 on lanes
            // 2, 6 and 4.
            if (cyclists[i].Data.IsTimeRankingJerseyWearer)
            {
                cyclists[i].Position = new Vector2(18f, 0f);
                cyclists[i].SetRoadLane(4);
            }
            else if (cyclists[i].Data.IsSprintRankingJerseyWearer && cyclists[i].Data.SprintPoints > 0)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(2);
            }
            else if (cyclists[i].Data.IsMountainRankingJerseyWearer && cyclists[i].Data.MountainPoints > 0)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(6);
            }
            else if (cyclists[i].Data.IsAdditionalRankingJerseyWearer)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(4);
            }
            else
            {
                // Everyone else drops back by one fifth of a road element per sort position, minus
                // a random spread of up to two elements. With a width of 1 and i=10, x falls
                // between 13 and 15. The int Random.Range excludes 9, so lanes are 0 to 8.
                cyclists[i].Position = new Vector2(17f - adapter.Map.RoadElementWidthInSceneValues * i / 5f - Random.Range(0f, adapter.Map.RoadElementWidthInSceneValues * 2f), 0f);
                cyclists[i].SetRoadLane(Random.Range(0, 9));
            }
        }
    }
    #endregion

    #region Updates

    /// <summary>
    /// Overridden with an empty body, so this hook does nothing for this handler.
    /// </summary>
    protected override void UpdateSounds()
    {
    }

    protected override void UpdateShownCyclistNames()
    {
        displayedCyclistNamesTimer -= Time.deltaTime;
        if (displayedCyclistNamesTimer <= 0f)
        {
            displayedCyclistNamesTimer = 3f;
            // Resets labels so that only player cyclists keep theirs before the priorities below
            // are applied again.
            foreach (Cyclist cyclist in adapter.Cyclists)
            {
                cyclist.ShowNameLabel(cyclist.IsPlayerCyclist);
            }

            // Budget of 10 counted labels. The two speciality-icon labels set next are not counted
            // against it.
            int nameLabelsCnt = 0;

            var visibleCyclists = FindVisibleCyclists(null, false);
            // Visible cyclists are sorted by overall value, best first, so indexes 0 and 1 below
            // are the two strongest in view.
            visibleCyclists = visibleCyclists.OrderByDescending(c => c.Data.GetOverallValue()).ToList();

            for (int i = 0; i < visibleCyclists.Count; i++)
            {
                bool showSpecialityIcon = i < 2;

                visibleCyclists[i].ShowSpecialityIcon(showSpecialityIcon);

                if (showSpecialityIcon)
                {
                    visibleCyclists[i].ShowNameLabel(true);
                }
            }

            for (int i = 0; i < visibleCyclists.Count; i++)
            {
                Cyclist cyclist = visibleCyclists[i];

                // True only from stage 2 on, outside multiplayer, for a cyclist at index 0 of any
                // of the four rankings.
                bool beforeDescent = adapter.Map.EtapeData.StaticData.EtapeNumber > 1 && !adapter.IsMultiplayer && (Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetSprintRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetMountainRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetAdditionalRankingIndex(cyclist) == 0);

                // Player cyclists and adapter.Cyclists[0] are labelled and counted even past 10.
                // Ranking leaders are labelled only while the count is below 10.
                if (cyclist.IsPlayerCyclist || ((beforeDescent && nameLabelsCnt < 10)) || adapter.Cyclists[0] == cyclist)
                {
                    cyclist.ShowNameLabel(true);
                    ++nameLabelsCnt;
                }
            }

            // Next come offensive cyclists that are not yet labelled, until the budget is used up.
            for (int i = 0; i < visibleCyclists.Count && nameLabelsCnt < 10; i++)
            {
                Cyclist cyclist = visibleCyclists[i];

                if (cyclist.IsOffensive() && !cyclist.IsNameLabelVisible())
                {
                    cyclist.ShowNameLabel(true);
                    ++nameLabelsCnt;
                }
            }

            // Updates the lowest priority cyclists names
            if(nameLabelsCnt < 10)
            {
                // Works down the rankings in turns: time, sprint, mountain and additional at the
                // same index, then the next index. For example, with 7 labels, unlabelled visible
                // leaders of time, sprint and mountain raise the count to 10 and the loop breaks.
                int rankingIndex = 0;
                while (nameLabelsCnt < 10)
                {
                    if (Singleton<StatisticsHelper>.Instance.TimeRanking.Length > rankingIndex)
                    {
                        Cyclist bestTimeCyclist = Singleton<StatisticsHelper>.Instance.TimeRanking[rankingIndex];
                        if (!bestTimeCyclist.IsNameLabelVisible() && visibleCyclists.Contains(bestTimeCyclist))
                         {
                            bestTimeCyclist.ShowNameLabel(true);
                            nameLabelsCnt++;
                        }
                    }

                    if (nameLabelsCnt >= 10)
                    {
                        break;
                    }

                    if (Singleton<StatisticsHelper>.Instance.SprintRanking.Length > rankingIndex)
                    {
                        Cyclist bestSprintCyclist = Singleton<StatisticsHelper>.Instance.SprintRanking[rankingIndex];
                        if (!bestSprintCyclist.IsNameLabelVisible() && visibleCyclists.Contains(bestSprintCyclist))
                        {
                            bestSprintCyclist.ShowNameLabel(true);
                            nameLabelsCnt++;
                        }
                    }

                    if (nameLabelsCnt >= 10)
                    {
                        break;
                    }

                    if (Singleton<StatisticsHelper>.Instance.MountainRanking.Length > rankingIndex)
                    {
                        Cyclist bestMountainCyclist = Singleton<StatisticsHelper>.Instance.MountainRanking[rankingIndex];
                        if (!bestMountainCyclist.IsNameLabelVisible() && visibleCyclists.Contains(bestMountainCyclist))
                        {
                            bestMountainCyclist.ShowNameLabel(true);
                            nameLabelsCnt++;
                        }
                    }

                    if (nameLabelsCnt >= 10)
                    {
                        break;
                    }

                    if (Singleton<StatisticsHelper>.Instance.AdditionalRanking.Length > rankingIndex)
                    {
                        Cyclist bestAdditionalCyclist = Singleton<StatisticsHelper>.Instance.AdditionalRanking[rankingIndex];
                        if (!bestAdditionalCyclist.IsNameLabelVisible() && visibleCyclists.Contains(bestAdditionalCyclist))
                        {
                            bestAdditionalCyclist.ShowNameLabel(true);
                            nameLabelsCnt++;
                        }
                    }

                    rankingIndex += 1;

                    // Stops once every ranking index has been tried, so the loop ends even when
                    // fewer than 10 labels can be found.
                    if (rankingIndex >= GameplayController.Instance.Cyclists.Count)
                    {
                        break;
                    }
                }
            }

            if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            {
                // In performance mode, only cyclists with a visible name label play animations.
                foreach (Cyclist cyclist in adapter.Cyclists)
                {
                    cyclist.ShowAnimations(cyclist.IsNameLabelVisible());
                }
            }
        }
    }

    protected override void UpdateVirtualTimeRanking(bool force)
    {
        // Scaling by the fast-forward speed keeps the interval in race time; at speed 4 the
        // 5-second timer expires every 1.25 real seconds.
        virtualTimeRankingUpdateTimes -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        // `force` skips the timer but still resets it, so a forced refresh also delays the next
        // timed one.
        if (force || virtualTimeRankingUpdateTimes <= 0f)
        {
            virtualTimeRankingUpdateTimes = 5f;
            Singleton<StatisticsHelper>.Instance.UpdateVirtualTimeRanking();
        }        
    }

    protected override void HandlingCyclistJerseys()
    {
        Singleton<StatisticsHelper>.Instance.UpdateCyclistJerseys();
    }
    #endregion


    #region Container state handling

    protected override void SetSceneToLoadAfterStageFinished()
    {
        // Called near the end of StageFinished so that the STAGE screen is set as the redirect
        // before the base coroutine runs.
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.STAGE;
    }

    protected override System.Collections.IEnumerator StageFinished()
    {
        GameplayUI.Instance.ShowGameplayUI(false, false);

        // waiting one frame to synchronize the display with the handling of the method below
        yield return null;

        // Objectives are applied only in single-player, non-tutorial stages.
        if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial)
            HandlingObjectives();

        // In case of multiplayer, the game results are shown after receiving the results from the server
        bool resultsShown = GameplayUI.Instance.ShowResults();

        //Waiting for my results animation
        if (resultsShown)
            yield return new WaitForSeconds(0.5f);

        // Outside tutorials, each cyclist gets its stage-finished call, and the player cyclists'
        // data is collected into one morale upload.
        if (!GameplayController.Instance.IsTutorial)
        {
            List<CyclistData> playerCyclists = new List<CyclistData>();
            foreach (Cyclist cyclist in adapter.Cyclists)
            {
                cyclist.StageFinished(GameplayController.Instance.IsMultiplayer);

                if (cyclist.IsPlayerCyclist)
                    playerCyclists.Add(cyclist.Data);
            }
            Singleton<BelviniaManager>.Instance.SendToServerDataAboutCyclistsMorale(playerCyclists);
        }

        SetSceneToLoadAfterStageFinished();

        // Ends the break tutorial and sets tutorial step 4 when the current etape number is 2 or
        // more, otherwise step 2.
        if (TutorialController.TUTORIAL_BREAK_I)
        {
            TutorialController.TUTORIAL_BREAK_I = false;
            if (Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().CurrentEtapeNumber >= 2)
            {
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetTutorialStep(4, false);
            }
            else
            {
                Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetTutorialStep(2, false);
            }
        }

        // Ends the fifth in-game tutorial: logs step 2, clears the flag and sets tutorial step 16.
        if (TutorialController.INGAME_TUTORIAL_V)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:IngameTutorial_5:Step02");

            TutorialController.INGAME_TUTORIAL_V = false;
            Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetTutorialStep(16, false);
        }

        // The base coroutine runs last, and this coroutine waits for it to finish.
        yield return Coroutiner.StartCoroutine(base.StageFinished());
    }

    protected override void HandlingObjectives()
    {
        if (!GameplayController.Instance.IsMultiplayer)
        {
            // Takes the first six finishers' assigned ids and times. The gate data must hold at
            // least six entries, or GetRange throws.
            List<int> rankingList = adapter.Map.LastGateData.Ranking.GetRange(0, 6); // the data about the ranking is stored in the gate data header
            List<float> rankingTimes = adapter.Map.LastGateData.CyclistsTime.GetRange(0, 6);
            //search for the closest enemy cyclist
            int otherCyclistIndex = -1;
            int playerCyclistIndex = -1;
            // Finds, within the top six, the first player position and the first non-player
            // position, stopping once both are known. For example, ids [12, 3, …] where 3 is a
            // player give other=0 and player=1. If no player is in the top six, the player index
            // stays -1.
            for (int i = 0; i < rankingList.Count && (playerCyclistIndex < 0 || otherCyclistIndex < 0); i++)
            {
                if (GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == rankingList[i]) != null)
                {
                    playerCyclistIndex = playerCyclistIndex < 0 ? i : playerCyclistIndex;
                }
                else
                {
                    otherCyclistIndex = otherCyclistIndex < 0 ? i : otherCyclistIndex;
                }
            }

            CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

            // True only when the current etape is the last entry in the competition's etape list.
            bool isFinalEtape = competitionData.EtapesDataList.IndexOf(GameplayController.Instance.Map.EtapeData) ==
                                competitionData.EtapesDataList.Count - 1;

            // Get the fake sprint and mountain points of the cyclists during the stage simulation
            int virtualSprintPoints = 0;
            int virtualMountainPoints = 0;
            bool isClosestEnemyTeamInitialized = false;
            // For player cyclists, sums VirtualSprintPoints/VirtualMountainPoints minus the stored
            // Data points. The same loop records the team name of the non-player found above.
            for (int i = 0; i < adapter.Cyclists.Count; i++)
            {
                Cyclist c = adapter.Cyclists[i];
                if (c.IsPlayerCyclist)
                {
                    virtualSprintPoints += c.VirtualSprintPoints - c.Data.SprintPoints;
                    virtualMountainPoints += c.VirtualMountainPoints - c.Data.MountainPoints;
                }
                else if (adapter.Cyclists[i].AssignedId == rankingList[otherCyclistIndex])
                {
                    competitionData.ClosestEnemyTeam = adapter.Cyclists[i].Team.Data != null ? adapter.Cyclists[i].Team.Data.Name : string.Empty;
                    isClosestEnemyTeamInitialized = !string.IsNullOrEmpty(competitionData.ClosestEnemyTeam);
                }                
            }

            //Fallback in case cyclist with registered id is no longer in list
            if (!isClosestEnemyTeamInitialized)
            {
                // Falls back to the first non-player cyclist in adapter.Cyclists.
                Cyclist closestEnemy = adapter.Cyclists.Find(cyclist => !cyclist.IsPlayerCyclist);
                competitionData.ClosestEnemyTeam = closestEnemy.Team.Data != null
                    ? closestEnemy.Team.Data.Name
                    : string.Empty;
            }

            // Any subtype other than NORMAL_MOUNTAIN counts as flat.
            competitionData.LastStageWasFlat = GameplayController.Instance.Map.EtapeData.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN;
            competitionData.PlayerWonLastStage = false;

            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                // IndexOf is zero-based, so +1 gives the finish place; an id not in the ranking
                // gives 0.
                int result = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(adapter.PlayerCyclists[i].AssignedId) + 1;
                Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(adapter.PlayerCyclists[i].Data.StaticData.CyclistId).StageFinishedUpdate(result, false);
                if (result == 1)
                {
                    competitionData.PlayerWonLastStage = true;
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(adapter.PlayerCyclists[i].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WON_PREVIOUS_STAGE_BIG_COMPETITION, false);
                }
            }
            
            // Example: a multiplicator of 1.5 gives a 3-second margin.
            float closeTime = 2f * GameplayController.Instance.Map.EtapeData.StaticData.TimeFakingMultiplicator;
            
            competitionData.PlayerAlmostWonLastStage = false;
            competitionData.PlayerAlmostLostLastStage = false;
            // A winner "almost lost" when the first enemy in the top six finished within closeTime
            // behind. Otherwise the player "almost won" when within closeTime of that enemy; for
            // example, enemy at 100.0 and player at 102.5 with closeTime 3.
            if (playerCyclistIndex >= 0 && playerCyclistIndex < rankingTimes.Count && otherCyclistIndex >= 0 && otherCyclistIndex < rankingTimes.Count)
            {
                if (competitionData.PlayerWonLastStage)
                    competitionData.PlayerAlmostLostLastStage = rankingTimes[otherCyclistIndex] - rankingTimes[playerCyclistIndex] < closeTime;
                else
                    competitionData.PlayerAlmostWonLastStage = rankingTimes[playerCyclistIndex] - rankingTimes[otherCyclistIndex] < closeTime;
            }
            
            // 1-based place of the best player cyclist in the full ranking; int.MaxValue when no
            // player cyclist appears.
            int currentResult = int.MaxValue;
            for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
            {
                if (GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[i]) != null)
                {
                    currentResult = i + 1;
                    break;
                }
            }

            // Current ranking
            List<Cyclist> timeRanking = RankingsHelpers.OrderForJerseyRanking(adapter.Cyclists, JerseyType.TIME_RANKING_JERSEY, competitionData.StaticData.Type).ToList();
            List<Cyclist> sprintRanking = RankingsHelpers.OrderForJerseyRanking(adapter.Cyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionData.StaticData.Type).ToList();
            List<Cyclist> mountainRanking = RankingsHelpers.OrderForJerseyRanking(adapter.Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionData.StaticData.Type).ToList();
            List<Team> teamRanking = RankingsHelpers.OrderForTeamRanking(adapter.Teams).ToList();

            int timeRankingPos = timeRanking.FindIndex(c => c.IsPlayerCyclist) + 1;
            int sprintRankingPos = sprintRanking.FindIndex(c => c.IsPlayerCyclist) + 1;
            int mountainRankingPos = mountainRanking.FindIndex(c => c.IsPlayerCyclist) + 1;

            int prevStageTimeRankingPos = int.MaxValue;
            int prevStageSprintRankingPos = int.MaxValue;
            int prevStageMountainRankingPos = int.MaxValue;
            // From the second etape on, previous positions come from the stored TourCyclists;
            // otherwise they stay int.MaxValue.
            if (competitionData.EtapesDataList.Count > 1 && competitionData.EtapesDataList.IndexOf(GameplayController.Instance.Map.EtapeData) > 0)
            {
                prevStageTimeRankingPos = RankingsHelpers.OrderForJerseyRanking(competitionData.TourCyclists, JerseyType.TIME_RANKING_JERSEY, competitionData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                prevStageSprintRankingPos = RankingsHelpers.OrderForJerseyRanking(competitionData.TourCyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                prevStageMountainRankingPos = RankingsHelpers.OrderForJerseyRanking(competitionData.TourCyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
            }


            // Each jersey ranking led by a player cyclist gives that cyclist a wearing-a-jersey
            // morale influence.
            if (timeRanking[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(timeRanking[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, false);
            }

            if (sprintRanking[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(sprintRanking[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, false);
            }

            if (mountainRanking[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(mountainRanking[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, false);
            }

            if (teamRanking[0].Data.IsPlayerTeam)
            {
                // Goes through every cyclist in the team data, including any that were created as
                // inactive.
                for (int i = 0; i < teamRanking[0].Data.Cyclists.Count; i++)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(teamRanking[0].Data.Cyclists[i].StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION, false);
                }
            }

            for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
            {
                // Each player cyclist independently has a 20% chance of the sleep influence.
                if (Random.Range(0f, 1f) < 0.2f)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(adapter.PlayerCyclists[i].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.PERFECT_NIGHT_SLEEP, false);
                }
            }

            // Base score of 50, minus half of the morale items already received (integer
            // division), plus up to 20 each from stage sprint and mountain points.
            int change = 50;
            change -= Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetMoraleItemsReceived() / 2;
            change += Mathf.Min(20, virtualSprintPoints);
            change += Mathf.Min(20, virtualMountainPoints);

            // Each of the top 10 places adds a weight divided by (place index + 1), doubled on the
            // final etape. For example, on a non-final stage, time place 2 adds 40/2=20. This
            // needs at least 10 cyclists in each ranking and 10 teams.
            for (int i = 0; i < 10; i++)
            {
                if (timeRanking[i].IsPlayerCyclist)
                {
                    change += isFinalEtape ? 80 / (i + 1) : 40 / (i + 1);
                }
                if (sprintRanking[i].IsPlayerCyclist)
                {
                    change += isFinalEtape ? 40 / (i + 1) : 20 / (i + 1);
                }
                if (mountainRanking[i].IsPlayerCyclist)
                {
                    change += isFinalEtape ? 40 / (i + 1) : 20 / (i + 1);
                }
                if (teamRanking[i].Data.IsPlayerTeam)
                {
                    change += isFinalEtape ? 20 / (i + 1) : 10 / (i + 1);
                }
            }

            // For example, a change of 95 gives ceil(2.375)=3. The loop runs from 0 through 3
            // inclusive, so 4 items are added.
            int promotionAmount = Mathf.CeilToInt(change / 40f);
            for (int promoNbr = 0; promoNbr <= promotionAmount; promoNbr++)
                CareerResultsPopup.MoraleItemsToGive.Add(MoraleItemTypeHelper.SelectRandomItem());

           

            if (isFinalEtape)
            {
                for (int i = 0; i < adapter.PlayerCyclists.Count; i++)
                {
                    // Final-etape competition statistics use 1-based places in the three live
                    // jersey rankings.
                    Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(adapter.PlayerCyclists[i].Data.StaticData.CyclistId).CompetitionFinishedUpdate(competitionData.StaticData.CompetitionId,
                        timeRanking.IndexOf(adapter.PlayerCyclists[i]) + 1, sprintRanking.IndexOf(adapter.PlayerCyclists[i]) + 1, mountainRanking.IndexOf(adapter.PlayerCyclists[i]) + 1, false);
                }
            }
            Singleton<BelviniaManager>.Instance.SendToServerDataAboutCyclistsStatistics(competitionData.PlayerTeam.Cyclists);



            // The stage objective can be absent, in which case only the competition objectives are
            // updated.
            EtapeObjectivesData currentStageObjectives = competitionData.GetCurrentStageObjective();
            if (currentStageObjectives != null)
            {
                currentStageObjectives.UpdateObjectives(currentResult, virtualSprintPoints, virtualMountainPoints);
            }

            // The last three arguments carry the final positions only when the current etape
            // number equals the number of stages; otherwise they are int.MaxValue.
            competitionData.Objectives.UpdateObjectives(currentResult, virtualSprintPoints, virtualMountainPoints, timeRankingPos, sprintRankingPos, mountainRankingPos, prevStageTimeRankingPos, prevStageSprintRankingPos, prevStageMountainRankingPos, competitionData.CurrentEtapeNumber == competitionData.AmountOfStages ? timeRankingPos : int.MaxValue, competitionData.CurrentEtapeNumber == competitionData.AmountOfStages ? sprintRankingPos : int.MaxValue, competitionData.CurrentEtapeNumber == competitionData.AmountOfStages ? mountainRankingPos : int.MaxValue);

            // Records "CareerStageWon" when the best player cyclist finished first, and
            // "CareerStageLost" otherwise.
            Singleton<FenvaLin.Player.PlayerProfile>.Instance.SetStepDone("CareerStage" + (currentResult == 1 ? "Won" : "Lost"));
        }
    }
    #endregion
}
