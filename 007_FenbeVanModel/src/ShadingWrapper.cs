/*
 * Wraps one shading element with a name and five numeric inputs. Each getter parses the child text
 * with the invariant culture and reads 0 when the child is missing or unparseable. Setters write
 * invariant-culture text through SetElementValue, creating the child if needed.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class ShadingWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public ShadingWrapper(XElement el) : base(el) { element = el; }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public double Horizon { get => ParseDouble(element.Element("horizon")?.Value); set => element.SetElementValue("horizon", value.ToString(Inv)); }
        public double Overhang { get => ParseDouble(element.Element("overhang")?.Value); set => element.SetElementValue("overhang", value.ToString(Inv)); }
        public double SidefinLeft { get => ParseDouble(element.Element("sidefin_left")?.Value); set => element.SetElementValue("sidefin_left", value.ToString(Inv)); }
        public double SidefinRight { get => ParseDouble(element.Element("sidefin_right")?.Value); set => element.SetElementValue("sidefin_right", value.ToString(Inv)); }
        public double Opening { get => ParseDouble(element.Element("opening")?.Value); set => element.SetElementValue("opening", value.ToString(Inv)); }

        /// <summary>
        /// This ParseDouble takes no default parameter, so every numeric property here reads 0 on
        /// missing or bad text. A stored "0" and a missing child are therefore indistinguishable on
        /// read.
        /// </summary>
        private static double ParseDouble(string s) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out double v) ? v : 0;
    }
}
