using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.Extensions.Localization;
using BeComponents.Components;
using BeComponents.Services;

namespace BeComponents.Pages;

[Route("/kedel")]
public partial class Boiler : BePageBase
{
    /// <summary>
    /// Must match the PageId passed to every FieldHelp in the markup, so help anchors resolve to
    /// this page.
    /// </summary>
    protected override string PageId => "Boiler";
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Static so all page instances share one ownership map; this page claims the BOILER rows and
    /// the has_boiler flag on HEATING_SYSTEMS.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic =
        new SimplePageOwnership(
            "Boiler",
            elementTypes: ["BOILER"],
            parentRefs:
            [
                ("HEATING_SYSTEMS", "has_boiler"),
            ]);

    [Inject] private BuildingValidationService Validation { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

    private MudSelect<string>? _boilFuelSelect;

    // FieldHelp reveal-on-scroll: expand a Boiler row before scroll fires.
    protected override bool RevealForHelp(string anchorId)
    {
        // Without capturing the specific boiler the user clicked, expand the first boiler
        // row — covers the common single-boiler case and at least opens the right scope.
        var first = State.Model?.Boilers.FirstOrDefault();
        // Returns true only when a row was actually expanded, so the caller knows a re-render is
        // needed before scrolling; an empty or null model returns false.
        if (first is not null && !first.IsExpanded)
        {
            first.IsExpanded = true;
            return true;
        }
        return false;
    }

    private void Changed() => StateHasChanged();

    // Boiler is a multi-row section: rows are dynamic and may be many. The user controls
    // expansion via the per-row chevron header (bound IsExpanded). No bulk Toggle/Expand/
    // Collapse buttons here — those are reserved for short, bounded panels.

    // ── Section-button handlers (structural action — undo must not cross) ─────

    private void AddBoiler()
    {
        // Recorded before the model changes, so the structural marker sits between field edits and
        // undo stops at it.
        RecordStructural("BTN_ADD_BOILER");
        State.Model.AddBoiler();
        RebuildModel();
    }

    private void DeleteBoiler(BoilerWrapper b)
    {
        // Same ordering as AddBoiler: mark first, then remove, then rebuild.
        RecordStructural("BTN_DELETE_BOILER");
        State.Model.RemoveBoiler(b);
        RebuildModel();
    }
}
