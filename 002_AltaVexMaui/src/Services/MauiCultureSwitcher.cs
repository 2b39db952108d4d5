using BeComponents.Services;

namespace AltaVex.Maui.Services;

/// <summary>
/// Switches the language in place: BeCulture is read at every lookup, so the next render shows it.
/// </summary>
public sealed class MauiCultureSwitcher : ICultureSwitcher
{
    public bool ReloadsApp => false;

    public Task SwitchAsync(string culture)
    {
        MauiCulture.Apply(culture);
        return Task.CompletedTask;
    }
}
