/*
 * Keeps each player's progress for every TutorialType except NONE, as one TutorialData per type,
 * and converts it to and from JSON with MiniJSON. The constructor fills the dictionary through
 * Reset and InitIfNeeded. Each entry is paired with its static data from GameDataManager's
 * TutorialsStaticDataList, so that list must be loaded first. Every TutorialData receives
 * TutorialProgressedCallback, which sets ShouldBeSaved; nothing here sets it back to false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
    public class TutorialStateData
    {
        #region Constructors
        public TutorialStateData()
        {
            Reset();
        }
        #endregion

        #region Public Properties
        public string Timestamp
        {
            get;
            set;
        }

        public bool ShouldBeSaved = false;
        #endregion

        #region Private Fields
        private Dictionary<TutorialType, TutorialData> tutorials = new Dictionary<TutorialType, TutorialData>();
        #endregion

        #region Functions
        public string SaveToJSON()
        {
            var tutorialHash = new Hashtable();

            tutorialHash["Timestamp"] = Timestamp;

            foreach(var pair in tutorials)
            {
                // Example: a type whose enum value is 3 is stored under "T_3". Keys use the
                // integer, so renaming an enum member does not change them, but renumbering would.
                string tutorialKey = "T_" + ((int)pair.Key).ToString();
                // The value is the tutorial's own JSON string, so entries are stored as strings
                // holding JSON. LoadFromJSON casts them back to string.
                tutorialHash[tutorialKey] = pair.Value.SaveToJSON();
            }

            return MiniJSON.JsonEncode(tutorialHash);
        }

        public void LoadFromJSON(string json)
        {
            // A null string leaves the state untouched. Loading merges into the existing
            // dictionary, so types missing from the JSON keep their current progress.
            if(json != null)
            {
                var hash = (Hashtable)MiniJSON.JsonDecode(json);
                if(hash != null)
                {
                    if(hash.ContainsKey("Timestamp"))
                    {
                        Timestamp = (string)hash["Timestamp"];
                    }

                    foreach(TutorialType pair in Enum.GetValues(typeof(TutorialType)))
                    {
                        if(pair == TutorialType.NONE)
                        {
                            continue;
                        }

						// Recreates any missing entry, so every non-NONE type exists after
						// loading.
						if (!tutorials.ContainsKey(pair))
						{
							tutorials.Add(pair, new TutorialData(TutorialProgressedCallback, GameDataManager.Instance.TutorialsStaticDataList.Find(t => t.TutorialType == pair)));
						}

						string tutorialKey = "T_" + ((int)pair).ToString();
                        if(hash.ContainsKey(tutorialKey))
                        {
                            tutorials[pair].LoadFromJSON((string)hash[tutorialKey]);
                        }
                    }
                }
                else
                {
                    Debug.LogError("TutorialStateData::LoadFromJSON - hash is null, something went wrong!");
                }
            }
        }

        public void Reset()
        {
            if(tutorials != null)
            {
                tutorials.Clear();
            }

            // Drops all progress; InitIfNeeded then adds a fresh TutorialData for every type.
            tutorials = new Dictionary<TutorialType, TutorialData>();

            InitIfNeeded();
        }

        private void InitIfNeeded()
        {
            if(tutorials == null)
            {
                tutorials = new Dictionary<TutorialType, TutorialData>();
            }

            foreach(TutorialType pair in Enum.GetValues(typeof(TutorialType)))
            {
                if(pair == TutorialType.NONE)
                {
                    continue;
                }

                if(!tutorials.ContainsKey(pair))
                {
                    // List.Find returns null when no static data matches, so that entry is built
                    // without static data.
                    tutorials.Add(pair, new TutorialData(TutorialProgressedCallback, GameDataManager.Instance.TutorialsStaticDataList.Find(t => t.TutorialType == pair)));
                }
            }
        }

        public TutorialData GetTutorialOfType(TutorialType type)
        {
            // Returns null for NONE, which is never added.
            return tutorials.ContainsKey(type) ? tutorials[type] : null;
        }

        private void TutorialProgressedCallback()
        {
            ShouldBeSaved = true;
        }
        #endregion
    }
}
