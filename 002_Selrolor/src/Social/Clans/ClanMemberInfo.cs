namespace Selrolor.Social.Clans
{
    /// <summary>
    /// A member of a clan: the clan's id and the member's profile id.
    /// </summary>
    public class ClanMemberInfo
    {
        public string ClanID;
        public string MemberID;
    }
}
