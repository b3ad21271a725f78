// index of BikeRewardsConfigsStaticData.BikePartsTypesSelectionProbability
public enum BikePartType
{
    FRAME = 0,
    HANDLEBAR,
    PEDAL,
    SHIFTER,
    WHEEL
}
