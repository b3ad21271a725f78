/*
 * Stores a performance value for each career competition id, plus whether something is still
 * unclaimed. It saves them as a flat JSON object with keys "Performance_<id>" and
 * "NotClaimed_<id>" next to Timestamp and CompetitionRelationId. Update copies both values from a
 * competition's LVL3ProgressData, and LoadFromJSON reads them back for the competitions listed in
 * the career static data. HaveOnlyTimestampToSave tells whether a save would hold anything but the
 * timestamp.
 */
namespace FenvaLin.Player
{
    using System.Collections;
    using System.Collections.Generic;
    using Authentication;
    using Photon;
    using Physics;
    using Selrolor.Belvinia.Common;
    using Selrolor.Belvinia.Request.Protocol;
    using FenvaLin.Account;

    public class LVL1ProgressData : ISavedData
    {
        //Class fileds listed below do only exist in PlayerProfile
        //If you have to add anything to LvlProgressData, use LVL3ProgressData instead
        public Dictionary<int, int> PerformanceInCompetitions;
        /// <summary>
        /// Per competition id, true while something from its objectives can still be claimed; set
        /// from LVL3 data or from a save.
        /// </summary>
        public Dictionary<int, bool> NotClaimedCompetitionObjectives;

        /// <summary>
        /// Sets the save tag, then starts with empty tables through Reset.
        /// </summary>
        public LVL1ProgressData()
        {
            Tag = "CareerSave";
            Reset();
        }

        public string Tag { get; set; }
        public string Timestamp { get; set; }
        public string CompetitionRelationId { get; set; }

        public void Reset()
        {
            PerformanceInCompetitions = new Dictionary<int, int>();
            NotClaimedCompetitionObjectives = new Dictionary<int, bool>();
            Timestamp = null; //turn it into null, so it will be recognized as save which dont need saving
            CompetitionRelationId = null; //turn it into null, so it will be recognized as save which dont need saving
        }

        /// <summary>
        /// Missing competitions count as 0; otherwise the stored performance is divided by 5, so 3
        /// gives 0.6.
        /// </summary>
        public float GetCompetitionProgress(int competitionId)
        {
            if (!PerformanceInCompetitions.ContainsKey(competitionId))
                return 0f;
            return PerformanceInCompetitions[competitionId] / 5f;
        }

        public int GetCompetitionProgressInt(int competitionId)
        {
            if (!PerformanceInCompetitions.ContainsKey(competitionId))
                return 0;
            return PerformanceInCompetitions[competitionId];
        }

        /// <summary>
        /// Unknown competitions report nothing to claim.
        /// </summary>
        public bool HasAnythingNotClaimedForCompetition(int competitionId)
        {
            if (!NotClaimedCompetitionObjectives.ContainsKey(competitionId))
                return false;
            return NotClaimedCompetitionObjectives[competitionId];
        }

        #region JSON serialization

        public void LoadFromJSONObject(object json)
        {
            UnityEngine.Debug.LogError("LoadFromJSONObject not implemented!");
        }

        public void LoadFromJSON(string json)
        {
            // Null input or a null decode result leaves the data untouched. Only keys for
            // competitions in the career static data are read, so static data must be loaded
            // first; values already held are overwritten or added, never cleared.
            if(json != null)
            {
                Hashtable result = (Hashtable)MiniJSON.JsonDecode(json);
                if (result == null)
                    return;
                if (result.ContainsKey("Timestamp"))
                    Timestamp = (string)result["Timestamp"];
                if (result.ContainsKey("CompetitionRelationId"))
                    CompetitionRelationId = (string)result["CompetitionRelationId"];

                for (int i = 0; i < GameDataManager.Instance.CareerStaticData.Competitions.Count; i++)
                {
                    int cId = GameDataManager.Instance.CareerStaticData.Competitions[i].CompetitionId;
                    if (result.ContainsKey("Performance_" + cId))
                    {
                        // ToString then Parse accepts the value whatever type the decoder gave it,
                        // as long as its text is an integer; the same holds for the bool below.
                        int performance = int.Parse(result["Performance_" + cId].ToString());
                        if (PerformanceInCompetitions.ContainsKey(cId))
                            PerformanceInCompetitions[cId] = performance;
                        else
                            PerformanceInCompetitions.Add(cId, performance);
                    }
                    if (result.ContainsKey("NotClaimed_" + cId))
                    {
                        bool notClaimed = bool.Parse(result["NotClaimed_" + cId].ToString());
                        if (NotClaimedCompetitionObjectives.ContainsKey(cId))
                            NotClaimedCompetitionObjectives[cId] = notClaimed;
                        else
                            NotClaimedCompetitionObjectives.Add(cId, notClaimed);
                    }
                }
            }
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            UnityEngine.Debug.LogError("SaveToJSONObject not implemented!");
            return null;
        }

        public string SaveToJSON()
        {
            // Encodes the table built by SaveToJSONCreateHashtable, so both use the same keys.
            Hashtable result = SaveToJSONCreateHashtable();
            return MiniJSON.JsonEncode(result);
        }

        public Hashtable SaveToJSONCreateHashtable()
        {
            Hashtable result = new Hashtable();

            // Timestamp is always written, even when null, so the table has at least one entry;
            // HaveOnlyTimestampToSave relies on that count.
            result["Timestamp"] = Timestamp;
            // A null relation id is left out entirely.
            if (CompetitionRelationId != null)
                result["CompetitionRelationId"] = CompetitionRelationId;

            foreach (var pair in PerformanceInCompetitions)
            {
                // Keys carry the competition id, so performance 4 for id 12 is stored as
                // "Performance_12": 4.
                result["Performance_" + pair.Key] = pair.Value;
            }
            foreach (var pair in NotClaimedCompetitionObjectives)
            {
                result["NotClaimed_" + pair.Key] = pair.Value;
            }
            return result;
        }

        public void LoadFromJSONAdditionalData(string json)
        {
            if(json != null)
            {
                Hashtable result = (Hashtable)MiniJSON.JsonDecode(json);
                if (result != null)
                    LoadFromJSONInternalAdditionalData(result);
            }
        }

        public void LoadFromJSONObjectAdditionalData(object json)
        {
            if(json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> jsonObject = json as Dictionary<string, object>;
                LoadFromJSONInternalAdditionalData(new Hashtable(jsonObject));
            }
        }

        void LoadFromJSONInternalAdditionalData(Hashtable data)
        {
            UnityEngine.Debug.LogError("LoadFromJSONInternalAdditionalData not implemented in LVL1");
        }

        public string SaveToJSONAdditionalData()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternalAdditionalData(false)));
        }

        public Dictionary<string, object> SaveToJSONObjectAdditionalData()
        {
            return SaveToJSONInternalAdditionalData(true);
        }

        public Dictionary<string, object> SaveToJSONInternalAdditionalData(bool asObject)
        {
            UnityEngine.Debug.LogError("SaveToJSONInternalAdditionalData not implemented in LVL1");
            return new Dictionary<string, object>();
        }
        #endregion

        public bool HaveOnlyTimestampToSave()
        {
            // A count of 1 means only Timestamp: after Reset the table is {Timestamp} and this
            // returns true, while one performance entry or a relation id raises the count to 2 and
            // it returns false.
            Hashtable hashTable = SaveToJSONCreateHashtable();
            if (hashTable != null && hashTable.Count > 1)
                return false;
            return true;
        }

        public void Update(LVL3ProgressData progressData)
        {
            // Overwrites or adds both entries for this competition from the LVL3 data; other
            // competitions are untouched.
            int cId = progressData.CompetitionId;
            int performance = progressData.ObjectivesData.Performance;
            if (PerformanceInCompetitions.ContainsKey(cId))
                PerformanceInCompetitions[cId] = performance;
            else
                PerformanceInCompetitions.Add(cId, performance);

            bool notClaimed = progressData.ObjectivesData.IsThereAnythingToClaim();
            if (NotClaimedCompetitionObjectives.ContainsKey(cId))
                NotClaimedCompetitionObjectives[cId] = notClaimed;
            else
                NotClaimedCompetitionObjectives.Add(cId, notClaimed);
        }
    }
}
