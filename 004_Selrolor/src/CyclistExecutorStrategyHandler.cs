using UnityEngine;
using System.Collections.Generic;
using Encog.Neural.Networks;

/// <summary>
/// Strategy of the cyclist who carries the team's objective. Every second (and when an action ends) the objective's
/// network rates, from what the cyclist sees now, how eager he is (0..1); closing in on the point of interest (the
/// finish or the next gate the objective counts) he builds his effort - the team's train, the attack with it, all he
/// has - and an eager cyclist starts each sooner. An escaper goes for the break as soon as he is eager enough.
/// </summary>
public class CyclistExecutorStrategyHandler : CyclistStrategyHandler
{
    private const float REVALIDATING_TIME = 1f;

    // every action a player can give, in the order the action box shows them
    private static readonly CyclistActionType[] PlayerActions = new CyclistActionType[] {
        CyclistActionType.GROUP_MATCH_PACE,
        CyclistActionType.GROUP_REACH_FRONT,
        CyclistActionType.GROUP_SLIPSTREAM,
        CyclistActionType.GROUP_SHARE_EFFORT,
        CyclistActionType.GROUP_MAKE_A_PACELINE,
        CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER,
        CyclistActionType.SPRINTING_CREATE_TRAIN,
        CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN,
        CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE,
        CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE,
        CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD,
        CyclistActionType.OFFENSIVE_TRY_ESCAPE,
        CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE,
        CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM,
        CyclistActionType.RECOVER_AWAIT_NEXT_GROUP,
        CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE,
        CyclistActionType.RECOVER_BRING_SUPPLIES
    };

    private bool isPredefinedStrategy;
    private float revalidatingTimer;

    public CyclistExecutorStrategyHandler(Cyclist _cyclist, CyclistAIObjectiveStaticData _objective, Gate _poi, Cyclist _rival, bool _isPredefinedStrategy)
        : base(_cyclist, _objective, _poi, _rival)
    {
        IsStrategyExecutor = true;
        isPredefinedStrategy = _isPredefinedStrategy;
        revalidatingTimer = REVALIDATING_TIME;
    }

    public float Effort { get; private set; }

    public static List<CyclistActionType> GetPossibleActions(Cyclist cyclist)
    {
        List<CyclistActionType> possibleActions = new List<CyclistActionType>();
        if (cyclist == null || cyclist.Finished)
        {
            return possibleActions;
        }
        for (int i = 0; i < PlayerActions.Length; i++)
        {
            if (CyclistState.IsPossible(cyclist, PlayerActions[i]))
            {
                possibleActions.Add(PlayerActions[i]);
            }
        }
        return possibleActions;
    }

    public Cyclist GetCyclist()
    {
        return cyclist;
    }

    public override CyclistExecutorStrategyHandler GetExecutorStrategyHandler()
    {
        return this;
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
        cyclist.Team.StrategyExecutorActionFinished();
        CyclistState state = cyclist.State;
        RevalidateAction(true);
        return cyclist.State != state;
    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        if (cyclist.Finished || (cyclist.IsPlayerCyclist && !GameplayController.Instance.AutoplayOn))
        {
            return;
        }

        if (Poi != null && Poi.Position.x <= cyclist.Position.x)
        {
            cyclist.Team.StrategyExecutorCrossedPOI();
            Poi = AIManager.GetPointOfInterest(Objective, cyclist);
        }

        Effort = RateEffort();
        CyclistActionType action = ChooseAction(Effort);
        if (cyclist.State.GetActionType() != action && CyclistState.IsPossible(cyclist, action))
        {
            CyclistState.MakeAction(cyclist, action);
        }
    }

    /// <summary>
    /// The objective's network fed with: the part of the stage left to the point of interest, the energy left,
    /// the distance to the front of the own group and the gap to the rival (0.5 when level); an input the network
    /// doesn't use (its inputs list) is fed as 0.
    /// </summary>
    public float RateEffort()
    {
        double[] input = new double[] {
            Mathf.Clamp01(DistanceLeftToPoi()),
            Mathf.Clamp01(cyclist.VirtualEnergy / 10000f),
            Mathf.Clamp01((cyclist.Group.GroupBegining - cyclist.Position.x) / Globals.GROUPS_SPLITTING_GAP),
            Rival != null ? Mathf.Clamp01(0.5f + (Rival.Position.x - cyclist.Position.x) / (2f * Globals.GROUPS_SPLITTING_GAP)) : 0.5f
        };

        BasicNetworkContainer network = Objective != null ? Objective.GetNeuralNetwork() : null;
        if (network == null)
        {
            return 0f;
        }
        for (int i = 0; i < input.Length && i < network.InputsList.Count; i++)
        {
            if (!network.InputsList[i])
            {
                input[i] = 0;
            }
        }
        double[] output = new double[1];
        network.BasicNetwork.Compute(input, output);
        return (float)output[0];
    }

    // the part of the stage left to the point of interest (to the end of the track when there is none)
    private float DistanceLeftToPoi()
    {
        Map map = GameplayController.Instance.Map;
        float poiPosition = Poi != null ? Poi.Position.x : map.LengthInSceneValue;
        return (poiPosition - cyclist.Position.x) / map.LengthInSceneValue;
    }

    private CyclistActionType ChooseAction(float effort)
    {
        bool inPeloton = cyclist.Group.Type == GroupType.PELOTON;
        CyclistActionType keepInGroup = inPeloton ? CyclistActionType.GROUP_SLIPSTREAM : CyclistActionType.GROUP_SHARE_EFFORT;

        float distanceLeft = DistanceLeftToPoi();
        float eagerness = 0.5f + effort;

        if (Objective.Type == CyclistAIObjectiveType.WIN_BY_ESCAPE)
        {
            if (inPeloton)
            {
                return effort >= 0.5f ? CyclistActionType.OFFENSIVE_TRY_ESCAPE : keepInGroup;
            }
            return distanceLeft < 0.1f * eagerness ? CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE : keepInGroup;
        }

        if (distanceLeft < 0.03f * eagerness)
        {
            return CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
        }
        if (distanceLeft < 0.08f * eagerness)
        {
            return CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
        }
        if (distanceLeft < 0.25f * eagerness)
        {
            return CyclistActionType.SPRINTING_CREATE_TRAIN;
        }
        return keepInGroup;
    }
}
