// "finish" column of the etapes sheet
public enum EtapeFinishType
{
    ETAPE_FINISH_FLAT = 0,
    ETAPE_FINISH_MEDIUM_MOUNTAIN,
    ETAPE_FINISH_HIGH_MOUNTAIN
}
