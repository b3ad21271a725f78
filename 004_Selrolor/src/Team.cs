/*
 * Holds one team's riders and drives its race behaviour. The team records each rider's team
 * back-reference and leader status as riders are added. On the first Update it picks an AI
 * objective and an executing rider and hands a strategy handler to every member. It turns player
 * taps and chosen actions into UI prompts and rider actions, and sums points and virtual times for
 * multiplayer scoring. Riders should be added before the first Update, because the executor is
 * looked up among the riders already in Cyclists.
 */
using System.Collections.Generic;
using System.Linq;
using DebugTools;
using UnityEngine;

public class Team
{
    public TeamData Data;
    public List<Cyclist> Cyclists = new List<Cyclist>();
    /// <summary>
    /// Riders kept out of the race who still count toward team points and total time; only the
    /// first two get a computed time.
    /// </summary>
    public List<Cyclist> InactiveCyclists = new List<Cyclist>();
    public int PositioningFactor;

    public Cyclist Leader;

    private CyclistExecutorStrategyHandler executorStrategy;

    protected float strategyRevalidatingTimer = 0.0f;
    protected float strategyRevalidatingTime;
    private bool strategyRevalidated = false;

    // Strategy information for automatic player teams
    private int teamPredefinedStrategyIndex = -1;
    private CyclistAIObjectiveType teamPredefinedStrategy;
    private int teamPredefinedStrategyExecutorIndex = -1;
    private Cyclist teamPredefinedStrategyExecutor;

    private bool teamHasPredefinedStrategyButCanChangeIt = false;
    private bool stageOnWhichPredefinedStrategyCanBeChanged = false;

    /// <summary>
    /// Only stores the data; the strategy is chosen later by the first Update, so
    /// strategyRevalidated starts false.
    /// </summary>
    public Team(TeamData teamData)
    {
        Data = teamData;
        strategyRevalidated = false;
    }

    /// <summary>
    /// Null until a handler has been assigned through AssignStrategyExecutorHandler.
    /// </summary>
    public Cyclist StrategyExecutor
    {
        get { return executorStrategy != null ? executorStrategy.GetCyclist() : null; }
    }


    /// <summary>
    /// Runs only for non-player teams that have static data; player teams and teams without static
    /// data keep the field defaults.
    /// </summary>
    public void Init()
    {
        if (!Data.IsPlayerTeam && Data.StaticData != null)
        {
            CompetitionStateData competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            teamPredefinedStrategyIndex = -1;

            if (teamPredefinedStrategyIndex > 0)
            {
                teamPredefinedStrategy =
                    CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFromIndex(teamPredefinedStrategyIndex);

                teamPredefinedStrategyExecutorIndex = -1;

                if (Controller.Instance.ShouldOptimizePerformance)
                {
                    teamPredefinedStrategyExecutorIndex = teamPredefinedStrategyExecutorIndex > 3
                        ? 3
                        : teamPredefinedStrategyExecutorIndex;
                }
                teamPredefinedStrategyExecutor =
                    teamPredefinedStrategyExecutorIndex > 0 && teamPredefinedStrategyExecutorIndex <= Cyclists.Count
                        ? Cyclists[teamPredefinedStrategyExecutorIndex - 1]
                        : null;
                Helpers.AssertError(teamPredefinedStrategyExecutor != null,
                    "Team::Team - teamPredefinedStrategyExecutor is null for team: " + Data.StaticData.TeamId);

                teamHasPredefinedStrategyButCanChangeIt = true;
                stageOnWhichPredefinedStrategyCanBeChanged =
                    (float) (competitionStateData.CurrentEtapeNumber + 1)/(float) competitionStateData.AmountOfStages >
                    0.2f;
            }
        }
    }

    /// <summary>
    /// A rider already in the list is ignored, so adding one twice neither duplicates it nor resets
    /// its team; if several riders are leaders, the last one added wins.
    /// </summary>
    public void AddCyclist(Cyclist c)
    {
        if (!Cyclists.Contains(c))
        {
            Cyclists.Add(c);
            c.Team = this;

            if (c.Data.IsLeader())
            {
                Leader = c;
            }
        }
    }

    /// <summary>
    /// A one-shot guard: RevalidateStrategy runs on the first call only, and later calls do
    /// nothing.
    /// </summary>
    public void Update()
    {
        if (!strategyRevalidated)
        {
            strategyRevalidated = true;
            RevalidateStrategy();
        }
    }

    public void StrategyExecutorActionFinished()
    {
        if (Data.IsPlayerTeam)
        {
            
        }
    }

    public void StrategyExecutorCrossedPOI()
    {
        if (Data.IsPlayerTeam)
        {
           
        }
    }

    /// <summary>
    /// Tapping a rider whose action box is already showing hides it, so a tap toggles the box;
    /// finished riders and taps outside the player team get no prompt.
    /// </summary>
    public void OnCyclistTapped(Cyclist cyclist)
    {
        if (Data.IsPlayerTeam)
        {
            if (GameplayUI.Instance.TopUI.IsActionDialogBoxVisibleForCyclist(cyclist))
            {
                GameplayUI.Instance.TopUI.HideNotification();
            }
            else if (Data.IsPlayerTeam)
            {
                if (!cyclist.Finished)
                {
                    List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions(cyclist);
          
                    // With no possible action any open notification is hidden, not left showing a
                    // stale list.
                    if (possibleActions.Count < 1)
                    {
                        GameplayUI.Instance.TopUI.HideNotification();
                    }
                    else
                    {
                        if (GameplayController.Instance.GameCamera.CameraFollowedCyclist != null &&
                            cyclist.Group == GameplayController.Instance.GameCamera.CameraFollowedCyclist.Group &&
                            !cyclist.IsInOutsideMainGroupAction())
                        {
                            // The last argument is true when the rider is alone in its group.
                            GameplayUI.Instance.TopUI.DisplayPossibleActions(cyclist, possibleActions,
                                cyclist.Group.Cyclists.Count <= 1);
                        }
                        else
                        {
                            GameplayUI.Instance.TopUI.DisplayPossibleActions(cyclist, possibleActions,
                                cyclist.Group.Cyclists.Count <= 1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The action is applied to the tapped rider first; whole-team actions, or the followed rider
    /// choosing to wait for the next group, are then applied to every visible rider as well.
    /// </summary>
    public void ActionChosenByPlayer(CyclistActionType action, Cyclist cyclist)
    {
        CyclistState.MakeAction(cyclist, action);

        if (cyclist.IsPlayerCyclist)
        {
            if (cyclist.IsActionThatWholeTeamShouldDo() ||
                (cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist &&
                 action == CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                )
            {
                List<Cyclist> visibleCyclists = GameplayController.Instance.FindVisibleCyclists(cyclist, true);
                if (visibleCyclists.Contains(cyclist) && visibleCyclists != null)
                {
                    for (int i = 0; i < visibleCyclists.Count; i++)
                    {
                        CyclistState.MakeAction(visibleCyclists[i], action);
                    }
                }
            }
        }
        if (GameplayController.Instance.IsMultiplayer)
        {
            if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode ||
                GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            {
                // In head-to-head and daily challenge games the first chosen action drops
                // fast-forward back to normal speed; clearing the flag makes this happen once.
                if (GameplayController.Instance.SpeedUpAfterFewSecondsOrFirstActionMade)
                {
                    GameplayController.Instance.SetFastForwardingSpeed(1.0f);
                    GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
                    GameplayController.Instance.SpeedUpAfterFewSecondsOrFirstActionMade = false;
                }
            }

        }

    }

    /// <summary>
    /// The point of interest and rival are worked out once for the executor and shared by all
    /// members; only the executor gets true as the first argument. A null objective leaves all
    /// handlers unchanged.
    /// </summary>
    private void AssignStrategiesToTheTeamMembers(Cyclist _executor, CyclistAIObjectiveStaticData _selectedObjective)
    {
        if (_selectedObjective != null)
        {
            Gate poiForStrategy = AIManager.GetPointOfInterest(_selectedObjective, _executor);
            Cyclist rivalForStrategy = AIManager.GetRival(_selectedObjective, _executor);

            for (int i = 0; i < Cyclists.Count; i++)
            {
                Cyclists[i].AssignStrategyHandler(Cyclists[i] == _executor, _selectedObjective, poiForStrategy,
                    rivalForStrategy, _executor, false);
            }
        }
    }

    public void AssignStrategyExecutorHandler(CyclistExecutorStrategyHandler handler)
    {
        executorStrategy = handler;
    }

    /// <summary>
    /// With the default index of -1 the objective comes from AIManager, and only while no executor
    /// handler exists yet.
    /// </summary>
    private void RevalidateStrategy()
    {
        CyclistAIObjectiveStaticData selectedObjective = null;
        if (teamPredefinedStrategyIndex <= 0 || (teamHasPredefinedStrategyButCanChangeIt && stageOnWhichPredefinedStrategyCanBeChanged))
        {
            if (executorStrategy == null)
            {
                selectedObjective = AIManager.SelectObjectiveForTeam(Data, GameplayController.Instance.Map.EtapeData);
            }
        }
        else
        {
            selectedObjective =
                GameDataManager.Instance.AIObjectiveStaticDataList.Find(o => o.Type == teamPredefinedStrategy);
        }

        if (selectedObjective != null)
        {
            Cyclist selectedStrategyExecutor = null;
            if (teamPredefinedStrategyIndex <= 0 || (teamHasPredefinedStrategyButCanChangeIt && stageOnWhichPredefinedStrategyCanBeChanged))
            {
                // The executor is chosen from the team data and then matched by data reference in
                // Cyclists; if no rider matches, null is passed on as the executor.
                CyclistData executorData = AIManager.SelectStrategyExecutor(selectedObjective, Data.Cyclists);
                selectedStrategyExecutor = Cyclists.Find(c => c.Data == executorData);
            }
            else
            {
                selectedStrategyExecutor = teamPredefinedStrategyExecutor;
            }

            // Handlers are reassigned only when there is no handler yet, the objective type
            // differs, or the executor differs, so an unchanged choice keeps the current handlers.
            if (executorStrategy == null || selectedObjective.Type != executorStrategy.Objective.Type ||
                selectedStrategyExecutor != executorStrategy.GetCyclist())
            {
                AssignStrategiesToTheTeamMembers(selectedStrategyExecutor, selectedObjective);
            }
        }
    }

    #region Multiplayer points
    
    /// <summary>
    /// Needs at least three active riders and two inactives. Each inactive is placed behind the
    /// third-fastest active rider by that rider's gap to the first or second fastest. With active
    /// times 100, 110 and 130, the first inactive gets 130 + 30 = 160 and the second 130 + 20 =
    /// 150. Inactives beyond the second keep their time.
    /// </summary>
    public void CalculateValuesForInactives()
    {
        if (InactiveCyclists.Count > 1)
        {
            // Calculate time for inactives first
            var activeTeam =
                Cyclists.OrderBy(c => c.VirtualTotalTime).ToList();

            InactiveCyclists[0].VirtualTotalTime = activeTeam[2].VirtualTotalTime +
                                                   (activeTeam[2].VirtualTotalTime - activeTeam[0].VirtualTotalTime);
            InactiveCyclists[1].VirtualTotalTime = activeTeam[2].VirtualTotalTime +
                                                   (activeTeam[2].VirtualTotalTime - activeTeam[1].VirtualTotalTime);
        }
    }
    
    /// <summary>
    /// Team score is the sum of sprint and mountain points over active and inactive riders alike.
    /// </summary>
    public int MultiplayerPoints()
    {
        int teamPoints = 0;
        foreach (Cyclist cyclist in Cyclists)
        {
            teamPoints += cyclist.VirtualSprintPoints;
            teamPoints += cyclist.VirtualMountainPoints;
        }
        foreach (Cyclist cyclist in InactiveCyclists)
        {
            teamPoints += cyclist.VirtualSprintPoints;
            teamPoints += cyclist.VirtualMountainPoints;
        }

        return teamPoints;
    }
    #endregion

    /// <summary>
    /// Inactive times are recomputed on every call before they are added, so they follow the active
    /// riders' current times; with a single inactive its stored time is used as is.
    /// </summary>
    public float TotalVirtualTime()
    {
        float totalTime = 0;
        for (int i = 0; i < Cyclists.Count; i++)
        {
            totalTime += Cyclists[i].VirtualTotalTime;
        }

        if (InactiveCyclists.Count > 0)
        {
            CalculateValuesForInactives();
            for (int i = 0; i < InactiveCyclists.Count; i++)
            {
                totalTime += InactiveCyclists[i].VirtualTotalTime;
            }
        }
        return totalTime;
    }

    /// <summary>
    /// Only active riders are checked, and an empty team counts as finished.
    /// </summary>
    public bool EveryoneFinished()
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (!Cyclists[i].Finished)
            {
                return false;
            }
        }
        return true;
    }
}
