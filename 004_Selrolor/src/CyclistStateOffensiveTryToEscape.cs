/*
 * Tries to break clear of the rider's group within 25 seconds of scaled game time. Once a second
 * it measures how far the rider is ahead of the nearest group behind that still holds more than
 * half the starting group's size. Success needs 35 tiles of gap and a current group no bigger than
 * half that size.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateOffensiveTryToEscape : CyclistState 
{
	private static float MINIMUM_DISTANCE_TO_THE_GROUP_FOR_SUCCESSFUL_ESCAPE_IN_TILES = 35f;

	public const float MAXIMUM_ESCAPE_TIME = 25f;
	private const float ESCAPE_UPDATE_TIME = 1f;
	/// <summary>
	/// Size of the rider's group at construction. Halving it uses integer division, so 7 riders
	/// gives 3, and a group then needs 4 or more riders to count.
	/// </summary>
	private int previousGroupCyclistCount;

	private float distanceToTheGroup;
	
	private float escapeTimer;
	private float escapeUpdateTimer;


	private float mapTileWidthCache;
	
	private float defaultForceFactor;

	public CyclistStateOffensiveTryToEscape(Cyclist cyclistReference) : base(cyclistReference) {
		action = CyclistActionType.OFFENSIVE_TRY_ESCAPE;

		mapTileWidthCache  = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		previousGroupCyclistCount = cyclist.Group.Cyclists.Count;
		
		defaultForceFactor = 0.7f;
		forceFactor = defaultForceFactor;

		escapeTimer = MAXIMUM_ESCAPE_TIME;
		escapeUpdateTimer = ESCAPE_UPDATE_TIME;
		distanceToTheGroup = 0f;
	}

	public override void UpdateState(){
		float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		escapeTimer -= deltaTime;

		escapeUpdateTimer -= deltaTime;
		if(escapeUpdateTimer <= 0){
			escapeUpdateTimer = ESCAPE_UPDATE_TIME;

			if(cyclist != null){
				List<Group> groups = GameplayController.Instance.Groups.FindAll((Group g) => {
					// Only sizable groups whose start is behind the rider count, so a few riders
					// who come along do not reset the measurement.
					return g.GroupBegining < cyclist.Position.x  &&  g.Cyclists.Count > previousGroupCyclistCount/2;
				});

				if(groups != null  &&  groups.Count > 0){
					groups = groups.OrderByDescending(g => g.GroupBegining).ToList();
				}
				
				if(groups != null && groups.Count > 0)
				{
					distanceToTheGroup = cyclist.Position.x - groups[0].GroupBegining;
				}
				else
				{
					// With no such group the distance is 0, which keeps IsCompleted false.
					distanceToTheGroup = 0;
				}
			}
			else{
				distanceToTheGroup = 0;
			}
		}
		
		base.UpdateState();
	}

	public override bool IsPossible(){
		return (
			(cyclist.Group.Cyclists.Count > 1) &&
			cyclist.EnoughEnergyForAction(action)
		);
	}

	protected override bool IsFailed(){
		// Fails when the timer runs out. Both timers shrink by deltaTime scaled by fast-forward
		// speed.
		return (
			escapeTimer < 0  ||
			!cyclist.EnoughEnergyForAction(action)
		);
	}

	protected override bool IsCompleted(){
		return (
			distanceToTheGroup >= MINIMUM_DISTANCE_TO_THE_GROUP_FOR_SUCCESSFUL_ESCAPE_IN_TILES * mapTileWidthCache &&
			!(cyclist.Group.Cyclists.Count > previousGroupCyclistCount/2)
		);
	}
	
	protected override CyclistState GetFallbackState(){
		return new CyclistStateGroupShareEffort(cyclist);
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
