/*
 * Re-chooses the action of an AI teammate whose team is trying to win by an escape, based on where
 * the team's strategy executor is and what it is doing. RevalidateAction leaves a few helper and
 * sprint-train actions running. Otherwise it picks one of five actions from the executor's group,
 * position and action, and from this teammate's teammateIndex. Each action is started through
 * CyclistState.MakeAction only when it differs from the current one, so repeated calls keep the
 * running action in place.
 */
using UnityEngine;

public class CyclistTeammateWinByEscapeStrategyHandler : CyclistTeammateStrategyHandler
{
    /// <summary>
    /// Rank of this teammate; only values of 2 or less are sent after an escape that has left their
    /// group.
    /// </summary>
    private int teammateIndex;

    public CyclistTeammateWinByEscapeStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi,
                        Cyclist rival, Cyclist _leader, int teammateIndex)
        : base(cyclist, objective, poi, rival, _leader)
    {
        this.teammateIndex = teammateIndex;
    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        // Player-controlled cyclists keep their chosen action unless autoplay is on.
        if (cyclist.IsPlayerCyclist == true && GameplayController.Instance.AutoplayOn == false)
        {
            return;
        }

        bool skipRevalidation = false;
        // While the cyclist is in one of these four actions, no new action is picked.
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                skipRevalidation = true;
                break;
        }

        if (skipRevalidation == false)
        {
            // The executor is in this cyclist's group, that group is not the peloton, and the
            // executor is attacking or giving everything, so the teammate stops helping and only
            // tries to finish.
            if (cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group == cyclist.Group &&
                cyclist.Group.Type != GroupType.PELOTON && cyclist.Team.StrategyExecutor != null &&
                (cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE ||
                    cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE))
            {
                if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
                }
            }
            else if (cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group != cyclist.Group)
            {
                // The executor's x is less than this cyclist's, so the teammate waits for the
                // group that holds it.
                if (cyclist.Team.StrategyExecutor.Position.x < cyclist.Position.x)
                {
                    if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                    {
                        CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                    }
                }
                else if (teammateIndex <= 2)
                {
                    // Reached only with teammateIndex of 2 or less; a teammate with index 3, for
                    // example, falls through to GROUP_MATCH_PACE instead.
                    if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
                    {
                        CyclistState.MakeAction(cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE);
                    }
                }
                else if (cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_MATCH_PACE);
                }
            }
            else
            {
                // Also reached when the team has no strategy executor, or when the executor shares
                // this group without attacking or with it in the peloton.
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_SHARE_EFFORT);
                }
            }
        }
    }
}
