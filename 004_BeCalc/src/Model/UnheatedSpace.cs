/*
 * Models an unheated space with its bounding surfaces: the space carries area and air-change data
 * plus two element lists, one for surfaces facing the heated zone and one for surfaces facing
 * outside, which the caller parses and passes into FromXElement.
 */
using System.Xml.Linq;
using BeCalc.Serialization;

namespace BeCalc.Model;

/// <summary>Uorenade utrymmen inkl. tillhörande ytor.</summary>
public sealed class UnheatedSpace
{
    public string Name { get; set; } = "";
    /// <summary>
    /// FromXElement does not read an "sfb" tag, so parsed spaces keep the empty default.
    /// </summary>
    public string Sfb { get; set; } = "";
    public double GrossArea { get; set; }
    public double AirChange { get; set; } // vent

    public List<UnheatedElement> ElementsToHeated { get; set; } = new();
    public List<UnheatedElement> ElementsToOutside { get; set; } = new();

    /// <summary>
    /// Both sequences are enumerated once and copied into new lists owned by the space.
    /// </summary>
    public static UnheatedSpace FromXElement(XElement el,
        IEnumerable<UnheatedElement> internalElements, IEnumerable<UnheatedElement> externalElements) => new()
    {
        Name = el.Str("id"),
        GrossArea = el.Dbl("gross_area"),
        AirChange = el.Dbl("vent"),
        ElementsToHeated = internalElements.ToList(),
        ElementsToOutside = externalElements.ToList(),
    };
}

/// <summary>Yta mot/från ett uorenat utrymme.</summary>
public sealed class UnheatedElement
{
    public string Name { get; set; } = "";
    public double Area { get; set; }
    public double UValue { get; set; }
    /// <summary>
    /// Area times U-value, e.g. 12 × 0.25 = 3.
    /// </summary>
    public double Ht => Area * UValue;

    /// <summary>
    /// Name is read directly, giving "" when "id" is absent, instead of going through Str.
    /// </summary>
    public static UnheatedElement FromXElement(XElement el) => new()
    {
        Name = el.Element("id")?.Value ?? "",
        Area = el.Dbl("area"),
        UValue = el.Dbl("u"),
    };
}
