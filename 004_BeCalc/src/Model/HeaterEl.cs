/*
 * Two flat records, one for electric and one for gas heaters, each filled by a FromXElement that
 * reads child values by tag name through the Str and Dbl helpers.
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>Electric heater.</summary>
public sealed class HeaterEl
{
    /// <summary>
    /// Read from the "id" child.
    /// </summary>
    public string Name { get; set; } = "";
    public double DhwFraction { get; set; } // dhw_frac
    public double HeatLoss { get; set; } // heat_loss
    /// <summary>
    /// Read from the "b" child; nothing here uses it further.
    /// </summary>
    public double B { get; set; }

    public static HeaterEl FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        DhwFraction = el.Dbl("dhw_frac"),
        HeatLoss = el.Dbl("heat_loss"),
        B = el.Dbl("b"),
    };
}

/// <summary>Gas heater.</summary>
public sealed class HeaterGas
{
    public string Name { get; set; } = "";
    public double DhwFraction { get; set; } // dhw_frac
    public double HeatLoss { get; set; } // heat_loss
    public double Efficiency { get; set; } // ny
    public double PilotFlame { get; set; } // pilot_flame
    public double B { get; set; }

    /// <summary>
    /// Same tags as the electric heater, plus "ny" and "pilot_flame".
    /// </summary>
    public static HeaterGas FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        DhwFraction = el.Dbl("dhw_frac"),
        HeatLoss = el.Dbl("heat_loss"),
        Efficiency = el.Dbl("ny"),
        PilotFlame = el.Dbl("pilot_flame"),
        B = el.Dbl("b"),
    };
}
