/*
 * Reads typed values from named child elements of an XElement, falling back to a default, or to
 * NaN, when the child is missing or its text doesn't parse. Doubles parse with invariant culture
 * after commas become dots. Booleans accept ".T.", "1" or "true".
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace BeCalc.Serialization;

public static class XElementExtensions
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // -------- string / double / int / bool / enum ---------

    public static string Str(this XElement el, string name, string @default = "") =>
        el.Element(name)?.Value ?? @default;

    public static double Dbl(this XElement el, string name, double @default = 0)
    {
        var v = el.Element(name)?.Value;
        if (v == null) return @default;
        // Comma becomes the decimal point, so "3,5" and "3.5" both give 3.5.
        v = v.Replace(',', '.').Trim();
        return double.TryParse(v, NumberStyles.Any, Inv, out var d) ? d : @default;
    }

    public static double DblOrNaN(this XElement el, string name)
    {
        var v = el.Element(name)?.Value;
        // Empty text, whitespace or a lone "$" reads as NaN instead of a number.
        if (string.IsNullOrWhiteSpace(v) || v == "$") return double.NaN;
        v = v.Replace(',', '.').Trim();
        return double.TryParse(v, NumberStyles.Any, Inv, out var d) ? d : double.NaN;
    }

    public static int Int(this XElement el, string name, int @default = 0)
    {
        var v = el.Element(name)?.Value;
        return v != null && int.TryParse(v, out var i) ? i : @default;
    }

    public static bool Bool(this XElement el, string name)
    {
        var v = el.Element(name)?.Value?.Trim();
        // A missing child gives false, as does any other text such as "0" or "yes".
        return v == ".T." || v == "1" || v?.ToLower() == "true";
    }

    public static bool BoolDefault(this XElement el, string name, bool @default)
    {
        var v = el.Element(name)?.Value?.Trim();
        // Unlike Bool, a missing or empty child yields the supplied default.
        if (string.IsNullOrEmpty(v)) return @default;
        return v == ".T." || v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    public static T Enum<T>(this XElement el, string name, T @default = default) where T : struct, Enum
    {
        // Surrounding dots and underscores are dropped, so ".LOW_HIGH." matches a member named
        // LowHigh, ignoring case.
        var v = el.Element(name)?.Value?.Trim().Trim('.');
        if (string.IsNullOrEmpty(v)) return @default;
        v = v.Replace("_", "");
        return System.Enum.TryParse<T>(v, true, out var e) ? e : @default;
    }
}
