using System.Text.Json;
using BeComponents.Services;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

/// <summary>
/// Auto-save of the open model (its BEXML bytes, file path and time) to one file in the app data
/// folder, read back at the next start to restore unsaved changes.
/// </summary>
public sealed class MauiAutoSaveService : IAutoSaveService
{
    private readonly ModelStateService _state;

    public MauiAutoSaveService(ModelStateService state)
    {
        _state = state;
    }

    private static string EntryPath => Path.Combine(FileSystem.AppDataDirectory, "autosave.json");

    public bool RestoresUnsavedChanges => true;

    public async Task SaveNowAsync()
    {
        if (_state.Model is null) return;
        var entry = new AutoSaveEntry(Convert.ToBase64String(_state.Model.ToXmlBytes()), _state.FilePath,
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        Directory.CreateDirectory(FileSystem.AppDataDirectory);
        await File.WriteAllTextAsync(EntryPath, JsonSerializer.Serialize(entry));
    }

    public async Task<AutoSaveEntry?> TryReadAsync() =>
        File.Exists(EntryPath) ? JsonSerializer.Deserialize<AutoSaveEntry>(await File.ReadAllTextAsync(EntryPath)) : null;

    public Task ClearAsync()
    {
        File.Delete(EntryPath);
        return Task.CompletedTask;
    }

    /// <summary>A saved model has no unsaved changes left to restore.</summary>
    public Task OnModelSavedAsync() => ClearAsync();
}
