/*
 * Holds a cyclist inside the peloton at the group's speed. It nudges the rider toward a slot
 * behind the group front, based on its index among the group's riders in this same action. A
 * player cyclist also checks, once a second, which teammate in the same action rides furthest
 * ahead. Behind that teammate by three tiles or more, it pushes with extra force; within three
 * tiles, it follows the group slot; ahead of it, it eases back. The state never completes. It
 * fails when the group stops being a peloton or energy runs short, and then falls back to
 * `GroupShareEffort`.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateGroupMatchPace : CyclistState
{
    private const float UPDATE_TARGET_CYCLIST_TIME = 1f;
    private float mapTileWidthCache;
    /// <summary>
    /// Both timers start at 0, so the first update computes the slot index and the target cyclist
    /// at once.
    /// </summary>
    private float updatePositionInGroupIndexTimer;
    private float updateTargetCyclistTimer;
    private Cyclist targetCyclist;
    private int positionInGroup;

    public CyclistStateGroupMatchPace(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_MATCH_PACE;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        forceFactor = 0;
        wantedVelocityNotDependantOnSlopes = false;
    }

    public override void UpdateState()
    {
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        updateTargetCyclistTimer -= dt;
        if(updateTargetCyclistTimer <= 0f) {
            updateTargetCyclistTimer = UPDATE_TARGET_CYCLIST_TIME;
            targetCyclist = FindTargetCyclist();
        }

        bool paceUpdate = true;
        forceFactor = 0;
        // Only player cyclists follow a teammate; others always use the group slot below.
        if(cyclist.IsPlayerCyclist && targetCyclist != null) {
            if(targetCyclist.Position.x < cyclist.Position.x) {
                // Ahead of the target, the rider aims for 90% of the target's speed with no extra
                // force and skips the group-slot step. Because `FindTargetCyclist` drops targets
                // behind this rider, this happens only when the target falls behind between the
                // one-second refreshes.
                wantedVelocity = targetCyclist.ForwardVelocity * 0.9f;
                forceFactor = 0f;
                paceUpdate = false;
            } else if(targetCyclist.Position.x - cyclist.Position.x < mapTileWidthCache * 3f) {
                forceFactor = 0f;
                paceUpdate = true;
            } else {
                float dx = targetCyclist.Position.x - cyclist.Position.x;
                // The force grows by 0.25 per tile of gap and is clamped to 0.1..0.5. For example,
                // a 4-tile gap gives 1.0, which becomes 0.5.
                forceFactor = (dx / mapTileWidthCache) * 0.25f;
                forceFactor = forceFactor > 0.1f ? (forceFactor < 0.5f ? forceFactor : 0.5f) : 0.1f;
                paceUpdate = false;
            }
        }

        if(paceUpdate) {
            updatePositionInGroupIndexTimer -= dt;
            // Make optimization
            if(updatePositionInGroupIndexTimer <= 0f) {
                updatePositionInGroupIndexTimer = 2f;
                // The slot index is recomputed every 2 seconds from the group's riders in this
                // action. While this state is the rider's current one, the rider is found in that
                // list.
                positionInGroup = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE).IndexOf(cyclist);
            }

            // Each slot lies 1.45 × 0.14 (about 0.2) tile widths behind the group front, so index
            // 3 aims about 0.61 tiles behind it.
            float targetPosition = cyclist.Group.GroupBegining - positionInGroup * mapTileWidthCache * 1.45f * 0.14f;
            float dx = targetPosition - cyclist.Position.x;
            // Following is for bit shipts in the group, don't pay attention to this
            float mod = (dx / mapTileWidthCache) * 5f * dt + 1f;
            mod = mod < 0.8f ? 0.8f : (mod > 1.2f ? 1.2f : mod);
            wantedVelocity = cyclist.Group.Velocity * mod;
        }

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

    /// <summary>
    /// Finds the target cyclist.
    /// </summary>
    private Cyclist FindTargetCyclist()
    {
        // Candidates are teammates in the same group and this action, excluding the rider itself.
        // The one with the largest x is picked.
        List<Cyclist> cyclists = cyclist.Team.Cyclists.FindAll(c => c.Group == cyclist.Group && c.State.GetActionType() == CyclistActionType.GROUP_MATCH_PACE && c != cyclist);
        // Returns null when there are no such teammates.
        if(cyclists.Count > 0) {
            Cyclist targetCyclist = cyclists.OrderByDescending(c => c.Position.x).ToList()[0];
            // If cyclist is behing this cyclist, don't set this cyclist as target cyclist so you don't go for other cyclists in PACE action
            if(targetCyclist.Position.x < cyclist.Position.x) {
                return null;
            }
            return targetCyclist;
        }
        return null;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
