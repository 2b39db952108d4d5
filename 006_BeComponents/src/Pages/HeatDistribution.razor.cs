/*
 * Backs the heat distribution editing page at /varmefordeling and gives the base page its page id
 * and ownership description. Every add, delete or pump-type action follows the same order: record
 * a structural event under a button key, change the shared State.Model, then call RebuildModel.
 * Changed only asks the component to re-render.
 */
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Varmefordeling — heat distribution grid editing page.
/// </summary>
[Route("/varmefordeling")]
public partial class HeatDistribution : BePageBase
{
    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Built once and shared by every instance of the page, it pairs the page name with five owned
    /// keys and one (BUILDING, has_heat_distribution) pair.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        "HeatDistribution",
        new[] { "HEAT_DISTRIBUTION", "HEAT_TUBE", "DIST_PUMP", "INLET_TEMP", "RETURN_TEMP" },
        new[] { ("BUILDING", "has_heat_distribution") });

    protected override string  PageId    => "HeatDistribution";
    protected override IPageOwnership Ownership => _ownershipStatic;

    private MudSelect<int> _hdTubeTypeSelect = null!;

    private void Changed()
    {
        StateHasChanged();
    }

    // ── Heat tube: add / delete ────────────────────────────────────

    private void AddTube()
    {
        // The event is recorded before the model changes, so it is already recorded even if the
        // model call throws.
        RecordStructural("BTN_ADD_HEAT_TUBE");
        State.Model.AddHeatTube();
        RebuildModel();
    }

    private void DeleteTube(HeatTubeWrapper tube)
    {
        RecordStructural("BTN_DELETE_HEAT_TUBE");
        State.Model.RemoveHeatTube(tube);
        RebuildModel();
    }

    // ── Dist pump: add / delete ────────────────────────────────────

    private void AddPump()
    {
        RecordStructural("BTN_ADD_DIST_PUMP");
        // A new pump always starts with the pump_const_year tag, which ChangePumpType can replace
        // later.
        State.Model.AddDistPump("pump_const_year");
        RebuildModel();
    }

    private void DeletePump(DistPumpWrapper pump)
    {
        RecordStructural("BTN_DELETE_DIST_PUMP");
        State.Model.RemoveDistPump(pump);
        RebuildModel();
    }

    private void ChangePumpType(DistPumpWrapper pump, string newTag)
    {
        RecordStructural("BTN_UPDATE_PUMP_TYPE");
        // A type change is handled as a structural edit, so it takes the same record, change and
        // rebuild path as adding and deleting.
        State.Model.UpdatePumpType(pump, newTag);
        RebuildModel();
    }
}
