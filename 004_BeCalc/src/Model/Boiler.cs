/*
 * Holds the parameters of one space-heating boiler read from an XML element. FromXElement reads
 * each numeric child with a fallback given as the second argument to Dbl; except for NomEff, each
 * fallback repeats the matching property initializer. The fuel code in has_fuel is mapped to
 * "oil", "bio" or "gas", and any other code, or a missing one, becomes "gas".
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

// ══ Boiler.cs ══════════════════════════════════════════════════════════════════
// A gas, oil or bio-fuel space-heating boiler.

public sealed class Boiler
{
    public string Name        { get; set; } = "";
    public double Count       { get; set; } = 1;    // device number
    public double PartDhw     { get; set; } = 1.0;

    public double FullLoad    { get; set; } = 1.0;
    public double FullNgn     { get; set; } = 0.91;
    public double FullTgn     { get; set; } = 70;
    public double FullFcor    { get; set; } = 0.001;

    public double PartLoad    { get; set; } = 0.3;
    public double PartNgn     { get; set; } = 0.91;
    public double PartTgn     { get; set; } = 35;
    public double PartFcor    { get; set; } = 0.001;

    public double StbFrac     { get; set; } = 0.01;
    public double StbRgn      { get; set; } = 0.5;
    public double StbDtgn     { get; set; } = 30;

    public double MinBoilTemp { get; set; } = 60;
    public double BFactor     { get; set; } = 0;
    public double FanEff      { get; set; } = 0;
    public double AutoStb     { get; set; } = 5;

    /// <summary>
    /// NomEff has no initializer, so it is 0 both for a new Boiler and when nom_eff is absent from
    /// the element.
    /// </summary>
    public double NomEff      { get; set; }
    /// <summary>
    /// StbLoad is a computed property that always returns 0 and cannot be set.
    /// </summary>
    public double StbLoad     => 0.0;

    /// <summary>Fuel type: "gas", "oil", "bio".</summary>
    public string FuelType    { get; set; } = "gas";

    /// <summary>
    /// Count is read from the "no" child element, not from an element named count.
    /// </summary>
    public static Boiler FromXElement(XElement el) => new Boiler
    {
        Name        = el.Element("id")?.Value ?? "",
        NomEff      = el.Dbl("nom_eff", 0),
        Count       = el.Dbl("no", 1),
        PartDhw     = el.Dbl("part_dhw", 1),
        FullLoad    = el.Dbl("full_load", 1),
        FullNgn     = el.Dbl("full_ngn", 0.91),
        FullTgn     = el.Dbl("full_tgn", 70),
        FullFcor    = el.Dbl("full_fcor", 0.001),
        PartLoad    = el.Dbl("part_load", 0.3),
        PartNgn     = el.Dbl("part_ngn", 0.91),
        PartTgn     = el.Dbl("part_tgn", 35),
        PartFcor    = el.Dbl("part_fcor", 0.001),
        StbFrac     = el.Dbl("stb_frac", 0.01),
        StbRgn      = el.Dbl("stb_rgn", 0.5),
        StbDtgn     = el.Dbl("stb_dtgn", 30),
        MinBoilTemp = el.Dbl("min_boil_temp", 60),
        BFactor     = el.Dbl("b_factor", 0),
        FanEff      = el.Dbl("fan_eff", 0),
        AutoStb     = el.Dbl("auto_stb", 5),

        FuelType = (el.Element("has_fuel")?.Value ?? ".FU_GAS.") switch
        {
            ".FU_OIL." => "oil",
            ".FU_BIO." => "bio",
            _          => "gas",
        },
    };
}
