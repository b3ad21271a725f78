using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The leader's teammates of the same group ride in a line in front of him and bring him to the front of the group
/// at a steady pace, keeping his energy for the sprint. A helper gets this state with the leader as team leader.
/// </summary>
public class CyclistStateSprintingCreateTrain : CyclistState 
{
	protected Cyclist teamLeader;
	protected List<Cyclist> helpingCyclists = new List<Cyclist>();
	public int PositionInTrain;

	protected float mapTileWidthCache;
	protected float helperForceFactor;

	public CyclistStateSprintingCreateTrain(Cyclist cyclistReference, Cyclist _teamLeader) : base(cyclistReference) {
		teamLeader = _teamLeader;
		action = isLeader ? CyclistActionType.SPRINTING_CREATE_TRAIN : CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER;
		helperForceFactor = 0.65f;
		wantedVelocityNotDependantOnSlopes = true;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		if(isLeader){
			helpingCyclists = FindPossibleHelpingCyclists();
		}
	}

	protected bool isLeader{
		get{
			return teamLeader == null;
		}
	}

	public override void OnEnterState(){
		if(isLeader){
			for(int i=0; i<helpingCyclists.Count; i++){
				CyclistStateSprintingCreateTrain helperState = CreateHelperState(helpingCyclists[i]);
				helperState.PositionInTrain = i;
				helpingCyclists[i].State = helperState;
			}
		}
	}

	protected virtual CyclistStateSprintingCreateTrain CreateHelperState(Cyclist helper){
		return new CyclistStateSprintingCreateTrain(helper, cyclist);
	}

	public override void UpdateState(){
		if(isLeader){
			helpingCyclists = helpingCyclists.FindAll(c => c.State.GetActionType() == HelperActionType() && c.Group == cyclist.Group);
			if(helpingCyclists.Count > 0){
				// ride in the wheel of the last helper
				Cyclist lastHelper = helpingCyclists.OrderBy(c => c.Position.x).First();
				forceFactor = 0f;
				wantedVelocity = lastHelper.ForwardVelocity * VelocityFactorToPoint(lastHelper.Position.x - mapTileWidthCache * 1.45f);
				cyclist.TargetLane = lastHelper.RoadLane;
			}
		}
		else{
			// the front of the train pulls, the others keep their place in the line
			float pointToMaintain = teamLeader.Position.x + (PositionInTrain + 1) * mapTileWidthCache * 1.45f;
			if(PositionInTrain == 0 || pointToMaintain > cyclist.Position.x){
				forceFactor = helperForceFactor;
			}
			else{
				forceFactor = 0f;
				wantedVelocity = teamLeader.ForwardVelocity * VelocityFactorToPoint(pointToMaintain);
			}
			cyclist.TargetLane = teamLeader.RoadLane;
		}

		base.UpdateState();
	}

	protected float VelocityFactorToPoint(float pointToMaintain){
		float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		float velocityFactor = (pointToMaintain - cyclist.Position.x) / mapTileWidthCache * 5f * deltaTime + 1f;
		return velocityFactor < 0.3f ? 0.3f : (velocityFactor > 1.2f ? 1.2f : velocityFactor);
	}

	protected CyclistActionType HelperActionType(){
		return this is CyclistStateSprintingAttackWithTrain ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER : CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER;
	}

	public override bool IsPossible(){
		return (
			cyclist.EnoughEnergyForAction(action) &&
			(isLeader ? helpingCyclists.Count > 0 : teamLeader.Group == cyclist.Group)
		);
	}

	protected override bool IsFailed(){
		if(isLeader){
			return helpingCyclists.Count < 1 || !cyclist.EnoughEnergyForAction(action);
		}
		return (
			teamLeader.Group != cyclist.Group ||
			!cyclist.EnoughEnergyForAction(action) ||
			(teamLeader.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN && teamLeader.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
		);
	}

	protected override CyclistState GetFallbackState(){
		if(!isLeader && !cyclist.EnoughEnergyForAction(action)){
			return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
		}
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override void OnExitState(){
        cyclist.TargetLane = -1;
		base.OnExitState();
	}

	protected List<Cyclist> FindPossibleHelpingCyclists(){
		return cyclist.Group.Cyclists.FindAll(c => {
			return (
				c != cyclist  &&
				c.Team == cyclist.Team  &&
				!c.Finished &&
				!c.IsOffensive() &&
				(!c.IsInTeamAction() || c.State is CyclistStateSprintingCreateTrain) &&
				c.EnoughEnergyForAction(CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
			);
		});
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
