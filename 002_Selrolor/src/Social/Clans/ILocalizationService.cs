namespace Selrolor.Social.Clans
{
    // The keys of the clan texts, translated by the ILocalizationService
    public enum LocKey
    {
        Clan_CreationMinuteUnit,
        Clan_CreationHourUnit,
        Clan_CreationDayUnit
    }

    // Translation of the clan texts, injected where they are shown
    public interface ILocalizationService
    {
        string GetTranslationByKey(int key);
    }
}
