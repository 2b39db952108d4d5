/*
 * Wraps a component element as typed properties, each backed by one child element that the getter
 * parses and the setter overwrites. Most numbers default to 0 when missing or unparseable.
 * RelCop50 and DimTi have their own defaults, and the two type codes are converted to uppercase on
 * read.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class VpCompWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public VpCompWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    public string Name  { get => _el.Element("id")?.Value ?? "";   set => _el.SetElementValue("id",   value); }

    public double NomEff
    {
        get => ParseDouble(_el.Element("nom_eff")?.Value);
        set => _el.SetElementValue("nom_eff", value.ToString(Inv));
    }

    public double NomCop
    {
        get => ParseDouble(_el.Element("nom_cop")?.Value);
        set => _el.SetElementValue("nom_cop", value.ToString(Inv));
    }

    public double RelCop50
    {
        // Reads 0.8 when rel_cop50 is absent or not a number.
        get => ParseDouble(_el.Element("rel_cop50")?.Value, 0.8);
        set => _el.SetElementValue("rel_cop50", value.ToString(Inv));
    }

    public double TempCold
    {
        get => ParseDouble(_el.Element("temp_cold")?.Value);
        set => _el.SetElementValue("temp_cold", value.ToString(Inv));
    }

    public double TempWarm
    {
        get => ParseDouble(_el.Element("temp_warm")?.Value);
        set => _el.SetElementValue("temp_warm", value.ToString(Inv));
    }

    public double Equip
    {
        get => ParseDouble(_el.Element("equip")?.Value);
        set => _el.SetElementValue("equip", value.ToString(Inv));
    }

    public double AutoStb
    {
        get => ParseDouble(_el.Element("auto_stb")?.Value);
        set => _el.SetElementValue("auto_stb", value.ToString(Inv));
    }

    public double NyVgv
    {
        get => ParseDouble(_el.Element("ny_vgv")?.Value);
        set => _el.SetElementValue("ny_vgv", value.ToString(Inv));
    }

    public double DimTi
    {
        // Reads 20.0 when dim_ti is absent or not a number.
        get => ParseDouble(_el.Element("dim_ti")?.Value, 20.0);
        set => _el.SetElementValue("dim_ti", value.ToString(Inv));
    }

    public double AirFlow
    {
        get => ParseDouble(_el.Element("air_flow")?.Value);
        set => _el.SetElementValue("air_flow", value.ToString(Inv));
    }

    public double TempDiffCold
    {
        get => ParseDouble(_el.Element("tdif_cold")?.Value);
        set => _el.SetElementValue("tdif_cold", value.ToString(Inv));
    }

    public string TypeCold
    {
        // Uppercased only on read: the setter stores the given text unchanged, so setting ".vp_u."
        // reads back as ".VP_U." while the XML keeps lowercase. An absent element reads as
        // ".VP_U.".
        get => (_el.Element("has_type_cold")?.Value ?? ".VP_U.").ToUpperInvariant();
        set => _el.SetElementValue("has_type_cold", value);
    }

    public string TypeWarm
    {
        get => (_el.Element("has_type_warm")?.Value ?? ".VP_V.").ToUpperInvariant();
        // Same read-side uppercasing as TypeCold, with ".VP_V." when the element is absent.
        set => _el.SetElementValue("has_type_warm", value);
    }

    /// <summary>
    /// Any parse failure is silent, so text that is not a number looks the same as a missing value.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
