/*
 * Runs a scripted tutorial race on top of the normal gameplay handler. The constructor picks an
 * entry step from whichever TutorialController flag is set, and StartGame advances past it. Each
 * later step is entered through SetNextTutorialStep, which increments TutorialStep, switches the
 * tutorial UI and runs that tutorial's setup: pausing with a near-zero timeScale, offering actions
 * or moving cyclists. On each Update a per-tutorial routine checks whether the player did what the
 * step asks and taps the step UI, or nudges positions, actions and energy so the scripted
 * situation holds. The last step of a tutorial flips the controller flags, records progress in the
 * player profile and finishes the race.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using FenvaLin.Localization;
using UnityEngine;

public class GameplayControllerHandlerTutorial : GameplayControllerHandlerNormal {
	/// <summary>
	/// Current step of the active tutorial. It is advanced by adding one to its integer value and
	/// compared with &lt;=, so the declaration order of IngameTutorialStep defines the sequence.
	/// </summary>
	public IngameTutorialStep TutorialStep;

	/// <summary>
	/// Cyclist the camera followed when I2_LEADER_BADGE_EXPLANATION began; the drag-and-drop step
	/// ends once the camera follows anyone else.
	/// </summary>
	private Cyclist initialLeader;

	/// <summary>
	/// Player cyclist seen carrying supplies in tutorial III. Only UpdateTutorialIII writes this
	/// field; the local of the same name in SetNextTutorial3Step shadows it and leaves it
	/// unchanged.
	/// </summary>
	private Cyclist recoveryCyclist;

	/// <summary>
	/// Action the followed cyclist must take in the current explanation or waiting step. It is set
	/// on entering an explanation step, checked by the Update routines and forced by
	/// ControlTheGameWhileWaiting.
	/// </summary>
	private CyclistActionType neededAction;

	/// <summary>
	/// UI of the current explanation step, tapped by the Update routines once the followed cyclist
	/// takes neededAction.
	/// </summary>
	IngameTutorialStepUI tutorialStepUI;

	/// <summary>
	/// Unscaled seconds the player has kept a group followed in the I4 hold-group step; past 2
	/// seconds the step advances.
	/// </summary>
	private float holdingGroupTimer;

	/// <summary>
	/// Localization key last used for the hold-group text. The text is rewritten only when the key
	/// changes, not on every frame.
	/// </summary>
	private string currentText;

	public GameplayControllerHandlerTutorial(GameplayController _adapter) : base (_adapter) {
		if (TutorialController.INGAME_TUTORIAL_II) {
			TutorialStep = IngameTutorialStep.I2_START;
		} else if (TutorialController.INGAME_TUTORIAL_III) {
			TutorialStep = IngameTutorialStep.I3_START;
		} else if (TutorialController.INGAME_TUTORIAL_IV) {
			TutorialStep = IngameTutorialStep.I4_START;
		} else if (TutorialController.INGAME_TUTORIAL_V || TutorialController.TUTORIAL_BREAK_I) {
			TutorialStep = IngameTutorialStep.I5_START;
		}
	}

	/// <summary>
	/// Builds the race field from up to 8 static teams, with the player's first team appended last.
	/// </summary>
	protected override void InstantiateCyclistsAndTeams () {
		List<TeamData> teamDataList = new List<TeamData>();
		// The i < 8 bound caps the AI teams, so the list holds at most 9 teams.
		for (int i = 0; i < Singleton<GameDataManager>.Instance.TeamsStaticDataList.Count && i < 8; i++ ) {
			teamDataList.Add(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[i], false, false));
		}
		teamDataList.Add (Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]);

		// With no static teams the list holds only the player's team, and this assertion fails.
		Helpers.AssertError(teamDataList != null && teamDataList.Count > 1, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - teams list is empty or less than 2 teams!");

		GameObject cyclistsObject = new GameObject ("Cyclists");

		// Both arrays get 5 slots per team, 45 with 9 teams. Active and inactive cyclists draw ids
		// from the same counter, so every cyclist takes one id.
		cyclistsOrderedById = new Cyclist[teamDataList.Count * 5];
		cyclistsOrderedByIdInactives = new Cyclist[teamDataList.Count * 5];

		int cyclistId = 0;
		foreach (TeamData teamData in teamDataList) {

			Team teamObj = new Team(teamData);

			if (GameplayController.Instance.ShouldOptimizePerformance) {

				// Adding 10000 for a leader sorts leaders first unless two flat-plus-mountain stat
				// sums differ by more than 10000. The strongest riders then come next.
				List<CyclistData> cyclists = teamData.Cyclists.OrderByDescending (
					c => ((c.IsLeader() ? 10000 : 0) + (c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining)) ).ToList ();
				Helpers.AssertError(cyclists.Count == 5, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");

				// The player keeps all 5 riders and AI teams keep their top 3. With 8 AI teams
				// that is 5 + 8 × 3 = 29 active cyclists, and the remaining 10 become inactive.
				int maximumCyclistsPerTeam = teamData.IsPlayerTeam ? 5 : 3;
				for (int i = 0; i < cyclists.Count; i++) {
					if (i < maximumCyclistsPerTeam) {
						Cyclist cyclist = CreateCyclistObject (cyclists [i], cyclistsObject, cyclistId++, teamData.IsPlayerTeam);
						teamObj.AddCyclist (cyclist);
					} else {
						Cyclist cyclistInactive = CreateInactiveCyclistObject (cyclists [i], cyclistId++, teamData.IsPlayerTeam); 
						teamObj.InactiveCyclists.Add (cyclistInactive);
					}

				}
			} else {

				// Sorting by a bool in descending order puts leaders (true) before the others.
				List<CyclistData> cyclists = teamData.Cyclists.OrderByDescending (
					c => c.IsLeader ()).ToList ();
				foreach (CyclistData cyclistData in cyclists) {
					Cyclist cyclist = CreateCyclistObject (cyclistData, cyclistsObject, cyclistId++, teamData.IsPlayerTeam);
					teamObj.AddCyclist (cyclist);
				}
			}
		
			// Init runs after every rider has been added, so it sees the full team.
			teamObj.Init ();
			adapter.Teams.Add (teamObj);
		}
		cyclistsObject.transform.localPosition = new Vector3 (10000, 10000, 10000);
	}

	public override void StartGame () {
		base.StartGame ();

		SetNextTutorialStep ();
	}

	/// <summary>
	/// Base gameplay updates first, and then the tutorial routine adjusts its results. Tutorial V
	/// has no per-frame routine here.
	/// </summary>
	public override void Update () {
		base.Update ();

		if (TutorialController.INGAME_TUTORIAL_I) {
			UpdateTutorialI ();
		} else if (TutorialController.INGAME_TUTORIAL_II) {
			UpdateTutorialII ();
		} else if (TutorialController.INGAME_TUTORIAL_III) {
			UpdateTutorialIII ();
		} else if (TutorialController.INGAME_TUTORIAL_IV) {
			UpdateTutorialIV ();
		}
	}

	private void UpdateTutorialI () {
		// Every step up to and including I1_LEADER_RULE_EXPLANATION_1, by enum order, runs at
		// normal time.
		if (TutorialStep <= IngameTutorialStep.I1_LEADER_RULE_EXPLANATION_1) {
			Time.timeScale = 1;
		} else if (TutorialStep == IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION
		           || TutorialStep == IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_2
		           || TutorialStep == IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_3
		           || TutorialStep == IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_4) {

			// Setting fast-forward to 0 and timeScale to 0.00001 freezes the race while the
			// explanation is read. The same pair appears throughout this file as the pause.
			GameplayController.Instance.SetFastForwardingSpeed (0); 
			Time.timeScale = 0.00001f;

			// The step advances once the game raises an in-game notification, which here marks the
			// player's leader selection.
			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible ()) {
				TutorialUI.Instance.Tapped ();
			}

			return;
		} 
		else if (TutorialStep == IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_EXPLANATION) {
			
			GameplayController.Instance.SetFastForwardingSpeed (0); 
			Time.timeScale = 0.00001f;

			// The step ends only when the followed cyclist's current action matches the one this
			// step asked for.
			CyclistActionType currentCyclistAction = GameplayController.Instance.GameCamera.CameraFollowedCyclist.State.GetActionType();
			if (currentCyclistAction == neededAction) {
				tutorialStepUI.Tapped ();
			}	

			return;
		} 
		else if (TutorialStep == IngameTutorialStep.I1_RIDE_WITH_TRAIN_A_WHILE
		         || TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_A_WHILE
		         || TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE
		         || TutorialStep == IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_A_WHILE) {
			
			// Waiting steps keep the race running with neededAction forced and the player's energy
			// topped up.
			ControlTheGameWhileWaiting ();

			// During the sprint-with-teammate wait, any player cyclist not on a sprint action is
			// reset to the finishing-recovery action, so the group stays on the taught behaviour.
			if (TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE) {
				//Altering the group pace to Recover whenever the player selects something that is not a Sprinting action
				for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
					CyclistActionType playerCyclistAction = GameplayController.Instance.PlayerCyclists[i].State.GetActionType();
					if (playerCyclistAction != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
					    && playerCyclistAction != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE
					    && playerCyclistAction != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
						CyclistState.MakeAction (GameplayController.Instance.PlayerCyclists [i], CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
					}
				}
			}

			// During the give-all wait, player cyclists may only give all or recover, and any
			// other action is replaced by recovery.
			if(TutorialStep == IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_A_WHILE) {
				for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
					CyclistActionType playerCyclistAction = GameplayController.Instance.PlayerCyclists[i].State.GetActionType();
					if(playerCyclistAction != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE 
					   && playerCyclistAction != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
						CyclistState.MakeAction(GameplayController.Instance.PlayerCyclists[i], CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
					}
				}
				
				//Slowing down the opponents' cyclists so they stay somewhat behind
				for (int i = 0; i < adapter.Cyclists.Count; i++) {
					Cyclist cyclist = adapter.Cyclists[i];
					if(!cyclist.IsPlayerCyclist) { 
						// Opponents ahead of the followed cyclist lose 1 unit per second of game
						// time. For example, at deltaTime 0.02 an opponent ahead moves back 0.02
						// this frame.
						if(cyclist.Position.x > GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x) {
							cyclist.Position = cyclist.Position + new Vector2(-1.0f * Time.deltaTime, 0);
						}
					}
				}
			} 
		}
	}

	/// <summary>
	/// Mirrors UpdateTutorialI and adds the leader-badge steps at the start of tutorial II.
	/// </summary>
	private void UpdateTutorialII () {

		// The badge explanation ends as soon as the controller reports that a leader is being
		// selected.
		if (TutorialStep == IngameTutorialStep.I2_LEADER_BADGE_EXPLANATION && GameplayController.Instance.LeaderIsBeingSelected) {
			TutorialUI.Instance.I2_LEADER_BADGE_EXPLANATION.Tapped ();
		} else if (TutorialStep == IngameTutorialStep.I2_LEADER_BADGE_DRAG_AND_DROP) {
			
			GameplayController.Instance.SetFastForwardingSpeed (0); 
			Time.timeScale = 0.00001f;

			// initialLeader was captured on entering I2_LEADER_BADGE_EXPLANATION. Dropping the
			// badge on another rider changes the followed cyclist, and that ends this step.
			if (initialLeader != adapter.GameCamera.CameraFollowedCyclist) {
				TutorialUI.Instance.I2_LEADER_BADGE_DRAG_AND_DROP.Tapped ();
			}

			return;
		}

		else if (TutorialStep == IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION 
		         || TutorialStep == IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_2 
		         || TutorialStep == IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_3
		         || TutorialStep == IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_4) {

			GameplayController.Instance.SetFastForwardingSpeed (0);
			Time.timeScale = 0.00001f;

			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				TutorialUI.Instance.Tapped ();
			}

			return;
		} 

		else if (TutorialStep == IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION
		         || TutorialStep == IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_EXPLANATION) {

			GameplayController.Instance.SetFastForwardingSpeed (0);
			Time.timeScale = 0.00001f;

			// Same check as in tutorial I: the step advances once the followed cyclist's action
			// equals neededAction.
			CyclistActionType currentCyclistAction = GameplayController.Instance.GameCamera.CameraFollowedCyclist.State.GetActionType();
			if (currentCyclistAction == neededAction) {
				tutorialStepUI.Tapped ();
			}	

			return;
		} 
		else if (TutorialStep == IngameTutorialStep.I2_RIDE_WITH_TRAIN_A_WHILE
		         || TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_A_WHILE
		         || TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE
		         || TutorialStep == IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_A_WHILE) {
			
			// These waiting branches repeat tutorial I: forced action, energy refill, action
			// filtering and holding opponents back.
			ControlTheGameWhileWaiting ();

			if (TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE) {
				//Altering the group pace to Recover whenever the player selects something that is not a Sprinting action
				for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
					CyclistActionType playerCyclistAction = GameplayController.Instance.PlayerCyclists[i].State.GetActionType();
					if (playerCyclistAction != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
					    && playerCyclistAction != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE
					    && playerCyclistAction != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
						CyclistState.MakeAction (GameplayController.Instance.PlayerCyclists [i], CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
					}
				}
			}
			
			if(TutorialStep == IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_A_WHILE) {
				for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
					CyclistActionType playerCyclistAction = GameplayController.Instance.PlayerCyclists[i].State.GetActionType();
					if(playerCyclistAction != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE 
					   && playerCyclistAction != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
						CyclistState.MakeAction(GameplayController.Instance.PlayerCyclists[i], CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
					}
				}

				//Slowing down the opponents' cyclists so they stay somewhat behind
				for (int i = 0; i < adapter.Cyclists.Count; i++) {
					Cyclist cyclist = adapter.Cyclists[i];
					if(!cyclist.IsPlayerCyclist) { 
						if(cyclist.Position.x > GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x) {
							cyclist.Position = cyclist.Position + new Vector2(-1.0f * Time.deltaTime, 0);
						}
					}
				}
			} 
		}
	}

	/// <summary>
	/// Tutorial III watches for a supply run to start and then for it to end.
	/// </summary>
	private void UpdateTutorialIII () {
		if (TutorialStep == IngameTutorialStep.I3_BRING_SUPPLIES) {
			// Searched on every frame of this step. The first player cyclist found carrying
			// supplies is stored, highlighted in green and the step advances.
			recoveryCyclist = GameplayController.Instance.PlayerCyclists.Find (c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
			if (recoveryCyclist != null) {
				recoveryCyclist.SetIndicatorActive (true);
				recoveryCyclist.SelectionIndicator.color = Color.green;
				TutorialUI.Instance.Tapped ();
			}
			return;
		}
		else if (TutorialStep == IngameTutorialStep.I3_WAIT_FOR_RIDER_COMBACK && recoveryCyclist.State.GetActionType() != CyclistActionType.RECOVER_BRING_SUPPLIES) {
			recoveryCyclist.SetIndicatorActive (false);
			TutorialUI.Instance.Tapped ();
		}
	}

	/// <summary>
	/// Tutorial IV shapes an escape scenario by moving cyclists and forcing actions from frame to
	/// frame.
	/// </summary>
	private void UpdateTutorialIV () {
		if (TutorialStep == IngameTutorialStep.I4_SOMEONE_ESCAPING) {
			// The escaper was given OFFENSIVE_TRY_ESCAPE on entering the step and is found again
			// by that action, then pushed forward 2 units per second.
			Cyclist escapingCyclist = GameplayController.Instance.Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE);	
			escapingCyclist.Position = escapingCyclist.Position + new Vector2(2.0f * Time.deltaTime, 0);
		}
		else if (TutorialStep == IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE) {
			// The step ends once any player cyclist is on the slow-down-group-ahead order.
			Cyclist slowingDownCyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
			if (slowingDownCyclist != null) {
				TutorialUI.Instance.Tapped();
			}
		} 
		else if (TutorialStep == IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE) {
			// The sprinter teammate is kept on the slow-down order and moved forward 2 units per
			// second while behind Cyclists[0].
			Cyclist teammate = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);

			CyclistActionType teammateAction = teammate.State.GetActionType();
			if(teammateAction != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD) {
				CyclistState.MakeAction(teammate, CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
			}

			if(adapter.Cyclists[0].Position.x > teammate.Position.x) { 
				teammate.Position = teammate.Position + new Vector2(2.0f * Time.deltaTime, 0);	
			}

			for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
				// Energy grows by 500 per second (10000 × 0.05) and is clamped to 2000..10000. At
				// 1000 it jumps to 2000, and at 9990 with deltaTime 0.1 it reaches 10040, which
				// clamps to 10000.
				GameplayController.Instance.PlayerCyclists[i].VirtualEnergy = Mathf.Clamp(GameplayController.Instance.PlayerCyclists[i].VirtualEnergy + Time.deltaTime * 10000f * 0.05f, 
				                                                                          2000f, 
				                                                                          10000f);
			}

			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				GameplayUI.Instance.TopUI.InGameNotificationController.HideNotification();
			}
		}
		else if (TutorialStep == IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE) {

			// Front cyclists advance by deltaTime times the fast-forward speed. This step is
			// entered with speed 0, so they move only while that speed is non-zero.
			float moveDistance = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
			GameplayController.Instance.Cyclists[0].Position = GameplayController.Instance.Cyclists[0].Position + new Vector2(moveDistance, 0);
			GameplayController.Instance.Cyclists[1].Position = GameplayController.Instance.Cyclists[1].Position + new Vector2(moveDistance, 0);

			// The step starts at timeScale 1 so the action-selection animation can play; once it
			// finishes, the race is frozen. The exact float comparison works because the same
			// literal is assigned.
			if (Time.timeScale != 0.00001f
			    && GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.IsAnimationFinished()) {
				Time.timeScale = 0.00001f;
			}

			// If the action prompt was closed, the sprinter's two escape choices are shown again,
			// so a choice stays on screen.
			if (!GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				Cyclist teammate = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
				GameplayUI.Instance.TopUI.DisplayPossibleActions(teammate, new List<CyclistActionType>() {CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP}, false);
			}
		}
		else if (TutorialStep == IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS) {
			if (Time.timeScale != 0.00001f
			    && GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.IsAnimationFinished()) {
				Time.timeScale = 0.00001f;
			}

			if (!GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				Cyclist teammate = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
				GameplayUI.Instance.TopUI.DisplayPossibleActions(teammate, new List<CyclistActionType>() {CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP}, false);
			}

			// A non-null temporary group means the player is holding a group. The timer uses
			// unscaled time because timeScale is nearly zero here.
			if(GameplayController.Instance.GameCamera.TemporaryFollowedGroup != null) {
				holdingGroupTimer += Time.unscaledDeltaTime;
				if(holdingGroupTimer > 2) {
					SetNextTutorialStep();
				}

				// The key check writes the localized text once per change of hold state, not on
				// every frame.
				if (currentText != "ID_INGAME_TUTORIAL_4_TAP_GROUP_3") {
					currentText = "ID_INGAME_TUTORIAL_4_TAP_GROUP_3";
					TutorialUI.Instance.I4_HOLD_GROUP_INSTRUCTIONS.tutorialText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString ("ID_INGAME_TUTORIAL_4_TAP_GROUP_3");
				}
			} else {
				// Releasing the group restarts the 2-second count and restores the combined
				// instruction text. That text is stored under the key of its second part.
				holdingGroupTimer = 0;

				if (currentText != "ID_INGAME_TUTORIAL_4_TAP_GROUP_2") {
					currentText = "ID_INGAME_TUTORIAL_4_TAP_GROUP_2";
					TutorialUI.Instance.I4_HOLD_GROUP_INSTRUCTIONS.tutorialText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString ("ID_INGAME_TUTORIAL_4_TAP_GROUP_1") + "\n" + Singleton<LocalizationManager>.Instance.GetLocalizedString ("ID_INGAME_TUTORIAL_4_TAP_GROUP_2");
				}
			}
		}
		else if (TutorialStep == IngameTutorialStep.I4_FINISH_CLOSE) {

			// Any notification that appears is replaced by the sprinter's own actions, with
			// give-all added if missing, and then the notification is hidden.
			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				Cyclist teammate = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
				List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions (teammate);
				if (!possibleActions.Contains (CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)) {
					possibleActions.Add (CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
				}
				GameplayUI.Instance.TopUI.DisplayPossibleActions (teammate, possibleActions, false);
				GameplayUI.Instance.TopUI.HideNotification();
			}

			// The step ends when any player cyclist is giving all.
			if(GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) != null) {
				TutorialUI.Instance.Tapped();
			}
		}
		else if (TutorialStep == IngameTutorialStep.I4_HOLD_MINIMAP_GROUP) {

			// Pulls Cyclists[0] back 3 units per second unless it belongs to the player.
			// Cyclists[1] is pulled back 2 units per second, but only while it is ahead of
			// Cyclists[0].
			if(!GameplayController.Instance.Cyclists[0].IsPlayerCyclist) {
				GameplayController.Instance.Cyclists[0].Position = GameplayController.Instance.Cyclists[0].Position - new Vector2(3 * Time.deltaTime, 0);
			}

			if(!GameplayController.Instance.Cyclists[1].IsPlayerCyclist) {
				if(GameplayController.Instance.Cyclists[1].Position.x > GameplayController.Instance.Cyclists[0].Position.x) { 
					GameplayController.Instance.Cyclists[1].Position = GameplayController.Instance.Cyclists[1].Position - new Vector2(2 * Time.deltaTime, 0);
				}
			}
		}
	}

	private void ControlTheGameWhileWaiting () {
		// The race runs at fast-forward 0.6 and normal time until Cyclists[0] has finished.
		if (!GameplayController.Instance.Cyclists[0].Finished) {
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
		}
		CyclistActionType currentCyclistAction = GameplayController.Instance.GameCamera.CameraFollowedCyclist.State.GetActionType();
		// Re-applies neededAction whenever the followed cyclist has dropped it, so the waiting
		// step shows the taught action.
		if(currentCyclistAction != neededAction) {
			CyclistState.MakeAction(GameplayController.Instance.GameCamera.CameraFollowedCyclist, neededAction);
		}

		// Same refill as in tutorial IV: 500 energy per second, clamped to 2000..10000.
		for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
			GameplayController.Instance.PlayerCyclists[i].VirtualEnergy = Mathf.Clamp(GameplayController.Instance.PlayerCyclists[i].VirtualEnergy + Time.deltaTime * 10000f * 0.05f, 
			                                                                          2000f, 
			                                                                          10000f);
		}

		// Notifications are hidden on every frame so no decision prompt interrupts the wait.
		if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
			GameplayUI.Instance.TopUI.InGameNotificationController.HideNotification();
		}
	}

	/// <summary>
	/// Called by the tutorial UI when a step is completed.
	/// </summary>
	public override void TutorialActionDone () {
		// A step advances if the race is paused, where fast-forward 0 is below 0.1, or if it is a
		// running step from IsTutorialStepWithoutPause. At 0.6 in any other step, the call is
		// ignored.
		if (GameplayController.Instance.GetFastForwardingSpeed() < 0.1f || IsTutorialStepWithoutPause()) {
			SetNextTutorialStep ();
		}
	}

	/// <summary>
	/// Lists the steps that play with the race running, where a completed action may advance the
	/// tutorial without a pause.
	/// </summary>
	private bool IsTutorialStepWithoutPause () {
		bool tut1 = TutorialStep == IngameTutorialStep.I1_RIDE_WITH_TRAIN_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_A_WHILE;

		bool tut2 = TutorialStep == IngameTutorialStep.I2_RIDE_WITH_TRAIN_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE ||
		            TutorialStep == IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_A_WHILE;


		bool tut3 = TutorialStep == IngameTutorialStep.I3_WAIT_FOR_GETTING_SUPPLIES ||
		            TutorialStep == IngameTutorialStep.I3_WAIT_FOR_RIDER_COMBACK ||
					TutorialStep == IngameTutorialStep.I3_END_THE_RACE ||
					TutorialStep == IngameTutorialStep.I3_WAITING_FOR_END;
		
		bool tut4 = TutorialStep == IngameTutorialStep.I4_SOMEONE_ESCAPING || 
					TutorialStep == IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE || 
					TutorialStep == IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE ||
					TutorialStep == IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS ||
					TutorialStep == IngameTutorialStep.I4_WAIT_FOR_FINISH_LINE ||
					TutorialStep == IngameTutorialStep.I4_HOLD_MINIMAP_GROUP;

		return tut1 || tut2 || tut3 || tut4;
	}

	/// <summary>
	/// The step is incremented and the UI switched first, and then that tutorial's setup runs for
	/// the new step. Tutorial V has no setup branch.
	/// </summary>
	public void SetNextTutorialStep() {
		TutorialStep = GetNextTutorialStep (TutorialStep);

		TutorialUI.Instance.SetUIForStep (TutorialStep);

		if (TutorialController.INGAME_TUTORIAL_I) {
			SetNextTutorial1Step(TutorialStep);
		} else if (TutorialController.INGAME_TUTORIAL_II) {
			SetNextTutorial2Step (TutorialStep);
		} else if (TutorialController.INGAME_TUTORIAL_III) {
			SetNextTutorial3Step(TutorialStep);
		} else if (TutorialController.INGAME_TUTORIAL_IV) {
			SetNextTutorial4Step(TutorialStep);
		}
	}

	/// <summary>
	/// The parameter shadows the field and holds the same, just-advanced value.
	/// </summary>
	private void SetNextTutorial1Step(IngameTutorialStep TutorialStep) {
		// Every step is entered paused; the waiting and end cases below set the race running
		// again.
		GameplayController.Instance.SetFastForwardingSpeed (0);
		Time.timeScale = 0.00001f;
		switch (TutorialStep) {
		case IngameTutorialStep.I1_LEADER_RULE_EXPLANATION_1:
			// Hides the player cyclists' name labels while the leader rule is explained; the next
			// step shows them again.
			for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
				GameplayController.Instance.PlayerCyclists[i].NameLabel.gameObject.SetActive(false);
				GameplayController.Instance.PlayerCyclists[i].NameLabelShadow.gameObject.SetActive(false);
			}
			//Different leader because of grouping optimization
			GameplayController.Instance.GameCamera.SetCameraFollowedCyclist (GameplayUI.Instance.TopUI.GetCyclistBasedOnOrder(2), false, false);
			break;
		case IngameTutorialStep.I1_LEADER_RULE_EXPLANATION_2:
			for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
				GameplayController.Instance.PlayerCyclists[i].NameLabel.gameObject.SetActive(true);
				GameplayController.Instance.PlayerCyclists[i].NameLabelShadow.gameObject.SetActive(true);
			}
			break;
		case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION:
			(TutorialUI.Instance.I1_SELECT_LEADER_EXPLANATION as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			// The foremost opponent by x is told to create a train, so the following explanation
			// has a train to show.
			Cyclist sprinterFirst = GameplayController.Instance.Cyclists.FindAll(c => !c.IsPlayerCyclist).OrderByDescending(c => c.Position.x).ToList()[0];
			CyclistState.MakeAction (sprinterFirst, CyclistActionType.SPRINTING_CREATE_TRAIN);
			break;
		case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_2:
			(TutorialUI.Instance.I1_SELECT_LEADER_EXPLANATION_2 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			// Adding 5000 to opponents creating a train favours them. For example, a train-builder
			// at x = 100 scores 5100 and beats a rider at x = 300 with 300, so it is given the
			// attack-with-train action.
			Cyclist sprinterSecond = GameplayController.Instance.Cyclists.FindAll(c => !c.IsPlayerCyclist).OrderByDescending(c => c.Position.x + (c.State.GetActionType() == CyclistActionType.SPRINTING_CREATE_TRAIN ? 5000 : 0)).ToList()[0];
			CyclistState.MakeAction (sprinterSecond, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN);
			break;
		case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_3:
			(TutorialUI.Instance.I1_SELECT_LEADER_EXPLANATION_3 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			break;
		case IngameTutorialStep.I1_SELECT_LEADER_EXPLANATION_4:
			(TutorialUI.Instance.I1_SELECT_LEADER_EXPLANATION_4 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			break;

		case IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION:
		case IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION:
		case IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION:
		case IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_EXPLANATION:
			Cyclist firstCyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
			List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions (firstCyclist);
			bool additionalActionUI = false;
			// Maps each explanation step to the action the followed cyclist must choose.
			neededAction = TutorialStep == IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION ? CyclistActionType.SPRINTING_CREATE_TRAIN
				: TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN
					: TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION ? CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
					: CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
			// If that action isn't currently possible it is added, and the action list is shown
			// again so the player can pick it.
			if (!possibleActions.Contains(neededAction)) {
				possibleActions.Add(neededAction);
				additionalActionUI = true;
			}
			// Without an added action, the list is shown only when no notification is already
			// visible.
			if (additionalActionUI || !GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible())
				GameplayUI.Instance.TopUI.DisplayPossibleActions (firstCyclist, possibleActions, false);
			// Stores the explanation UI that UpdateTutorialI taps once neededAction is taken.
			tutorialStepUI = TutorialStep == IngameTutorialStep.I1_CREATE_TRAIN_EXPLANATION ? TutorialUI.Instance.I1_CREATE_TRAIN_EXPLANATION :
				TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_EXPLANATION ? TutorialUI.Instance.I1_ATTACK_WITH_TRAIN_EXPLANATION :
				TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_EXPLANATION ? TutorialUI.Instance.I1_SPRINT_WITH_TEAMMATE_EXPLANATION :
				TutorialUI.Instance.I1_GIVE_ALL_YOU_HAVE_EXPLANATION;
			(tutorialStepUI as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;

		case IngameTutorialStep.I1_RIDE_WITH_TRAIN_A_WHILE:
		case IngameTutorialStep.I1_ATTACK_WITH_TRAIN_A_WHILE:
		case IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE:
		case IngameTutorialStep.I1_GIVE_ALL_YOU_HAVE_A_WHILE:

			// Waiting steps resume the race and restart the UI timer that ends the wait.
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			IngameTutorialStepUI waitUI = TutorialStep == IngameTutorialStep.I1_RIDE_WITH_TRAIN_A_WHILE ? TutorialUI.Instance.I1_RIDE_WITH_TRAIN_A_WHILE :
				TutorialStep == IngameTutorialStep.I1_ATTACK_WITH_TRAIN_A_WHILE ? TutorialUI.Instance.I1_ATTACK_WITH_TRAIN_A_WHILE :
				TutorialStep == IngameTutorialStep.I1_SPRINT_WITH_TEAMMATE_A_WHILE ? TutorialUI.Instance.I1_SPRINT_WITH_TEAMMATE_A_WHILE : 
				TutorialUI.Instance.I1_GIVE_ALL_YOU_HAVE_A_WHILE;

			(waitUI as IngameTutorialStepUIWithTimer).ResetTimer();
			break;

		// Ends tutorial I: the in-game flag is cleared, the next out-game tutorial is enabled,
		// progress is saved in the profile and the race is finished at normal speed.
		case IngameTutorialStep.I1_END:
			TutorialController.INGAME_TUTORIAL_I = false;
			TutorialController.OUTGAME_TUTORIAL_II = true;
			Singleton<PlayerProfile>.Instance.SetTutorialStep(4, false);
			adapter.Finished = true;
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			break;
		}
	}

	/// <summary>
	/// Same pattern as SetNextTutorial1Step, adding the leader-badge step at the start.
	/// </summary>
	private void SetNextTutorial2Step(IngameTutorialStep TutorialStep) {
		GameplayController.Instance.SetFastForwardingSpeed (0);
		Time.timeScale = 0.00001f;
		switch (TutorialStep) {
		case IngameTutorialStep.I2_LEADER_BADGE_EXPLANATION:
			(TutorialUI.Instance.I2_LEADER_BADGE_EXPLANATION as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			// Captures the currently followed rider for the drag-and-drop check in
			// UpdateTutorialII.
			initialLeader = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
			break;

		case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION:
			(TutorialUI.Instance.I2_SELECT_LEADER_EXPLANATION as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			// As in tutorial I, the foremost opponent creates a train and the next step makes a
			// train-builder attack.
			Cyclist sprinterFirst = GameplayController.Instance.Cyclists.FindAll(c => !c.IsPlayerCyclist).OrderByDescending(c => c.Position.x).ToList()[0];
			CyclistState.MakeAction (sprinterFirst, CyclistActionType.SPRINTING_CREATE_TRAIN);
			break;
		case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_2:
			(TutorialUI.Instance.I2_SELECT_LEADER_EXPLANATION_2 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			Cyclist sprinterSecond = GameplayController.Instance.Cyclists.FindAll(c => !c.IsPlayerCyclist).OrderByDescending(c => c.Position.x + (c.State.GetActionType() == CyclistActionType.SPRINTING_CREATE_TRAIN ? 5000 : 0)).ToList()[0];
			CyclistState.MakeAction (sprinterSecond, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN);
			break;
		case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_3:
			(TutorialUI.Instance.I2_SELECT_LEADER_EXPLANATION_3 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			break;
		case IngameTutorialStep.I2_SELECT_LEADER_EXPLANATION_4:
			(TutorialUI.Instance.I2_SELECT_LEADER_EXPLANATION_4 as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades(TutorialStep);
			break;
			
		case IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION:
		case IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION:
		case IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION:
		case IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_EXPLANATION:
			Cyclist firstCyclist = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
			List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions (firstCyclist);
			bool additionalActionUI = false;
			// Same action and UI mapping as in tutorial I, using the I2 variants.
			neededAction = TutorialStep == IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION ? CyclistActionType.SPRINTING_CREATE_TRAIN
			                                                                                     : TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN
			                                                                                     : TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION ? CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE
			                                                                                     : CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
			if (!possibleActions.Contains(neededAction)) {
				possibleActions.Add(neededAction);
				additionalActionUI = true;
			}
			if (additionalActionUI || !GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible())
				GameplayUI.Instance.TopUI.DisplayPossibleActions (firstCyclist, possibleActions, false);
			tutorialStepUI = TutorialStep == IngameTutorialStep.I2_CREATE_TRAIN_EXPLANATION ? TutorialUI.Instance.I2_CREATE_TRAIN_EXPLANATION :
				TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_EXPLANATION ? TutorialUI.Instance.I2_ATTACK_WITH_TRAIN_EXPLANATION :
					TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_EXPLANATION ? TutorialUI.Instance.I2_SPRINT_WITH_TEAMMATE_EXPLANATION :
					TutorialUI.Instance.I2_GIVE_ALL_YOU_HAVE_EXPLANATION;
			(tutorialStepUI as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;
			
		case IngameTutorialStep.I2_RIDE_WITH_TRAIN_A_WHILE:
		case IngameTutorialStep.I2_ATTACK_WITH_TRAIN_A_WHILE:
		case IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE:
		case IngameTutorialStep.I2_GIVE_ALL_YOU_HAVE_A_WHILE:
			
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			
			IngameTutorialStepUI waitUI = TutorialStep == IngameTutorialStep.I2_RIDE_WITH_TRAIN_A_WHILE ? TutorialUI.Instance.I2_RIDE_WITH_TRAIN_A_WHILE :
				TutorialStep == IngameTutorialStep.I2_ATTACK_WITH_TRAIN_A_WHILE ? TutorialUI.Instance.I2_ATTACK_WITH_TRAIN_A_WHILE :
					TutorialStep == IngameTutorialStep.I2_SPRINT_WITH_TEAMMATE_A_WHILE ? TutorialUI.Instance.I2_SPRINT_WITH_TEAMMATE_A_WHILE : 
					TutorialUI.Instance.I2_GIVE_ALL_YOU_HAVE_A_WHILE;
			
			(waitUI as IngameTutorialStepUIWithTimer).ResetTimer();
			break;
		// Ends tutorial II: flags are flipped, progress is recorded and the race is finished and
		// resumed.
		case IngameTutorialStep.I2_END:
			TutorialController.INGAME_TUTORIAL_II = false;
			TutorialController.OUTGAME_TUTORIAL_III = true;
			Singleton<PlayerProfile>.Instance.SetTutorialStep(7, true);
			adapter.Finished = true;
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			break;		
		}
	}

	/// <summary>
	/// Tutorial III setup: it skips the race ahead, then teaches supply runs.
	/// </summary>
	private void SetNextTutorial3Step (IngameTutorialStep TutorialStep) {
		GameplayController.Instance.SetFastForwardingSpeed (0);
		Time.timeScale = 0.00001f;
		switch (TutorialStep) {
		case IngameTutorialStep.I3_PELETON_EXPLANATION:
			// Every cyclist jumps forward by 40% of the map length in scene units, keeps its x
			// offset and is placed on its road lane. Energy is set at random between 1500 and
			// 3000.
			for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++) {
				Vector2 cyclistPosition = GameplayController.Instance.Cyclists[i].Position;
				GameplayController.Instance.Cyclists[i].Position = new Vector2 (cyclistPosition.x + GameplayController.Instance.Map.LengthInSceneValue * 0.4f,
				                                                                GameplayController.Instance.Cyclists[i].RoadLanePosition);
				GameplayController.Instance.Cyclists[i].VirtualEnergy = 10000f * UnityEngine.Random.Range(0.15f, 0.3f);
			}
			// Forces the energy bars to refresh immediately after the energy change.
			GameplayUI.Instance.TopUI.ForceUpdateEnergyBarsUpdateInCards();

			// Clears the current notification and both action-selection panels, then puts the
			// camera on the first player cyclist.
			GameplayUI.Instance.TopUI.InGameNotificationController.HideNotification ();
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.HideNotification(true);
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.gameObject.SetActive (false);
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistBehindActionSelection.HideNotification(true);
			GameplayController.Instance.GameCamera.Position = GameplayController.Instance.PlayerCyclists[0].Position;
			break;

		case IngameTutorialStep.I3_CYCLIST_BOX_BARS_EXPLANATION:
		case IngameTutorialStep.I3_POWER_BAR_WARNING:
			GameplayUI.Instance.TopUI.HideNotification ();
			break;

		case IngameTutorialStep.I3_BRING_SUPPLIES:
			// Chooses a player non-sprinter other than the followed cyclist. This local, not the
			// field, is the one offered the supply action.
			Cyclist recoveryCyclist = GameplayController.Instance.PlayerCyclists.Find (c => c.Data.StaticData.Type != CyclistType.SPRINTER
			                                                                           && c != GameplayController.Instance.GameCamera.CameraFollowedCyclist);
			List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions (recoveryCyclist);
			if (!possibleActions.Contains(CyclistActionType.RECOVER_BRING_SUPPLIES)) {
				possibleActions.Add(CyclistActionType.RECOVER_BRING_SUPPLIES);
			}

			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				GameplayUI.Instance.TopUI.HideNotification ();
			}

			// Shows this rider's actions, with RECOVER_BRING_SUPPLIES added if missing, so the
			// player can order the supply run.
			GameplayUI.Instance.TopUI.DisplayPossibleActions (recoveryCyclist, possibleActions, false);
			(TutorialUI.Instance.I3_BRING_SUPPLIES as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;
		case IngameTutorialStep.I3_WAIT_FOR_GETTING_SUPPLIES:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			GameplayUI.Instance.TopUI.HideNotification ();
			break;
		case IngameTutorialStep.I3_WAIT_FOR_RIDER_COMBACK:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			GameplayUI.Instance.TopUI.HideNotification ();
			(TutorialUI.Instance.I3_WAIT_FOR_RIDER_COMBACK as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;

		// Resumes the race and sends every player cyclist except the supply rider into an all-out
		// effort.
		case IngameTutorialStep.I3_END_THE_RACE:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			//Ending the race by moving all cyclists for optimization
			for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++) {
				if (GameplayController.Instance.PlayerCyclists[i] != this.recoveryCyclist) {
					CyclistState.MakeAction (GameplayController.Instance.PlayerCyclists[i], CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
				}
			}
			break;

		case IngameTutorialStep.I3_WAITING_FOR_END:
		case IngameTutorialStep.I3_END:
			// Both final steps record progress and flip the flags, but only I3_END marks the race
			// finished.
			GameplayController.Instance.Finished = TutorialStep == IngameTutorialStep.I3_END;
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			Singleton<PlayerProfile>.Instance.SetTutorialStep(10, true);
			TutorialController.INGAME_TUTORIAL_III = false;
			TutorialController.OUTGAME_TUTORIAL_IV = true;
			break;
		}
	}
	
	/// <summary>
	/// Tutorial IV setup: it covers the leader and teammate actions, an opponent's escape and the
	/// finish.
	/// </summary>
	private void SetNextTutorial4Step(IngameTutorialStep TutorialStep) {
		GameplayController.Instance.SetFastForwardingSpeed (0);
		Time.timeScale = 0.00001f;
		switch (TutorialStep) {
		case IngameTutorialStep.I4_START:
			// If the camera follows a sprinter, it switches to a player non-sprinter. Later steps
			// treat the sprinter as the teammate.
			if (GameplayController.Instance.GameCamera.CameraFollowedCyclist.Data.StaticData.Type == CyclistType.SPRINTER) {
				GameplayController.Instance.GameCamera.CameraFollowedCyclist = GameplayController.Instance.PlayerCyclists.Find (c => c.Data.StaticData.Type != CyclistType.SPRINTER);
			}
			break;

		case IngameTutorialStep.I4_SHOW_LEADER_ACTION:
			Cyclist cyclistLeader = GameplayController.Instance.GameCamera.CameraFollowedCyclist;
			List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions (cyclistLeader);
			if (!GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible())
				GameplayUI.Instance.TopUI.DisplayPossibleActions (cyclistLeader, possibleActions, false);
			// Hides and disables both neighbouring action-selection panels so only the leader's
			// actions are visible.
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.HideNotification(true);
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.gameObject.SetActive (false);
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistBehindActionSelection.HideNotification(true);
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistBehindActionSelection.gameObject.SetActive (false);
			break;

		case IngameTutorialStep.I4_SHOW_TEAMMATE_ACTIONS:
			// Takes the sprinter who is not followed. If it has no possible actions, give-all is
			// offered so the list is not empty.
			Cyclist teammate = GameplayController.Instance.PlayerCyclists.Find (c => c != GameplayController.Instance.GameCamera.CameraFollowedCyclist 
			                                                                              && c.Data.StaticData.Type == CyclistType.SPRINTER);
			List<CyclistActionType> availableActions = CyclistExecutorStrategyHandler.GetPossibleActions (teammate);
			if (availableActions.Count <= 0) {
				availableActions.Add(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
			}
			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				GameplayUI.Instance.TopUI.HideNotification ();
			}
			GameplayUI.Instance.TopUI.DisplayPossibleActions(teammate, availableActions, false);
			break;
		
		case IngameTutorialStep.I4_SOMEONE_ESCAPING:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			
			(TutorialUI.Instance.I4_SOMEONE_ESCAPING as IngameTutorialStepUIWithTimer).ResetTimer();

			// The first non-player cyclist in the list starts an escape; UpdateTutorialIV finds it
			// again by this action.
			Cyclist escapingCyclist = GameplayController.Instance.Cyclists.Find(c => !c.IsPlayerCyclist);
			CyclistState.MakeAction(escapingCyclist, CyclistActionType.OFFENSIVE_TRY_ESCAPE);


			GameplayUI.Instance.TopUI.HideNotification ();
			break;
		
		case IngameTutorialStep.I4_ORDERING_TO_FOLLOW_ESCAPE:
			Cyclist teammateSlowingDown = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
			List<CyclistActionType> availableActionsSlowingDown = CyclistExecutorStrategyHandler.GetPossibleActions (teammateSlowingDown);
			bool additionalActionUI = false;
			// As in the explanation steps, a missing slow-down action is added and the list is
			// shown again.
			if (!availableActionsSlowingDown.Contains(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)) {
				availableActionsSlowingDown.Add(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
				additionalActionUI = true;
			}
			if (additionalActionUI || !GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible())
				GameplayUI.Instance.TopUI.DisplayPossibleActions(teammateSlowingDown, availableActionsSlowingDown, false);
			(TutorialUI.Instance.I4_ORDERING_TO_FOLLOW_ESCAPE as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;
		
		case IngameTutorialStep.I4_TEAMMATE_GOING_TO_ESCAPE:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			
			(TutorialUI.Instance.I4_TEAMMATE_GOING_TO_ESCAPE as IngameTutorialStepUIWithTimer).ResetTimer();
			break;

		case IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE:
			// The race is stopped with fast-forward 0 while timeScale stays 1, so UI animations
			// play until UpdateTutorialIV freezes time.
			GameplayController.Instance.SetFastForwardingSpeed (0);
			Time.timeScale = 1;
			
			Cyclist teammateInEscape = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
			List<CyclistActionType> availableActionsInEscape = CyclistExecutorStrategyHandler.GetPossibleActions (teammateInEscape);
			// Falls back to the two escape choices when the sprinter has no possible actions.
			if (availableActionsInEscape.Count <= 0) {
				availableActionsInEscape.Add(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
				availableActionsInEscape.Add(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
			}

			// Re-enables the front selection panel that I4_SHOW_LEADER_ACTION disabled.
			GameplayUI.Instance.TopUI.InGameNotificationController.cyclistInFrontActionSelection.gameObject.SetActive(true);
			GameplayUI.Instance.TopUI.DisplayPossibleActions(teammateInEscape, availableActionsInEscape, false);
			break;
		
		case IngameTutorialStep.I4_TEAMMATE_IN_ESCAPE_HOLD_GROUP_INSTRUCTIONS:
			GameplayController.Instance.SetFastForwardingSpeed (0);
			Time.timeScale = 1;
			
			(TutorialUI.Instance.I4_HOLD_GROUP_INSTRUCTIONS as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			// Presets the key so UpdateTutorialIV leaves the step's initial text alone until a
			// group is first held and then released.
			holdingGroupTimer = 0;
			currentText = "ID_INGAME_TUTORIAL_4_TAP_GROUP_2";
			break;

		case IngameTutorialStep.I4_WAIT_FOR_FINISH_LINE:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			(TutorialUI.Instance.I4_WAIT_FOR_FINISH_LINE as IngameTutorialStepUIWithTimer).ResetTimer();
			GameplayUI.Instance.TopUI.HideNotification ();
			break;

		// Offers the sprinter the give-all action for the finish; UpdateTutorialIV advances once
		// any player cyclist takes it.
		case IngameTutorialStep.I4_FINISH_CLOSE:
			Cyclist teammateReady = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
			List<CyclistActionType> availableActionsFinish = CyclistExecutorStrategyHandler.GetPossibleActions (teammateReady);
			if (!availableActionsFinish.Contains(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)) {
				availableActionsFinish.Add(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
			}
			if (GameplayUI.Instance.TopUI.InGameNotificationController.IsVisible()) {
				GameplayUI.Instance.TopUI.HideNotification ();
			}
			GameplayUI.Instance.TopUI.DisplayPossibleActions (teammateReady, availableActionsFinish, false);
			(TutorialUI.Instance.I4_FINISH_CLOSE as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;

		case IngameTutorialStep.I4_HOLD_MINIMAP_GROUP:
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;
			
			(TutorialUI.Instance.I4_HOLD_MINIMAP_GROUP as IngameTutorialStepUIWithMovingRectangle).SetRectangleAndFades (TutorialStep);
			break;
		
		// Ends tutorial IV: the race is finished, progress is recorded and the flags move on to
		// the next out-game tutorial.
		case IngameTutorialStep.I4_END:
			GameplayController.Instance.Finished = true;
			GameplayController.Instance.SetFastForwardingSpeed (0.6f);
			Time.timeScale = 1;

			Singleton<PlayerProfile>.Instance.SetTutorialStep(13, true);
			TutorialController.INGAME_TUTORIAL_IV = false;
			TutorialController.OUTGAME_TUTORIAL_V = true;
			break;
		}
	}

	/// <summary>
	/// Advances by one within the active tutorial and stops at its END step. For example, at I1_END
	/// the result stays I1_END.
	/// </summary>
	private IngameTutorialStep GetNextTutorialStep(IngameTutorialStep current) {

		int new_step = ((int)current) + 1;

		if (TutorialController.INGAME_TUTORIAL_I) {
			return new_step <= (int)IngameTutorialStep.I1_END ? (IngameTutorialStep)new_step : IngameTutorialStep.I1_END;
		}
		else if (TutorialController.INGAME_TUTORIAL_II) {
			return new_step <= (int)IngameTutorialStep.I2_END ? (IngameTutorialStep)new_step : IngameTutorialStep.I2_END;
		}
		else if (TutorialController.INGAME_TUTORIAL_III) {
			return new_step <= (int)IngameTutorialStep.I3_END ? (IngameTutorialStep)new_step : IngameTutorialStep.I3_END;
		} else {
			return new_step <= (int)IngameTutorialStep.I4_END ? (IngameTutorialStep)new_step : IngameTutorialStep.I4_END;
		}
	}

	/// <summary>
	/// Left empty, so no scene is chosen here after the stage ends.
	/// </summary>
	protected override void SetSceneToLoadAfterStageFinished () {}
	
	/// <summary>
	/// Fades out over 0.5 seconds and then quits. The selected competition is reset and the
	/// competition with the lowest Order is selected; the coroutine itself only yields once.
	/// </summary>
	protected override IEnumerator StageFinished() {
		TutorialUI.Instance.I6_TUTORIAL_FADE.ShowFade(0.5f, () => {
				Quit ();
				Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().Reset(false, false, false);
				Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(Singleton<GameDataManager>.Instance.CareerStaticData.Competitions.OrderBy(c => c.Order).ToList()[0].CompetitionId);
				return;
			});

		yield return null;
	}
}
