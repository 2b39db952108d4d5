/*
 * Presents a battery XML element as typed properties by reading and writing its "id" and
 * "capacity" child elements as text, with numbers formatted in the invariant culture.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class BatteryWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public BatteryWrapper(XElement el) : base(el) { element = el; }

    private readonly XElement element;

    public string Name { get => element.Element("id")?.Value ?? ""; set => element.SetElementValue("id", value); }

    public double Capacity { get => ParseDouble(element.Element("capacity")?.Value); set => element.SetElementValue("capacity", value.ToString(Inv)); }

    /// <summary>
    /// Falls back to the default, which is 0, when the text is null or doesn't parse, so a missing
    /// capacity element reads as 0.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0)
        => double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
