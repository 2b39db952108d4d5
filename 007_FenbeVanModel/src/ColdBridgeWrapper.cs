using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;COLD_BRIDGE&gt;</c> element.
    /// </summary>
    public sealed class ColdBridgeWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement _el;

        public ColdBridgeWrapper(XElement el) : base(el) => _el = el;

        // ---- Identity ------------------------------------------------------

        public string Name
        {
            get => _el.Element("id")?.Value ?? "";
            set => _el.SetElementValue("id", value);
        }

        /// <summary>RID of the linear Component referenced in <c>sfb</c>.</summary>
        public string Sfb
        {
            get => _el.Element("sfb")?.Value ?? "";
            set => _el.SetElementValue("sfb", value);
        }

        // ---- Geometry ------------------------------------------------------

        /// <summary>Length <c>area</c> [m].</summary>
        public double Length
        {
            get => ParseDouble(_el.Element("area")?.Value);
            set => _el.SetElementValue("area", value.ToString(Inv));
        }

        /// <summary>Ψ-value <c>u</c> [W/mK].</summary>
        public double PsiValue
        {
            get => ParseDouble(_el.Element("u")?.Value);
            set => _el.SetElementValue("u", value.ToString(Inv));
        }

        /// <summary>Temperature factor <c>has_b</c> [-].</summary>
        public double BFactor
        {
            // A missing temperature factor defaults to 1, so a cold bridge without has_b still
            // contributes its full loss to HtWK.
            get => ParseDouble(_el.Element("has_b")?.Value, def: 1.0);
            set => _el.SetElementValue("has_b", value.ToString(Inv));
        }

        /// <summary>Location flag <c>part</c>.</summary>
        public int Part
        {
            // This parse uses the current culture and integer style only, so "1.0" or " 1" with a
            // sign-only style mismatch falls back to 0.
            get => int.TryParse(_el.Element("part")?.Value, out var v) ? v : 0;
            set => _el.SetElementValue("part", value.ToString(Inv));
        }

        public string TdIn
        {
            get => _el.Element("td_in")?.Value ?? "";
            set => _el.SetElementValue("td_in", value);
        }

        public string TdOut
        {
            get => _el.Element("td_out")?.Value ?? "";
            set => _el.SetElementValue("td_out", value);
        }

        // ---- Helpers -------------------------------------------------------

        private static double ParseDouble(string? s, double def = 0.0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : def;

        /// <summary>Heat loss coefficient H'WK = I · u · FX.</summary>
        public double HtWK() => Length * PsiValue * BFactor;

        /// <summary>
        /// Tabular transmission loss H'WKta = I · u · (Tid − Tod), zero when the difference is not positive.
        /// Caller must supply the BUILDING_DATA design temperatures as fallback.
        /// </summary>
        public double TabW(double defaultTdIn, double defaultTdOut)
        {
            // A negative temperature factor disables the tabular loss entirely, whatever the
            // temperatures are.
            if (BFactor < 0) return 0.0;
            // td_in and td_out are free text; anything that is not a number falls back to the
            // caller's design temperature for that side alone.
            var tdIn  = double.TryParse(TdIn,  NumberStyles.Any, Inv, out var a) ? a : defaultTdIn;
            var tdOut = double.TryParse(TdOut, NumberStyles.Any, Inv, out var b) ? b : defaultTdOut;
            var dt = tdIn - tdOut;
            // For example, 10 m × 0.05 W/mK with 20 °C inside and −12 °C outside gives 10 × 0.05 ×
            // 32 = 16.
            return dt > 0 ? Length * PsiValue * dt : 0.0;
        }
    }
}
