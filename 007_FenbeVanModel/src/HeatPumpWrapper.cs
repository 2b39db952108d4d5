/*
 * Wraps a HEAT_PUMP element and reads and writes its child elements as typed values in invariant
 * culture. The heat-side and DHW component wrappers are passed in at construction and never
 * change. The a_frac value holds two things: its absolute value is the fraction and its sign is
 * the shared-zone flag. When either part is set and the magnitude is zero, the magnitude becomes
 * 1, because -0 is not below zero and the flag would be lost.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>Heat pump (<c>&lt;HEAT_PUMP&gt;</c>).</summary>
public sealed class HeatPumpWrapper : WrapperBase
{
    private XElement _el;

    public HeatPumpWrapper(XElement el, VpCompWrapper? room, VpCompWrapper? dhw) : base(el)
    {
        _el = el;
        RoomHeating = room;
        Dhw = dhw;
    }

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    /// <summary>Heat fraction — also encodes shared-zone state (<c>a_frac</c>, C6.1).</summary>
    public double Fraction
    {
        // A missing or non-numeric a_frac reads as 1.0, so the magnitude is 1 and SharedZone is
        // false. Writing -0.5 gives a magnitude of 0.5 with SharedZone true.
        get => ParseDouble(_el.Element("a_frac")?.Value, @default: 1.0);
        set => _el.SetElementValue("a_frac", value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Fraction magnitude, |a_frac| (C6.1).</summary>
    public double FractionMagnitude { get => System.Math.Abs(Fraction); set { var m = System.Math.Abs(value); if (SharedZone && m == 0) m = 1; Fraction = SharedZone ? -m : m; } }

    /// <summary>Shared-zone flag, encoded as sign of a_frac (C6.1).</summary>
    public bool SharedZone { get => Fraction < 0; set { var m = System.Math.Abs(Fraction); if (m == 0) m = 1; Fraction = value ? -m : m; } }

    /// <summary>System type — <c>has_type</c>, upper-cased.</summary>
    public string SystemType { get => (_el.Element("has_type")?.Value ?? "").ToUpperInvariant(); set => _el.SetElementValue("has_type", value); }

    /// <summary>Heat-side component.</summary>
    public VpCompWrapper? RoomHeating { get; }

    /// <summary>DHW-side component — absent when none exists yet.</summary>
    public VpCompWrapper? Dhw { get; }

    /// <summary>Monthly source temperatures (<c>t_source</c>, up to 12, ';'-separated, C6.1).</summary>
    public double[] TSource
    {
        get
        {
            // A missing element gives one empty part, so all 12 months read as 0.
            var parts = (_el.Element("t_source")?.Value ?? "").Split(';', System.StringSplitOptions.TrimEntries);
            var values = new double[12];
            // The result always has 12 slots. Parts after the twelfth are ignored, and empty or
            // unparsable parts stay 0, so "5; x;7" yields 5, 0, 7 and then nine zeros.
            for (var i = 0; i < 12 && i < parts.Length; i++)
                if (double.TryParse(parts[i], NumberStyles.Any, CultureInfo.InvariantCulture, out var v)) values[i] = v;
            return values;
        }
        // Writes every value of the array in order, joined by ';' with no padding or trimming to
        // 12.
        set => _el.SetElementValue("t_source", string.Join(";", value.Select(v => v.ToString(CultureInfo.InvariantCulture))));
    }

    /// <summary>
    /// Returns the default when the text is null or not a number.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : @default;
}
