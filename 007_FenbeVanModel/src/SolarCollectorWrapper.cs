/*
 * Wraps one solar collector element: its geometry, shading, performance coefficients, loop and
 * tube figures, auxiliary power and type. Getters read child text and parse numbers with the
 * invariant culture, defaulting to 0 when the text is missing or unparseable. Setters write back
 * through SetElementValue. The orientation and type strings have their own fallbacks, and the type
 * is upper-cased only when read.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class SolarCollectorWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public SolarCollectorWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Sfb { get => element.Element("sfb")?.Value ?? ""; set => element.SetElementValue("sfb", value); }
        public double Area { get => ParseDouble(element.Element("area")?.Value); set => element.SetElementValue("area", value.ToString(Inv)); }
        public string Orient
        {
            // A missing or empty "orient" child reads as "s". Any stored non-empty text is
            // returned unchanged, without case folding.
            get => element.Element("orient")?.Value is { Length: > 0 } v ? v : "s";
            set => element.SetElementValue("orient", value);
        }
        public double Slope { get => ParseDouble(element.Element("slope")?.Value); set => element.SetElementValue("slope", value.ToString(Inv)); }
        public double Horizon { get => ParseDouble(element.Element("horizon")?.Value); set => element.SetElementValue("horizon", value.ToString(Inv)); }
        public double SidefinLeft { get => ParseDouble(element.Element("sidefin_left")?.Value); set => element.SetElementValue("sidefin_left", value.ToString(Inv)); }
        public double SidefinRight { get => ParseDouble(element.Element("sidefin_right")?.Value); set => element.SetElementValue("sidefin_right", value.ToString(Inv)); }
        /// <summary>
        /// The property name does not match the XML element name: it reads and writes the child
        /// "ny0".
        /// </summary>
        public double Eta0 { get => ParseDouble(element.Element("ny0")?.Value); set => element.SetElementValue("ny0", value.ToString(Inv)); }
        public double HeatLossCoef { get => ParseDouble(element.Element("heat_loss_coef")?.Value); set => element.SetElementValue("heat_loss_coef", value.ToString(Inv)); }
        public double HeatLossCoef2 { get => ParseDouble(element.Element("heat_loss_coef2")?.Value); set => element.SetElementValue("heat_loss_coef2", value.ToString(Inv)); }
        public double AngleFactor { get => ParseDouble(element.Element("ang_fac")?.Value); set => element.SetElementValue("ang_fac", value.ToString(Inv)); }
        public double LoopEfficiency { get => ParseDouble(element.Element("ny_loop")?.Value); set => element.SetElementValue("ny_loop", value.ToString(Inv)); }
        public double TubeLength { get => ParseDouble(element.Element("tube_length")?.Value); set => element.SetElementValue("tube_length", value.ToString(Inv)); }
        /// <summary>
        /// The property name does not match the XML element name: it reads and writes the child
        /// "heat_loss".
        /// </summary>
        public double TubeHeatLoss { get => ParseDouble(element.Element("heat_loss")?.Value); set => element.SetElementValue("heat_loss", value.ToString(Inv)); }
        public double PumpPower { get => ParseDouble(element.Element("pump")?.Value); set => element.SetElementValue("pump", value.ToString(Inv)); }
        public double StandbyPower { get => ParseDouble(element.Element("stand_by")?.Value); set => element.SetElementValue("stand_by", value.ToString(Inv)); }
        /// <summary>
        /// Only a missing child reads as ".K_TYPE.". An empty child reads as "", because ?? only
        /// replaces null. The getter upper-cases with the invariant culture while the setter stores
        /// the value as given, so writing ".k_type." reads back as ".K_TYPE.".
        /// </summary>
        public string CollectorType { get => (element.Element("has_type")?.Value ?? ".K_TYPE.").ToUpperInvariant(); set => element.SetElementValue("has_type", value); }

        /// <summary>
        /// NumberStyles.Any with the invariant culture accepts signs, exponents, thousands
        /// separators and parentheses. Text that still fails to parse returns the given default,
        /// which every property here leaves at 0.
        /// </summary>
        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
