/*
 * Renders an outlined card listing the building parts next to one unheated space as an editable
 * grid, built directly with RenderTreeBuilder. BuildRenderTree wraps RenderCardContent in a
 * MudCard. RenderCardContent draws a header row with the title and an add button, then either an
 * info alert when Elements is empty or a MudDataGrid whose columns come from RenderColumns. Cells
 * edit the parent's wrapper objects in place, check area and U-value against BuildingLimits
 * through the injected validation service, correct them on blur and report changes through
 * OnChanged. The parent owns the list: adding and deleting only raise OnAdd and OnDelete.
 */
using BeComponents;
using BeComponents.Components;
using BeComponents.Services;
using BeLocalize;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using System.Linq;
using System.Text.Json;

namespace BeComponents.Components
{
    /// <summary>
    /// Karte mit den Bauteilen gegen einen unbeheizten Raum im Wärmeschutznachweis:
    /// Name, Fläche, U-Wert und daraus berechnetes A·U, mit Hinzufügen und Löschen je Zeile.
    /// </summary>
    public class UnheatedZoneSection : ComponentBase
    {
        /// <summary>
        /// SVG markup strings like this one are passed as the MudIconButton Icon parameter for the
        /// header's add button; DeleteIcon below is used the same way in each row.
        /// </summary>
        private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";

        private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        /// <summary>Caption im Card-Header oberhalb der Grid.</summary>
        [Parameter] public string Title { get; set; } = "";

        /// <summary>
        /// Suffix für HelpPages-Field-IDs
        /// — hält die Hilfe-Referenzen pro Zone eindeutig.
        /// </summary>
        [Parameter] public string IdSuffix { get; set; } = "";

        /// <summary>Konstruktions-Einträge (Name + Fläche + U-Wert).</summary>
        [Parameter] public IReadOnlyList<UnheatedElementWrapper> Elements { get; set; } = Array.Empty<UnheatedElementWrapper>();

        /// <summary>
        /// Raised by the header button with no argument; the parent must extend Elements and
        /// re-render before a new row shows.
        /// </summary>
        [Parameter] public EventCallback OnAdd { get; set; }
        /// <summary>
        /// Raised after area or U-value input and after the blur correction of either; name edits
        /// do not raise it.
        /// </summary>
        [Parameter] public EventCallback OnChanged { get; set; }
        /// <summary>Löscht einen Eintrag.</summary>
        [Parameter] public EventCallback<UnheatedElementWrapper> OnDelete { get; set; }

        [Inject] private BuildingValidationService Validation { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

        /// <summary>
        /// Sequence numbers restart at 0 in every nested builder because each RenderFragment gets
        /// its own builder; they must stay fixed literals so Blazor's diff can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Outlined", true);
            builder.AddComponentParameter(2, "Class", "pa-3 mb-4");
            // The method group becomes the card's child fragment, so the whole body is rebuilt on
            // every render of this component.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderCardContent);
            builder.CloseComponent();
        }

        private void RenderCardContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center mb-2");

            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenElement(0, "b");
                title.AddContent(1, Title);
                title.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(5);
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(6);
            builder.AddComponentParameter(7, "Icon", AddIcon);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "Size", Size.Small);
            // Wraps the parameterless OnAdd as the MouseEventArgs callback the button expects; the
            // click details are dropped.
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
            builder.CloseComponent();

            builder.CloseElement();

            // Elements defaults to an empty array, so the alert appears when the parent passes no
            // list.
            if (!Elements.Any())
            {
                builder.OpenComponent<MudAlert>(20);
                builder.AddComponentParameter(21, "Severity", Severity.Info);
                builder.AddComponentParameter(22, "Dense", true);
                builder.AddComponentParameter(23, "Class", "mb-4");
                builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(alert =>
                {
                    // The cast turns the LocalizedString into its text.
                    alert.AddContent(0, (string)Loc["MSG_NO_PARTS"]);
                }));
                builder.CloseComponent();
            }
            else
            {
                // The alert (20–24) and the grid (30–39) use different sequence ranges, so
                // switching between empty and non-empty swaps whole subtrees instead of patching
                // one into the other.
                builder.OpenComponent<MudDataGrid<UnheatedElementWrapper>>(30);
                builder.AddComponentParameter(31, "Striped", true);
                // Rows are the wrapper instances themselves, so every cell edit changes the
                // parent's objects directly.
                builder.AddComponentParameter(32, "Items", (IEnumerable<UnheatedElementWrapper>)Elements);
                builder.AddComponentParameter(33, "Dense", true);
                builder.AddComponentParameter(34, "Hover", true);
                builder.AddComponentParameter(35, "Bordered", true);
                builder.AddComponentParameter(36, "Elevation", 0);
                builder.AddComponentParameter(37, "Class", "be-table-grid be-rot-head be-rot-head-sm");
                builder.AddComponentParameter(38, "ColumnResizeMode", ResizeMode.Column);
                builder.AddComponentParameter(39, "Columns", (RenderFragment)RenderColumns);
                builder.CloseComponent();
            }
        }

        private void RenderColumns(RenderTreeBuilder builder)
        {
            // Name
            builder.OpenComponent<TemplateColumn<UnheatedElementWrapper>>(0);
            builder.AddComponentParameter(1, "HeaderTemplate", Header("FIELD_NAME", "TBL_HDR_OPAQUE_NAME"));
            // The template maps each row's CellContext to a fragment; context.Item is that row's
            // wrapper.
            builder.AddComponentParameter(2, "CellTemplate", (RenderFragment<CellContext<UnheatedElementWrapper>>)(context => cell =>
            {
                cell.OpenComponent<MudTextField<string>>(0);
                cell.AddComponentParameter(1, "Variant", Variant.Text);
                cell.AddComponentParameter(2, "Underline", false);
                cell.AddComponentParameter(3, "Margin", Margin.Dense);
                cell.AddComponentParameter(4, "Value", context.Item.Name);
                // The new name goes straight into the item with no validation or parent
                // notification.
                cell.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => context.Item.Name = v));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Fläche
            builder.OpenComponent<TemplateColumn<UnheatedElementWrapper>>(10);
            builder.AddComponentParameter(11, "HeaderTemplate", Header("FIELD_OPAQUE_AREA", "TBL_HDR_OPAQUE_AREA"));
            builder.AddComponentParameter(12, "CellTemplate", (RenderFragment<CellContext<UnheatedElementWrapper>>)(context => cell =>
            {
                cell.OpenComponent<BeNumericField<double>>(0);
                cell.AddComponentParameter(1, "Variant", Variant.Text);
                cell.AddComponentParameter(2, "Underline", false);
                cell.AddComponentParameter(3, "Margin", Margin.Dense);
                cell.AddComponentParameter(4, "HideSpinButtons", true);
                cell.AddComponentParameter(5, "Value", context.Item.Area);
                // Typed input is stored as is, even outside the limits, and the parent is notified
                // at once; correction waits for OnBlur.
                cell.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    context.Item.Area = v;
                    OnChanged.InvokeAsync();
                }));
                // Area is shown with two decimals; the U-value column uses three.
                cell.AddComponentParameter(7, "Format", "F2");
                // Error flag and text are computed from the stored value on each render, so they
                // follow the latest input until blur replaces it.
                cell.AddComponentParameter(8, "Error", Validation.IsInvalid(context.Item.Area, BuildingLimits.OpaqueArea));
                cell.AddComponentParameter(9, "ErrorText", Validation.GetErrorText(context.Item.Area, BuildingLimits.OpaqueArea));
                cell.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    // Replaces the value with the service's corrected value for the same limit,
                    // requests a re-render so the field shows it, then tells the parent so
                    // dependent totals use the corrected area.
                    context.Item.Area = Validation.Correct(context.Item.Area, BuildingLimits.OpaqueArea);
                    StateHasChanged();
                    OnChanged.InvokeAsync();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // U-Wert
            builder.OpenComponent<TemplateColumn<UnheatedElementWrapper>>(20);
            builder.AddComponentParameter(21, "HeaderTemplate", Header("FIELD_OPAQUE_U", "TBL_HDR_OPAQUE_U"));
            builder.AddComponentParameter(22, "CellTemplate", (RenderFragment<CellContext<UnheatedElementWrapper>>)(context => cell =>
            {
                cell.OpenComponent<BeNumericField<double>>(0);
                cell.AddComponentParameter(1, "Variant", Variant.Text);
                cell.AddComponentParameter(2, "Underline", false);
                cell.AddComponentParameter(3, "Margin", Margin.Dense);
                cell.AddComponentParameter(4, "HideSpinButtons", true);
                cell.AddComponentParameter(5, "Value", context.Item.UValue);
                cell.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    context.Item.UValue = v;
                    OnChanged.InvokeAsync();
                }));
                cell.AddComponentParameter(7, "Format", "F3");
                cell.AddComponentParameter(8, "Error", Validation.IsInvalid(context.Item.UValue, BuildingLimits.UValue));
                cell.AddComponentParameter(9, "ErrorText", Validation.GetErrorText(context.Item.UValue, BuildingLimits.UValue));
                cell.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    // Same blur sequence as the area column, using the U-value limit.
                    context.Item.UValue = Validation.Correct(context.Item.UValue, BuildingLimits.UValue);
                    StateHasChanged();
                    OnChanged.InvokeAsync();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // A·U (nur Anzeige)
            builder.OpenComponent<TemplateColumn<UnheatedElementWrapper>>(30);
            builder.AddComponentParameter(31, "HeaderTemplate", Header("LABEL_UNHT_WK", "TBL_HDR_UNHT_WK"));
            builder.AddComponentParameter(32, "CellTemplate", (RenderFragment<CellContext<UnheatedElementWrapper>>)(context => cell =>
            {
                cell.OpenComponent<MudTextField<string>>(0);
                cell.AddComponentParameter(1, "Variant", Variant.Text);
                cell.AddComponentParameter(2, "Underline", false);
                cell.AddComponentParameter(3, "Margin", Margin.Dense);
                // A·U is computed on every render and never stored; for example area 10 and
                // U-value 0.28 give about 2.8, shown as "2.80". ToString uses the current culture,
                // so the decimal separator follows it.
                cell.AddComponentParameter(4, "Value", (context.Item.Area * context.Item.UValue).ToString("F2"));
                // Read-only, so this column has no change or blur handler.
                cell.AddComponentParameter(5, "ReadOnly", true);
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Löschen
            builder.OpenComponent<TemplateColumn<UnheatedElementWrapper>>(40);
            // The delete column sets no HeaderTemplate, so its header cell has no text.
            builder.AddComponentParameter(41, "CellTemplate", (RenderFragment<CellContext<UnheatedElementWrapper>>)(context => cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", DeleteIcon);
                cell.AddComponentParameter(2, "Color", Color.Error);
                cell.AddComponentParameter(3, "Size", Size.Small);
                // The closure captures this row's item and hands it to the parent, which must
                // remove it from Elements.
                cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(context.Item)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a column header fragment and ignores the grid's header context. PageId is fixed
        /// and IdSuffix is appended to the field ID, e.g. "FIELD_NAME" with suffix "_2" becomes
        /// "FIELD_NAME_2", keeping help references apart when several zones share the page. The
        /// text key is resolved through the localizer at render time.
        /// </summary>
        private RenderFragment<HeaderContext<UnheatedElementWrapper>> Header(string fieldId, string textKey) => _ => header =>
        {
            header.OpenComponent<GridHeader>(0);
            header.AddComponentParameter(1, "PageId", "UnheatedSpaces");
            header.AddComponentParameter(2, "FieldId", fieldId + IdSuffix);
            header.AddComponentParameter(3, "Text", (string)Loc[textKey]);
            header.CloseComponent();
        };
    }
}
