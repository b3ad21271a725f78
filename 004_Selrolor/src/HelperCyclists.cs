/*
 * Stateless switch lookups for the cyclist AI. Objective types map to static strategy file names,
 * numeric strategy indexes map to objectives, and action types map to short debug labels and to
 * icon names. CyclistType converts to a zero-based integer. Unmatched inputs return fallback
 * values rather than throwing, so every caller receives a string or an enum value.
 */
using UnityTmx;
using UnityEngine;

public static class CyclistAIObjectiveTypeHelpers
{
    /// <summary>
    /// Maps each of the four objectives to its strategy data file name. Any other value returns the
    /// literal "error", which the caller would then receive as a file name.
    /// </summary>
    public static string GetCyclistAIObjectiveFileName(CyclistAIObjectiveType type)
    {
        switch (type)
        {
            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                return "fenvalin2016_static_cyclist_strategy_final_sprint";
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                return "fenvalin2016_static_cyclist_strategy_escape";
            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                return "fenvalin2016_static_cyclist_strategy_points";
            case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                return "fenvalin2016_static_cyclist_strategy_mountain_points";
            default:
                return "error";
        }
    }

    /// <summary>
    /// Strategy indexes 1 to 8 fold onto four objectives in pairs: 1 and 5 escape, 2 and 6 final
    /// sprint, 3 and 4 points, 7 and 8 mountain points. Any other index, such as 0 or 9, is
    /// reported through Helpers.AssertError and still yields WIN_BY_ESCAPE.
    /// </summary>
    public static CyclistAIObjectiveType GetCyclistAIObjectiveFromIndex(int index)
    {
        switch (index)
        {
            case 1:
            case 5:
                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
            case 2:
            case 6:
                return CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT;
            case 3:
            case 4:
                return CyclistAIObjectiveType.FOCUS_ON_POINTS;
            case 7:
            case 8:
                return CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS;
            default:
                Helpers.AssertError(false, "CyclistAIObjectiveTypeHelpers::GetCyclistAIObjectiveFromIndex - not supported strategy index: " + index.ToString());
                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
        }
    }
}

public static class CyclistActionHelpers
{
    /// <summary>
    /// Returns a short readable label per action for debugging. Types with no case here fall
    /// through to "ERROR". One example is OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER, which
    /// GetIconName does handle.
    /// </summary>
    public static string GetShortDebugName(CyclistActionType action)
    {
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                {
                    return "MatchPelotonPace";
                }
            case CyclistActionType.GROUP_REACH_FRONT:
                {
                    return "ReachPelotonFront";
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    return "ExchangeEffort";
                }
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                {
                    return "MakeAPaceline";
                }
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                {
                    return "GoToLeader";
                }
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    return "GivaAllYouHave";
                }
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                {
                    return "SlowGroupAhead";
                }
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    return "TryToEscape";
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    return "FollowEscape";
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                {
                    return "FollowEscapeWithTeam";
                }
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                {
                    return "AwaitNextGroup";
                }
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    return "TryToFinishTheStage";
                }
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                {
                    return "BringSupplies";
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                {
                    return "CreateTrain";
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                {
                    return "CreateTrainHelper";
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    return "AttackWithTrain";
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                {
                    return "AttackWithTrainHelper";
                }
            case CyclistActionType.GROUP_SLIPSTREAM:
            {
                return "Slipstream";
            }
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            {
                return "SprintingWithTeammate";
            }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            {
                return "HelpingTeammateSprint";
            }
        }

        return "ERROR";
    }

    /// <summary>
    /// Starts from "await_next", so any action type without a case, as well as
    /// RECOVER_AWAIT_NEXT_GROUP itself, shows the await icon. Each flag matters for one action
    /// only: isAlone for GROUP_SHARE_EFFORT and isDeliveringSupplies for RECOVER_BRING_SUPPLIES.
    /// Every other type ignores both flags.
    /// </summary>
    public static string GetIconName(CyclistActionType action, bool isAlone = false, bool isDeliveringSupplies = false)
    {
        string name = "await_next";
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                {
                    name = "group_match_pace";
                    break;
                }
            case CyclistActionType.GROUP_REACH_FRONT:
                {
                    name = "group_reach_front";
                    break;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    // A cyclist sharing effort alone gets the "put effort" variant; with isAlone
                    // false the plain share-effort icon is used.
                    name = isAlone ? "group_share_effort_put_effort" : "group_share_effort";
                    break;
                }
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                {
                    name = "make_a_paceline";
                    break;
                }
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                {
                    name = "go_to_leader";
                    break;
                }
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    name = "offensive_give_all_you_have";
                    break;
                }
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                {
                    name = "slow_group_ahead";
                    break;
                }
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    name = "offensive_try_escape";
                    break;
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    name = "offensive_follow_escape";
                    break;
                }
            // Both team variants of following an escape reuse the plain follow-escape icon, so on
            // screen they look the same as OFFENSIVE_FOLLOW_ESCAPE.
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                {
                    name = "offensive_follow_escape";
                    break;
                }
            case CyclistActionType.GROUP_SLIPSTREAM:
                {
                    name = "group_slipstream";
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                {
                    name = "sprinting_create_train";
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                {
                    name = "sprinting_create_train_helper";
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                {
                    name = "sprinting_attack_with_train";
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                {
                    name = "sprinting_attack_with_train_helper";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                {
                    name = "sprinting_sprint_for_someone";
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                {
                    name = "sprinting_sprint_behind_someone";
                    break;
                }
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                {
                    name = "await_next";
                    break;
                }
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                {
                    name = "recover_try_to_finish_the_stage";
                    break;
                }
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                {
                    // With isDeliveringSupplies true the icon switches to the going-back variant;
                    // otherwise the outbound bring-supplies icon is shown.
                    name = isDeliveringSupplies ? "bring_supplies_going_back" : "bring_supplies";
                    break;
                }
        }

        return name;
    }
}

internal static class CyclistTypeMethods {

    /// <summary>
    /// Shifts the enum value down by one. A member with value 1 becomes index 0 and one with value
    /// 3 becomes 2; a member with value 0 would give -1.
    /// </summary>
    public static int ToInt( this CyclistType type )
    {
        return (int)type - 1;

    }

}
