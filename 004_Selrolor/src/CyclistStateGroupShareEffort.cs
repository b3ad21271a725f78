/*
 * Keeps the cyclists of one non-peloton group that share this action riding as a rotating pace
 * line. The rider at position 0 pedals with the player-set intensity, while the rest put in no
 * force and steer their wanted velocity to hold a slot behind it. The leader's state rebuilds the
 * order and pushes the same list, leader and positions to every member's state; the other members
 * only rebuild when their leader drops out. The order is refreshed every second, and when the
 * exchange timer runs out the last rider moves to the front. The state fails when the group
 * becomes the peloton or energy runs out, or, for non-player cyclists, when the nearest gate comes
 * within a set distance.
 */
using System.Collections.Generic;
using System.Linq;
using Selrolor.BelviniaServices.Data;
using UnityEngine;

public class CyclistStateGroupShareEffort : CyclistState
{
    private const float DEFAULT_EXCHANGE_TIME = 3f;
    private const float UPDATE_TIME = 1f;

    /// <summary>
    /// Static, so each constructor call overwrites it, and the gate distance below, for all
    /// instances.
    /// </summary>
    private static float mapTileWidthCache;

    private static float distanceFromGateNotAllowedToCollaborate;

    /// <summary>
    /// Ordered by PositionInGroup; after a group update, every member's state holds this same list
    /// instance.
    /// </summary>
    private List<Cyclist> exchangingGroupmates = new List<Cyclist>();
    private float exchangeTimer;

    private float updateTimer;

    private Cyclist leadingCyclist;

    protected float defaultForceFactor;

    private Gate closestGate;

    public CyclistStateGroupShareEffort(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SHARE_EFFORT;
        defaultForceFactor = 0.5f;
        forceFactor = defaultForceFactor;
        wantedVelocityNotDependantOnSlopes = true;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        distanceFromGateNotAllowedToCollaborate =
            GameplayController.Instance.Map.GetTileDistance(
                Singleton<GameDataManager>.Instance.HowManyTilesBeforeGateOpponentsCantCollaborate);

        // The list is still empty here, so the timer starts at DEFAULT_EXCHANGE_TIME.
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;

        SetSharingEffortGroupmates();

        // The gate kept is the nearest one ahead at construction; it is not recomputed while the
        // state runs.
        var list =
            GameplayController.Instance.Map.Gates.FindAll(g => g.Position.x > cyclist.Position.x)
                .OrderBy(g => g.Position.x).ToList();
        if (list != null && list.Count > 0)
            if (list[0].Position.x > cyclist.Position.x)
                closestGate = list[0];
    }

    /// <summary>
    /// 0 is the rider at the front; higher values sit further back in the rotation.
    /// </summary>
    public int PositionInGroup { get; private set; }

    public override void OnEnterState()
    {
        cyclist.PlayerDefinedActionIntensity = defaultForceFactor;

        // Rebuilds with reset, so every member of the line restarts its timers whenever a rider
        // enters.
        UpdateSharingEffortGroupmates(true);

        cyclist.TargetLane = 8;
    }

    public override void UpdateState()
    {
        var deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (PositionInGroup == 0)
        {
            forceFactor = cyclist.PlayerDefinedActionIntensity;
            cyclist.TargetLane = 7;
        }
        else if (leadingCyclist != null)
        {
            forceFactor = 0f;

            int cyclistPositioninOneLine;
            // Riders past the first half go on lane 6 and count their slot from the back. For 5
            // riders, Count/2 is 2 and the ceiling of 2.5 is 3. Position 3 gets |0-2| = 2 slots
            // and position 4 gets |1-2| = 1 slot, while positions 1 and 2 stay on lane 8 at slots
            // 1 and 2.
            if (PositionInGroup > exchangingGroupmates.Count / 2)
            {
                cyclistPositioninOneLine =
                    Mathf.Abs(PositionInGroup % Mathf.CeilToInt(exchangingGroupmates.Count / 2f) -
                              exchangingGroupmates.Count / 2);
                cyclist.TargetLane = 6;
            }
            else
            {
                cyclistPositioninOneLine = PositionInGroup;
                cyclist.TargetLane = 8;
            }

            // Each slot is 1.45 tile widths behind the leader. Being 1 tile short of the slot at
            // deltaTime 0.02 gives 1 + 5*0.02 = 1.1. The multiplier is held between 0.8 and 1.1 of
            // the leader's forward velocity.
            var wantedPosX = leadingCyclist.Position.x - mapTileWidthCache * 1.45f * cyclistPositioninOneLine;
            var posxDiff = wantedPosX - cyclist.Position.x;
            var wantedVeloMultiplier = posxDiff / mapTileWidthCache * 5f * deltaTime + 1f;
            wantedVeloMultiplier = wantedVeloMultiplier < 0.8f ? 0.8f :
                wantedVeloMultiplier > 1.1f ? 1.1f : wantedVeloMultiplier;
            wantedVelocity = leadingCyclist.ForwardVelocity * wantedVeloMultiplier;
        }

        // If the leader is gone or has changed action, this rider takes the front and rebuilds and
        // resets the whole line, so the rotation keeps a driver.
        if (leadingCyclist == null || leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
        {
            PositionInGroup = 0;
            leadingCyclist = cyclist;
            UpdateSharingEffortGroupmates(true);
            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }


        // Only the leader counts down, so one state decides for the whole group when to refresh
        // and when to rotate.
        if (PositionInGroup == 0 || leadingCyclist == cyclist)
        {
            updateTimer -= deltaTime;
            exchangeTimer -= deltaTime;
            if (updateTimer <= 0f || exchangeTimer <= 0)
            {
                var toExchange = false;
                if (exchangeTimer <= 0)
                {
                    exchangeTimer = GetExchangeTime();
                    toExchange = true;
                }

                updateTimer = UPDATE_TIME;
                UpdateSharingEffortGroupmates(false, toExchange);
            }
        }

        base.UpdateState();
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = -1;
        base.OnExitState();
    }

    public override bool IsPossible()
    {
        if (cyclist.Group.Type != GroupType.PELOTON && leadingCyclist != null &&
            cyclist.EnoughEnergyForAction(action) &&
            (cyclist.IsPlayerCyclist || closestGate == null ||
             closestGate.Position.x > cyclist.Position.x + distanceFromGateNotAllowedToCollaborate))
            return true;

        return false;
    }

    protected override bool IsFailed()
    {
        if (cyclist.Group.Type == GroupType.PELOTON)
            return true;

        if (leadingCyclist == null || leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT ||
            !cyclist.EnoughEnergyForAction(action) ||
            !cyclist.IsPlayerCyclist && closestGate != null &&
            closestGate.Position.x < cyclist.Position.x + distanceFromGateNotAllowedToCollaborate)
            return true;
        
        return false;
    }

    protected override bool IsCompleted()
    {
        // Never completes; the state ends only through IsFailed.
        return false;
    }

    /// <summary>
    /// Collects the groupmates currently in this action, sorted by their positions. A cyclist
    /// missing from that list is appended at the back with fresh timers. A non-positive own
    /// position makes this cyclist its own leader.
    /// </summary>
    private void SetSharingEffortGroupmates(bool toExchange = false)
    {
        exchangingGroupmates =
            cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT);

        if (exchangingGroupmates != null && exchangingGroupmates.Count > 0)
        {
            exchangingGroupmates = exchangingGroupmates.OrderBy(c => (c.State as CyclistStateGroupShareEffort)
                .PositionInGroup).ToList();

            if (toExchange)
            {
                // Rotation: the last rider in the line becomes the new leader at index 0.
                var last = exchangingGroupmates[exchangingGroupmates.Count - 1];
                exchangingGroupmates.Remove(last);
                exchangingGroupmates.Insert(0, last);
            }
        }

        leadingCyclist = exchangingGroupmates != null && exchangingGroupmates.Count > 0
            ? exchangingGroupmates[0] : null;

        if (!exchangingGroupmates.Contains(cyclist))
        {
            exchangingGroupmates.Add(cyclist);
            PositionInGroup = exchangingGroupmates.Count - 1;
            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }

        if (PositionInGroup <= 0)
            leadingCyclist = cyclist;
    }

    /// <summary>
    /// Gives each member its index as its position and hands it this list and leader; with reset,
    /// every member's timers restart.
    /// </summary>
    private void UpdateSharingEffortGroupmates(bool reset = false, bool toExchange = false)
    {
        SetSharingEffortGroupmates(toExchange);

        for (var i = 0; i < exchangingGroupmates.Count; i++)
        {
            var groupState = exchangingGroupmates[i].State as CyclistStateGroupShareEffort;
            groupState.UpdateGroupPosition(i);

            if (reset)
                groupState.ResetExchangeTimer();

            groupState.UpdateSharingEffortGroupmates(exchangingGroupmates, leadingCyclist);
        }
    }

    private void UpdateSharingEffortGroupmates(List<Cyclist> _groupmates, Cyclist _leadingCyclist)
    {
        exchangingGroupmates = _groupmates;
        leadingCyclist = _leadingCyclist;
    }

    public void UpdateGroupPosition(int _positionInGroup)
    {
        PositionInGroup = _positionInGroup;
    }

    public void ResetExchangeTimer()
    {
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;
    }


    /// <summary>
    /// 5 / Count is integer division. 1 rider gives 8, 2 riders give 5, 3 to 5 riders give 4, and 6
    /// or more give 3, all counted in fast-forward-scaled seconds.
    /// </summary>
    public float GetExchangeTime()
    {
        if (exchangingGroupmates.Count > 0) return DEFAULT_EXCHANGE_TIME + 5 / exchangingGroupmates.Count;

        return DEFAULT_EXCHANGE_TIME;
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1) return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }

    /// <summary>
    /// True when no member other than this one and ignoreCyclist has a higher PositionInGroup, that
    /// is, this rider is last in the line. The slipstream state passes its own cyclist as
    /// ignoreCyclist, so a rider may take the wheel of the last rider in a pace line.
    /// </summary>
    public bool IsLast(Cyclist ignoreCyclist)
    {
        for (var i = 0; i < exchangingGroupmates.Count; i++)
            if (exchangingGroupmates[i] != cyclist && exchangingGroupmates[i] != ignoreCyclist &&
                exchangingGroupmates[i].State is CyclistStateGroupShareEffort && (exchangingGroupmates[i].State as CyclistStateGroupShareEffort)
                    .PositionInGroup > PositionInGroup)
                return false;
        return true;
    }
}
