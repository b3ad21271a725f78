/*
 * Runs a rotating paceline among the cyclists of one group that are all in this action. One rider
 * leads at the player-set intensity, and the rest hold slots behind it at the leader's speed. Only
 * the current leader's state advances the timers. Every second it rebuilds the member list, and
 * every five seconds it moves the rearmost rider to the front. Then it pushes each member's line
 * position, plus the shared list and leader reference, into every member's state. The state fails
 * when the leader leaves the paceline, energy runs short, or one member or fewer remains; it never
 * completes on its own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateGroupMakeAPaceline : CyclistState
{
    /// <summary>
    /// Seconds between rotations; `GetExchangeTime` returns this value.
    /// </summary>
    private const float DEFAULT_EXCHANGE_TIME = 5;
    /// <summary>
    /// Seconds between membership refreshes run by the leader.
    /// </summary>
    private const float UPDATE_TIME = 1f;

    /// <summary>
    /// 0 marks the leader, and higher numbers sit further back. The leader's
    /// `UpdatePaceliningTeammates` sets this from each member's index in the ordered list.
    /// </summary>
    public int PositionInLine { get; private set; }
    private float mapTileWidthCache;
    private float exchangeTimer;
    private float updateTimer;
    /// <summary>
    /// Ordered member list. After the leader's update, every member's state refers to the same
    /// `List` instance.
    /// </summary>
    private List<Cyclist> exchangingTeammates = new List<Cyclist>();
    /// <summary>
    /// The rider whose position and speed the others follow. Members with a non-zero position steer
    /// only while this is set.
    /// </summary>
    private Cyclist leadingCyclist;

    protected float defaultForceFactor;

    public CyclistStateGroupMakeAPaceline(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_MAKE_A_PACELINE;
        defaultForceFactor = 0.6f;
        forceFactor = defaultForceFactor;
        // The slope flag is turned off, so `NeededForce` compares the leader-derived target with
        // the current speed directly.
        wantedVelocityNotDependantOnSlopes = true;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;

        // Only reads the group here, without pushing anything to other members. The other members'
        // states are updated in `OnEnterState`.
        SetPaceliningTeammates(false);
    }

    public override void OnEnterState()
    {
        // Sets the rider's intensity to the 0.6 default, which the leader then uses as its
        // `forceFactor`.
        cyclist.PlayerDefinedActionIntensity = defaultForceFactor;
        // Each member's `State` is cast to this type, so this runs once `cyclist.State` is this
        // instance. Otherwise the rider itself would have no paceline state to update.
        UpdatePaceliningTeammates(true);
        cyclist.TargetLane = 8;
    }

    public override void UpdateState()
    {
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        // The leader rides in lane 7 and pushes at the player's intensity. Followers set
        // `forceFactor` to 0 and steer only through `wantedVelocity`.
        if(PositionInLine == 0) {
            forceFactor = cyclist.PlayerDefinedActionIntensity;
            cyclist.TargetLane = 7;
        } else {
            if(leadingCyclist != null) {
                forceFactor = 0;
                int groupPosition = PositionInLine;
                // Riders in the rear half of the line move to lane 6 and get slot numbers counted
                // back toward the leader. With 5 members (half = 2, rounded-up half = 3), position
                // 3 maps to slot |0 - 2| = 2 and position 4 to |1 - 2| = 1, while positions 1 and
                // 2 keep slots 1 and 2 in lane 8.
                if(PositionInLine > exchangingTeammates.Count / 2) {
                    groupPosition = Mathf.Abs(PositionInLine % Mathf.CeilToInt((float)exchangingTeammates.Count / 2) - exchangingTeammates.Count / 2);
                    cyclist.TargetLane = 6;
                } else {
                    groupPosition = PositionInLine;
                    cyclist.TargetLane = 8;
                }
                // Each slot is 1.45 tile widths behind the leader's x.
                float targetPosition = leadingCyclist.Position.x - mapTileWidthCache * 1.45f * groupPosition;
                float dx = targetPosition - cyclist.Position.x;
                // Speed multiplier that closes the gap: 1 tile behind target with dt = 0.02 gives
                // 1 + 1·5·0.02 = 1.1. The result is clamped to 0.8..1.1 of the leader's speed.
                float mod = (dx / mapTileWidthCache) * 5f * dt + 1f;
                mod = mod < 0.8f ? 0.8f : (mod > 1.1f ? 1.1f : mod);
                wantedVelocity = leadingCyclist.ForwardVelocity * mod;
            }
        }

        // If there is no leader, or the leader has left this action, this rider takes over at
        // position 0 and rebuilds the line with fresh timers for everyone. Because this runs
        // before `base.UpdateState`, the line is re-formed before `IsFailed` checks the leader.
        if(leadingCyclist == null || leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_MAKE_A_PACELINE) {
            PositionInLine = 0;
            leadingCyclist = cyclist;

            UpdatePaceliningTeammates(true);

            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }

        // Only the leader's state counts the timers down, so each refresh and rotation happens
        // once per line rather than once per member.
        if(PositionInLine == 0 || leadingCyclist == cyclist) {
            updateTimer -= dt;
            exchangeTimer -= dt;
            if(updateTimer <= 0f || exchangeTimer <= 0f) {
                bool toExchange = false;
                // A rotation also resets the exchange timer. The one-second refresh timer is reset
                // on every refresh.
                if(exchangeTimer <= 0f) {
                    exchangeTimer = GetExchangeTime();
                    toExchange = true;
                }
                updateTimer = UPDATE_TIME;
                UpdatePaceliningTeammates(false, toExchange);
            }
        }

        base.UpdateState();
    }

    public override void OnExitState()
    {
        // The lane is cleared before the base call, because the base call sets `cyclist` to null.
        cyclist.TargetLane = -1;
        base.OnExitState();
    }

    public override bool IsPossible()
    {
        return (
            leadingCyclist != null &&
            cyclist.EnoughEnergyForAction(action) &&
            cyclist.Group.CyclistsCount > 1 &&
            cyclist.Team.Cyclists.Find(c => c != cyclist && c.Group == cyclist.Group) != null
        );
    }

    protected override bool IsFailed()
    {
        return (
            leadingCyclist == null ||
            leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_MAKE_A_PACELINE ||
            !cyclist.EnoughEnergyForAction(action) ||
            exchangingTeammates.Count <= 1
        );
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    private void SetPaceliningTeammates(bool toExchange = false)
    {
        // Members are the group's riders whose current state is this action, ordered by the
        // positions they already hold.
        exchangingTeammates = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == action);
        if(exchangingTeammates != null && exchangingTeammates.Count > 0) {
            exchangingTeammates = exchangingTeammates.OrderBy(c => (c.State as CyclistStateGroupMakeAPaceline).PositionInLine).ToList();
            // Rotation: the rearmost rider becomes the leader and everyone else moves back one
            // place, so [A, B, C] becomes [C, A, B].
            if(toExchange) {
                // delayed exchange/paceline rebuilding - reorder that this guy after exchange should be second
                Cyclist first = exchangingTeammates[exchangingTeammates.Count - 1];
                exchangingTeammates.Remove(first);
                exchangingTeammates.Insert(0, first);
            }
        }
        // The member list comes from `FindAll`, so it is never null; it is null-checked here
        // anyway.
        leadingCyclist = exchangingTeammates != null && exchangingTeammates.Count > 0 ? exchangingTeammates[0] : null;


        // A rider not yet in the action, such as during construction, joins at the back with fresh
        // timers.
        if(!exchangingTeammates.Contains(cyclist)) {
            exchangingTeammates.Add(cyclist);
            PositionInLine = exchangingTeammates.Count - 1;

            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }
        // A rider at position 0 or below treats itself as the leader.
        if(PositionInLine <= 0) {
            leadingCyclist = cyclist;
        }
    }

    private void UpdatePaceliningTeammates(bool reset = false, bool toExchange = false)
    {
        // Rebuilds the order, then writes the index, the shared list and the leader into every
        // member's state, including this one. With `reset`, every member's timers restart too.
        SetPaceliningTeammates(toExchange);
        for(int i = 0; i < exchangingTeammates.Count; ++i) {
            CyclistStateGroupMakeAPaceline state = exchangingTeammates[i].State as CyclistStateGroupMakeAPaceline;
            state.UpdateGroupPosition(i);
            if(reset) {
                state.ResetExchangeTimer();
            }
            state.UpdatePaceliningTeammates(exchangingTeammates, leadingCyclist);
        }
    }

    private void UpdatePaceliningTeammates(List<Cyclist> _teammates, Cyclist _leadingCyclist)
    {
        exchangingTeammates = _teammates;
        leadingCyclist = _leadingCyclist;
    }

    public void UpdateGroupPosition(int _positionInLine)
    {
        PositionInLine = _positionInLine;
    }

    public void ResetExchangeTimer()
    {
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;
    }

    public float GetExchangeTime()
    {
        return DEFAULT_EXCHANGE_TIME;
    }

    public override string GetActionName()
    {
        if(cyclist.Group.Cyclists.Count <= 1) {
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        }
        return CyclistStateHandler.GetActionOngoingName(action);
    }

    /// <summary>
    /// Is last effective cyclist not me
    /// </summary>
    public bool IsLast(Cyclist ignoreCyclist)
    {
        for(int i = 0; i < exchangingTeammates.Count; ++i) {
            if(
                exchangingTeammates[i] != cyclist &&
                exchangingTeammates[i] != ignoreCyclist &&
                exchangingTeammates[i].State is CyclistStateGroupMakeAPaceline &&
                (exchangingTeammates[i].State as CyclistStateGroupMakeAPaceline).PositionInLine > PositionInLine
            ) {
                return false;
            }
        }
        return true;
    }
}
