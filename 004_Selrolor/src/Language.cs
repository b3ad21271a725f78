/// <summary>
/// The game's languages; the names are the localization sheet's columns.
/// </summary>
public enum Language
{
    UNDEFINED,
    ENGLISH,
    FRENCH,
    DANISH,
    GERMAN,
    NORWEGIAN,
    ITALIAN,
    POLISH,
    PORTUGUESE,
    SPANISH,
    DUTCH
}
