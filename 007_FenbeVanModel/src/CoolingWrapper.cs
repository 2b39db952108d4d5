/*
 * Exposes a cooling element's children as typed properties that read and write the XML in place.
 * Strings read as empty when a child is missing. Numbers are parsed with the invariant culture and
 * fall back to a per-property default when missing or unparsable: 2.0 for efficiency, 0.1 for
 * additional cooling, 1.0 for load factor, otherwise 0.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;COOL&gt;</c> element.
    /// Represents the cooling system (chiller) of a building.
    /// </summary>
    public sealed class CoolingWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement _el;

        public CoolingWrapper(XElement el) : base(el) => _el = el;

        // ---- Identity ------------------------------------------------------

        public string Name
        {
            get => _el.Element("id")?.Value ?? "";
            set => _el.SetElementValue("id", value);
        }

        /// <summary>RID of the cooling Component (sfb).</summary>
        public string Sfb
        {
            get => _el.Element("sfb")?.Value ?? "";
            set => _el.SetElementValue("sfb", value);
        }

        /// <summary>Free-text documentation field.</summary>
        public string Documentation
        {
            get => _el.Element("documentation")?.Value ?? "";
            set => _el.SetElementValue("documentation", value);
        }

        // ---- Performance ---------------------------------------------------

        /// <summary>Efficiency <c>efficiency</c> — EER [-].</summary>
        public double Efficiency
        {
            // A child whose text does not parse, such as an empty one, also reads as the default
            // 2.0 rather than 0. An empty element and an absent one therefore behave alike.
            get => ParseDouble(_el.Element("efficiency")?.Value, def: 2.0);
            // Written with the invariant culture, so a value of 2.5 is stored as "2.5" and parses
            // back identically.
            set => _el.SetElementValue("efficiency", value.ToString(Inv));
        }

        /// <summary>Additional cooling <c>additional_cooling</c> [-].</summary>
        public double AdditionalCooling
        {
            get => ParseDouble(_el.Element("additional_cooling")?.Value, def: 0.1);
            set => _el.SetElementValue("additional_cooling", value.ToString(Inv));
        }

        /// <summary>Load factor <c>load_fac</c> [-].</summary>
        public double LoadFactor
        {
            get => ParseDouble(_el.Element("load_fac")?.Value, def: 1.0);
            set => _el.SetElementValue("load_fac", value.ToString(Inv));
        }

        /// <summary>Electricity demand <c>el_dem</c> [kWh/m²].</summary>
        public double ElDem
        {
            // el_dem, heat_dem and heat_cap_pc have no explicit default and read as 0 when absent.
            get => ParseDouble(_el.Element("el_dem")?.Value);
            set => _el.SetElementValue("el_dem", value.ToString(Inv));
        }

        /// <summary>Heat demand <c>heat_dem</c> [kWh/m²].</summary>
        public double HeatDem
        {
            get => ParseDouble(_el.Element("heat_dem")?.Value);
            set => _el.SetElementValue("heat_dem", value.ToString(Inv));
        }

        /// <summary>Value of <c>heat_cap_pc</c> [-].</summary>
        public double HeatCapPc
        {
            get => ParseDouble(_el.Element("heat_cap_pc")?.Value);
            set => _el.SetElementValue("heat_cap_pc", value.ToString(Inv));
        }

        // ---- Helpers -------------------------------------------------------

        private static double ParseDouble(string? s, double def = 0.0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : def;
    }
}
