using System;
using System.IO;
using System.Linq;

namespace AltaVex.Maui.WinUI;

/// <summary>
/// Recovers user files after the publisher change.
/// The data folder lives at LocalAppData\{PublisherDisplayName}\{AppName}, so
/// every project created under the old manifest stayed in the old folder that
/// the new layout no longer looks at — the app starts with an empty list.
/// When the new folder is empty and the legacy one exists, the legacy
/// folder is copied over once (the old copy is left in place untouched).
/// </summary>
internal static class LegacyDataFolderMigration
{
    /// <summary>
    /// Publisher segment of the legacy data folder path.
    /// </summary>
    private const string LegacyPublisher = "User Name";

    public static void Run()
    {
        try
        {
            // The parent of AppDataDirectory is the per-app folder, which is both what gets
            // checked for emptiness and the copy target.
            var newDir = Directory.GetParent(Microsoft.Maui.Storage.FileSystem.AppDataDirectory)?.FullName;
            if (newDir is null)
                return;

            // Any existing file, at any depth, stops the copy, so it never merges with or
            // overwrites newer data.
            if (Directory.EnumerateFiles(newDir, "*", SearchOption.AllDirectories).Any())
                return;

            // The legacy folder uses the same app folder name under the old publisher.
            var legacyDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                LegacyPublisher,
                Path.GetFileName(newDir));
            if (!Directory.Exists(legacyDir))
                return;

            CopyDirectory(legacyDir, newDir);
        }
        catch (Exception)
        {
            // Migration is best-effort; the app must start even if it fails.
        }
    }

    private static void CopyDirectory(string source, string target)
    {
        Directory.CreateDirectory(target);
        // Overwriting is off, so if a file already exists the copy throws and stops, leaving the
        // folder partly copied.
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), false);
        foreach (var dir in Directory.GetDirectories(source))
            CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
    }
}
