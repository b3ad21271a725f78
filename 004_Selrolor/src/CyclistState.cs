/*
 * Base class for the per-cyclist behaviour states. Each subclass sets `wantedVelocity`,
 * `forceFactor` and the slope flag, and `NeededForce` turns the wanted velocity into a force. On
 * every update the state checks `IsCompleted` and then `IsFailed`, and routes the result through
 * `Callback`: either to `Cyclist.ActionFinished` or to a fallback state assigned to
 * `cyclist.State`. The static `MakeAction` maps an action type to a new state object and installs
 * it on the cyclist. The static `IsPossible` builds a throwaway state just to ask whether that
 * action can start.
 */
using System;
using UnityEngine;

/// <summary>
/// Base class of a state machine that modifies wanted velocity/acceleration to match some intelligent requirements.
/// </summary>
public abstract class CyclistState
{
    /// <summary>
    /// Action this state stands for. The base constructor gives it a default, and each subclass
    /// constructor overwrites it. `MakeAction` compares it to avoid restarting the same action, and
    /// `Callback` reports it to the cyclist.
    /// </summary>
    protected CyclistActionType action;

    protected Cyclist cyclist;

    /// <summary>
    /// Target forward speed that `NeededForce` steers toward. Subclasses rewrite it during updates,
    /// and `NeededForce` clamps a negative value to zero in the field itself.
    /// </summary>
    protected float wantedVelocity;
    /// <summary>
    /// When true, `NeededForce` compares the target with the current speed directly. When false, it
    /// first scales the target by the sine of the cyclist's z rotation.
    /// </summary>
    protected bool wantedVelocityNotDependantOnSlopes;

    private float _forceFactor;
    /// <summary>
    /// Always held in [0, 1]: for example, -0.2 is stored as 0, 1.7 as 1, and 0.4 unchanged.
    /// Assignments elsewhere can therefore pass unclamped values.
    /// </summary>
    protected float forceFactor
    {
        get { return _forceFactor; }
        set
        {
            if(value < 0) {
                _forceFactor = 0;
            } else if(value > 1) {
                _forceFactor = 1;
            } else {
                _forceFactor = value;
            }
        }
    }

    public bool TryToRideOnLeftSideOfTheRoad { get; protected set; }

    public CyclistState(Cyclist cyclistReference)
    {
        cyclist = cyclistReference;
        action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        // Starting from the current speed means that, until a subclass sets its own target,
        // `NeededForce` aims to hold the present speed (exactly so when the slope term is off).
        wantedVelocity = cyclist.ForwardVelocity;
        wantedVelocityNotDependantOnSlopes = false;
        forceFactor = 0;
    }

    public virtual void OnEnterState()
    {

    }

    /// <summary>
    /// Completion is tested before failure, so if both hold in the same frame only
    /// `ACTION_FINISHED` is sent. With the base defaults of `IsCompleted` and `IsFailed` both
    /// false, a state never leaves on its own from here.
    /// </summary>
    public virtual void UpdateState()
    {
        if(IsCompleted()) {
            Callback(CallbackType.ACTION_FINISHED);
        } else if(IsFailed()) {
            Callback(CallbackType.ACTION_FAILED);
        }
    }

    /// <summary>
    /// Callback to other cyclist states or redirection to other states (that don't form a loop).
    /// </summary>
    public virtual void Callback(CallbackType type)
    {
        // Callback types other than the two handled here do nothing.
        switch(type) {
            case CallbackType.ACTION_FINISHED:
                // The cyclist is told first; only when `ActionFinished` returns false does this
                // state replace itself with the success fallback.
                if(!cyclist.ActionFinished(action)) {
                    cyclist.State = GetFallbackStateInCaseOfSuccess();
                }
                break;
            case CallbackType.ACTION_FAILED:
                cyclist.State = GetFallbackStateInCaseOfFailure();
                break;
        }
    }

    /// <summary>
    /// Fallback state in case of success or failure.
    /// </summary>
    protected virtual CyclistState GetFallbackState()
    {        
        // Default of null. The success and failure variants both delegate here, so overriding this
        // one method sets a single fallback for both outcomes.
        return null;
    }

    /// <summary>
    /// Fallback state in case of success.
    /// </summary>
    protected virtual CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return GetFallbackState();
    }

    /// <summary>
    /// Fallback state in case of failure.
    /// </summary>
    protected virtual CyclistState GetFallbackStateInCaseOfFailure()
    {
        return GetFallbackState();
    }

    /// <summary>
    /// Default of true: a subclass that doesn't override it reports every action as possible.
    /// </summary>
    public virtual bool IsPossible()
    {
        return true;
    }

    protected virtual bool IsFailed()
    {
        return false;
    }

    protected virtual bool IsCompleted()
    {
        return false;
    }

    public virtual void OnExitState()
    {
        // Clears the back-reference, so nothing on this state that reads `cyclist` may run after
        // exit. Overrides that touch the cyclist must do so before calling this base method.
        cyclist = null;
    }

    /// <summary>
    /// High-level function that setups a specific cyclist state machine based on an action.
    /// </summary>
    /// <param name="cyclist">Cyclist.</param>
    /// <param name="action">Action.</param>
    public static void MakeAction(Cyclist cyclist, CyclistActionType action)
    {
        // During the head-to-head multiplayer mode with an unfinished ONE_ON_ONE tutorial at step
        // 8 or earlier, the requested action is ignored. The player's cyclist is given
        // `OFFENSIVE_GIVE_ALL_YOU_HAVE`, and every other cyclist `GROUP_MATCH_PACE`.
        if(GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) {
            TutorialData tutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;

            if(
                tutorialData != null &&
                !tutorialData.IsFinished() &&
                tutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE &&
                tutorialData.CurrentStep <= 8) {
                action = cyclist.IsPlayerCyclist ? CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE : CyclistActionType.GROUP_MATCH_PACE;
            }
        }

        // A cyclist already bringing supplies keeps that state, and no requested action replaces
        // it. Because this returns early, the camera handling at the end is skipped too.
        if(cyclist.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES) {
            return;
        }

        // Most cases skip creation when the same action is already running, so the active state
        // keeps its timers and line position. `OFFENSIVE_TRY_ESCAPE`, both follow-escape actions,
        // `RECOVER_AWAIT_NEXT_GROUP` and `RECOVER_BRING_SUPPLIES` always build a fresh state. An
        // action not listed leaves the state unchanged.
        switch(action) {
            case CyclistActionType.GROUP_MATCH_PACE:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE) {
                    cyclist.State = new CyclistStateGroupMatchPace(cyclist);
                }
                break;
            case CyclistActionType.GROUP_REACH_FRONT:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_REACH_FRONT) {
                    cyclist.State = new CyclistStateGroupReachFrontOfTheGroup(cyclist);
                }
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM) {
                    cyclist.State = new CyclistStateGroupSlipstream(cyclist);
                }
                break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT) {
                    cyclist.State = new CyclistStateGroupShareEffort(cyclist);
                }
                break;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_MAKE_A_PACELINE) {
                    cyclist.State = new CyclistStateGroupMakeAPaceline(cyclist);
                }
                break;
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                if(cyclist.State.GetActionType() != CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER) {
                    cyclist.State = new CyclistStateGroupTryToGoToLeader(cyclist);
                }
                break;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                if(cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN) {
                    cyclist.State = new CyclistStateSprintingCreateTrain(cyclist, null);
                }
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                if(cyclist.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN) {
                    cyclist.State = new CyclistStateSprintingAttackWithTrain(cyclist, null);
                }
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                if(cyclist.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) {
                    cyclist.State = new CyclistStateSprintingSprintWithSomeone(cyclist, null);
                }
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                if(cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE) {
                    cyclist.State = new CyclistStateOffensiveGiveAllYouHave(cyclist);
                }
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                if(cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD) {
                    cyclist.State = new CyclistStateOffensiveSlowDownGroupAhead(cyclist);
                }
                break;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                cyclist.State = new CyclistStateOffensiveTryToEscape(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                cyclist.State = new CyclistStateOffensiveFollowEscape(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                cyclist.State = new CyclistStateOffensiveFollowEscapeWithTeam(cyclist, null, null);
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                cyclist.State = new CyclistStateRecoveryAwaitNextGroup(cyclist);
                break;
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                if(cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE) {
                    cyclist.State = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                }
                break;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                cyclist.State = new CyclistStateRecoveryBringSupplies(cyclist);
                break;
        }

        // When the camera-followed player cyclist has just moved into an action outside the main
        // group, the camera is handed to a teammate still in the same group and not in such an
        // action. The loop does not break, so every qualifying teammate is passed to
        // `SetCameraFollowedCyclist` in turn, in `Team.Cyclists` order.
        if(cyclist.IsPlayerCyclist && cyclist.IsInOutsideMainGroupAction() && cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist) {
            for(int i = 0; i < cyclist.Team.Cyclists.Count; i++) {
                Cyclist teammate = cyclist.Team.Cyclists[i];
                if(teammate != cyclist && teammate.Group == cyclist.Group && !teammate.IsInOutsideMainGroupAction()) {
                    GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(teammate, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Checks whether an action is possible.
    /// </summary>
    public static bool IsPossible(Cyclist cyclist, CyclistActionType action)
    {
        // Without a map this always answers false. Several state constructors read
        // `Map.RoadElementWidthInSceneValues`, so building them first needs a map.
        if(GameplayController.Instance.Map != null) {
            switch(action) {
                case CyclistActionType.GROUP_MATCH_PACE:
                    // Each case builds a temporary state only to call its instance `IsPossible`.
                    // The object is never assigned to `cyclist.State`, so the cyclist's current
                    // behaviour is not changed.
                    return new CyclistStateGroupMatchPace(cyclist).IsPossible();
                case CyclistActionType.GROUP_REACH_FRONT:
                    return new CyclistStateGroupReachFrontOfTheGroup(cyclist).IsPossible();
                case CyclistActionType.GROUP_SHARE_EFFORT:
                    return new CyclistStateGroupShareEffort(cyclist).IsPossible();
                case CyclistActionType.GROUP_SLIPSTREAM:
                    return new CyclistStateGroupSlipstream(cyclist).IsPossible();
                case CyclistActionType.GROUP_MAKE_A_PACELINE:
                    return new CyclistStateGroupMakeAPaceline(cyclist).IsPossible();
                case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                    return new CyclistStateGroupTryToGoToLeader(cyclist).IsPossible();
                case CyclistActionType.SPRINTING_CREATE_TRAIN:
                    return new CyclistStateSprintingCreateTrain(cyclist, null).IsPossible();
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                    return new CyclistStateSprintingAttackWithTrain(cyclist, null).IsPossible();
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                    return new CyclistStateSprintingSprintWithSomeone(cyclist, null).IsPossible();
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                    return new CyclistStateOffensiveGiveAllYouHave(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                    return new CyclistStateOffensiveSlowDownGroupAhead(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                    return new CyclistStateOffensiveTryToEscape(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    return new CyclistStateOffensiveFollowEscape(cyclist).IsPossible();
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                    return new CyclistStateOffensiveFollowEscapeWithTeam(cyclist, null, null).IsPossible();
                case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                    return new CyclistStateRecoveryAwaitNextGroup(cyclist).IsPossible();
                case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                    return new CyclistStateRecoveryTryToFinishTheStage(cyclist).IsPossible();
                case CyclistActionType.RECOVER_BRING_SUPPLIES:
                    return new CyclistStateRecoveryBringSupplies(cyclist).IsPossible();
            }
        }

        // Reached when the map is missing or the action has no case above.
        return false;  
    }

    public virtual string GetActionName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Gets the wanted force to achieve wanted velocity or wanted velocity override.
    /// </summary>
    public float NeededForce(float wantedVelocityOverride = -1)
    {
        // A negative target is stored back as 0, so the field stays non-negative for later calls.
        wantedVelocity = wantedVelocity > 0 ? wantedVelocity : 0;
        // The override counts only when positive. The default of -1, or 0, means "use
        // `wantedVelocity`".
        float wv = wantedVelocityOverride > 0 ? wantedVelocityOverride : wantedVelocity;
        float v = cyclist.ForwardVelocity;
        float deltaVelocity = 0;
        if(wantedVelocityNotDependantOnSlopes || wantedVelocityOverride > 0) {
            deltaVelocity = wv - v;
        } else {
            // Turns the z rotation into a whole-degree index in 0..359 for the cached sine table;
            // adding 360 before the modulo keeps a negative integer angle inside that range.
            int index = ((int)cyclist.TransformCache.localEulerAngles.z + 360) % 360;
            float incline = PhysicsHelpers.TrigonometrySineCache[index];
            // Scales the target by (1 - 0.3·sine): for example, a target of 10 at 10° (sine about
            // 0.174) becomes about 9.48. A negative sine raises the target instead.
            float mod = wv - wv * incline * 0.3f;
            deltaVelocity = mod - v;
        }
        // Make corrections faster if we need to atain override velocity
        float k = wantedVelocityOverride > 0 ? 1.5f : 4f;
        // The force is proportional to the rider's weight and the speed gap; it is negative when
        // the cyclist is faster than the target.
        float force = cyclist.Data.StaticData.Weight * deltaVelocity / k;

        return force;
    }

    /// <summary>
    /// Exposes the clamped `forceFactor` (0..1) chosen by the subclass.
    /// </summary>
    public float PredefinedForceFactor()
    {
        return forceFactor;
    }

    public CyclistActionType GetActionType()
    {
        return action;
    }
}
