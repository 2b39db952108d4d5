/*
 * Maps one lighting-load XML element to typed properties. Getters parse child text with the
 * invariant culture and fall back to a default when the child is missing or unparseable, and
 * setters rewrite the child through SetElementValue. Most numbers default to 0, but two have
 * non-zero fallbacks. The control type is normalised to upper case only when it is read.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class LightLoadWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public LightLoadWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Sfb { get => element.Element("sfb")?.Value ?? ""; set => element.SetElementValue("sfb", value); }
        public double Area { get => ParseDouble(element.Element("area")?.Value); set => element.SetElementValue("area", value.ToString(Inv)); }

        public double IlluminanceMin { get => ParseDouble(element.Element("gen_min")?.Value); set => element.SetElementValue("gen_min", value.ToString(Inv)); }
        public double IlluminanceMax { get => ParseDouble(element.Element("gen_max")?.Value); set => element.SetElementValue("gen_max", value.ToString(Inv)); }
        /// <summary>
        /// A missing or unparseable "light" child reads as 300, not 0. An explicitly stored "0"
        /// still reads as 0.
        /// </summary>
        public double IlluminanceSetpoint { get => ParseDouble(element.Element("light")?.Value, 300); set => element.SetElementValue("light", value.ToString(Inv)); }
        public double DaylightFactor { get => ParseDouble(element.Element("df")?.Value); set => element.SetElementValue("df", value.ToString(Inv)); }
        /// <summary>
        /// Falls back to 1 rather than 0 when "fo" is absent or unparseable.
        /// </summary>
        public double OccupancyFactor { get => ParseDouble(element.Element("fo")?.Value, 1); set => element.SetElementValue("fo", value.ToString(Inv)); }
        public double TaskLighting { get => ParseDouble(element.Element("work")?.Value); set => element.SetElementValue("work", value.ToString(Inv)); }
        public double OtherLighting { get => ParseDouble(element.Element("other")?.Value); set => element.SetElementValue("other", value.ToString(Inv)); }
        public double StandbyPower { get => ParseDouble(element.Element("stand_by")?.Value); set => element.SetElementValue("stand_by", value.ToString(Inv)); }
        public double NightLighting { get => ParseDouble(element.Element("night")?.Value); set => element.SetElementValue("night", value.ToString(Inv)); }
        /// <summary>
        /// The getter upper-cases with the invariant culture, but the setter stores the value
        /// unchanged. Writing "abc" therefore leaves "abc" in the XML and reads back as "ABC". A
        /// missing child reads as "".
        /// </summary>
        public string ControlType { get => (element.Element("has_reg")?.Value ?? "").ToUpperInvariant(); set => element.SetElementValue("has_reg", value); }

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts forms such as "1,234.5" (read as
        /// 1234.5) and "(5)" (read as -5). Any other failure returns the supplied default.
        /// </summary>
        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
