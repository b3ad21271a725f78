/*
 * Keeps per-cyclist race statistics in a cache keyed by cyclist id: victories, podiums and two
 * int-to-int maps for participations and best ranks. LoadData reads local keys when the
 * saved-locally flag exists. Otherwise it requests the server relation, and
 * CreateCyclistStatisticsObject parses each nested property dictionary. Update and send methods
 * replace or read cache entries and then call SaveAllDataLocally, which writes five keys per
 * cyclist and sets the flag. The maps are stored as strings in the key:value, form that
 * ConvertDictionaryToString writes and ConvertStringToDictionary reads back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;

public class BelviniaCyclistStatisticsManager
{
    private const string STATISTICS_SAVED_LOCALLY_KEY = "STATISTICS_SAVED_LOCALLY";

    /// <summary>
    /// Set only by RelationFound; SendRelationUpdate does nothing while this is null.
    /// </summary>
    private Relation relationElementReference = null;
	private Dictionary<int, CyclistStatisticData> statisticData = new Dictionary<int, CyclistStatisticData>();

	public BelviniaCyclistStatisticsManager()
	{
	}

	public void LoadData()
	{
		statisticData = new Dictionary<int, CyclistStatisticData>();

		relationElementReference = null;

        if (SaveHelper.HasSavedData(STATISTICS_SAVED_LOCALLY_KEY))
		{
			LoadAllDataFromLocalSave();
		}
		else
		{
			Singleton<BelviniaManager>.Instance.GetSingleElementRelation("CyclistsStatistics", RelationFound, null, true);
		}
	}

	private void RelationFound(Relation element)
	{
		if(element != null)
		{
			relationElementReference = element;

			// properties
			foreach(KeyValuePair<string, object> kv  in relationElementReference.Properties)
			{
				Dictionary<string, object> insideProperties = kv.Value as Dictionary<string, object>;
				
				CyclistStatisticData data = CreateCyclistStatisticsObject(insideProperties);

				if(data != null)
				{
					if(statisticData.ContainsKey(data.CyclistId))
					{
						statisticData[data.CyclistId] = data;
					}
					else
					{
						statisticData.Add(data.CyclistId, data);
					}
				}
			}
		}
	}


	/// <summary>
	/// With an empty cache it only logs an error and writes nothing; otherwise every cached entry
	/// is saved locally.
	/// </summary>
	public void SendAllToServer()
	{
		if(statisticData != null && statisticData.Count > 0)
		{
			Dictionary<string, object> allProperties = new Dictionary<string, object>();

			foreach(KeyValuePair<int, CyclistStatisticData> keyValue in statisticData)
			{
				CyclistStatisticData cyclistStatistics = keyValue.Value;

				Dictionary<string, object> insideProperties = CreateInsideProperties(cyclistStatistics);
				allProperties.Add("CyclistStats_"+cyclistStatistics.CyclistId.ToString(), insideProperties);
			}

            SaveAllDataLocally();
		}
		else
		{
			Debug.LogError("BelviniaCyclistStatisticsManager::UpdateDataOnServer - nothing to send");
		}
	}

	private void SendRelationUpdate(Dictionary<string, object> properties)
	{
		if(relationElementReference != null)
		{
			BelviniaRelationRequests.UpdateRelationElement(relationElementReference.RelationId, relationElementReference.ElementId, properties, null);
		}
	}

    /// <summary>
    /// Writes five keys under the CyclistStats_&lt;id&gt; prefix for each cyclist. The flag is set
    /// only when something was written, so LoadData keeps asking the server until a non-empty save
    /// happens.
    /// </summary>
    private void SaveAllDataLocally() 
	{
		if(statisticData != null && statisticData.Count > 0)
		{
            foreach (KeyValuePair<int, CyclistStatisticData> keyValue in statisticData)
			{
                CyclistStatisticData cyclistStatisticData = keyValue.Value;
                string prefix = "CyclistStats_" + cyclistStatisticData.CyclistId.ToString();

                SaveHelper.SaveData(prefix + "-cyclistId", cyclistStatisticData.CyclistId.ToString());
                SaveHelper.SaveData(prefix + "-victories", cyclistStatisticData.VictoriesCount.ToString());
                SaveHelper.SaveData(prefix + "-podiums", cyclistStatisticData.PodiumsCount.ToString());
                SaveHelper.SaveData(prefix + "-participations", ConvertDictionaryToString(cyclistStatisticData.CompetitionsParticipationCounts));
                SaveHelper.SaveData(prefix + "-bestRanks", ConvertDictionaryToString(cyclistStatisticData.BestCompetitionsRanks));
			}

            SaveHelper.SaveData(STATISTICS_SAVED_LOCALLY_KEY, "1");
        }
    }
    
	/// <summary>
	/// A cyclist is restored only if all five keys exist. A malformed number or pair throws, and
	/// the catch logs it, leaves that cyclist out and lets the loop continue.
	/// </summary>
	private void LoadAllDataFromLocalSave() 
	{
		List<CyclistItem> cyclists = Singleton<PlayerInventory>.Instance.GetOwnedCyclists();

		if(cyclists != null)
		{
			for(int i = 0; i < cyclists.Count; i++)
			{
				int cyclistId = cyclists[i].CyclistId;

				try
				{
                    string prefix = "CyclistStats_" + cyclistId.ToString();
                    string savedCyclistId = SaveHelper.LoadData(prefix + "-cyclistId");
                    string victories = SaveHelper.LoadData(prefix + "-victories");
                    string podiums = SaveHelper.LoadData(prefix + "-podiums");
                    string participation = SaveHelper.LoadData(prefix + "-participations");
                    string ranks = SaveHelper.LoadData(prefix + "-bestRanks");

                    if (savedCyclistId != null && victories != null && podiums != null && participation != null && ranks != null) 
					{
						int victoriesCount = int.Parse(victories);
						int podiumsCount = int.Parse(podiums);
						Dictionary<int, int> participationCountDictionary = ConvertStringToDictionary(participation);
						Dictionary<int, int> ranksCountDictionary = ConvertStringToDictionary(ranks);

						CyclistStatisticData data = new CyclistStatisticData(cyclistId, victoriesCount, podiumsCount, participationCountDictionary, ranksCountDictionary);

						if(statisticData.ContainsKey(data.CyclistId))
						{
							statisticData[data.CyclistId] = data;
						}
						else
						{
							statisticData.Add(data.CyclistId, data);
						}
					}
				}
				catch(Exception)
				{
					Debug.LogError("Error loading cyclist statistics data for cyclist with Id: "+cyclistId.ToString());
				}
			}
		}
	}

	/// <summary>
	/// Never returns null: an unknown id gets a new entry from the one-argument constructor, and
	/// that entry stays in the cache.
	/// </summary>
	public CyclistStatisticData GetCyclistStatisticsData(int cyclistId)
	{
		if(!statisticData.ContainsKey(cyclistId))
		{
			statisticData.Add(cyclistId, new CyclistStatisticData(cyclistId));
		}

		return statisticData[cyclistId];
	}

	/// <summary>
	/// Replaces the cached entry for data.CyclistId and then rewrites every cached entry to local
	/// storage.
	/// </summary>
	public void UpdateCyclistStatisticsData(CyclistStatisticData data, bool save = true)
	{
		// add to local dictionary
		if(statisticData.ContainsKey(data.CyclistId))
		{
			statisticData[data.CyclistId] = data;
		}
		else
		{
			statisticData.Add(data.CyclistId, data);
		}

		if(save)
		{
			Dictionary<string, object> allProperties = new Dictionary<string, object>();
			
			Dictionary<string, object> insideProperties = CreateInsideProperties(data);

            allProperties.Add("CyclistStats_" + data.CyclistId.ToString(), insideProperties);
		}

        SaveAllDataLocally();
	}

	// called from practice
	public void SendToServerDataAboutCyclistsStatistics(List<CyclistData> list)
	{
        if (statisticData != null && statisticData.Count > 0)
        {
            Dictionary<string, object> allProperties = new Dictionary<string, object>();

            for (int i = 0; i < list.Count; i++)
            {
                CyclistStatisticData cyclistStatistics = GetCyclistStatisticsData(list[i].StaticData.CyclistId);
                Dictionary<string, object> insideProperties = CreateInsideProperties(cyclistStatistics);
                allProperties.Add("CyclistStats_" + cyclistStatistics.CyclistId.ToString(), insideProperties);
            }

            SaveAllDataLocally();
        }
    }

	/// <summary>
	/// Holds the same five fields as the local keys, with the numbers and maps turned into strings.
	/// </summary>
	private Dictionary<string, object> CreateInsideProperties(CyclistStatisticData cyclistStatistics)
	{
		return new Dictionary<string, object>() 
		{
			{ "cyclistId", cyclistStatistics.CyclistId.ToString() },
			{ "victories", cyclistStatistics.VictoriesCount.ToString() },
			{ "podiums", cyclistStatistics.PodiumsCount.ToString() },
			{ "participations", ConvertDictionaryToString(cyclistStatistics.CompetitionsParticipationCounts) },
			{ "bestRanks", ConvertDictionaryToString(cyclistStatistics.BestCompetitionsRanks) },
		};
	}


	/// <summary>
	/// Only cyclistId is checked before parsing; the other four keys are read unchecked. A missing
	/// key throws KeyNotFoundException and a non-numeric value throws FormatException, and either
	/// escapes RelationFound.
	/// </summary>
	private CyclistStatisticData CreateCyclistStatisticsObject(Dictionary<string, object> insideProperties)
	{
		if(insideProperties != null && insideProperties.ContainsKey("cyclistId"))
		{
			int cyclistId = Convert.ToInt32(insideProperties["cyclistId"].ToString());
			int victories = Convert.ToInt32(insideProperties["victories"].ToString());
			int podiums = Convert.ToInt32(insideProperties["podiums"].ToString());
			Dictionary<int, int> participation = ConvertStringToDictionary(insideProperties["participations"].ToString());
			Dictionary<int, int> ranks = ConvertStringToDictionary(insideProperties["bestRanks"].ToString());

			return new CyclistStatisticData(cyclistId, victories, podiums, participation, ranks);
		}
		return null;
	}

	/// <summary>
	/// Each pair becomes key:value followed by a comma, so {3:2, 7:1} gives "3:2,7:1," in
	/// dictionary enumeration order; null or empty input gives an empty string.
	/// </summary>
	private string ConvertDictionaryToString(Dictionary<int, int> valueDictionary)
	{
		string returnString = string.Empty;

		if(valueDictionary != null)
		{
			foreach(KeyValuePair<int, int> keyValue in valueDictionary)
			{
				returnString += keyValue.Key.ToString()+":"+keyValue.Value.ToString()+",";
			}
		}

		return returnString;
	}

	private Dictionary<int, int> ConvertStringToDictionary(string valueString)
	{
		Dictionary<int, int> returnDictionary = new Dictionary<int, int>();

		if(valueString != null && valueString.Length > 0)
		{
			// The trailing comma leaves an empty last piece, which the length check below skips.
			string[] components = valueString.Split(',');

			for(int i = 0; i < components.Length; i++)
			{
				// Pieces shorter than two characters are skipped; any other piece must be two
				// integers around a colon, or int.Parse throws. For example, "3:2,7:1," yields
				// {3:2, 7:1}.
				if(components[i].Length > 1)
				{
					string[] component = components[i].Split(':');
					int key = int.Parse(component[0]);
					int value = int.Parse(component[1]);

					// For a duplicate key the first value is kept and the duplicate is only
					// logged.
					if(!returnDictionary.ContainsKey(key))
					{
						returnDictionary.Add(key, value);
					}
					else
					{
						Debug.Log("BelviniaCyclistStatisticsManager::ConvertStringToDictionary - key already in dictionary! key: "+key.ToString());
					}
				}
			}
		}

		return returnDictionary;
	}
}
