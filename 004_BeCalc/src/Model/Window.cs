using System.Xml.Linq;
using BeCalc.Enums;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>
/// Window occurrence (Excel 4.0 FONSTER). Optional shading and Overtemp flag are resolved.
/// </summary>
public sealed class Window
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public double UValue { get; set; } // u
    public int Part { get; set; }
    /// <summary>
    /// NaN, not zero, marks an absent dimension, so callers must test with double.IsNaN.
    /// </summary>
    public double TdIn { get; set; } = double.NaN; // Invändig dimension for simple VINDOW (NaN = not used)
    public double TdOut { get; set; } = double.NaN; // Utvändig dimension for simple VINDOW (NaN = not used)
    public double BFactor { get; set; } = 1.0; // has_b (typically 0 for windows with thermal barrier)
    public int Count { get; set; } = 1;
    public double OrientationDegrees { get; set; } = 180; // orient as 0–360 degrees (0=north, 90=east, 180=south, 270=west)
    /// <summary>
    /// Must stay consistent with OrientationDegrees. Both are set from the same parsed orient
    /// string.
    /// </summary>
    public Orientation Orientation { get; set; } = Orientation.South; // derived climate-grid bucket
    public double Slope { get; set; } = 90; // Angle to horizontal in degrees: 90 = vertical, 0 = horizontal
    public double FrameFactor { get; set; } // ff
    public double SolarGainCoef { get; set; } // g
    public double ShadingFactor { get; set; } = 1.0; // fc (fallback if Shading not provided)
    public bool Overtemp { get; set; } // ot
    public Shading? Shading { get; set; }

    public static Window FromXElement(XElement el, Dictionary<string, Shading> shadings) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        UValue = el.Dbl("u"),
        Part = el.Int("part"),
        TdIn = el.DblOrNaN("td_in"),
        TdOut = el.DblOrNaN("td_out"),
        BFactor = el.Dbl("has_b", 1.0),
        Count = el.Int("no", 1),
        OrientationDegrees = ParseOrientationDegrees(el.Str("orient")),
        Orientation = OrientationFromDegrees(ParseOrientationDegrees(el.Str("orient"))),
        Slope = el.Dbl("slope", 90),
        FrameFactor = el.Dbl("ff"),
        SolarGainCoef = el.Dbl("g"),
        ShadingFactor = el.Dbl("fc", 1.0),
        Overtemp = el.Bool("ot"),
        Shading = ResolveSingle(el, "has_shading", shadings),
    };

    // Version 3–4.0 files may store orientation as a legacy string code. We accept common imports:
    // cardinal/ordinal letters ("N"/"NE"/"SV"/...), plain "H" for horizontal skylights, or numeric
    // degrees (0–360) from newer exports.
    private static double ParseOrientationDegrees(string s)
    {
        s = (s ?? "").Trim();
        if (double.TryParse(s, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var d))
            return ((d % 360) + 360) % 360;
        return ParseOrientationCode(s);
    }

    private static double ParseOrientationCode(string s)
    {
        s = s.ToLowerInvariant().Trim();
        // Checked before the letter scan, because "h" alone would otherwise fall through to south.
        if (s is "h" or "horiz") return 0; // horizontal skylight faces up
        bool north = s.Contains('n');
        bool south = s.Contains('s');
        bool west = s.Contains('v') || s.Contains('w'); // Swedish "väster"
        // An empty code has no recognised letter, so it falls through to the south default.
        bool east = s.Contains('ø') || s.Contains('ö') || s.Contains('e');
        // Combined directions are tested before single ones, so "se" gives 135 and not 180.
        if (north && east) return 45;
        if (south && east) return 135;
        if (south && west) return 225;
        if (north && west) return 315;
        if (north) return 0;
        if (south) return 180;
        if (east) return 90;
        if (west) return 270;
        // A code with no recognised letter defaults to south.
        return 180;
    }

    public static Orientation OrientationFromDegrees(double deg)
    {
        deg = ((deg % 360) + 360) % 360;
        // Math.Round rounds half to even, so 22.5 gives North and 67.5 gives East. For example,
        // 337.5 rounds to 8, and mod 8 gives North.
        int bucket = (int)Math.Round(deg / 45.0) % 8;
        return bucket switch
        {
            0 => Orientation.North,
            1 => Orientation.NorthEast,
            2 => Orientation.East,
            3 => Orientation.SouthEast,
            4 => Orientation.South,
            5 => Orientation.SouthWest,
            6 => Orientation.West,
            7 => Orientation.NorthWest,
            _ => Orientation.South,
        };
    }

    private static T? ResolveSingle<T>(XElement el, string refEl, Dictionary<string, T> dict) where T : class
    {
        var v = el.Element(refEl)?.Value?.Trim();
        // Both empty and "$" mean "no reference".
        if (string.IsNullOrEmpty(v) || v == "$") return null;
        // An unknown id resolves to null instead of throwing.
        return dict.TryGetValue(v, out var found) ? found : null;
    }
}
