/*
 * Defines the plain data records read from a model's XML, such as usage and lighting loads, opaque
 * constructions, PV panels, shading, solar collectors and district heat exchangers. Each record
 * has a static FromXElement that maps child element names to properties in one object initializer,
 * using the Str, Dbl, Int, Bool, Enum and DblOrNaN helpers. ModelDiagnostics works on the raw XML
 * before any of these are built: it detects a building-wide partial cooling fraction that has no
 * per-zone flags and turns it into a bilingual error. It can then write that error as a small XML
 * result document with an ISO-8859-1 declaration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>
/// One internal-load row: the parser reads the gains from the child elements ppers (occupants),
/// papp (equipment by day) and papp_night (equipment by night).
/// </summary>
public sealed class UsageLoad
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public double OccupantGain { get; set; }
    public double EquipmentGainDay { get; set; }
    public double EquipmentGainNight { get; set; }
    public int Part { get; set; }

    public static UsageLoad FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        OccupantGain = el.Dbl("ppers"),
        EquipmentGainDay = el.Dbl("papp"),
        EquipmentGainNight = el.Dbl("papp_night"),
        Part = el.Int("part"),
    };
}

/// <summary>
/// Groups load rows under one name; no parser here fills ApplianceUse or ApplianceAlways, so they
/// stay 0 unless code elsewhere sets them.
/// </summary>
public sealed class Usage
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public List<UsageLoad> Loads { get; set; } = [];

    public double ApplianceUse { get; set; }
    public double ApplianceAlways { get; set; }
}

public sealed class LightLoad
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public double IlluminanceMin { get; set; }
    public double IlluminanceMax { get; set; }
    public double IlluminanceSetpoint { get; set; }
    public double DaylightFactor { get; set; }
    /// <summary>
    /// The parser gives Dbl the same 1.0 as its second argument, so this initializer and the parsed
    /// fallback agree.
    /// </summary>
    public double OccupancyFactor { get; set; } = 1.0;
    public double TaskLighting { get; set; }
    public double OtherLighting { get; set; }
    public double StandbyPower { get; set; }
    public double NightLighting { get; set; }
    public int Part { get; set; }
    /// <summary>
    /// This initializer only holds for instances built in code; FromXElement always overwrites it
    /// with whatever Str returns for has_reg.
    /// </summary>
    public string ControlType { get; set; } = ".K.";

    public static LightLoad FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        IlluminanceMin = el.Dbl("gen_min"),
        IlluminanceMax = el.Dbl("gen_max"),
        IlluminanceSetpoint = el.Dbl("light"),
        DaylightFactor = el.Dbl("df"),
        OccupancyFactor = el.Dbl("fo", 1.0),
        TaskLighting = el.Dbl("work"),
        OtherLighting = el.Dbl("other"),
        StandbyPower = el.Dbl("stand_by"),
        NightLighting = el.Dbl("night"),
        Part = el.Int("part"),
        ControlType = el.Str("has_reg"),
    };
}

public sealed class Lighting
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double OutdoorLighting { get; set; }
    public List<LightLoad> Loads { get; set; } = [];
    public List<LightLoad> AdditionalLoads { get; set; } = [];
}

/// <summary>
/// Carries both language texts, so the language is chosen only when Message is called at output
/// time; as a record struct it compares by value.
/// </summary>
public readonly record struct ModelDiagnostic(string Code, string Danish, string English)
{
    /// <returns>the message in the requested language</returns>
    public string Message(bool english) => english ? English : Danish;
}

/// <summary>Detects legacy Be18 model files whose building-wide cooling fraction cannot be mapped to ventilation zones.</summary>
public static class ModelDiagnostics
{
    /// <summary>
    /// Tolerance that lets a cooling fraction within 1e-6 of 0 or 1 count as exactly none or all.
    /// </summary>
    private const double Delta = 1e-6;

    /// <summary>
    /// Any parse exception is caught and turned into null, so malformed XML looks the same to the
    /// caller as a file with no diagnostic.
    /// </summary>
    public static ModelDiagnostic? CheckLegacyCoolingFraction(string xml)
    {
        System.Xml.Linq.XDocument doc;
        try { doc = System.Xml.Linq.XDocument.Parse(xml); }
        catch { return null; }

        return CheckLegacyCoolingFraction(doc);
    }

    public static ModelDiagnostic? CheckLegacyCoolingFraction(System.Xml.Linq.XDocument doc)
    {
        var root = doc.Root;
        if (root == null) return null;

        // Matching on LocalName finds BUILDING even when it carries a namespace; only the first
        // BUILDING under the root is checked.
        var building = root.Elements().FirstOrDefault(e => e.Name.LocalName == "BUILDING");
        var cooling = building?.Elements().FirstOrDefault(e => e.Name.LocalName == "cooling_frac");
        if (building == null || cooling == null) return null;
        // Invariant culture makes "0.5" parse the same on every machine; text that is not a number
        // yields null, not an error.
        if (!double.TryParse(cooling.Value, System.Globalization.NumberStyles.Float,
                                 System.Globalization.CultureInfo.InvariantCulture, out double coolingFrac))
            return null;
        // Only a strictly partial share is reported. For example, 0.4 passes both checks, while
        // 0.0000005 or 0.9999995 returns null, because none or all of the building maps to the
        // zones without ambiguity.
        if (coolingFrac <= Delta) return null;
        if (coolingFrac >= 1.0 - Delta) return null;
        // The text must be exactly ".T."; a missing mech_cooling gives a null Value, which also
        // fails the test and returns null.
        if (building.Elements().FirstOrDefault(e => e.Name.LocalName == "mech_cooling")?.Value != ".T.") return null;

        var ventilations = root.Elements().Where(e => e.Name.LocalName == "VENTILATION").ToList();
        // If any VENTILATION zone carries mech_cooling or incl_in_cooling_frac, the file counts as
        // the new per-zone format and no diagnostic is made.
        bool usesNewCooledFlags = ventilations.Any(z =>
            z.Elements().Any(e => e.Name.LocalName == "mech_cooling" || e.Name.LocalName == "incl_in_cooling_frac"));
        if (usesNewCooledFlags) return null;

        // "0.##" rounds to two decimals and drops trailing zeros. For example, 0.456 becomes
        // "0,46" in the da-DK Danish text and "0.46" in the English text, and 0.5 becomes "0,5"
        // and "0.5".
        string frac = coolingFrac.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("da-DK"));
        string fracEn = coolingFrac.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        // The zone count is built into both messages and may be 0 when the file has no VENTILATION
        // elements.
        return new ModelDiagnostic("E001",
            $"Filen er gemt af Be18 med en andel med mekanisk køling på {frac} for hele bygningen, " +
            $"som ikke kan oversættes entydigt til {ventilations.Count} ventilationszoner. " +
            "Angiv mekanisk køling (mech_cooling) på de zoner, der køles, og gem filen i nyt format.",
            $"The file was saved by Be18 with a mechanically cooled share of {fracEn} for the whole building, " +
            $"which cannot be translated unambiguously to {ventilations.Count} ventilation zones. " +
            "Set mechanical cooling (mech_cooling) on the cooled zones and re-save in the new format.");
    }

    /// <summary>Builds the diagnostics XML output file.</summary>
    public static string BuildDiagnosticsXml(string rootTag, string? modelName, ModelDiagnostic diag,
        bool english, string engineVersion, string company)
    {
        // Uses local time; invariant culture with this pattern keeps the dots as separators
        // whatever the machine's culture is.
        string date = DateTime.Now.ToString("dd.MM.yyyy HH.mm", System.Globalization.CultureInfo.InvariantCulture);
        // A null model name becomes an empty attribute, because XAttribute does not accept a null
        // value.
        var payload = new System.Xml.Linq.XElement(rootTag,
            new System.Xml.Linq.XAttribute("version", engineVersion),
            new System.Xml.Linq.XAttribute("date", date),
            new System.Xml.Linq.XAttribute("company", company),
            new System.Xml.Linq.XAttribute("model", modelName ?? string.Empty),
            new System.Xml.Linq.XElement("diagnostics",
                new System.Xml.Linq.XElement("error",
                    new System.Xml.Linq.XAttribute("code", diag.Code),
                    diag.Message(english))));

        return WithLatin1Declaration(payload);
    }

    /// <summary>
    /// XDocument.ToString leaves out the declaration, so it is added here in front, followed by a
    /// newline. The ISO-8859-1 in it is only text, so whoever writes the string to disk must use
    /// that same encoding.
    /// </summary>
    public static string WithLatin1Declaration(XElement root)
    {
        var doc = new System.Xml.Linq.XDocument(
            new System.Xml.Linq.XDeclaration("1.0", "ISO-8859-1", null), root);
        return doc.Declaration + Environment.NewLine + doc;
    }
}

/// <summary>
/// One opaque envelope element or cold bridge: the caller sets IsColdBridge through the parser
/// argument, not from the XML.
/// </summary>
public sealed class OpaqueConstruction
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public double UValue { get; set; }
    /// <summary>
    /// NaN marks a missing td_in or td_out (the parser uses DblOrNaN); test it with double.IsNaN,
    /// since NaN never equals itself.
    /// </summary>
    public double TdIn { get; set; } = double.NaN;
    public double TdOut { get; set; } = double.NaN;
    /// <summary>
    /// Defaults to 1.0, the same value the parser passes to Dbl for has_b.
    /// </summary>
    public double BFactor { get; set; } = 1.0;
    public int Part { get; set; }
    public bool IsColdBridge { get; set; }

    /// <param name="isColdBridge">when <c>true</c>, the element is marked as a cold bridge.</param>
    public static OpaqueConstruction FromXElement(XElement el, bool isColdBridge = false) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        UValue = el.Dbl("u"),
        TdIn = el.DblOrNaN("td_in"),
        TdOut = el.DblOrNaN("td_out"),
        BFactor = el.Dbl("has_b", 1.0),
        Part = el.Int("part"),
        IsColdBridge = isColdBridge,
    };
}

/// <summary>
/// One PV field; Orient starts as "s" but is always replaced by the parsed orient text.
/// </summary>
public sealed class PvPanel
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public double Slope { get; set; }
    public double Horizon { get; set; }
    public string Orient { get; set; } = "s";
    public double SidefinLeft { get; set; }
    public double SidefinRight { get; set; }
    public double PeakPower { get; set; }
    public double SystemEfficiency { get; set; }

    public static PvPanel FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        Orient = el.Str("orient"),
        Slope = el.Dbl("slope"),
        Horizon = el.Dbl("horizon"),
        SidefinLeft = el.Dbl("sidefin_left"),
        SidefinRight = el.Dbl("sidefin_right"),
        PeakPower = el.Dbl("peak_power"),
        SystemEfficiency = el.Dbl("efficiency"),
    };
}

/// <summary>
/// Shading geometry for one part; all values come straight from the element's children with no
/// defaults given.
/// </summary>
public sealed class Shading
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Horizon { get; set; }
    public double Overhang { get; set; }
    public double SidefinLeft { get; set; }
    public double SidefinRight { get; set; }
    public double Opening { get; set; }
    public int Part { get; set; }

    public static Shading FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Horizon = el.Dbl("horizon"),
        Overhang = el.Dbl("overhang"),
        SidefinLeft = el.Dbl("sidefin_left"),
        SidefinRight = el.Dbl("sidefin_right"),
        Opening = el.Dbl("opening"),
        Part = el.Int("part"),
    };
}

/// <summary>
/// One solar thermal collector field; CollectorType starts as ".K_TYPE." until the parser replaces
/// it with has_type.
/// </summary>
public sealed class SolarCollector
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double Area { get; set; }
    public string Orient { get; set; } = "s";
    public double Slope { get; set; }
    public double Horizon { get; set; }
    public double SidefinLeft { get; set; }
    public double SidefinRight { get; set; }
    public double Eta0 { get; set; }               // ny0
    public double HeatLossCoef { get; set; }       // heat_loss_coef
    public double HeatLossCoef2 { get; set; }      // heat_loss_coef2
    public double AngleFactor { get; set; }
    public double LoopEfficiency { get; set; }
    public double TubeLength { get; set; }
    public double TubeHeatLoss { get; set; }
    public double PumpPower { get; set; }
    public double StandbyPower { get; set; }
    public string CollectorType { get; set; } = ".K_TYPE.";

    public static SolarCollector FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        Orient = el.Str("orient"),
        Slope = el.Dbl("slope"),
        Horizon = el.Dbl("horizon"),
        SidefinLeft = el.Dbl("sidefin_left"),
        SidefinRight = el.Dbl("sidefin_right"),
        Eta0 = el.Dbl("ny0"),
        HeatLossCoef = el.Dbl("heat_loss_coef"),
        HeatLossCoef2 = el.Dbl("heat_loss_coef2"),
        AngleFactor = el.Dbl("ang_fac"),
        LoopEfficiency = el.Dbl("ny_loop"),
        TubeLength = el.Dbl("tube_length"),
        TubeHeatLoss = el.Dbl("heat_loss"),
        PumpPower = el.Dbl("pump"),
        StandbyPower = el.Dbl("stand_by"),
        CollectorType = el.Str("has_type"),
    };
}

public sealed class DistrictExchanger
{
    public string Name { get; set; } = "";
    public double NomEff { get; set; }
    public double HeatLoss { get; set; }
    public bool Dhw { get; set; }
    /// <summary>
    /// VpComp.BuildingForwardTemp uses this as a floor when the building's heat supply is district
    /// heat: if MinTemp is higher than the computed forward temperature, MinTemp is returned
    /// instead.
    /// </summary>
    public double MinTemp { get; set; }
    public double BFactor { get; set; }
    public double AutoStb { get; set; }

    public static DistrictExchanger FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        NomEff = el.Dbl("nom_eff"),
        HeatLoss = el.Dbl("heat_loss"),
        Dhw = el.Bool("dhw"),
        MinTemp = el.Dbl("min_temp"),
        BFactor = el.Dbl("b_factor"),
        AutoStb = el.Dbl("auto_stb"),
    };
}
