/*
 * Moves a cyclist toward whichever rider the game camera follows. While behind that rider, it
 * pushes with force factor 0.6; once level or ahead, it stops pushing and aims for half the
 * peloton's velocity. It is possible only more than 3 tile widths from that rider. It completes
 * within 3 tile widths or when this cyclist is the followed one, fails when energy runs out, and
 * falls back to sharing the effort.
 */
using UnityEngine;

public class CyclistStateGroupTryToGoToLeader : CyclistState
{
    private const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;

    protected float defaultForceFactor;

    private float mapTileWidthCache;

    public CyclistStateGroupTryToGoToLeader(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;
        defaultForceFactor = 0.6f;
        forceFactor = defaultForceFactor;
        wantedVelocityNotDependantOnSlopes = true;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
    }

    public override void UpdateState()
    {
        var deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        var leadingCyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;


        if (leadingCyclist != null)
        {
            if (cyclist.Position.x < leadingCyclist.Position.x)
                forceFactor = defaultForceFactor;
            else
            {
                forceFactor = 0f;
                wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        // At exactly 3 tile widths apart, the state is neither possible nor completed.
        if (GameplayController.Instance.GameCamera.CameraFollowedCyclist != cyclist &&
            Mathf.Abs(GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x -
                      cyclist.Position.x) > mapTileWidthCache * 3f && cyclist.EnoughEnergyForAction(action))
            return true;
        return false;
    }

    protected override bool IsFailed()
    {
        return !cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsCompleted()
    {
        return GameplayController.Instance.GameCamera.CameraFollowedCyclist == cyclist || Mathf.Abs(
                   GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x -
                   cyclist.Position.x) < mapTileWidthCache * 3f;
    }

    protected override CyclistState GetFallbackState()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1) return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
