/*
 * Wraps an opaque construction element and derives two quantities from its children. HtWK
 * multiplies area, U and b. TabW multiplies area and U by a temperature difference, taking the
 * temperatures from the element or from caller defaults. Both re-read the properties from the XML
 * on every call.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class OpaqueConstructWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public OpaqueConstructWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Sfb { get => element.Element("sfb")?.Value ?? ""; set => element.SetElementValue("sfb", value); }
        public double Area { get => ParseDouble(element.Element("area")?.Value); set => element.SetElementValue("area", value.ToString(Inv)); }
        public double UValue { get => ParseDouble(element.Element("u")?.Value); set => element.SetElementValue("u", value.ToString(Inv)); }
        /// <summary>
        /// Defaults to 1 when "has_b" is absent or unparseable. A negative value makes TabW return
        /// 0.
        /// </summary>
        public double BFactor { get => ParseDouble(element.Element("has_b")?.Value, 1); set => element.SetElementValue("has_b", value.ToString(Inv)); }
        /// <summary>
        /// Uses int.TryParse, so only plain integers parse; text such as "2.0" reads as 0.
        /// </summary>
        public int Part { get => int.TryParse(element.Element("part")?.Value, out int v) ? v : 0; set => element.SetElementValue("part", value.ToString(Inv)); }
        public string TdIn { get => element.Element("td_in")?.Value ?? ""; set => element.SetElementValue("td_in", value); }
        public string TdOut { get => element.Element("td_out")?.Value ?? ""; set => element.SetElementValue("td_out", value); }

        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out double v) ? v : @default;

        /// <summary>
        /// Example: area 10, U 0.3 and a missing "has_b" (so b = 1) give 10 × 0.3 × 1 = 3.
        /// </summary>
        public double HtWK() => Area * UValue * BFactor;

        /// <summary>
        /// The element's own temperatures replace the defaults only when they parse as numbers.
        /// Only a positive difference counts, and b is used only as the sign gate, not as a
        /// multiplier. Example: TdIn "20", an empty TdOut with default 5, area 10 and U 0.3 give 10
        /// × 0.3 × 15 = 45; with tin 5 and tout 20 the result is 0.
        /// </summary>
        public double TabW(double defaultTdIn, double defaultTdOut)
        {
            if (BFactor < 0) return 0;
            double tin = double.TryParse(TdIn, System.Globalization.NumberStyles.Any, Inv, out double a) ? a : defaultTdIn;
            double tout = double.TryParse(TdOut, System.Globalization.NumberStyles.Any, Inv, out double b) ? b : defaultTdOut;
            double dt = tin - tout;
            return dt > 0 ? Area * UValue * dt : 0;
        }
    }
}
