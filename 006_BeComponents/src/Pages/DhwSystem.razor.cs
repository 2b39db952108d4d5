/*
 * Code-behind for the domestic hot water page at route /brugsvand. A static ownership object names
 * the element types and three BUILDING flags this page is tied to. Every add and remove handler
 * follows the same three steps: record a structural action id, change State.Model, then call
 * RebuildModel. RevealForHelp and Changed only touch the view state and do not rebuild.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using BeLocalize;
using BeComponents.Components;
using BeComponents.Services;

namespace BeComponents.Pages;

[Route("/brugsvand")]
public partial class DhwSystem : BePageBase
{
    /// <summary>
    /// Static, so all instances of this page share one ownership object. Its pageId uses the same
    /// string as PageId below.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        pageId: "DhwSystem",
        elementTypes: new[] { "DHW_SYSTEM", "DHW_TANK", "DHW_PIPE", "DHW_PUMP_CIRC", "HEATER_EL", "HEATER_GAS" },
        parentRefs: new[]
        {
            (FlagHeader: "BUILDING", FlagKey: "has_hot_water"),
            (FlagHeader: "BUILDING", FlagKey: "has_el_heater"),
            (FlagHeader: "BUILDING", FlagKey: "has_gas_heater"),
        });

    /// <summary>
    /// default! only silences the nullable warning; the field holds null until something assigns
    /// it.
    /// </summary>
    private MudSelect<string> _dhwElHeatSelect = default!;

    protected override string PageId => "DhwSystem";

    /// <summary>
    /// Returns the shared static instance rather than building one per page.
    /// </summary>
    protected override IPageOwnership Ownership => _ownershipStatic;

    // Expands the first tank so a help anchor inside it becomes visible.
    protected override bool RevealForHelp(string anchorId)
    {
        // The chain stops at a null Model or DhwSystem, but Tanks itself is read without a null
        // check.
        var tank = State.Model?.DhwSystem?.Tanks.FirstOrDefault();
        // Returns false when there is nothing to change. Example: with two collapsed tanks, only
        // the first is expanded and true is returned. A second call then returns false.
        if (tank is null || tank.IsExpanded)
            return false;
        tank.IsExpanded = true;
        return true;
    }

    /// <summary>
    /// Re-renders only, without RebuildModel, so it suits edits that leave the structure unchanged.
    /// </summary>
    private void Changed() => StateHasChanged();

    private void AddDhwSystem()
    {
        // The action id is recorded before the model changes, and the rebuild comes last so the
        // page shows the new structure.
        RecordStructural("BTN_ADD_DHW_SYSTEM");
        State.Model.EnsureDhwSystem();
        RebuildModel();
    }

    // Tank CRUD calls RebuildModel so the page follows the rebuilt model.
    private void AddTank()
    {
        RecordStructural("BTN_ADD_DHW_TANK");
        State.Model.AddDhwTank();
        RebuildModel();
    }
    private void DeleteTank(FenbeVan.Model.DhwTankWrapper t)
    {
        RecordStructural("BTN_DELETE_DHW_TANK");
        State.Model.RemoveDhwTank(t);
        RebuildModel();
    }
    private void AddTankPipe(FenbeVan.Model.DhwTankWrapper t)
    {
        RecordStructural("BTN_ADD_DHW_PIPE");
        State.Model.AddDhwTankPipe(t);
        RebuildModel();
    }
    private void DeleteTankPipe(FenbeVan.Model.DhwTankWrapper t, FenbeVan.Model.DhwPipeWrapper p)
    {
        RecordStructural("BTN_DELETE_DHW_PIPE");
        State.Model.RemoveDhwTankPipe(t, p);
        RebuildModel();
    }

    // DHW pumps belong to a tank: AddTankPump(t) / DeleteTankPump(t) create
    // or drop that tank's own pump.
    private void AddTankPump(FenbeVan.Model.DhwTankWrapper t)
    {
        RecordStructural("BTN_ADD_DHW_PUMP");
        State.Model.AddDhwTankPump(t);
        RebuildModel();
    }
    private void DeleteTankPump(FenbeVan.Model.DhwTankWrapper t)
    {
        RecordStructural("BTN_DELETE_DHW_PUMP");
        State.Model.RemoveDhwTankPump(t);
        RebuildModel();
    }
    // Pipes attached to the tank's pump.
    private void AddPumpPipe(FenbeVan.Model.DhwTankWrapper t)
    {
        RecordStructural("BTN_ADD_PUMP_PIPE");
        // Passes the tank's Pump rather than the tank, so the pipe goes to whichever pump the tank
        // holds at that moment.
        State.Model.AddDhwPumpPipe(t.Pump);
        RebuildModel();
    }
    private void DeletePumpPipe(FenbeVan.Model.DhwTankWrapper t, FenbeVan.Model.DhwPipeWrapper p)
    {
        RecordStructural("BTN_DELETE_PUMP_PIPE");
        State.Model.RemoveDhwPumpPipe(t.Pump, p);
        RebuildModel();
    }

    // Electric and gas heater helpers
    private void AddHeaterEl()
    {
        RecordStructural("BTN_ADD_HEATER_EL");
        State.Model.AddHeaterEl();
        RebuildModel();
    }
    private void RemoveHeaterEl()
    {
        RecordStructural("BTN_REMOVE_HEATER_EL");
        State.Model.RemoveHeaterEl();
        RebuildModel();
    }
    private void AddHeaterGas()
    {
        RecordStructural("BTN_ADD_HEATER_GAS");
        State.Model.AddHeaterGas();
        RebuildModel();
    }
    private void RemoveHeaterGas()
    {
        RecordStructural("BTN_REMOVE_HEATER_GAS");
        State.Model.RemoveHeaterGas();
        RebuildModel();
    }

    /// <summary>
    /// Set by Blazor's property injection after construction, so these properties are not usable in
    /// a constructor.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;
}
