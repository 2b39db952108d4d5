/*
 * Exposes one heater XML element as typed properties: each getter reads a named child element and
 * each setter overwrites it with SetElementValue, so the XElement is the only state and edits land
 * in the document at once.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class HeaterElWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public HeaterElWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    public string Name    { get => _el.Element("id")?.Value ?? "";      set => _el.SetElementValue("id",       value); }
    public double DhwFrac { get => ParseDouble(_el.Element("dhw_frac")?.Value); set => _el.SetElementValue("dhw_frac", value.ToString(Inv)); }
    public double HeatLoss { get => ParseDouble(_el.Element("heat_loss")?.Value); set => _el.SetElementValue("heat_loss", value.ToString(Inv)); }
    public double B       { get => ParseDouble(_el.Element("b")?.Value);        set => _el.SetElementValue("b",        value.ToString(Inv)); }

    /// <summary>
    /// Returns the default, 0 here, both when the element is missing and when its text does not
    /// parse.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
