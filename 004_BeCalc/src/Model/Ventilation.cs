/*
 * Ventilation record read from XML: FromXElement copies each tagged child into a typed property,
 * with day and night flow variants beside the base flows and optional cooling settings.
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>Ventilation part — version 4.0 key ventilation properties.</summary>
public sealed class Ventilation
{
    public string Name { get; set; } = ""; // id
    public string Sfb { get; set; } = ""; // sfb
    public double Area { get; set; } // area
    public double MechVentFlow { get; set; } // qvm
    public double HeatRecoveryEff { get; set; } // nvgv
    public double SupplyAirTemp { get; set; } // tin
    public bool ElectricPreHeat { get; set; } // el_vf
    public double InfiltrationOccupied { get; set; } // qid
    public double InfiltrationStandby { get; set; } // qis
    public double SpecificElectricity { get; set; } // sel
    public double MechVentDay { get; set; } // qvm_day
    public double InfiltrationDay { get; set; } // qid_day
    public double MechVentNight { get; set; } // qvm_night
    public double InfiltrationNight { get; set; } // qis_night
    /// <summary>
    /// Read from the "part" child through Int.
    /// </summary>
    public int Part { get; set; }

    // i4.0-only Klimatmodul overrides (heating-only when absent).
    public double OccupancyFactor { get; set; } = 1.0; // fo
    public bool MechanicalCooling { get; set; } // mech_cooling
    /// <summary>
    /// Defaults to true here and through BoolDefault, while MechanicalCooling uses plain Bool and
    /// stays false when the tag is absent.
    /// </summary>
    public bool InclInCoolingFrac { get; set; } = true; // incl_in_cooling_frac

    /// <summary>
    /// The property initializers only cover objects built with new; this method passes matching
    /// fallbacks to its helpers so both paths agree when tags are missing.
    /// </summary>
    public static Ventilation FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        Area = el.Dbl("area"),
        MechVentFlow = el.Dbl("qvm"),
        HeatRecoveryEff = el.Dbl("nvgv"),
        SupplyAirTemp = el.Dbl("tin"),
        ElectricPreHeat = el.Bool("el_vf"),
        InfiltrationOccupied = el.Dbl("qid"),
        InfiltrationStandby = el.Dbl("qis"),
        SpecificElectricity = el.Dbl("sel"),
        MechVentDay = el.Dbl("qvm_day"),
        InfiltrationDay = el.Dbl("qid_day"),
        MechVentNight = el.Dbl("qvm_night"),
        InfiltrationNight = el.Dbl("qis_night"),
        Part = el.Int("part"),
        OccupancyFactor = el.Dbl("fo", 1.0),
        MechanicalCooling = el.Bool("mech_cooling"),
        InclInCoolingFrac = el.BoolDefault("incl_in_cooling_frac", true),
    };
}
