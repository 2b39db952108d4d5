using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>
/// base for all the live component element wrappers, keeps the element
/// handle plus the uid attribute
/// </summary>
public abstract class WrapperBase
{
    public XElement Element { get; }

    /// <summary>
    /// empty when the attribute is absent, so an element without uid still wraps
    /// </summary>
    public string Uid => Element.Attribute("uid")?.Value ?? "";

    /// <summary>
    /// mirrors the isexpanded attribute, false removes it
    /// </summary>
    public bool IsExpanded
    {
        // only the exact text true counts as expanded, any other value reads as false
        get => Element.Attribute("isexpanded")?.Value == "true";
        set => Element.SetAttributeValue("isexpanded", value ? "true" : null);
    }

    protected WrapperBase(XElement el)
    {
        Element = el;
    }
}
