using System;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The current player as the clan views need it: the profile being loaded and the clan the player is in
    /// (String.Empty when in none).
    /// </summary>
    public interface ICurrentPlayerInfoGetter
    {
        bool IsPlayerProfileReady();
        void LoadPlayerProfile(Action onLoaded);
        void GetCurrentPlayerClanID(Action<string, bool> callback);
        void ClearClanData();
    }
}
