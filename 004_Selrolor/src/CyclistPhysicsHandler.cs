using UnityEngine;

/// <summary>
/// Per-cyclist physics. Update turns forces into forward and lane velocity and reads the shared
/// per-tile arrays. LateUpdate writes this cyclist's own tile, lane and air bubble back into those
/// arrays.
/// </summary>
public class CyclistPhysicsHandler {

	// Cache
	private Cyclist cyclist;

	// Constant data
	public Group Group;

	// Vars for calculating velocity for force
	private Vector2 forceVector;
	public float ForceVectorMagnitudeCache;
	private float forceAbsoluteValue;

	// General physics
	public float ForwardVelocity;
	public float _forwardPosition;

	// Road tiles
	public int PreviousTile;
	public int CurrentTile;
	private MapRoadType currentRoadType;
	private MapRoadType currentAverageRoadType;

	// Road lanes
	public float RoadLaneChangeVelocity;
	public float RoadLaneChangeAcceleration;
	public float _roadLanePosition;
	public int CurrentRoadLane;

	// The road lane this cyclist prefers to take
	// It's -1 unless we're making team actions
	public int TargetLane = -1;

	// Cached from Cyclist.cs and GameplayController.cs to better performance (reduce calls to them)
	private Vector2 _position;
	private Transform transformCache;
	/// <summary>
	/// These are static, and every constructor overwrites them from the same controller, so all
	/// handlers share one map and one set of arrays.
	/// </summary>
	private static Map mapCache;
	private static int mapLengthInTilesCache;
	private static int[] cyclistsAirResistanceBubbleArrayPointer;
	private static int[] cyclistsRoadBlockageArrayPointer;
	private static float[] cyclistsOnRoadVelocityArrayPointer;
	private static int harderToRideInHowSmallGroups;
	private static float ingameClimbersGravityImpact;

	private static float slowDownWhenPerformingSlowDownAction;

	public CyclistPhysicsHandler(Cyclist _cyclist) {
		cyclist = _cyclist;
		transformCache = cyclist.transform;

		mapCache = GameplayController.Instance.Map;
		// Gameplay tiles come two per map tile (UpdateCyclistPositionData halves CurrentTile for
		// road type). The shared arrays are lane-major: index = tile + lane * this value, for
		// lanes 0..8.
		mapLengthInTilesCache = mapCache.LengthInTiles * 2;
		cyclistsAirResistanceBubbleArrayPointer = GameplayController.Instance.Adaptee.CyclistsAirResistanceBubbleArray;
		cyclistsRoadBlockageArrayPointer = GameplayController.Instance.Adaptee.CyclistsRoadBlockageArray;
		cyclistsOnRoadVelocityArrayPointer = GameplayController.Instance.Adaptee.CyclistsOnRoadVelocityArray;
		harderToRideInHowSmallGroups = Singleton<GameDataManager>.Instance.HarderToRideInHowSmallGroups;
		ingameClimbersGravityImpact = Singleton<GameDataManager>.Instance.IngameClimbersGravityImpact;
		slowDownWhenPerformingSlowDownAction = Singleton<GameDataManager>.Instance.SlowDownWhenPerformingSlowDownAction;
	}

	public float ForwardPosition {
		get { return _forwardPosition; }
		set { _forwardPosition = value; }
	}

	public float RoadLanePosition {
		get { return _roadLanePosition; }
		set { _roadLanePosition = value; }
	}

	// Update cyclist position and also update its transform
	public Vector2 Position {
		get { return _position; }
		set {
			// Update values of the coordinates
			ForwardPosition = value.x;
			RoadLanePosition = value.y;
			_position = new Vector2(ForwardPosition, value.y);

			// Update position through heights
			float realHeight = mapCache.GetRoadHeight(ForwardPosition) + value.y - 1.62f;

			// Update cyclist assignment ordering sorting
			float localPositionLayer = (value.y < 0) ? 0:value.y;
			localPositionLayer = localPositionLayer * 10000 + cyclist.AssignedId * 10;

			// Set position to cyclist
			transformCache.localPosition = new Vector3(ForwardPosition - 0.61f, realHeight, localPositionLayer);

			// APPLY CYCLIST ROTATION
			transformCache.localEulerAngles = new Vector3(0, 0, mapCache.GetRoadTilt(ForwardPosition));
		}
	}

	public void Setup() {}

	/// <summary>
	/// PreviousTile = -1 differs from CurrentTile = 0, so the first LateUpdate always refreshes the
	/// road types.
	/// </summary>
	public void Reset() {
		// Reset initial values for these
		forceVector = new Vector2();
		forceAbsoluteValue = 0;
		ForwardVelocity = 60f;

		PreviousTile = -1;				// Not even in the first one
		CurrentTile = 0;
		RoadLaneChangeAcceleration = 0;
		RoadLaneChangeVelocity = 0;
		CurrentRoadLane = 0;

		currentRoadType = MapRoadType.FLAT;
		currentAverageRoadType = MapRoadType.FLAT;

		Group = GameplayController.Instance.Peloton;
	}

	/// <summary>
	/// After the finish the cyclist coasts at its last ForwardVelocity with no forces applied and
	/// no lane change.
	/// </summary>
	public void UpdateWhenFinished() {
		if (cyclist.Finished) {
			float delta = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			Position = Position + new Vector2(
				CalculatePositionDeltaFromVelocity(this.ForwardVelocity, delta, false), 0);
		}
	}

	// Update this cyclist view state for this frame
	public void Update() {
		if (!cyclist.Finished) {
			// Scaling by fast-forward speed makes every rate in this frame run faster with it.
			float delta = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

			// Update road lane velocity (using force applies)
			if (RoadLaneChangeAcceleration == 0) {
				// With no acceleration, a positive lane velocity decays by a fraction 2 * delta
				// per frame. A negative one fails the "< 0" test and is zeroed at once.
				float roadLaneVelocityDecrease = RoadLaneChangeVelocity * delta * 2;
				RoadLaneChangeVelocity = RoadLaneChangeVelocity - roadLaneVelocityDecrease < 0 ? 0 : RoadLaneChangeVelocity - roadLaneVelocityDecrease;
			} else {
				RoadLaneChangeVelocity += RoadLaneChangeAcceleration * delta;
			}

			// Calculate forward velocity (Using force applied)
			float speedCorrectModifier = Helpers.GetCorrectSkillSetSpeedModificator(cyclist);

			// forceAbsoluteValue was computed at the end of the previous Update, so velocity lags
			// the forces by one frame. The result never drops below 24.
			ForwardVelocity += forceAbsoluteValue * delta * 0.1f * speedCorrectModifier;
			if (ForwardVelocity < 24f) {
				ForwardVelocity = 24f;
			}

			// Based on (physics factors for incrementing cyclist forward position and road lane)
			Position = new Vector2(
				                   ForwardPosition + CalculatePositionDeltaFromVelocity(this.ForwardVelocity, delta, cyclist.Group.IsGroupBeingSlowedDown),
				                   Mathf.Min(2.3f,
				                       Mathf.Max(0, RoadLanePosition + RoadLaneChangeVelocity * delta)));

			// Decide to make road lane acceleration or not based on a lot of factors
			bool slowingDownCyclistBecauseOfOtherCyclist = false;
			// Near both ends (tile 0, or within 3 tiles of the end) no lane logic runs and
			// acceleration is 0, so the lookups at CurrentTile + 1 stay in range.
			if (CurrentTile > 0 && CurrentTile < mapLengthInTilesCache - 3) {
				// This cyclist's own LateUpdate counts its tile once, so "> 1" means someone else
				// shares it. The tile ahead counts from "> 0".
				bool probablyBlockedForward = cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane * mapLengthInTilesCache)] > 1;
				// Peloton cyclists that reposition easily ignore the tile ahead.
				if (cyclist.Group.Type != GroupType.PELOTON || !cyclist.ShouldEasilyRepositionInPeloton()) {
					probablyBlockedForward = probablyBlockedForward || cyclistsRoadBlockageArrayPointer[CurrentTile + 1 + (CurrentRoadLane * mapLengthInTilesCache)] > 0;
				}

				if (cyclist.IsPlayerCyclist) {
					/* Find a better way of for players than this, because they
					 * might able to attack if they're behind someone! */
					if (GameplayController.Instance.IsTutorial || (GameplayController.Instance.GameCamera.CameraFollowedCyclist == cyclist && (cyclist.IsInTeamAction() || cyclist.State.GetActionType() == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE))) {
						probablyBlockedForward = false;
					}
				}

				if (probablyBlockedForward) {
					/* We need to try to move to another road lane using
					 * the best possibility, giving a little bit of unpredictability
					 * by sometimes we try another neighbour lane and sometimes not */
					int lessCrowdedRoadLane = PhysicsHelpers.WhichRoadLaneIsLessCrowded(CurrentRoadLane, CurrentTile, mapLengthInTilesCache, cyclistsRoadBlockageArrayPointer, 1);
					int lessCrowdedRoadLaneBlockageMatrixValue = cyclistsRoadBlockageArrayPointer[CurrentTile + lessCrowdedRoadLane * mapLengthInTilesCache];
					// Change lane only into an empty lane. Offensive cyclists do so only once
					// ahead of the peloton's GroupBegining.
					if (lessCrowdedRoadLane != CurrentRoadLane && lessCrowdedRoadLaneBlockageMatrixValue == 0 && (!cyclist.IsOffensive() || cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining)) {
						// The most careful possibility, close not-so-far gap
						if (lessCrowdedRoadLane > CurrentRoadLane) {
							RoadLaneChangeAcceleration = 0.25f;
						} else {
							RoadLaneChangeAcceleration = -0.25f;
						}
					} else if ((cyclist.IsOffensive() || cyclist.State.GetActionType() == CyclistActionType.NONE) && cyclist.Position.x <= GameplayController.Instance.Peloton.GroupBegining) {
						// Attack this cyclist, even if it's blocking way
						slowingDownCyclistBecauseOfOtherCyclist = true;
						// Otherwise push toward lane 0 and flag the slowdown used by the force
						// step below.
						RoadLaneChangeAcceleration = -0.25f;
					} else {
						int mostCrowdedRoadLane = PhysicsHelpers.WhichRoadLaneIsLessCrowded(CurrentRoadLane, CurrentTile,
							                          mapLengthInTilesCache, cyclistsRoadBlockageArrayPointer, 1);
						int mostCrowdedRoadLaneBlockageMatrixValue =
							cyclistsRoadBlockageArrayPointer[CurrentTile + mostCrowdedRoadLane * mapLengthInTilesCache];
						if (mostCrowdedRoadLane != CurrentRoadLane && mostCrowdedRoadLaneBlockageMatrixValue == 0) {
							if (mostCrowdedRoadLane > CurrentRoadLane) {
								RoadLaneChangeAcceleration = 0.25f;
							} else {
								RoadLaneChangeAcceleration = -0.25f;
							}
						} else {
							// Should slow down to avoid hitting the cyclist in front
							float cyclistInFrontVelocity =
								cyclistsOnRoadVelocityArrayPointer[CurrentTile + 1 + CurrentRoadLane * mapLengthInTilesCache];
							// A recorded velocity of 0 means no entry ahead. Otherwise slow only
							// when at least 95% of it. Example: front 40 means slow from 38
							// upward.
							if (cyclistInFrontVelocity > 0 && ForwardVelocity >= cyclistInFrontVelocity * 0.95f) {
								slowingDownCyclistBecauseOfOtherCyclist = true;
							}
						}
					}
				} else {
					// Cleared first, so each branch below only has to set a direction.
					RoadLaneChangeAcceleration = 0;

					// Try reaching objectiveTargetLane if it's defined
					if (TargetLane >= 0) {
						if (TargetLane < CurrentRoadLane) {
							RoadLaneChangeAcceleration = -0.25f;
						} else if (TargetLane > CurrentRoadLane) {
							RoadLaneChangeAcceleration = 0.25f;
						} else {
							RoadLaneChangeAcceleration = 0;
						}
					} else {
						/* Decide if group is late, up or in regular pace
						 * ** and go for the proper road lane */
						if (ForwardVelocity < GameplayController.Instance.Peloton.Velocity * 0.98f) {
							// Let's see if we have a clue of being able to move lefthand: Road lane able to move left AND
							// road lane in front is free AND road lane in front of this one is free
							if (CurrentRoadLane > 0 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + 1 + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0) {
								RoadLaneChangeAcceleration = -0.25f;
							}
						} else if (ForwardVelocity > GameplayController.Instance.Peloton.Velocity * 1.05f) {
							// I dear to say the same thing for right hand
							if (CurrentRoadLane < 8 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + 1 + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0) {
								RoadLaneChangeAcceleration = 0.25f;
							}
						} else if (CurrentRoadLane != 4) {
							if (CurrentRoadLane < 4 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0 &&
							    cyclistsRoadBlockageArrayPointer[CurrentTile + 1 + (CurrentRoadLane + 1) * mapLengthInTilesCache] == 0) {
								RoadLaneChangeAcceleration = 0.25f;
							} else if (CurrentRoadLane > 4 &&
							           cyclistsRoadBlockageArrayPointer[CurrentTile + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0 &&
							           cyclistsRoadBlockageArrayPointer[CurrentTile + 1 + (CurrentRoadLane - 1) * mapLengthInTilesCache] == 0) {
								RoadLaneChangeAcceleration = -0.25f;
							}
						}

						// Later assignments win: this overrides the pace choice, and the
						// air-resistance choice below can override this in turn.
						if (cyclist.State.TryToRideOnLeftSideOfTheRoad) {
							RoadLaneChangeAcceleration = 0.25f;
						}

						// Let's find the road lane with the lowest air resistance and try going there
						int lowestAirResistanceRoadLane = PhysicsHelpers.WhichRoadLaneHasLowestAirResistance(
							CurrentRoadLane, CurrentTile, mapLengthInTilesCache, cyclistsAirResistanceBubbleArrayPointer, 6);
						if (lowestAirResistanceRoadLane != CurrentRoadLane && cyclistsRoadBlockageArrayPointer[CurrentTile + (lowestAirResistanceRoadLane * mapLengthInTilesCache)] == 0) {
							// The most careful possibility, close not-so-far gap
							if (lowestAirResistanceRoadLane > CurrentRoadLane) {
								RoadLaneChangeAcceleration = 0.25f;
							} else {
								RoadLaneChangeAcceleration = -0.25f;
							}
						}
					}
				}
			} else {
				RoadLaneChangeAcceleration = 0;
			}

			// Calculate components for gravity
			int filteredAngle = (((int)transformCache.localEulerAngles.z) + 360) % 360;
			float gravitySin = PhysicsHelpers.TrigonometrySineCache[filteredAngle];
			float gravityCos = PhysicsHelpers.TrigonometryCosineCache[filteredAngle];
			Vector2 effectedGravityVector = new Vector2(gravityCos, gravitySin).normalized;

			// Calculate component for tilting or not
			Vector2 effectedTiltingVector = effectedGravityVector;

			// Calculate gravity using gravity forces with normal gravity
			float height = gravitySin * 9.81f * (cyclist.Data.StaticData.Weight + cyclist.BikeWeight) * 1.6f;
			height = (cyclist.Data.StaticData.Type == CyclistType.CLIMBER && cyclist.Group.Type != GroupType.PELOTON) ? height * ingameClimbersGravityImpact : height;
			Vector2 climbingGravityForceVector = -effectedTiltingVector * height;

			// Calculate air force
			float airForceResistanceModifier = GetAirResistanceModifier(CurrentTile, CurrentRoadLane);

			float cyclistForwardVelocity = ForwardVelocity;
			// The "> 0" guard avoids dividing by zero. Example: threshold 5, group of 1 gives
			// ratio 0.8, so the drag speed is v * 1.44.
			if (cyclist.ShouldBeHarderToRide && harderToRideInHowSmallGroups > 0 && cyclist.Group.CyclistsCount < harderToRideInHowSmallGroups) {
				float outnumberedRatio = 1 - (float)cyclist.Group.CyclistsCount / (float)harderToRideInHowSmallGroups;
				cyclistForwardVelocity = cyclistForwardVelocity * 1.8f * outnumberedRatio;
			}
			// The last factor equals 1.5 - 0.5 * modifier, so modifier 1 gives 1.0 and 1.2 gives
			// 0.9. Example: v = 60 with modifier 1 gives 60 * 60 * 0.05 = 180 times the air
			// modifier.
			float airResistance = cyclistForwardVelocity * cyclistForwardVelocity * 0.05f * airForceResistanceModifier * ((2f - speedCorrectModifier - .5f) * 0.5f + .75f);
			Vector2 airResistanceForceVector = -effectedTiltingVector * airResistance;	// The more velocity the more air resistance (quadratic)

			// Calculate gravity + air force
			Vector2 gravityAndAirForceVector = -(climbingGravityForceVector + airResistanceForceVector);

			/* Define the force vector needed to keep the same velocity
			 * that ~ -(climbingGravityForceVector + airResistance) ~.
			 * And also slow down if the force is just too big causing
			 * a possible negative force vector */
			if (slowingDownCyclistBecauseOfOtherCyclist && cyclist.Group.Type != GroupType.PELOTON) {
				// Outside the peloton, braking is forced by subtracting 16 * velocity. If that
				// leaves no forward push, the pedal force is zero rather than backward.
				float predefinedForce = ForwardVelocity * 16;					// Some sort of slow down really :P
				forceVector = gravityAndAirForceVector - predefinedForce * effectedTiltingVector;
				if (forceVector.x <= 0) {
					forceVector = Vector2.zero;
				}
			} else {
				// Let's make effect of maxForce using different excitation and effort levels
				float maxPossibleForceModifier = cyclist.MaxPossibleForce * 800;										// Max force enabled by maximum not-over-the-edge velocity
				Vector2 maxForceVector = maxPossibleForceModifier * effectedTiltingVector;										// Our maximum force that we can produce in this iteration

				// Predefined force for making team actions that override maxForce
				float predefinedForceFactor = cyclist.State.PredefinedForceFactor();								// It will be > 0 if a team action is making an effect, or just -1

				/* Decide force based on the most"valued" variable */
				if (slowingDownCyclistBecauseOfOtherCyclist && cyclist.Group.Type == GroupType.PELOTON) {
					Vector2 neededForce = cyclist.State.NeededForce(cyclist.Group.Velocity) * effectedTiltingVector + gravityAndAirForceVector;
					// Only the x components are compared; the needed force is capped at the max
					// force.
					forceVector = (neededForce.x <= maxForceVector.x) ? neededForce : maxForceVector;
				} else if (predefinedForceFactor > 0) {
					// If we're on a team action that modifies our maximum possible force
					forceVector = maxForceVector * predefinedForceFactor;
				} else {
					// If we're not in a team action and we're not just slowing down, decide the force
					// we need to apply given our velocity and keep the same velocity
					Vector2 neededForce = cyclist.State.NeededForce(-1) * effectedTiltingVector + gravityAndAirForceVector;
					forceVector = (neededForce.x <= maxForceVector.x) ? neededForce : maxForceVector;

					// In the tutorial the player cyclist always gets the force it needs
					if (cyclist.IsPlayerCyclist && GameplayController.Instance.IsTutorial) {
						// This bypasses the max-force cap entirely.
						forceVector = neededForce;
					}
				}
			}

			// Calculate the resistance + force final vector
			Vector2 totalForceVector = climbingGravityForceVector + airResistanceForceVector + forceVector;

			/* FINALLY calculate total applied
			 * velocity in this iteration as the
			 * sum of the forces
			 * We don't like showing a force on forward = 0;
			 * hence check if we need to modify it to xVector or not */
			ForceVectorMagnitudeCache = forceVector.x <= 0 ? 0 : forceVector.magnitude;
			// This is a signed magnitude with its sign taken from x. It feeds the next frame's
			// velocity change.
			forceAbsoluteValue = totalForceVector.x == 0 ? 0 :
							 totalForceVector.x > 0 ? totalForceVector.magnitude : -totalForceVector.magnitude;
		}
	}

	// Update cyclist position metrics (APPLIED AFTER ALL CYCLISTS UPDATED POSITIONS!)
	public void LateUpdate() {
		if (!cyclist.Finished)
		UpdateCyclistPositionData();
	}

	public void SetRoadLane(int roadLane) {
		CurrentRoadLane = roadLane;
		// Example: lane 4 gives 4 * 2.3 / 9, about 1.02.
		RoadLanePosition = roadLane * (2.3f / 9f);
	}

	private int GetRoadLaneFromRoadLanePosition(float roadLanePosition) {
		// Truncates, then clamps to 0..8; position 2.3 would give 9 and is clamped to 8.
		return Mathf.Min(8, Mathf.Max(0,
			(int)(roadLanePosition * (9f / 2.3f))));
	}

	// This top-middle-bottom shuffling will make the cyclists more distributed
	public void SetStartPosition(bool forceBeingFirst = false) {
		if (GameplayController.Instance.IsTeamTimeTrial) {
			Position = new Vector2(UnityEngine.Random.Range(5f, 9f), 0);
			SetRoadLane(UnityEngine.Random.Range(0, 9));
		} else if (GameplayController.Instance.IsTimeTrial) {
			Position = new Vector2(7f, 0);
			SetRoadLane(4);
		} else if (forceBeingFirst) {
			Position = new Vector2(cyclist.Data.IsTimeRankingJerseyWearer ? 23f : 22f, 0);
			SetRoadLane(cyclist.Data.IsTimeRankingJerseyWearer ? 4 :
				cyclist.Data.IsSprintRankingJerseyWearer ? 1 : 8);
		} else {
			Position = new Vector2(UnityEngine.Random.Range(15f,
										   15f + (GameplayController.Instance.Map.RoadElementWidthInSceneValues * 3)), 0);
			SetRoadLane(UnityEngine.Random.Range(0, 9));
		}
	}

	public GroupPositioning GetGroupPositioning() {
		Group referenceGroup = GameplayController.Instance.Peloton;
		if (this.Group == null || referenceGroup == null) {
			return GroupPositioning.UNKNOWN;
		} else if (referenceGroup.GroupBegining > this.Group.GroupBegining) {
			return GroupPositioning.BEHIND;
		} else {
			return this.Group.PositioningForCyclist(cyclist);
		}
	}

	public MapRoadType GetCurrentAverageRoadType() {
		return currentAverageRoadType;
	}

	public MapRoadType GetCurrentRoadType() {
		return currentRoadType;
	}

	/// <summary>
	/// This must run after every cyclist's Update so the arrays hold this frame's positions before
	/// the next Update reads them. Road types are only looked up when the tile changes.
	/// </summary>
	private void UpdateCyclistPositionData() {
		CurrentTile = GameplayController.Instance.Map.GetRoadTileForGameplay(ForwardPosition);
		CurrentRoadLane = GetRoadLaneFromRoadLanePosition(RoadLanePosition);

		if (PreviousTile != CurrentTile) {
			int roadTile = CurrentTile/2;
			currentRoadType = GameplayController.Instance.Map.GetRoadType(roadTile);
			currentAverageRoadType = GameplayController.Instance.Map.GetAverageRoadType(roadTile);
			PreviousTile = CurrentTile;
		}

		UpdateAirResistanceMatrix();
		UpdateRoadBlockageMatrix();
		UpdateCyclistsOnRoadMatrix();
	}

	/// <summary>
	/// Adds drafting shelter to the 6 tiles behind and up to 3 lanes either side, at strength 50 /
	/// i / |j|, times 1.5 in the peloton. Example: i = 2, j = 3 adds 8. Escape actions leave no
	/// bubble.
	/// </summary>
	private void UpdateAirResistanceMatrix() {
		CyclistActionType action = cyclist.State.GetActionType();

		if (action != CyclistActionType.OFFENSIVE_TRY_ESCAPE && action != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) {
			for (int i = 1; i < 7; i++) {
				for (int j = -3; j <= 3; j++) {
					int nexttile = CurrentTile - i;
					int nextroadlane = CurrentRoadLane - j;
					if (nexttile >= 0 && nexttile < mapLengthInTilesCache && nextroadlane >= 0 && nextroadlane < 9) {
						int offset = nexttile + nextroadlane * mapLengthInTilesCache;
						if (offset >= 0 && offset < cyclistsAirResistanceBubbleArrayPointer.Length) {
							float ez = 50f / i;
							ez = ez / Mathf.Abs(j == 0 ? 1 : j);
							if (cyclist.Group.Type == GroupType.PELOTON) {
								ez = ez * 1.5f;
							}
							cyclistsAirResistanceBubbleArrayPointer[offset] += (int)ez;
						}
					}
				}
			}
		}
	}

	private void UpdateRoadBlockageMatrix() {
		int offset = -1;
		// Tile 0 is never recorded.
		if (CurrentTile > 0 &&
		    CurrentTile < mapLengthInTilesCache &&
		    CurrentRoadLane >= 0 &&
		    CurrentRoadLane < 9) {
			offset = CurrentTile + CurrentRoadLane * mapLengthInTilesCache;

		}

		if (offset >= 0 && offset < cyclistsRoadBlockageArrayPointer.Length) {
			cyclistsRoadBlockageArrayPointer[offset]++;
		}
	}

	private void UpdateCyclistsOnRoadMatrix() {
		int offset = -1;
		if (CurrentTile > 0 &&
		    CurrentTile < mapLengthInTilesCache &&
		    CurrentRoadLane >= 0 &&
		    CurrentRoadLane < 9) {
			offset = CurrentTile + CurrentRoadLane * mapLengthInTilesCache;

		}

		if (offset >= 0 && offset < cyclistsOnRoadVelocityArrayPointer.Length) {
			cyclistsOnRoadVelocityArrayPointer[offset] = cyclist.ForwardVelocity;
		}
	}

	// The modifier effects our forward velocity
	// Air resistance factor between 0.2 and 1 depending on cyclist occupation grade around him
	private float GetAirResistanceModifier(int currentTile, int currentRoadLane) {
		// Falls linearly from 1 at occupation 0 to 0.2 at 100 and above. Example: occupation 50
		// gives 1 - 0.008 * 50 = 0.6.
		float baseResistanceModifier = 0.2f;
		float travelingModifier = 1.0f;
		float immuneOccupation = 100f;
		float occupation = 0;
		if (currentTile > 0 && currentTile < mapLengthInTilesCache - 1 && currentRoadLane >= 0 && currentRoadLane < 9) {
			occupation = cyclistsAirResistanceBubbleArrayPointer[currentTile + (currentRoadLane * mapLengthInTilesCache)];
		}

		if (occupation >= immuneOccupation) {
			return baseResistanceModifier;
		} else {
			return 1 - ((travelingModifier - baseResistanceModifier)/immuneOccupation) * occupation;
		}
	}

	// Actual function and slow down when performing slow down action goes here
	private float CalculatePositionDeltaFromVelocity(float velocity, float deltaTime, bool groupSlowedDown) {
		// Example: velocity 60 with delta 0.016 moves 60 * 0.016 / 12.5 = 0.0768 units.
		return velocity * (groupSlowedDown ? slowDownWhenPerformingSlowDownAction: 1) * (1 / 12.5f) * deltaTime;
	}
}
