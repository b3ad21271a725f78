/*
 * Lets one player rider at a time chase a rider ahead.
 * GameplayController.PlayerCyclistDoingSlowDownGroupAhead is claimed on enter and released on
 * exit. The action succeeds once the target shares a group with the camera's rider. The file also
 * holds the static target finder used to pick a rider up the road.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateOffensiveSlowDownGroupAhead : CyclistState 
{
	private Cyclist targetCyclist;

	private float mapTileWidthCache;
	
	private float defaultForceFactor;
	/// <summary>
	/// Set each frame when the rider is within 4 tiles of the target, on either side.
	/// </summary>
	public bool IsSlowingDown;
	
	public CyclistStateOffensiveSlowDownGroupAhead(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;

		defaultForceFactor = 0.7f;
		forceFactor = defaultForceFactor;

		mapTileWidthCache  = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		// Calls the static finder in this class. A null result makes IsPossible false.
		targetCyclist = FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);
	}

	public override void OnEnterState(){
		// Claims the shared slot. IsPossible rejects any other rider while it is set.
		GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead = cyclist;
		cyclist.PlayerDefinedActionIntensity = defaultForceFactor;
	}

	public override void UpdateState(){
		IsSlowingDown = false;
		if (Mathf.Abs(targetCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 4)
		{
			IsSlowingDown = true;
		}

		// Pushes at the player-chosen intensity only while behind the target, and drops to 0.1
		// once level or ahead.
		if (cyclist.Position.x < targetCyclist.Position.x) {
			forceFactor = cyclist.PlayerDefinedActionIntensity;
		} else {
			forceFactor = 0.1f;
		}

		base.UpdateState();
	}

	public override void OnExitState(){
		GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead = null;
	}

	public override bool IsPossible(){
		return (
				targetCyclist !=null &&
		        cyclist.EnoughEnergyForAction(action) &&
		        GameplayController.Instance.PlayerCyclistDoingSlowDownGroupAhead == null
		        );
	}

	protected override bool IsFailed(){
		return (
				targetCyclist == null ||
	            !cyclist.EnoughEnergyForAction(action)
		       );
	}

	protected override bool IsCompleted(){
		// During the two tutorial steps the action cannot complete. The && short-circuit means the
		// tutorial cast only runs when INGAME_TUTORIAL_IV is on.
		bool isTutorialAction = TutorialController.INGAME_TUTORIAL_IV && (
			((GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep == IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE) ||
			((GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep == IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE)
		);
		return (targetCyclist != null &&
		        targetCyclist.Group == GameplayController.Instance.GameCamera.CameraFollowedCyclist.Group &&
				!isTutorialAction);
	}
	
	protected override CyclistState GetFallbackStateInCaseOfSuccess(){
		return new CyclistStateGroupShareEffort(cyclist);
	}

	protected override CyclistState GetFallbackStateInCaseOfFailure(){
		return new CyclistStateGroupTryToGoToLeader(cyclist);
	}

 
	public static Cyclist FindFollowEscapeTargetCyclist(Cyclist cyclist, float mapTileWidthCache){

		List<Cyclist> escapingCyclists;
		bool isTutorialAction = TutorialController.INGAME_TUTORIAL_IV && (
			((GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep == IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE) ||
			((GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep == IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE)
		);
		
		if(!isTutorialAction || !cyclist.IsPlayerCyclist){
			// Normally the candidates are riders whose group starts ahead of this rider's group.
			// For the player during the tutorial steps, the single frontmost rider is used.
			escapingCyclists = GameplayController.Instance.Cyclists.FindAll((Cyclist c) => {
				return (c.Group != cyclist.Group  &&  c.Group.GroupBegining > cyclist.Group.GroupBegining);
			}).OrderByDescending(c => c.Position.x).ToList();
		}
		else{
			escapingCyclists = new List<Cyclist>();
			escapingCyclists.Add(GameplayController.Instance.Cyclists.OrderByDescending(c => c.Position.x).ToList()[0]);
		}
		
		if(escapingCyclists != null && escapingCyclists.Count > 0){
			escapingCyclists = escapingCyclists
				.OrderByDescending(c => c.Group.GroupBegining * 1000f + c.Data.GetOverallValue())
				.ToList();

			Cyclist escapingCyclist = escapingCyclists[0];
			float distanceToTheGroup = escapingCyclist.Position.x - cyclist.Position.x;
			
			// The best candidate is returned only if it is actually ahead, except in the tutorial,
			// where it always is.
			if(distanceToTheGroup > 0 || isTutorialAction){
				return escapingCyclist;
		    }
		}

		return null;
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
