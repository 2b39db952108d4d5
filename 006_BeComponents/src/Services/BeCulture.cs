using System.Globalization;

namespace BeComponents.Services;

/// <summary>
/// The one place the program's current language lives: number formatting reads
/// <see cref="Culture"/>, resource lookups <see cref="UiCulture"/>, the engine <see cref="Language"/>.
/// The host sets it at start and on a language switch.
/// </summary>
public static class BeCulture
{
    /// <summary>"da" (default) or "en".</summary>
    public static string Language { get; private set; } = "da";

    public static CultureInfo Culture => CultureInfo.GetCultureInfo(Language == "en" ? "en-GB" : "da-DK");

    public static CultureInfo UiCulture => CultureInfo.GetCultureInfo(Language);

    /// <summary>Anything but "en" (also a culture name like "da-DK") selects Danish.</summary>
    public static void Set(string? language) =>
        Language = language?.StartsWith("en", StringComparison.OrdinalIgnoreCase) == true ? "en" : "da";
}
