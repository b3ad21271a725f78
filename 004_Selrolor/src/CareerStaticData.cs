/*
 * Holds a career's competitions and finds competitions or stages by linear search.
 */
using UnityEngine;
using System.Collections.Generic;

public class CareerStaticData
{
    public List<CompetitionStaticData> Competitions;

    public CareerStaticData()
    {
        Competitions = new List<CompetitionStaticData>();
    }

    /// <summary>
    /// Returns the first competition with that id, or null if none matches.
    /// </summary>
    public CompetitionStaticData GetCompetitionWithId(int competitionId)
    {
        return Competitions.Find((CompetitionStaticData c) => { return c.CompetitionId == competitionId; });
    }

    /// <summary>
    /// Searches each competition's stage list in list order and returns the first stage with that
    /// id, or null. Each EtapeStaticDataList must be set.
    /// </summary>
    public EtapeStaticData FindEtapeStaticData(long etapeId)
    {
        for (int i=0; i < Competitions.Count; i++)
        {
            EtapeStaticData foundData = Competitions[i].EtapeStaticDataList.Find((EtapeStaticData e) => { return e.EtapeId == etapeId; });
            if (foundData != null)
                return foundData;
        }
        return null;
    }
}
