/*
 * One weekly event opponent with rating, bike level, name and team. It is saved to and restored
 * from a MiniJSON string, with the team nested as its own JSON string.
 */
using UnityEngine;
using System.Collections;

public class WeeklyEventPlayer {

    public int TeamRating;
    public int BikeLevel;
    public string Name;
    public TeamData Team;

    public bool HeadToHeadRival;

    public WeeklyEventPlayer()
    {
        // Starts as a multiplayer team of five copies of rider id 1, which LoadFromJSON then
        // overwrites in place.
        Team = new TeamData(null, false, true, new int[5] { 1, 1, 1, 1, 1 } ); 
    }

    public WeeklyEventPlayer(HeadToHeadRivalData data)
    {
        TeamRating = data.TeamRating;
        BikeLevel = data.BikeLevel;
        Name = data.Name;
        // The same TeamData object as the rival data's, not a copy.
        Team = data.Team;
        HeadToHeadRival = true;
    }

    public string SaveToJSON()
    {
        Hashtable h = new Hashtable
        {
            { "TeamRating", TeamRating },
            { "BikeLevel", BikeLevel },
            { "Name", Name },
            { "Team", Team.SaveToJson()}
        };

        return MiniJSON.JsonEncode(h);
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable h = (Hashtable)MiniJSON.JsonDecode(json);

            if (h == null)
                return;

            if (h.ContainsKey("TeamRating"))
                TeamRating = int.Parse(h["TeamRating"].ToString());

            if (h.ContainsKey("BikeLevel"))
                BikeLevel = int.Parse(h["BikeLevel"].ToString());

            if (h.ContainsKey("Name"))
                Name = h["Name"].ToString();

            if (h.ContainsKey("Team"))
                Team.LoadFromJson(h["Team"].ToString());
        }
    }

}
