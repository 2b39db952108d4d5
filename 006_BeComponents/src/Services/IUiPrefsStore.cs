namespace BeComponents.Services;

/// <summary>
/// In-memory snapshot of a handful of UI-level preferences (theme palette,
/// dark mode) that the layout reads synchronously during startup.
///
/// Values are loaded once at app startup - ideally from the same source as
/// the settings (MAUI <c>Preferences</c>) on the desktop side, so the UI never shows a
/// "flash of default" before their stored values kick in.
/// <c>MainLayout.razor</c> consults the cache from <c>OnInitialized</c>, and the
/// settings window writes through to it whenever the user changes a palette /
/// mode so the next navigation reflects the new state immediately.
///
/// Implemented with <c>[CascadingParameter]</c>-compatible singleton semantics:
/// one instance per app session, registered as a scoped/singleton service in DI.
/// </summary>
public interface IUiPrefsStore
{
    /// <summary>Reads a value from the cache. Returns null when nothing has been
    /// loaded yet (first-class caller must treat that as "use the built-in default").</summary>
    string? Get(string key);

    /// <summary>
    /// Writes the value into the cache. MAUI <c>Preferences</c>
    /// owns long-lived storage (see <c>Settings.razor</c>).
    /// </summary>
    Task SetAsync(string key, string value);
}
