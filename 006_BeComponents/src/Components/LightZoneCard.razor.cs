/*
 * Component state for a light load: the parent supplies the load and callbacks, settings,
 * validation and localization come by injection, and field changes go to the parent through Rec.
 */
using FenbeVan.Model;
using BeLocalize;
using FenbeVan.Validation;
using BeComponents.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;

using MudSelect = MudBlazor.MudSelect<string>;

namespace BeComponents.Components;

public partial class LightZoneCard
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// The parent must set this, since default! leaves it null and Rec reads Load.Uid.
    /// </summary>
    [Parameter] public LightLoadWrapper Load { get; set; } = default!;
    [Parameter] public EventCallback OnChanged { get; set; }
    // ── Аудит-лог ────────────────────────────────────────────────────────
    [Parameter] public Action<string, string, string, string, string, string, string, string>? OnRecordField { get; set; }
    [Parameter] public EventCallback OnFieldBlur { get; set; }

    /// <summary>
    /// Puts the load's Uid and the fixed "LIGHT_LOAD" tag fourth and fifth, between the three
    /// d-values and the three x-values; with no handler set, nothing happens.
    /// </summary>
    private void Rec(string key, string dOld, string dNew,
                     string xField, string xOld, string xNew)
        => OnRecordField?.Invoke(key, dOld, dNew, Load.Uid, "LIGHT_LOAD", xField, xOld, xNew);

    [Inject] private ISettingsService?        Settings   { get; set; }
    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;
    private MudSelect _lightControlSelect;
}
