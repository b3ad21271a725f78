// saved by number in the cyclist data ("J"); the daily challenge sheet names the ranking jerseys by colour
public enum JerseyType
{
    NONE = -1,
    UNKNOWN_JERSEY = 0,
    TIME_RANKING_JERSEY,
    SPRINT_RANKING_JERSEY,
    MOUNTAIN_RANKING_JERSEY,
    ADDITIONAL_RANKING_JERSEY,
    TEAM_JERSEY,
    YELLOW = TIME_RANKING_JERSEY,
    SPRINT = SPRINT_RANKING_JERSEY,
    MOUNTAIN = MOUNTAIN_RANKING_JERSEY,
    TEAM = TEAM_JERSEY
}
