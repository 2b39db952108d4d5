/*
 * Exposes a wind mill element's child values as typed properties that read and write the XML
 * directly. Changes show up in the owning document at once, and a read always reflects the current
 * child text.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>
/// live typed view over a wind_mill element
/// </summary>
public sealed class WindMillWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement cc;

    public WindMillWrapper(XElement el) : base(el) { cc = el; }

    public string Name
    {
        get => cc.Element("id")?.Value ?? "";
        // SetElementValue adds the child when it is absent, so setting a field on a bare element
        // grows the element instead of failing.
        set => cc.SetElementValue("id", value);
    }

    public string Sfb
    {
        get => cc.Element("sfb")?.Value ?? "";
        set => cc.SetElementValue("sfb", value);
    }

    public double NominalPower
    {
        get => ParseDouble(cc.Element("nom_eff")?.Value);
        // written with invariant culture so the text parses back through ParseDouble regardless of
        // the user's locale.
        set => cc.SetElementValue("nom_eff", value.ToString(Inv));
    }

    public double NominalWindSpeed
    {
        get => ParseDouble(cc.Element("nom_wind_speed")?.Value);
        set => cc.SetElementValue("nom_wind_speed", value.ToString(Inv));
    }

    public double StartWindSpeed
    {
        get => ParseDouble(cc.Element("start_wind_speed")?.Value);
        set => cc.SetElementValue("start_wind_speed", value.ToString(Inv));
    }

    public double Height
    {
        get => ParseDouble(cc.Element("height")?.Value);
        set => cc.SetElementValue("height", value.ToString(Inv));
    }

    public double RotorDiameter
    {
        get => ParseDouble(cc.Element("wm_do")?.Value);
        set => cc.SetElementValue("wm_do", value.ToString(Inv));
    }

    public double RoughnessLength
    {
        get => ParseDouble(cc.Element("wm_zo")?.Value);
        set => cc.SetElementValue("wm_zo", value.ToString(Inv));
    }

    /// <summary>
    /// a missing child or unparsable text both read as 0, so an unset value looks the same as a
    /// stored zero.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out double v) ? v : @default;
}
