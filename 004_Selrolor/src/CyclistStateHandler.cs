/*
 * Tracks a cyclist's current behaviour state, switches it, and answers questions about which kind
 * of action that state performs. The State setter is the only place where the state changes. It
 * replaces a missing or impossible state with a group fallback, and failing that with a recovery
 * fallback. It then calls OnExitState on the old state and OnEnterState on the new one, and
 * notifies the cyclist. Update runs the current state each frame and then moves two timers forward
 * by game time, which is scaled for fast-forward. The static helpers map action types to
 * localization keys and return the localized display text.
 */
using system = System.Collections.Generic.List<Cyclist>;
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.Localization;

/*
 *  CyclistStateHandler
 *      -> an object that handles switching between states + updates state
 *      -> by default it will start with a action
 */
public class CyclistStateHandler
{
    /// <summary>
    /// The cyclist that owns this handler. It is set once in the constructor, and its Group,
    /// Finished flag and OnStateChanged callback drive the decisions below.
    /// </summary>
    private Cyclist cyclist;

    //---------------------------------------------
    public float                    JustReturnedToPelotonTimer;
    /// <summary>
    /// Seconds that the same action has lasted while the cyclist's group is smaller than
    /// harderToRideInHowSmallGroups. Update resets it to 0 whenever the action changes or the group
    /// stops being small.
    /// </summary>
    public float                    BeingInSmallGroupTimerAfterActionChange;
    /// <summary>
    /// The action type seen on the previous Update. BeingInSmallGroupTimerAfterActionChange keeps
    /// growing only while the current action matches this one.
    /// </summary>
    public CyclistActionType        beingAloneCurrentAction;

    /// <summary>
    /// Backing field for State. Assign through the property so that the exit and enter callbacks
    /// run and the cyclist is notified.
    /// </summary>
    private CyclistState _state;
    /// <summary>
    /// The alias "system" declared at the top of the file names List&lt;Cyclist&gt;, not the System
    /// namespace.
    /// </summary>
    public system RegroupingTeammates = new system();
    /// <summary>
    /// Static and shared by every handler, and every constructor overwrites it from
    /// GameDataManager. In Update, a group with fewer cyclists than this value counts as small.
    /// </summary>
    private static int harderToRideInHowSmallGroups;

    /// <summary>
    /// Sets no state. IsInGroupAction and the classifiers after it dereference State without a null
    /// check, so call Setup or Reset before using them.
    /// </summary>
    public CyclistStateHandler(Cyclist _cyclist )
    {
        cyclist = _cyclist;

        harderToRideInHowSmallGroups = Singleton<GameDataManager>.Instance.HarderToRideInHowSmallGroups;
    }

    /// <summary>
    /// Setting null or an impossible state goes through fallbacks. For example, in a PELOTON group
    /// that cannot match pace, the result is CyclistStateRecoveryTryToFinishTheStage.
    /// </summary>
    public CyclistState State
    {
        get { return _state; }
        set
        {
            CyclistState _newState = value;

            // An explicit request is kept only if IsPossible accepts it. Otherwise a fallback
            // chosen by group type replaces it.
            if (_newState == null || !_newState.IsPossible())
            {
                // attempt reaching for a movement
                if (cyclist.Group.Type == GroupType.PELOTON)
                {
                    // In the peloton, the default is to match the group's pace.
                    _newState = new CyclistStateGroupMatchPace(cyclist);
                }
                else
                {
                    // Outside the peloton, the default is to share the effort within the smaller
                    // group.
                    _newState = new CyclistStateGroupShareEffort(cyclist);
                }

                if (!_newState.IsPossible())
                {
                    // Last resort. This state is assigned without checking IsPossible, so the
                    // setter always ends with a non-null state.
                    _newState = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                }
            }

            // The old state is told to exit before the new one is installed.
            if (_state != null)
                _state.OnExitState();

            // This is a reference comparison. Fallbacks are always new instances, so they always
            // pass it. Re-assigning the current instance skips OnEnterState and OnStateChanged.
            if (_state != _newState)
            {
                _state = _newState;
                _state.OnEnterState();
                // The cyclist is notified only after the new state has run OnEnterState.
                cyclist.OnStateChanged();
            }
        }
    }

    /// <summary>
    /// Requests match pace. If that is not possible, the State setter substitutes a fallback.
    /// </summary>
    public void Setup()
    {
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    /// <summary>
    /// Same request as Setup. It goes through the setter, so the old state gets OnExitState first.
    /// </summary>
    public void Reset()
    {
        State = new CyclistStateGroupMatchPace(cyclist);
    }

    /// <summary>
    /// Call once per frame, after a state has been assigned.
    /// </summary>
    public void Update()
    {
        // Game-time step. For example, a 0.02 s frame at a fast-forward speed of 4 gives dt =
        // 0.08.
        float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (State != null)
        {
            // Runs the current state's per-frame logic. It is skipped when no state is set.
            State.UpdateState();
        }

        // Read once, and used by both timer blocks below.
        CyclistActionType csaType = cyclist.State.GetActionType();
        // actualizeaza starea care spune daca e in peloton de curand sau nu
        if (cyclist.Group.Type != GroupType.PELOTON ||
            (csaType != CyclistActionType.GROUP_MATCH_PACE &&
             csaType != CyclistActionType.GROUP_REACH_FRONT &&
             csaType != CyclistActionType.GROUP_SLIPSTREAM &&
             csaType != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM &&
             csaType != CyclistActionType.SPRINTING_CREATE_TRAIN &&
             csaType != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN))
        {
            // The timer stays at 10 while the cyclist is outside the peloton or doing any action
            // not listed above. It starts counting down only once the cyclist rides one of those
            // actions in the peloton.
            JustReturnedToPelotonTimer = 10f;
        }

        // This is subtracted on every frame, including the frame that reset it, and it is not
        // clamped at zero. Readers treat <= 0 as expired. At speed 2 it expires after about 5 real
        // seconds.
        JustReturnedToPelotonTimer -= dt;

        // Example with a threshold of 3: a group of 2 keeping the same action adds dt each frame.
        // Growing to 3 riders or switching action resets the timer to 0.
        if (cyclist.Group.CyclistsCount < harderToRideInHowSmallGroups && beingAloneCurrentAction == csaType)
        {
            BeingInSmallGroupTimerAfterActionChange += dt;
        }
        else
        {
            BeingInSmallGroupTimerAfterActionChange = 0;
            // Records the new action, so the timer starts counting from the next frame if nothing
            // changes.
            beingAloneCurrentAction = csaType;
        }
    }

    /// <summary>
    /// Returns true for a finished cyclist, and for the listed sprint, recovery, match-pace and
    /// reach-front actions. A null State gives false.
    /// </summary>
    public bool ShouldEasilyRepositionInPeloton()
    {
        // daca s-a expirat face conditia oricum
        if (cyclist != null && cyclist.Finished)
            return true;

        if (State != null)
        {

            switch (State.GetActionType())
            {
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Returns true for a finished cyclist. The two team-escape actions count as offensive only
    /// when the cyclist's group is not the peloton.
    /// </summary>
    public bool IsOffensive()
    {
        // daca s-a expirat face conditia oricum
        if (cyclist!=null && cyclist.Finished)
            return true;

        if (State != null)
        {

            switch (State.GetActionType())
            {
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                    return true;
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                    // daca partea cu peloton e stearsa, numai atunci nu e offense
                    if (cyclist.Group.Type == GroupType.PELOTON)
                        return false;
                    else
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Covers four group actions; GROUP_MAKE_A_PACELINE is not among them. With forPeloton set, the
    /// action also needs JustReturnedToPelotonTimer to have expired. So a rider back in the peloton
    /// for less than 10 game seconds is not counted yet.
    /// </summary>
    public bool IsInGroupAction(bool forPeloton)
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
                if (forPeloton)
                    return JustReturnedToPelotonTimer <= 0;
                else
                return true;
        }

        return false;
    }

    /// <summary>
    /// Covers the sprint train and team-escape actions, including their helper variants.
    /// </summary>
    public bool IsInTeamAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for actions that take place away from the main group: slowing the group ahead,
    /// escaping, following an escape, or bringing supplies.
    /// </summary>
    public bool IsInOutsideMainGroupAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for drafting, paceline, sprint train and team-escape actions.
    /// </summary>
    public bool IsLeaderChangingAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for all five GROUP_ actions except GROUP_TRY_TO_GO_TO_LEADER.
    /// </summary>
    public bool IsActionThatWholeTeamShouldDo()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                return true;
        }

        return false;
    }

    /// <summary>
    /// The default label shares the timer branch. So any action not named below, such as
    /// SPRINTING_CREATE_TRAIN or its helper, is counted once JustReturnedToPelotonTimer &lt;= 0.
    /// OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM is always counted.
    /// </summary>
    public bool ShouldBeCountedAsPelotonBegining()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            default:
                return JustReturnedToPelotonTimer <= 0;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                return true;
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return false;
        }
    }

    /// <summary>
    /// Lists the group, sprint train and finish-the-stage actions. Escape, sprint-for-someone,
    /// sprint-behind and other recovery actions return false.
    /// </summary>
    public bool IsDoingInfiniteAction()
    {
        switch (State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_SLIPSTREAM:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Picks a localization key from the action and the alone flag, then returns the localized
    /// text. An unlisted action leaves the key empty and it is still looked up, unlike
    /// GetActionOngoingName.
    /// </summary>
    public static string GetActionName(CyclistActionType action, bool aloneInGroup)
    {
        string localizedActionName = string.Empty;
       
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_MATCH_PACE" : "ID_ACTION_NAME_GROUP_MATCH_PACE";
                break;

            case CyclistActionType.GROUP_REACH_FRONT:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_REACH_FRONT" : "ID_ACTION_NAME_GROUP_REACH_FRONT";
                break;

            // GROUP_SLIPSTREAM has no key of its own and uses the SPRINTING_SUCK_WHEEL_ANYONE
            // keys.
            case CyclistActionType.GROUP_SLIPSTREAM:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SUCK_WHEEL_ANYONE" : "ID_ACTION_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                break;

            case CyclistActionType.GROUP_SHARE_EFFORT:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_SHARE_EFFORT" : "ID_ACTION_NAME_GROUP_SHARE_EFFORT";
                break;

            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_MAKE_A_PACELINE" : "ID_ACTION_NAME_GROUP_MAKE_A_PACELINE";
                break;

            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_GROUP_TRY_TO_GO_TO_LEADER" : "ID_ACTION_NAME_GROUP_TRY_TO_GO_TO_LEADER";
                break;

            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_GIVE_ALL_YOU_HAVE" : "ID_ACTION_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                break;

            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_RECOVER_TRY_TO_FINISH_THE_STAGE" : "ID_ACTION_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                break;

            // OFFENSIVE_SLOW_DOWN_GROUP_AHEAD shows the same text as OFFENSIVE_FOLLOW_ESCAPE.
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_FOLLOW_ESCAPE" : "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_TRY_ESCAPE" : "ID_ACTION_NAME_OFFENSIVE_TRY_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_FOLLOW_ESCAPE" : "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM" : "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;

            // Here the helper variant shares the main action's key. GetActionOngoingName gives it
            // a separate helper key.
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM" : "ID_ACTION_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;

            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_RECOVER_AWAIT_NEXT_GROUP" : "ID_ACTION_NAME_RECOVER_AWAIT_NEXT_GROUP";
                break;

            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_RECOVER_BRING_SUPPLIES" : "ID_ACTION_NAME_RECOVER_BRING_SUPPLIES";
                break;

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_CREATE_TRAIN" : "ID_ACTION_NAME_SPRINTING_CREATE_TRAIN";
                break;

            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_ATTACK_WITH_TRAIN" : "ID_ACTION_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                break;

            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SPRINT_BEHIND_SOMEONE" : "ID_ACTION_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                break;

            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                localizedActionName = aloneInGroup ? "ID_ACTION_NAME_ALONE_SPRINTING_SPRINT_FOR_SOMEONE" : "ID_ACTION_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                break;
        }

        return Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(localizedActionName);
    }

    /// <summary>
    /// Returns the ongoing-action text, which has no alone variant. For an action with no key it
    /// returns an empty string without a localization lookup.
    /// </summary>
    public static string GetActionOngoingName(CyclistActionType action)
    {
        string ongoingAction = string.Empty;
      

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_GROUP_MATCH_PACE";
                break;

            case CyclistActionType.GROUP_REACH_FRONT:
                ongoingAction = "ID_ACTION_ONGOING_NAME_GROUP_REACH_FRONT";
                break;

            case CyclistActionType.GROUP_SLIPSTREAM:
                ongoingAction = "ID_ACTION_ONGOING_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                break;

            case CyclistActionType.GROUP_SHARE_EFFORT:
                ongoingAction = "ID_ACTION_ONGOING_NAME_GROUP_SHARE_EFFORT";
                break;

            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_GROUP_MAKE_A_PACELINE";
                break;

            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                ongoingAction = "ID_ACTION_ONGOING_NAME_GROUP_TRY_TO_GO_TO_LEADER";
                break;

            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                break;

            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                break;

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_TRY_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER";
                break;

            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                ongoingAction = "ID_ACTION_ONGOING_NAME_RECOVER_AWAIT_NEXT_GROUP";
                break;

            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                ongoingAction = "ID_ACTION_ONGOING_NAME_RECOVER_BRING_SUPPLIES";
                break;

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_NAME_SPRINTING_CREATE_TRAIN";
                break;

            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                break;

            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                break;

            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                ongoingAction = "ID_ACTION_ONGOING_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                break;
        }

        // Skips the lookup when no case matched.
        if (ongoingAction == string.Empty)
            return string.Empty;

        return Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(ongoingAction);
    }

    /// <summary>
    /// Same mapping as GetActionOngoingName but with the ALONE_NAME keys. It has no early return,
    /// so an unmatched action is looked up with an empty key.
    /// </summary>
    public static string GetActionOngoingNameWhenAloneInGroup(CyclistActionType action)
    {
        string ongoingAction = string.Empty;

        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_MATCH_PACE";
                break;

            case CyclistActionType.GROUP_REACH_FRONT:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_REACH_FRONT";
                break;

            case CyclistActionType.GROUP_SLIPSTREAM:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SUCK_WHEEL_ANYONE";
                break;

            case CyclistActionType.GROUP_SHARE_EFFORT:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_SHARE_EFFORT";
                break;

            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_MAKE_A_PACELINE";
                break;

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_GROUP_TRY_TO_GO_TO_LEADER";
                break;

            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_GIVE_ALL_YOU_HAVE";
                break;

            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_RECOVER_TRY_TO_FINISH_THE_STAGE";
                break;

            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_TRY_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_FOLLOW_ESCAPE";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM";
                break;

            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER";
                break;

            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_RECOVER_AWAIT_NEXT_GROUP";
                break;

            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_RECOVER_BRING_SUPPLIES";
                break;

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_CREATE_TRAIN";
                break;

            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_ATTACK_WITH_TRAIN";
                break;

            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SPRINT_BEHIND_SOMEONE";
                break;

            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                ongoingAction = "ID_ACTION_ONGOING_ALONE_NAME_SPRINTING_SPRINT_FOR_SOMEONE";
                break;
        }

        return Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(ongoingAction);
    }
}
