/*
 * Renders the mechanical cooling page of a building model as a hand-built Blazor render tree. It
 * shows a prompt when no model is loaded, an add button and a warning when the building has no
 * cooling element, and otherwise a card for editing that single element. Each field edit passes a
 * label, the old and new values, the element uid, the type "COOLING" and a column key to
 * RecordField before writing the new value into the wrapper and re-rendering. Numeric fields are
 * checked against BuildingLimits through the injected validation service on every render, and
 * leaving a field replaces its value with the corrected one. The toolbar's undo and redo buttons
 * read the top entries of _undoStack, and adding or deleting the element records a structural
 * step, changes the model, then calls RebuildModel.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeComponents;
using BeComponents.Components;
using BeComponents.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Served at "/koeling"; the class has no markup template, so everything on the page comes from the
/// BuildRenderTree override below.
/// </summary>
[Route("/koeling")]
public class MechanicalCooling : BePageBase
{
    // The page owns the COOLING aggregate: a building has at most one
    // cooling system.

    private static readonly IPageOwnership _ownershipStatic =
        new SimplePageOwnership(
            pageId: "MechanicalCooling",
            elementTypes: new[] { "COOLING" },
            // COOLING is gated by the building flag alone.
            parentRefs: new[] {
                ("BUILDING", "has_cooling"),
            },
            getReferencedUids: null);

    /// <summary>
    /// The icon constants are SVG group markup passed unchanged to the Icon and StartIcon
    /// parameters of MudBlazor components; they hold no page state.
    /// </summary>
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string CoolingIcon = "<g transform=\"scale(0.09375)\"><path d=\"M223.77,150.09a8,8,0,0,1-5.86,9.68l-24.64,6,6.46,24.11a8,8,0,0,1-5.66,9.8A8.25,8.25,0,0,1,192,200a8,8,0,0,1-7.72-5.93l-7.72-28.8L136,141.86v46.83l21.66,21.65a8,8,0,0,1-11.32,11.32L128,203.31l-18.34,18.35a8,8,0,0,1-11.32-11.32L120,188.69V141.860L79.45,165.27l-7.72,28.8A8,8,0,0,1,64,200a8.25,8.25,0,0,1-2.08-.27,8,8,0,0,1-5.660-9.8l6.46-24.11-24.64-6a8,8,0,0,1,3.82-15.54l29.45,7.23L112,128,71.36,104.54l-29.45,7.23A7.85,7.85,0,0,1,40,112a8,8,0,0,1-1.91-15.77l24.64-6L56.27,66.07a8,8,0,0,1,15.46-4.14l7.72,28.8L120,114.14V67.31L98.34,45.66a8,8,0,0,1,11.32-11.32L128,52.69l18.34-18.35a8,8,0,0,1,11.32,11.32L136,67.31v46.83l40.55-23.41,7.72-28.8a8,8,0,0,1,15.46,4.14l-6.46,24.11,24.64,6A8,8,0,0,1,216,112a7.85,7.85,0,0,1-1.91-.23l-29.45-7.23L144,128l40.64,23.46,29.45-7.23A8,8,0,0,1,223.77,150.09Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// Returns the one static ownership object, so every instance of the page declares the same
    /// COOLING element type and the BUILDING has_cooling parent reference.
    /// </summary>
    protected override IPageOwnership? Ownership => _ownershipStatic;

    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Also passed as PageId to every FieldHelp wrapper, so the help for a field is looked up by
    /// this page id together with the field's localization key.
    /// </summary>
    protected override string PageId => "MechanicalCooling";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Title and toolbar are emitted before the model check, so they appear even when no model
        // is loaded.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, Loc["NAV_MECH_COOLING"].Value)));
        builder.CloseComponent();

        // Sends the undo/redo buttons to whichever SectionOutlet is named "page-toolbar" instead
        // of rendering them inline in the page body.
        builder.OpenComponent<SectionContent>(2);
        builder.AddComponentParameter(3, "SectionName", "page-toolbar");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // With no model there is nothing to edit: only the info alert with a link to "./" is
        // added, and the early return skips every later frame.
        if (State.Model == null)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(0, Loc["MSG_NO_MODEL_PREFIX"].Value);
                b.OpenComponent<MudLink>(1);
                b.AddComponentParameter(2, "Href", "./");
                b.AddAttribute(3, "ChildContent", (RenderFragment)(lb => lb.AddContent(0, Loc["MSG_NO_MODEL_LINK"].Value)));
                b.CloseComponent();
                b.AddContent(4, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        // Sequence numbers are fixed constants that differ across the conditional branches, so
        // Blazor's diff can match frames between renders whichever branches ran.
        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.h5);
        builder.AddComponentParameter(10, "Class", "mb-4");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddContent(0, State.Model.Name)));
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.h6);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(b => b.AddContent(0, Loc["NAV_MECH_COOLING"].Value)));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(17);
        builder.CloseComponent();
        // The add button appears only while the building has no cooling element, so AddCooling can
        // be reached only in that state.
        if (State.Model.Cooling == null)
        {
            builder.OpenComponent<MudButton>(18);
            builder.AddComponentParameter(19, "Color", Color.Primary);
            builder.AddComponentParameter(20, "StartIcon", AddIcon);
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCooling));
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(b => b.AddContent(0, Loc["BTN_ADD_COOLING"].Value)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Same null test as above, now emitting the warning and stopping, so no card is built
        // without an element.
        if (State.Model.Cooling == null)
        {
            builder.OpenComponent<MudAlert>(23);
            builder.AddComponentParameter(24, "Severity", Severity.Warning);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(b => b.AddContent(0, Loc["MSG_NO_BUILDING_ELEMENT"].Value)));
            builder.CloseComponent();
            return;
        }

        // Copied into a local so every nested fragment and change handler of this render works on
        // the same wrapper instance.
        var cool = State.Model.Cooling;
        builder.OpenComponent<MudCard>(26);
        builder.AddComponentParameter(27, "Outlined", true);
        builder.AddComponentParameter(28, "Class", "pa-4");
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(b => RenderCoolingCard(b, cool)));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        // The tooltips describe the entries that the next undo or redo would apply, taking the
        // field key and values from the top of each stack; with an empty stack a fixed text is
        // shown and the button is disabled.
        var undoTop = _undoStack.UndoTop;
        AddToolbarButton(builder, 0,
            undoTop != null ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})" : "Intet at fortryde",
            UndoIcon, !_undoStack.CanUndo, Undo);

        var redoTop = _undoStack.RedoTop;
        AddToolbarButton(builder, 1,
            redoTop != null ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})" : "Intet at gentage",
            RedoIcon, !_undoStack.CanRedo, Redo);
    }

    /// <summary>
    /// Wraps the button in its own region so it can number its frames from zero; the caller's
    /// sequence (0 or 1) keeps the two buttons apart.
    /// </summary>
    private void AddToolbarButton(RenderTreeBuilder builder, int sequence, string tooltip, string icon, bool disabled, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, "Icon", icon);
            b.AddComponentParameter(2, "Color", Color.Inherit);
            b.AddComponentParameter(3, "Size", Size.Small);
            b.AddComponentParameter(4, "Disabled", disabled);
            // Creating the callback with this as receiver makes Blazor re-render the page after
            // the handler's task completes.
            b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderCoolingCard(RenderTreeBuilder builder, CoolingWrapper cool)
    {
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddComponentParameter(1, "Class", "pa-0 mb-4");
        builder.AddAttribute(2, "CardHeaderContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "d-flex align-center");
            b.OpenComponent<MudIcon>(2);
            b.AddComponentParameter(3, "Icon", CoolingIcon);
            b.AddComponentParameter(4, "Class", "mr-3");
            b.CloseComponent();
            b.OpenComponent<MudText>(5);
            b.AddComponentParameter(6, "Typo", Typo.h6);
            b.AddAttribute(7, "ChildContent", (RenderFragment)(tb =>
            {
                tb.OpenElement(0, "b");
                // A blank or whitespace-only name falls back to the localized page heading, so the
                // card header never shows an empty title.
                tb.AddContent(1, string.IsNullOrWhiteSpace(cool.Name) ? Loc["NAV_MECH_COOLING"].Value : cool.Name);
                tb.CloseElement();
            }));
            b.CloseComponent();
            b.OpenComponent<MudSpacer>(8);
            b.CloseComponent();
            b.OpenComponent<MudIconButton>(9);
            b.AddComponentParameter(10, "Icon", DeleteIcon);
            b.AddComponentParameter(11, "Color", Color.Error);
            b.AddComponentParameter(12, "Size", Size.Small);
            // The delete button exists only inside the card, which is rendered only when a cooling
            // element is present.
            b.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteCooling));
            b.CloseComponent();
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(3);
        builder.AddComponentParameter(4, "Class", "pa-0");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudGrid>(0);
            b.AddComponentParameter(1, "Spacing", 3);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(gb =>
            {
                gb.OpenComponent<MudItem>(0);
                gb.AddComponentParameter(1, "xs", 12);
                gb.AddComponentParameter(2, "md", 6);
                gb.AddAttribute(3, "ChildContent", (RenderFragment)(ib => RenderValuesColumn(ib, cool)));
                gb.CloseComponent();

                gb.OpenComponent<MudItem>(4);
                gb.AddComponentParameter(5, "xs", 12);
                gb.AddComponentParameter(6, "md", 6);
                // The documentation text field takes the second half of the row on medium and
                // wider screens and stacks below the values on small screens.
                gb.AddAttribute(7, "ChildContent", (RenderFragment)(ib =>
                    AddFieldHelp(ib, 0, "FIELD_COOL_DOC", fb =>
                    {
                        fb.OpenComponent<MudTextField<string>>(0);
                        fb.AddComponentParameter(1, "Variant", Variant.Outlined);
                        fb.AddComponentParameter(2, "ShrinkLabel", true);
                        fb.AddComponentParameter(3, "Margin", Margin.Dense);
                        fb.AddComponentParameter(4, "Label", Loc["FIELD_COOL_DOC"].Value);
                        fb.AddComponentParameter(5, "Value", cool.Documentation);
                        fb.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                        {
                            // RecordField runs before the assignment, so the current documentation
                            // text is still available as the old value; the text is passed twice,
                            // once for display and once as the stored value.
                            RecordField(Loc["FIELD_COOL_DOC"].Value, cool.Documentation, v, cool.Uid, "COOLING", "documentation", cool.Documentation, v);
                            cool.Documentation = v;
                            FlushEdit();
                            Changed();
                        }));
                        fb.AddComponentParameter(7, "Lines", 8);
                        fb.CloseComponent();
                    })));
                gb.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the name field followed by a grid of five numeric fields, each taking half the column
    /// width.
    /// </summary>
    private void RenderValuesColumn(RenderTreeBuilder builder, CoolingWrapper cool)
    {
        AddFieldHelp(builder, 0, "FIELD_NAME", fb =>
        {
            fb.OpenComponent<MudTextField<string>>(0);
            fb.AddComponentParameter(1, "Variant", Variant.Outlined);
            fb.AddComponentParameter(2, "ShrinkLabel", true);
            fb.AddComponentParameter(3, "Margin", Margin.Dense);
            fb.AddComponentParameter(4, "Label", Loc["FIELD_NAME"].Value);
            fb.AddComponentParameter(5, "Value", cool.Name);
            fb.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                // The name is recorded under the column key "id", not "name", while the label
                // shown still comes from FIELD_NAME.
                RecordField(Loc["FIELD_NAME"].Value, cool.Name, v, cool.Uid, "COOLING", "id", cool.Name, v);
                cool.Name = v;
                FlushEdit();
                Changed();
            }));
            fb.AddComponentParameter(7, "Class", "mb-3");
            fb.CloseComponent();
        });

        builder.OpenComponent<MudGrid>(1);
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(gb =>
        {
            // Each numeric field is given getter and setter closures over the wrapper plus three
            // validation closures bound to one BuildingLimits entry; the format string sets both
            // display and recorded precision.
            AddNumericField(gb, 0, cool, "FIELD_COOL_EL_DEM", "el_dem", "F3",
                () => cool.ElDem, v => cool.ElDem = v,
                v => Validation.IsInvalid(v, BuildingLimits.CoolDemFactor),
                v => Validation.GetErrorText(v, BuildingLimits.CoolDemFactor),
                v => Validation.Correct(v, BuildingLimits.CoolDemFactor));

            AddNumericField(gb, 1, cool, "FIELD_COOL_HEAT_DEM", "heat_dem", "F3",
                () => cool.HeatDem, v => cool.HeatDem = v,
                v => Validation.IsInvalid(v, BuildingLimits.CoolHeatDem),
                v => Validation.GetErrorText(v, BuildingLimits.CoolHeatDem),
                v => Validation.Correct(v, BuildingLimits.CoolHeatDem));

            AddNumericField(gb, 2, cool, "FIELD_COOL_LOAD_FAC", "load_fac", "F2",
                () => cool.LoadFactor, v => cool.LoadFactor = v,
                v => Validation.IsInvalid(v, BuildingLimits.CoolLoadFactor),
                v => Validation.GetErrorText(v, BuildingLimits.CoolLoadFactor),
                v => Validation.Correct(v, BuildingLimits.CoolLoadFactor));

            AddNumericField(gb, 3, cool, "FIELD_COOL_CP", "heat_cap_pc", "F1",
                () => cool.HeatCapPc, v => cool.HeatCapPc = v,
                v => Validation.IsInvalid(v, BuildingLimits.CoolHeatCapPc),
                v => Validation.GetErrorText(v, BuildingLimits.CoolHeatCapPc),
                v => Validation.Correct(v, BuildingLimits.CoolHeatCapPc));

            AddNumericField(gb, 4, cool, "FIELD_COOL_ADDITIONAL", "additional_cooling", "F2",
                () => cool.AdditionalCooling, v => cool.AdditionalCooling = v,
                v => Validation.IsInvalid(v, BuildingLimits.CoolAdditional),
                v => Validation.GetErrorText(v, BuildingLimits.CoolAdditional),
                v => Validation.Correct(v, BuildingLimits.CoolAdditional));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts a FieldHelp around the given content inside its own region, so the content fragment can
    /// start its sequence numbers at zero regardless of where it is placed.
    /// </summary>
    private void AddFieldHelp(RenderTreeBuilder builder, int sequence, string fieldId, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FieldHelp>(0);
        builder.AddComponentParameter(1, "PageId", PageId);
        builder.AddComponentParameter(2, "FieldId", fieldId);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic numeric editor: the closures decide which wrapper property is read, written,
    /// validated and corrected, and column is the key handed to RecordField for that property.
    /// </summary>
    private void AddNumericField(
        RenderTreeBuilder builder,
        int sequence,
        CoolingWrapper cool,
        string fieldId,
        string column,
        string format,
        Func<double> getValue,
        Action<double> setValue,
        Func<double, bool> isInvalid,
        Func<double, string> errorText,
        Func<double, double> correct)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(ib =>
            AddFieldHelp(ib, 0, fieldId, fb =>
            {
                fb.OpenComponent<BeNumericField<double>>(0);
                fb.AddComponentParameter(1, "Variant", Variant.Outlined);
                fb.AddComponentParameter(2, "ShrinkLabel", true);
                fb.AddComponentParameter(3, "Margin", Margin.Dense);
                fb.AddComponentParameter(4, "HideSpinButtons", true);
                fb.AddComponentParameter(5, "Label", Loc[fieldId].Value);
                // Value, Error and ErrorText are all computed from getValue() at render time, so
                // they only follow the model after a re-render.
                fb.AddComponentParameter(6, "Value", getValue());
                fb.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    // Typing records and assigns the new value and re-renders, but does not call
                    // FlushEdit; that happens only in the blur handler after correction.
                    var old = getValue();
                    // Two forms of each value are recorded: one formatted with the field's format
                    // in the current culture, one invariant. For example with "F2", 0.456 is
                    // displayed as 0.46 (with the culture's decimal separator) but stored as
                    // "0.456".
                    RecordField(Loc[fieldId].Value, old.ToString(format), v.ToString(format), cool.Uid, "COOLING", column,
                        old.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                    setValue(v);
                    Changed();
                }));
                fb.AddComponentParameter(8, "Format", format);
                // The error flag and text are refreshed from the current value on every render, so
                // a value out of range shows as an error until it is corrected.
                fb.AddComponentParameter(9, "Error", isInvalid(getValue()));
                fb.AddComponentParameter(10, "ErrorText", errorText(getValue()));
                fb.AddComponentParameter(11, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    var old = getValue();
                    // On blur the current value is passed through the limit's Correct function and
                    // recorded as an edit from old to corrected; the code here does not compare
                    // the two before calling RecordField.
                    var corrected = correct(old);
                    RecordField(Loc[fieldId].Value, old.ToString(format), corrected.ToString(format), cool.Uid, "COOLING", column,
                        old.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                    setValue(corrected);
                    FlushEdit();
                    Changed();
                }));
                fb.CloseComponent();
            })));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Forces a re-render so the validation flags, tooltips and card content reflect the values
    /// just written.
    /// </summary>
    private void Changed() => StateHasChanged();

    private void AddCooling()
    {
        // The structural step is recorded before the model is changed, and RebuildModel runs
        // afterwards, once the element exists.
        RecordStructural("BTN_ADD_COOLING");

        State.Model.AddCooling();
        RebuildModel();
    }

    private void DeleteCooling()
    {
        // Follows the same order as AddCooling: record the step, remove the element from the
        // model, then rebuild.
        RecordStructural("BTN_DELETE_COOLING");
        State.Model.RemoveCooling();
        RebuildModel();
    }
}
