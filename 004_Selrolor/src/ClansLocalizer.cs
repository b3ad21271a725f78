using System;

/// <summary>
/// The clan screens' texts: translated by whoever subscribes (the game's localization), answered through the callback.
/// </summary>
public static class ClansLocalizer
{
    public static event Action<string, Action<string>> onTranslationNeeded;
}
