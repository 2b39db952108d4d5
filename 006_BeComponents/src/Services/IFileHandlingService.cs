namespace BeComponents.Services;

/// <summary>
/// Tracks the currently loaded model file and hides the desktop and web differences in opening,
/// saving and recent files.
/// </summary>
public interface IFileHandlingService
{
    /// <summary>
    /// Shows an open-file dialog and returns the text content of the selected file,
    /// or null if the user cancelled. Sets <see cref="CurrentFilePath"/> and
    /// <see cref="CurrentFileName"/> on success.
    /// </summary>
    Task<string?> OpenAsync();

    /// <summary>
    /// Reads text from a stream supplied directly by an upstream caller (no
    /// dialog shown). Sets <see cref="CurrentFilePath"/> to <paramref name="fileName"/>
    /// and <see cref="CurrentFileName"/> to its base name. Used by the
    /// docs-site "Load in E 05 T-II" deep-link, which fetches the model from
    /// the page's own origin and passes the bytes here.
    /// </summary>
    Task<string?> OpenFromStreamAsync(Stream stream, string fileName);

    /// <summary>
    /// Shows an open-file dialog and returns the raw bytes of the selected file,
    /// or null if the user cancelled. Does not touch <see cref="CurrentFileName"/>
    /// or register a recent entry: callers that open a file for a non-primary
    /// purpose (e.g. a Compare Excel chooser) use this so they don't clobber the
    /// currently-loaded model.
    /// </summary>
    Task<FileBytes?> OpenBytesAsync(string[] extensions);

    /// <summary>
    /// Saves to the current file without prompting.
    /// - Desktop: writes to <see cref="CurrentFilePath"/>.
    /// - Web: opens a save dialog with the default name, falling back to
    ///   <see cref="SaveAsAsync"/>'s schema-level dialog if the user dismisses
    ///   the native one without saving.
    /// </summary>
    Task<string?> SaveAsync();

    /// <summary>
    /// Always prompts for a file path / filename, even if one is already set.
    /// - Desktop: shows a native OS dialog with location chips + filename box.
    /// - Web: opens a MudBlazor dialog for schema selection (from
    ///   wwwroot/examples/schema.json) followed by the native browser save dialog.
    /// </summary>
    Task<string?> SaveAsAsync();

    /// <summary>
    /// Saves arbitrary bytes as a downloadable file with the given suggested
    /// name and content type. Used by Compare → Write Back to write back the
    /// reference Excel.
    /// - Desktop: runs the same native save dialog as <see cref="SaveAsAsync"/>.
    /// - Web: opens the browser's native save dialog (showSaveFilePicker when
    ///   available, falling back to a hidden &lt;a download&gt; anchor) so the
    ///   user is always asked where to put the file. BE prefers caching the
    ///   browser downloads folder between calls when the File System Access
    ///   API gives us a directory handle, but never silently overwrites.
    /// Returns the saved location on success, or null if cancelled.
    /// </summary>
    Task<string?> SaveBytesAsAsync(byte[] data, string suggestedFileName, string contentType);

    /// <summary>
    /// Returns the paths of recently opened files for the recent list.
    /// </summary>
    Task<List<string>> GetRecentFilesAsync();
    /// <summary>
    /// Opens a file from the recent list by its path and returns its text, or null when it cannot
    /// be read.
    /// </summary>
    Task<string?> OpenRecentAsync(string filePath);

    /// <summary>
    /// Reads a file directly from disk by absolute path, once upon button click when a download can automatically trigger an Excel import.
    /// Desktop only - returns null on web where the path is not accessible.
    /// </summary>
    Task<string?> OpenByPathAsync(string filePath);

    /// <summary>
    /// Lists the bundled example models that can be opened.
    /// </summary>
    Task<List<ExampleInfo>> GetExamplesAsync();
    /// <summary>
    /// Loads the given example as the current model.
    /// </summary>
    Task OpenExampleAsync(ExampleInfo example);

    /// <summary>
    /// Resets the current-file tracking so the next SaveAsync will always prompt
    /// (used when importing XML while a .be6 file is open)
    /// Preserves CurrentSchema so the export keeps the schema that matches the
    /// imported XML's structure.
    /// </summary>
    void MarkAsNewFormat();
}
