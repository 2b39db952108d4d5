/*
 * Adds, removes and retypes distribution pumps on the model held by an injected state service,
 * forcing a re-render after each change.
 */
using Microsoft.AspNetCore.Components;

namespace BeComponents.Components;

public partial class PumpSection
{
    [Inject]
    BeComponents.Services.ModelStateService State { get; set; } = default!;

    [Parameter]
    public FenbeVan.Model.HeatDistributionWrapper System { get; set; } = default!;
    private void AddPump()
    {
        // When no model is loaded the call is skipped, and each new pump starts with the
        // "pump_const_year" type tag.
        State.Model?.AddDistPump("pump_const_year");
        StateHasChanged();
    }
    private void DeletePump(FenbeVan.Model.DistPumpWrapper p)
    {
        State.Model?.RemoveDistPump(p);
        StateHasChanged();
    }
    private void UpdateType(FenbeVan.Model.DistPumpWrapper p, string newTag)
    {
        State.Model?.UpdatePumpType(p, newTag);
        StateHasChanged();
    }

    [Inject]
    Microsoft.Extensions.Localization.IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = default!;
}
