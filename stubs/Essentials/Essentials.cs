// Stand-in for the Windows platform side of MAUI Essentials and of page alerts: the portable
// Microsoft.Maui.Essentials throws for Preferences, FileSystem, FilePicker and Clipboard, and
// DisplayAlert never answers without a platform. Here preferences are a JSON file in the app data
// folder, a file dialog or an alert is a question on the console the program was started from, and
// the clipboard holds the text for the whole program.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.StandIn;

public static class StandInEssentials
{
    static readonly StandInFileSystem _fileSystem = new();
    static readonly StandInPreferences _preferences = new(_fileSystem);
    static readonly StandInFilePicker _filePicker = new();
    static readonly StandInClipboard _clipboard = new();
    static readonly StandInDeviceInfo _deviceInfo = new();

    /// <summary>Registers the services; MAUI copies them into Preferences.Default etc. during Build().</summary>
    public static void AddTo(IServiceCollection services)
    {
        services.AddSingleton<IFileSystem>(_fileSystem);
        services.AddSingleton<IPreferences>(_preferences);
        services.AddSingleton<IFilePicker>(_filePicker);
        services.AddSingleton<IClipboard>(_clipboard);
        services.AddSingleton<IDeviceInfo>(_deviceInfo);
        // The public hook Page.DisplayAlert looks for before falling back to the (empty) platform one.
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>(
            "Microsoft.Maui.Controls.DisplayAlert", (_, _) => (_, a) => AlertAsync(a));
    }

    /// <summary>
    /// On Windows Essentials work from the process start; MauiProgram uses them before Build(). A bare
    /// MauiApp build runs MAUI's own bridge once, so they are ready before the app's CreateMauiApp.
    /// </summary>
    public static void MakeReady()
    {
        var builder = MauiApp.CreateBuilder();
        AddTo(builder.Services);
        builder.Build();
    }

    static async Task<bool> AlertAsync(AlertArguments a)
    {
        var buttons = a.Accept is null ? a.Cancel : $"{a.Accept}/{a.Cancel}";
        var answer = await ConsolePrompt.AskAsync($"[{a.Title}] {a.Message} ({buttons})");
        var accepted = a.Accept is not null && string.Equals(answer?.Trim(), a.Accept, StringComparison.OrdinalIgnoreCase);
        a.SetResult(accepted);
        return accepted;
    }
}

/// <summary>One question at a time on the console; an empty line or no console at all answers null.</summary>
public static class ConsolePrompt
{
    static readonly SemaphoreSlim _one = new(1, 1);

    public static async Task<string?> AskAsync(string question)
    {
        await _one.WaitAsync();
        try
        {
            Console.WriteLine(question);
            Console.Write("> ");
            var line = await Task.Run(Console.ReadLine);
            return string.IsNullOrWhiteSpace(line) ? null : line.Trim();
        }
        finally { _one.Release(); }
    }
}

sealed class StandInFileSystem : IFileSystem
{
    // Windows keeps an unpackaged app's data in LocalAppData\<publisher>\<app>\Data; StandIn__AppData moves it (read before any configuration exists).
    public string AppDataDirectory { get; } = Environment.GetEnvironmentVariable("StandIn__AppData") is { Length: > 0 } dir
        ? dir
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppName(), AppName(), "Data");

    // SpecialFolder.InternetCache is empty on Linux.
    public string CacheDirectory { get; } = Path.Combine(Path.GetTempPath(), AppName());

    static string AppName() => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "app";

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Read from the file at every call, as a second start of the program reads it.</summary>
sealed class StandInPreferences(StandInFileSystem fs) : IPreferences
{
    readonly object _lock = new();

    string FilePath => Path.Combine(fs.AppDataDirectory, "preferences.json");

    Dictionary<string, Dictionary<string, string>> Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath)) ?? new()
        : new();

    void Save(Dictionary<string, Dictionary<string, string>> all)
    {
        Directory.CreateDirectory(fs.AppDataDirectory);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
    }

    static Dictionary<string, string> Shared(Dictionary<string, Dictionary<string, string>> all, string? sharedName)
    {
        if (!all.TryGetValue(sharedName ?? "", out var values))
            all[sharedName ?? ""] = values = new();
        return values;
    }

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_lock) return Shared(Load(), sharedName).ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock)
        {
            var all = Load();
            if (Shared(all, sharedName).Remove(key)) Save(all);
        }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock)
        {
            var all = Load();
            Shared(all, sharedName).Clear();
            Save(all);
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_lock)
        {
            var all = Load();
            // As on Windows, a null value removes the key.
            if (value is null) Shared(all, sharedName).Remove(key);
            else Shared(all, sharedName)[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
            Save(all);
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_lock)
        {
            if (!Shared(Load(), sharedName).TryGetValue(key, out var text)) return defaultValue;
            return (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

sealed class StandInFilePicker : IFilePicker
{
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        var types = options?.FileTypes?.Value is { } t ? " (" + string.Join(", ", t) + ")" : "";
        var path = await ConsolePrompt.AskAsync($"[{options?.PickerTitle ?? "Open"}] path of the file to open{types}, empty to cancel:");
        if (path is null) return null;
        path = Path.GetFullPath(path);
        if (File.Exists(path)) return new FileResult(path);
        Console.WriteLine($"No such file: {path}");
        return null;
    }

    public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        await PickAsync(options) is { } one ? new[] { one } : null;
}

sealed class StandInClipboard : IClipboard
{
    string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

/// <summary>The program runs as on Windows, so file types are looked up under DevicePlatform.WinUI.</summary>
sealed class StandInDeviceInfo : IDeviceInfo
{
    public string Model => Environment.MachineName;
    public string Manufacturer => "";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.VersionString;
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}
