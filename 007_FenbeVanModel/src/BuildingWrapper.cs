/*
 * Presents one building-data element as typed properties over its children, storing numbers as
 * invariant-culture text and flags as the text .T. or .F.. Most numeric getters go through Dbl and
 * read 0 when a child is missing or unparsable. The design temperatures and set-points parse
 * inline instead, so they can fall back to non-zero defaults. Derived members combine the stored
 * areas. CoolingFraction reaches beyond this element to the VENTILATION elements under the
 * document root.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;BUILDING_DATA&gt;</c> element.
    /// All properties read/write the underlying XElement directly.
    /// </summary>
    public sealed class BuildingWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement _el;

        public BuildingWrapper(XElement el) : base(el) => _el = el;

        // ---- Identity ------------------------------------------------------

        public string Name
        {
            get => _el.Element("id")?.Value ?? "";
            set => _el.SetElementValue("id", value);
        }

        public string BuildingType
        {
            // The code is upper-cased on read only; the setter stores whatever case it is given.
            get => _el.Element("has_btype")?.Value?.ToUpperInvariant() ?? "";
            set => _el.SetElementValue("has_btype", value);
        }

        // ---- Geometry (Quadratmeter) --------------------------------------

        /// <summary>Heated net area <c>ae</c>.</summary>
        public double HeatedArea
        {
            // HeatedArea feeds the derived area members. With ae 100, ae2 20, ae3 50 and ae4 130,
            // GrossArea is 170 and StoriesArea is 100 + 0.4·50 = 120. The footprint rule reports
            // true because 130 > 120. A zero footprint or zero stories area makes that rule false.
            get => Dbl("ae");
            set => Set("ae", value);
        }

        /// <summary>Heated basement area <c>ae3</c>.</summary>
        public double HeatedBasement
        {
            get => Dbl("ae3");
            set => Set("ae3", value);
        }

        /// <summary>Other area <c>ae2</c>.</summary>
        public double OtherArea
        {
            get => Dbl("ae2");
            set => Set("ae2", value);
        }

        /// <summary>Footprint area <c>ae4</c>.</summary>
        public double FootprintArea
        {
            get => Dbl("ae4");
            set => Set("ae4", value);
        }

        /// <summary>Heated area + Other area + heated basement area.</summary>
        public double GrossArea => HeatedArea + OtherArea + HeatedBasement;

        /// <summary>Heated area + 40 % heated basement area, the comparison area for the footprint-vs-stories area rule.</summary>
        public double StoriesArea => HeatedArea + 0.4 * HeatedBasement;

        /// <summary>True when footprint area exceeds the stories area (both non-zero).</summary>
        public bool FootprintExceedsStoriesArea => FootprintArea > 0 && StoriesArea > 0 && FootprintArea > StoriesArea;

        // ---- Gebäudedaten / Nutzung ---------------------------------------

        public int Dwellings
        {
            // The cast truncates toward zero, so a stored 3.9 reads as 3 and -1.5 reads as -1. The
            // setter writes a whole number.
            get => (int)Dbl("dwellings");
            set => _el.SetElementValue("dwellings", value.ToString(Inv));
        }

        public double Rotation
        {
            get => Dbl("rotation");
            set => Set("rotation", value);
        }

        public double HeatCapacity
        {
            get => Dbl("heat_cap");
            set => Set("heat_cap", value);
        }

        public double UsageHoursPerWeek
        {
            get => Dbl("tb");
            set => Set("tb", value);
        }

        public int StartHour
        {
            // This uses the same truncating cast as Dwellings, so a stored 7.5 reads as hour 7;
            // EndHour behaves alike.
            get => (int)Dbl("start_time");
            set => _el.SetElementValue("start_time", value.ToString(Inv));
        }

        public int EndHour
        {
            get => (int)Dbl("end_time");
            set => _el.SetElementValue("end_time", value.ToString(Inv));
        }

        // ---- Heat supply --------------------------------------------------

        /// <summary>Heat supply code in <c>basic_heat_supply</c>; <c>.SUP_DISTRICT.</c> is reported as <c>.SUP_DH.</c>.</summary>
        public string HeatSupply
        {
            get
            {
                // Case is normalised before the comparison, so a stored .sup_district. is also
                // reported as .SUP_DH.. The setter writes text unchanged, so the district spelling
                // stays in the XML until it is overwritten.
                var s = _el.Element("basic_heat_supply")?.Value?.ToUpperInvariant() ?? "";
                return s == ".SUP_DISTRICT." ? ".SUP_DH." : s;
            }
            set => _el.SetElementValue("basic_heat_supply", value);
        }

        public bool HeatDistribution
        {
            get => Bool("heat_dist");
            set => SetBool("heat_dist", value);
        }

        // ---- Supplementary heating ----------------------------------------

        public bool SupplementaryHeating
        {
            get => Bool("sup_heating");
            set => SetBool("sup_heating", value);
        }

        public bool SupplementaryOven
        {
            get => Bool("sup_oven");
            set => SetBool("sup_oven", value);
        }

        // ---- On-site energy generation ------------------------------------

        public bool SolarCollector
        {
            get => Bool("solarpanel");
            set => SetBool("solarpanel", value);
        }

        public bool HeatPump
        {
            get => Bool("heatpump");
            set => SetBool("heatpump", value);
        }

        public bool PvPanel
        {
            get => Bool("pv_panel");
            set => SetBool("pv_panel", value);
        }

        public bool Windmill
        {
            get => Bool("windmill");
            set => SetBool("windmill", value);
        }

        public bool Battery
        {
            get => Bool("battery");
            set => SetBool("battery", value);
        }

        // ---- Ventilation & cooling ----------------------------------------

        /// <summary>
        /// Area-weighted cooling fraction across VENTILATION entries that
        /// participate in cooling. Falls back to 1/0 from building-level
        /// <c>mech_cooling</c> when no ventilation data present.
        /// </summary>
        public double CoolingFraction
        {
            get
            {
                // num and den sum the areas of entries included in the fraction, with num counting
                // only the mechanically cooled ones. denAll and numMech sum the same quantities
                // over every entry, regardless of inclusion.
                double num = 0, den = 0, denAll = 0, numMech = 0;
                // Entries are read from the document root, not from this element. A building
                // element without an owning document sees none, and the loop is skipped.
                foreach (var v in _el.Document?.Root?.Elements("VENTILATION") ?? System.Array.Empty<XElement>())
                {
                    double area = double.TryParse(v.Element("area")?.Value, System.Globalization.NumberStyles.Any, Inv, out var a) ? a : 0;
                    // Only the exact text .T. counts as cooled; any other spelling is treated as
                    // not cooled.
                    bool mec = v.Element("mech_cooling")?.Value == ".T.";
                    var inc = v.Element("incl_in_cooling_frac");
                    // An entry without an incl_in_cooling_frac child counts as included. An entry
                    // whose value is anything other than .T. is left out of num and den.
                    bool included = inc == null || inc.Value == ".T.";
                    denAll += area;
                    if (mec) numMech += area;
                    if (included) { den += area; if (mec) num += area; }
                }
                // Example: areas 100 (cooled, included), 50 (not cooled, included) and 30 (cooled,
                // excluded) give 100/150 ≈ 0.667. If every entry is excluded but some have area,
                // all entries are used instead, e.g. 130/180. With no area at all the result is 0.
                double frac = den < 1e-6 && denAll > 1e-6 ? numMech / denAll
                            : den > 1e-6 ? (num / den) : 0;
                // A near-zero result is raised to 1 when the building-level mech_cooling flag is
                // .T.. This also happens when ventilation entries exist but none of them is
                // cooled.
                if (frac < 1e-6 && Bool("mech_cooling")) frac = 1;
                return frac;
            }
        }

        // ---- Standorte (design conditions) --------------------------------

        public string CalcCondition
        {
            get => _el.Element("calc_condition")?.Value?.ToUpperInvariant() ?? "";
            set => _el.SetElementValue("calc_condition", value);
        }

        /// <summary>Energy frame addition <c>add_eframe</c>.</summary>
        public double EnergyFrameCorrection
        {
            get => Dbl("add_eframe");
            set => Set("add_eframe", value);
        }

        /// <summary>Interior design temperature Titeo [°C].</summary>
        public double DesignRoomTemp
        {
            // The value is parsed inline rather than through Dbl, because Dbl would give 0. A
            // missing dim_room_temp reads as 20, and each following temperature has its own
            // fallback, e.g. -12 for tu.
            get => double.TryParse(_el.Element("dim_room_temp")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 20.0;
            set => Set("dim_room_temp", value);
        }

        /// <summary>Outdoor design temperature Tu [°C].</summary>
        public double OutdoorDesignTemp
        {
            get => double.TryParse(_el.Element("tu")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : -12.0;
            set => Set("tu", value);
        }

        /// <summary>Storage room design temperature [°C].</summary>
        public double DesignStoreTemp
        {
            get => double.TryParse(_el.Element("dim_store_temp")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 15.0;
            set => Set("dim_store_temp", value);
        }

        /// <summary>Fixed heating set-point [°C].</summary>
        public double HeatingSetpoint
        {
            get => double.TryParse(_el.Element("th_heat")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 20.0;
            set => Set("th_heat", value);
        }

        /// <summary>Overheat set-point [°C].</summary>
        public double OverheatSetpoint
        {
            get => double.TryParse(_el.Element("th_setp")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 23.0;
            set => Set("th_setp", value);
        }

        /// <summary>Natural-ventilation set-point [°C].</summary>
        public double NatVentSetpoint
        {
            get => double.TryParse(_el.Element("th_nv")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 24.0;
            set => Set("th_nv", value);
        }

        /// <summary>Fixed cooling set-point [°C].</summary>
        public double CoolingSetpoint
        {
            get => double.TryParse(_el.Element("th_cool")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 25.0;
            set => Set("th_cool", value);
        }

        /// <summary>Storage-room heating set-point [°C].</summary>
        public double StoreHeatingSetpoint
        {
            get => double.TryParse(_el.Element("th_store")?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 15.0;
            set => Set("th_store", value);
        }

        // ---- Helpers ------------------------------------------------------

        private double Dbl(string tag) =>
            double.TryParse(_el.Element(tag)?.Value, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : 0.0;

        /// <summary>
        /// Numeric setters format with the invariant culture, so the stored text parses back
        /// identically in Dbl.
        /// </summary>
        private void Set(string tag, double value) =>
            _el.SetElementValue(tag, value.ToString(Inv));

        /// <summary>
        /// Only the exact text .T. is true; a missing child, .F., or a lower-case .t. reads as
        /// false.
        /// </summary>
        private bool Bool(string tag) => _el.Element(tag)?.Value == ".T.";

        /// <summary>
        /// Writes the same .T./.F. spelling that Bool and CoolingFraction test for.
        /// </summary>
        private void SetBool(string tag, bool value) =>
            _el.SetElementValue(tag, value ? ".T." : ".F.");
    }
}
