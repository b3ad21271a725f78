using UnityEngine;

/// <summary>
/// Strategy of a cyclist who rides for the team's strategy executor (the leader): he keeps to the group and its
/// shared effort unless a team action of the leader takes him along. Also the plain strategy of a cyclist of a
/// team without objective.
/// </summary>
public class CyclistTeammateStrategyHandler : CyclistStrategyHandler
{
    private const float REVALIDATING_TIME = 1f;

    protected Cyclist leader;
    private float revalidatingTimer;

    public CyclistTeammateStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival)
    {
        IsStrategyExecutor = false;
        leader = _leader;
        revalidatingTimer = REVALIDATING_TIME;
    }

    public override void Update()
    {
        revalidatingTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (revalidatingTimer <= 0)
        {
            revalidatingTimer = REVALIDATING_TIME;
            RevalidateAction(false);
        }
    }

    public override bool ActionFinished(CyclistActionType action)
    {
        CyclistState state = cyclist.State;
        RevalidateAction(true);
        return cyclist.State != state;
    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        if (cyclist.Finished || (cyclist.IsPlayerCyclist && !GameplayController.Instance.AutoplayOn) || cyclist.IsInTeamAction())
        {
            return;
        }

        if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT && CyclistState.IsPossible(cyclist, CyclistActionType.GROUP_SHARE_EFFORT))
        {
            CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_SHARE_EFFORT);
        }
    }
}
