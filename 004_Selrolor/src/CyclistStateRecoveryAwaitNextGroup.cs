/*
 * Makes the rider ease up to half the peloton's speed and wait to be caught. The rider waits for
 * the first listed rider of the nearest group behind, or, when no other group is behind, for a
 * mid-list rider of its own group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateRecoveryAwaitNextGroup : CyclistState 
{
	private const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;

	private Cyclist cyclistFromGroupBehind;
	private bool awaitingWithinOwnGroup = false;

	public CyclistStateRecoveryAwaitNextGroup(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;

		List<Group> groups = GameplayController.Instance.Groups.FindAll(
			(Group g) => {
				return (
					g.GroupBegining < cyclist.Position.x &&
					g != cyclist.Group
				);
			}).OrderByDescending(g => g.GroupBegining).ToList();

		if(groups != null && groups.Count > 0){
			if(cyclist.Position.x - groups[0].GroupBegining > 0){
				this.cyclistFromGroupBehind = groups[0].Cyclists[0];
				return;
			}
		}
		
		// Picks the middle index, rounded up and clamped. With 5 riders, CeilToInt(2.5) gives 3.
		// With 1 rider it gives 1, which clamps to 0.
		int midIndex = Mathf.CeilToInt(cyclist.Group.Cyclists.Count/2f);
		midIndex = Mathf.Max(0, Mathf.Min(cyclist.Group.Cyclists.Count-1, midIndex));
		
		this.cyclistFromGroupBehind = cyclist.Group.Cyclists[midIndex];
		this.awaitingWithinOwnGroup = true;
		// A mid rider already level with or ahead of this rider leaves nothing to wait for, and
		// the null makes IsPossible false.
		if(this.cyclistFromGroupBehind.Position.x >= cyclist.Position.x){
			this.cyclistFromGroupBehind = null;
		}
	}

	public override void UpdateState(){
		this.wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;
		
		base.UpdateState();
	}

	public override bool IsPossible(){
		return (
			this.cyclistFromGroupBehind != null  &&
			cyclist.Group.Type > GroupType.BROKEN_OFF_PELOTON  &&
			(cyclist.EnoughEnergyForAction(action))
		);
	}

	protected override bool IsFailed(){
		return (
			!cyclist.EnoughEnergyForAction(action)
		);
	}
	
	protected override bool IsCompleted(){
		return (
			awaitingWithinOwnGroup
				? cyclistFromGroupBehind.Position.x >= cyclist.Position.x
				: cyclistFromGroupBehind.Group == cyclist.Group
		);
	}

	protected override CyclistState GetFallbackState(){
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
