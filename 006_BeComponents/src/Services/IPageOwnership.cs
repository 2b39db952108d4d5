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

    /// <summary>Returns the page's flat element list (sorted by RefNo), its
    /// table elements, plus the list of parent refs that the Be05Model
    /// addresses on this page.</summary>
    (List<(string RefNo, string Value)> Elements,
     Dictionary<string, string> TableElements,
     List<string> ParentRefs) Capture(Be05Model model);

    /// <summary>Applies a previously-captured set of values back into the
    /// Be05Model.</summary>
    void Apply(Be05Model model,
               List<(string RefNo, string Value)> elements,
               Dictionary<string, string> parentRefs);
}
