using System;
using System.Collections.Generic;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using UnityEngine;

namespace FenvaLin.Player
{
    /// <summary>
    /// The player's career progress, in two levels: the summary of every competition (LVL1, kept in a profile
    /// property) and each competition's detailed state (LVL3, one element per competition of the profile's career
    /// relation, loaded when a competition is opened).
    /// </summary>
    public class PlayerProgress
    {
        private const string CAREER_RELATION_TYPE = "CareerProgress";

        public static Action OnSynchronizingCallback;
        public static Action SynchronizationCompleteCallback;

        private LVL1ProgressData lvl1ProgressData = new LVL1ProgressData();
        private Dictionary<int, LVL3ProgressData> lvl3ProgressData = new Dictionary<int, LVL3ProgressData>();

        /// <summary>
        /// Reads the progress of a (re)loaded profile; detailed states are loaded again when asked for.
        /// </summary>
        public void RefreshProfile()
        {
            lvl1ProgressData = new LVL1ProgressData();
            lvl1ProgressData.LoadFromJSON(PlayerProfile.Instance.GetPropertyAsString(lvl1ProgressData.Tag));
            lvl3ProgressData.Clear();
        }

        public LVL1ProgressData GetLVL1ProgressData()
        {
            return lvl1ProgressData;
        }

        public void GetLVL3ProgressData(int competitionId, Action<LVL3ProgressData> callback)
        {
            LVL3ProgressData progressData;
            if (lvl3ProgressData.TryGetValue(competitionId, out progressData))
            {
                callback(progressData);
                return;
            }

            progressData = new LVL3ProgressData(competitionId);
            if (lvl1ProgressData.CompetitionRelationId == null)
            {
                lvl3ProgressData[competitionId] = progressData;
                callback(progressData);
                return;
            }

            if (OnSynchronizingCallback != null)
            {
                OnSynchronizingCallback();
            }

            var criteria = new Criteria();
            criteria.SetFieldFilter(RelationFields.ElementId, progressData.Tag);
            BelviniaRelationRequests.GetRelationElements(lvl1ProgressData.CompetitionRelationId, elements =>
            {
                if (elements.Count > 0 && elements[0].Properties != null)
                {
                    progressData.LoadFromJSONObject(new Dictionary<string, object>(elements[0].Properties));
                }
                OnLVL3ProgressDataLoaded(progressData, callback);
            }, ex =>
            {
                Debug.LogError("[PlayerProgress] GetLVL3ProgressData " + competitionId + " failed: " + ex.Message);
                if (SynchronizationCompleteCallback != null)
                {
                    SynchronizationCompleteCallback();
                }
                BelviniaManager.Instance.HandleErrors(ex);
            }, criteria);
        }

        /// <summary>
        /// Saves a competition's detailed state to the career relation (made with the first save) and its
        /// summary to the profile.
        /// </summary>
        public void SaveLVL3ProgressData(LVL3ProgressData progressData, Action callback = null)
        {
            progressData.Timestamp = ServerTime.Now.ToString();
            progressData.ShouldBeSaved = false;
            lvl3ProgressData[progressData.CompetitionId] = progressData;

            lvl1ProgressData.Update(progressData);
            Dictionary<string, object> properties = progressData.SaveToJSONObject();

            if (lvl1ProgressData.CompetitionRelationId == null)
            {
                BelviniaRelationRequests.CreateRelation(PlayerProfile.Instance.GetProfile().Id, progressData.Tag, CAREER_RELATION_TYPE, element =>
                {
                    lvl1ProgressData.CompetitionRelationId = element.RelationId;
                    SaveLVL1ProgressData(callback);
                }, ex => OnLVL3ProgressDataSaveFailed(progressData, ex), properties);
            }
            else
            {
                BelviniaRelationRequests.UpdateRelationElement(lvl1ProgressData.CompetitionRelationId, progressData.Tag, properties, success => SaveLVL1ProgressData(callback),
                    ex => OnLVL3ProgressDataSaveFailed(progressData, ex));
            }
        }

        // the state is not saved: the profile's autosave saves it again (the summary with it)
        private void OnLVL3ProgressDataSaveFailed(LVL3ProgressData progressData, Exception ex)
        {
            Debug.LogError("[PlayerProgress] SaveLVL3ProgressData failed: " + ex.Message);
            progressData.ShouldBeSaved = true;
        }

        private void SaveLVL1ProgressData(Action callback)
        {
            lvl1ProgressData.Timestamp = ServerTime.Now.ToString();
            PlayerProfile.Instance.SetProperty(lvl1ProgressData.Tag, lvl1ProgressData.SaveToJSON());
            PlayerProfile.Instance.UpdateProfile(callback);
        }

        private void OnLVL3ProgressDataLoaded(LVL3ProgressData progressData, Action<LVL3ProgressData> callback)
        {
            lvl3ProgressData[progressData.CompetitionId] = progressData;

            if (SynchronizationCompleteCallback != null)
            {
                SynchronizationCompleteCallback();
            }

            callback(progressData);
        }
    }
}
