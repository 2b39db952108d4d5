/*
 * Wraps a DHW element and builds the tree of tank, circulation-pump and pipe wrappers beneath it.
 * The constructor takes an initial tank list. RefreshComponents rebuilds that list by reading
 * space-separated RIDs from the DHW, tank and pump elements and looking each up in a
 * caller-supplied map, so a referenced element appears only if the map contains it. Scalar
 * properties read and write the DHW element's children directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;DHW&gt;</c> element.
    /// Child tanks, pipes and circulation pumps are resolved by
    /// <see cref="RefreshComponents"/> from a RID→element map.
    /// </summary>
    public sealed class DhwSystemWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement _el;

        public DhwSystemWrapper(XElement el, IReadOnlyList<DhwTankWrapper> tanks)
            : base(el)
        {
            _el = el;
            Tanks = tanks;
        }

        // ---- Identity ------------------------------------------------------

        public string Name
        {
            get => _el.Element("id")?.Value ?? "";
            set => _el.SetElementValue("id", value);
        }

        // ---- Consumption ---------------------------------------------------

        /// <summary>Hot water per day <c>consumption</c> [l].</summary>
        public double Consumption
        {
            // A missing or unparsable consumption reads as 250, and temp reads as 55.
            get => ParseDouble(_el.Element("consumption")?.Value, def: 250.0);
            set => _el.SetElementValue("consumption", value.ToString(Inv));
        }

        /// <summary>Mixed water temperature <c>temp</c> [°C].</summary>
        public double Temperature
        {
            get => ParseDouble(_el.Element("temp")?.Value, def: 55.0);
            set => _el.SetElementValue("temp", value.ToString(Inv));
        }

        // ---- Children ------------------------------------------------------

        public IReadOnlyList<DhwTankWrapper> Tanks { get; private set; }

        /// <summary>
        /// Resolves child tank wrappers from the RID→element map
        /// and updates <see cref="Tanks"/>.
        /// </summary>
        public void RefreshComponents(Dictionary<string, XElement> byRid)
        {
            // If has_dhw_tank is absent, the null-conditional chain yields null and the empty
            // array is used. RemoveEmptyEntries drops blanks from repeated spaces, so "T1  T2"
            // gives two RIDs.
            var tankRids = _el.Element("has_dhw_tank")?.Value
                           .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                           ?? System.Array.Empty<string>();

            var tanks = new List<DhwTankWrapper>();
            foreach (var rid in tankRids)
            {
                // RIDs not found in the map are skipped without error. A RID listed twice yields
                // two wrappers over the same element.
                if (!byRid.TryGetValue(rid, out var tankEl)) continue;

                var pipes = ResolveList(tankEl, "has_dhw_pipe", byRid, e => new DhwPipeWrapper(e));

                var pumpRid = tankEl.Element("has_dhw_pump_circ")?.Value;
                DhwPumpWrapper? pump = null;
                // Only one circulation pump per tank is read, and its own pipes come from its
                // has_tube list.
                if (!string.IsNullOrEmpty(pumpRid) && byRid.TryGetValue(pumpRid, out var pumpEl))
                {
                    var pumpPipes = ResolveList(pumpEl, "has_tube", byRid, e => new DhwPipeWrapper(e));
                    pump = new DhwPumpWrapper(pumpEl, pumpPipes);
                }

                tanks.Add(new DhwTankWrapper(tankEl, pipes, pump));
            }
            // The list is replaced as a whole with newly created wrappers, so a caller holding the
            // previous Tanks list keeps the old instances.
            Tanks = tanks;
        }

        // ---- Helpers -------------------------------------------------------

        private static List<T> ResolveList<T>(
            XElement parent, string tag,
            Dictionary<string, XElement> byRid,
            Func<XElement, T> factory) =>
            parent.Element(tag)?.Value
                  .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                  .Where(byRid.ContainsKey)
                  .Select(rid => factory(byRid[rid]))
                  .ToList() ?? new List<T>();

        private static double ParseDouble(string? s, double def = 0.0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out var v) ? v : def;
    }
}
