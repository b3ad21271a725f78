namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The clan views; each one is the additive scene "Clan" + its name. MAIN is none (the game's main screen).
    /// </summary>
    public enum ClanView
    {
        MAIN,
        SEARCH,
        BUDGET,
        Detail
    }
}
