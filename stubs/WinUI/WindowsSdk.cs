// Stand-in for the Windows SDK members the app's save dialogs call (Windows.Storage.StorageFile,
// Windows.Storage.Pickers.FileSavePicker, WinRT.Interop.WindowNative/InitializeWithWindow). The save
// dialog is a question on the console the program was started from; an empty answer cancels.
using Microsoft.Maui.StandIn;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        StorageFile(string path) => Path = path;

        public string Path { get; }

        public static Task<StorageFile> GetFileFromPathAsync(string path) =>
            File.Exists(path) ? Task.FromResult(new StorageFile(System.IO.Path.GetFullPath(path)))
                : Task.FromException<StorageFile>(new FileNotFoundException(path));

        internal static StorageFile ForPath(string path) => new(path);
    }
}

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId { DocumentsLibrary = 0 }

    public sealed class FileSavePicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }
        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();
        public string SuggestedFileName { get; set; } = "";
        public StorageFile? SuggestedSaveFile { get; set; }

        public async Task<StorageFile?> PickSaveFileAsync()
        {
            var folder = SuggestedSaveFile is { } f ? Path.GetDirectoryName(f.Path)!
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) is { Length: > 0 } documents ? documents
                : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var types = string.Join(", ", FileTypeChoices.Select(c => $"{c.Key}: {string.Join(" ", c.Value)}"));
            var answer = await ConsolePrompt.AskAsync(
                $"[Save as] path to save to ({types}), relative to {folder}, suggested \"{SuggestedFileName}\"; empty to cancel:");
            if (answer is null) return null;
            var path = Path.GetFullPath(Path.Combine(folder, answer));
            // As the Windows dialog does, the first extension of the chosen type is added when missing.
            if (!FileTypeChoices.Values.SelectMany(e => e).Any(e => path.EndsWith(e, StringComparison.OrdinalIgnoreCase))
                && FileTypeChoices.Values.FirstOrDefault()?.FirstOrDefault() is { } ext)
                path += ext;
            return StorageFile.ForPath(path);
        }
    }
}

namespace WinRT.Interop
{
    public static class WindowNative
    {
        public static IntPtr GetWindowHandle(object window) =>
            System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(window);
    }

    public static class InitializeWithWindow
    {
        /// <summary>Parents a dialog to a window; a console question has no parent.</summary>
        public static void Initialize(object target, IntPtr hwnd) { }
    }
}
