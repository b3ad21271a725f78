/*
 * Runs a team chase of a rider further up the road as a pair of states. The leader state picks a
 * target rider and turns same-group, same-team teammates into helper states. Once a second it
 * rebuilds and renumbers those helpers as an ordered train, with the leader placed last. Every
 * frame the first helper sets the pace with the player-chosen intensity, and everyone else holds a
 * fixed gap behind that helper. The leader completes on reaching the target's x position. On exit
 * it calls End on each helper, which clears the helper's leader link so the helper then fails out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia.Common;

public class CyclistStateOffensiveFollowEscapeWithTeam : CyclistState 
{
	private const float MINIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 0.96f;
	private const float MAXIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 1.8f;
	private const float UPDATE_TIME = 1f;
	private float updateTimer;

	/// <summary>
	/// A null teamLeader marks this instance as the leader; helper states are built with the
	/// leader's Cyclist and its current state.
	/// </summary>
	protected Cyclist teamLeader;
	protected CyclistStateOffensiveFollowEscapeWithTeam teamLeaderState;

	public List<Cyclist> _helpingCyclists;
    /// <summary>
    /// Only the leader keeps a list. A helper reads it through its leader's state, so all members
    /// share one list, and a helper that has lost its leader gets null.
    /// </summary>
    public List<Cyclist> HelpingCyclists {
        get { 
        	if(isLeader){
				return _helpingCyclists;
        	}
        	else if(teamLeaderState != null){
        		return teamLeaderState.HelpingCyclists;
        	}
        	return null;
        }
        set { _helpingCyclists = value; }
    }
	/// <summary>
	/// Slot in the train counted from the first helper (0). The leader takes helpers.Count, so it
	/// rides last.
	/// </summary>
	public int PositionInTrain;

	private float mapTileWidthCache;

	private Cyclist targetCyclist;
	
	private float defaultForceFactor;
	private bool actionStartedInPeloton;

	public CyclistStateOffensiveFollowEscapeWithTeam(
		Cyclist cyclistReference,
		Cyclist _teamLeader = null,
		Cyclist _targetCyclist = null
	) : base(cyclistReference) {

		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;

		defaultForceFactor = 0.78f;
		forceFactor = defaultForceFactor;
		wantedVelocityNotDependantOnSlopes = true;

		teamLeader = _teamLeader;
		// Stays null if the leader is not currently in this state type, so a helper then sees no
		// HelpingCyclists.
		teamLeaderState = teamLeader != null ? teamLeader.State as CyclistStateOffensiveFollowEscapeWithTeam : null;

		// Recorded so that IsPossible and IsFailed can require a leader who left from the peloton
		// to keep its train clear of the peloton front.
		actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

		mapTileWidthCache  = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		updateTimer = UPDATE_TIME;

		if(!isLeader){
			targetCyclist = _targetCyclist;
		}
		else{
			// The constructor list holds candidates only. Their states are not changed until
			// OnEnterState runs UpdateHelpingCyclists(true).
			targetCyclist = CyclistStateOffensiveFollowEscape.FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);
			if(targetCyclist != null){
				HelpingCyclists = FindPossibleHelpingCyclists();
			}
		}
	}

	private bool isLeader{
		get{
			return teamLeader == null;
		}
	}

	public override void OnEnterState(){
		cyclist.PlayerDefinedActionIntensity = defaultForceFactor;

		if(teamLeader == null  &&  targetCyclist != null){
			// Converts candidates into helper states, then rebuilds the ordered list, so
			// HelpingCyclists is non-null past this point.
			HelpingCyclists = UpdateHelpingCyclists(true);
			actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

            
            // Leader and helpers share one lane when the train forms. Followers later switch to
            // the first helper's lane each frame.
            cyclist.TargetLane = ChooseTargetRoadLane();
            for (int i = 0; i < HelpingCyclists.Count; i++)
            {
                HelpingCyclists[i].TargetLane = cyclist.TargetLane;
            }
		}
	}

	public override void UpdateState(){
		float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		if(isLeader){
			updateTimer -= deltaTime;
			if(updateTimer <= 0){
				updateTimer = UPDATE_TIME;

				HelpingCyclists = UpdateHelpingCyclists();
			}
		}

        
		// The leader is never in the list, so on every member except the first helper the follow
		// branch below runs.
		if(HelpingCyclists != null  &&  HelpingCyclists.Count > 0){
			Cyclist firstCyclist = HelpingCyclists[0];
			if(firstCyclist == cyclist){
				forceFactor = cyclist.PlayerDefinedActionIntensity;
			
				float pelotonPointPosition = float.MaxValue;
				if(firstCyclist.Group.Type == GroupType.PELOTON){
					for(int i=0; i<firstCyclist.Group.Cyclists.Count; i++){
						if(firstCyclist.Group.Cyclists[i].State.GetActionType() == CyclistActionType.FORWARD_LEAD_GROUP)
						{
                            // While the first helper rides in the peloton, the cyclist doing
                            // FORWARD_LEAD_GROUP sets a point HelpingCyclists.Count × 1.45 tiles
                            // ahead of itself. With 3 helpers and a 1-unit tile, that is 4.35
                            // units ahead.
                            pelotonPointPosition = firstCyclist.Group.Cyclists[i].Position.x + HelpingCyclists.Count * mapTileWidthCache * 1.45f;
							break;
						}
					}
				}

                float myGroupPointPosition = firstCyclist.Position.x + HelpingCyclists.Count * mapTileWidthCache * 1.45f;

                if(pelotonPointPosition < firstCyclist.Position.x || myGroupPointPosition < firstCyclist.Position.x){
					// Nearly stops pushing once past that point, so the train does not run away
					// from the rider leading the peloton.
					forceFactor = 0.01f;
				}
				else{
					forceFactor = cyclist.PlayerDefinedActionIntensity;
				}
			}
			else{
				// Followers do not push on their own. Speed comes only from wantedVelocity, which
				// is matched to the first helper.
				forceFactor = 0f;

                // Each slot sits 1.45 tiles behind the previous one. With a 1-unit tile, slot 2
                // aims 2.9 units behind the first helper.
                float targetPointPosition = firstCyclist.Position.x - PositionInTrain * mapTileWidthCache * 1.45f;
                float distanceToPointToMaintain = targetPointPosition - cyclist.Position.x;
				// A distance expressed in tiles is scaled by 5 × deltaTime around 1. At 3 tiles
				// behind with deltaTime 0.02, this gives 1.3, which clamps to 1.2. At 0.5 tiles
				// ahead it gives 0.95.
				float velocityFactor = distanceToPointToMaintain / mapTileWidthCache * 5f * deltaTime + 1f;
				velocityFactor = velocityFactor < 0.3f ? 0.3f : (velocityFactor > 1.2f ? 1.2f : velocityFactor);

				wantedVelocity = firstCyclist.ForwardVelocity * velocityFactor;
				cyclist.TargetLane = firstCyclist.RoadLane;
			}
		}

		base.UpdateState();
	}

	public override bool IsPossible(){
		// A leader that started in the peloton needs its first helper to be ahead of the peloton
		// front minus the split gap. Helpers and other leaders skip that check.
		return (
			targetCyclist != null  &&
			HelpingCyclists != null  &&  HelpingCyclists.Count > 0  &&
			cyclist.EnoughEnergyForAction(action) &&
			(
				!actionStartedInPeloton || !isLeader ||
				(
					actionStartedInPeloton && isLeader &&
					HelpingCyclists[0].Position.x > GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP
				)
			)
		);
	}

	protected override bool IsFailed(){
		return (
			targetCyclist == null  ||
			HelpingCyclists == null  ||  HelpingCyclists.Count < 1  ||
			!cyclist.EnoughEnergyForAction(action) ||
			(
				actionStartedInPeloton && isLeader &&
				HelpingCyclists[0].Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP
			)
		);
	}
	
	protected override bool IsCompleted(){
		return (
			targetCyclist.Position.x <= cyclist.Position.x
		);
	}

	protected override CyclistState GetFallbackState(){
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override void OnExitState(){
		if(isLeader){
			// Refreshes the list before ending it, so helpers added or dropped since the last
			// one-second rebuild are handled too.
			HelpingCyclists = UpdateHelpingCyclists();
			for(int i=0; i<HelpingCyclists.Count; i++){
				(HelpingCyclists[i].State as CyclistStateOffensiveFollowEscapeWithTeamHelper).End(this);
			}
		}
        cyclist.TargetLane = -1;
	}

	public Cyclist GetCyclist(){
		return cyclist;
	}

    /// <summary>
    /// Spreads successive chases across lanes through a shared counter. For example, counter 10
    /// gives lane 1. The clamp maps a negative remainder to 0.
    /// </summary>
    private int ChooseTargetRoadLane()
    {
        GameplayController.Instance.RoadLaneChosingCounter++;
        int lane = GameplayController.Instance.RoadLaneChosingCounter % 9;
        return (lane > 8) ? 8 : (lane < 0) ? 0 : lane;
    }

	/// <summary>
	/// Candidates are teammates in the same group that are not already on an offensive action and
	/// have the energy for the helper action.
	/// </summary>
	private List<Cyclist> FindPossibleHelpingCyclists(){
		return cyclist.Group.Cyclists.FindAll(c => {
			return (
				c != cyclist  &&
				c.Team == cyclist.Team  &&
				!c.IsOffensive() &&
				c.EnoughEnergyForAction(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER)
			);
		});
	}

	private List<Cyclist> UpdateHelpingCyclists(bool initialize = false){
		if(initialize){
			List<Cyclist> possibleHelpingCyclists = FindPossibleHelpingCyclists();
			for(int i=0; i<possibleHelpingCyclists.Count; i++){
				// The new helper starts with PositionInTrain 0, so fresh helpers tie and stay in
				// group-list order in the sort below.
				possibleHelpingCyclists[i].State = new CyclistStateOffensiveFollowEscapeWithTeamHelper(
					possibleHelpingCyclists[i],
					cyclist,
					targetCyclist
				);
			}
		}

		// The sort uses the earlier slot numbers, so existing order survives and riders who left
		// the group or the action are dropped.
		List<Cyclist> helpers = cyclist.Group.Cyclists.FindAll(c => {
			return c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER  &&
					c != cyclist  &&
					c.Team == cyclist.Team;
		}).OrderBy(c => (c.State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain).ToList();


		// Renumbers the train as 0..n−1 so that gaps left by departures close up.
		for(int i=0; i<helpers.Count; i++){
			(helpers[i].State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain = i;
		}

		if(isLeader){
			PositionInTrain = helpers.Count;
		}

		return helpers;
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}





/// <summary>
/// Runs the same train-following logic as the base class, with helper-only exit rules.
/// </summary>
public class CyclistStateOffensiveFollowEscapeWithTeamHelper : CyclistStateOffensiveFollowEscapeWithTeam 
{

	public CyclistStateOffensiveFollowEscapeWithTeamHelper(
		Cyclist cyclistReference,
		Cyclist _teamLeader,
		Cyclist _targetCyclist
	) : base(cyclistReference, _teamLeader, _targetCyclist) {

		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER;
	}

	public override bool IsPossible(){
		return (
			teamLeader != null  &&
			cyclist.EnoughEnergyForAction(action)
		);
	}

	protected override bool IsFailed(){
		return (
			teamLeader == null  ||
			teamLeader.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM  ||
			teamLeader.Group != cyclist.Group  ||
			!cyclist.EnoughEnergyForAction(action)
		);
	}
	
	protected override bool IsCompleted(){
		return (
			false
		);
	}

	/// <summary>
	/// Only the leader that owns this helper can release it. A call from another state just resets
	/// the lane.
	/// </summary>
	public void End(CyclistStateOffensiveFollowEscapeWithTeam state){
		if(state.GetCyclist() == teamLeader){
			teamLeader = null;
			teamLeaderState = null;
		}
        cyclist.TargetLane = -1;
	}
}
