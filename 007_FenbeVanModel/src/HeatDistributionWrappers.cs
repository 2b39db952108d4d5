using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>Heat distribution system (<c>&lt;HEAT_DIST&gt;</c>).</summary>
public sealed class HeatDistributionWrapper : WrapperBase
{
    private readonly XElement _el;
    private readonly XElement? _inlet;
    private readonly XElement? _return;

    public HeatDistributionWrapper(XElement el,
        XElement? inlet,
        XElement? ret,
        IReadOnlyList<HeatTubeWrapper> tubes,
        IReadOnlyList<DistPumpWrapper> pYear,
        IReadOnlyList<DistPumpWrapper> pHs,
        IReadOnlyList<DistPumpWrapper> pTime,
        IReadOnlyList<DistPumpWrapper> pCombi) : base(el)
    {
        _el = el;
        _inlet = inlet;
        _return = ret;
        Tubes = tubes;
        // Pumps is one flat list in the order year, hs, time, combi. The kind of each pump is kept
        // only in DistPumpWrapper.PumpType.
        var all = new List<DistPumpWrapper>();
        all.AddRange(pYear);
        all.AddRange(pHs);
        all.AddRange(pTime);
        all.AddRange(pCombi);
        Pumps = all;
    }

    /// <summary>The HEAT_DIST element itself.</summary>
    public XElement Element => _el;

    /// <summary>uid of the "inlet" node.</summary>
    public string InletUid => _inlet?.Attribute("uid")?.Value ?? "";
    /// <summary>uid of the "return" node.</summary>
    public string ReturnUid => _return?.Attribute("uid")?.Value ?? "";

    public string Name { get => _el.Element("id")?.Value ?? ""; set => _el.SetElementValue("id", value); }
    /// <summary>
    /// With no inlet node the setter does nothing and the getter returns 65. Writing a value and
    /// reading it back then gives 65, not the value written.
    /// </summary>
    public double InletTemp { get => ParseDouble(_inlet?.Element("temp")?.Value, @default: 65.0); set => _inlet?.SetElementValue("temp", value.ToString(CultureInfo.InvariantCulture)); }
    /// <summary>
    /// Same as InletTemp, with a default of 45 when there is no return node.
    /// </summary>
    public double ReturnTemp { get => ParseDouble(_return?.Element("temp")?.Value, @default: 45.0); set => _return?.SetElementValue("temp", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>Pipe type — <c>tube_type</c>.</summary>
    public int TubeType { get => (int)ParseDouble(_el.Element("tube_type")?.Value, @default: 1); set => _el.SetElementValue("tube_type", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>The pipes (<c>HEAT_TUBE</c>) that belong to this system.</summary>
    public IReadOnlyList<HeatTubeWrapper> Tubes { get; }

    /// <summary>The pumps of this system, of all kinds.</summary>
    public IReadOnlyList<DistPumpWrapper> Pumps { get; private set; }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : @default;
}

/// <summary>
/// A distribution pump under HEAT_DIST, of one of the kinds <c>p_year</c>, <c>p_hs</c>,
/// <c>p_time</c> or <c>p_combi</c>, with the shared pump fields (<c>pnom</c>/<c>fp</c>/<c>no</c>).
/// </summary>
public sealed class DistPumpWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private XElement _el;
    private readonly XElement _parent;

    public DistPumpWrapper(XElement el, XElement parent) : base(el)
    {
        _parent = parent;
        _el = el;
    }

    /// <summary>The owning HEAT_DIST element.</summary>
    public XElement Parent => _parent;

    public string Name { get => _el.Element("id")?.Value ?? ""; set => _el.SetElementValue("id", value); }
    public double Pnom { get => ParseDouble(_el.Element("pnom")?.Value); set => _el.SetElementValue("pnom", value.ToString(Inv)); }
    public double Fp { get => ParseDouble(_el.Element("fp")?.Value, @default: 1); set => _el.SetElementValue("fp", value.ToString(Inv)); }
    public double Count { get => ParseDouble(_el.Element("no")?.Value, @default: 1); set => _el.SetElementValue("no", value.ToString(Inv)); }

    /// <summary>
    /// Which pump tag this is — <c>"p_year"</c>, <c>"p_hs"</c>, <c>"p_time"</c> or
    /// <c>"p_combi"</c>.
    /// </summary>
    public string PumpType { get; set; } = "";

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
