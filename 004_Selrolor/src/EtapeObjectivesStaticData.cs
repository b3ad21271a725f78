/*
 * Holds one stage's reward amounts and targets as single values, with no behavior.
 */
using UnityEngine;
using Selrolor.FenvaLin;

public class EtapeObjectivesStaticData
{
    public int RewardSoftCurrency;
    public int RewardPlayerExperience;
    public BikeRewardsConfigsStaticData RewardBikeConf;
    public int RewardBikeCount;
    public int BeTopX;
    public int SprintPointsToGather;
    public int MountainPointsToGather;
}
