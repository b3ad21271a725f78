/*
 * Builds and persists a five-rider team for the player, a static opponent or a multiplayer
 * opponent. The constructors and Reset fill Cyclists through InitIfNeeded, which always leaves one
 * rider flagged as leader. SaveToJson writes flags, the static team id and five C_ slots, and
 * LoadFromJson reads them back against GameDataManager lists. GetValue averages rider values
 * behind a cache, and the difficulty multiplier uses an overridden strength and a shared leader
 * cap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Selrolor.Belvinia.Entities;
using UnityEngine;
using FenvaLin.Player;

public class TeamData
{
    public bool IsPlayerTeam;
    public bool IsMultiplayer;
    public TeamStaticData StaticData; // for PlayerTeam can be null


    public List<CyclistData> Cyclists = new List<CyclistData>();
    /// <summary>
    /// "Error" doubles as the unset marker: the MultiName key is not saved while the name equals
    /// it, and Reset or a load without MultiName restores it.
    /// </summary>
    public string MultiplayerOpponentName = "Error";
    public JerseyStaticData MultiplayerOpponentTeamJersey;
    public string MultiplayerOpponentTeamNationality = "FRANCE";


    private int[] overridenOpponentBikeLevels;
    /// <summary>
    /// Zero or below means no override, because the save and the difficulty multiplier only use it
    /// when it is greater than zero.
    /// </summary>
    private float overridenStrength = -1f;
    /// <summary>
    /// Any value of zero or more replaces the averaged rider value in GetValue, and Reset sets it
    /// back to -1.
    /// </summary>
    private float overridenOpponentTeamValue = -1f;

    public bool IsHeadToHeadRival;

    /// <summary>
    /// Static, so every TeamData shares one cap; the parameterized constructor refreshes it from
    /// GameDataManager, and the parameterless one leaves it as it was.
    /// </summary>
    static float leaderCantBeStrongerThanTeammatesMoreThan;

    int multiForcedJerseyId = -1;

    /// <summary>
    /// Negative means not computed yet. Only ResetCache clears it, so call ResetCache after the
    /// riders change or GetValue keeps returning the old average.
    /// </summary>
    float teamValueCache = -1f;

    // A player's team slot: his riders once he has any (a blank to load into before)
    public TeamData()
    {
        IsPlayerTeam = true;
        // With no bought riders the list stays empty for a later load; with any, InitIfNeeded
        // takes the player path, which asserts there are at least five.
        if (PlayerInventory.Instance.BoughtCyclistsIds.Count > 0)
        {
            Reset();
        }
    }

    public TeamData(TeamStaticData data, bool isPlayerTeam, bool isMultiplayerTeam
        , int[] cyclistIds = null, int _multiForcedJerseyId = -1, float _overridenStrength = -1f)
    {
        StaticData = data;
        overridenStrength = _overridenStrength;

        IsPlayerTeam = isPlayerTeam;
        IsMultiplayer = isMultiplayerTeam;
        multiForcedJerseyId = _multiForcedJerseyId;

        // Only multiplayer teams with a positive forced id get a jersey here; if Find matches
        // nothing, the jersey stays null.
        MultiplayerOpponentTeamJersey = IsMultiplayer && multiForcedJerseyId > 0 
            ? GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == multiForcedJerseyId) : null;

        Reset(cyclistIds);

        leaderCantBeStrongerThanTeammatesMoreThan = GameDataManager.Instance.LeaderCantBeStrongerThanTeammatesMoreThan;
    }

    /// <summary>
    /// The player team always shows the player-defined name, then the static team's name, else
    /// MultiplayerOpponentName.
    /// </summary>
    public string Name { get
        {
            if (IsPlayerTeam)
            {
                return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamName;
            }

            if (StaticData != null)
            {
                return StaticData.Name;
            }

            if (IsMultiplayer)
            {
                return MultiplayerOpponentName;
            }

            return MultiplayerOpponentName;
        }
    }

    public string Nationality
    {
        get
        {
            // Unlike Name, the multiplayer check comes before the static data, and loading can
            // leave this value null.
            if (IsPlayerTeam)
            {
                return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality;
            }

            if (IsMultiplayer)
            {
                return MultiplayerOpponentTeamNationality;
            }

            if (StaticData != null)
            {
                return StaticData.Nationality;
            }

            return "FRANCE";
        }
    }

    public JerseyStaticData Jersey
    {
        get
        {
            if (IsPlayerTeam)
            {
                return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey;
            }

            if (IsMultiplayer)
            {
                return MultiplayerOpponentTeamJersey;
            }

            if (StaticData != null)
            {
                return StaticData.JerseyStaticDataReference;
            }

            return null;
        }
    }
    /// <summary>
    /// Shared by both save formats: asObject puts nested dictionaries in the rider slots, otherwise
    /// JSON strings, and loading accepts either. skipMultiNationality drops all three Multi keys,
    /// and the training flag is passed on to each rider's save.
    /// </summary>
    private Dictionary<string, object> SaveToJsonInternal(bool asObject, bool skipMultiNationality = false, bool saveTrainingAndBikeForMultiplayer = false)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();

        if (IsPlayerTeam) // only save player type for player team to save memory ;]
        {
            data.Add("IsPlayer", IsPlayerTeam.ToString());
        }

        if (IsMultiplayer)
        {
            data.Add("IsMulti", IsMultiplayer.ToString());
        }

        // Only positive overrides are saved; a load without OvStr sets it to -1.
        if (overridenStrength > 0)
        {
            data.Add("OvStr", overridenStrength.ToString());
        }

        if (StaticData != null)
        {
            data.Add("Data", StaticData.TeamId.ToString());
        }

        // Always writes C_0 to C_4, so a team with three riders stores null under C_3 and C_4.
        for (int i = 0; i < 5; i++)
        {
            string key = "C_" + i.ToString();

            if (i < Cyclists.Count)
            {
                if (asObject)
                {
                    data.Add(key, Cyclists[i].SaveToJsonObject(saveTrainingAndBikeForMultiplayer));
                }
                else
                {
                    data.Add(key, Cyclists[i].SaveToJson(saveTrainingAndBikeForMultiplayer));
                }
            }
            else
            {
                data.Add(key, null);
            }
        }

        if (!skipMultiNationality && MultiplayerOpponentName != "Error")
        {
            data.Add("MultiName", MultiplayerOpponentName.ToString());
        }

        // This key takes PlayerDefinedTeamNationality from the player state and is skipped when
        // that is null or empty.
        if (!skipMultiNationality && GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality != null && GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality != String.Empty)
        {
            data.Add("MultiNationality", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
        }

        if (!skipMultiNationality && MultiplayerOpponentTeamJersey != null)
        {
            data.Add("MultiJersey", MultiplayerOpponentTeamJersey.JerseyDataId.ToString());
        }

        return data;
    }

    public Dictionary<string, object> SaveToJsonObject(bool skipMultiNationality = false)
    {
        return SaveToJsonInternal(true, skipMultiNationality);
    }

    public string SaveToJson(bool skipMultiNationality = false, bool saveTrainingAndBikeForMultiplayer = false)
    {
        return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(false, skipMultiNationality, saveTrainingAndBikeForMultiplayer)));
    }

    public void LoadFromJson(string json, int forcedJerseyId = -1)
    {
        // A null string, or JSON that decodes to null, leaves the team unchanged.
        if (json != null)
        {
            var data = (Hashtable)MiniJSON.JsonDecode(json);
            if (data != null)
                LoadFromJsonInternal(data, forcedJerseyId);
        }
    }

    public void LoadFromJsonObject(object json, int forcedJerseyId = -1)
    {
        if (json != null && json is Dictionary<string, object>)
        {
            Dictionary<string, object> dictionary = json as Dictionary<string, object>;
            LoadFromJsonInternal(new Hashtable(dictionary), forcedJerseyId);
        }
    }

    /// <summary>
    /// Each missing key resets its field to a default instead of keeping it. The exception is
    /// MultiJersey: when it is absent, the current jersey stays, and forcedJerseyId applies only if
    /// that jersey is null.
    /// </summary>
    void LoadFromJsonInternal(Hashtable data, int forcedJerseyId = -1)
    {
        if (data != null)
        {
            if (data.ContainsKey("IsPlayer"))
            {
                IsPlayerTeam = Boolean.Parse((string)data["IsPlayer"]);
            }
            else
            {
                IsPlayerTeam = false;
            }

            if (data.ContainsKey("IsMulti"))
            {
                IsMultiplayer = Boolean.Parse((string)data["IsMulti"]);
            }
            else
            {
                IsMultiplayer = false;
            }

            if (data.ContainsKey("OvStr"))
            {
                overridenStrength = Helpers.StringToFloat((string)data["OvStr"]);
            }
            else
            {
                overridenStrength = -1f;
            }

            int dataid = 0;
            if (data.ContainsKey("Data"))
            {
                dataid = Int32.Parse((string)data["Data"]);
            }

            if (!IsPlayerTeam)
            {
                List<TeamStaticData> dataList = GameDataManager.Instance.TeamsStaticDataList;
                // The id counts from one, so id 3 selects dataList[2]. Zero, a missing key or an
                // id past the end gives null.
                StaticData = (dataid > 0 && dataid <= dataList.Count) ? dataList[dataid - 1] : null;
            }
            else
            {
                StaticData = null;
            }

            // Reads consecutive slots from C_0 and stops at the first missing key. The list grows
            // with empty riders when needed but never shrinks.
            for (int i = 0; data.ContainsKey("C_" + i.ToString()); ++i)
            {
                while (Cyclists.Count <= i)
                {
                    Cyclists.Add(new CyclistData(null, this));
                }

                string key = "C_" + i.ToString();
                if (data[key] is string)
                {
                    Cyclists[i].LoadFromJson((string)data[key]);
                }
                else
                {
                    Cyclists[i].LoadFromJsonObject(data[key]);
                }
            }

            // If no loaded rider is flagged as leader, the first rider becomes leader.
            bool leaderCheck = false;
            for (int i = 0; i < Cyclists.Count; i++)
            {
                if (Cyclists[i].IsPlayerSelectedLeader)
                {
                    leaderCheck = true;
                    break;
                }
            }

            if(!leaderCheck)
            {
                Cyclists[0].IsPlayerSelectedLeader = true;
            }

            if (data.ContainsKey("MultiName"))
            {
                MultiplayerOpponentName = (string)data["MultiName"];
            }
            else
            {
                MultiplayerOpponentName = "Error";
            }

            if (data.ContainsKey("MultiNationality"))
            {
                MultiplayerOpponentTeamNationality = (string)data["MultiNationality"];
            }
            else
            {
                MultiplayerOpponentTeamNationality = null;
            }

            if (data.ContainsKey("MultiJersey"))
            {
                MultiplayerOpponentTeamJersey = GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == Int32.Parse((string)data["MultiJersey"]));
            }
        }

        if (forcedJerseyId < 0)
        {
            forcedJerseyId = multiForcedJerseyId;
        }


        // A negative forcedJerseyId falls back to the constructor's id, and a positive one is
        // looked up only for multiplayer teams.
        if (MultiplayerOpponentTeamJersey == null)
        {
            MultiplayerOpponentTeamJersey = IsMultiplayer && forcedJerseyId > 0 ? GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == forcedJerseyId) : null;
        }
    }

    /// <summary>
    /// Leaves teamValueCache, overridenStrength and both team flags untouched.
    /// </summary>
    public void Reset(int[] cyclistIds = null)
    {
        MultiplayerOpponentName = "Error";
        MultiplayerOpponentTeamNationality = "FRANCE";
        overridenOpponentTeamValue = -1f;

        overridenOpponentBikeLevels = null;
        InitIfNeeded(cyclistIds);
    }

    /// <summary>
    /// Picks the rider source in a fixed order: the static team's list, then cyclistIds, then the
    /// player's bought riders sorted by LeagueLevel, highest first. The first five become new
    /// CyclistData entries and replace the list.
    /// </summary>
    void InitIfNeeded(int[] cyclistIds = null)
    {
        List<CyclistStaticData> sourceCyclists = new List<CyclistStaticData>();

        if (StaticData != null)
        {
            sourceCyclists = StaticData.CyclistsStaticDataReferencesList;
        }
        else if (cyclistIds != null)
        {
            Helpers.AssertError(cyclistIds.Length == 5, "TeamData::InitIfNeeded error - wrong lenght of cyclistIds array!");
            for (int i = 0; i < cyclistIds.Length; ++i)
            {
                // Unknown ids are logged and dropped, so the list can end up shorter than five.
                CyclistStaticData cyclistStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistIds[i]);
                if (cyclistStaticData != null)
                {
                    sourceCyclists.Add(cyclistStaticData);
                }
                else
                {
                    Debug.LogError("Cyclist with ID " + cyclistIds[i] + " dosnt exist!");
                }
            }
        }
        else if (IsPlayerTeam)
        {
            Helpers.AssertError(PlayerInventory.Instance.BoughtCyclistsIds.Count >= 5, "TeamData::InitIfNeeded error - wrong count of bought cyclists: " + PlayerInventory.Instance.BoughtCyclistsIds.Count);

            sourceCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll
                    (c =>
                        PlayerInventory.Instance.BoughtCyclistsIds.Contains(c.CyclistId)
                    ).OrderByDescending(c => c.LeagueLevel).ToList();
        }

        Helpers.AssertError(sourceCyclists.Count >= 5, "TeamData::InitIfNeeded - not enough cyclists! - " + sourceCyclists.Count);

        // Short lists are padded by position from the global list: with three riders found,
        // CyclistsStaticDataList[3] and [4] are added.
        for (int ii = sourceCyclists.Count; ii < 5; ii++)
        {
            sourceCyclists.Add(GameDataManager.Instance.CyclistsStaticDataList[ii]); // sorry - hopeless situation!
        }


        Helpers.AssertError(sourceCyclists.Count >= 5, "TeamData::InitIfNeeded - wrong amount of cyclist for the team, IsPlayerTeam: " + IsPlayerTeam + ", IsMultiplayer:" + IsMultiplayer);

        bool anyLeaderSetted = false;
        Cyclists.Clear();

        for (int i = 0; i < 5; ++i) // Cyclists
        {
            CyclistData cD = new CyclistData(sourceCyclists[i], this);
            anyLeaderSetted = anyLeaderSetted || cD.IsPlayerSelectedLeader;

            Cyclists.Add(cD);
        }

        // On the player path the fallback leader is the rider with the highest LeagueLevel.
        if(!anyLeaderSetted && Cyclists.Count > 0)
        {
            Cyclists[0].IsPlayerSelectedLeader = true;
        }

    }

    /// <summary>
    /// Carries over only the static data, both flags and the first five rider ids; overrides, the
    /// opponent name, nationality, jersey and cached value start fresh. The ids apply only when
    /// there is no static data.
    /// </summary>
    public TeamData Clone()
    {
        int[] cyclistsIds = null;
        if (Cyclists != null && Cyclists.Count > 0)
        {
            cyclistsIds = new int[5];
            for (int i = 0; i < cyclistsIds.Length && i < Cyclists.Count; ++i)
                cyclistsIds[i] = Cyclists[i].StaticData.CyclistId;
        }

        TeamData result = new TeamData(this.StaticData, this.IsPlayerTeam, this.IsMultiplayer, cyclistsIds, -1, -1f);
        return result;
    }

    public void SetOverridenTeamValue(float value)
    {
        overridenOpponentTeamValue = value;
    }

    /// <summary>
    /// Sums the riders' overall values and always divides by five, so 50, 60, 70, 80 and 90 give
    /// 70.
    /// </summary>
    public float GetValue()
    {
        if (overridenOpponentTeamValue >= 0f)
        {
            return overridenOpponentTeamValue;
        }
        else
        {
            if (teamValueCache < 0f)
            {
                teamValueCache = 0.0f;
                for (int i = 0; i < Cyclists.Count; i++)
                {
                    teamValueCache += Cyclists[i].GetOverallValue();
                }

                teamValueCache = teamValueCache / 5f;
            }

            return teamValueCache;
        }
    }

    public int GetValueAsInteger()
    {
        return Mathf.CeilToInt(GetValue());
    }

    public void ResetCache()
    {
        teamValueCache = -1f;
    }

    public float TotalTime()
    {
        float time = 0.0f;

        foreach (CyclistData cyclist in Cyclists)
        {
            time += cyclist.TotalTime;
        }

        return time;
    }

    public void SetOverridenBikeUpgradeLevels(int bikeLevel)
    {
        // Splits a team total by integer division: 23 gives 4 for each of the five riders, and the
        // remainder of 3 is dropped.
        overridenOpponentBikeLevels = new int[] { bikeLevel / 5, bikeLevel / 5, bikeLevel / 5, bikeLevel / 5, bikeLevel / 5 };
    }

    public void SetOverridenBikeUpgradeLevels(int[] bikeLevels)
    {
        overridenOpponentBikeLevels = bikeLevels;
    }

    public int[] GetMultiplayerBikeUpgradeLevels()
    {
        return overridenOpponentBikeLevels;
    }

	/// <summary>
	/// Always returns five ids; a missing rider or one without static data gets id 1.
	/// </summary>
	public int[] GetCyclistIdsArray()
	{
		int[] cyclistsIds = new int[5];
		cyclistsIds [0] = Cyclists.Count > 0 && Cyclists [0].StaticData != null ? Cyclists [0].StaticData.CyclistId : 1;
		cyclistsIds [1] = Cyclists.Count > 1 && Cyclists [1].StaticData != null ? Cyclists [1].StaticData.CyclistId : 1;
		cyclistsIds [2] = Cyclists.Count > 2 && Cyclists [2].StaticData != null ? Cyclists [2].StaticData.CyclistId : 1;
		cyclistsIds [3] = Cyclists.Count > 3 && Cyclists [3].StaticData != null ? Cyclists [3].StaticData.CyclistId : 1;
		cyclistsIds [4] = Cyclists.Count > 4 && Cyclists [4].StaticData != null ? Cyclists [4].StaticData.CyclistId : 1;

		return cyclistsIds;
	}

    public float GetOverridenStrength()
    {
        return overridenStrength;
    }

    /// <summary>
    /// The leader is the first cyclist whose data says IsLeader, else the first cyclist. Both
    /// factors start at overridden strength divided by GetValue, or 1 without an override. If the
    /// leader exceeds the teammate average times the cap, only the leader's factor drops. Example:
    /// leader 100, teammates averaging 60, cap 1.5 and no override give 100 &gt; 90, so the leader
    /// gets 0.9 and teammates keep 1.
    /// </summary>
    public float GetTeamDifficultyMultiplicatorForCyclist(Cyclist cyclistToCalculate) 
    {
        Cyclist leaderCyclist = cyclistToCalculate.Team.Cyclists.Find(cl => cl.Data.IsLeader());
        if (leaderCyclist == null) {
            leaderCyclist = cyclistToCalculate.Team.Cyclists[0];
            Debug.LogError("TeamData::GetTeamDifficultyMultiplicatorForCyclist - leader is null! Taking first cyclist.");
        }

		float averageTeammatesValue = 0;
        for (int i = 0; i < cyclistToCalculate.Team.Cyclists.Count; i++)
        {
            var cyc = cyclistToCalculate.Team.Cyclists[i];
            if (cyc != leaderCyclist)
            {
                averageTeammatesValue += cyc.Data.GetOverallValue();
            }
        }
        averageTeammatesValue /= 4f;

        float leaderFactor = (GetOverridenStrength() > 0 ? GetOverridenStrength() / GetValue() : 1f);
        float teamMatesFactor = (GetOverridenStrength() > 0 ? GetOverridenStrength() / GetValue() : 1f);
        if (leaderCyclist.Data.GetOverallValue() > averageTeammatesValue * leaderCantBeStrongerThanTeammatesMoreThan)
        {
            leaderFactor = averageTeammatesValue * teamMatesFactor * leaderCantBeStrongerThanTeammatesMoreThan / leaderCyclist.Data.GetOverallValue();
            // This works out algebraically to the teammate factor from before the cap.
            teamMatesFactor = leaderCyclist.Data.GetOverallValue() * leaderFactor / averageTeammatesValue / leaderCantBeStrongerThanTeammatesMoreThan;
        }

        if (cyclistToCalculate.Data.IsLeader())
        {          
            return leaderFactor;
        }
        else
        {
            return teamMatesFactor;
        }
    }
}
