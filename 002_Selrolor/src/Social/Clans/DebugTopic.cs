namespace Selrolor.Social.Clans
{
    // The topics DebugClans logs under
    public enum DebugTopic
    {
        CLAN_CHAT,
        PHOTON,
        CACHING,
        DELAYS
    }
}
