/*
 * Keeps one morale value per cyclist id in memory and persists it through SaveHelper. LoadData
 * resets the cache and then either rebuilds it from local keys, when the saved-locally flag
 * exists, or asks BelviniaManager for the server relation. In the second case RelationFound fills
 * the cache when the answer arrives. GetCyclistMoraleData creates zero entries on demand, while
 * updates replace entries and by default rewrite every cached value locally in the single-key
 * format. That save also writes the flag and version, so later loads take the local path.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;

public class BelviniaCyclistMoraleManager
{
    /// <summary>
    /// Whether this key exists decides if LoadData reads local keys or asks the server relation.
    /// </summary>
    private const string MORALE_SAVED_LOCALLY_KEY = "MORALE_SAVED_LOCALLY";

	private Relation relationElementReference = null;
	/// <summary>
	/// Keyed by cyclist id; each id has at most one entry, and later writes replace earlier ones.
	/// </summary>
	private Dictionary<int, CyclistMoraleData> moraleData = new Dictionary<int, CyclistMoraleData>();

	public BelviniaCyclistMoraleManager()
	{
	}

	public void LoadData()
	{
		moraleData = new Dictionary<int, CyclistMoraleData>();
		relationElementReference = null;

        if (SaveHelper.HasSavedData(MORALE_SAVED_LOCALLY_KEY)) 
		{
			LoadAllDataFromLocalSave();
		}
		else
		{
			Singleton<BelviniaManager>.Instance.GetSingleElementRelation("CyclistsMorale", RelationFound, null, true);
		}
	}

	/// <summary>
	/// Server callback: each property value should be a nested dictionary, and values that are not,
	/// or that lack cyclistId, are skipped.
	/// </summary>
	private void RelationFound(Relation element)
	{
		if(element != null)
		{
			relationElementReference = element;

			// properties
			foreach(KeyValuePair<string, object> kv  in relationElementReference.Properties)
			{
				// cyclist morale key
				Dictionary<string, object> insideProperties = kv.Value as Dictionary<string, object>;
					
				CyclistMoraleData data = CreateCyclistMoraleObject(insideProperties);

				if(data != null)
				{
					if(moraleData.ContainsKey(data.CyclistId))
					{
						moraleData[data.CyclistId] = data;
					}
					else
					{
						moraleData.Add(data.CyclistId, data);
					}
				}
			}
		}
	}



	private void SaveAllDataLocally()
	{
		if(moraleData != null && moraleData.Count > 0)
		{
            // Old per-influence keys are cleared only while the stored version is missing or at
            // most 1; once version 2 is written below, later saves skip that loop.
            bool removeOld = !(SaveHelper.HasSavedData("MoraleVersion") && int.Parse(SaveHelper.LoadData("MoraleVersion")) > 1);

			foreach(KeyValuePair<int, CyclistMoraleData> keyValue in moraleData)
			{
				CyclistMoraleData cyclistMoraleData = keyValue.Value;

                // removes old format of data (multiple keys for one cyclist, one for each influence)
                if (removeOld)
                {
                    foreach (MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
					{
						// Zeroed rather than deleted, so the legacy loop in
						// LoadAllDataFromLocalSave adds 0 for these keys.
						string key = "CyclistMorale_" + cyclistMoraleData.CyclistId.ToString() + "-morale_" + ((int)influenceType).ToString();
                        SaveHelper.SaveData(key, "0");
                    }
                }

				string cyclistMoraleDataKey = "CMorale_"+cyclistMoraleData.CyclistId.ToString();
				SaveHelper.SaveData(cyclistMoraleDataKey, cyclistMoraleData.MoraleValue.ToString());
			}

            // Written only when at least one entry exists, so an empty cache never marks local
            // data as present.
            SaveHelper.SaveData(MORALE_SAVED_LOCALLY_KEY, "1");
            SaveHelper.SaveData("MoraleVersion", "2");
		}
	}

	private void LoadAllDataFromLocalSave()
	{
		// Only owned cyclists are restored; stored values for other ids stay in storage but are
		// not loaded.
		List<CyclistItem> cyclists = Singleton<PlayerInventory>.Instance.GetOwnedCyclists();

		if(cyclists != null)
		{
			for(int i = 0; i < cyclists.Count; i++)
			{
				int cyclistId = cyclists[i].CyclistId;

                // Legacy path sums every influence key into one value; influences stored as 5 and
                // -2 give morale 3.
                if (!(SaveHelper.HasSavedData("MoraleVersion") && int.Parse(SaveHelper.LoadData("MoraleVersion")) > 1))
                {
                    try
                    {
                        string key = "CyclistMorale_" + cyclistId.ToString();

						Dictionary<MoraleInfluenceType, int> influenceDictionary = new Dictionary<MoraleInfluenceType, int>();
                        foreach (MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
						{
							string updatedKey = key + "-morale_" + ((int)influenceType).ToString();

                            if (SaveHelper.HasSavedData(updatedKey))
							{
								
								string savedDataString = SaveHelper.LoadData(updatedKey);
								int currentValue = savedDataString != null ? int.Parse(savedDataString) : 0;

								if(moraleData.ContainsKey(cyclistId))
								{
									moraleData[cyclistId].MoraleValue += currentValue;
								}
								else
								{
										moraleData.Add(cyclistId, new CyclistMoraleData(cyclistId, currentValue));
								}
							}
						}
					}
					catch(Exception)
					{
						Debug.LogError("Error loading cyclist morale data for cyclist with Id: "+cyclistId.ToString());
					}
				}

				try
				{
                    // When the single-key value exists, it replaces any legacy sum built above for
                    // that cyclist.
                    string key = "CMorale_" + cyclistId.ToString();

                    if (SaveHelper.HasSavedData(key))
					{
                        string savedDataString = SaveHelper.LoadData(key);
                        int currentValue = savedDataString != null ? int.Parse(savedDataString) : 0;

                        CyclistMoraleData data = new CyclistMoraleData(cyclistId, currentValue);

						if(moraleData.ContainsKey(cyclistId))
						{
							moraleData[cyclistId] = data;
						}
						else
						{
							moraleData.Add(cyclistId, data);
						}
					}
				}
				catch(Exception)
				{
					Debug.LogError("Error loading cyclist morale data for cyclist with Id: "+cyclistId.ToString());
				}
			}
		}
	}


	/// <summary>
	/// Never returns null: an unknown id gets a new zero entry in the cache, which the next save
	/// will persist.
	/// </summary>
	public CyclistMoraleData GetCyclistMoraleData(int cyclistId)
	{
		if(!moraleData.ContainsKey(cyclistId))
		{
			moraleData.Add(cyclistId, new CyclistMoraleData(cyclistId, 0));
		}

		return moraleData[cyclistId];
	}

	/// <summary>
	/// Replaces the entry by id; with save false the change lives only in memory until a later
	/// save.
	/// </summary>
	public void UpdateCyclistMoraleData(CyclistMoraleData data, bool save = true)
	{
		// add to local dictionary
		if(moraleData.ContainsKey(data.CyclistId))
		{
			moraleData[data.CyclistId] = data;
		}
		else
		{
			moraleData.Add(data.CyclistId, data);
		}

		if(save)
		{
			SaveAllDataLocally();		
		}
	}

	// called from practice, so updating data should be reflected on local save
	public void SendToServerDataAboutCyclistsMorale(List<CyclistData> cyclists)
	{
        SaveAllDataLocally();
	}

	private CyclistMoraleData CreateCyclistMoraleObject(Dictionary<string, object> insideProperties)
	{
		if(insideProperties != null && insideProperties.ContainsKey("cyclistId"))
		{
			int cyclistId = Convert.ToInt32(insideProperties["cyclistId"].ToString());

			int morale = 0;
			// Server morale is the sum of the morale_N properties for every influence type, and
			// missing ones add nothing; morale_0 = 4 and morale_2 = 1 give 5.
			foreach (MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
			{
                string cyclistIdKey = "morale_" + ((int)influenceType).ToString();

				if(insideProperties.ContainsKey(cyclistIdKey))
				{
					morale += Convert.ToInt32(insideProperties[cyclistIdKey]);
				}
			}

			return new CyclistMoraleData(cyclistId, morale);
		}
		return null;
	}
}
