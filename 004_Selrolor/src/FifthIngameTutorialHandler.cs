/*
 * Drives a tutorial stage that suggests one action for one player cyclist and moves a rectangle
 * onto the UI the player must tap. On each call, MakeUpdate first aims the rectangle at the
 * current suggestion, then re-picks the suggestion every half second, then adjusts energies and
 * positions so the stage plays out. The suggestion lives in prosposedCyclist and proposedAction.
 * SelectAvailableHint clears it and the Is...Available checks fill it, while DisplayHintIfNeeded
 * only reads it. Each check works on a snapshot of every player cyclist's possible actions, taken
 * at selection time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FifthIngameTutorialHandler {

    /// <summary>
    /// Seconds between two re-selections of the suggestion.
    /// </summary>
    const float REFRESHING_TIME = 0.5f;

    private Cyclist prosposedCyclist;
    private CyclistActionType proposedAction;
    private float refreshTimer;


    public void MakeUpdate()
    {

        DisplayHintIfNeeded();

        // The timer is reset to 0 rather than reduced, so a re-selection happens on the first call
        // after 0.5 seconds have built up.
        if (refreshTimer < REFRESHING_TIME)
        {
            refreshTimer += Time.deltaTime;
        }
        else
        {

            refreshTimer = 0;

            SelectAvailableHint();
        }

        ManipulateCyclistEnergyIfNeeded();
    }

    /// <summary>
    /// While the followed cyclist is in the first half of the map, every player cyclist gains 50
    /// energy per second. Once the first entry of Cyclists is not a player's and is past 80% of the
    /// map, all non-player cyclists drain 10000 energy per second, down to 0. At the same time,
    /// player cyclists are pushed forward one scene unit per second.
    /// </summary>
    private void ManipulateCyclistEnergyIfNeeded()
    {

        //Slower to allow the user to see possible actions before any has change.
        if (GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x < GameplayController.Instance.Map.LengthInSceneValue * 0.5f)
        {
            for (int index = 0; index < GameplayController.Instance.PlayerCyclists.Count; index++)
            {

                GameplayController.Instance.PlayerCyclists[index].VirtualEnergy += 50 * Time.deltaTime;

            }

        }

        if (!GameplayController.Instance.Cyclists[0].IsPlayerCyclist)
        {
            if (GameplayController.Instance.Cyclists[0].Position.x > 0.8f * GameplayController.Instance.Map.LengthInSceneValue)
            {
                //Make the cyclist stop when the first group is approaching the end of the level
                for (int index = 0; index < GameplayController.Instance.Cyclists.Count; index++)
                {
                    if (!GameplayController.Instance.Cyclists[index].IsPlayerCyclist)
                    {

                        // Mathf.Max keeps energy from going negative; at 60 frames per second one
                        // frame removes about 167.
                        GameplayController.Instance.Cyclists[index].VirtualEnergy = Mathf.Max(0, GameplayController.Instance.Cyclists[index].VirtualEnergy - Time.deltaTime * 10000f);
                    }
                    else
                    {
                        GameplayController.Instance.Cyclists[index].Position += new Vector2(Time.deltaTime, 0);
                    }

                }
            }
        }

    }

    /// <summary>
    /// Aims the rectangle at the proposed cyclist's card while that card isn't the open one. After
    /// that it aims at the proposed action's button until the cyclist is performing that action,
    /// then at nothing. While paused or with no suggestion, the target is cleared on every call.
    /// </summary>
    private void DisplayHintIfNeeded()
    {
        if (!GameplayController.Instance.IsPaused() && prosposedCyclist != null)
        {

            //If the player cyclist's card is not displayed, move the arrow to point to it.
            if (GameplayUI.Instance.TopUI.InGameNotificationController.SelectedCyclist != prosposedCyclist || !GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible())
            {
                TutorialUI.Instance.I5_MOVING_RECTANGLE.SetTarget(GameplayUI.Instance.TopUI.GetRectTransformOfCard(prosposedCyclist));
            }
            //The card is opened because a cyclist's hint is found
            //Direct the arrow to move towards the card's action button when it is available
            else if (prosposedCyclist.State.GetActionType() != proposedAction)
            {
                TutorialUI.Instance.I5_MOVING_RECTANGLE.SetTarget(GameplayUI.Instance.TopUI.InGameNotificationController.GetRectTransformOfAction(proposedAction));
            }
            //Remove the recangle when the button is shown
            else if(TutorialUI.Instance.I5_MOVING_RECTANGLE.targetObject!= null)
            {
                TutorialUI.Instance.I5_MOVING_RECTANGLE.SetTarget(null);
            }
        }
        else
        {
            TutorialUI.Instance.I5_MOVING_RECTANGLE.SetTarget(null);
        }
    }

    /// <summary>
    /// Select an available player card to show for the tutorial.
    /// </summary>
    private void SelectAvailableHint()
    {
        // Clearing first means each check's result "prosposedCyclist != null" reflects only what
        // that check itself found.
        prosposedCyclist = null;
        //Collect all available actions at the moment
        List<CyclistActionsData> playerCyclists = new List<CyclistActionsData>();
        for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
        {

            playerCyclists.Add(new CyclistActionsData(GameplayController.Instance.PlayerCyclists[i], CyclistExecutorStrategyHandler.GetPossibleActions(GameplayController.Instance.PlayerCyclists[i])));

        }
        // The checks run in priority order, and || stops at the first one that sets a suggestion,
        // so later checks never overwrite it. If none succeeds the cyclist stays null and no hint
        // is shown; proposedAction may keep an old value, but it is only read when the cyclist is
        // non-null.
        if (IsCreateTrainAvailable(playerCyclists)||IsAttackWithTrainAvailable(playerCyclists)|| IsGiveAllYouHaveAvailable(playerCyclists)||IsAwaitForNextGroupAvailable(playerCyclists) || IsBringSuppliesAvailable(playerCyclists))
        {
            return;
        }
    }

    /// <summary>
    /// Suggests bringing supplies only when no teammate is already doing it and the team's average
    /// energy is under 8000. The cyclist chosen is the rearmost one that is behind the followed
    /// cyclist, not on an offensive action and able to bring supplies.
    /// </summary>
    private bool IsBringSuppliesAvailable(List<CyclistActionsData> playerCyclists)
    {
        
        CyclistActionType actionToCheck = CyclistActionType.RECOVER_BRING_SUPPLIES;
        Cyclist cyclist = null;

        if (!playerCyclists.Any(data => data.CurrentAction == actionToCheck))
        {
            
            var averageEnergy = 0.0f;

            for (int i = 0; i < playerCyclists.Count; i++)
            {

                averageEnergy += playerCyclists[i].Cyclist.VirtualEnergy;

                // Skips anyone not strictly behind the current candidate, so the loop ends holding
                // the lowest x among those that qualify.
                if(cyclist != null && playerCyclists[i].Cyclist.Position.x >= cyclist.Position.x)
                {
                    continue;
                }

                if(!IsPerformOffensiveStrategy(playerCyclists[i].CurrentAction))
                {
                    if (playerCyclists[i].Cyclist.Position.x < GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x)
                    {
                        if (playerCyclists[i].Actions.Contains(actionToCheck))
                        {
                            cyclist = playerCyclists[i].Cyclist;
                        }
                    }
                }
            }

            // With an empty list this is 0/0, which gives NaN; the comparison below is then false
            // and nothing is proposed.
            averageEnergy /= playerCyclists.Count;

            // Example: energies of 6000 and 9000 average 7500, which is under 8000, so the
            // candidate is proposed. If no one qualified, the candidate is null and the method
            // still returns false.
            if (averageEnergy < 5000 + 3000)
            {
                prosposedCyclist = cyclist;
                proposedAction = actionToCheck;
            }
        }
        return prosposedCyclist != null;
    }

    /// <summary>
    /// Suggests the train attack for the camera-followed cyclist whenever its possible actions
    /// include it. Returns false when the followed cyclist is not among the player cyclists.
    /// </summary>
    private bool IsAttackWithTrainAvailable(List<CyclistActionsData> playerCyclists)
    {

        var data = playerCyclists.Find(item => item.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist);
        if (data == null) return prosposedCyclist != null;
        CyclistActionType actionToCheck = CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;

        var distanceRatioToEnd = (GameplayController.Instance.Map.LengthInSceneValue - data.Cyclist.Position.x) / (GameplayController.Instance.Map.LengthInSceneValue);

        if (data.Actions.Contains(actionToCheck))
        {

            prosposedCyclist = data.Cyclist;
            proposedAction = actionToCheck;
        }
        return prosposedCyclist != null;
    }
    /// <summary>
    /// Suggests creating a train for the followed cyclist inside a window of the map: 10% to 50% on
    /// etape 100101, and 50% to 80% elsewhere. Example: on a map 1000 units long, outside that
    /// etape, x must lie strictly between 500 and 800.
    /// </summary>
    private bool IsCreateTrainAvailable(List<CyclistActionsData> playerCyclists)
    {
        var worldStartPercentage = GameplayController.Instance.Map.EtapeData.StaticData.EtapeId == 100101L ? 0.1f : 0.5f;
        var worldEndPercentage = GameplayController.Instance.Map.EtapeData.StaticData.EtapeId == 100101L ? 0.5f : 0.8f;

        CyclistActionType actionToCheck = CyclistActionType.SPRINTING_CREATE_TRAIN;

        var data = playerCyclists.Find(item => item.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist);
        if (data != null)
        {

            if (data.Actions.Contains(actionToCheck))
            {

                if (data.Cyclist.Position.x > worldStartPercentage * GameplayController.Instance.Map.LengthInSceneValue)
                {

                    if (data.Cyclist.Position.x < worldEndPercentage * GameplayController.Instance.Map.LengthInSceneValue)
                    {
                        prosposedCyclist = data.Cyclist;
                        proposedAction = actionToCheck;
                    }
                }
            }
        }


        return prosposedCyclist != null;
    }


    /// <summary>
    /// Suggests spending everything when ApproachingAGateIsAFinishLine is true for the followed
    /// cyclist and its energy is above 10000 * min(0.5, 2 * share of the map left).
    /// </summary>
    private bool IsGiveAllYouHaveAvailable(List<CyclistActionsData> playerCyclists)
    {
        CyclistActionType actionToCheck = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;

        var data = playerCyclists.Find(item => item.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist);
        if (data == null) return prosposedCyclist != null;
        var distanceRatioToEnd = (GameplayController.Instance.Map.LengthInSceneValue - data.Cyclist.Position.x) / (GameplayController.Instance.Map.LengthInSceneValue);

        if (data != null)
        {

            if (data.Actions.Contains(actionToCheck))
            {

                // Example: with 10% of the map left, the bar is 10000 * 0.2 = 2000. With 30% left,
                // min(0.5, 0.6) caps it at 5000, so the bar only drops in the last quarter.
                if (data.Cyclist.ApproachingAGateIsAFinishLine() && data.Cyclist.VirtualEnergy > 10000 * (Mathf.Min(0.5f, distanceRatioToEnd * 2)))
                {

                    prosposedCyclist = data.Cyclist;
                    proposedAction = actionToCheck;
                }
            }
        }

        return prosposedCyclist != null;
    }
    /// <summary>
    /// Suggests waiting for the next group only on etape 100101, and only when the followed cyclist
    /// is on an offensive action between 50% and 70% of the map. No teammate may be bringing
    /// supplies, and the action must be available.
    /// </summary>
    private bool IsAwaitForNextGroupAvailable(List<CyclistActionsData> playerCyclists)
    {
        CyclistActionType actionToCheck = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;

        var data = playerCyclists.Find(item => item.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist);
        if (data != null)
        {

            if (IsPerformOffensiveStrategy(data.CurrentAction))
            {
                if (data.Cyclist.Position.x > 0.5f * GameplayController.Instance.Map.LengthInSceneValue)
                {

                    if (data.Cyclist.Position.x < 0.7f * GameplayController.Instance.Map.LengthInSceneValue)
                    {

                        if (!playerCyclists.Any(item => item.CurrentAction == CyclistActionType.RECOVER_BRING_SUPPLIES))
                        {
                            if (data.Actions.Contains(actionToCheck) && GameplayController.Instance.Map.EtapeData.StaticData.EtapeId == 100101L)
                            {
                                proposedAction = actionToCheck;
                                prosposedCyclist = data.Cyclist;
                            }
                        }

                    }
                }
            }
        }

        return prosposedCyclist != null;
    }

    /// <summary>
    /// The six action types the tutorial counts as offensive. Cyclists on them are never picked for
    /// supplies, and they are the only ones offered waiting for the next group.
    /// </summary>
    private bool IsPerformOffensiveStrategy(CyclistActionType currentAction)
    {
        return currentAction == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD || currentAction == CyclistActionType.GROUP_MAKE_A_PACELINE ||
            currentAction == CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN || currentAction == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE ||
            currentAction == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE || currentAction == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;
    }

    /// <summary>
    /// Pairs a player cyclist with the actions that were possible for it when the snapshot was
    /// taken. Actions is not refreshed, but CurrentAction and Type are read live from the cyclist
    /// on each access.
    /// </summary>
    private class CyclistActionsData
    {

        public Cyclist Cyclist;
        public List<CyclistActionType> Actions;

        public CyclistActionsData(Cyclist _cyclist, List<CyclistActionType> _actions)
        {
            Cyclist = _cyclist;

            Actions = _actions;
        }

        public CyclistType Type { get { return Cyclist.Data.StaticData.Type; } }

        public CyclistActionType CurrentAction { get { return Cyclist.State.GetActionType(); } }

    }
}
