/*
 * Renders the editing page for a building model's unheated spaces, built directly with
 * RenderTreeBuilder rather than Razor markup. Each space becomes an expansion panel holding its
 * name, editable floor area and air change, read-only derived values, and two element sections,
 * one toward heated rooms and one toward the outside. Field edits call RecordField with the old
 * and new values before the wrapper property is overwritten, then re-render, and blur or name
 * commits also call FlushEdit. Structural changes record first, then mutate the model, then call
 * RebuildModel. Undo and redo buttons are projected into a shared toolbar section and read the
 * inherited undo stack.
 */
#pragma warning disable IDE1006

using System.Globalization;
using System.Linq;

using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

namespace BeComponents.Pages;

[Route("/uopvarmederum")]
public class UnheatedSpaces : BePageBase
{
    /// <summary>
    /// Used twice per numeric field: during rendering to flag an invalid value and supply its
    /// message, and on blur to compute the corrected value that is written back.
    /// </summary>
    [Inject] BuildingValidationService Validation { get; set; } = null!;
    /// <summary>
    /// Held in a static field, so every instance of the page shares one ownership description. The
    /// entity names match the tags this page passes to RecordField ("UNHEATED_SPACE") and the
    /// building attribute it depends on ("has_unheated_space").
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic =
        new SimplePageOwnership("UnheatedSpaces",
            new[] { "UNHEATED_SPACE", "ENVELOPE" },
            new[] { ("BUILDING", "has_unheated_space") },
            null);
    /// <summary>
    /// Identifies this page to the base class. The same string is passed as PageId to every
    /// FieldHelp below, so help lookups and ownership use one key.
    /// </summary>
    protected override string PageId => "UnheatedSpaces";
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Shared re-render hook. It is passed as OnChanged to both element sections and called after
    /// every field edit, so changes made inside child components also refresh the derived read-only
    /// values on this page.
    /// </summary>
    void Changed() => StateHasChanged();

    /// <summary>
    /// Every structural handler follows the same order: RecordStructural with a button key, then
    /// the model mutation, then RebuildModel. The State.Model! dereference is only reachable from
    /// buttons that BuildRenderTree renders after its null-model early return.
    /// </summary>
    void AddSpace()
    {
        RecordStructural("BTN_ADD_UNHEATED");
        State.Model!.AddUnheatedSpace();
        RebuildModel();
    }

    /// <summary>
    /// Removes the given space wrapper from the model. Because panels are keyed by the space's
    /// element, the remaining panels keep their own expanded state after a removal.
    /// </summary>
    void DeleteSpace(UnheatedSpaceWrapper usw)
    {
        RecordStructural("BTN_DELETE_UNHEATED");
        State.Model!.RemoveUnheatedSpace(usw);
        RebuildModel();
    }

    /// <summary>
    /// The tag is "has_int_const" when called from the heated-rooms section and "has_ext_const"
    /// from the outside section. It is forwarded unchanged to the model, which chooses the target
    /// list from it.
    /// </summary>
    void AddElement(UnheatedSpaceWrapper usw, string tag)
    {
        RecordStructural("BTN_ADD_ENVELOPE");
        State.Model!.AddUnheatedElement(usw, tag);
        RebuildModel();
    }

    /// <summary>
    /// Takes both the owning space and the element wrapper, plus the same side tag used by
    /// AddElement, so the model can remove the element from the correct list of the correct space.
    /// </summary>
    void DeleteElement(UnheatedSpaceWrapper usw, UnheatedElementWrapper ew, string tag)
    {
        RecordStructural("BTN_DELETE_ENVELOPE");
        State.Model!.RemoveUnheatedElement(usw, ew, tag);
        RebuildModel();
    }

    [Inject] IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = null!;

    /// <summary>
    /// Lets the help system open hidden content before it points at an anchor. The anchorId is
    /// ignored and only the first space is considered. The method returns false when there is no
    /// model, no spaces, or the first panel is already open, and returns true only when it actually
    /// expanded the panel.
    /// </summary>
    protected override bool RevealForHelp(string anchorId)
    {
        var first = State.Model?.UnheatedSpaces.FirstOrDefault();
        if (first == null || first.IsExpanded) return false;
        first.IsExpanded = true;
        return true;
    }

    /// <summary>
    /// Sequence numbers are hard-coded and must stay unique and stable for each source position,
    /// because Blazor's diff matches frames by them. Numbers are reused inside loops and lambdas,
    /// which is correct because each loop iteration emits the same structure.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Loc["NAV_UNHEATED_SPACES"].Value)));
        builder.CloseComponent();

        // SectionContent with SectionName "page-toolbar" renders its child content into the
        // SectionOutlet of that name in the layout, not at this point in the page.
        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionName", "page-toolbar");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(toolbar =>
        {
            // The top entry is read on every render, so the tooltip always reflects the current
            // undo stack. A null entry selects the fallback text, and the button's Disabled state
            // comes separately from CanUndo.
            var undo = _undoStack.UndoTop;
            toolbar.OpenComponent<MudTooltip>(6);
            toolbar.AddComponentParameter(7, "Text",
                undo != null ? $"Fortryd: {undo.FieldKey} ({undo.OldValue} ? {undo.NewValue})" : "Intet at fortryde");
            toolbar.AddAttribute(8, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenComponent<MudIconButton>(9);
                tip.AddComponentParameter(10, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>");
                tip.AddComponentParameter(11, "Color", Color.Inherit);
                tip.AddComponentParameter(12, "Size", Size.Small);
                tip.AddComponentParameter(13, "Disabled", !_undoStack.CanUndo);
                tip.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                tip.CloseComponent();
            }));
            toolbar.CloseComponent();
            toolbar.AddMarkupContent(15, "\n    ");

            // Mirrors the undo button, but the tooltip shows only the new value of the entry that
            // would be reapplied.
            var redo = _undoStack.RedoTop;
            toolbar.OpenComponent<MudTooltip>(16);
            toolbar.AddComponentParameter(17, "Text",
                redo != null ? $"Gentag: {redo.FieldKey} ({redo.NewValue})" : "Intet at gentage");
            toolbar.AddAttribute(18, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenComponent<MudIconButton>(19);
                tip.AddComponentParameter(20, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>");
                tip.AddComponentParameter(21, "Color", Color.Inherit);
                tip.AddComponentParameter(22, "Size", Size.Small);
                tip.AddComponentParameter(23, "Disabled", !_undoStack.CanRedo);
                tip.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
                tip.CloseComponent();
            }));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        // With no loaded model only the info alert and a link back to the root are rendered. The
        // early return also ensures that no button or field bound to State.Model! exists without a
        // model.
        var model = State.Model;
        if (model == null)
        {
            builder.OpenComponent<MudAlert>(25);
            builder.AddComponentParameter(26, "Severity", Severity.Info);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(28, Loc["MSG_NO_MODEL_PREFIX"].Value);
                alert.AddMarkupContent(29, "\n        ");
                alert.OpenComponent<MudLink>(30);
                alert.AddComponentParameter(31, "Href", "./");
                alert.AddAttribute(32, "ChildContent", (RenderFragment)(link => link.AddContent(33, Loc["MSG_NO_MODEL_LINK"].Value)));
                alert.CloseComponent();
                alert.AddMarkupContent(34, "\n        ");
                alert.AddContent(35, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(36);
        builder.AddComponentParameter(37, "Typo", Typo.h5);
        builder.AddComponentParameter(38, "Class", "mb-4");
        // The lambda captures the local model, so the heading shows the name of the model read at
        // the start of this render.
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddContent(40, model.Name)));
        builder.CloseComponent();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(43);
        builder.AddComponentParameter(44, "Typo", Typo.h6);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, Loc["NAV_UNHEATED_SPACES"].Value)));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(47);
        builder.CloseComponent();
        // The anchor Id "unheated-add" is what the help system targets. It wraps the add button so
        // help can highlight that button.
        builder.OpenComponent<BuildHelp.Ui.HelpAnchor>(48);
        builder.AddComponentParameter(49, "Id", "unheated-add");
        builder.AddComponentParameter(50, "Title", Loc["BTN_ADD_UNHEATED"].Value);
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(anchor =>
        {
            anchor.OpenComponent<MudButton>(52);
            anchor.AddComponentParameter(53, "Color", Color.Primary);
            anchor.AddComponentParameter(54, "StartIcon", "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>");
            anchor.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSpace));
            anchor.AddAttribute(56, "ChildContent", (RenderFragment)(button => button.AddContent(57, Loc["BTN_ADD_UNHEATED"].Value)));
            anchor.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // The warning only adds a notice. The panel container below is still rendered, just with
        // no panels, so the first AddSpace makes a panel appear in place.
        if (!model.UnheatedSpaces.Any())
        {
            builder.OpenComponent<MudAlert>(58);
            builder.AddComponentParameter(59, "Severity", Severity.Warning);
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(alert => alert.AddContent(61, Loc["MSG_NO_BUILDING_ELEMENT"].Value)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudExpansionPanels>(62);
        // With MultiExpansion false, opening one panel closes the others. The expanded flags on
        // the wrappers then change through ExpandedChanged.
        builder.AddComponentParameter(63, "MultiExpansion", Settings.MultiExpand);
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(panels =>
        {
            foreach (var usw in model.UnheatedSpaces)
            {
                panels.OpenComponent<MudExpansionPanel>(65);
                panels.AddComponentParameter(66, "Expanded", usw.IsExpanded);
                // Writing back to usw.IsExpanded keeps the wrapper's flag in step with the UI.
                // RevealForHelp reads this flag to decide whether the first panel still needs
                // opening.
                panels.AddComponentParameter(67, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool expanded) => usw.IsExpanded = expanded));
                panels.AddAttribute(68, "TitleContent", (RenderFragment)(head =>
                {
                    head.OpenElement(69, "div");
                    head.AddAttribute(70, "class", "d-flex align-center flex-grow-1");
                    head.OpenComponent<MudIcon>(71);
                    head.AddComponentParameter(72, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M232,216H208V40a16,16,0,0,0-16-16H64A16,16,0,0,0,48,40V216H24a8,8,0,0,0,0,16H232a8,8,0,0,0,0-16ZM64,40H192V216H64Zm104,92a12,12,0,1,1-12-12A12,12,0,0,1,168,132Z\"/></g>");
                    head.AddComponentParameter(73, "Class", "mr-3");
                    head.CloseComponent();
                    head.OpenComponent<FieldHelp>(74);
                    head.AddComponentParameter(75, "PageId", "UnheatedSpaces");
                    head.AddComponentParameter(76, "FieldId", "FIELD_NAME");
                    head.AddAttribute(77, "ChildContent", (RenderFragment)(help =>
                    {
                        help.OpenComponent<EditableLabel>(78);
                        help.AddComponentParameter(79, "Label", Loc["FIELD_NAME"].Value);
                        help.AddComponentParameter(80, "Value", usw.Name);
                        help.AddComponentParameter(81, "Placeholder", Loc["NAV_UNHEATED_SPACES"].Value);
                        help.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                        {
                            // RecordField runs before usw.Name is assigned, so it still sees the
                            // old name. It receives the label, the displayed old and new values,
                            // the space's Uid, entity "UNHEATED_SPACE" and attribute "id", and
                            // then the raw old and new values. Unlike the numeric fields, a name
                            // commit flushes immediately because the label has no separate blur
                            // step.
                            RecordField(Loc["FIELD_NAME"].Value, usw.Name, v, usw.Uid, "UNHEATED_SPACE", "id", usw.Name, v);
                            usw.Name = v;
                            FlushEdit();
                            Changed();
                        }));
                        help.CloseComponent();
                    }));
                    head.CloseComponent();
                    head.OpenComponent<MudSpacer>(83);
                    head.CloseComponent();
                    head.OpenComponent<MudIconButton>(84);
                    head.AddComponentParameter(85, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>");
                    head.AddComponentParameter(86, "Color", Color.Error);
                    head.AddComponentParameter(87, "Size", Size.Small);
                    // The delete lambda captures this iteration's usw, so each panel's button
                    // removes its own space.
                    head.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSpace(usw)));
                    head.AddComponentParameter(89, "Class", "mr-4");
                    head.CloseComponent();
                    head.CloseElement();
                }));
                panels.AddAttribute(90, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<MudGrid>(91);
                    body.AddComponentParameter(92, "Spacing", 3);
                    body.AddAttribute(93, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(94);
                        grid.AddComponentParameter(95, "xs", 12);
                        grid.AddAttribute(96, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudCard>(97);
                            item.AddComponentParameter(98, "Outlined", true);
                            item.AddComponentParameter(99, "Class", "pa-4");
                            item.AddAttribute(100, "ChildContent", (RenderFragment)(card =>
                            {
                                card.OpenComponent<MudGrid>(101);
                                card.AddComponentParameter(102, "Spacing", 2);
                                card.AddAttribute(103, "ChildContent", (RenderFragment)(fields =>
                                {
                                    // Gross floor area
                                    fields.OpenComponent<MudItem>(104);
                                    fields.AddComponentParameter(105, "xs", 12);
                                    fields.AddComponentParameter(106, "md", 3);
                                    fields.AddAttribute(107, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(108);
                                        cell.AddComponentParameter(109, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(110, "FieldId", "FIELD_UNHT_GROSS_AREA");
                                        cell.AddAttribute(111, "ChildContent", (RenderFragment)(help =>
                                        {
                                            // Pattern shared by both editable numbers:
                                            // ValueChanged records and stores the typed value,
                                            // Error and ErrorText are recomputed from the stored
                                            // value on every render, and OnBlur replaces the value
                                            // with Validation.Correct and then flushes.
                                            help.OpenComponent<BeNumericField<double>>(112);
                                            help.AddComponentParameter(113, "Variant", Variant.Outlined);
                                            help.AddComponentParameter(114, "ShrinkLabel", true);
                                            help.AddComponentParameter(115, "Margin", Margin.Dense);
                                            help.AddComponentParameter(116, "HideSpinButtons", true);
                                            help.AddComponentParameter(117, "Label", Loc["FIELD_UNHT_GROSS_AREA"].Value);
                                            help.AddComponentParameter(118, "Value", usw.FloorArea);
                                            help.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                                            {
                                                // Two value pairs are recorded. The "F1" strings use
                                                // the current culture for display, for example 12.34
                                                // shows as "12.3" or "12,3". The invariant-culture
                                                // pair keeps the full "12.34" with a dot, so stored
                                                // values do not depend on the user's locale.
                                                RecordField(Loc["FIELD_UNHT_GROSS_AREA"].Value, usw.FloorArea.ToString("F1"), v.ToString("F1"), usw.Uid, "UNHEATED_SPACE", "gross_area",
                                                    usw.FloorArea.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                                                usw.FloorArea = v;
                                                // No FlushEdit here, so keystroke-level changes are
                                                // only recorded. The flush happens in OnBlur after
                                                // correction.
                                                Changed();
                                            }));
                                            help.AddComponentParameter(120, "Format", "F1");
                                            // Validity is judged against
                                            // BuildingLimits.UnhtFloorArea using the value already
                                            // in the wrapper, so the error state shown is the one
                                            // after the last ValueChanged.
                                            help.AddComponentParameter(121, "Error", Validation.IsInvalid(usw.FloorArea, BuildingLimits.UnhtFloorArea));
                                            help.AddComponentParameter(122, "ErrorText", Validation.GetErrorText(usw.FloorArea, BuildingLimits.UnhtFloorArea));
                                            help.AddComponentParameter(123, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                                            {
                                                // The corrected value is computed from the stored
                                                // value, not from the field text. It is then
                                                // recorded as a change from the current value,
                                                // written back, and flushed, so the committed value
                                                // always passes through Correct.
                                                var corrected = Validation.Correct(usw.FloorArea, BuildingLimits.UnhtFloorArea);
                                                RecordField(Loc["FIELD_UNHT_GROSS_AREA"].Value, usw.FloorArea.ToString("F1"), corrected.ToString("F1"), usw.Uid, "UNHEATED_SPACE", "gross_area",
                                                    usw.FloorArea.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                                                usw.FloorArea = corrected;
                                                FlushEdit();
                                                Changed();
                                            }));
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();

                                    // Air change
                                    fields.OpenComponent<MudItem>(124);
                                    fields.AddComponentParameter(125, "xs", 12);
                                    fields.AddComponentParameter(126, "md", 2);
                                    fields.AddAttribute(127, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(128);
                                        cell.AddComponentParameter(129, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(130, "FieldId", "FIELD_UNHT_AIR_CHANGE");
                                        cell.AddAttribute(131, "ChildContent", (RenderFragment)(help =>
                                        {
                                            help.OpenComponent<BeNumericField<double>>(132);
                                            help.AddComponentParameter(133, "Variant", Variant.Outlined);
                                            help.AddComponentParameter(134, "ShrinkLabel", true);
                                            help.AddComponentParameter(135, "Margin", Margin.Dense);
                                            help.AddComponentParameter(136, "HideSpinButtons", true);
                                            help.AddComponentParameter(137, "Label", Loc["FIELD_UNHT_AIR_CHANGE"].Value);
                                            help.AddComponentParameter(138, "Value", usw.AirChange);
                                            help.AddComponentParameter(139, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                                            {
                                                // Same flow as floor area, but with two decimals and
                                                // the "vent" attribute. For example, 0.456 displays
                                                // as "0.46" while the invariant raw value keeps
                                                // "0.456".
                                                RecordField(Loc["FIELD_UNHT_AIR_CHANGE"].Value, usw.AirChange.ToString("F2"), v.ToString("F2"), usw.Uid, "UNHEATED_SPACE", "vent",
                                                    usw.AirChange.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                                                usw.AirChange = v;
                                                Changed();
                                            }));
                                            help.AddComponentParameter(140, "Format", "F2");
                                            // Air change is checked against the shared
                                            // BuildingLimits.AirChange range, not a limit specific
                                            // to unheated spaces.
                                            help.AddComponentParameter(141, "Error", Validation.IsInvalid(usw.AirChange, BuildingLimits.AirChange));
                                            help.AddComponentParameter(142, "ErrorText", Validation.GetErrorText(usw.AirChange, BuildingLimits.AirChange));
                                            help.AddComponentParameter(143, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                                            {
                                                // As with floor area, blur always records, stores,
                                                // and flushes the corrected value, even when the
                                                // user only focused the field and left it.
                                                var corrected = Validation.Correct(usw.AirChange, BuildingLimits.AirChange);
                                                RecordField(Loc["FIELD_UNHT_AIR_CHANGE"].Value, usw.AirChange.ToString("F2"), corrected.ToString("F2"), usw.Uid, "UNHEATED_SPACE", "vent",
                                                    usw.AirChange.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                                                usw.AirChange = corrected;
                                                FlushEdit();
                                                Changed();
                                            }));
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();

                                    // Ventilation loss (read-only)
                                    fields.OpenComponent<MudItem>(144);
                                    fields.AddComponentParameter(145, "xs", 12);
                                    fields.AddComponentParameter(146, "md", 2);
                                    fields.AddAttribute(147, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(148);
                                        cell.AddComponentParameter(149, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(150, "FieldId", "LABEL_UNHT_VENTAB");
                                        cell.AddAttribute(151, "ChildContent", (RenderFragment)(help =>
                                        {
                                            help.OpenComponent<MudTextField<string>>(152);
                                            help.AddComponentParameter(153, "Variant", Variant.Filled);
                                            help.AddComponentParameter(154, "ShrinkLabel", true);
                                            help.AddComponentParameter(155, "Margin", Margin.Dense);
                                            help.AddComponentParameter(156, "Label", Loc["LABEL_UNHT_VENTAB"].Value);
                                            // Hve is read from the wrapper at render time and
                                            // shown with two decimals. Because Changed re-renders
                                            // after every edit, it follows floor area and air
                                            // change without any handler of its own.
                                            help.AddComponentParameter(157, "Value", usw.Hve.ToString("F2"));
                                            help.AddComponentParameter(158, "ReadOnly", true);
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();

                                    // Hi (read-only)
                                    fields.OpenComponent<MudItem>(159);
                                    // Hi and Hu use half-width cells on small screens and one
                                    // column each from md up, so together they take one row on
                                    // phones.
                                    fields.AddComponentParameter(160, "xs", 6);
                                    fields.AddComponentParameter(161, "md", 1);
                                    fields.AddAttribute(162, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(163);
                                        cell.AddComponentParameter(164, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(165, "FieldId", "LABEL_UNHT_HI");
                                        cell.AddAttribute(166, "ChildContent", (RenderFragment)(help =>
                                        {
                                            help.OpenComponent<MudTextField<string>>(167);
                                            help.AddComponentParameter(168, "Variant", Variant.Filled);
                                            help.AddComponentParameter(169, "ShrinkLabel", true);
                                            help.AddComponentParameter(170, "Margin", Margin.Dense);
                                            // This label is a fixed string rather than a localized
                                            // resource, unlike the other fields.
                                            help.AddComponentParameter(171, "Label", "Hi, W/K");
                                            help.AddComponentParameter(172, "Value", usw.Hi.ToString("F1"));
                                            help.AddComponentParameter(173, "ReadOnly", true);
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();

                                    // Hu (read-only)
                                    fields.OpenComponent<MudItem>(174);
                                    fields.AddComponentParameter(175, "xs", 6);
                                    fields.AddComponentParameter(176, "md", 1);
                                    fields.AddAttribute(177, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(178);
                                        cell.AddComponentParameter(179, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(180, "FieldId", "LABEL_UNHT_HU");
                                        cell.AddAttribute(181, "ChildContent", (RenderFragment)(help =>
                                        {
                                            help.OpenComponent<MudTextField<string>>(182);
                                            help.AddComponentParameter(183, "Variant", Variant.Filled);
                                            help.AddComponentParameter(184, "ShrinkLabel", true);
                                            help.AddComponentParameter(185, "Margin", Margin.Dense);
                                            help.AddComponentParameter(186, "Label", "Hu, W/K");
                                            // Hu, like Hi, is re-read from the wrapper on each
                                            // render and formatted with one decimal, for example
                                            // 3.25 shows as "3.3" in an invariant-style culture.
                                            help.AddComponentParameter(187, "Value", usw.Hu.ToString("F1"));
                                            help.AddComponentParameter(188, "ReadOnly", true);
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();

                                    // Temperature factor (read-only)
                                    fields.OpenComponent<MudItem>(189);
                                    fields.AddComponentParameter(190, "xs", 12);
                                    fields.AddComponentParameter(191, "md", 1);
                                    fields.AddAttribute(192, "ChildContent", (RenderFragment)(cell =>
                                    {
                                        cell.OpenComponent<FieldHelp>(193);
                                        cell.AddComponentParameter(194, "PageId", "UnheatedSpaces");
                                        cell.AddComponentParameter(195, "FieldId", "LABEL_UNHT_TEMP_FAK");
                                        cell.AddAttribute(196, "ChildContent", (RenderFragment)(help =>
                                        {
                                            help.OpenComponent<MudTextField<string>>(197);
                                            help.AddComponentParameter(198, "Variant", Variant.Filled);
                                            help.AddComponentParameter(199, "ShrinkLabel", true);
                                            help.AddComponentParameter(200, "Margin", Margin.Dense);
                                            help.AddComponentParameter(201, "Label", Loc["LABEL_UNHT_TEMP_FAK"].Value);
                                            // The factor is computed by ComputeBFactor during
                                            // rendering rather than stored, and shown with three
                                            // decimals, for example 0.5 becomes "0.500".
                                            help.AddComponentParameter(202, "Value", usw.ComputeBFactor().ToString("F3"));
                                            help.AddComponentParameter(203, "ReadOnly", true);
                                            help.CloseComponent();
                                        }));
                                        cell.CloseComponent();
                                    }));
                                    fields.CloseComponent();
                                }));
                                card.CloseComponent();
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        // Elements toward heated rooms
                        grid.OpenComponent<MudItem>(204);
                        grid.AddComponentParameter(205, "xs", 12);
                        grid.AddComponentParameter(206, "lg", 6);
                        grid.AddAttribute(207, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<UnheatedZoneSection>(208);
                            item.AddComponentParameter(209, "Title", Loc["SECTION_UNHT_HEATED"].Value);
                            // The section receives the live ElementsToHeated collection, so edits
                            // made inside it change the wrapper directly, and OnChanged only
                            // triggers this page's re-render.
                            item.AddComponentParameter(210, "Elements", usw.ElementsToHeated);
                            item.AddComponentParameter(211, "OnChanged", EventCallback.Factory.Create(this, Changed));
                            item.AddComponentParameter(212, "OnAdd", EventCallback.Factory.Create(this, () => AddElement(usw, "has_int_const")));
                            item.AddComponentParameter(213, "OnDelete", EventCallback.Factory.Create<UnheatedElementWrapper>(this,
                                (UnheatedElementWrapper e) => DeleteElement(usw, e, "has_int_const")));
                            // Keys the section component by the space's "rid" attribute plus
                            // "_int", so "r5" gives "r5_int". When the attribute is absent the key
                            // becomes just "_int".
                            item.SetKey(usw.Element.Attribute("rid")?.Value + "_int");
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        // Elements toward outside
                        grid.OpenComponent<MudItem>(214);
                        grid.AddComponentParameter(215, "xs", 12);
                        grid.AddComponentParameter(216, "lg", 6);
                        grid.AddAttribute(217, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<UnheatedZoneSection>(218);
                            item.AddComponentParameter(219, "Title", Loc["SECTION_UNHT_OUTSIDE"].Value);
                            // Only the outside section passes IdSuffix "_EXT". The heated-rooms
                            // section uses the component's default.
                            item.AddComponentParameter(220, "IdSuffix", "_EXT");
                            item.AddComponentParameter(221, "Elements", usw.ElementsToOutside);
                            item.AddComponentParameter(222, "OnChanged", EventCallback.Factory.Create(this, Changed));
                            item.AddComponentParameter(223, "OnAdd", EventCallback.Factory.Create(this, () => AddElement(usw, "has_ext_const")));
                            item.AddComponentParameter(224, "OnDelete", EventCallback.Factory.Create<UnheatedElementWrapper>(this,
                                (UnheatedElementWrapper e) => DeleteElement(usw, e, "has_ext_const")));
                            // Uses the same rid-based key as the heated section but with "_ext",
                            // so the two sections of one space never share a key.
                            item.SetKey(usw.Element.Attribute("rid")?.Value + "_ext");
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    body.CloseComponent();
                }));
                // Keys each panel by the space's element object, so Blazor matches panels to
                // spaces by identity rather than position. When a space in the middle is added or
                // deleted, the expanded state and child inputs stay with the right space.
                panels.SetKey(usw.Element);
                panels.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
