/*
 * Static team record whose name, nationality, jersey and rider list TeamData reads.
 */
using System.Collections.Generic;

public class TeamStaticData
{
    public int TeamId;
    public string Name;
    public string Nationality;
    public CyclistStaticData LeaderCyclistStaticDataRefrence;
    public JerseyStaticData JerseyStaticDataReference;
    public List<CyclistStaticData> CyclistsStaticDataReferencesList = new List<CyclistStaticData>();

}
