using System;
using System.Collections.Generic;

namespace Selrolor.Social.Clans
{
    public interface IClanInfoGetter
    {
        void GetClanMembers(string clanID, Action<List<ClanMemberInfo>, bool> callback);
    }
}
