/*
 * Holds the current MudBlazor theme and dark-mode flag, loads both from the prefs store when
 * constructed, and saves each change after raising OnChange.
 */
using MudBlazor;

namespace BeComponents.Services;

/// <summary>Verwaltet das MudBlazor-Theme und dessen Persistenz (0.24.0).</summary>
public sealed class ThemeService
{
    private readonly IUiPrefsStore _prefs;

    public ThemeService(IUiPrefsStore prefs)
    {
        _prefs = prefs;
        var found = AppThemeDefinitions.Find(prefs.Get("theme"));
        (CurrentName, Theme) = found ?? AppThemeDefinitions.Default;
        // Only "1" means dark, so any other or missing value gives light mode.
        IsDark = prefs.Get("dark") == "1";
    }

    public string CurrentName { get; private set; }
    public MudTheme Theme { get; private set; }
    public bool IsDark { get; private set; }
    public bool IsModern => CurrentName == "Moderne";

    public event Action? OnChange;

    public async Task SetThemeAsync(string name)
    {
        var found = AppThemeDefinitions.Find(name);
        // An unknown name, or the theme already in use, returns with no event and no save.
        if (found is null || found.Value.Name == CurrentName) return;
        CurrentName = found.Value.Name;
        Theme = found.Value.Theme;
        // Listeners are notified before the save is awaited, so they see the new state even if
        // saving fails.
        OnChange?.Invoke();
        await _prefs.SetAsync("theme", CurrentName);
    }

    public async Task ToggleDarkAsync()
    {
        IsDark = !IsDark;
        OnChange?.Invoke();
        await _prefs.SetAsync("dark", IsDark ? "1" : "0");
    }
}
