/*
 * Wraps a transparent construction element and reads and writes its child elements as strings,
 * numbers and .T./.F. flags; apart from the Shading reference, the XElement is the only state.
 * Orientation is stored either as a compass code or as numeric degrees. The static helpers check
 * input, convert it to the stored form, format it for display and map codes to degrees, and
 * OrientationDegrees combines them. TotalArea and HtWK multiply the parsed values, so a missing
 * numeric child uses that property's default.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class TranspConstructWrapper : WrapperBase
{
    /// <summary>
    /// Lowercase codes that IsValidOrientation accepts; both the 'v'/'ø' and 'w'/'e' letter sets
    /// appear, and CompassToDegrees maps both.
    /// </summary>
    public static readonly string[] AllowedOrientationCodes =
        { "n", "nø", "ø", "sø", "s", "sv", "v", "nv", "h", "ne", "e", "se", "sw", "w", "nw", "horiz" };

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public TranspConstructWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    public string Name   { get => _el.Element("id")?.Value ?? "";   set => _el.SetElementValue("id",  value); }
    /// <summary>
    /// An absent or unparseable "no" counts as 1, so TotalArea and HtWK still use the area once.
    /// </summary>
    public int    Count  { get => int.TryParse(_el.Element("no")?.Value, out var n) ? n : 1; set => _el.SetElementValue("no",  value.ToString(Inv)); }

    public string Orientation
    {
        get => _el.Element("orient")?.Value ?? "s";
        set => _el.SetElementValue("orient", value);
    }

    public double OrientationDegrees
    {
        get
        {
            var raw = _el.Element("orient")?.Value;
            // Numeric text takes priority over a code; a missing element gives null, which
            // CompassToDegrees turns into 180.
            if (double.TryParse(raw, NumberStyles.Any, Inv, out var deg))
                return Normalize(deg);
            return CompassToDegrees(raw);
        }
        set => _el.SetElementValue("orient", Normalize(value).ToString("0.#", Inv));
    }

    /// <summary>
    /// Handles negative values and values past a full turn: -90 gives 270 and 450 gives 90.
    /// </summary>
    private static double Normalize(double deg) => ((deg % 360) + 360) % 360;

    public static bool IsValidOrientation(string value)
    {
        var t = (value ?? "").Trim();
        if (t.Length == 0) return false;
        if (double.TryParse(t, NumberStyles.Any, Inv, out _)) return true;
        return ((ReadOnlySpan<string>)AllowedOrientationCodes).Contains(t.ToLowerInvariant());
    }

    public static string ToModelOrientation(string value)
    {
        var t = (value ?? "").Trim();
        if (t.Length == 0) return t;
        // Degrees are normalized and written with at most one decimal, so "-90" becomes "270"; any
        // other text is only lowercased, not checked against the allowed codes.
        if (double.TryParse(t.Replace(',', '.'), NumberStyles.Float, Inv, out var deg))
            return Normalize(deg).ToString("0.#", Inv);
        return t.ToLowerInvariant();
    }

    public static string DisplayOrientation(string value)
    {
        var t = (value ?? "").Trim();
        if (t.Length == 0) return t;
        // Numeric degrees are kept intact for display.
        if (double.TryParse(t, NumberStyles.Any, Inv, out _)) return t;
        return t.ToUpperInvariant();
    }

    public static double CompassToDegrees(string code)
    {
        var c = (code ?? "").ToLowerInvariant().Trim();
        if (c.Length == 0) return 180;
        // Without this check, "h" and "horiz" contain none of the letters tested below and would
        // fall through to 180.
        if (c == "h" || c == "horiz") return 0;

        bool hasN  = c.Contains('n');
        bool hasS  = c.Contains('s');
        bool hasW  = c.Contains('v') || c.Contains('w');
        bool hasE  = c.Contains('ø') || c.Contains('e');
        // Two-letter combinations are tested before single letters, so "sv" or "sw" gives 225
        // rather than 180.
        if (hasN && hasE) return 45;
        if (hasS && hasE) return 135;
        if (hasS && hasW) return 225;
        if (hasN && hasW) return 315;
        if (hasN) return 0;
        if (hasS) return 180;
        if (hasE) return 90;
        if (hasW) return 270;
        return 180;
    }

    public double Slope           { get => ParseDouble(_el.Element("slope")?.Value, 90);  set => _el.SetElementValue("slope",    value.ToString(Inv)); }
    public double Area            { get => ParseDouble(_el.Element("area")?.Value);        set => _el.SetElementValue("area",      value.ToString(Inv)); }
    public double UValue          { get => ParseDouble(_el.Element("u")?.Value);           set => _el.SetElementValue("u",         value.ToString(Inv)); }
    public double BFactor         { get => ParseDouble(_el.Element("has_b")?.Value, 1.0);  set => _el.SetElementValue("has_b",     value.ToString(Inv)); }
    public double FrameFactor     { get => ParseDouble(_el.Element("ff")?.Value);          set => _el.SetElementValue("ff",        value.ToString(Inv)); }
    public double GValue          { get => ParseDouble(_el.Element("g")?.Value);           set => _el.SetElementValue("g",         value.ToString(Inv)); }
    public double ShadingFactor   { get => ParseDouble(_el.Element("fc")?.Value, 1.0);     set => _el.SetElementValue("fc",        value.ToString(Inv)); }
    /// <summary>
    /// Only the exact text ".T." reads as true.
    /// </summary>
    public bool   Overtemp        { get => _el.Element("ot")?.Value == ".T."; set => _el.SetElementValue("ot",        value ? ".T." : ".F."); }
    public string ShadingRid      { get => _el.Element("has_shading")?.Value ?? "$"; set => _el.SetElementValue("has_shading", value); }
    /// <summary>
    /// A plain property that is not stored in the element; it stays null until assigned.
    /// </summary>
    public ShadingWrapper? Shading { get; set; }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;

    public double TotalArea()     => Count * Area;
    /// <summary>
    /// Example: Count 2, Area 1.5, UValue 1.2 and a missing has_b (1.0) give 3.6.
    /// </summary>
    public double HtWK()         => Count * Area * UValue * BFactor;
}
