using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace DataHub
{
    /// <summary>
    /// Loads climate / shading source files. Two backings:
    /// the embedded uncompressed CSVs (default), and a user-supplied zip
    /// holding flat <c>clim_*.csv</c> entries.
    ///
    /// <para>Files are semicolon-separated with dot decimals. A first line
    /// whose leading cell is <c>label</c>, <c>hour</c> or <c>orientation</c>
    /// marks a leading label column, which is then dropped from every data
    /// row. The first line is always treated as a header.</para>
    /// </summary>
    public sealed class ClimateFiles
    {
        private static readonly Assembly _asm = typeof(ClimateFiles).Assembly;
        private const string EmbeddedPrefix = "DataHub.uncompressed.";

        /// <summary>
        /// Lazy defaults to thread-safe creation, so all callers share one embedded instance.
        /// Resources are read on every Load call, not cached.
        /// </summary>
        private static readonly Lazy<ClimateFiles> _embedded =
            new(() => new ClimateFiles(relative => EmbeddedReader(relative)));

        private readonly Func<string, string[]> _readLines;
        private ClimateFiles(Func<string, string[]> readLines) => _readLines = readLines;

        /// <summary>
        /// Default climate source: a singleton over the embedded climate set.
        /// </summary>
        public static ClimateFiles Embedded() => _embedded.Value;

        private static readonly ConcurrentDictionary<string, ClimateFiles> _zipCache
            = new();

        /// <summary>
        /// A climate source over a user-supplied zip of flat
        /// <c>clim_*.csv</c> entries. All entries are read at construction;
        /// instances are cached per resolved path + timestamp.
        /// </summary>
        /// <exception cref="ClimateFileException">missing or unreadable file</exception>
        public static ClimateFiles FromZip(string path)
        {
            // This is checked before GetFullPath so that a null or missing path gets the readable
            // message, not a framework exception.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new ClimateFileException($"Climate file not found: {path}");

            string canonical;
            DateTime stamp;
            try
            {
                canonical = Path.GetFullPath(path);
                stamp = File.GetLastWriteTimeUtc(canonical);
            }
            catch (Exception ex)
            {
                // Bad path syntax or access errors from resolving the path surface as
                // ClimateFileException.
                throw new ClimateFileException($"Cannot resolve climate file: {path}", ex);
            }

            // The timestamp is part of the key, so a rewritten file gets a fresh entry. Entries
            // for older timestamps are never removed.
            var key = $"{canonical}|{stamp.Ticks.ToString(CultureInfo.InvariantCulture)}";
            // GetOrAdd stores nothing when the factory throws, so a failed read is retried on the
            // next call. Under concurrency the factory may run more than once for one key, but
            // only one instance is kept.
            return _zipCache.GetOrAdd(key, _ =>
            {
                Dictionary<string, string[]> entries;
                try
                {
                    entries = LoadZipEntries(canonical);
                }
                catch (Exception ex)
                {
                    // The message shows the path as the caller gave it, while the inner exception
                    // keeps the cause.
                    throw new ClimateFileException($"Cannot read climate file: {path}", ex);
                }
                // A name absent from the zip yields null, and every loader turns that into
                // all-zero output. The embedded reader throws instead.
                return new ClimateFiles(name => entries.TryGetValue(name, out var lines) ? lines : null);
            });
        }

        // --- Monthly rows ---
        /// <summary><c>clim_outdoortemp.csv</c>: up to 12 monthly values.</summary>
        public double[] LoadOutdoorTemp() => LoadRow("clim_outdoortemp.csv");

        /// <summary><c>clim_groundtemp.csv</c>: up to 12 monthly values.</summary>
        public double[] LoadGroundTemp() => LoadRow("clim_groundtemp.csv");

        /// <summary><c>clim_windspeed.csv</c>: up to 12 monthly values.</summary>
        public double[] LoadWindSpeed() => LoadRow("clim_windspeed.csv");

        // --- Shading / solar tables, 12 month columns ---
        /// <summary><c>clim_anglefactor.csv</c>: 31 rows by 12 month columns.</summary>
        public double[,] LoadAngleFactor()
            => LoadTable("clim_anglefactor.csv", 31, 12);

        /// <summary><c>clim_nighthours.csv</c>: up to 12 monthly night hours.</summary>
        public double[] LoadNightHours()
            => LoadRow("clim_nighthours.csv");

        /// <summary><c>clim_sunins.csv</c>: 31 day rows by 12 month columns.</summary>
        public double[,] LoadSunIns()
            => LoadTable("clim_sunins.csv", 31, 12);

        /// <summary>
        /// <c>clim_meanlux.csv</c>: 24 hourly rows by 12 month columns.
        /// </summary>
        public double[,] LoadMeanLux()
            => LoadTable("clim_meanlux.csv", 24, 12);

        /// <summary>
        /// <c>clim_shad_horiz_{angle}.csv</c>: 11 height rows by 12 month
        /// columns.
        /// </summary>
        public double[,] LoadShadHoriz(int angle)
            => LoadTable($"clim_shad_horiz_{angle}.csv", 11, 12);

        /// <summary>
        /// <c>clim_shad_overhang_{angle}.csv</c>: 31 rows by 12 month columns.
        /// </summary>
        public double[,] LoadShadOverhang(int angle)
            => LoadTable($"clim_shad_overhang_{angle}.csv", 31, 12);

        /// <summary>
        /// <c>clim_shad_sidefinsouth_{angle}.csv</c>: 11 height rows by 12
        /// month columns.
        /// </summary>
        public double[,] LoadShadSidefinSouth(int angle)
            => LoadTable($"clim_shad_sidefinsouth_{angle}.csv", 11, 12);

        /// <summary>
        /// <c>clim_shad_sidefinnorth_{angle}.csv</c>: 11 height rows by 12
        /// month columns.
        /// </summary>
        public double[,] LoadShadSidefinNorth(int angle)
            => LoadTable($"clim_shad_sidefinnorth_{angle}.csv", 11, 12);

        /// <summary>
        /// <c>clim_shad_depth_{depth}.csv</c>: 11 height rows by 12 month
        /// columns.
        /// </summary>
        public double[,] LoadShadDepth(int depth)
            => LoadTable($"clim_shad_depth_{depth}.csv", 11, 12);

        /// <summary>
        /// <c>clim_shad_solar.csv</c>: 11 height rows by 12 month columns.
        /// </summary>
        public double[,] LoadShadSolar()
            => LoadTable("clim_shad_solar.csv", 11, 12);

        // --- Hourly series ---
        /// <summary>
        /// Hourly temperature: dry column 4, 8760 hourly values.
        /// </summary>
        public double[] LoadHourlyTemp() => LoadDryColumn(4);

        /// <summary>
        /// Hourly global irradiance: dry column 6, 8760 hourly values.
        /// </summary>
        public double[] LoadHourlyGlobalIrr() => LoadDryColumn(6);

        /// <summary>
        /// Hourly diffuse illuminance: dry column 9, 8760 hourly values.
        /// </summary>
        public double[] LoadHourlyDiffuseIllum() => LoadDryColumn(9);

        /// <summary>
        /// Hourly wind speed: dry column 11, 8760 hourly values.
        /// </summary>
        public double[] LoadHourlyWindSpeed() => LoadDryColumn(11);

        private static string[] EmbeddedReader(string fileName)
        {
            var resource = EmbeddedPrefix + fileName;
            // A missing embedded resource is a build error, not user input. So it throws
            // InvalidOperationException, not ClimateFileException.
            using var s = _asm.GetManifestResourceStream(resource)
                ?? throw new InvalidOperationException($"Embedded climate resource '{resource}' not found in {_asm.GetName().Name}.");
            using var sr = new StreamReader(s);
            var lines = new List<string>();
            string? line;
            while ((line = sr.ReadLine()) != null) lines.Add(line);
            return lines.ToArray();
        }

        private static Dictionary<string, string[]> LoadZipEntries(string path)
        {
            // Entry.Name drops any folder path and matching ignores case. So "a/clim_x.csv" and
            // "b/CLIM_X.csv" collide, and the later entry wins.
            var result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            using var fs = File.OpenRead(path);
            using var zip = new ZipArchive(fs, ZipArchiveMode.Read, leaveOpen: false);
            foreach (var entry in zip.Entries)
            {
                // Directory entries have an empty Name.
                if (string.IsNullOrEmpty(entry.Name)) continue; // directory entry
                using var s = entry.Open();
                using var sr = new StreamReader(s);
                var lines = new List<string>();
                string? line;
                while ((line = sr.ReadLine()) != null) lines.Add(line);
                result[entry.Name] = lines.ToArray();
            }
            return result;
        }

        // DRY_2014-2023.csv: a header line, then hourly rows, semicolon-
        // separated with dot decimals. At most the first 8760 data lines are
        // read; unparsable or missing cells stay 0.
        private double[] LoadDryColumn(int col)
        {
            // 8760 = 365 days * 24 hours. Hours past the end of the file stay 0.
            var arr = new double[8760];
            var lines = _readLines("DRY_2014-2023.csv");
            if (lines is null) return arr; // filename missing in an external zip
            // Line 0 is the header, so data line i is lines[i + 1]. With no lines the bound is -1
            // and nothing is read. With 8761 or more lines, exactly 8760 rows are taken.
            for (int i = 0; i < Math.Min(8760, lines.Length - 1); i++)
            {
                // Unlike ParseCsvLine, this split keeps empty cells and never drops a label
                // column. Column indexes here are positional in the raw row.
                var tokens = lines[i + 1].Split(';');
                // Short rows leave this hour at 0 rather than failing.
                if (tokens.Length <= col) continue;
                if (double.TryParse(tokens[col], NumberStyles.Any,
                        CultureInfo.InvariantCulture, out var v))
                    arr[i] = v;
            }
            return arr;
        }

        // A single data row after the header line, up to 12 values.
        private double[] LoadRow(string fileName)
        {
            // Always 12 long. Missing months are 0 and extra cells are ignored.
            var arr = new double[12];
            var lines = _readLines(fileName);
            // A header plus at least one data row is needed; otherwise all 12 months stay 0.
            if (lines is null || lines.Length < 2) return arr;
            // Only the header decides on the label column. Its first cell is dropped from the data
            // row even if it is numeric.
            var skipFirst = ShouldSkipFirst(lines[0]);
            var cells = ParseCsvLine(lines[1], skipFirst);
            for (int m = 0; m < Math.Min(12, cells.Length); m++) arr[m] = cells[m];
            return arr;
        }

        // Fixed-size table after the header line; surplus rows and columns
        // are ignored, missing ones stay 0.
        private double[,] LoadTable(string fileName, int rows, int cols)
        {
            var arr = new double[rows, cols];
            var lines = _readLines(fileName);
            // A header-only file gives a loop bound of 0, so the table stays all zeros.
            if (lines is null || lines.Length == 0) return arr;

            var skipFirst = ShouldSkipFirst(lines[0]);
            // Example: 40 lines for a 31-row table gives min(31, 39) = 31 rows, and lines 32 to 39
            // are ignored.
            for (int i = 0; i < Math.Min(rows, lines.Length - 1); i++)
            {
                var cells = ParseCsvLine(lines[i + 1], skipFirst);
                for (int j = 0; j < Math.Min(cols, cells.Length); j++)
                    arr[i, j] = cells[j];
            }
            return arr;
        }

        private static double[] ParseCsvLine(string line, bool skipFirst)
        {
            // Empty cells are dropped before indexing, so an empty cell moves every later value
            // one column to the left. Keep this in mind when editing source files.
            var cells = line.Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (skipFirst && cells.Length > 0)
                cells = cells.Skip(1).ToArray();
            var arr = new double[cells.Length];
            for (int i = 0; i < cells.Length; i++)
                if (double.TryParse(cells[i], NumberStyles.Any, CultureInfo.InvariantCulture, out var v))
                    arr[i] = v;
            return arr;
        }

        // A header whose first cell is a known label column name marks a
        // leading label column to skip in every data row.
        private static bool ShouldSkipFirst(string headerLine)
        {
            if (string.IsNullOrEmpty(headerLine)) return false;
            // The BOM is trimmed in case the reader left it on the first cell. Lowercasing lets
            // "Label" or "HOUR" match too.
            var first = headerLine.TrimStart('\uFEFF').Split(';').FirstOrDefault()?.ToLowerInvariant();
            return first is "label" or "hour" or "orientation";
        }
    }

    /// <summary>Climate source failure with a user-presentable message.</summary>
    public sealed class ClimateFileException : Exception
    {
        public ClimateFileException(string message) : base(message) { }
        public ClimateFileException(string message, Exception inner) : base(message, inner) { }
    }
}
