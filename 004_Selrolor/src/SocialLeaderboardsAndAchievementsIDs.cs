/*
 * Maps a stage number or a jersey type to a leaderboard id string, and a challenge type to an
 * achievement id. A positive stageId takes priority, and the jersey type is then ignored. Only
 * stages 1 to 21 give an id, so stageId 22 returns null even though it is positive. With stageId
 * zero or below, the jersey type decides the result. UNKNOWN_JERSEY, ADDITIONAL_RANKING_JERSEY and
 * any value without a case all give null. SocialManager reads null as meaning there is no specific
 * board to use.
 */
using UnityEngine;

public static class SocialLeaderboardsAndAchievementsIDs
{
    /// <summary>
    /// Both parameters are optional, and the defaults UNKNOWN_JERSEY and -1 mean that neither was
    /// chosen. An unmapped input returns null instead of throwing.
    /// </summary>
    public static string GetLeaderboardId(JerseyType type = JerseyType.UNKNOWN_JERSEY, int stageId = -1)
    {
        string leaderboardId = null;

        // Example: GetLeaderboardId(TEAM_JERSEY, 3) returns the stage 03 id, not the team id. A
        // positive stage outside 1 to 21 matches no case and keeps the null set above.
        if (stageId > 0)
        {
            switch (stageId)
            {
                case 1:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_01";
                    break;

                case 2:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_02";
                    break;

                case 3:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_03";
                    break;

                case 4:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_04";
                    break;

                case 5:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_05";
                    break;

                case 6:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_06";
                    break;

                case 7:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_07";
                    break;

                case 8:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_08";
                    break;

                case 9:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_09";
                    break;

                case 10:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_10";
                    break;

                case 11:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_11";
                    break;

                case 12:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_12";
                    break;

                case 13:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_13";
                    break;

                case 14:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_14";
                    break;

                case 15:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_15";
                    break;

                case 16:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_16";
                    break;

                case 17:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_17";
                    break;

                case 18:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_18";
                    break;

                case 19:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_19";
                    break;

                case 20:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_20";
                    break;

                case 21:
                    leaderboardId = "YOUR_LEADERBOARD_ID_STAGE_21";
                    break;
            }
        }
        else
        {
            // Reached only for stageId 0 or below. Any jersey type without a case keeps the
            // initial null, including the default UNKNOWN_JERSEY.
            switch (type)
            {
                case JerseyType.TIME_RANKING_JERSEY:
                    leaderboardId = "YOUR_LEADERBOARD_ID_TIME_RANKING";
                    break;

                case JerseyType.SPRINT_RANKING_JERSEY:
                    leaderboardId = "YOUR_LEADERBOARD_ID_SPRINT_RANKING";
                    break;

                case JerseyType.MOUNTAIN_RANKING_JERSEY:
                    leaderboardId = "YOUR_LEADERBOARD_ID_MOUNTAIN_RANKING";
                    break;

                case JerseyType.ADDITIONAL_RANKING_JERSEY:
                    leaderboardId = null; // no leaderboard for this one
                    break;

                case JerseyType.TEAM_JERSEY:
                    leaderboardId = "YOUR_LEADERBOARD_ID_TEAM";
                    break;
            }
        }

        // Callers must handle a null result: ShowLeaderboard opens the general board on null, and
        // ReportLeaderboardScore raises an assertion error.
        return leaderboardId;
    }

    /// <summary>
    /// Ignores challengeType and returns null for every input, so ReportAchievement's null check
    /// skips sending progress.
    /// </summary>
    public static string GetAchievementId(ChallengeType challengeType)
    {
        return null;
    }
}
