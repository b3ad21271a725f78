using System;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Clan creation's hooks into the game: charging the creation cost (soft, hard currency; answers whether it
    /// was paid) and what follows a created clan.
    /// </summary>
    public static class CreateClan
    {
        public static Action<int, int, Action<bool>> RemoveClanCreationCostFromTheCurrentPlayer;
        public static Action ClanCreationCallback;
    }
}
