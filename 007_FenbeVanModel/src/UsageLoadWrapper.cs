/*
 * Wraps a usage load element as typed properties that are read from and written to its child
 * elements, with the XElement as the only state.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class UsageLoadWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public UsageLoadWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    public string Name            { get => _el.Element("id")?.Value ?? "";          set => _el.SetElementValue("id",           value); }
    public string Sfb             { get => _el.Element("sfb")?.Value ?? "";         set => _el.SetElementValue("sfb",          value); }
    public double Area            { get => ParseDouble(_el.Element("area")?.Value);         set => _el.SetElementValue("area",          value.ToString(Inv)); }
    /// <summary>
    /// OccupantGain, EquipmentGainDay and EquipmentGainNight fall back to 1.5, 3.5 and 1.0 when
    /// their element is missing or unparseable; Area falls back to 0.
    /// </summary>
    public double OccupantGain    { get => ParseDouble(_el.Element("ppers")?.Value, 1.5);   set => _el.SetElementValue("ppers",         value.ToString(Inv)); }
    public double EquipmentGainDay   { get => ParseDouble(_el.Element("papp")?.Value, 3.5);   set => _el.SetElementValue("papp",         value.ToString(Inv)); }
    public double EquipmentGainNight { get => ParseDouble(_el.Element("papp_night")?.Value, 1.0); set => _el.SetElementValue("papp_night", value.ToString(Inv)); }
    /// <summary>
    /// Part is parsed with int.TryParse in the current culture and reads 0 when absent; the setter
    /// writes invariant text.
    /// </summary>
    public int    Part            { get => int.TryParse(_el.Element("part")?.Value, out var n) ? n : 0; set => _el.SetElementValue("part",          value.ToString(Inv)); }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
