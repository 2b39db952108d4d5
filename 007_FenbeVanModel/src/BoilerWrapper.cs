/*
 * Exposes the children of one boiler element as typed properties that read and write the XML in
 * place, so every change lands in the XElement the caller passed in. Numeric getters parse the
 * child text with the invariant culture and fall back to a per-property default when the child is
 * missing or unparsable. Numeric setters write invariant-culture text and create the child if
 * needed. String properties return the raw child text, or an empty string when the child is
 * absent.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;BOILER&gt;</c> element.
    /// Setting a property mutates the underlying element in place;
    /// no intermediate typed object is needed.
    /// </summary>
    public sealed class BoilerWrapper : WrapperBase
    {
        /// <summary>
        /// Shared by parsing and formatting, so stored numbers use '.' as the decimal separator
        /// whatever the machine's regional settings are.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement _el;

        public BoilerWrapper(XElement el) : base(el) => _el = el;

        // ---- Identity ------------------------------------------------------

        public string Name
        {
            get => _el.Element("id")?.Value ?? "";
            // SetElementValue replaces the child's content or adds the child. Assigning null
            // removes it, after which the getter returns an empty string.
            set => _el.SetElementValue("id", value);
        }

        // ---- Full-load performance -----------------------------------------

        /// <summary>Nominal boiler efficiency at 100% load [%].</summary>
        public double NomEff
        {
            // There is no explicit default here, so a missing or non-numeric nom_eff reads as 0.
            // NumberStyles.Any allows group separators, so under the invariant culture the text
            // "1,5" reads as 15, not 1.5.
            get => ParseDouble(_el.Element("nom_eff")?.Value);
            set => _el.SetElementValue("nom_eff", value.ToString(Inv));
        }

        public double PartDhw
        {
            get => ParseDouble(_el.Element("part_dhw")?.Value, def: 1);
            set => _el.SetElementValue("part_dhw", value.ToString(Inv));
        }

        public double FullLoad
        {
            get => ParseDouble(_el.Element("full_load")?.Value, def: 1);
            set => _el.SetElementValue("full_load", value.ToString(Inv));
        }

        public double FullNgn
        {
            // The full-load and part-load blocks share the ngn default of 0.91 and the fcor
            // default of 0.001. Their tgn defaults differ: 70 here and 35 for part load.
            get => ParseDouble(_el.Element("full_ngn")?.Value, def: 0.91);
            set => _el.SetElementValue("full_ngn", value.ToString(Inv));
        }

        public double FullTgn
        {
            get => ParseDouble(_el.Element("full_tgn")?.Value, def: 70);
            set => _el.SetElementValue("full_tgn", value.ToString(Inv));
        }

        public double FullFcor
        {
            get => ParseDouble(_el.Element("full_fcor")?.Value, def: 0.001);
            set => _el.SetElementValue("full_fcor", value.ToString(Inv));
        }

        // ---- Part-load performance -----------------------------------------

        public double PartLoad
        {
            get => ParseDouble(_el.Element("part_load")?.Value, def: 0.30);
            set => _el.SetElementValue("part_load", value.ToString(Inv));
        }

        public double PartNgn
        {
            get => ParseDouble(_el.Element("part_ngn")?.Value, def: 0.91);
            set => _el.SetElementValue("part_ngn", value.ToString(Inv));
        }

        public double PartTgn
        {
            get => ParseDouble(_el.Element("part_tgn")?.Value, def: 35);
            set => _el.SetElementValue("part_tgn", value.ToString(Inv));
        }

        public double PartFcor
        {
            get => ParseDouble(_el.Element("part_fcor")?.Value, def: 0.001);
            set => _el.SetElementValue("part_fcor", value.ToString(Inv));
        }

        // ---- Standby -------------------------------------------------------

        public double StbFrac
        {
            get => ParseDouble(_el.Element("stb_frac")?.Value, def: 0.01);
            set => _el.SetElementValue("stb_frac", value.ToString(Inv));
        }

        public double StbRgn
        {
            get => ParseDouble(_el.Element("stb_rgn")?.Value, def: 0.50);
            set => _el.SetElementValue("stb_rgn", value.ToString(Inv));
        }

        public double StbDtgn
        {
            get => ParseDouble(_el.Element("stb_dtgn")?.Value, def: 30);
            set => _el.SetElementValue("stb_dtgn", value.ToString(Inv));
        }

        public double StbLoad
        {
            // stb_load has no default and reads as 0 when missing, as does b_factor below.
            get => ParseDouble(_el.Element("stb_load")?.Value);
            set => _el.SetElementValue("stb_load", value.ToString(Inv));
        }

        // ---- Misc ----------------------------------------------------------

        public double MinBoilTemp
        {
            get => ParseDouble(_el.Element("min_boil_temp")?.Value, def: 60);
            set => _el.SetElementValue("min_boil_temp", value.ToString(Inv));
        }

        public double BFactor
        {
            get => ParseDouble(_el.Element("b_factor")?.Value);
            set => _el.SetElementValue("b_factor", value.ToString(Inv));
        }

        public double FanEff
        {
            get => ParseDouble(_el.Element("fan_eff")?.Value, def: 100);
            set => _el.SetElementValue("fan_eff", value.ToString(Inv));
        }

        public double AutoStb
        {
            get => ParseDouble(_el.Element("auto_stb")?.Value, def: 5);
            set => _el.SetElementValue("auto_stb", value.ToString(Inv));
        }

        public double NumBoilers
        {
            // The count is stored under the tag no and exposed as a double, so a stored 2.5 is
            // returned unchanged rather than rounded. A missing child reads as 1.
            get => ParseDouble(_el.Element("no")?.Value, def: 1);
            set => _el.SetElementValue("no", value.ToString(Inv));
        }

        // ---- Fuel link -----------------------------------------------------

        /// <summary>RID of the fuel referenced in <c>has_fuel</c>.</summary>
        public string FuelType
        {
            // The getter upper-cases with the invariant culture, but the setter stores the text as
            // given. After assigning "fuel_a" the property reads back "FUEL_A", while the XML
            // keeps the lower-case text.
            get => _el.Element("has_fuel")?.Value?.ToUpperInvariant() ?? "";
            set => _el.SetElementValue("has_fuel", value);
        }

        // ---- Helpers -------------------------------------------------------

        private static double ParseDouble(string? s, double def = 0.0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : def;
    }
}
