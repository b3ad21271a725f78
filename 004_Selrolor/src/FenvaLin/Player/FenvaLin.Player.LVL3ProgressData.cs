/*
 * Holds one competition's save-game progress: the started flag, current stage, rest day, energy
 * points, replacement count and replaced cyclist IDs, tour teams, and the competition and
 * per-stage objectives. The constructor sizes the per-stage objectives from the competition found
 * in the career state. The loaders only fill that many stages, so an instance must be built for
 * the right competition before loading. Every payload can be read or written as a MiniJSON string
 * or as a dictionary. Saves use short keys, and loads also accept older long keys. Stage
 * objectives travel in a separate additional-data payload with its own save and load methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;

namespace FenvaLin.Player
{
	public class LVL3ProgressData : ISavedData
	{
		private bool _started;
		/// <summary>
		/// Held as a long, but saving casts it to int and loading uses Int32.Parse, so only values
		/// in int range survive a round trip.
		/// </summary>
		private long _currentEtapeId;
		private bool _restDayEnabled;

		private int _energyPointsAvailable;

		private int _replacementsCounter;
		/// <summary>
		/// Written under RepIdsC and RepId_ keys. Outside the loaders it is reached only through
		/// AddReplacedCyclistId, ClearReplacedCyclistsIds and GetReplacedCyclistsIds.
		/// </summary>
		private List<int> ReplacedCyclistsIds;

		/// <summary>
		/// The same tour teams in string form and in object form. Entry i is saved under key T_i,
		/// and loading rebuilds whichever list is empty from the other one.
		/// </summary>
		public List<string> TourTeamsJson;
		public List<object> TourTeamsJsonObjects;

		public CompetitionObjectivesData ObjectivesData;
		public List<EtapeObjectivesData> StageObjectivesData;

		/// <summary>
		/// Only the CurrentEtapeId setter raises this flag. Loading writes _currentEtapeId
		/// directly, so a load leaves the flag as it was.
		/// </summary>
		private bool _shouldBeSaved;


		public string Tag { get; set; }

		public string Timestamp { get; set; }

		public int CompetitionId { get; private set; }

		public bool Started
		{
			get { return _started; }
			set { _started = value; }
		}

		public long CurrentEtapeId
		{
			get { return _currentEtapeId; }
			set
			{
				_currentEtapeId = value;
				ShouldBeSaved = true;
			}
		}

		public bool RestDayEnabled
		{
			get { return _restDayEnabled; }
			set { _restDayEnabled = value; }
		}

        public int EnergyPointsAvailable
		{
			get { return _energyPointsAvailable; }
			set { _energyPointsAvailable = value; }
		}

		public int ReplacementsCounter
		{
			get { return _replacementsCounter; }
			set { _replacementsCounter = value; }
		}

		public bool ShouldBeSaved
		{
			get { return _shouldBeSaved; }
			set {_shouldBeSaved = value; }
		}

        public LVL3ProgressData(int competitionId)
        {
            CompetitionId = competitionId;
            // Competition 12 gets the tag "LVL3_12".
            Tag = "LVL3_" + competitionId;
            Timestamp = null;
            _started = false;
            _restDayEnabled = false;
            _shouldBeSaved = false;

            // With no game data manager, no career state or no matching competition, compData
            // stays null. Then no stage objectives are created and ObjectivesData is built from
            // null.
            CompetitionStateData compData = null;
            if (GameDataManager.Instance != null && GameDataManager.Instance.CareerStateData != null)
                compData = GameDataManager.Instance.CareerStateData.FindCompetition(competitionId);

            ReplacedCyclistsIds = new List<int>();
            TourTeamsJson = new List<string>();
            TourTeamsJsonObjects = new List<object>();
            ObjectivesData = new CompetitionObjectivesData(compData);
            StageObjectivesData = new List<EtapeObjectivesData>();
            if (compData != null)
            {
                // One objectives entry per stage in competition order, so a three-stage
                // competition is saved and loaded under S0, S1 and S2.
                for (int i = 0; i < compData.EtapesDataList.Count; i++)
                {
                    StageObjectivesData.Add(new EtapeObjectivesData(compData.EtapesDataList[i]));
                }
            }
        }

        #region Serialize/Deserialize
        /// <summary>
        /// Loads the JSON data
        /// <param name="json">A string containing a valid JSON encoded object</param>
        /// </summary>
		public void LoadFromJSON(string json)
		{
			if (json != null)
			{
                // The cast expects the decoded root to be a JSON object. A null result leaves
                // every field unchanged.
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null) 
                    LoadFromJSONInternal(data);
			}
		}
        public void LoadFromJSONObject(object json)
        {
            // Any other object type is ignored without error. The dictionary is copied into a
            // Hashtable so both entry points share one loader.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = (json as Dictionary<string, object>);
                LoadFromJSONInternal(new Hashtable(dict));
            }
        }
        private void LoadFromJSONInternal(Hashtable data)
        {
            // Each value tries its short key first and then its long key. Short-key numbers are
            // read through ToString, so they accept strings or numbers, while long-key values are
            // cast to string. CompetitionId keeps its constructor value when neither key exists.
            if (data != null)
            {
                //FIX? for case the JSON format used was changed.
                if (data.ContainsKey("CId"))
                    CompetitionId = Int32.Parse(data["CId"].ToString());
                else if (data.ContainsKey("CompetitionId"))
                    CompetitionId = Int32.Parse((string)data["CompetitionId"]);

                // Obj holds a JSON string when saved with SaveToJSON and a nested object when
                // saved with SaveToJSONObject.
                if (data.ContainsKey("Obj"))
                {
                    if (data["Obj"] is string)
                        ObjectivesData.LoadFromJson((string)data["Obj"]);
                    else
                        ObjectivesData.LoadFromJsonObject(data["Obj"]);
                }
                else if (data.ContainsKey("ObjectivesData"))
                    ObjectivesData.LoadFromJson((string)data["ObjectivesData"]);

                // The loop is bounded by the stage count from the constructor. S keys beyond it
                // are ignored, and stages without a key keep their current objectives.
                for (int index = 0; index < StageObjectivesData.Count; index++)
                {
                    string key = "S" + index;
                    if (data.ContainsKey(key))
                    {
                        if (data[key] is string)
                            StageObjectivesData[index].LoadFromJson((string)data[key]);
                        else
                            StageObjectivesData[index].LoadFromJsonObject(data[key]);
                    }
                    else if (data.ContainsKey("StageObjectivesData_" + index))
                        StageObjectivesData[index].LoadFromJson((string)data["StageObjectivesData_" + index]);
                }


                // The saver writes Started only when true, so a missing key means false.
                if (data.ContainsKey("Started"))
                    _started = Boolean.Parse((string)data["Started"]);
                else
                    _started = false;


                // When neither key is present the current stage is left unchanged, not reset.
                if (data.ContainsKey("CurrEId"))
                    _currentEtapeId = (long)Int32.Parse((string)data["CurrEId"]);
                else if (data.ContainsKey("CurrentEtapeId"))
                    _currentEtapeId = (long)Int32.Parse((string)data["CurrentEtapeId"]);


                if (data.ContainsKey("RestEnb"))
                    _restDayEnabled = Boolean.Parse((string)data["RestEnb"]);
                else if (data.ContainsKey("RestDayEnabled"))
                    _restDayEnabled = Boolean.Parse((string)data["RestDayEnabled"]);
                else
                    _restDayEnabled = false;


                // The saver stores EPAv as a number and omits it when zero, hence the ToString
                // parse and the fallback to 0.
                if (data.ContainsKey("EPAv"))
                    _energyPointsAvailable = Int32.Parse(data["EPAv"].ToString());
                else if (data.ContainsKey("EnergyPointsAvailable"))
                    _energyPointsAvailable = Int32.Parse((string)data["EnergyPointsAvailable"]);
                else
                    _energyPointsAvailable = 0;


                // Unlike the flags above, a missing counter keeps its current value.
                if (data.ContainsKey("RepC"))
                    _replacementsCounter = Int32.Parse(data["RepC"].ToString());
                else if (data.ContainsKey("ReplacementsCounter"))
                    _replacementsCounter = Int32.Parse((string)data["ReplacementsCounter"]);

                // IDs are appended to the current list. Indexes without a key are skipped, so
                // RepIdsC = 3 with only RepId_0 and RepId_2 present adds two IDs.
                if (data.ContainsKey("RepIdsC"))
                {
                    int repIdsc = Int32.Parse(data["RepIdsC"].ToString());
                    for (int i = 0; i < repIdsc; i++)
                    {
                        if (data.ContainsKey("RepId_" + i))
                            ReplacedCyclistsIds.Add(Int32.Parse(data["RepId_" + i].ToString()));
                    }
                }
                else if (data.ContainsKey("ReplacedCyclistsIdsCount"))
                {
                    int repIdsc = Int32.Parse((string)data["ReplacedCyclistsIdsCount"]);
                    for (int i = 0; i < repIdsc; i++)
                    {
                        if (data.ContainsKey("ReplacedCyclistsIds" + i))
                            ReplacedCyclistsIds.Add(Int32.Parse((string)data["ReplacedCyclistsIds" + i]));
                    }
                }

                // Both lists are cleared so a reload replaces the teams rather than adding to
                // them.
                TourTeamsJson.Clear();
                TourTeamsJsonObjects.Clear();
                // Reading stops at the first missing index, so T_0, T_1 and T_3 yield two teams.
                // Strings and objects are sorted into their own lists.
                for (int i = 0; data.ContainsKey("T_" + i); i++)
                {
                    if (data["T_" + i] is string)
                        TourTeamsJson.Add((string)data["T_" + i]);
                    else
                        TourTeamsJsonObjects.Add(data["T_" + i]);
                }
                //FIX: we continue to support possible old saved games with this key.
                for (int i = 0; data.ContainsKey("TeamInfo_" + i); i++)
                    TourTeamsJson.Add((string)data["TeamInfo_" + i]);

                //If we have data saved in the new format (String) we create the object format
                //if we have data saved in the old format (Object) we create the string format
                if (TourTeamsJson.Count <= 0)
                {
                    // Only object-form teams were read, so each one is passed through TeamData to
                    // produce its string form. After this the next block finds a non-empty object
                    // list and does nothing.
                    for (int i = 0; i < TourTeamsJsonObjects.Count; i++)
                    {
                        TeamData _obj = new TeamData();
                        _obj.LoadFromJsonObject(TourTeamsJsonObjects[i], -1);
                        TourTeamsJson.Add(_obj.SaveToJson(true));
                    }
                }
                // Only string-form teams were read, so each one is converted to object form. If
                // both forms were present, or neither, no conversion happens.
                if (TourTeamsJsonObjects.Count <= 0)
                {
                    for (int i = 0; i < TourTeamsJson.Count; i++)
                    {
                        TeamData _obj = new TeamData();
                        _obj.LoadFromJson(TourTeamsJson[i], -1);
                        TourTeamsJsonObjects.Add(_obj.SaveToJsonObject(true));
                    }
                }
            }
        }

        /// <summary>
        /// Saves Data to JSON format
        /// </summary>
        public string SaveToJSON()
        {
            // MiniJSON is given a Hashtable, so the dictionary is copied into one before encoding.
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }
        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }
        /// <summary>
        /// asObject picks nested objects for the objectives and teams, for dictionary saving, or
        /// JSON strings, for string saving. Stage objectives are not written here;
        /// SaveToJSONInternalAdditionalData writes them under S keys, which LoadFromJSONInternal
        /// also reads.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("CId", CompetitionId.ToString());

            if (asObject)
                data.Add("Obj", ObjectivesData.SaveToJsonObject());
            else
                data.Add("Obj", ObjectivesData.SaveToJson());

            // The long is cast to int before formatting, which matches the Int32.Parse in the
            // loader.
            data.Add("CurrEId", ((int)CurrentEtapeId).ToString());

			//We only add in JSON the optional parameters different to default
			//This allows us to have less data to save and the old JSON format will still be backward compatible.
            if(Started)
                data.Add("Started", Started.ToString());

            if (RestDayEnabled)
                data.Add("RestEnb", RestDayEnabled.ToString());

            // Stored as a number, not a string, which is why the loader parses EPAv through
            // ToString.
            if(EnergyPointsAvailable != 0)
				data.Add("EPAv", EnergyPointsAvailable);
	
	        //Replacements counter and ReplacedCyclistsIds (this is just the way how these parameters are loaded and saved)
            data.Add("RepC", ReplacementsCounter);
            // The count lets the loader know how many RepId_ keys to look for.
            data.Add("RepIdsC", ReplacedCyclistsIds.Count);
            for (int i = 0; i < ReplacedCyclistsIds.Count; i++)
            {
                data.Add("RepId_" + i, ReplacedCyclistsIds[i]);
            }

            // The same T_ keys are used in both forms, and the loader tells them apart by whether
            // the value is a string.
            if (asObject)
            {
                for (int i = 0; i < TourTeamsJsonObjects.Count; i++)
                {
                    data.Add("T_" + i, TourTeamsJsonObjects[i]);
                }
            }
            else
            {
                for (int i = 0; i < TourTeamsJson.Count; i++)
                {
                    data.Add("T_" + i, TourTeamsJson[i]);
                }
            }

            return data;
        }
        #endregion Serialize/Deserialize
        #region Serialize/Deserialize Additional Data
        /// <summary>
        /// Loads the JSON data
        /// <param name="json">A string containing a valid JSON encoded object</param>
        /// </summary>
	    public void LoadFromJSONAdditionalData(string json)
	    {
		    // A null string is ignored, as is a decoded result that is null.
		    if (json != null)
		    {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                    LoadFromJSONInternalAdditionalData(data);
		    }
	    }
	    public void LoadFromJSONObjectAdditionalData(object json)
	    {
            // Only a Dictionary<string, object> is accepted; any other type is ignored.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = (json as Dictionary<string, object>);
                LoadFromJSONInternalAdditionalData(new Hashtable(dict));
            }
	    }
	    private void LoadFromJSONInternalAdditionalData(Hashtable data)
	    {
		    if(data != null)
		    {
                // The same S and StageObjectivesData_ key handling as the main loader, limited to
                // the stages created in the constructor.
                for (int index = 0; index < StageObjectivesData.Count; index++)
                {
                    string key = "S" + index;
                    if (data.ContainsKey(key))
                    {
                        if (data[key] is string)
                            StageObjectivesData[index].LoadFromJson((string)data[key]);
                        else
                            StageObjectivesData[index].LoadFromJsonObject(data[key]);
                    }
                    else if (data.ContainsKey("StageObjectivesData_" + index))
                        StageObjectivesData[index].LoadFromJson((string)data["StageObjectivesData_" + index]);
                }
		    }
	    }

        /// <summary>
        /// Saves Data to JSON format
        /// </summary>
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
            Dictionary<string, object> data = new Dictionary<string, object>();
            // Key S followed by the stage index matches the loaders. Loading into an instance with
            // fewer stages drops the extra entries.
            for (int i = 0; i < StageObjectivesData.Count; i++)
            {
                if (asObject)
                    data.Add("S" + i, StageObjectivesData[i].SaveToJsonObject());
                else
                    data.Add("S" + i, StageObjectivesData[i].SaveToJson());
            }
            return data;
	    }
        #endregion Serialize/Deserialize
        /// <summary>
        /// No duplicate check is made, so the same ID can be stored and saved twice.
        /// </summary>
        public void AddReplacedCyclistId(int id)
        {
            ReplacedCyclistsIds.Add(id);
        }

        public void ClearReplacedCyclistsIds()
        {
            ReplacedCyclistsIds.Clear();
        }

        public int[] GetReplacedCyclistsIds()
        {
            // ToArray returns a new array, so changing it does not change the stored list.
            return ReplacedCyclistsIds.ToArray();
        }
    }
}
