/*
 * Stores each cached value table as a JSON string in MAUI Preferences, under the storage key with
 * a fixed prefix, and records separately which key was used last. Desktop keys include the file's
 * modification ticks, so a changed file on disk gets a new key and misses the old entry. Reads
 * return null when no entry exists.
 */
using System.Text.Json;
using BeComponents.Services;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

/// <summary>
/// Keeps the reference values read from the compare Excel in Preferences, one JSON entry per storage
/// key (key scheme in <see cref="IExcelCacheService"/>).
/// </summary>
public sealed class MauiExcelCacheService : IExcelCacheService
{
    private const string EntryPrefix = "ExcelCache_";
    private const string LastUsedKey = "ExcelCache_LastUsedKey";

    /// <summary>
    /// Example: path C:\a.xlsx with ticks 638000000000000000 gives
    /// "desktop::C:\a.xlsx::638000000000000000".
    /// </summary>
    public string BuildDesktopKey(string filePath, DateTime lastModified) => $"desktop::{filePath}::{lastModified.Ticks}";

    public string BuildWebKey(string fileName) => "web::" + fileName;

    public Task<Dictionary<string, double>?> TryGetAsync(string storageKey)
    {
        // The empty default marks a missing entry; a stored table is never empty text, since
        // Serialize writes at least "{}".
        var json = Preferences.Default.Get(EntryPrefix + storageKey, "");
        return Task.FromResult(json.Length == 0 ? null : JsonSerializer.Deserialize<Dictionary<string, double>>(json));
    }

    public Task SaveAsync(string storageKey, Dictionary<string, double> values)
    {
        Preferences.Default.Set(EntryPrefix + storageKey, JsonSerializer.Serialize(values));
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string storageKey)
    {
        Preferences.Default.Remove(EntryPrefix + storageKey);
        return Task.CompletedTask;
    }

    /// <summary>Null until a key has been recorded.</summary>
    public Task<string?> GetLastUsedKeyAsync() =>
        Task.FromResult(Preferences.Default.ContainsKey(LastUsedKey) ? Preferences.Default.Get(LastUsedKey, "") : null);

    public Task SetLastUsedKeyAsync(string storageKey)
    {
        Preferences.Default.Set(LastUsedKey, storageKey);
        return Task.CompletedTask;
    }
}
