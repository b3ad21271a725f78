// "terrain" column of the etapes sheet
public enum EtapeTerrainType
{
    PLAINS = 0,
    ACCIDENTAL,
    MOUNTAINOUS
}
