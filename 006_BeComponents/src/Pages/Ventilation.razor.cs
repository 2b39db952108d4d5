using BeComponents.Components;
using FenbeVan.Model;
using BeDoc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Interfaces;
using MudBlazor.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace BeComponents.Pages;

[Route("/ventilation")]
public partial class Ventilation : BePageBase
{
    #region RenderFragments: ZusammenfassungFiltersets

    /// <summary>
    /// Builds the summary bar under the room list; when the list is empty nothing at all is
    /// rendered, so no zero totals appear.
    /// </summary>
    private RenderFragment VentSummary(List<VentilationWrapper> items) => builder =>
    {
        if (items.Any())
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Elevation", 1);
            builder.AddComponentParameter(2, "Class", "pa-3 mt-3");
            builder.AddComponentParameter(3, "Style", "flex-shrink: 0");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(0, "div");
                paper.AddAttribute(1, "class", "d-flex flex-wrap gap-4 align-center");

                paper.OpenComponent<MudText>(2);
                paper.AddComponentParameter(3, "Typo", Typo.subtitle2);
                paper.AddComponentParameter(4, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenElement(0, "strong");
                    text.AddContent(1, Loc["SUM_TOTAL"]);
                    text.AddContent(2, ":");
                    text.CloseElement();
                }));
                paper.CloseComponent();

                RenderSumChip(paper, 10, Loc["SUM_TOTAL_AREA"], items.Sum(x => x.Area), "m²", Color.Default);
                // Occupancy-weighted area multiplies each room's area by its factor, e.g. 20 m² at
                // 0.5 plus 10 m² at 1.0 gives 20.0 m².
                RenderSumChip(paper, 20, Loc["SUM_VENT_AREA_FO"], items.Sum(x => (x.Area) * (x.OccupancyFactor)), "m²", Color.Primary);
                // Airflow per room is area times the per-area rate, so 20 m² at 0.35 gives 7 l/s
                // toward the total.
                RenderSumChip(paper, 30, Loc["SUM_SEASON_WINTER"], items.Sum(x => (x.Area) * (x.MechVentFlow)), "l/s", Color.Default);
                RenderSumChip(paper, 40, Loc["SUM_SEASON_SUMMER"], items.Sum(x => (x.Area) * (x.MechVentDay)), "l/s", Color.Default);
                RenderSumChip(paper, 50, Loc["SUM_SEASON_NIGHT"], items.Sum(x => (x.Area) * (x.MechVentNight)), "l/s", Color.Default);

                // Sequence numbers continue past the chip blocks at 10 to 50, so the tooltip keeps
                // a stable position in the render tree.
                paper.OpenComponent<MudTooltip>(60);
                paper.AddComponentParameter(61, "Text", (string)Loc["TIP_VENT_COOLED_SHARE"]);
                paper.AddComponentParameter(62, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudChip<string>>(0);
                    tooltip.AddComponentParameter(1, "Variant", Variant.Outlined);
                    // The share is highlighted only when above zero; a share of exactly zero stays
                    // in the default colour.
                    tooltip.AddComponentParameter(2, "Color", CooledShare() > 0 ? Color.Primary : Color.Default);
                    tooltip.AddComponentParameter(3, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.AddContent(0, Loc["SUM_VENT_COOLED"]);
                        chip.AddContent(1, ": ");
                        chip.OpenElement(2, "strong");
                        // The share is computed once for the colour and again for the text, so
                        // both must return the same value within one render.
                        chip.AddContent(3, PctText(CooledShare()));
                        chip.AddContent(4, " %");
                        chip.CloseElement();
                        chip.AddContent(5, " (");
                        chip.AddContent(6, AreaText(CooledArea(items)));
                        chip.AddContent(7, " m²)");
                    }));
                    tooltip.CloseComponent();
                }));
                paper.CloseComponent();

                paper.CloseElement();
            }));
            builder.CloseComponent();
        }
    };

    private static void RenderSumChip(RenderTreeBuilder builder, int sequence, string label, double value, string unit, Color color)
    {
        // Each chip sits in its own region so its inner sequence numbers can start at 0 without
        // clashing with the caller's; the caller's distinct sequence values keep the chips apart
        // for diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(chip =>
        {
            chip.AddContent(0, label);
            chip.AddContent(1, ": ");
            chip.OpenElement(2, "strong");
            // Sums show one decimal in the current culture, e.g. 123.456 becomes "123.5".
            chip.AddContent(3, value.ToString("F1"));
            chip.CloseElement();
            chip.AddContent(4, $" {unit}");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion
}
