/*
 * Plain configuration for bike-part rewards, referenced by both stage and competition objectives,
 * with no logic of its own.
 */
using System.Collections.Generic;

namespace Selrolor.FenvaLin
{
    public class BikeRewardsConfigsStaticData
    {
        public int Id;
        public List<int> BikePartsLevelsDependencyOnPlayerLevel;
        public int HigherLevelRewards;
        public float HigherLevelRewardsProbability;
        public List<float> BikePartsTypesSelectionProbability;
        public bool EachBikePartTypeSelectedSeparately;
        public int DefaultCountOfGivenBikeParts;
    }
}
