/*
 * Sends a cyclist after one target rider, chosen once in the constructor: the furthest up the road
 * among riders that are offensive or ride in a group starting ahead of its own. Force follows the
 * player-set intensity, which is seeded to 0.7 on entry. The attempt completes on drawing level
 * with the target. It fails with no target or no energy, when the time limit runs out, or, if it
 * began in the peloton, when the cyclist drops behind the peloton's front minus the splitting gap.
 * Success and failure both fall back to sharing the effort.
 */
using System.Linq;
using UnityEngine;

public class CyclistStateOffensiveFollowEscape : CyclistState
{
    public const float FOLLOW_ESCAPE_MAX_TIME = 30.0000017f;

    private Cyclist targetCyclist;

    private float mapTileWidthCache;

    private float defaultForceFactor;
    
    /// <summary>
    /// Counts down from FOLLOW_ESCAPE_MAX_TIME in fast-forward-scaled seconds; reaching zero fails
    /// the state.
    /// </summary>
    private float timer;

    /// <summary>
    /// Fixed at construction. A start in the peloton adds the rule that the cyclist must stay past
    /// the peloton's front minus the splitting gap.
    /// </summary>
    private bool actionStartedInPeloton;

    public CyclistStateOffensiveFollowEscape(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
        defaultForceFactor = 0.7f;
        forceFactor = defaultForceFactor;
        actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

        targetCyclist = FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);

        timer = FOLLOW_ESCAPE_MAX_TIME;
    }

    public override void OnEnterState()
    {
        cyclist.PlayerDefinedActionIntensity = defaultForceFactor;
    }

    public override void UpdateState()
    {
        timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        // Read every frame, so a change the player makes to the intensity applies at once.
        forceFactor = cyclist.PlayerDefinedActionIntensity;

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return targetCyclist != null && cyclist.EnoughEnergyForAction(action) && (!actionStartedInPeloton ||
                    actionStartedInPeloton && cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining -
                     Globals.GROUPS_SPLITTING_GAP);
    }

    protected override bool IsFailed()
    {
        return targetCyclist == null || !cyclist.EnoughEnergyForAction(action) || timer <= 0f || actionStartedInPeloton
            && cyclist.Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP;
    }

    protected override bool IsCompleted()
    {
        return targetCyclist.Position.x <= cyclist.Position.x;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public static Cyclist FindFollowEscapeTargetCyclist(Cyclist cyclist, float mapTileWidthCache)
    {
        // Only riders more than 2 tile widths ahead count. Sorting by x in descending order puts
        // the furthest one first, so the target is the leading candidate, not the nearest.
        var cyclistsAhead = GameplayController.Instance.Cyclists.FindAll(c => c.Position.x >
                                                        cyclist.Position.x + mapTileWidthCache * 2f && (c.IsOffensive() || c.Group != cyclist.Group &&
                                                        c.Group.GroupBegining > cyclist.Group.GroupBegining)).OrderByDescending(c => c.Position.x).ToList();
        if (cyclistsAhead.Count > 0)
        {
            var target = cyclistsAhead[0];
            var distanceToTarget = target.Position.x - cyclist.Position.x;
            if (distanceToTarget > 0f)
                return target;
            Helpers.AssertError(false, "CyclistStateOffensiveFollowEscape::FindFollowEscapeTargetCyclist distance to target cyclist is wrong: " + distanceToTarget);
        }

        return null;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
