/*
 * Wraps one PV panel element, covering its geometry, shading inputs and output values. Getters
 * read child text and parse numbers with the invariant culture, falling back to a default when the
 * text is missing or bad. Setters write through SetElementValue. Two properties have non-zero
 * fallbacks: the orientation string and the efficiency.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class PvPanelWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public PvPanelWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Sfb { get => element.Element("sfb")?.Value ?? ""; set => element.SetElementValue("sfb", value); }
        public double Area { get => ParseDouble(element.Element("area")?.Value); set => element.SetElementValue("area", value.ToString(Inv)); }
        /// <summary>
        /// A missing or empty "orient" child reads as "s". The setter stores any value as given, so
        /// setting "" reads back as "s". Setting null removes the child through SetElementValue,
        /// which also reads back as "s".
        /// </summary>
        public string Orient
        {
            get => element.Element("orient")?.Value is { Length: > 0 } v ? v : "s";
            set => element.SetElementValue("orient", value);
        }
        public double Slope { get => ParseDouble(element.Element("slope")?.Value); set => element.SetElementValue("slope", value.ToString(Inv)); }
        public double Horizon { get => ParseDouble(element.Element("horizon")?.Value); set => element.SetElementValue("horizon", value.ToString(Inv)); }
        public double SidefinLeft { get => ParseDouble(element.Element("sidefin_left")?.Value); set => element.SetElementValue("sidefin_left", value.ToString(Inv)); }
        public double SidefinRight { get => ParseDouble(element.Element("sidefin_right")?.Value); set => element.SetElementValue("sidefin_right", value.ToString(Inv)); }
        public double PeakPower { get => ParseDouble(element.Element("peak_power")?.Value); set => element.SetElementValue("peak_power", value.ToString(Inv)); }
        /// <summary>
        /// Falls back to 0.85 when "efficiency" is absent or unparseable. Every other number in
        /// this class falls back to 0.
        /// </summary>
        public double SystemEfficiency { get => ParseDouble(element.Element("efficiency")?.Value, 0.85); set => element.SetElementValue("efficiency", value.ToString(Inv)); }

        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
