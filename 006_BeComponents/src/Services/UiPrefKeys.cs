namespace BeComponents.Services;

/// <summary>
/// Canonical names for the UI preference keys tracked by
/// <see cref="IUiPrefsStore"/>, so pages and the layout can't drift apart with
/// typo'd strings.
/// </summary>
public static class UiPrefKeys
{
    /// <summary>Name of the active MudBlazor base-theme file
    /// (bearctic / brassy / brownmud / etc.), persisted exactly how the
    /// settings window writes it.</summary>
    public const string Theme = "theme";

    /// <summary>"true" or "false" string (not a bool) matching the
    /// settings-window persistence format.</summary>
    public const string Dark = "dark";
}
