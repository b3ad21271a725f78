// "mode" column of the etapes sheet
public enum EtapeType
{
    ETAPE_NORMAL = 0,
    ETAPE_TIME_TRIAL,
    ETAPE_TEAM_TIME_TRIAL
}
