using BeComponents.Services;
using FenbeVan.Model;
using Microsoft.Maui.Storage;
using System.Text.Json;
#if WINDOWS
using Windows.Storage.Pickers;
using WinRT.Interop;
#endif

namespace AltaVex.Maui.Services;

/// <summary>
/// Maui implementation of IFileHandlingService using MAUI file picker and local storage.
/// </summary>
public class MauiFileHandlingService : IFileHandlingService
{
    private const string RecentFilesKey = "RecentFiles";
    private string? _currentFilePath;
    private readonly ModelStateService _state;

    public MauiFileHandlingService(ModelStateService state)
    {
        _state = state;
    }

    /// <summary>
    /// Loads a Be05Model and checks the SourceVersion against the current engine version.
    /// Shows a warning to the user and returns null if the file is from a newer version.
    /// </summary>
    private async Task<Be05Model?> LoadAndCheckVersionAsync(string filePath)
    {
        var model = Be05Model.LoadFromFile(filePath);

        if (model.SourceVersion is not { } sourceVer)
            return model;

        var currentVer = System.Version.TryParse(Be05Model.EngineVersion, out var v) ? v : null;
        if (currentVer is null || sourceVer <= currentVer)
            return model;

        // File is from a newer version — warn and abort
        await ShowFileTooNewDialogAsync(Path.GetFileName(filePath), sourceVer, currentVer);
        return null;
    }

    private static async Task ShowFileTooNewDialogAsync(string fileName, Version fileVersion, Version appVersion)
    {
        var page = Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page is null)
            return;

        var title = "Filen kan ikke åbnes";
        var message = $"\"{fileName}\" er gemt med Be26 version {fileVersion}, men du kører version {appVersion}.\n\n" +
                         "Opdater Be26 til seneste version for at åbne filen.\n\n" +
                         "Hvis filen åbnes og gemmes i en ældre version, kan nye felter forsvinde.";
        await MainThread.InvokeOnMainThreadAsync(() => page.DisplayAlert(title, message, "OK"));
    }

    public async Task<string?> OpenAsync()
    {
        try
        {
            var result = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var options = new PickOptions
                {
                    PickerTitle = "Open Be26 File",
                    FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.WinUI, new[] { ".bex", ".bexml" } }
                    })
                };
                return await FilePicker.Default.PickAsync(options);
            });

            if (result == null) return null;
            var model = await LoadAndCheckVersionAsync(result.FullPath);
            if (model is null) return null;

            _currentFilePath = result.FullPath;
            await AddToRecentFilesAsync(result.FullPath);
            _state.SetModel(model, result.FullPath);

            return result.FullPath;
        }
        catch (Exception)
        {
            // Re-throw so the UI can show an error message
            throw;
        }
    }

    public async Task<string?> SaveAsync()
    {
        // A model loaded past this service (Results' drop zone, path or sample) is not the file
        // this service opened, so it must not be written over that file. MarkAsNewFormat changes
        // only the extension, hence the comparison without it.
        if (string.IsNullOrEmpty(_currentFilePath)
            || Path.ChangeExtension(_currentFilePath, null) != Path.ChangeExtension(_state.FilePath, null))
        {
            return await SaveAsAsync();
        }

        if (_state.Model?.Document == null) return null;

        // Save as XML (BEX)
        File.WriteAllBytes(_currentFilePath, _state.Model.ToXmlBytes());
        return _currentFilePath;
    }

    public async Task<string?> SaveAsAsync()
    {
        if (_state.Model?.Document == null) return null;

#if WINDOWS
        try
        {
            var savePicker = new FileSavePicker();
            var window = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
            if (window != null)
            {
                var hwnd = WindowNative.GetWindowHandle(window);
                InitializeWithWindow.Initialize(savePicker, hwnd);
            }

            savePicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            savePicker.FileTypeChoices.Add("Be26 Files", new List<string> { ".bex" });
            savePicker.SuggestedFileName = string.IsNullOrEmpty(_currentFilePath) ? "model" : Path.GetFileNameWithoutExtension(_currentFilePath);

            if (!string.IsNullOrEmpty(_currentFilePath) && File.Exists(_currentFilePath))
            {
                try
                {
                    var folder = await Windows.Storage.StorageFile.GetFileFromPathAsync(_currentFilePath);
                    savePicker.SuggestedSaveFile = folder;
                }
                catch { /* Ignore if folder suggestion fails */ }
            }

            var file = await savePicker.PickSaveFileAsync();
            if (file == null) return null;

            File.WriteAllBytes(file.Path, _state.Model.ToXmlBytes());
            _currentFilePath = file.Path;
            _state.SetModel(_state.Model, file.Path);
            await AddToRecentFilesAsync(file.Path);

            return file.Path;
        }
        catch (Exception)
        {
            // Re-throw so the UI can show an error message
            throw;
        }
#else
        // Fallback for non-Windows platforms (or if this path is hit)
        var suggested = string.IsNullOrEmpty(_currentFilePath) ? "model.bex" : _currentFilePath;
        Preferences.Default.Set("CapturedBytes_suggestedFilename", suggested);
        await Application.Current!.Windows[0].Page!.DisplayAlert("Save", "Platform doesn't support native file picker yet. Captured bytes for " + suggested, "OK");
        return suggested;
#endif
    }

    public async Task<string?> SaveBytesAsAsync(byte[] data, string suggestedFileName, string contentType)
    {
#if WINDOWS
        try
        {
            var ext = Path.GetExtension(suggestedFileName);
            if (string.IsNullOrWhiteSpace(ext))
            {
                ext = contentType.Equals("text/html", StringComparison.OrdinalIgnoreCase) ? ".html" : ".xml";
            }

            var savePicker = new FileSavePicker();
            var window = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;
            if (window != null)
            {
                var hwnd = WindowNative.GetWindowHandle(window);
                InitializeWithWindow.Initialize(savePicker, hwnd);
            }

            savePicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;

            var typeName = contentType.Equals("text/html", StringComparison.OrdinalIgnoreCase)
                ? "HTML Files"
                : "XML Files";

            savePicker.FileTypeChoices.Add(typeName, new List<string> { ext });
            savePicker.SuggestedFileName = Path.GetFileNameWithoutExtension(suggestedFileName);

            var file = await savePicker.PickSaveFileAsync();
            if (file == null) return null;

            File.WriteAllBytes(file.Path, data);
            return file.Path;
        }
        catch
        {
            return null;
        }
#else
        await Application.Current!.Windows[0].Page!.DisplayAlert(
            "Save",
            "Platform doesn't support native file picker yet.",
            "OK");

        return null;
#endif
    }

    public Task<List<string>> GetRecentFilesAsync()
    {
        var json = Preferences.Default.Get(RecentFilesKey, string.Empty);
        if (string.IsNullOrWhiteSpace(json))
            return Task.FromResult(new List<string>());
        try
        {
            return Task.FromResult(JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>());
        }
        catch
        {
            return Task.FromResult(new List<string>());
        }
    }

    public async Task<string?> OpenRecentAsync(string filePath)
    {
        if (!File.Exists(filePath))
        {
            await RemoveFromRecentFilesAsync(filePath);
            throw new FileNotFoundException(filePath);
        }

        var model = await LoadAndCheckVersionAsync(filePath);
        if (model is null) return null;

        _currentFilePath = filePath;
        await AddToRecentFilesAsync(filePath);
        _state.SetModel(model, filePath);

        return filePath;
    }

    private async Task RemoveFromRecentFilesAsync(string filePath)
    {
        var recent = await GetRecentFilesAsync();
        if (recent.Remove(filePath))
        {
            Preferences.Default.Set(RecentFilesKey, JsonSerializer.Serialize(recent));
        }
    }

    private async Task AddToRecentFilesAsync(string filePath)
    {
        var recent = await GetRecentFilesAsync();
        recent.Remove(filePath);
        recent.Insert(0, filePath);
        if (recent.Count > 10)
            recent.RemoveAt(recent.Count - 1);
        var json = JsonSerializer.Serialize(recent);
        Preferences.Default.Set(RecentFilesKey, json);
    }

    public Task<List<ExampleInfo>> GetExamplesAsync()
    {
        var examplesPath = Path.Combine(AppContext.BaseDirectory, "Examples");
        if (!Directory.Exists(examplesPath))
            return Task.FromResult(new List<ExampleInfo>());
        var examples = Directory.EnumerateFiles(examplesPath, "*.bex")
            .Concat(Directory.EnumerateFiles(examplesPath, "*.bexml"))
            .OrderBy(f => f)
            .Take(5)
            .Select(f => new ExampleInfo(Path.GetFileNameWithoutExtension(f), f))
            .ToList();
        return Task.FromResult(examples);
    }

    public Task OpenExampleAsync(ExampleInfo example)
    {
        var model = Be05Model.LoadFromFile(example.FileName);
        _currentFilePath = null;
        _state.SetModel(model, "");

        return Task.CompletedTask;
    }

    public async Task<string?> OpenByPathAsync(string filePath)
    {
        if (!File.Exists(filePath)) return null;
        var model = await LoadAndCheckVersionAsync(filePath);
        if (model is null) return null;

        _currentFilePath = filePath;
        await AddToRecentFilesAsync(filePath);
        _state.SetModel(model, filePath);

        return filePath;
    }

    public void MarkAsNewFormat()
    {
        // When a .bexml file is saved, change the extension to .bex
        if (!string.IsNullOrEmpty(_currentFilePath) && _currentFilePath.EndsWith(".bexml", StringComparison.OrdinalIgnoreCase))
        {
            _currentFilePath = Path.ChangeExtension(_currentFilePath, ".bex");
        }
    }

    public Task<string?> OpenFromStreamAsync(Stream stream, string fileName)
    {
        // Opening from a stream is not supported here
        return Task.FromResult<string?>(null);
    }

    public async Task<FileBytes?> OpenBytesAsync(string[] extensions)
    {
        var result = await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var options = new PickOptions
            {
                PickerTitle = "Import",
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.WinUI, extensions }
                })
            };
            return await FilePicker.Default.PickAsync(options);
        });

        if (result == null) return null;

        // The picked file is a local path; reading it directly needs no platform stream.
        using var stream = File.OpenRead(result.FullPath);
        using var ms = new MemoryStream();
        await stream.CopyToAsync(ms);
        return new FileBytes(result.FileName, ms.ToArray());
    }
}
