/*
 * Wraps a ventilation element as typed properties, each read from and written to one child
 * element, with no other state. Numbers are stored as invariant-culture text and flags as .T. or
 * .F.; nothing here computes anything from them.
 */
using System.Globalization;
using System.Xml.Linq;

namespace FenbeVan.Model;

public sealed class VentilationWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public VentilationWrapper(XElement el) : base(el)
    {
        _el = el;
    }

    /// <summary>
    /// Setting Name to null removes the id element rather than storing empty text.
    /// </summary>
    public string Name           { get => _el.Element("id")?.Value ?? "";              set => _el.SetElementValue("id",             value); }
    public string Sfb            { get => _el.Element("sfb")?.Value ?? "";             set => _el.SetElementValue("sfb",            value); }
    /// <summary>
    /// Numeric properties read 0 when their element is absent or unparseable, except
    /// OccupancyFactor, which reads 1.0.
    /// </summary>
    public double Area           { get => ParseDouble(_el.Element("area")?.Value);             set => _el.SetElementValue("area",            value.ToString(Inv)); }
    public double MechVentFlow   { get => ParseDouble(_el.Element("qvm")?.Value);              set => _el.SetElementValue("qvm",             value.ToString(Inv)); }
    public double HeatRecoveryEff { get => ParseDouble(_el.Element("nvgv")?.Value);            set => _el.SetElementValue("nvgv",            value.ToString(Inv)); }
    public double SupplyAirTemp  { get => ParseDouble(_el.Element("tin")?.Value);              set => _el.SetElementValue("tin",             value.ToString(Inv)); }
    /// <summary>
    /// Flags are true only for the exact text .T.; lowercase or any other value reads as false.
    /// </summary>
    public bool   ElectricPreHeat { get => _el.Element("el_vf")?.Value == ".T."; set => _el.SetElementValue("el_vf",           value ? ".T." : ".F."); }
    public double InfiltrationOccupied { get => ParseDouble(_el.Element("qid")?.Value);        set => _el.SetElementValue("qid",            value.ToString(Inv)); }
    public double InfiltrationStandby  { get => ParseDouble(_el.Element("qis")?.Value);        set => _el.SetElementValue("qis",            value.ToString(Inv)); }
    public double SpecificElectricity  { get => ParseDouble(_el.Element("sel")?.Value);        set => _el.SetElementValue("sel",            value.ToString(Inv)); }
    /// <summary>
    /// The day and night flow values are separate elements from qvm, qid and qis, so setting one
    /// does not change the others.
    /// </summary>
    public double MechVentDay    { get => ParseDouble(_el.Element("qvm_day")?.Value);         set => _el.SetElementValue("qvm_day",         value.ToString(Inv)); }
    public double InfiltrationDay { get => ParseDouble(_el.Element("qid_day")?.Value);        set => _el.SetElementValue("qid_day",          value.ToString(Inv)); }
    public double MechVentNight  { get => ParseDouble(_el.Element("qvm_night")?.Value);       set => _el.SetElementValue("qvm_night",        value.ToString(Inv)); }
    public double InfiltrationNight { get => ParseDouble(_el.Element("qis_night")?.Value);    set => _el.SetElementValue("qis_night",         value.ToString(Inv)); }
    public double OccupancyFactor { get => ParseDouble(_el.Element("fo")?.Value, 1.0);        set => _el.SetElementValue("fo",              value.ToString(Inv)); }
    public bool   MechanicalCooling { get => _el.Element("mech_cooling")?.Value == ".T."; set => _el.SetElementValue("mech_cooling", value ? ".T." : ".F."); }
    /// <summary>
    /// Unlike the other flags, this one defaults to true when the element is absent, but an element
    /// that exists with empty or other text still reads as false.
    /// </summary>
    public bool   InclInCoolingFrac { get => (_el.Element("incl_in_cooling_frac")?.Value ?? ".T.") == ".T."; set => _el.SetElementValue("incl_in_cooling_frac", value ? ".T." : ".F."); }

    /// <summary>
    /// NumberStyles.Any with the invariant culture also accepts surrounding whitespace, a sign and
    /// exponent notation, so "1e-1" reads as 0.1.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
