/*
 * Wraps an unheated space element and its boundary elements, and combines their parsed areas and U
 * values with the space's air change and floor area into a single factor. The constructor takes
 * prebuilt element lists. RefreshElements rebuilds them from rid lists in the space element. Every
 * computed property reads the current lists and XML values on each access.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class UnheatedElementWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public UnheatedElementWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    public string Name   { get => _el.Element("id")?.Value ?? "";          set => _el.SetElementValue("id",   value); }
    public double Area   { get => ParseDouble(_el.Element("area")?.Value); set => _el.SetElementValue("area", value.ToString(Inv)); }
    public double UValue { get => ParseDouble(_el.Element("u")?.Value);    set => _el.SetElementValue("u",    value.ToString(Inv)); }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}

public sealed class UnheatedSpaceWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public UnheatedSpaceWrapper(XElement el,
        IReadOnlyList<UnheatedElementWrapper> internalElements,
        IReadOnlyList<UnheatedElementWrapper> externalElements) : base(el)
    {
        _el = el;
        ElementsToHeated  = internalElements;
        ElementsToOutside = externalElements;
    }

    public string Name       { get => _el.Element("id")?.Value ?? "";                set => _el.SetElementValue("id",         value); }
    public string Sfb        { get => _el.Element("sfb")?.Value ?? "";               set => _el.SetElementValue("sfb",        value); }
    public double FloorArea  { get => ParseDouble(_el.Element("gross_area")?.Value); set => _el.SetElementValue("gross_area", value.ToString(Inv)); }
    public double AirChange  { get => ParseDouble(_el.Element("vent")?.Value);       set => _el.SetElementValue("vent",       value.ToString(Inv)); }
    public double Volume     { get => ParseDouble(_el.Element("vol")?.Value);        set => _el.SetElementValue("vol",        value.ToString(Inv)); }

    public IReadOnlyList<UnheatedElementWrapper> ElementsToHeated  { get; private set; }
    public IReadOnlyList<UnheatedElementWrapper> ElementsToOutside { get; private set; }

    /// <summary>
    /// Sum of Area × UValue over ElementsToHeated; an empty list gives 0.
    /// </summary>
    public double Hi        => ElementsToHeated.Sum(e => e.Area * e.UValue);
    /// <summary>
    /// Example: AirChange 0.5 and FloorArea 40 give 1.21 × 0.5 × 40 = 24.2.
    /// </summary>
    public double Hve       => 1.21 * AirChange * FloorArea;
    public double HuFabric  => ElementsToOutside.Sum(e => e.Area * e.UValue);
    public double Hu        => HuFabric + Hve;

    public double ComputeBFactor()
    {
        var hi  = Hi;
        var hu  = Hu;
        var div = hi + hu;
        // Hu / (Hi + Hu); for example, Hi 5 and Hu 32.2 give about 0.866. When the sum is not
        // positive, the division is skipped and 1.0 is returned.
        return div > 0 ? hu / div : 1.0;
    }

    public void RefreshElements(Dictionary<string, XElement> byRid)
    {
        // Replaces both lists with fresh wrappers; wrapper instances held elsewhere keep pointing
        // at their elements but are no longer in these lists.
        ElementsToHeated  = ResolveElements(_el, "has_int_const", byRid);
        ElementsToOutside = ResolveElements(_el, "has_ext_const", byRid);
    }

    private static List<UnheatedElementWrapper> ResolveElements(XElement parent, string tag,
        Dictionary<string, XElement> byRid)
    {
        var rids = parent.Element(tag)?.Value?.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                   ?? Array.Empty<string>();
        // Rids absent from byRid are dropped silently and order is kept. A rid listed twice yields
        // two wrappers over the same element, so that element counts twice in the sums.
        return rids.Where(byRid.ContainsKey)
                   .Select(rid => new UnheatedElementWrapper(byRid[rid]))
                   .ToList();
    }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
