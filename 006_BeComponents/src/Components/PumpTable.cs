/*
 * Renders an editable table of pump wrappers for one group, built directly with RenderTreeBuilder
 * calls. A header row shows the title and an add button that raises OnAdd. When Pumps is empty, a
 * localized info alert takes the place of the table. Each row writes name, Pnom and fp edits
 * straight onto the wrapper objects the parent passed in. Type changes and deletions are not
 * applied here; they go back to the parent through OnTypeChanged and OnDelete.
 */
using FenbeVan.Model;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Components;

public class PumpTable : ComponentBase
{
    /// <summary>
    /// SVG group markup passed as the Icon string of MudIconButton, which places it inside its own
    /// svg element.
    /// </summary>
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    [Parameter] public string Title { get; set; } = "Pumper";
    /// <summary>
    /// Defaults to an empty collection so that the Any() check in BuildRenderTree has a list to
    /// test when the parent omits this parameter.
    /// </summary>
    [Parameter] public IReadOnlyList<DistPumpWrapper> Pumps { get; set; } = [];
    [Parameter] public EventCallback OnAdd { get; set; }
    [Parameter] public EventCallback<DistPumpWrapper> OnDelete { get; set; }
    /// <summary>
    /// Carries the row's wrapper together with the selected option value. PumpType is never
    /// assigned here, so the select keeps its old value until the parent updates the pump and
    /// re-renders.
    /// </summary>
    [Parameter] public EventCallback<(DistPumpWrapper pump, string type)> OnTypeChanged { get; set; }
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals at each call site so the renderer can match frames
    /// between renders. Each nested fragment has its own builder, so its numbering starts again at
    /// 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex align-center mb-2");
        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.subtitle1);
        // ChildContent is given as a fragment that wraps the title in a bold element.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "b");
            b.AddContent(1, Title);
            b.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(7);
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(8);
        builder.AddComponentParameter(9, "Icon", AddIcon);
        builder.AddComponentParameter(10, "Color", Color.Primary);
        builder.AddComponentParameter(11, "Size", Size.Small);
        // The callback's receiver is this component, so a click also re-renders this component
        // after OnAdd has run.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
        builder.CloseComponent();
        builder.CloseElement();

        // An empty list picks the alert branch, so no table is built at all.
        if (!Pumps.Any())
        {
            builder.OpenComponent<MudAlert>(13);
            builder.AddComponentParameter(14, "Severity", Severity.Info);
            builder.AddComponentParameter(15, "Dense", true);
            builder.AddComponentParameter(16, "Class", "mb-4");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b =>
                b.AddContent(0, Loc["MSG_NO_PUMPS_IN_GROUP"].Value)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudTable<DistPumpWrapper>>(18);
            builder.AddComponentParameter(19, "Items", Pumps);
            builder.AddComponentParameter(20, "Dense", true);
            builder.AddComponentParameter(21, "Hover", true);
            builder.AddComponentParameter(22, "Elevation", 0);
            builder.AddComponentParameter(23, "Bordered", true);
            // Method groups are cast to the delegate types that MudTable expects. RenderRow is
            // invoked once per item of Pumps.
            builder.AddComponentParameter(24, "HeaderContent", (RenderFragment)RenderHeader);
            builder.AddComponentParameter(25, "RowTemplate", (RenderFragment<DistPumpWrapper>)RenderRow);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Header cells are spaced 10 apart because each call uses both sequence and sequence + 1. The
    /// last, empty MudTh lines up with the delete-button column of each row.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        AddHeaderCell(builder, 0, "Navn");
        AddHeaderCell(builder, 10, "Pnom (W)");
        AddHeaderCell(builder, 20, "fp (-)");
        AddHeaderCell(builder, 30, Loc["TBL_HDR_PUMP_TYPE_PLACEMENT"].Value);
        builder.OpenComponent<MudTh>(40);
        builder.CloseComponent();
    }

    /// <summary>
    /// For example, a sequence of 10 opens the MudTh at 10 and sets its text content at 11.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment that closes over the given pump, so each row's inputs and buttons act on
    /// that row's wrapper. Each column uses its own block of ten sequence numbers.
    /// </summary>
    private RenderFragment RenderRow(DistPumpWrapper pump) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", "Navn");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTextField<string>>(0);
            b.AddComponentParameter(1, "Variant", Variant.Outlined);
            b.AddComponentParameter(2, "Immediate", true);
            b.AddComponentParameter(3, "Margin", Margin.Dense);
            b.AddComponentParameter(4, "Value", pump.Name);
            // With Immediate set, every keystroke writes into pump.Name directly, without telling
            // the parent.
            b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => pump.Name = v));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(10);
        builder.AddComponentParameter(11, "DataLabel", "Pnom");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<BeNumericField<double>>(0);
            b.AddComponentParameter(1, "Variant", Variant.Outlined);
            b.AddComponentParameter(2, "Immediate", true);
            b.AddComponentParameter(3, "Margin", Margin.Dense);
            b.AddComponentParameter(4, "HideSpinButtons", true);
            // The F0 format is passed for Pnom, while the fp column below passes F2.
            b.AddComponentParameter(5, "Format", "F0");
            b.AddComponentParameter(6, "Value", pump.Pnom);
            b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v => pump.Pnom = v));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(20);
        builder.AddComponentParameter(21, "DataLabel", "fp");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<BeNumericField<double>>(0);
            b.AddComponentParameter(1, "Variant", Variant.Outlined);
            b.AddComponentParameter(2, "Immediate", true);
            b.AddComponentParameter(3, "Margin", Margin.Dense);
            b.AddComponentParameter(4, "HideSpinButtons", true);
            b.AddComponentParameter(5, "Format", "F2");
            b.AddComponentParameter(6, "Value", pump.Fp);
            b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v => pump.Fp = v));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(30);
        builder.AddComponentParameter(31, "DataLabel", "Type");
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudSelect<string>>(0);
            b.AddComponentParameter(1, "Variant", Variant.Outlined);
            b.AddComponentParameter(2, "Value", pump.PumpType);
            // The lambda returns the Task from InvokeAsync, so the Func<string, Task> overload of
            // Create is chosen and that task is awaited.
            b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => OnTypeChanged.InvokeAsync((pump, v))));
            b.AddComponentParameter(4, "Dense", true);
            b.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                // Four fixed option values are stored. Their labels are resource keys looked up
                // through Loc at render time, so they follow the current culture.
                AddTypeItem(items, 0, "pump_const_year", "SECTION_HD_PUMP_CONST_Y");
                AddTypeItem(items, 10, "pump_const_hs", "SECTION_HD_PUMP_CONST_H");
                AddTypeItem(items, 20, "pump_timereg_hs", "SECTION_HD_PUMP_TIME_H");
                AddTypeItem(items, 30, "pump_combi", "SECTION_HD_PUMP_COMBI");
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(40);
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, "Icon", DeleteIcon);
            b.AddComponentParameter(2, "Color", Color.Error);
            b.AddComponentParameter(3, "Size", Size.Small);
            // The pump captured for this row is what OnDelete receives. Removing it from the list
            // is left to the parent.
            b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete.InvokeAsync(pump)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// An instance method rather than a static one because it needs Loc. For example, a sequence of
    /// 20 places the item at 20, its value at 21 and its label at 22.
    /// </summary>
    private void AddTypeItem(RenderTreeBuilder builder, int sequence, string value, string labelKey)
    {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ChildContent", (RenderFragment)(b => b.AddContent(0, Loc[labelKey].Value)));
        builder.CloseComponent();
    }
}
