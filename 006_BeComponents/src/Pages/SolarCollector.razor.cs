/*
 * Code-behind for the solar collector page at the given route. It declares which model element and
 * heating-system field the page owns, and opens the first collector's panel when help points into
 * it. It supplies an orientation validator and a tank volume readout. Adding or deleting a
 * collector records a named structural action, changes the model, then rebuilds it.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using FenbeVan.Validation;

using BeLocalize;
using BeComponents.Components;
using BeComponents.Services;
using BeDoc;


namespace BeComponents.Pages
{
    [Route("/solvarme")]
    public partial class SolarCollector : BePageBase
    {
        [Inject] private BuildingValidationService Validation { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

        /// <summary>
        /// Declares what this page owns: the SOLAR_COLLECTOR element and the has_solar_collector field of
        /// HEATING_SYSTEMS. Static because it is the same for every page instance.
        /// </summary>
        private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
            "SolarCollector",
            ["SOLAR_COLLECTOR"],
            [("HEATING_SYSTEMS", "has_solar_collector")]);

        protected override string PageId => "SolarCollector";

        protected override BeComponents.Services.IPageOwnership Ownership => _ownershipStatic;
        protected override bool RevealForHelp(string anchorId)
        {
            // Felterne ligger i den første kollektors ekspansionspanel — åbn det.
            var sc = State.Model?.SolarCollectors.FirstOrDefault();
            // Returns true only when this call actually opened the panel; no collector, or an
            // already open panel, gives false.
            if (sc == null || sc.IsExpanded) return false;
            sc.IsExpanded = true;
            return true;
        }

        private MudSelect<string> _scTypeSelect = null!;
        /// <summary>
        /// Yields null for a valid orientation, which MudBlazor treats as no error, and the
        /// localized message otherwise.
        /// </summary>
        private System.Func<string, string> OrientValidator =>
            v => FenbeVan.Model.TranspConstructWrapper.IsValidOrientation(v)
                ? null!
                : Loc["VAL_WIN_ORIENT"];

        private string TankVolumeDisplay
        {
            get
            {
                // Volumen af solvarmetanken (ellers den første tank): antal × volumen
                var tanks = State.Model?.DhwSystem;
                // Prefers the first solar-heated tank, else the first tank; Count 2 and Volume 150
                // display "300". With no model, no DHW system or no tanks it shows "-".
                var solarTank = tanks?.Tanks.FirstOrDefault(t => t.SolarHeat) ?? tanks?.Tanks.FirstOrDefault();
                return solarTank != null ? (solarTank.Count * solarTank.Volume).ToString("F0") : "-";
            }
        }

        /// <summary>
        /// Forces a re-render after a field edit.
        /// </summary>
        private void Changed() => StateHasChanged();

        private void AddCollector()
        {
            // State.Model is accessed with the null-forgiving operator, so this throws if no model
            // is loaded.
            RecordStructural("BTN_ADD_SOLAR_COLLECTOR");
            State.Model!.AddSolarCollector();
            RebuildModel();
        }

        private void DeleteCollector(FenbeVan.Model.SolarCollectorWrapper sc)
        {
            RecordStructural("BTN_DELETE_SOLAR_COLLECTOR");
            State.Model!.RemoveSolarCollector(sc);
            RebuildModel();
        }
    }
}
