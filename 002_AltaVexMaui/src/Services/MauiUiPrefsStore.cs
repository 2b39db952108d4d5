using System.Threading.Tasks;
using BeComponents.Services;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

/// <summary>
/// Browser-session UI state on MAUI, kept in Preferences under a key prefix.
/// </summary>
internal sealed class MauiUiPrefsStore : IUiPrefsStore
{
    private const string Prefix = "UI_Pref_";

    /// <summary>
    /// Returns null only when the key is absent, so a stored empty string still reads back as
    /// empty.
    /// </summary>
    public string? Get(string key) =>
        Preferences.Default.ContainsKey(Prefix + key)
            ? Preferences.Default.Get(Prefix + key, "")
            : null;

    public Task SetAsync(string key, string? value)
    {
        // Passing null deletes the entry, so Get reports it as absent again.
        if (value is null)
            Preferences.Default.Remove(Prefix + key);
        else
            Preferences.Default.Set(Prefix + key, value);
        return Task.CompletedTask;
    }
}
