using UnityEngine;

/// <summary>
/// The train goes all out: the helper in front pulls with nearly all his force until he is spent and drops,
/// the next one takes over; when the last helper is spent the leader gives all he has to the line.
/// </summary>
public class CyclistStateSprintingAttackWithTrain : CyclistStateSprintingCreateTrain 
{
	private const float HELPER_MINIMUM_ENERGY = 1500f;

	public CyclistStateSprintingAttackWithTrain(Cyclist cyclistReference, Cyclist _teamLeader) : base(cyclistReference, _teamLeader) {
		action = isLeader ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN : CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER;
		helperForceFactor = 0.95f;
		if(isLeader){
			helpingCyclists = helpingCyclists.FindAll(c => c.VirtualEnergy > HELPER_MINIMUM_ENERGY);
		}
	}

	protected override CyclistStateSprintingCreateTrain CreateHelperState(Cyclist helper){
		return new CyclistStateSprintingAttackWithTrain(helper, cyclist);
	}

	protected override bool IsFailed(){
		if(isLeader){
			return !cyclist.EnoughEnergyForAction(action);
		}
		return base.IsFailed() || cyclist.VirtualEnergy <= HELPER_MINIMUM_ENERGY;
	}

	protected override bool IsCompleted(){
		return isLeader && helpingCyclists.Count < 1;
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess(){
		return new CyclistStateOffensiveGiveAllYouHave(cyclist);
	}

	protected override CyclistState GetFallbackStateInCaseOfFailure(){
		if(!isLeader){
			return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
		}
		return base.GetFallbackStateInCaseOfFailure();
	}
}
