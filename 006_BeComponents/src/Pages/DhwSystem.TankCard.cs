/*
 * Renders one tank card of the DhwSystem page with hand-written RenderTreeBuilder fragments. The
 * title bar holds an icon, the tank name as an editable label wrapped in field help, and a delete
 * button. The body holds a subtitle and a grid of three full-width sections; the first is an
 * outlined card with numeric fields and a load-pump area. Each fragment is a lambda that captures
 * the tank wrapper, so nested fragments render against the same instance and their callbacks write
 * straight back to it. Static helpers derive their inner sequence numbers from a base, so each
 * caller's base must leave room for the numbers a helper consumes.
 */
using BeComponents.Components;
using FenbeVan.Model;
using BeDoc;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BeComponents.Pages;

public partial class DhwSystem : BePageBase
{
    /// <summary>
    /// SVG markup passed to MudIcon as its Icon parameter; the outer group transform rescales the
    /// path coordinates.
    /// </summary>
    private const string TankIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,96H208a8,8,0,0,0-8-8H136a8,8,0,0,0-8,8H64V52A12,12,0,0,1,76,40a12.44,12.44,0,0,1,12.16,9.59,8,8,0,0,0,15.68-3.18A28.32,28.32,0,0,0,76,24,28,28,0,0,0,48,52V96H16a8,8,0,0,0-8,8v40a56.06,56.06,0,0,0,56,56v16a8,8,0,0,0,16,0V200h96v16a8,8,0,0,0,16,0V200a56.06,56.06,0,0,0,56-56V104A8,8,0,0,0,240,96Zm-48,8v32H144V104Zm40,40a40,40,0,0,1-40,40H64a40,40,0,0,1-40-40V112H128v32a8,8,0,0,0,8,8h64a8,8,0,0,0,8-8V112h24Z\"/></g>";

    /// <summary>
    /// Same markup form as TankIcon, used by the delete button in the title bar.
    /// </summary>
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// Writes only the wrapper's flag; unlike RenameTank, it calls neither RecordField nor Changed.
    /// </summary>
    private void SetTankExpanded(DhwTankWrapper tank, bool value)
    {
        tank.IsExpanded = value;
    }

    /// <summary>
    /// A flex row that grows to fill the title; the MudSpacer between the name and the button
    /// pushes the delete button to the right end.
    /// </summary>
    private RenderFragment TankTitleContent(DhwTankWrapper tank) => builder =>
    {
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "d-flex align-center flex-grow-1");
        builder.OpenComponent<MudIcon>(150);
        builder.AddComponentParameter(151, "Icon", TankIcon);
        builder.AddComponentParameter(152, "Class", "mr-3");
        builder.CloseComponent();
        // AddFieldHelp takes 154 through 157; the editor fragment passed as its child content
        // starts at 158.
        AddFieldHelp(builder, 154, "FIELD_NAME", TankNameEditor(tank));
        builder.OpenComponent<MudSpacer>(164);
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(166);
        builder.AddComponentParameter(167, "Icon", DeleteIcon);
        builder.AddComponentParameter(168, "Color", Color.Error);
        builder.AddComponentParameter(169, "Size", Size.Small);
        // The lambda captures this card's tank, so a click deletes that tank and no other.
        builder.AddComponentParameter(170, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTank(tank)));
        builder.AddComponentParameter(171, "Class", "mr-4");
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment TankNameEditor(DhwTankWrapper tank) => builder =>
    {
        builder.OpenComponent<EditableLabel>(158);
        builder.AddComponentParameter(159, "Label", (string)Loc["FIELD_NAME"]);
        builder.AddComponentParameter(160, "Value", tank.Name);
        builder.AddComponentParameter(161, "Placeholder", "Beholder");
        // Edits go through RenameTank rather than a direct assignment, so each rename is recorded
        // before it is applied.
        builder.AddComponentParameter(162, "ValueChanged", EventCallback.Factory.Create<string>(this, v => RenameTank(tank, v)));
        builder.CloseComponent();
    };

    private void RenameTank(DhwTankWrapper tank, string v)
    {
        // Called before the assignment so tank.Name still holds the old name; the old and new
        // values are each passed twice, together with the tank's Uid and the "DHW_TANK" and "id"
        // strings.
        RecordField(Loc["FIELD_NAME"], tank.Name, v, tank.Uid, "DHW_TANK", "id", tank.Name, v);
        tank.Name = v;
        // FlushEdit and Changed run only after the new name is stored on the wrapper.
        FlushEdit();
        Changed();
    }

    /// <summary>
    /// Each access builds a new fragment that looks its text up through Loc when it renders, not
    /// when the page is built.
    /// </summary>
    private RenderFragment TankSectionTitle => text => text.AddContent(0, (string)Loc["SECTION_DHW_TANK"]);
    private RenderFragment TankUsageTitle => text => text.AddContent(0, (string)Loc["SECTION_DHW_LOAD_PUMP"]);
    private RenderFragment TankUsageHint => text => text.AddContent(0, (string)Loc["CAPTION_DHW_LOAD_PUMP"]);

    /// <summary>
    /// A subtitle above a grid with spacing 3 whose items come from TankSections.
    /// </summary>
    private RenderFragment TankBodyContent(DhwTankWrapper tank) => builder =>
    {
        builder.OpenComponent<MudText>(173);
        builder.AddComponentParameter(174, "Typo", Typo.subtitle2);
        builder.AddAttribute(175, "ChildContent", (RenderFragment)TankSectionTitle);
        builder.CloseComponent();
        builder.OpenComponent<MudGrid>(179);
        builder.AddComponentParameter(180, "Spacing", 3);
        builder.AddAttribute(181, "ChildContent", TankSections(tank));
        builder.CloseComponent();
    };

    /// <summary>
    /// The bases 182, 417 and 524 each leave room for the three numbers AddFullWidthItem uses plus
    /// those of the nested content.
    /// </summary>
    private RenderFragment TankSections(DhwTankWrapper tank) => builder =>
    {
        AddFullWidthItem(builder, 182, TankDataCard(tank));
        AddFullWidthItem(builder, 417, TankPipesSection(tank));
        AddFullWidthItem(builder, 524, TankPumpSection(tank));
    };

    /// <summary>
    /// Opens a MudItem spanning all 12 grid columns and uses sequence, sequence+1 and sequence+2.
    /// For example, base 182 uses 182–184, and TankDataCard then starts at 185.
    /// </summary>
    private static void AddFullWidthItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// A flat, outlined card with padding that fills its item's height.
    /// </summary>
    private RenderFragment TankDataCard(DhwTankWrapper tank) => builder =>
    {
        builder.OpenComponent<MudCard>(185);
        builder.AddComponentParameter(186, "Elevation", 0);
        builder.AddComponentParameter(187, "Outlined", true);
        builder.AddComponentParameter(188, "Class", "pa-4 h-100");
        builder.AddAttribute(189, "ChildContent", TankDataCardContent(tank));
        builder.CloseComponent();
    };

    /// <summary>
    /// Two grids separated by a divider: the first holds the tank fields, and the second, after the
    /// load-pump title and caption, holds the load row.
    /// </summary>
    private RenderFragment TankDataCardContent(DhwTankWrapper tank) => builder =>
    {
        builder.OpenComponent<MudGrid>(190);
        builder.AddComponentParameter(191, "Spacing", 1);
        builder.AddAttribute(192, "ChildContent", TankFields(tank));
        builder.CloseComponent();
        builder.OpenComponent<MudDivider>(347);
        builder.AddComponentParameter(348, "Class", "my-3");
        builder.CloseComponent();
        builder.OpenComponent<MudText>(350);
        builder.AddComponentParameter(351, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(352, "Class", "mb-1");
        builder.AddAttribute(353, "ChildContent", (RenderFragment)TankUsageTitle);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(357);
        builder.AddComponentParameter(358, "Typo", Typo.caption);
        builder.AddComponentParameter(359, "Class", "mb-2");
        builder.AddAttribute(360, "ChildContent", (RenderFragment)TankUsageHint);
        builder.CloseComponent();
        builder.OpenComponent<MudGrid>(363);
        builder.AddComponentParameter(364, "Spacing", 1);
        builder.AddAttribute(365, "ChildContent", TankLoadRow(tank));
        builder.CloseComponent();
    };

    /// <summary>
    /// On narrow screens, xs 6 places two fields per row, while the ElHeat and Solar fields (xs 12)
    /// each take a full row. From md up, every field gets md 3, so four fit in each row of the
    /// 12-column grid.
    /// </summary>
    private RenderFragment TankFields(DhwTankWrapper tank) => builder =>
    {
        // Trace of the numbering: this item uses 193–196, TankCountField's help uses 197–200, and
        // the input uses 201–209, so the next item starts at 211.
        AddTankItem(builder, 193, 6, 3, TankCountField(tank));
        AddTankItem(builder, 211, 6, 3, TankDhwPartField(tank));
        AddTankItem(builder, 229, 6, 3, TankDhwVolumeField(tank));
        AddTankItem(builder, 247, 6, 3, TankOutletTempField(tank));
        AddTankItem(builder, 265, 12, 3, TankElHeatField(tank));
        AddTankItem(builder, 298, 12, 3, TankSolarField(tank));
        AddTankItem(builder, 311, 6, 3, TankHeatLossField(tank));
        AddTankItem(builder, 329, 6, 3, TankBFactorField(tank));
    };

    /// <summary>
    /// Uses sequence through sequence+3 for the item, its two breakpoint widths and its child
    /// content.
    /// </summary>
    private static void AddTankItem(RenderTreeBuilder builder, int sequence, int xs, int md, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", xs);
        builder.AddComponentParameter(sequence + 2, "md", md);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in FieldHelp keyed by the fixed page id "DhwSystem" and the given field id,
    /// using sequence through sequence+3.
    /// </summary>
    private static void AddFieldHelp(RenderTreeBuilder builder, int sequence, string fieldId, RenderFragment content)
    {
        builder.OpenComponent<FieldHelp>(sequence);
        builder.AddComponentParameter(sequence + 1, "PageId", "DhwSystem");
        builder.AddComponentParameter(sequence + 2, "FieldId", fieldId);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    private RenderFragment TankCountField(DhwTankWrapper tank) => builder =>
    {
        AddFieldHelp(builder, 197, "FIELD_DHW_COUNT", TankCountInput(tank));
    };

    private RenderFragment TankCountInput(DhwTankWrapper tank) => builder =>
    {
        // Integer field shown with format F0, dense outlined style and hidden spin buttons.
        builder.OpenComponent<BeNumericField<int>>(201);
        builder.AddComponentParameter(202, "Variant", Variant.Outlined);
        builder.AddComponentParameter(203, "ShrinkLabel", true);
        builder.AddComponentParameter(204, "Margin", Margin.Dense);
        builder.AddComponentParameter(205, "HideSpinButtons", true);
        builder.AddComponentParameter(206, "Label", (string)Loc["FIELD_DHW_COUNT"]);
        builder.AddComponentParameter(207, "Format", "F0");
        builder.AddComponentParameter(208, "Value", tank.Count);
        // The callback only assigns tank.Count; it does not go through RecordField, FlushEdit or
        // Changed as RenameTank does.
        builder.AddComponentParameter(209, "ValueChanged", EventCallback.Factory.Create<int>(this, value => tank.Count = value));
        builder.CloseComponent();
    };

    private RenderFragment TankDhwPartField(DhwTankWrapper tank) => builder =>
    {
        AddFieldHelp(builder, 215, "FIELD_DHW_PART", TankDhwPartInput(tank));
    };

    private RenderFragment TankDhwPartInput(DhwTankWrapper tank) => builder =>
    {
        // Same layout as the count input, but bound to a double and shown with two decimals (F2).
        builder.OpenComponent<BeNumericField<double>>(219);
        builder.AddComponentParameter(220, "Variant", Variant.Outlined);
        builder.AddComponentParameter(221, "ShrinkLabel", true);
        builder.AddComponentParameter(222, "Margin", Margin.Dense);
        builder.AddComponentParameter(223, "HideSpinButtons", true);
        builder.AddComponentParameter(224, "Label", (string)Loc["FIELD_DHW_PART"]);
        builder.AddComponentParameter(225, "Format", "F2");
        builder.AddComponentParameter(226, "Value", tank.DhwPart);
        // Like the count field, the callback writes the value directly onto the wrapper.
        builder.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<double>(this, value => tank.DhwPart = value));
        builder.CloseComponent();
    };

    private RenderFragment TankDhwVolumeField(DhwTankWrapper tank) => builder =>
    {
        // Field help for FIELD_DHW_VOL uses 233–236; the input fragment follows it.
        AddFieldHelp(builder, 233, "FIELD_DHW_VOL", TankVolumeInput(tank));
    };
}
