/*
 * Wraps a usage element together with the list of load wrappers it references. The list comes
 * either from the constructor or from RefreshLoads, which reads the space-separated rids in
 * has_usage_load.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class UsageWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public UsageWrapper(XElement el, IReadOnlyList<UsageLoadWrapper> loads) : base(el)
    {
        _el = el;
        Loads = loads;
    }

    /// <summary>
    /// Setting null removes the id element, after which Name reads as empty.
    /// </summary>
    public string Name           { get => _el.Element("id")?.Value ?? "";          set => _el.SetElementValue("id",           value); }
    public string Sfb            { get => _el.Element("sfb")?.Value ?? "";         set => _el.SetElementValue("sfb",          value); }
    public double ApplianceUse   { get => ParseDouble(_el.Element("app_use")?.Value);     set => _el.SetElementValue("app_use",      value.ToString(Inv)); }
    public double ApplianceAlways { get => ParseDouble(_el.Element("app_always")?.Value); set => _el.SetElementValue("app_always",   value.ToString(Inv)); }

    public IReadOnlyList<UsageLoadWrapper> Loads { get; private set; }

    public void RefreshLoads(Dictionary<string, XElement> byRid)
    {
        var loadRids = _el.Element("has_usage_load")?.Value?.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                       ?? Array.Empty<string>();
        // Unknown rids are skipped, and order and duplicates are kept. Each call builds new
        // UsageLoadWrapper objects over the shared XElements from byRid, so edits through them
        // change those elements.
        Loads = loadRids.Where(byRid.ContainsKey)
                        .Select(rid => new UsageLoadWrapper(byRid[rid]))
                        .ToList();
    }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
