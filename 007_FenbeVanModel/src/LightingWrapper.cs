/*
 * Wraps one lighting element together with two lists of load wrappers. The lists come in through
 * the constructor and can be rebuilt by RefreshLoads. RefreshLoads reads space-separated rid lists
 * from two child elements and resolves each rid through a caller-supplied map from rid to element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    public sealed class LightingWrapper : WrapperBase
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly XElement element;

        public LightingWrapper(XElement el,
                               IReadOnlyList<LightLoadWrapper> loads,
                               IReadOnlyList<LightLoadWrapper> additionalLoads) : base(el)
        {
            element = el;
            Loads = loads;
            AdditionalLoads = additionalLoads;
        }

        public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }
        public string Sfb { get => element.Element("sfb")?.Value ?? ""; set => element.SetElementValue("sfb", value); }
        public double OutdoorLighting { get => ParseDouble(element.Element("outdoor")?.Value); set => element.SetElementValue("outdoor", value.ToString(Inv)); }

        /// <summary>
        /// The setters are private, so these lists change only in the constructor or in
        /// RefreshLoads. Editing the rid text children has no effect on them until RefreshLoads
        /// runs again.
        /// </summary>
        public IReadOnlyList<LightLoadWrapper> Loads { get; private set; }
        public IReadOnlyList<LightLoadWrapper> AdditionalLoads { get; private set; }

        /// <summary>Resolves the load lists from the given lookup of elements by rid.</summary>
        public void RefreshLoads(Dictionary<string, XElement> byRid)
        {
            Loads = ResolveLoads("has_light_load", byRid);
            AdditionalLoads = ResolveLoads("has_light_add", byRid);
        }

        /// <summary>
        /// Example: the text "r1  r3 r9", with only r1 and r3 in the map, yields wrappers for r1
        /// and then r3, in text order. The unknown r9 is dropped without error. A missing or empty
        /// child yields an empty list. A repeated rid yields two separate wrappers over the same
        /// element.
        /// </summary>
        private List<LightLoadWrapper> ResolveLoads(string tag, Dictionary<string, XElement> byRid)
        {
            string rids = element.Element(tag)?.Value ?? "";
            return rids.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Where(byRid.ContainsKey)
                .Select(rid => new LightLoadWrapper(byRid[rid]))
                .ToList();
        }

        private static double ParseDouble(string s, double @default = 0) =>
            double.TryParse(s, System.Globalization.NumberStyles.Any, Inv, out double v) ? v : @default;
    }
}
