/*
 * Makes a cyclist in a non-peloton group ride on another rider's wheel: it puts in no force of its
 * own and takes its wanted velocity and lane from the followed rider. The followed rider is picked
 * in the constructor and picked again every 1.5 scaled seconds, with the current one preferred.
 * The state never completes. It fails when the followed rider is lost or drifts 15 tile widths
 * away, when either rider lacks the needed energy, or when a non-player cyclist nears the closest
 * gate ahead. Its fallback state is sharing the effort.
 */
using System.Linq;
using UnityEngine;

public class CyclistStateGroupSlipstream : CyclistState
{
    protected Cyclist slipstreamedCyclist;

    private static float mapTileWidthCache;

    private static float distanceFromGateNotAllowedToCollaborate;

    private const float updateTime = 1.5f;
    /// <summary>
    /// Counts down scaled time; on expiry the period is added back, so leftover time carries over
    /// to the next period.
    /// </summary>
    private float updateTimer = updateTime;

    private Gate closestGate;

    public CyclistStateGroupSlipstream(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SLIPSTREAM;
        wantedVelocityNotDependantOnSlopes = false;
        forceFactor = 0f;

        slipstreamedCyclist = FindCyclistToWheelSuck();

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        distanceFromGateNotAllowedToCollaborate =
            GameplayController.Instance.Map.GetTileDistance(
                Singleton<GameDataManager>.Instance.HowManyTilesBeforeGateOpponentsCantCollaborate);

        var list =
            GameplayController.Instance.Map.Gates.FindAll(g => g.Position.x > cyclist.Position.x)
                .OrderBy(g => g.Position.x).ToList();
        if (list != null && list.Count > 0)
            if (list[0].Position.x > cyclist.Position.x)
                closestGate = list[0];
    }

    public override void UpdateState()
    {
        var deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (slipstreamedCyclist != null)
        {
            updateTimer -= deltaTime;
            if (updateTimer <= 0f)
            {
                updateTimer += updateTime;
                // Passing the current target as preferred keeps it, as long as it still passes the
                // filters in FindCyclistToWheelSuck.
                slipstreamedCyclist = FindCyclistToWheelSuck(slipstreamedCyclist);
            }

            if (slipstreamedCyclist != null)
            {
                // Uses the same follow rule as the pace line, but with a single slot of 1.45 tile
                // widths. The clamp is wider, 0.3 to 1.2 of the target's forward velocity, so the
                // rider can fall back or close up faster.
                var wantedPosX = slipstreamedCyclist.Position.x - mapTileWidthCache * 1.45f;
                var posxDiff = wantedPosX - cyclist.Position.x;
                var wantedVeloMultiplier = posxDiff / mapTileWidthCache * 5f * deltaTime + 1f;
                wantedVeloMultiplier = wantedVeloMultiplier < 0.3f ? 0.3f :
                    wantedVeloMultiplier > 1.2f ? 1.2f : wantedVeloMultiplier;
                wantedVelocity = slipstreamedCyclist.ForwardVelocity * wantedVeloMultiplier;
                cyclist.TargetLane = slipstreamedCyclist.RoadLane;
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        // The followed rider must also still have enough energy for sharing the effort, not only
        // for slipstreaming.
        if (slipstreamedCyclist != null)
            if (Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 15f &&
                cyclist.EnoughEnergyForAction(action) &&
                slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT) &&
                (cyclist.IsPlayerCyclist || closestGate == null ||
                 closestGate.Position.x > cyclist.Position.x + distanceFromGateNotAllowedToCollaborate))
                return true;
        return false;
    }

    protected override bool IsFailed()
    {
        if (slipstreamedCyclist == null || Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) >=
            mapTileWidthCache * 15f || !cyclist.EnoughEnergyForAction(action) ||
            !slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT) ||
            !cyclist.IsPlayerCyclist && closestGate != null && closestGate.Position.x <
            cyclist.Position.x + distanceFromGateNotAllowedToCollaborate)
            return true;
        return false;
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    protected override CyclistState GetFallbackState()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = -1;
    }

    /// <summary>
    /// Returns null in the peloton or when no candidate passes. Candidates exclude this cyclist and
    /// any rider in one of the three sprint-train roles.
    /// </summary>
    protected virtual Cyclist FindCyclistToWheelSuck(Cyclist preferedCyclist = null)
    {
        if (cyclist.Group.Type != GroupType.PELOTON)
        {
            var groupCyclists = cyclist.Group.Cyclists.FindAll(c => c != cyclist && c.State.GetActionType() !=
                                CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER &&
                                                                    c.State.GetActionType() !=
                                                                    CyclistActionType
                                                                        .SPRINTING_ATTACK_WITH_TRAIN_HELPER &&
                                                                    c.State.GetActionType() !=
                                                                    CyclistActionType
                                                                        .SPRINTING_SPRINT_FOR_SOMEONE);
            if (groupCyclists != null && groupCyclists.Count > 0)
            {
                // The sort key stacks penalties: 100000 for not being the preferred rider, 50000
                // for a rider who is itself slipstreaming, and 10000 for another team. To this it
                // adds the x distance from a point 1.3 tile widths ahead. A teammate sharing the
                // effort 2 units from that point scores about 100002, and a rival sharing the
                // effort 0.5 away scores about 110000.5, so the teammate is tried first.
                groupCyclists = groupCyclists.OrderBy(c => (c == preferedCyclist ? 0 : 100000) + (c.State.
                    GetActionType() != CyclistActionType.GROUP_SLIPSTREAM ? 0 : 50000) + ((c.Team ==
                    cyclist.Team ? 0 : 10000) + Mathf.Abs(c.Position.x - (cyclist.Position.x +
                     mapTileWidthCache * 1.3f)))).ToList();

                // By their actions, the first list holds the slipstreaming riders and the second
                // holds the riders sharing the effort.
                var cyclistsGoingToGroupEffort =
                    cyclist.Group.Cyclists.FindAll(
                        c => c.State.GetActionType() == CyclistActionType.GROUP_SLIPSTREAM);
                var cyclistsGoingToCreateTrain =
                    cyclist.Group.Cyclists.FindAll(
                        c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT);

                for (var i = 0; i < groupCyclists.Count; i++)
                {
                    var isFine = true;

                    // A rider in a pace line is acceptable only if IsLast reports it last in that
                    // line, not counting this cyclist.
                    for (var j = 0; j < cyclistsGoingToCreateTrain.Count; j++)
                    {
                        isFine = isFine && (groupCyclists[i] != cyclistsGoingToCreateTrain[j] ||
                                            (cyclistsGoingToCreateTrain[j].State as CyclistStateGroupShareEffort)
                                            .IsLast(cyclist));
                        if (!isFine)
                            break;
                    }

                    if (!isFine) continue;

                    // Skips a rider that another slipstreaming cyclist already follows, so no two
                    // slipstreamers take the same wheel.
                    for (var j = 0; j < cyclistsGoingToGroupEffort.Count; j++)
                        if (cyclistsGoingToGroupEffort[j] != cyclist)
                        {
                            isFine = isFine && groupCyclists[i] != (cyclistsGoingToGroupEffort[j].State as
                                         CyclistStateGroupSlipstream).GetSlipstreamedCyclist();
                            if (!isFine)
                                break;
                        }

                    // The first candidate in sort order that passes both checks is returned.
                    if (isFine)
                        return groupCyclists[i];
                }
            }
        }

        return null;
    }

    public Cyclist GetSlipstreamedCyclist()
    {
        return slipstreamedCyclist;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
