using System;
using System.Collections;

using Selrolor.Belvinia.Services;
using Selrolor.Social.Clans;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// The current player for the clan views: the game's PlayerProfile, and the clan it is in, asked from the
    /// backend once and kept until ClearClanData.
    /// </summary>
    public class CurrentPlayerInfoGetter : ICurrentPlayerInfoGetter
    {
        private string clanID;

        public bool IsPlayerProfileReady()
        {
            return PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null;
        }

        public void LoadPlayerProfile(Action onLoaded)
        {
            PlayerProfile.Instance.LoadPlayerProfile(onLoaded, ex => UnityEngine.Debug.LogError("CurrentPlayerInfoGetter::LoadPlayerProfile - " + ex));
        }

        public void GetCurrentPlayerClanID(Action<string, bool> callback)
        {
            if (clanID != null)
            {
                callback(clanID, true);
            }
            else
            {
                Coroutiner.StartCoroutine(GetClanID(callback));
            }
        }

        public void ClearClanData()
        {
            clanID = null;
        }

        private IEnumerator GetClanID(Action<string, bool> callback)
        {
            var request = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(PlayerProfile.Instance.GetProfile().Id);
            yield return request.Send();

            if (request.IsSuccessful)
            {
                clanID = request.Result.Count > 0 ? request.Result[0].Id : String.Empty;
                callback(clanID, true);
            }
            else
            {
                callback(null, false);
            }
        }
    }
}
