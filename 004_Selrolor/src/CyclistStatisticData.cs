/*
 * Keeps a cyclist's career record: stage wins, podiums, and per-competition participation counts
 * and best time rank keyed by competition id. Each update method changes the counters and then
 * always passes the record to BelviniaManager, with the flag controlling the manager's update.
 */
using System.Collections.Generic;
using UnityEngine;

public class CyclistStatisticData
{
    public int CyclistId;
    public int VictoriesCount;
    public int PodiumsCount;
    public Dictionary<int, int> CompetitionsParticipationCounts = new Dictionary<int, int>();
    public Dictionary<int, int> BestCompetitionsRanks = new Dictionary<int, int>();
    
    /// <summary>
    /// Dictionaries that are passed in are stored as given, not copied, so later updates also
    /// change the caller's dictionaries; null is replaced by an empty one.
    /// </summary>
    public CyclistStatisticData(int cyclistId, int victories = 0, int podiums = 0, Dictionary<int, int> participations = null, Dictionary<int, int> bestRanks = null)
    {
        CyclistId = cyclistId;
        VictoriesCount = victories;
        PodiumsCount = podiums;
        CompetitionsParticipationCounts = participations != null ? participations : new Dictionary<int, int>();
        BestCompetitionsRanks = bestRanks != null ? bestRanks : new Dictionary<int, int>();
    }

    /// <summary>
    /// Only rank 1 counts as a victory, but the manager is notified for every rank.
    /// </summary>
    public void StageFinishedUpdate(int stageRank, bool update = true)
    {
        if (stageRank == 1)
        {
            VictoriesCount++;
        }
        BelviniaManager.Instance.UpdateCyclistStatisticsData(this, update);
    }

    public void CompetitionFinishedUpdate(int competitionId, int timeRankingRank, int sprintRankingRank, int mountainRankingRank, bool update = true)
    {
        if (CompetitionsParticipationCounts.ContainsKey(competitionId))
        {
            CompetitionsParticipationCounts[competitionId] = CompetitionsParticipationCounts[competitionId] + 1;
        }
        else
        {
            CompetitionsParticipationCounts.Add(competitionId, 1);
        }

        // Keeps the lowest, best, time rank seen for each competition.
        if (BestCompetitionsRanks.ContainsKey(competitionId))
        {
            if (BestCompetitionsRanks[competitionId] > timeRankingRank)
            {
                BestCompetitionsRanks[competitionId] = timeRankingRank;
            }
        }
        else
        {
            BestCompetitionsRanks.Add(competitionId, timeRankingRank);
        }

        // Each of the three rankings is checked separately, so one competition can add up to three
        // podiums: ranks 2, 5 and 1 add two.
        if (timeRankingRank <= 3)
        {
            PodiumsCount++;
        }

        if (sprintRankingRank <= 3)
        {
            PodiumsCount++;
        }

        if (mountainRankingRank <= 3)
        {
            PodiumsCount++;
        }

        BelviniaManager.Instance.UpdateCyclistStatisticsData(this, update);

    }

}
