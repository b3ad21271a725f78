/*
 * Rides at low force (0.1) until the rider is in the peloton with VirtualEnergy of at least 300,
 * then switches to matching the group's pace.
 */
using UnityEngine;
using System;

public class CyclistStateRecoveryTryToFinishTheStage : CyclistState 
{

	public CyclistStateRecoveryTryToFinishTheStage(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
	}

	public override void UpdateState(){
		forceFactor = 0.1f;
		
		base.UpdateState();
	}

	public override bool IsPossible(){
		return (
			cyclist.EnoughEnergyForAction(action)
		);
	}

	protected override bool IsFailed(){
        return (
			!cyclist.EnoughEnergyForAction(action)
		);
	}
	
	protected override bool IsCompleted(){
        return (
            cyclist.Group.Type == GroupType.PELOTON  &&
            cyclist.VirtualEnergy >= 300
		);
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess(){
		return new CyclistStateGroupMatchPace(cyclist);
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
