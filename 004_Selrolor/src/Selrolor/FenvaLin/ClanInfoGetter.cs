using System;
using System.Collections.Generic;

using Selrolor.Belvinia.Entities;
using Selrolor.Social.Clans;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// A clan's members for the clan views, read through the BelviniaCoroutineHandler.
    /// </summary>
    public class ClanInfoGetter : IClanInfoGetter
    {
        public void GetClanMembers(string clanID, Action<List<ClanMemberInfo>, bool> callback)
        {
            Coroutiner.StartCoroutine(BelviniaCoroutineHandler.Instance.GetClanMembers(clanID, callback, new List<Profile>(), new List<string>()));
        }
    }
}
