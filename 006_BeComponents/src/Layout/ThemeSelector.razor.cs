/*
 * Renders a compact MudBlazor dropdown menu that lists every theme in AppThemeDefinitions.All and
 * switches the active theme through ThemeService, building the render tree by hand instead of with
 * Razor markup. BuildRenderTree emits the menu and hands it RenderThemeItems as its content.
 * RenderThemeItems emits one clickable item per theme. RenderThemeItem draws each item's row with
 * a check icon for the theme that ThemeService reports as current and a circle for the others. The
 * localizer supplies the menu's tooltip title.
 */
using BeComponents.Services;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Layout;

public class ThemeSelector : ComponentBase
{
    /// <summary>
    /// The three icon constants are SVG group markup, which MudBlazor components accept as Icon
    /// strings.
    /// </summary>
    private const string PaletteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M200.77,53.89A103.27,103.27,0,0,0,128,24h-1.07A104,104,0,0,0,24,128c0,43,26.58,79.06,69.36,94.17A32,32,0,0,0,136,192a16,16,0,0,1,16-16h46.21a31.81,31.81,0,0,0,31.2-24.88,104.43,104.43,0,0,0,2.59-24A103.28,103.28,0,0,0,200.77,53.89Zm13,93.71A15.89,15.89,0,0,1,198.21,160H152a32,32,0,0,0-32,32,16,16,0,0,1-21.31,15.07C62.49,194.3,40,164,40,128a88,88,0,0,1,87.09-88h.9a88.35,88.35,0,0,1,88,87.25A88.86,88.86,0,0,1,213.81,147.6ZM140,76a12,12,0,1,1-12-12A12,12,0,0,1,140,76ZM96,100A12,12,0,1,1,84,88,12,12,0,0,1,96,100Zm0,56a12,12,0,1,1-12-12A12,12,0,0,1,96,156Zm88-56a12,12,0,1,1-12-12A12,12,0,0,1,184,100Z\"/></g>";

    private const string CheckIcon = "<g transform=\"scale(0.09375)\"><path d=\"M229.66,77.66l-128,128a8,8,0,0,1-11.32,0l-56-56a8,8,0,0,1,11.32-11.32L96,188.69,218.34,66.34a8,8,0,0,1,11.32,11.32Z\"/></g>";

    private const string CircleIcon = "<g transform=\"scale(0.09375)\"><path d=\"M128,24A104,104,0,1,0,232,128,104.11,104.11,0,0,0,128,24Zm0,192a88,88,0,1,1,88-88A88.1,88.1,0,0,1,128,216Z\"/></g>";

    [Inject]
    private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    [Inject]
    private ThemeService ThemeSvc { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are literal constants tied to source positions, as Blazor's diffing
    /// expects, so they must stay fixed and must not be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Icon", PaletteIcon);
        builder.AddComponentParameter(2, "Color", Color.Inherit);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "AnchorOrigin", (Origin?)Origin.BottomRight);
        builder.AddComponentParameter(6, "TransformOrigin", Origin.TopRight);
        builder.AddComponentParameter(7, "Title", Loc["TOOLTIP_SELECT_THEME"]);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderThemeItems);
        builder.CloseComponent();
    }

    private void RenderThemeItems(RenderTreeBuilder builder)
    {
        // Only each entry's theme name is used, and the second tuple element is discarded. Every
        // item reuses sequence numbers 9 to 11 because they mark the same source position on each
        // pass.
        foreach (var (themeName, _) in AppThemeDefinitions.All)
        {
            var name = themeName;
            builder.OpenComponent<MudMenuItem>(9);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after SetThemeAsync completes, so the check mark moves to the newly chosen theme.
            builder.AddComponentParameter(10, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ThemeSvc.SetThemeAsync(name)));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder => RenderThemeItem(itemBuilder, name)));
            builder.CloseComponent();
        }
    }

    private void RenderThemeItem(RenderTreeBuilder builder, string name)
    {
        builder.OpenComponent<MudStack>(12);
        builder.AddComponentParameter(13, "Row", true);
        builder.AddComponentParameter(14, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(15, "Spacing", 1);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudIcon>(17);
            // This is an exact string comparison of the theme name, evaluated again on every
            // render.
            stackBuilder.AddComponentParameter(18, "Icon", ThemeSvc.CurrentName == name ? CheckIcon : CircleIcon);
            stackBuilder.AddComponentParameter(19, "Size", Size.Small);
            stackBuilder.CloseComponent();
            // A literal space separates the icon from the theme name in the row.
            stackBuilder.AddMarkupContent(20, " ");
            stackBuilder.AddContent(21, name);
        }));
        builder.CloseComponent();
    }
}
