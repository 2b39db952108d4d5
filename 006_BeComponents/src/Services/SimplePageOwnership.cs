/*
 * Snapshots and restores what one page owns in the XML document: the root children of the
 * configured types, a field value under the first root child of each configured parent name, and
 * optional referenced ids from a delegate. Apply writes back only the elements and parent values
 * that Capture produced.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// Gemeinsame IPageOwnership-Implementierung fuer Stammdaten-Tabellenseiten: erfasst die Elemente
/// eines (Start-)Typs und — falls angegeben — die XField-Inhalte der Eltern-Knoten, um sie bei
/// Anlegen/Loeschen wiederherstellen zu koennen.
/// </summary>
public sealed class SimplePageOwnership : IPageOwnership
{
    private readonly string[] _elementTypes;
    /// <summary>
    /// Pairs of parent element name and field child name. Captured values are keyed by field name
    /// alone, so two pairs with the same field share one entry.
    /// </summary>
    private readonly (string nodeName, string field)[] _parentRefs;
    private readonly Func<Be05Model, List<string>>? _getReferencedUids;

    public string PageId { get; }

    public SimplePageOwnership(string pageId, string[] elementTypes, (string nodeName, string field)[] parentRefs,
        Func<Be05Model, List<string>>? getReferencedUids = null)
    {
        PageId = pageId;
        _elementTypes = elementTypes;
        _parentRefs = parentRefs;
        _getReferencedUids = getReferencedUids;
    }

    public (List<(string Type, string Xml)> elements, Dictionary<string, string> parentRefs, List<string> referencedUids) Capture(Be05Model model)
    {
        var elements = new List<(string, string)>();
        foreach (var type in _elementTypes)
        {
            // Elements are stored as formatted XML strings, grouped by type in the configured
            // order and then in document order.
            foreach (var el in model.Document.Root?.Elements(type) ?? System.Array.Empty<XElement>())
                elements.Add((type, el.ToString(SaveOptions.None)));
        }

        var parents = new Dictionary<string, string>();
        foreach (var (nodeName, field) in _parentRefs)
        {
            var node = model.Document.Root?.Elements(nodeName).FirstOrDefault() ?? model.Document.Root?.Element(nodeName);
            if (node != null)
                parents[field] = node.Element(field)?.Value ?? "";
        }

        var referenced = _getReferencedUids?.Invoke(model) ?? new List<string>();
        return (elements, parents, referenced);
    }

    public void Apply(Be05Model model, List<(string Type, string Xml)> elements, Dictionary<string, string> parentRefs)
    {
        var root = model.Document.Root!;
        foreach (var type in _elementTypes)
            root.Elements(type).Remove();
        foreach (var (nodeName, hasChild) in _parentRefs)
        {
            if (!parentRefs.TryGetValue(hasChild, out var value))
                continue;
            // The target is the first root child with the node name used at capture.
            var parent = root.Elements(nodeName).FirstOrDefault();
            parent?.SetElementValue(hasChild, value);
        }
        foreach (var (_, xml) in elements)
            root.Add(XElement.Parse(xml));
    }
}
