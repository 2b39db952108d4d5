/*
 * Exposes a HEATED_ROOM element's id, area, day, evening, night and basic ventilation values, and
 * heat capacity as properties. Each property reads and writes one child element. Reads give 0 when
 * the child is missing or not a number. Writes store the value as invariant-culture text, and
 * SetElementValue creates the child if it is absent.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>A heated room (<c>&lt;HEATED_ROOM&gt;</c>).</summary>
public sealed class HeatedRoomWrapper : WrapperBase
{
    private XElement _el;

    public HeatedRoomWrapper(XElement el) : base(el) => _el = el;

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    public double Area { get => ParseDouble(_el.Element("area")?.Value); set => _el.SetElementValue("area", value.ToString(CultureInfo.InvariantCulture)); }
    public double VentDay { get => ParseDouble(_el.Element("vent_day")?.Value); set => _el.SetElementValue("vent_day", value.ToString(CultureInfo.InvariantCulture)); }
    public double VentEvening { get => ParseDouble(_el.Element("vent_evening")?.Value); set => _el.SetElementValue("vent_evening", value.ToString(CultureInfo.InvariantCulture)); }
    public double VentNight { get => ParseDouble(_el.Element("vent_night")?.Value); set => _el.SetElementValue("vent_night", value.ToString(CultureInfo.InvariantCulture)); }
    public double VentBasic { get => ParseDouble(_el.Element("vent_basic")?.Value); set => _el.SetElementValue("vent_basic", value.ToString(CultureInfo.InvariantCulture)); }
    public double HeatCapacity { get => ParseDouble(_el.Element("heat_cap")?.Value); set => _el.SetElementValue("heat_cap", value.ToString(CultureInfo.InvariantCulture)); }

    /// <summary>
    /// NumberStyles.Any with the invariant culture treats ',' as a group separator, so "1,5" reads
    /// as 15, not 1.5.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : @default;
}
