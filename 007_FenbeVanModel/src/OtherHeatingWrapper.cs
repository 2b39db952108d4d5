/*
 * Gives typed access to one heating element. Name and doc are plain strings that read as "" when
 * missing. The four numbers are parsed with the invariant culture and read as 0 when absent or
 * unparseable. Setters write through SetElementValue using the invariant culture, so a value read
 * back matches the value written.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class OtherHeatingWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public OtherHeatingWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Doc { get => element.Element("doc")?.Value ?? ""; set => element.SetElementValue("doc", value); }
        public double AFracHeat { get => ParseDouble(element.Element("a_frac_heat")?.Value); set => element.SetElementValue("a_frac_heat", value.ToString(Inv)); }
        public double AFrac { get => ParseDouble(element.Element("a_frac")?.Value); set => element.SetElementValue("a_frac", value.ToString(Inv)); }
        public double Efficiency { get => ParseDouble(element.Element("ny")?.Value); set => element.SetElementValue("ny", value.ToString(Inv)); }
        public double AirFlow { get => ParseDouble(element.Element("air_flow")?.Value); set => element.SetElementValue("air_flow", value.ToString(Inv)); }

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts thousands separators, signs,
        /// exponents and parentheses. Any other failure yields the default, which is 0 for every
        /// property here.
        /// </summary>
        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
