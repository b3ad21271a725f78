using System;
using Tutorial;
using UnityEngine;

/// <summary>
/// Keeps this stage's running points and time, and registers every gate tile crossed since the last
/// frame.
/// </summary>
public class CyclistRankingDataHandler {
	// Converts Vuelta data to the "constant data"
	public int VirtualSprintPoints;
	public int VirtualMountainPoints;
	public int VirtualLaVueltaCombinedRankingPoints;
	public float VirtualTotalTime;
	public int VirtualTimeRankingPosition;
	public int VirtualMountainRankingPosition;
	public int VirtualSprintRankingPosition;
	public int VirtualAdditionalRankingPosition            = -1;
	public bool HadTimeRankingJersey;
	public bool HadSprintRankingJersey;
	public bool HadMountainRankingJersey;
	public bool HadAdditionalRankingJersey;

	// Related to data
	private int previousTileForGates;
	private int previousTileForGatesAhead;
	public bool PrefersMountainPoints;

	// Cached for less CPU usage
	private EtapeGateData approachingGate;
	private Map mapReferenceCache;
	/// <summary>
	/// Unlike the physics handler's count, this is LengthInTiles without doubling.
	/// </summary>
	private int mapLenghtInTilesCache;
	private int rawTypeValue;

	// Cyclist reference
	private Cyclist cyclist;

	public CyclistRankingDataHandler(Cyclist _cyclist) {
		cyclist = _cyclist;
		rawTypeValue = GameplayController.Instance.CompetitionRawType;
	}

	public void Setup() {

	}

	// Reset metrics for this new Vuelta
	public void Reset(CyclistData data) {
		// With null data the previous virtual values are kept and only the gate cursors reset.
		if (data != null) {
			VirtualSprintPoints = data.SprintPoints;
			VirtualMountainPoints = data.MountainPoints;
			VirtualTotalTime = data.TotalTime;

			HadTimeRankingJersey = data.IsTimeRankingJerseyWearer;
			HadSprintRankingJersey = data.IsSprintRankingJerseyWearer;
			HadMountainRankingJersey = data.IsMountainRankingJerseyWearer;
			HadAdditionalRankingJersey = data.IsAdditionalRankingJerseyWearer;
			PrefersMountainPoints = cyclist.Data.StaticData.Type == CyclistType.CLIMBER;
		}
		previousTileForGates = 0;
		previousTileForGatesAhead = 0;

		mapReferenceCache = GameplayController.Instance.Map;
		mapLenghtInTilesCache = mapReferenceCache.LengthInTiles;
	}

	// Update current gate reached/passed and approaching gate
	public void Update() {
		int currentTile = cyclist.GetCurrentTile();

		// Make as we pass through a gate
		for (int gateTile = previousTileForGates; gateTile >= 0 && gateTile < currentTile && gateTile < mapLenghtInTilesCache; gateTile++) {
			if (cyclist.IsPlayerCyclist && GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) {
				TutorialData tutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;

				// Head-to-head tutorial steps advance at fixed distances: past tile 50, 75% and
				// 88% of the map.
				if (tutorialData != null && !tutorialData.IsFinished() && tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep == 13 && gateTile > 50) {
					tutorialData.NextStep();
				}

				if (tutorialData != null && !tutorialData.IsFinished() && tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep == 21 && gateTile > mapLenghtInTilesCache*.75f) {
					tutorialData.NextStep();
				}

				if (tutorialData != null && !tutorialData.IsFinished() && tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && tutorialData.CurrentStep == 25 && gateTile > mapLenghtInTilesCache*0.88f) {
					tutorialData.NextStep();
				}
			}

			EtapeGateData gateData = mapReferenceCache.GetGate(gateTile);

			// Handling of gate reaching
			if (gateData != null) {
				float raceTime = GameplayController.Instance.GetCurrentRaceTime();

				// Handling of this cyclist finisher
				if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE) {
					// Update cyclist reference in GameplayController.cs
					if (!cyclist.Finished) {
						// An empty ranking means this is the first finisher. It must be checked
						// before HandleGate adds to the ranking.
						if (cyclist.IsPlayerCyclist && GameplayController.Instance.Map.LastGateData.Ranking.Count <= 0) {
							GameplayController.Instance.PlayWinAnimation(cyclist);
						}
						if (cyclist.IsPlayerCyclist && GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) {
							TutorialData tutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
							if (tutorialData != null) {
								if (tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE) {
									if (tutorialData.CurrentStep <= 7 || tutorialData.CurrentStep == 28) {
										tutorialData.NextStep();
									}
								}
							}
						}
					}
					cyclist.Finished = true;

					// If this team is in a plain race, we need to calculate the end of all
					// cyclists times manually to make life easier for us again! :)
					if (gateData.StaticData.EtapeStaticDataReference.TerrainType == EtapeTerrainType.PLAINS) {
						// On plains, the first finisher clears the shared time. The next one
						// stores raceTime, and later finishers reuse it until it is cleared again.
						if(gateData.Ranking.Count <= 0) {
							GroupManager.CyclistsGroupFinishTime = 0;
						}
						GroupManager.CyclistsGroupFinishTime = GroupManager.CyclistsGroupFinishTime > 0 ? GroupManager.CyclistsGroupFinishTime : raceTime;
						raceTime = GroupManager.CyclistsGroupFinishTime;
					}
				}

				// Handle gate we just reached
				int listRank = HandleGate(gateData, raceTime);

				// If this gate is a finishing line we need recordeed
				// the fact that the peloton or Group finished
				if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE) {
					// If the cyclist at index listRank trails this one by more than the merging
					// gap, clear the shared time so the next finisher gets its own.
					if (gateData.StaticData.EtapeStaticDataReference.TerrainType == EtapeTerrainType.PLAINS && listRank < GameplayController.Instance.Cyclists.Count) {
						if (GameplayController.Instance.Cyclists[listRank].Position.x + Globals.GROUPS_MERGING_GAP <
							cyclist.Position.x) {
							GroupManager.CyclistsGroupFinishTime = 0;
						}
					}
				}
			}

			previousTileForGates = currentTile;
		}

		// And as we get closer (will happen quicker than the previous one)
		for (int gateTile = previousTileForGatesAhead; gateTile >= 0 && gateTile < currentTile + 65 && gateTile < mapLenghtInTilesCache; gateTile++) {
			EtapeGateData gateData = mapReferenceCache.GetGate(gateTile);

			if (gateData != null) {
				// Update gate UI
				if (cyclist.IsPlayerCyclist) {
					GameplayUI.Instance.TopUI.GateApproachingNotification.ShowNotification(gateData);
				}

				// Update approaching gate
				approachingGate = gateData;
			}
			previousTileForGatesAhead = currentTile + 65;
		}
	}

	// Every time a new gate is reached this is called
	public virtual int HandleGate(EtapeGateData gateData, float time, CyclistData overrideAssigmentCyclistData = null, int overrideCyclistAssignedId = -1) {
		// listRank is 1-based. Adding rank / 1000 breaks ties: the 3rd finisher gets +0.003.
		gateData.Ranking.Add(overrideAssigmentCyclistData != null ? overrideCyclistAssignedId : cyclist.AssignedId);
		int listRank = gateData.Ranking.Count;
		time += listRank / 1000f;
		if (gateData.StaticData.IsFinishLine) {
			// Finish order bonus time not the flattest but still easy/important to do so!
			int ranking = listRank - 1;
			EtapeGateTypeStaticData typeData = Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(rawTypeValue) ? Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary[rawTypeValue] : null;
			if (typeData != null && ranking >= 0 && ranking < typeData.BonusTimeOnArrival.Length) {
				time -= typeData.BonusTimeOnArrival[ranking];
			}
		}
		gateData.CyclistsTime.Add(time);

		// Here we calculate the type of gate and assign the points for it totally difference of style
		int sprintPoints = StatisticsHelper.SprintPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gateData.StaticData, listRank, rawTypeValue);
		int mountainPoints = StatisticsHelper.MountainPointForGate(GameplayController.Instance.Map.EtapeData.StaticData, gateData.StaticData, listRank, rawTypeValue);

		// Call a function to handle cyclist reaching a gate before anything else, so this can be updated
		// Because later statistics helpers will need it and be surprised :)
		cyclist.OnGatePassed(gateData, listRank, mountainPoints, sprintPoints);

		// See the caller and make statistics after gate is reached so it can be handled when requesting the statistics in the near future!

		// Hook to GameplayController.Instance.Cyclists.Statistics.MountainRanking.Add(this.cyclist);
		// Create the ranking if it doesn't exist and add this references to it
		if (mountainPoints > 0) {
			if (cyclist.IsPlayerCyclist) {
				Singleton<SoundManager>.Instance.PlaySound("COLLECT_POINTS", false);
			}
			if (overrideAssigmentCyclistData != null) {
				overrideAssigmentCyclistData.MountainPoints += mountainPoints;
			} else {
				VirtualMountainPoints += mountainPoints;
			}
			Singleton<StatisticsHelper>.Instance.ReorderMountainRanking(cyclist);
		}

		// Hook to GameplayController.Instance.Cyclists.Statistics.SprintRanking.Add(this.cyclist);
		if (sprintPoints > 0) {
			if (cyclist.IsPlayerCyclist) {
				Singleton<SoundManager>.Instance.PlaySound("COLLECT_POINTS", false);
			}
			if (overrideAssigmentCyclistData != null) {
				overrideAssigmentCyclistData.SprintPoints += sprintPoints;
			} else {
				VirtualSprintPoints += sprintPoints;
			}
			Singleton<StatisticsHelper>.Instance.ReorderSprintRanking(cyclist);
		}

		// Always added anyway
		if (gateData.StaticData.IsFinishLine || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE) {
			if (cyclist.IsPlayerCyclist && cyclist.Data == GameplayController.Instance.Cyclists[0].Data) {
				Singleton<SoundManager>.Instance.PlaySound("STAGE_VICTORY", false);
			}
			// Calculate total calculated time
			if (overrideAssigmentCyclistData != null) {
				overrideAssigmentCyclistData.TotalTime += time;
			} else {
				// Overwrites rather than accumulates: base total plus this stage's time. The
				// override path accumulates instead.
				VirtualTotalTime = cyclist.Data.TotalTime + time;
			}
		}

		return listRank;
	}

	public bool IsApproachingAGate() {
		return approachingGate != null && approachingGate.StaticData.TilePosition > cyclist.GetCurrentTile();
	}

	public bool ApproachingAGateIsAFinishLine() {
		return approachingGate != null && approachingGate.StaticData.IsFinishLine;
	}
}
