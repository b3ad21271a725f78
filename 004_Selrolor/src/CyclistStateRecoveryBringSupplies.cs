/*
 * Runs in two phases. First the rider drops back at half peloton speed without pushing until
 * reaching the peloton's rear, then takes supplies. After that it pushes at 0.66 and, every half
 * second, hands supplies once to each teammate within reach. PlayerUsedBringSupplies is set on
 * enter and blocks new uses while it stays set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;

public class CyclistStateRecoveryBringSupplies : CyclistState 
{
	private const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;
	private bool suppliesFetched;
	private bool noOneInFrontToGiveSupliesTo;

	private float updateTimer;

	private float mapTileWidthCache;

	/// <summary>
	/// Ensures that each teammate gets supplies at most once per use.
	/// </summary>
	List<Cyclist> suppliesGivenToTeammates = new List<Cyclist>();

	public CyclistStateRecoveryBringSupplies(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.RECOVER_BRING_SUPPLIES;

		mapTileWidthCache  = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
	}

	public bool SuppliesFetched{
		get{return suppliesFetched;}
	}

	public override void OnEnterState(){
		GameplayController.Instance.PlayerUsedBringSupplies = true;
	}

	public override void UpdateState(){
		if(suppliesFetched){
			forceFactor = 0.66f;

			updateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			if(updateTimer <= 0){
				// updateTimer starts at 0, so the first check runs on the frame after fetching.
				// Adding 0.5 keeps a steady cadence.
				updateTimer += 0.5f;
				noOneInFrontToGiveSupliesTo = true;
				for(int i=0; i<cyclist.Team.Cyclists.Count; i++){
					Cyclist mate = cyclist.Team.Cyclists[i];
					if(mate != cyclist){
						// Reach runs from 4 tiles ahead to just under 10 tiles behind this rider.
						if(mate.Position.x - mapTileWidthCache * 4 <= cyclist.Position.x){
							if(mate.Position.x > cyclist.Position.x - mapTileWidthCache * 10){	
								if(!suppliesGivenToTeammates.Contains(mate)){
									mate.GiveSupplies();
									suppliesGivenToTeammates.Add(mate);
								}
								// A teammate in reach skips the reset below. The flag stays true
								// only if every other teammate is in reach.
								continue;
							}
						}
						noOneInFrontToGiveSupliesTo = false;
					}
				}
			}
		}
		else{
			// Fetching happens on reaching the peloton's GroupEnding, and the rider receives
			// supplies first.
			if(cyclist.Position.x <= GameplayController.Instance.Peloton.GroupEnding){
				suppliesFetched = true;
				cyclist.GiveSupplies();

				if(TutorialController.INGAME_TUTORIAL_III) {
					(GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).SetNextTutorialStep();
				}
			}

			forceFactor = 0f;
			wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;	
		}

		base.UpdateState();
	}

	public override bool IsPossible(){
		return (
			!GameplayController.Instance.PlayerUsedBringSupplies &&
			cyclist.EnoughEnergyForAction(action)
		);
	}

	protected override bool IsFailed(){
		return (
			suppliesFetched &&
			!cyclist.EnoughEnergyForAction(action)
		);
	}
	
	protected override bool IsCompleted(){
		return (
			suppliesFetched  &&
			(noOneInFrontToGiveSupliesTo ||
			 GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x + mapTileWidthCache * 1f <= cyclist.Position.x
			)
		);
	}

	protected override CyclistState GetFallbackState(){
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
