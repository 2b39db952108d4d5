/*
 * Holds a battery name and capacity, filled from an XML element's "id" and "capacity" values.
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

public sealed class Battery
{
    public string Name { get; set; } = "";
    public double Capacity { get; set; }

    public static Battery FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        Capacity = el.Dbl("capacity"),
    };
}
