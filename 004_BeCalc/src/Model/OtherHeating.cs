using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>"Övriga värmetillskott" — any zone may have multiple sources (other heating parts).</summary>
public sealed class OtherHeating
{
    public string Name { get; set; } = "";
    public double AFracHeat { get; set; } // a_frac_heat
    public double AFrac { get; set; } // a_frac
    public double Efficiency { get; set; } // ny
    public double AirFlow { get; set; } // air_flow

    /// <summary>
    /// Maps the XML children id, a_frac_heat, a_frac, ny and air_flow one to one; the key names
    /// must match the file format exactly.
    /// </summary>
    public static OtherHeating FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        AFracHeat = el.Dbl("a_frac_heat"),
        AFrac = el.Dbl("a_frac"),
        Efficiency = el.Dbl("ny"),
        AirFlow = el.Dbl("air_flow"),
    };
}
