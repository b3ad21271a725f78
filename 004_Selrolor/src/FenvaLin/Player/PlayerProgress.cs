using System;
using System.Collections.Generic;

namespace FenvaLin.Player
{
    /// <summary>
    /// The player's career progress kept in the profile: the summary over all competitions (LVL1, one property) and
    /// each competition's run (LVL3, a property per competition, under the data's Tag). Saving puts the JSON in the
    /// profile's properties; the profile sends them with its next update.
    /// </summary>
    public class PlayerProgress
    {
        public static Action OnSynchronizingCallback;
        public static Action SynchronizationCompleteCallback;

        private LVL1ProgressData lvl1ProgressData;
        private Dictionary<int, LVL3ProgressData> lvl3ProgressData = new Dictionary<int, LVL3ProgressData>();

        public void RefreshProfile()
        {
            lvl1ProgressData = null;
            lvl3ProgressData.Clear();
        }

        public LVL1ProgressData GetLVL1ProgressData()
        {
            if (lvl1ProgressData == null)
            {
                lvl1ProgressData = new LVL1ProgressData();
                lvl1ProgressData.LoadFromJSON(PlayerProfile.Instance.GetPropertyAsString(lvl1ProgressData.Tag));
            }
            return lvl1ProgressData;
        }

        public void GetLVL3ProgressData(int competitionId, Action<LVL3ProgressData> callback)
        {
            LVL3ProgressData data;
            if (!lvl3ProgressData.TryGetValue(competitionId, out data))
            {
                data = new LVL3ProgressData(competitionId);
                data.LoadFromJSON(PlayerProfile.Instance.GetPropertyAsString(data.Tag));
                lvl3ProgressData[competitionId] = data;
            }
            if (callback != null)
            {
                callback(data);
            }
        }

        public void SaveLVL3ProgressData(LVL3ProgressData data, bool updateProfile, Action callback)
        {
            data.Timestamp = ServerTime.Now.ToString("o");
            PlayerProfile.Instance.SetProperty(data.Tag, data.SaveToJSON());
            GetLVL1ProgressData().Update(data);
            PlayerProfile.Instance.SetProperty(lvl1ProgressData.Tag, lvl1ProgressData.SaveToJSON());
            data.ShouldBeSaved = false;

            if (updateProfile)
            {
                PlayerProfile.Instance.UpdateProfile(callback);
            }
            else if (callback != null)
            {
                callback();
            }
        }
    }
}
