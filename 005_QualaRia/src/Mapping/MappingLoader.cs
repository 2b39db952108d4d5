/*
 * Turns pipe-separated text into comparison entries, one per line, skipping blank lines, lines
 * starting with '#' and lines with fewer than four fields; a missing file gives an empty list.
 */
using QualaRia.Models;

namespace QualaRia.Mapping;

public static class MappingLoader
{
    public static List<ComparisonEntry> LoadMapping(string filePath)
    {
        var entries = new List<ComparisonEntry>();
        if (!File.Exists(filePath)) return entries;
        return LoadMappingFromString(File.ReadAllText(filePath));
    }
    public static List<ComparisonEntry> LoadMappingFromString(string content)
    {
        var entries = new List<ComparisonEntry>();
        // All three line-ending forms are split on, and any empty pieces this leaves are skipped
        // below.
        foreach (var line in content.Split(["\r\n", "\r", "\n"], StringSplitOptions.None))
        {
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
            var p = line.Split('|', StringSplitOptions.TrimEntries);
            if (p.Length < 4) continue;
            // Fields five and six are optional: description defaults to empty and source to "res".
            entries.Add(new()
            {
                XmlTableCode = p[0], XmlRowCode = p[1],
                ExcelSheet = p[2], ExcelCell = p[3],
                Description = p.Length > 4 ? p[4] : string.Empty,
                Source = p.Length > 5 ? p[5] : "res"
            });
        }
        return entries;
    }
}
