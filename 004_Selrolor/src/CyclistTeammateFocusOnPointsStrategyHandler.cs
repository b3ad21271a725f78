using UnityEngine;

/// <summary>
/// Teammate of a leader who hunts sprint or mountain points: in the leader's group he shares the effort; when the
/// leader went ahead he only matches the pace (no chase of his own leader), when the leader fell behind he waits for him.
/// </summary>
public class CyclistTeammateFocusOnPointsStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateFocusOnPointsStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi,
                        Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader)
    {

    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        if (leader == null || leader.Group == cyclist.Group || cyclist.Finished || cyclist.IsInTeamAction() ||
            (cyclist.IsPlayerCyclist && !GameplayController.Instance.AutoplayOn))
        {
            base.RevalidateAction(actionFinished);
            return;
        }

        CyclistActionType action = leader.Position.x > cyclist.Position.x
            ? CyclistActionType.GROUP_MATCH_PACE
            : CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
        if (cyclist.State.GetActionType() != action)
        {
            CyclistState.MakeAction(cyclist, action);
        }
    }
}
