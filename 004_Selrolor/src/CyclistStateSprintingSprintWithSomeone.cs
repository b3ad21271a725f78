using UnityEngine;
using System.Linq;

/// <summary>
/// The cyclist sprints in the wheel of a teammate who sprints for him (SPRINTING_SPRINT_FOR_SOMEONE) with all his
/// force; when the teammate is spent, or the cyclist is about to pass him, he goes all out himself.
/// </summary>
public class CyclistStateSprintingSprintWithSomeone : CyclistState 
{
	private const float HELPER_MINIMUM_ENERGY = 1000f;

	private Cyclist sprintedFor;
	private Cyclist helpingCyclist;
	private float mapTileWidthCache;

	public CyclistStateSprintingSprintWithSomeone(Cyclist cyclistReference, Cyclist _sprintedFor) : base(cyclistReference) {
		sprintedFor = _sprintedFor;
		action = sprintedFor == null ? CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE : CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE;
		wantedVelocityNotDependantOnSlopes = true;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		if(sprintedFor == null){
			helpingCyclist = cyclist.Group.Cyclists.Where(c =>
				c != cyclist &&
				c.Team == cyclist.Team &&
				!c.Finished &&
				!c.IsOffensive() &&
				!c.IsInTeamAction() &&
				c.VirtualEnergy > HELPER_MINIMUM_ENERGY
			).OrderByDescending(c => c.VirtualEnergy).FirstOrDefault();
		}
		else{
			forceFactor = 1f;
		}
	}

	public override void OnEnterState(){
		if(helpingCyclist != null){
			helpingCyclist.State = new CyclistStateSprintingSprintWithSomeone(helpingCyclist, cyclist);
		}
	}

	public override void UpdateState(){
		if(sprintedFor == null && helpingCyclist != null){
			float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			float pointToMaintain = helpingCyclist.Position.x - mapTileWidthCache * 1.45f;
			float velocityFactor = (pointToMaintain - cyclist.Position.x) / mapTileWidthCache * 5f * deltaTime + 1f;
			wantedVelocity = helpingCyclist.ForwardVelocity * (velocityFactor < 0.3f ? 0.3f : (velocityFactor > 1.2f ? 1.2f : velocityFactor));
			cyclist.TargetLane = helpingCyclist.RoadLane;
		}
		else if(sprintedFor != null){
			cyclist.TargetLane = sprintedFor.RoadLane;
		}

		base.UpdateState();
	}

	public override bool IsPossible(){
		return (
			cyclist.EnoughEnergyForAction(action) &&
			(sprintedFor != null || helpingCyclist != null)
		);
	}

	protected override bool IsFailed(){
		if(sprintedFor != null){
			return (
				sprintedFor.Group != cyclist.Group ||
				sprintedFor.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE ||
				cyclist.VirtualEnergy <= HELPER_MINIMUM_ENERGY
			);
		}
		return helpingCyclist == null || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted(){
		return (
			sprintedFor == null && helpingCyclist != null &&
			(helpingCyclist.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE || helpingCyclist.Group != cyclist.Group)
		);
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess(){
		return new CyclistStateOffensiveGiveAllYouHave(cyclist);
	}

	protected override CyclistState GetFallbackStateInCaseOfFailure(){
		if(sprintedFor != null){
			return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
		}
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override void OnExitState(){
        cyclist.TargetLane = -1;
		base.OnExitState();
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
