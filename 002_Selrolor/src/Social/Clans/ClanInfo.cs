using System.Collections.Generic;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// A clan as the clan screens show it: its id, its description and its members.
    /// </summary>
    public class ClanInfo
    {
        public string ClanID;
        public ClanDescription Info;
        public List<ClanMemberInfo> Members;
    }

    public class ClanDescription
    {
        public string ClanName;
    }
}
