/*
 * Groups a competition's objective targets and rewards as public lists and has no behavior. Each
 * list stays null until assigned, and nothing here ties positions in one list to positions in
 * another.
 */
using System.Collections.Generic;
using Selrolor.FenvaLin;

public class CompetitionObjectivesStaticData 
{
    public List<int> RewardSoftCurrency;
    public List<int> RewardPlayerExperience;
    public List<BikeRewardsConfigsStaticData> RewardBikeConfig;
    public List<int> RewardBikeCount;
    public List<int> BeTop1Amount;
    public List<int> BeTopX;
    public List<int> BeTopXAmount;
    public List<int> SprintPointsToGather;
    public List<int> MountainPointsToGather;
    public List<int> BeTopXTimeRanking;
    public List<int> DefendTimeRankingJerseyXTimes;
    public List<int> BeTopXSprintRanking;
    public List<int> BeTopXSprintRankingAmount;
    public List<int> DefendSprintRankingJerseyXTimes;
    public List<int> BeTopXMountainRanking;
    public List<int> BeTopXMountainRankingAmount;
    public List<int> DefendMountainRankingJerseyXTimes;
}
