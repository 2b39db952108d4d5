/*
 * Wind turbine parameters parsed from XML: FromXElement maps tags to properties, with "nom_eff"
 * feeding NominalPower and "wm_do" and "wm_zo" feeding RotorDiameter and RoughnessLength.
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>Wind turbine ("Vindkraftverk").</summary>
public sealed class WindMill
{
    public string Name { get; set; } = "";
    public string Sfb { get; set; } = "";
    public double NominalPower { get; set; }
    public double NominalWindSpeed { get; set; }
    public double StartWindSpeed { get; set; }
    public double Height { get; set; }
    public double RotorDiameter { get; set; }
    public double RoughnessLength { get; set; }

    public static WindMill FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Sfb = el.Str("sfb"),
        NominalPower = el.Dbl("nom_eff"),
        NominalWindSpeed = el.Dbl("nom_wind_speed"),
        StartWindSpeed = el.Dbl("start_wind_speed"),
        Height = el.Dbl("height"),
        RotorDiameter = el.Dbl("wm_do"),
        RoughnessLength = el.Dbl("wm_zo"),
    };
}
