using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeComponents.Components;
using BeComponents.Services;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Assumptions page — calculation conditions, environmental settings,
/// dimensioning temperatures, setpoint temperatures, energy factors,
/// other assumptions, and energy frame definition.
/// </summary>
public partial class Assumptions : BePageBase
{
    /// <summary>
    /// Supplies the limit checks and the on-blur clamping used by every numeric field on this page.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = default!;

    private MudSelect<string> _calcConditionSelect = default!;

    protected override string PageId => "Assumptions";

    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// One shared static ownership instance, because it holds only the page id with empty lists and
    /// no extra data.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        "Assumptions",
        Array.Empty<string>(),
        Array.Empty<(string, string)>(),
        null
    );

    // ── Energy frame gating ──

    /// <summary>
    /// Energy frame correction fields are only editable when the calculation
    /// condition is Actual and the building type is .ATYPE. or .LTYPE.
    /// </summary>
    private static bool FrameCorrectionEnabled(BuildingWrapper b)
        => b.CalcCondition == ".ACTUAL."
           && (b.BuildingType == ".ATYPE." || b.BuildingType == ".LTYPE.");

    /// <summary>
    /// Every edit handler ends here so the page re-renders with the new value, error state and
    /// frame-correction gating.
    /// </summary>
    private void Changed() => StateHasChanged();
}
