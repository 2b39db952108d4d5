using BeComponents.Services;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

/// <summary>
/// The program's language on MAUI: sets <see cref="BeCulture"/> and remembers the choice in
/// Preferences for the next start.
/// </summary>
public static class MauiCulture
{
    private const string LanguageKey = "UI_Language";

    /// <summary>The language chosen last; Danish until one is chosen.</summary>
    public static string Remembered => Preferences.Default.Get(LanguageKey, "da");

    public static void Apply(string language)
    {
        BeCulture.Set(language);
        // Month names and the help pages read the thread cultures; the defaults reach every thread.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = BeCulture.Culture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = BeCulture.UiCulture;
        Preferences.Default.Set(LanguageKey, BeCulture.Language);
    }
}
