// the first values follow MapRoadType_TMXMapping.tmxValues
public enum MapRoadType
{
    FLAT = 0,
    LIGHT_ASC,
    LIGHT_DESC,
    HARD_ASC,
    HARD_DESC,
    SECOND_TYPE_OF_ROAD_BEGINING,
    SECOND_TYPE_OF_ROAD_ENDING,
    LIGHT_ASC_BEGIN,
    LIGHT_ASC_END,
    LIGHT_DESC_BEGIN,
    LIGHT_DESC_END,
    HARD_ASC_BEGIN,
    HARD_ASC_END,
    HARD_DESC_BEGIN,
    HARD_DESC_END
}
