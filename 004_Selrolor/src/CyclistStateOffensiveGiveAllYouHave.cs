/*
 * Makes the rider push at full force (1) until passing the nearest gate ahead of the position it
 * had on entry. With no gate ahead, it never completes and ends only when energy runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateOffensiveGiveAllYouHave : CyclistState 
{
	private float defaultForceFactor;

	private Gate targetGate;

	public CyclistStateOffensiveGiveAllYouHave(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;

		defaultForceFactor = 1f;
		forceFactor = defaultForceFactor;

		// Gates at or behind the rider are ignored, and the nearest gate in front is picked by its
		// smallest x position.
		List<Gate> gatesInFront = GameplayController.Instance.Map.Gates.FindAll((Gate g)=>{
			return g.Position.x > cyclist.Position.x;
		}).OrderBy(g => g.Position.x).ToList();

		if(gatesInFront != null  &&  gatesInFront.Count > 0){
			if(gatesInFront[0].Position.x > cyclist.Position.x){
				targetGate = gatesInFront[0];
			}
		}
	}

	public override bool IsPossible(){
		return (cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsFailed(){
		return (
			!cyclist.EnoughEnergyForAction(action)
		);
	}
	
	protected override bool IsCompleted(){
		return (
			targetGate != null  &&  targetGate.Position.x <= cyclist.Position.x
		);
	}

	protected override CyclistState GetFallbackState(){ 
		
		// A player rider who is not the camera's rider but shares its group falls back to moving
		// toward the leader. All other riders fall back to sharing effort.
		if(cyclist.IsPlayerCyclist){
			if(GameplayController.Instance.GameCamera.CameraFollowedCyclist != cyclist  &&
				GameplayController.Instance.GameCamera.CameraFollowedCyclist.Group == cyclist.Group)
			{
				return new CyclistStateGroupTryToGoToLeader(cyclist);
			}
		}
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
