/*
 * Exposes one XML element as typed, read-write properties. Each getter reads the text of a named
 * child element. Numbers are parsed with the invariant culture and fall back to 0 when the child
 * is missing or its text won't parse. Each setter writes the child back with SetElementValue,
 * which creates the child if it is absent, and formats numbers with the invariant culture so they
 * read back the same. The boolean is stored as the literal text ".T." or ".F.".
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class DistrictExchangerWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public DistrictExchangerWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public double NomEff { get => ParseDouble(element.Element("nom_eff")?.Value); set => element.SetElementValue("nom_eff", value.ToString(Inv)); }
        public double HeatLoss { get => ParseDouble(element.Element("heat_loss")?.Value); set => element.SetElementValue("heat_loss", value.ToString(Inv)); }
        /// <summary>
        /// Only ".T." reads as true, in any letter case and with surrounding whitespace trimmed. A
        /// missing child, ".F." or any other text reads as false.
        /// </summary>
        public bool Dhw { get => element.Element("dhw")?.Value?.Trim().Equals(".T.", StringComparison.OrdinalIgnoreCase) == true;
                          set => element.SetElementValue("dhw", value ? ".T." : ".F."); }
        public double MinTemp { get => ParseDouble(element.Element("min_temp")?.Value); set => element.SetElementValue("min_temp", value.ToString(Inv)); }
        public double BFactor { get => ParseDouble(element.Element("b_factor")?.Value); set => element.SetElementValue("b_factor", value.ToString(Inv)); }
        public double AutoStb { get => ParseDouble(element.Element("auto_stb")?.Value); set => element.SetElementValue("auto_stb", value.ToString(Inv)); }

        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
