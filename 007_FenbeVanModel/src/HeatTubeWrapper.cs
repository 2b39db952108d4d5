using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>A heat-distribution pipe (<c>&lt;HEAT_TUBE&gt;</c>).</summary>
public sealed class HeatTubeWrapper : WrapperBase
{
    private XElement _el;

    public HeatTubeWrapper(XElement el) : base(el) => _el = el;

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    /// <summary>Length (m) — canonical <c>len</c>, legacy fallback <c>tube_len</c>.</summary>
    public double Length { get => ParseDouble(_el.Element("len")?.Value ?? _el.Element("tube_len")?.Value); set => _el.SetElementValue("len", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>Linear loss Ψ (W/(m·b)) — canonical <c>psi</c>, legacy <c>tube_psi</c>.</summary>
    public double PsiValue { get => ParseDouble(_el.Element("psi")?.Value ?? _el.Element("tube_psi")?.Value); set => _el.SetElementValue("psi", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>b-factor — canonical <c>b</c>, legacy <c>tube_b</c>.</summary>
    public double BFactor { get => ParseDouble(_el.Element("b")?.Value ?? _el.Element("tube_b")?.Value); set => _el.SetElementValue("b", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>Closed outside summer (R8.3, <c>closed_summer</c>, default <c>.F.</c>).</summary>
    public bool ClosedSummer { get => _el.Element("closed_summer")?.Value == ".T."; set => _el.SetElementValue("closed_summer", value ? ".T." : ".F."); }

    /// <summary>Outdoor compensation (R8.3, <c>outdoor_comp</c>, default <c>.F.</c>).</summary>
    public bool OutdoorComp { get => _el.Element("outdoor_comp")?.Value == ".T."; set => _el.SetElementValue("outdoor_comp", value ? ".T." : ".F."); }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : @default;
}
