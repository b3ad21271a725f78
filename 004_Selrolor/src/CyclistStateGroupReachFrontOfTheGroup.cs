/*
 * Moves a cyclist toward the front of the peloton. It matches the group's speed, scaled by how far
 * the rider is from a slot just behind the group front; the slot comes from the rider's index
 * among the group's riders in this same action, refreshed every half second. Unlike match-pace, it
 * ignores teammates. It never completes; it fails when the group stops being a peloton or energy
 * runs short, falling back to `GroupShareEffort`.
 */
using UnityEngine;

/// <summary>
/// Cyclist state for trying to reach the group front.
/// </summary>
public class CyclistStateGroupReachFrontOfTheGroup : CyclistState
{
    private float mapTileWidthCache;
    private float updatePositionInGroupIndexTimer;
    private int positionInGroup;
    private bool reached;

    public CyclistStateGroupReachFrontOfTheGroup(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_REACH_FRONT;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        forceFactor = 0;
        wantedVelocityNotDependantOnSlopes = false;
    }

    public override void UpdateState()
    {
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        // Make optimization
        updatePositionInGroupIndexTimer -= dt;
        if(updatePositionInGroupIndexTimer <= 0f) {
            // The slot index is refreshed twice as often as in match-pace, and the timer starts at
            // 0, so the first update computes it.
            updatePositionInGroupIndexTimer = 0.5f;
            positionInGroup = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_REACH_FRONT).IndexOf(cyclist);           
        }

        float targetPosition = cyclist.Group.GroupBegining - positionInGroup * mapTileWidthCache * 1.45f * 0.14f;
        float dx = targetPosition - cyclist.Position.x;
        // Following is for bit shipts in the group, don't pay attention to this
        float mod = (dx / mapTileWidthCache) * 5f * dt + 1f;
        // The multiplier is clamped to 0.8..1.2, so the rider moves at most 20% faster or slower
        // than the group while closing on the slot.
        mod = mod < 0.8f ? 0.8f : (mod > 1.2f ? 1.2f : mod);
        wantedVelocity = cyclist.Group.Velocity * mod;
        reached = Mathf.Abs(dx) < mapTileWidthCache * 2;

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return cyclist.Group.Type == GroupType.PELOTON && cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return cyclist.Group.Type != GroupType.PELOTON || !cyclist.EnoughEnergyForAction(action);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
