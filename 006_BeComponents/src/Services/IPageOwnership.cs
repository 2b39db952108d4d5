using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// Describes one E05 T-II page (Windows, Ventilation, etc.) for the purposes
/// of the Compare window. Implementations own the page's slice of the
/// <see cref="Be05Model"/> and know how to pull it out as a flat list of
/// element pairs plus the parent refs addressed by those elements.
/// </summary>
public interface IPageOwnership
{
    /// <summary>Stable identifier used to look the page up in
    /// <see cref="FileHandlingService"/>'s registration table and by the
    /// CompareService dispatcher.</summary>
    string PageId { get; }

    /// <summary>Returns the page's elements as (type, XML) snapshots, the
    /// contents of the parent fields the page owns, plus the UIDs its elements
    /// refer to.</summary>
    (List<(string Type, string Xml)> elements,
     Dictionary<string, string> parentRefs,
     List<string> referencedUids) Capture(Be05Model model);

    /// <summary>Applies a previously-captured set of values back into the
    /// Be05Model.</summary>
    void Apply(Be05Model model,
               List<(string Type, string Xml)> elements,
               Dictionary<string, string> parentRefs);
}
