namespace FenvaLin.Localization.Enums
{
    // The languages of the game; each names its column of the localization sheet
    public enum Language
    {
        UNDEFINED = -1,
        ENGLISH = 0,
        FRENCH,
        GERMAN,
        SPANISH,
        ITALIAN,
        PORTUGUESE,
        DUTCH,
        DANISH,
        NORWEGIAN,
        POLISH
    }
}
