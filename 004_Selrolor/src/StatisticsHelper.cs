/*
 * Keeps four Cyclist rankings (time, sprint, mountain, additional), ordered through
 * RankingsHelpers.OrderForJerseyRanking, and writes each rider's array index back into its
 * Virtual*RankingPosition field so that later lookups need no search. StartRanking builds all four
 * and must run before the reorder, jersey and index methods; ClearRanking drops them. During a
 * race, UpdateVirtualTimeRanking estimates totals for riders still on the road, the Reorder
 * methods move one rider up after its points change, and UpdateCyclistJerseys gives jerseys to the
 * leaders. Static helpers read per-competition gate point tables from GameDataManager, and the
 * remaining points and etapes they yield feed the Is/Has predicates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class StatisticsHelper : Singleton<StatisticsHelper>
{
    /// <summary>
    /// Arrays are ordered best first: index 0 is the leader, and each rider's matching
    /// Virtual*RankingPosition is kept equal to its index here.
    /// </summary>
    public Cyclist[] TimeRanking;
    public Cyclist[] SprintRanking;
    public Cyclist[] MountainRanking;
    public Cyclist[] AdditionalRanking;

    /// <summary>
    /// 1-based places of the best player-team rider, set by UpdateHighestRankings. Only
    /// AdditionalRankingPlayerBest is reset to 0 on each call, so the others keep their last value
    /// when no player rider is found.
    /// </summary>
    public int TimeRankingPlayerBest = 0;
    public int SprintRankingPlayerBest = 0;
    public int MountainRankingPlayerBest = 0;
    public int AdditionalRankingPlayerBest = 0;

    /// <summary>
    /// Protected so that code outside the class hierarchy cannot construct it with new; other code
    /// reaches it through StatisticsHelper.Instance.
    /// </summary>
    protected StatisticsHelper()
    {
    }

    #region Static parameters reading

    // Organize rankings
    public void StartRanking(List<Cyclist> Cyclists)
    {
        // All four arrays are built from the same Cyclists list with the current CompetitionType.
        CompetitionType competitionType = GameplayController.Instance.CompetitionType;
        TimeRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.TIME_RANKING_JERSEY, competitionType);
        MountainRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
        SprintRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionType);
        AdditionalRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, competitionType);

        // Positions are 0-based and must be rewritten whenever an array's order changes, because
        // the Reorder methods and Get*RankingIndex rely on them matching the array.
        for (int i = 0; i < TimeRanking.Length; i++)
        {
            TimeRanking[i].VirtualTimeRankingPosition = i;
        }
        for (int i = 0; i < MountainRanking.Length; i++)
        {
            MountainRanking[i].VirtualMountainRankingPosition = i;
        }
        for (int i = 0; i < SprintRanking.Length; i++)
        {
            SprintRanking[i].VirtualSprintRankingPosition = i;
        }
        for (int i = 0; i < AdditionalRanking.Length; i++)
        {
            AdditionalRanking[i].VirtualAdditionalRankingPosition = i;
        }
    }

    public void ClearRanking()
    {
        // After clearing, Get*RankingIndex returns 1, IsVirtual*JerseyWearer returns false and
        // UpdateCyclistJerseys does nothing until StartRanking runs again.
        TimeRanking = null;
        MountainRanking = null;
        SprintRanking = null;
        AdditionalRanking = null;
    }

    /// <summary>
    /// Estimates a virtual total time for riders still racing, treating GameplayController.Cyclists
    /// as road order with index 0 in front. Each rider's gap is its x distance to the rider ahead,
    /// divided by its own ForwardVelocity and scaled by TimeFakingMultiplicator, and these gaps add
    /// up down the list. This method does not write VirtualTotalTime for finished riders.
    /// </summary>
    public void UpdateVirtualTimeRanking()
    {
        float currentRaceTime = GameplayController.Instance.GetCurrentRaceTime();
        List<Cyclist> Cyclists = GameplayController.Instance.Cyclists;
        // This is a copy in current list order, used only for the estimate; it is replaced by the
        // sorted result further down.
        TimeRanking = Cyclists.ToArray();

        // Get end of race gate
        Gate endOfRaceGate = GameplayController.Instance.Map.FinishingLine;

        // Fake for first
        if (!TimeRanking[0].Finished)
        {
            // The front rider has no one ahead, so it gets only its earlier total plus the current
            // race time.
            TimeRanking[0].VirtualTotalTime = TimeRanking[0].Data.TotalTime + currentRaceTime;
        }
        // This variable is holding time that has already been faked, it is needed, because this method is O(n)
        // If it is not cache, it would result in O(n^2) wich wont be acceptable for mobiles
        float timeAlreadyFaked = 0;
        // Fake for rest
        for (int i = 1; i < TimeRanking.Length; i++)
        {
            Cyclist cyclist = TimeRanking[i];
            Cyclist leaderCycklistFaked = TimeRanking[i - 1];
            float distanceToLeader = 0;

            if (!cyclist.Finished)
            {
                // When the rider ahead has finished, the gap is measured to the finish gate
                // instead, and it replaces the running total rather than adding to it, so the
                // chain restarts there.
                if (leaderCycklistFaked.Finished)
                {
                    float finishX = endOfRaceGate.gameObject.transform.localPosition.x;
                    distanceToLeader = finishX - cyclist.gameObject.transform.localPosition.x;
                    // Clamped so that a rider already level with or past the reference point adds
                    // zero rather than negative time.
                    if (distanceToLeader < 0)
                    {
                        distanceToLeader = 0;
                    }
                    float cyclistSpeed = cyclist.ForwardVelocity;
                    // Example with multiplicator 1: 20 units to the finish at speed 4 gives 5, and
                    // a next rider 6 units behind at speed 3 then adds 2, for 7 in total.
                    float timeToMadeit = distanceToLeader / cyclistSpeed * GameplayController.Instance.Map.EtapeData.StaticData.TimeFakingMultiplicator;
                    timeAlreadyFaked = timeToMadeit;
                    cyclist.VirtualTotalTime = cyclist.Data.TotalTime + currentRaceTime + timeToMadeit;
                }
                else
                {
                    float leaderX = leaderCycklistFaked.gameObject.transform.localPosition.x;
                    distanceToLeader = leaderX - cyclist.gameObject.transform.localPosition.x;
                    if (distanceToLeader < 0)
                    {
                        distanceToLeader = 0;
                    }
                    float cyclistSpeed = cyclist.ForwardVelocity;
                    float timeToMadeit = distanceToLeader / cyclistSpeed * GameplayController.Instance.Map.EtapeData.StaticData.TimeFakingMultiplicator;
                    // The gaps accumulate: gaps of 2 and 3 to the two riders ahead give the third
                    // rider 5 on top of its totals.
                    timeAlreadyFaked = timeAlreadyFaked + timeToMadeit;
                    cyclist.VirtualTotalTime = cyclist.Data.TotalTime + currentRaceTime + timeAlreadyFaked;
                }
            }
        }

        // Organize rankings
        TimeRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.TIME_RANKING_JERSEY, GameplayController.Instance.CompetitionType);
        // Only the time and additional rankings are re-sorted here; mountain and sprint order is
        // left to ReorderMountainRanking and ReorderSprintRanking.
        AdditionalRanking = RankingsHelpers.OrderForJerseyRanking(Cyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, GameplayController.Instance.CompetitionType);

        for (int i = 0; i < TimeRanking.Length; i++)
        {
            TimeRanking[i].VirtualTimeRankingPosition = i;
        }

        for (int i = 0; i < AdditionalRanking.Length; i++)
        {
            AdditionalRanking[i].VirtualAdditionalRankingPosition = i;
        }
    }

    /// <summary>
    /// Moves c up one place at a time while the SameAmountOfPointsOrdering value for its
    /// VirtualMountainPoints and Data.TotalTime is greater than that of the rider above. It never
    /// moves a rider down, so it fits a rider who has just gained points. It requires
    /// MountainRanking to be built and c's position to be current.
    /// </summary>
    public void ReorderMountainRanking(Cyclist c)
    {
        if (c.VirtualMountainRankingPosition == 0)
        {
            return;
        }

        while (c.VirtualMountainRankingPosition > 0 && RankingsHelpers.SameAmountOfPointsOrdering(c.VirtualMountainPoints, c.Data.TotalTime) > RankingsHelpers.SameAmountOfPointsOrdering(MountainRanking[c.VirtualMountainRankingPosition - 1].VirtualMountainPoints, MountainRanking[c.VirtualMountainRankingPosition - 1].Data.TotalTime))
        {
            // Swaps with the rider above and updates both stored positions. Example: a rider c at
            // 3 that outranks places 2 and 1 but not 0 ends at 1, and the two riders it passed
            // move to 2 and 3.
            int i = c.VirtualMountainRankingPosition;
            MountainRanking[i] = MountainRanking[i - 1];
            MountainRanking[i - 1] = c;
            MountainRanking[i].VirtualMountainRankingPosition++;
            c.VirtualMountainRankingPosition--;
        }
    }

    /// <summary>
    /// Same upward-only step as ReorderMountainRanking, applied to SprintRanking with
    /// VirtualSprintPoints.
    /// </summary>
    public void ReorderSprintRanking(Cyclist c)
    {
        if (c.VirtualSprintRankingPosition == 0)
        {
            return;
        }

        while (c.VirtualSprintRankingPosition > 0 && RankingsHelpers.SameAmountOfPointsOrdering(c.VirtualSprintPoints, c.Data.TotalTime) > RankingsHelpers.SameAmountOfPointsOrdering(SprintRanking[c.VirtualSprintRankingPosition - 1].VirtualSprintPoints, SprintRanking[c.VirtualSprintRankingPosition - 1].Data.TotalTime))
        {
            int i = c.VirtualSprintRankingPosition;
            SprintRanking[i] = SprintRanking[i - 1];
            SprintRanking[i - 1] = c;
            SprintRanking[i].VirtualSprintRankingPosition++;
            c.VirtualSprintRankingPosition--;
        }
    }

    /// <summary>
    /// TimeRanking is used to reset every rider, and then jerseys go to the leaders. JerseyType
    /// holds a single value, so a later assignment overrides an earlier one, while the Is*Wearer
    /// flags can all be true for one rider.
    /// </summary>
    public void UpdateCyclistJerseys()
    {
        if (TimeRanking == null || TimeRanking.Length == 0)
        {
            return;
        }
        // Clear all statistics
        for (int i = 0; i < TimeRanking.Length; ++i)
        {
            var timeRankingCyclist = TimeRanking[i];
            timeRankingCyclist.Data.JerseyType = JerseyType.TEAM_JERSEY;
            timeRankingCyclist.Data.IsTimeRankingJerseyWearer = false;
            timeRankingCyclist.Data.IsMountainRankingJerseyWearer = false;
            timeRankingCyclist.Data.IsSprintRankingJerseyWearer = false;
            timeRankingCyclist.Data.IsAdditionalRankingJerseyWearer = false;
        }

        // The additional jersey is given whenever the ranking is non-empty, with no points check.
        if (AdditionalRanking.Length > 0)
        {
            AdditionalRanking[0].Data.IsAdditionalRankingJerseyWearer = true;
            AdditionalRanking[0].Data.JerseyType = JerseyType.ADDITIONAL_RANKING_JERSEY;
        }

        // Sprint and mountain leaders need more than 0 stored Data points (not Virtual points), so
        // no one wears these jerseys before any points are scored.
        if (SprintRanking[0].Data.SprintPoints > 0)
        {
            SprintRanking[0].Data.IsSprintRankingJerseyWearer = true;
            SprintRanking[0].Data.JerseyType = JerseyType.SPRINT_RANKING_JERSEY;
        }

        if (MountainRanking[0].Data.MountainPoints > 0)
        {
            MountainRanking[0].Data.IsMountainRankingJerseyWearer = true;
            MountainRanking[0].Data.JerseyType = JerseyType.MOUNTAIN_RANKING_JERSEY;
        }

        // Assigned last, so it overrides any other JerseyType on the overall leader.
        TimeRanking[0].Data.IsTimeRankingJerseyWearer = true;
        TimeRanking[0].Data.JerseyType = JerseyType.TIME_RANKING_JERSEY;
    }

    /// <summary>
    /// Sorts each ranking again into a local and records the 1-based place of the first player-team
    /// rider in each; this method writes no positions.
    /// </summary>
    public void UpdateHighestRankings()
    {
        var ranking = RankingsHelpers.OrderForJerseyRanking(StatisticsHelper.Instance.TimeRanking.ToList(), JerseyType.TIME_RANKING_JERSEY, GameplayController.Instance.CompetitionType);
        for (int i = 0; i < ranking.Length; ++i)
        {
            if (ranking[i].Data.TeamData.IsPlayerTeam)
            {
                TimeRankingPlayerBest = i + 1;
                break;
            }
        }

        // Sprint and mountain places share ties. clyclistsWithSamePoint counts the earlier riders
        // in the current equal-points run, and lastPoints starts at -1 so the first rider always
        // opens a run. Example: for points 10, 8, 8, 8, 5 with the player at index 3, the place is
        // 3 + 1 − 2 = 2.
        ranking = RankingsHelpers.OrderForJerseyRanking(StatisticsHelper.Instance.SprintRanking.ToList(), JerseyType.SPRINT_RANKING_JERSEY, GameplayController.Instance.CompetitionType);
        int lastPoints = -1;
        int clyclistsWithSamePoint = 0;

        for (int i = 0; i < ranking.Length; ++i)
        {
            if (ranking[i].VirtualSprintPoints == lastPoints)
            {
                clyclistsWithSamePoint++;
            }
            else
            {
                lastPoints = ranking[i].VirtualSprintPoints;
                clyclistsWithSamePoint = 0;
            }

            if (ranking[i].Data.TeamData.IsPlayerTeam)
            {
                // A player rider with 0 points is placed last, at the ranking length.
                if (ranking[i].VirtualSprintPoints == 0)
                {
                    SprintRankingPlayerBest = ranking.Length;
                }
                else
                {
                    SprintRankingPlayerBest = i + 1 - clyclistsWithSamePoint;
                }
                break;
            }
        }

        // Same tie handling as sprint, on VirtualMountainPoints.
        ranking = RankingsHelpers.OrderForJerseyRanking(StatisticsHelper.Instance.MountainRanking.ToList(), JerseyType.MOUNTAIN_RANKING_JERSEY, GameplayController.Instance.CompetitionType);
        lastPoints = -1;
        clyclistsWithSamePoint = 0;

        for (int i = 0; i < ranking.Length; ++i)
        {
            if (ranking[i].VirtualMountainPoints == lastPoints)
            {
                clyclistsWithSamePoint++;
            }
            else
            {
                clyclistsWithSamePoint = 0;
                lastPoints = ranking[i].VirtualMountainPoints;
            }

            if (ranking[i].Data.TeamData.IsPlayerTeam)
            {
                if (ranking[i].VirtualMountainPoints == 0)
                {
                    MountainRankingPlayerBest = ranking.Length;
                }
                else
                {
                    MountainRankingPlayerBest = i + 1 - clyclistsWithSamePoint;
                }
                break;
            }
        }

        ranking = RankingsHelpers.OrderForJerseyRanking(StatisticsHelper.Instance.AdditionalRanking.ToList(), JerseyType.ADDITIONAL_RANKING_JERSEY, GameplayController.Instance.CompetitionType);
        // Reset first, so it stays 0 when no player rider is found.
        AdditionalRankingPlayerBest = 0;
        for (int i = 0; i < ranking.Length; ++i)
        {
            if (ranking[i].Data.TeamData.IsPlayerTeam)
            {
                AdditionalRankingPlayerBest = i + 1;
                break;
            }
        }
    }
    #endregion Static parameters reading

    #region Dynamic parameters reading
    /// <summary>
    /// Sums the first-place (rank 1) points of every gate in the current and all later etapes of
    /// the selected competition, skipping ETAPE_TIME_TRIAL etapes. The current etape's gates count
    /// whether or not they have been passed. In multiplayer it returns the fixed 999 without
    /// reading career data.
    /// </summary>
    public int RemainingSprintPoints()
    {
        if (GameplayController.Instance.IsMultiplayer)
        {
            return 999;
        }

        var remainingPoints = 0;
        var competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        var currentEtapeIndex = GameplayController.Instance.Map.EtapeData.StaticData.EtapeNumber - 1; // etapeNumber starts with one in data
        for (var etapeIndex = currentEtapeIndex; etapeIndex < competition.EtapesDataList.Count; ++etapeIndex)
        {
            // Skips a negative start index, which an EtapeNumber of 0 would produce.
            if (etapeIndex < 0 ||
                etapeIndex >= competition.EtapesDataList.Count)
            {
                continue;
            }
            var etape = competition.EtapesDataList[etapeIndex];
            // Gate point tables are chosen by the competition's raw type, not by the etape's type.
            var typeRawInt = competition.StaticData.TypeRawValue;
            for (var gateIndex = 0; gateIndex < etape.EtapeGatesData.Length; ++gateIndex)
            {
                var gate = etape.EtapeGatesData[gateIndex];
                // Only ETAPE_TIME_TRIAL is skipped here; ETAPE_TEAM_TIME_TRIAL etapes still count,
                // and their finish gates score SprintFinishTimeTrial points.
                if (etape.StaticData.Type != EtapeType.ETAPE_TIME_TRIAL)
                {
                    remainingPoints += StatisticsHelper.SprintPointForGate(etape.StaticData, gate.StaticData, 1, typeRawInt);
                }
            }
        }

        return remainingPoints;
    }

    /// <summary>
    /// Same summation as RemainingSprintPoints but through MountainPointForGate, so finish-line
    /// doubling is included when the table enables it.
    /// </summary>
    public int RemainingMountainPoints()
    {
        if (GameplayController.Instance != null &&
            GameplayController.Instance.IsMultiplayer)
        {
            return 999;
        }

        var remainingPoints = 0;
        // this is a currently active comp
        var competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        var currentEtapeIndex = GameplayController.Instance.Map.EtapeData.StaticData.EtapeNumber - 1; // etapeNumber starts with one in data
        for (var etapeIndex = currentEtapeIndex; etapeIndex < competition.EtapesDataList.Count; ++etapeIndex)
        {
            if (etapeIndex < 0 ||
                etapeIndex >= competition.EtapesDataList.Count)
            {
                continue;
            }
            var etape = competition.EtapesDataList[etapeIndex];
            var typeRawInt = competition.StaticData.TypeRawValue;
            for (var gateIndex = 0; gateIndex < etape.EtapeGatesData.Length; ++gateIndex)
            {
                var gate = etape.EtapeGatesData[gateIndex];
                if (etape.StaticData.Type != EtapeType.ETAPE_TIME_TRIAL)
                {
                    remainingPoints += StatisticsHelper.MountainPointForGate(etape.StaticData, gate.StaticData, 1, typeRawInt);
                }
            }
        }

        return remainingPoints;
    }

    /// <summary>
    /// Returns the points for the given 1-based rank at a gate, or the sum of the whole table when
    /// rank is 0 or less (see GetPointsForGateType). When no table is registered for
    /// competitionRawType, every branch gives 0.
    /// </summary>
    public static int SprintPointForGate(EtapeStaticData etapeData, EtapeGateStaticData gateData, int rank, int competitionRawType)
    {
        var gateTypeData = GameDataManager.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(competitionRawType) ? GameDataManager.Instance.EtapeGateTypeStaticDataDictionary[competitionRawType] : null;
        if (gateData.IsFinishLine)
        {
            // Finish lines score by etape type: normal etapes pick a table by FinishType, both
            // time-trial types share SprintFinishTimeTrial, and any other type or finish type
            // falls through to 0.
            switch (etapeData.Type)
            {
                case EtapeType.ETAPE_NORMAL:
                    switch (etapeData.FinishType)
                    {
                        case EtapeFinishType.ETAPE_FINISH_FLAT:
                            return (gateTypeData != null && gateTypeData.SprintFinishFlat != null) ? GetPointsForGateType(gateTypeData.SprintFinishFlat, rank) : 0;
                        case EtapeFinishType.ETAPE_FINISH_MEDIUM_MOUNTAIN:
                            return (gateTypeData != null && gateTypeData.SprintFinishMediumMountains != null) ? GetPointsForGateType(gateTypeData.SprintFinishMediumMountains, rank) : 0;
                        case EtapeFinishType.ETAPE_FINISH_HIGH_MOUNTAIN:
                            return (gateTypeData != null && gateTypeData.SprintFinishHardMountains != null) ? GetPointsForGateType(gateTypeData.SprintFinishHardMountains, rank) : 0;
                        default:
                            break;

                    }
                    break;
                case EtapeType.ETAPE_TIME_TRIAL:
                case EtapeType.ETAPE_TEAM_TIME_TRIAL:
                    return (gateTypeData != null && gateTypeData.SprintFinishTimeTrial != null) ? GetPointsForGateType(gateTypeData.SprintFinishTimeTrial, rank) : 0;
                default:
                    break;
            }
        }
        else
        {
            // Away from the finish, only intermediate sprint gates score; a finish line never
            // reaches this check.
            var gateType = gateData.Type;
            if (gateType == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT)
            {
                return (gateTypeData != null && gateTypeData.SprintIntermediate != null) ? GetPointsForGateType(gateTypeData.SprintIntermediate, rank) : 0;
            }
        }

        return 0;
    }

    /// <summary>
    /// Picks a table by mountain category, and other gate types give 0. A mountain gate on the
    /// finish line has its points doubled when the competition's table sets
    /// ShouldPointsBeDoubledForMountainGatesOnFinishLine; for example, a CAT1 first place worth 10
    /// becomes 20.
    /// </summary>
    public static int MountainPointForGate(EtapeStaticData etapeData, EtapeGateStaticData gateData, int rank, int competitionRawType) // for special gates
    {
        int pointsToReturn = 0;
        var gateTypeData = GameDataManager.Instance.EtapeGateTypeStaticDataDictionary.ContainsKey(competitionRawType) ? GameDataManager.Instance.EtapeGateTypeStaticDataDictionary[competitionRawType] : null;
        switch (gateData.Type)
        {
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                pointsToReturn = gateTypeData != null && gateTypeData.MountainHC != null ? GetPointsForGateType(gateTypeData.MountainHC, rank) : 0;
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                pointsToReturn = gateTypeData != null && gateTypeData.MountainCAT1 != null ? GetPointsForGateType(gateTypeData.MountainCAT1, rank) : 0;
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                pointsToReturn = gateTypeData != null && gateTypeData.MountainCAT2 != null ? GetPointsForGateType(gateTypeData.MountainCAT2, rank) : 0;
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                pointsToReturn = gateTypeData != null && gateTypeData.MountainCAT3 != null ? GetPointsForGateType(gateTypeData.MountainCAT3, rank) : 0;
                break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                pointsToReturn = gateTypeData != null && gateTypeData.MountainCAT4 != null ? GetPointsForGateType(gateTypeData.MountainCAT4, rank) : 0;
                break;
            default:
                break;
        }
        if (gateData.IsFinishLine &&
                gateTypeData != null &&
                gateTypeData.ShouldPointsBeDoubledForMountainGatesOnFinishLine)
        {
            pointsToReturn *= 2;
        }
        return pointsToReturn;
    }

    /// <summary>
    /// rank is 1-based: ranks 1 to Length index the table, higher ranks give 0, and a rank of 0 or
    /// below returns the sum of all entries. Example with [5, 3, 1]: rank 2 gives 3, rank 4 gives 0
    /// and rank 0 gives 9. A null table gives 0.
    /// </summary>
    private static int GetPointsForGateType(int[] pointsData, int rank)
    {
        int points = 0;
        if (pointsData != null)
        {
            // just making sure...
            if (rank > 0)
            {
                points = (rank >= 1 && rank <= pointsData.Length) ? pointsData[rank - 1] : 0;
            }
            else
            {
                for (int i = 0; i < pointsData.Length; ++i)
                {
                    points += pointsData[i];
                }
            }
        }
        return points;
    }

    /// <summary>
    /// Returns the stored 0-based position without searching, so it is only as fresh as the last
    /// sort or reorder; with no ranking it returns 1.
    /// </summary>
    public int GetMainRankingIndex(Cyclist c)
    {
        if (TimeRanking != null && TimeRanking.Length > 0)
        {
            return c.VirtualTimeRankingPosition;
        }
        return 1;
    }

    public int GetMountainRankingIndex(Cyclist c)
    {
        if (MountainRanking != null && MountainRanking.Length > 0)
        {
            return c.VirtualMountainRankingPosition;
        }
        return 1;
    }

    public int GetSprintRankingIndex(Cyclist c)
    {
        if (SprintRanking != null && SprintRanking.Length > 0)
        {
            return c.VirtualSprintRankingPosition;
        }
        return 1;
    }

    public int GetAdditionalRankingIndex(Cyclist c)
    {
        if (AdditionalRanking != null && AdditionalRanking.Length > 0)
        {
            return c.VirtualAdditionalRankingPosition;
        }
        return 1;
    }

    /// <summary>
    /// index is 0-based; when it is out of range, the method reports through Helpers.AssertError
    /// and returns null.
    /// </summary>
    public Cyclist GetMainRankingJerseyWearer(int index)
    {
        if (TimeRanking != null && TimeRanking.Length > 0 && TimeRanking.Length > index && index >= 0)
        {
            return TimeRanking[index];
        }
        Helpers.AssertError(TimeRanking.Length > index && index >= 0, "StatisticsHelper error - main time ranking search index: " + index + ", array lenght: " + TimeRanking.Length);

        return null;
    }

    public Cyclist GetMountainRankingJerseyWearer(int index)
    {
        if (MountainRanking != null && MountainRanking.Length > 0 && MountainRanking.Length > index && index >= 0)
        {
            return MountainRanking[index];
        }
        Helpers.AssertError(MountainRanking.Length > index && index >= 0, "StatisticsHelper error - mountain search index: " + index + ", array lenght: " + MountainRanking.Length);

        return null;
    }

    public Cyclist GetSprintRankingJerseyWearer(int index)
    {
        if (SprintRanking != null && SprintRanking.Length > 0 && SprintRanking.Length > index && index >= 0)
        {
            return SprintRanking[index];
        }
        Helpers.AssertError(SprintRanking.Length > index && index >= 0, "StatisticsHelper error - sprint search index: " + index + ", array lenght: " + SprintRanking.Length);

        return null;
    }

    /// <summary>
    /// Unlike the other wearer lookups, an out-of-range index here returns null without an
    /// assertion.
    /// </summary>
    public Cyclist GetAdditionalRankingJerseyWearer(int index)
    {
        if (AdditionalRanking != null && AdditionalRanking.Length > 0 && AdditionalRanking.Length > index && index >= 0)
        {
            return AdditionalRanking[index];
        }
        return null;
    }

    /// <summary>
    /// Compares AssignedId with the current leader's; returns false while the ranking is null or
    /// empty.
    /// </summary>
    public bool IsVirtualMainJerseyWearer(Cyclist c)
    {
        if (TimeRanking != null && TimeRanking.Length > 0)
        {
            return c.AssignedId == TimeRanking[0].AssignedId;
        }
        return false;
    }

    public bool IsVirtualMountainJerseyWearer(Cyclist c)
    {
        if (MountainRanking != null && MountainRanking.Length > 0)
        {
            return c.AssignedId == MountainRanking[0].AssignedId;
        }
        return false;
    }

    public bool IsVirtualSprintJerseyWearer(Cyclist c)
    {
        if (SprintRanking != null && SprintRanking.Length > 0)
        {
            return c.AssignedId == SprintRanking[0].AssignedId;
        }
        return false;
    }

    public bool IsVirtualAdditionalJerseyWearer(Cyclist c)
    {
        if (AdditionalRanking != null && AdditionalRanking.Length > 0)
        {
            return c.AssignedId == AdditionalRanking[0].AssignedId;
        }
        return false;
    }

    /// <summary>
    /// Uses a reference comparison with the last element of GameplayController.Cyclists, not with
    /// any ranking array.
    /// </summary>
    public bool IsLastOne(Cyclist c)
    {
        return ReferenceEquals(GameplayController.Instance.Cyclists.Last(), c);
    }

    /// <summary>
    /// Allows a gap of 60 per remaining etape, in Data.TotalTime units, so 3 etapes left allow 180.
    /// On the last etape RemainingEtapes is 0, so only a gap of 0 or less qualifies.
    /// </summary>
    public bool IsPossibleToGetMainTimeRankingJersey(Cyclist c)
    {
        return GapToVirtualMainTimeRankingJersey(c) <= 60f * RemainingEtapes();
    }

    public bool IsPossibleToGetTopFiveMainTimeRanking(Cyclist c)
    {
        return GapToVirtualTopFiveMainTimeRankingJersey(c) <= 60f * RemainingEtapes();
    }

    public bool IsPossibleToGetTop50MainTimeRanking(Cyclist c)
    {
        return GapToVirtualTop50MainTimeRankingJersey(c) <= 60f * RemainingEtapes();
    }

    public bool IsPossibleToGetAdditionalRankingJersey(Cyclist c)
    {
        return GapToVirtualAdditionalRankingJersey(c) <= 60f * RemainingEtapes();
    }

    /// <summary>
    /// Positive when c is behind; it uses stored Data.TotalTime, not virtual times. With no ranking
    /// it returns long.MaxValue as a float, which makes every IsPossible check false.
    /// </summary>
    public float GapToVirtualMainTimeRankingJersey(Cyclist c)
    {
        if (TimeRanking != null && TimeRanking.Length > 0)
        {
            return c.Data.TotalTime - TimeRanking[0].Data.TotalTime;
        }
        return long.MaxValue;
    }

    /// <summary>
    /// Compares with fifth place, or with the last rider when fewer than five are ranked.
    /// </summary>
    public float GapToVirtualTopFiveMainTimeRankingJersey(Cyclist c)
    {
        if (TimeRanking != null && TimeRanking.Length > 0)
        {
            return c.Data.TotalTime - TimeRanking[TimeRanking.Length < 5 ? TimeRanking.Length - 1 : 4].Data.TotalTime;
        }
        return long.MaxValue;
    }

    /// <summary>
    /// Same as the top-five gap, but against place 50 or the last rider.
    /// </summary>
    public float GapToVirtualTop50MainTimeRankingJersey(Cyclist c)
    {
        if (TimeRanking != null && TimeRanking.Length > 0)
        {
            return c.Data.TotalTime - TimeRanking[TimeRanking.Length < 50 ? TimeRanking.Length - 1 : 49].Data.TotalTime;
        }
        return long.MaxValue;
    }

    public float GapToVirtualAdditionalRankingJersey(Cyclist c)
    {
        if (AdditionalRanking != null && AdditionalRanking.Length > 0)
        {
            return c.Data.TotalTime - AdditionalRanking[0].Data.TotalTime;
        }
        return long.MaxValue;
    }

    /// <summary>
    /// Counts the etapes after the selected one: with 5 etapes and the selected one at index 2, the
    /// result is 5 − 2 − 1 = 2. If SelectedEtapeId is not found, FindIndex gives -1 and the result
    /// is the full count. Multiplayer counts as 1.
    /// </summary>
    public int RemainingEtapes()
    {
        if (GameplayController.Instance.IsMultiplayer)
        {
            return 1;
        }
        var competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        return competition.EtapesDataList.Count - competition.EtapesDataList.FindIndex(e => e.StaticData.EtapeId == competition.SelectedEtapeId) - 1;
    }

    /// <summary>
    /// True when the points gap to the leader is strictly less than the remaining mountain points:
    /// a leader on 30, c on 20 and 15 remaining gives 10 &lt; 15. An equal gap returns false.
    /// </summary>
    public bool HasEnoughRemainingPointsToGetMountain(Cyclist c)
    {
        if (MountainRanking != null && MountainRanking.Length > 0)
        {
            return MountainRanking[0].Data.MountainPoints - c.Data.MountainPoints < RemainingMountainPoints();
        }
        return false;
    }

    /// <summary>
    /// Reads index 4 directly, so MountainRanking must hold at least five riders.
    /// </summary>
    public bool HasEnoughRemainingPointsToGetTopFiveMountainRanking(Cyclist c)
    {
        if (MountainRanking != null && MountainRanking.Length > 0)
        {
            return MountainRanking[4].Data.MountainPoints - c.Data.MountainPoints < RemainingMountainPoints();
        }
        return false;
    }

    /// <summary>
    /// Compares with place 50, or with the last rider when fewer are ranked.
    /// </summary>
    public bool HasEnoughRemainingPointsToGetTop50Mountain(Cyclist c)
    {
        if (MountainRanking != null && MountainRanking.Length > 0)
        {
            return MountainRanking[MountainRanking.Length < 50 ? MountainRanking.Length - 1 : 49].Data.MountainPoints - c.Data.MountainPoints < RemainingMountainPoints();
        }
        return false;
    }


    /// <summary>
    /// Same rule as the mountain check, using Data.SprintPoints and RemainingSprintPoints.
    /// </summary>
    public bool HasEnoughRemainingPointsToGetSprint(Cyclist c)
    {
        if (SprintRanking != null && SprintRanking.Length > 0)
        {
            return SprintRanking[0].Data.SprintPoints - c.Data.SprintPoints < RemainingSprintPoints();
        }
        return false;
    }

    /// <summary>
    /// Reads index 4 directly, so at least five sprint-ranked riders are required.
    /// </summary>
    public bool HasEnoughRemainingPointsToGetTopFiveSprint(Cyclist c)
    {
        if (SprintRanking != null && SprintRanking.Length > 0)
        {
            return SprintRanking[4].Data.SprintPoints - c.Data.SprintPoints < RemainingSprintPoints();
        }
        return false;
    }

    public bool HasEnoughRemainingPointsToGetTop50Sprint(Cyclist c)
    {
        if (SprintRanking != null && SprintRanking.Length > 0)
        {
            return SprintRanking[SprintRanking.Length < 50 ? SprintRanking.Length - 1 : 49].Data.SprintPoints - c.Data.SprintPoints < RemainingSprintPoints();
        }
        return false;
    }

    /// <summary>
    /// Asks whether second place could still overtake the leader; requires at least two ranked
    /// riders.
    /// </summary>
    public bool IsPossibleToLostMountainJersey()
    {
        return HasEnoughRemainingPointsToGetMountain(MountainRanking[1]);
    }

    public bool IsPossibleToLostSprintJersey()
    {
        return HasEnoughRemainingPointsToGetSprint(SprintRanking[1]);
    }

    /// <summary>
    /// True when SelectedEtapeId equals the number of etapes in the selected competition;
    /// multiplayer always counts as the last etape.
    /// </summary>
    public bool CurrentEtapeIsTheLastOne()
    {
        if (GameplayController.Instance.IsMultiplayer)
        {
            return true;
        }
        return GameDataManager.Instance.CareerStateData.GetSelectedCompetition().EtapesDataList.Count == GameDataManager.Instance.CareerStateData.GetSelectedCompetition().SelectedEtapeId;
    }

    /// <summary>
    /// True once the last gate's Ranking holds at least one entry; always false in multiplayer.
    /// </summary>
    public bool CurrentEtapeHasWinner()
    {
        if (GameplayController.Instance.IsMultiplayer)
        {
            return false;
        }
        return GameplayController.Instance.Map.LastGateData.Ranking != null && GameplayController.Instance.Map.LastGateData.Ranking.Count > 0;
    }

    /// <summary>
    /// Allows up to 60 of the estimate from GapToFirst.
    /// </summary>
    public bool IsPossibleToGetFirstPlace(Cyclist c)
    {
        return GapToFirst(c) <= 60f;
    }

    /// <summary>
    /// Estimates the time to reach the first rider's current spot: the world-space x distance to
    /// Cyclists[0] divided by c's own ForwardVelocity. Example: 120 units behind at speed 4 gives
    /// 30, which passes IsPossibleToGetFirstPlace.
    /// </summary>
    public float GapToFirst(Cyclist c)
    {
        return (GameplayController.Instance.Cyclists[0].transform.position.x - c.transform.position.x) / c.ForwardVelocity;
    }

    /// <summary>
    /// Matches rider type to terrain: PLAINS to SPRINTER, ACCIDENTAL to ROULEUR and MOUNTAINOUS to
    /// CLIMBER; every other pairing returns false.
    /// </summary>
    public bool CurrentEtapeMatches(Cyclist c)
    {
        CyclistType type = c.Data.StaticData.Type;

        switch (GameplayController.Instance.Map.EtapeData.StaticData.TerrainType)
        {
            case EtapeTerrainType.PLAINS:
                if (type == CyclistType.SPRINTER)
                    return true;
                break;
            case EtapeTerrainType.ACCIDENTAL:
                if (type == CyclistType.ROULEUR)
                    return true;
                break;
            case EtapeTerrainType.MOUNTAINOUS:
                if (type == CyclistType.CLIMBER)
                    return true;
                break;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Reads the etape's IsMythical flag; always false in multiplayer.
    /// </summary>
    public bool CurrentEtapeIsMythical()
    {
        if (GameplayController.Instance.IsMultiplayer)
        {
            return false;
        }
        return GameplayController.Instance.Map.EtapeData.StaticData.IsMythical;
    }
    #endregion
}
