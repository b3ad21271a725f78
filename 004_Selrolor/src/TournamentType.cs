// saved by name (MultiEventData) and by number (PlayerStateData)
public enum TournamentType
{
    STANDARD = 0,
    BRONZE_ONLY,
    SILVER_ONLY,
    GOLD_ONLY,
    ONE_DAY_EVENT
}
