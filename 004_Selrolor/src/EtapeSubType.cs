// "sub_t" column of the etapes sheet
public enum EtapeSubType
{
    NORMAL_FLAT = 0,
    NORMAL_BUMPY,
    NORMAL_MOUNTAIN,
    TIME_TRIAL,
    TEAM_TIME_TRIAL,
    CLOBBERSTONE
}
