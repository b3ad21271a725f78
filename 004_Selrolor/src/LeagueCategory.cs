// "league" column of the sheets; (int)LeagueLevel - 1 indexes per-league lists
public enum LeagueCategory
{
    ANY = 0,
    BRONZE = 1,
    SILVER = 2,
    GOLD = 3
}
