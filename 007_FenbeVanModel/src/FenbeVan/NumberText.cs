/*
 * Rewrites loosely typed number text so that the given culture's parser accepts it, then parses it
 * as a double. Whitespace is stripped, and a guess is made about whether '.' and ',' are decimal
 * or grouping marks.
 */
using System.Globalization;
using System.Linq;

namespace FenbeVan;

public static class NumberText
{
    public static string Normalize(string input, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(input)) return input ?? "";
        var s = new string(input.Where(c => !char.IsWhiteSpace(c)).ToArray());
        if (s.Length == 0) return "";
        // This is the culture's decimal mark, with ',' as the fallback.
        var decimalSep = culture.NumberFormat.NumberDecimalSeparator.FirstOrDefault(',');
        var dots = s.Count(c => c == '.');
        var commas = s.Count(c => c == ',');
        if (dots > 0 && commas > 0)
        {
            // With both marks present, the one that occurs last is the decimal mark. For example,
            // "1.234,5" becomes "1234" plus the culture's decimal mark plus "5".
            var decimalDotSide = s.LastIndexOf('.') > s.LastIndexOf(',');
            var decimalChar = decimalDotSide ? '.' : ',';
            var groupChar = decimalChar == '.' ? ',' : '.';
            return s.Replace(groupChar.ToString(), "").Replace(decimalChar, decimalSep);
        }
        // Two or more of the same mark, as in "1.234.567", are treated as grouping only and become
        // "1234567".
        if (dots + commas > 1)
        {
            return s.Replace(".", "").Replace(",", "");
        }
        if (dots + commas == 1)
        {
            var sep = dots == 1 ? '.' : ',';
            var index = s.IndexOf(sep);
            var suffix = s[(index + 1)..];
            // A lone non-culture mark that is followed by exactly three digits counts as grouping.
            // In en-US, "1,234" becomes "1234" and "1,5" becomes "1.5".
            var likelyThousands = sep != decimalSep && index > 0 && suffix.Length == 3 && suffix.All(char.IsAsciiDigit);
            return likelyThousands ? s.Remove(index, 1) : s.Replace(sep, decimalSep);
        }
        return s;
    }

    public static bool TryParse(string input, CultureInfo culture, out double value) =>
        double.TryParse(Normalize(input, culture), NumberStyles.Any, culture, out value);

    public static double ParseOrThrow(string input, CultureInfo culture) =>
        double.Parse(Normalize(input, culture), NumberStyles.Any, culture);
}
