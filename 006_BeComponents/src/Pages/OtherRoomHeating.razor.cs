/*
 * Renders the page that edits a building model's supplementary room heating: a toolbar with undo
 * and redo buttons, the model's name, and a card that either offers to add the heating record or
 * shows its fields. BuildRenderTree sends the toolbar to a named section and the card body to
 * RenderCard. RenderCard branches on State.Model.OtherHeating and passes that one wrapper to the
 * direct-electric and oven sections. Every field edit reports its old and new value to RecordField
 * before the wrapper property is overwritten, and on blur each numeric field is replaced by
 * Validation.Correct's result. Adding or removing the record calls RecordStructural, then the
 * model method, then RebuildModel.
 */
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using BuildHelp.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;

namespace BeComponents.Pages;

[Route("/anden-opvarmning")]
public class OtherRoomHeating : BePageBase
{
    /// <summary>
    /// SVG group markup passed straight to the MudBlazor Icon and StartIcon parameters; each path
    /// is wrapped in the same scale transform.
    /// </summary>
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// Shared by all instances. The page declares SUP_ROOM_HEAT and the HEATING_SYSTEMS column
    /// has_sup_room_heat as its own, keyed by the page's type name, which must match PageId.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        nameof(OtherRoomHeating),
        ["SUP_ROOM_HEAT"],
        [("HEATING_SYSTEMS", "has_sup_room_heat")],
        null
    );

    /// <summary>
    /// Built with nameof, like the ownership key and every FieldHelp PageId below, so renaming the
    /// class keeps all of them in step.
    /// </summary>
    protected override string PageId => nameof(OtherRoomHeating);
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Used only at render and blur time with a BuildingLimits entry: IsInvalid and GetErrorText
    /// drive the field's error display, and Correct produces the value written back on blur.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Renders the tab title and toolbar first, then the page body. The body is just an info alert
    /// when no model is loaded, and otherwise a heading plus a one-card grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title from the same localized key that RenderCard
        // uses as the card heading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Loc["NAV_OTHER_HEATING"].Value)));
        builder.CloseComponent();

        // Hands RenderToolbar to the section named "page-toolbar", so the undo and redo buttons
        // appear where that section is placed, not inside this page's markup. This happens before
        // the null-model check, so the toolbar is supplied even when there is no model.
        builder.OpenComponent<SectionContent>(4);
        builder.AddComponentParameter(5, "SectionName", "page-toolbar");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // The early return is what lets RenderCard, RenderAddRemoveButton and the section methods
        // dereference State.Model with the null-forgiving operator; removing it would throw while
        // rendering an unloaded page.
        if (State.Model == null)
        {
            // The sequence numbers jump from 25 to 26 because RenderToolbar uses 7 to 25. Each
            // call site keeps its own literal number so Blazor's diff can match frames between
            // renders; they must stay constants and must not be reused inside one fragment.
            builder.OpenComponent<MudAlert>(26);
            builder.AddComponentParameter(27, "Severity", Severity.Info);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(29, Loc["MSG_NO_MODEL_PREFIX"].Value);
                b.AddMarkupContent(30, "\n        ");
                b.OpenComponent<MudLink>(31);
                b.AddComponentParameter(32, "Href", "./");
                b.AddAttribute(33, "ChildContent", (RenderFragment)(link => link.AddContent(34, Loc["MSG_NO_MODEL_LINK"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(35, "\n        ");
                b.AddContent(36, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(37);
        builder.AddComponentParameter(38, "Typo", Typo.h5);
        builder.AddComponentParameter(39, "Class", "mb-4");
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(b => b.AddContent(41, State.Model.Name)));
        builder.CloseComponent();

        // MudBlazor's grid has twelve columns, so the single card spans the full width on small
        // screens, 8 of 12 from md and 6 of 12 from lg.
        builder.OpenComponent<MudGrid>(43);
        builder.AddComponentParameter(44, "Spacing", 3);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(46);
            grid.AddComponentParameter(47, "xs", 12);
            grid.AddComponentParameter(48, "md", 8);
            grid.AddComponentParameter(49, "lg", 6);
            grid.AddAttribute(50, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(51);
                item.AddComponentParameter(52, "Outlined", true);
                item.AddComponentParameter(53, "Class", "pa-4");
                item.AddAttribute(54, "ChildContent", (RenderFragment)RenderCard);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The tooltip texts and the Disabled flags are read from _undoStack while the toolbar renders.
    /// They therefore change only when this page re-renders, for example after Changed or an event
    /// handler.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(7);
        var undoTop = _undoStack.UndoTop;
        // With an entry on the stack, the tooltip shows its FieldKey with the old and new value;
        // with none, the fixed fallback text is shown.
        builder.AddComponentParameter(8, "Text", undoTop != null
            ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})"
            : "Intet at fortryde");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(10);
            b.AddComponentParameter(11, "Icon", UndoIcon);
            b.AddComponentParameter(12, "Color", Color.Inherit);
            b.AddComponentParameter(13, "Size", Size.Small);
            // Disabled mirrors CanUndo, so Undo can only be clicked while the stack reports
            // something to undo; the redo button below does the same with CanRedo.
            b.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
            b.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(16, "\n    ");

        builder.OpenComponent<MudTooltip>(17);
        var redoTop = _undoStack.RedoTop;
        // The redo tooltip shows only the new value, because that is the value a redo would
        // restore.
        builder.AddComponentParameter(18, "Text", redoTop != null
            ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})"
            : "Intet at gentage");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(20);
            b.AddComponentParameter(21, "Icon", RedoIcon);
            b.AddComponentParameter(22, "Color", Color.Inherit);
            b.AddComponentParameter(23, "Size", Size.Small);
            b.AddComponentParameter(24, "Disabled", !_undoStack.CanRedo);
            b.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the card header row (title, spacer, add/remove control) in every case, then either a
    /// "no record" alert or both field sections. The header stays above the null check so the add
    /// button remains reachable when OtherHeating is null.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "d-flex align-center mb-4");

        builder.OpenComponent<MudText>(57);
        builder.AddComponentParameter(58, "Typo", Typo.h6);
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(b => b.AddContent(60, Loc["NAV_OTHER_HEATING"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(62);
        builder.CloseComponent();

        builder.OpenComponent<HelpAnchor>(64);
        builder.AddComponentParameter(65, "Id", "other-heating-add");
        builder.AddComponentParameter(66, "Title", Loc["BTN_ADD_OTHER_HEATING"].Value);
        builder.AddAttribute(67, "ChildContent", (RenderFragment)RenderAddRemoveButton);
        builder.CloseComponent();

        builder.CloseElement();

        // OtherHeating is read once and the same instance is captured by every field callback
        // below. A handler fired after the record is replaced therefore still writes to the
        // wrapper that was current at render time.
        var oh = State.Model!.OtherHeating;
        if (oh == null)
        {
            builder.OpenComponent<MudAlert>(201);
            builder.AddComponentParameter(202, "Severity", Severity.Info);
            builder.AddComponentParameter(203, "Dense", true);
            builder.AddAttribute(204, "ChildContent", (RenderFragment)(b => b.AddContent(205, Loc["MSG_NO_OTHER_HEATING"].Value)));
            builder.CloseComponent();
            return;
        }

        // Both sections run only when oh is non-null, so neither needs its own null check. The
        // direct-electric block always comes first.
        RenderDirectElectricSection(builder, oh);
        RenderOvenSection(builder, oh);
    }

    /// <summary>
    /// Shows a labelled add button when the model has no OtherHeating and a delete icon button when
    /// it has one, so exactly one of the two is rendered. The record state is read again here
    /// instead of being passed in, which keeps it consistent with the check in RenderCard during
    /// the same render.
    /// </summary>
    private void RenderAddRemoveButton(RenderTreeBuilder builder)
    {
        if (State.Model!.OtherHeating == null)
        {
            builder.OpenComponent<MudButton>(68);
            builder.AddComponentParameter(69, "Color", Color.Primary);
            builder.AddComponentParameter(70, "StartIcon", AddIcon);
            builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddOtherHeating));
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(b => b.AddContent(73, Loc["BTN_ADD_OTHER_HEATING"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudIconButton>(74);
        builder.AddComponentParameter(75, "Icon", DeleteIcon);
        builder.AddComponentParameter(76, "Color", Color.Error);
        builder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveOtherHeating));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a bold subtitle, a text field bound to oh.Name and a full-width numeric field bound
    /// to oh.AFracHeat. Each field sits inside a FieldHelp keyed by this page and a field id.
    /// </summary>
    private void RenderDirectElectricSection(RenderTreeBuilder builder, OtherHeatingWrapper oh)
    {
        builder.OpenComponent<MudText>(78);
        builder.AddComponentParameter(79, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(80, "Class", "mb-2");
        builder.AddAttribute(81, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(82, "b");
            b.AddContent(83, Loc["SECTION_SUP_DIRECT_EL"].Value);
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FieldHelp>(85);
        builder.AddComponentParameter(86, "PageId", nameof(OtherRoomHeating));
        builder.AddComponentParameter(87, "FieldId", "FIELD_NAME");
        builder.AddAttribute(88, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTextField<string>>(89);
            b.AddComponentParameter(90, "Variant", Variant.Outlined);
            b.AddComponentParameter(91, "ShrinkLabel", true);
            b.AddComponentParameter(92, "Margin", Margin.Dense);
            b.AddComponentParameter(93, "Label", Loc["FIELD_SUP_DESC"].Value);
            b.AddComponentParameter(94, "Value", oh.Name);
            // RecordField receives the label, the displayed old and new text, the row Uid, the
            // table SUP_ROOM_HEAT, the column id, and the raw old and new values. It is called
            // before oh.Name is assigned, because afterwards the old value would be gone. Text
            // fields call FlushEdit on every change.
            b.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
            {
                RecordField(Loc["FIELD_SUP_DESC"], oh.Name, v, ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "id", oh.Name, v);
                oh.Name = v;
                FlushEdit();
                Changed();
            }));
            b.AddComponentParameter(96, "Class", "mb-3");
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(97);
        builder.AddComponentParameter(98, "Spacing", 2);
        builder.AddComponentParameter(99, "Class", "mb-4");
        builder.AddAttribute(100, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(101);
            grid.AddComponentParameter(102, "xs", 12);
            grid.AddAttribute(103, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(104);
                item.AddComponentParameter(105, "PageId", nameof(OtherRoomHeating));
                item.AddComponentParameter(106, "FieldId", "FIELD_SUP_A_FRAC");
                item.AddAttribute(107, "ChildContent", (RenderFragment)(b =>
                {
                    // HideSpinButtons and Format F2 mean the field shows two decimals and has no
                    // increment arrows; the bound value is still the full double.
                    b.OpenComponent<BeNumericField<double>>(108);
                    b.AddComponentParameter(109, "Variant", Variant.Outlined);
                    b.AddComponentParameter(110, "ShrinkLabel", true);
                    b.AddComponentParameter(111, "Margin", Margin.Dense);
                    b.AddComponentParameter(112, "HideSpinButtons", true);
                    b.AddComponentParameter(113, "Label", Loc["FIELD_SUP_A_FRAC"].Value);
                    b.AddComponentParameter(114, "Value", oh.AFracHeat);
                    // Typing records the change and updates the model, but unlike the text fields
                    // it does not call FlushEdit; that happens in OnBlur below.
                    b.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                    {
                        // The display pair uses F2 in the current culture and the raw pair uses
                        // the invariant culture. For 0.5 under a comma-decimal culture, the
                        // display text is "0,50" and the raw text is "0.5".
                        RecordField(Loc["FIELD_SUP_A_FRAC"], oh.AFracHeat.ToString("F2"), v.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "a_frac_heat",
                            oh.AFracHeat.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        oh.AFracHeat = v;
                        Changed();
                    }));
                    b.AddComponentParameter(116, "Format", "F2");
                    // Error and ErrorText are recomputed from the current AFracHeat on every
                    // render, so the message appears or clears as soon as Changed triggers a
                    // re-render.
                    b.AddComponentParameter(117, "Error", Validation.IsInvalid(oh.AFracHeat, BuildingLimits.SupAFrac));
                    b.AddComponentParameter(118, "ErrorText", Validation.GetErrorText(oh.AFracHeat, BuildingLimits.SupAFrac));
                    // On leaving the field, the value is replaced by Validation.Correct's result.
                    // The old and corrected values go to RecordField first, then FlushEdit runs
                    // and the page re-renders. A record is made even when the corrected value
                    // equals the current one.
                    b.AddComponentParameter(119, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                    {
                        double corrected = Validation.Correct(oh.AFracHeat, BuildingLimits.SupAFrac);
                        RecordField(Loc["FIELD_SUP_A_FRAC"], oh.AFracHeat.ToString("F2"), corrected.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "a_frac_heat",
                            oh.AFracHeat.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        oh.AFracHeat = corrected;
                        FlushEdit();
                        Changed();
                    }));
                    b.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a bold subtitle, a text field bound to oh.Doc, then a grid with AFrac, Efficiency
    /// and AirFlow fields. Each numeric field uses the same pattern as AFracHeat: record and assign
    /// on change, correct, record and flush on blur.
    /// </summary>
    private void RenderOvenSection(RenderTreeBuilder builder, OtherHeatingWrapper oh)
    {
        builder.OpenComponent<MudText>(120);
        builder.AddComponentParameter(121, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(122, "Class", "mb-2");
        builder.AddAttribute(123, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(124, "b");
            b.AddContent(125, Loc["SECTION_SUP_OVEN"].Value);
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FieldHelp>(127);
        builder.AddComponentParameter(128, "PageId", nameof(OtherRoomHeating));
        builder.AddComponentParameter(129, "FieldId", "FIELD_SUP_OVEN_DESC");
        builder.AddAttribute(130, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTextField<string>>(131);
            b.AddComponentParameter(132, "Variant", Variant.Outlined);
            b.AddComponentParameter(133, "ShrinkLabel", true);
            b.AddComponentParameter(134, "Margin", Margin.Dense);
            b.AddComponentParameter(135, "Label", Loc["FIELD_SUP_DESC"].Value);
            b.AddComponentParameter(136, "Value", oh.Doc);
            // Follows the same order as the Name field: RecordField with the pre-edit Doc, then
            // assign, FlushEdit and re-render. The column passed is "doc".
            b.AddComponentParameter(137, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
            {
                RecordField(Loc["FIELD_SUP_DESC"], oh.Doc, v, ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "doc", oh.Doc, v);
                oh.Doc = v;
                FlushEdit();
                Changed();
            }));
            b.AddComponentParameter(138, "Class", "mb-3");
            b.CloseComponent();
        }));
        builder.CloseComponent();

        // The AFrac and Efficiency items each take xs 6, so they share one row of the
        // twelve-column grid; AirFlow takes xs 12 and gets its own row.
        builder.OpenComponent<MudGrid>(139);
        builder.AddComponentParameter(140, "Spacing", 2);
        builder.AddAttribute(141, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(142);
            grid.AddComponentParameter(143, "xs", 6);
            grid.AddAttribute(144, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(145);
                item.AddComponentParameter(146, "PageId", nameof(OtherRoomHeating));
                item.AddComponentParameter(147, "FieldId", "FIELD_SUP_A_FRAC");
                item.AddAttribute(148, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<BeNumericField<double>>(149);
                    b.AddComponentParameter(150, "Variant", Variant.Outlined);
                    b.AddComponentParameter(151, "ShrinkLabel", true);
                    b.AddComponentParameter(152, "Margin", Margin.Dense);
                    b.AddComponentParameter(153, "HideSpinButtons", true);
                    b.AddComponentParameter(154, "Label", Loc["FIELD_SUP_A_FRAC"].Value);
                    b.AddComponentParameter(155, "Value", oh.AFrac);
                    b.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                    {
                        RecordField(Loc["FIELD_SUP_A_FRAC"], oh.AFrac.ToString("F2"), v.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "a_frac",
                            oh.AFrac.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        oh.AFrac = v;
                        Changed();
                    }));
                    b.AddComponentParameter(157, "Format", "F2");
                    // Uses the same SupAFrac limit as AFracHeat, so both fraction fields are
                    // checked and corrected against one range.
                    b.AddComponentParameter(158, "Error", Validation.IsInvalid(oh.AFrac, BuildingLimits.SupAFrac));
                    b.AddComponentParameter(159, "ErrorText", Validation.GetErrorText(oh.AFrac, BuildingLimits.SupAFrac));
                    b.AddComponentParameter(160, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                    {
                        double corrected = Validation.Correct(oh.AFrac, BuildingLimits.SupAFrac);
                        RecordField(Loc["FIELD_SUP_A_FRAC"], oh.AFrac.ToString("F2"), corrected.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "a_frac",
                            oh.AFrac.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        oh.AFrac = corrected;
                        FlushEdit();
                        Changed();
                    }));
                    b.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(162);
            grid.AddComponentParameter(163, "xs", 6);
            grid.AddAttribute(164, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(165);
                item.AddComponentParameter(166, "PageId", nameof(OtherRoomHeating));
                item.AddComponentParameter(167, "FieldId", "FIELD_SUP_EFF");
                item.AddAttribute(168, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<BeNumericField<double>>(169);
                    b.AddComponentParameter(170, "Variant", Variant.Outlined);
                    b.AddComponentParameter(171, "ShrinkLabel", true);
                    b.AddComponentParameter(172, "Margin", Margin.Dense);
                    b.AddComponentParameter(173, "HideSpinButtons", true);
                    b.AddComponentParameter(174, "Label", Loc["FIELD_SUP_EFF"].Value);
                    b.AddComponentParameter(175, "Value", oh.Efficiency);
                    b.AddComponentParameter(176, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                    {
                        // The column name passed to RecordField here is "ny", not a name derived
                        // from the property; the raw values again use invariant formatting.
                        RecordField(Loc["FIELD_SUP_EFF"], oh.Efficiency.ToString("F2"), v.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "ny",
                            oh.Efficiency.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        oh.Efficiency = v;
                        Changed();
                    }));
                    b.AddComponentParameter(177, "Format", "F2");
                    b.AddComponentParameter(178, "Error", Validation.IsInvalid(oh.Efficiency, BuildingLimits.SupEfficiency));
                    b.AddComponentParameter(179, "ErrorText", Validation.GetErrorText(oh.Efficiency, BuildingLimits.SupEfficiency));
                    b.AddComponentParameter(180, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                    {
                        double corrected = Validation.Correct(oh.Efficiency, BuildingLimits.SupEfficiency);
                        RecordField(Loc["FIELD_SUP_EFF"], oh.Efficiency.ToString("F2"), corrected.ToString("F2"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "ny",
                            oh.Efficiency.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        oh.Efficiency = corrected;
                        FlushEdit();
                        Changed();
                    }));
                    b.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(182);
            grid.AddComponentParameter(183, "xs", 12);
            grid.AddAttribute(184, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(185);
                item.AddComponentParameter(186, "PageId", nameof(OtherRoomHeating));
                item.AddComponentParameter(187, "FieldId", "FIELD_SUP_AIR_FLOW");
                item.AddAttribute(188, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<BeNumericField<double>>(189);
                    b.AddComponentParameter(190, "Variant", Variant.Outlined);
                    b.AddComponentParameter(191, "ShrinkLabel", true);
                    b.AddComponentParameter(192, "Margin", Margin.Dense);
                    b.AddComponentParameter(193, "HideSpinButtons", true);
                    b.AddComponentParameter(194, "Label", Loc["FIELD_SUP_AIR_FLOW"].Value);
                    b.AddComponentParameter(195, "Value", oh.AirFlow);
                    b.AddComponentParameter(196, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                    {
                        // Air flow uses three decimals for both the displayed text and the field
                        // Format. For example, 0.25 is shown and recorded as "0.250", while the
                        // raw text stays "0.25".
                        RecordField(Loc["FIELD_SUP_AIR_FLOW"], oh.AirFlow.ToString("F3"), v.ToString("F3"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "air_flow",
                            oh.AirFlow.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        oh.AirFlow = v;
                        Changed();
                    }));
                    b.AddComponentParameter(197, "Format", "F3");
                    b.AddComponentParameter(198, "Error", Validation.IsInvalid(oh.AirFlow, BuildingLimits.SupAirFlow));
                    b.AddComponentParameter(199, "ErrorText", Validation.GetErrorText(oh.AirFlow, BuildingLimits.SupAirFlow));
                    b.AddComponentParameter(200, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                    {
                        double corrected = Validation.Correct(oh.AirFlow, BuildingLimits.SupAirFlow);
                        RecordField(Loc["FIELD_SUP_AIR_FLOW"], oh.AirFlow.ToString("F3"), corrected.ToString("F3"), ((WrapperBase)oh).Uid, "SUP_ROOM_HEAT", "air_flow",
                            oh.AirFlow.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        oh.AirFlow = corrected;
                        FlushEdit();
                        Changed();
                    }));
                    b.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Requests a re-render so that validation flags, tooltips and the undo/redo Disabled state are
    /// recomputed from the updated model and stack.
    /// </summary>
    private void Changed() => StateHasChanged();

    /// <summary>
    /// Records the structural step under the button's localization key before the model changes. It
    /// then has the model create its OtherHeating record and calls RebuildModel; the next render
    /// shows the fields instead of the alert.
    /// </summary>
    private void AddOtherHeating()
    {
        RecordStructural("BTN_ADD_OTHER_HEATING");
        State.Model!.AddOtherHeating();
        RebuildModel();
    }

    /// <summary>
    /// Same order as AddOtherHeating under the delete key. Once the model drops the record,
    /// RenderCard takes the null branch again and shows the add button.
    /// </summary>
    private void RemoveOtherHeating()
    {
        RecordStructural("BTN_DELETE_OTHER_HEATING");
        State.Model!.RemoveOtherHeating();
        RebuildModel();
    }
}
