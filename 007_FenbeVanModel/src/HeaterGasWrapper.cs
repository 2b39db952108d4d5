/*
 * Reads and writes a gas heater element's name and numeric child values as typed properties
 * straight on the XML. Every get parses the current child text and every set rewrites it, so
 * nothing is cached and edits land in the document at once.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>
/// live typed view over a heater_gas element
/// </summary>
public sealed class HeaterGasWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement cc;

    public HeaterGasWrapper(XElement el) : base(el) { cc = el; }

    public string Name { get => cc.Element("id")?.Value ?? ""; set => cc.SetElementValue("id", value); }
    /// <summary>
    /// values are written with invariant culture, so a stored "0.5" parses back the same whatever
    /// the machine locale is.
    /// </summary>
    public double DhwFrac { get => ParseDouble(cc.Element("dhw_frac")?.Value); set => cc.SetElementValue("dhw_frac", value.ToString(Inv)); }
    public double HeatLoss { get => ParseDouble(cc.Element("heat_loss")?.Value); set => cc.SetElementValue("heat_loss", value.ToString(Inv)); }
    /// <summary>efficiency, element "ny"</summary>
    public double Efficiency { get => ParseDouble(cc.Element("ny")?.Value); set => cc.SetElementValue("ny", value.ToString(Inv)); }
    public double Pilot { get => ParseDouble(cc.Element("pilot_flame")?.Value); set => cc.SetElementValue("pilot_flame", value.ToString(Inv)); }
    public double B { get => ParseDouble(cc.Element("b")?.Value); set => cc.SetElementValue("b", value.ToString(Inv)); }

    /// <summary>
    /// a missing child gives null, and text that is not a number fails TryParse; both read as 0, so
    /// a getter can't tell an absent field from a stored zero.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
}
