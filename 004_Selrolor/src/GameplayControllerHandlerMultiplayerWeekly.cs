/*
 * Runs a multiplayer race on top of the normal gameplay handler. It builds the teams from the
 * current opponents plus the player's selected team, then picks the screen to return to once the
 * stage ends. It turns the final gate ranking into a result for the active mode and, in
 * head-to-head, limits name labels to the two rival teams. The mode is read from
 * MultiplayerStateData flags in a fixed order: head-to-head, daily challenge, pack event, then the
 * weekly event as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Resources.CDNResources.Static;
using Selrolor.Resources.Dependencies;
using Tutorial;
using FenvaLin.Player;
using UnityEngine;

public class GameplayControllerHandlerMultiplayerWeekly : GameplayControllerHandlerNormal
{
    public GameplayControllerHandlerMultiplayerWeekly(GameplayController _adapter) : base(_adapter)
    {

    }

    /// <summary>
    /// Cyclist ids are handed out in one running sequence across all teams, in list order, and each
    /// id indexes the two arrays sized below.
    /// </summary>
    protected override void InstantiateCyclistsAndTeams()
    {
        List<TeamData> teams = GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents;
        // The player's selected team is appended after the opponents, so its cyclists receive the
        // highest ids.
        teams.Add(GameDataManager.Instance.MultiplayerStateData.SelectedTeam);

        Helpers.AssertError(teams != null && teams.Count > 1, "GameplayControllerHandlerMultiplayerWeekly::InstantiateCyclistsAndTeams - teams list is empty or less than 2 teams!");

        GameObject cyclistsParent = new GameObject("Cyclists");

        // Five slots are reserved per team, one for each cyclist id. For example, 4 teams give 20
        // slots, indices 0 to 19, which matches cyclistId counting from 0.
        cyclistsOrderedById = new Cyclist[teams.Count * 5];
        cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];

        int cyclistId = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);

            if (GameplayController.Instance.ShouldOptimizePerformance)
            {
                // The leader gets a 10000 bonus so it always sorts first, and the rest are ordered
                // by flat plus mountain ease. A leader with 50 and 40 scores 10090, while a
                // non-leader with 80 and 70 scores only 150.
                List<CyclistData> cyclistsDataSorted = teamData.Cyclists.OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining).ToList();

                Helpers.AssertError(cyclistsDataSorted.Count == 5, "GameplayControllerHandlerMultiplayerWeekly::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");

                // The player's team and the head-to-head rival keep all five riders active. Every
                // other team keeps its top three, and its last two become inactive cyclists that
                // are created without the scene parent.
                int activeCyclistsCount = teamData.IsPlayerTeam || teamData.IsHeadToHeadRival ? 5 : 3;

                for (int i = 0; i < cyclistsDataSorted.Count; i++)
                {
                    if (i < activeCyclistsCount)
                    {
                        Cyclist c = CreateCyclistObject(cyclistsDataSorted[i], cyclistsParent, cyclistId ++, teamData.IsPlayerTeam);

                        team.AddCyclist(c);
                    }
                    else
                    {
                        // Inactive cyclists still use up an id, so ids stay unique and stay inside
                        // the five-per-team arrays.
                        Cyclist c = CreateInactiveCyclistObject(cyclistsDataSorted[i], cyclistId ++, teamData.IsPlayerTeam);

                        team.InactiveCyclists.Add(c);
                    }
                }
            }
            else
            {
                // Without the performance mode every cyclist is active, and ordering by the
                // boolean descending puts the leader first.
                List<CyclistData> cyclistsDataSorted = teamData.Cyclists.OrderByDescending(c => c.IsLeader()).ToList();

                foreach (CyclistData cyclistData in cyclistsDataSorted)
                {
                    Cyclist c = CreateCyclistObject(cyclistData, cyclistsParent, cyclistId++, teamData.IsPlayerTeam);

                    team.AddCyclist(c);
                }
            }

            // Init runs only after all of this team's cyclists, active and inactive, have been
            // added.
            team.Init();

            adapter.Teams.Add(team);
        }

        // The parent object holding all created cyclists is placed at 10000 on every axis.
        cyclistsParent.transform.localPosition = new Vector3(10000f, 10000f, 10000f);
    }

    /// <summary>
    /// Only the first matching mode sets the redirect, so a head-to-head race goes to HEAD_TO_HEAD
    /// even if other flags are also set.
    /// </summary>
    protected override void SetSceneToLoadAfterStageFinished()
    {
        if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.HEAD_TO_HEAD;
        }
        else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
        {
            // An outdated daily challenge, or an outdated weekly event below, sends the player to
            // the main screen instead of back to the event.
            if (GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
            } else
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.DAILY_CHALLENGE;
            }
        }
        else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
        {
            FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.PACK_EVENT;
        }
        else
        {
            if (GameDataManager.Instance.MultiplayerStateData.IsPlayerEventOutdated(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType))
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
            } else
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.WEEKLY_EVENT;
            }
        }
    }

    /// <summary>
    /// This records the mode-specific result first and only then runs the base stage-finished flow.
    /// </summary>
    protected override System.Collections.IEnumerator StageFinished()
    {
        if (GameplayController.Instance.IsMultiplayer && GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            TutorialData tutorialData = Tutorial.TutorialController.Instance.CurrentTutorialData;
            if (tutorialData != null)
            {
                // The one-on-one tutorial advances only when it is waiting on the round-3
                // stage-end step, so finishing a stage at any other step leaves it unchanged.
                if (tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep == (int)TutorialLevel.ONE_ON_ONE.ROUND3_STAGE_END)
                {
                    tutorialData.NextStep();
                }
            }
        }

        GameDataManager.Instance.MultiplayerStateData.MultiplayerGameStarted = false;

        // Ranks are zero-based indexes into the last gate ranking, so 0 means the stage winner.
        // Starting at int.MaxValue lets the first cyclist found replace the value.
        int bestStageRank = int.MaxValue;
        int bestRivalStageRank = int.MaxValue;

        int sprintPointsCount = 0;
        int mountainPointsCount = 0;

        for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
        {
            Cyclist cyclist = GameplayController.Instance.Cyclists[i];
            if (cyclist.IsPlayerCyclist)
            {
                int rank = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(cyclist.AssignedId);
                if (rank < bestStageRank)
                {
                    bestStageRank = rank;
                }

                // Sprint and mountain points are summed over all of the player's cyclists, while
                // the rank keeps only the best one.
                sprintPointsCount += cyclist.VirtualSprintPoints;
                mountainPointsCount += cyclist.VirtualMountainPoints;
            }
            else if (cyclist.Team.Data.IsHeadToHeadRival)
            {
                int rank = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(cyclist.AssignedId);
                if (rank < bestRivalStageRank)
                {
                    bestRivalStageRank = rank;
                }
            }
        }

        if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            // The player wins when their best finisher places ahead of the rival's best. For
            // example, player rank 2 against rival rank 5 is a win.
            bool won = bestStageRank < bestRivalStageRank;
            BelviniaManager.Instance.PlayRivalFinished(BelviniaManager.Instance.GetCurrentHeadToHeadRival(), won);

            PlayerProfile.Instance.SetStepDone("OneOnOne" + (won ? "Won" : "Lost"));
        }
        else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
        {
            DailyChallengeData dailyChallengeData = GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData;

            // Scores are submitted as 1 only when a player cyclist won the stage and as 0
            // otherwise.
            dailyChallengeData.SubmitScores(bestStageRank == 0 ? 1 : 0);

            PlayerProfile.Instance.SetStepDone("Daily" + (bestStageRank == 0 ? "Won" : "Lost"));
        }
        else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent && GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData != null)
        {
            // Adding 1 turns the zero-based rank into a 1-based finishing position.
            GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.AchievedScore(bestStageRank + 1, sprintPointsCount, mountainPointsCount);

            GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeams.Clear();
            GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeamsPositions.Clear();

            List<Team> teamsOfOrderedCyclists = new List<Team>();
            // This walks the ranking in finishing order and records each team once, at the
            // position of its first finisher. For ranking ids [7, 3, 12], where 7 and 12 share a
            // team, that team gets position 1 and the team of 3 gets position 2.
            for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
            {
                int rank = GameplayController.Instance.Map.LastGateData.Ranking[i];
                Cyclist c = GameplayController.Instance.Cyclists.Find(cyclist => cyclist.AssignedId == rank);

                if (!teamsOfOrderedCyclists.Contains(c.Team))
                {
                    teamsOfOrderedCyclists.Add(c.Team);

                    GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeams.Add(c.Team.Data.MultiplayerOpponentName);
                    GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeamsPositions.Add(i + 1);
                }
            }

            PlayerProfile.Instance.SetStepDone("NewME" + (bestStageRank == 0 ? "Won" : "Lost"));
        }
        else
        {
            GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.SubmitScores(bestStageRank == 0 ? 1 : 0, sprintPointsCount, mountainPointsCount);

            PlayerProfile.Instance.SetStepDone("OldME" + (bestStageRank == 0 ? "Won" : "Lost"));
        }

        yield return Coroutiner.StartCoroutine(base.StageFinished());
    }

    /// <summary>
    /// In head-to-head, labels are refreshed every 3 seconds and shown only for the player's and
    /// the rival's cyclists. All other modes use the base behaviour.
    /// </summary>
    protected override void UpdateShownCyclistNames()
    {
        if (GameplayController.Instance.IsMultiplayer && GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
        {
            displayedCyclistNamesTimer -= Time.deltaTime;

            if (displayedCyclistNamesTimer <= 0f)
            {
                // The timer is reset to 3 seconds rather than reduced by the overshoot, so a long
                // frame delays the next refresh slightly.
                displayedCyclistNamesTimer = 3f;

                foreach (Cyclist c in adapter.Cyclists)
                {
                    c.ShowNameLabel(c.IsPlayerCyclist || c.Team.Data.IsHeadToHeadRival);
                }

                if (Controller.Instance.ShouldOptimizePerformance)
                {
                    foreach (Cyclist c in adapter.Cyclists)
                    {
                        // With the performance mode on, animations play only on cyclists whose
                        // name label is visible, which here means the two rival teams.
                        c.ShowAnimations(c.IsNameLabelVisible());
                    }
                }
            }
        } else
        {
            base.UpdateShownCyclistNames();
        }
    }
}
