/*
 * Renders the heat-pump editing page by building the Blazor render tree by hand. It projects an
 * undo/redo toolbar into the page-toolbar section, then shows one expansion panel per heat pump in
 * State.Model. Each panel holds the pump's name, type, fraction, shared-zone flag, room and DHW
 * component cards, and a panel of cold-side temperature differences and twelve monthly source
 * temperatures. Every field edit handler captures the old value before writing and calls
 * RecordField with a display pair and an invariant-culture data pair, keyed by element Uid,
 * element type and property, then re-renders through Changed. Blur handlers and discrete choices
 * also call FlushEdit, while the keystroke ValueChanged handlers of numeric fields do not. Which
 * sections appear depends on SystemType: ".VP_DHW." hides room heating and the shared-zone
 * checkbox, and ".VP_ROOM." hides the DHW parts.
 */
using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using BeComponents.Components;
using BeComponents.Services;

using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using MudBlazor;
using Adornment=MudBlazor.Adornment;
using Color=MudBlazor.Color;
using Margin=MudBlazor.Margin;
using Severity=MudBlazor.Severity;
using Size=MudBlazor.Size;
using Typo=MudBlazor.Typo;
using Variant=MudBlazor.Variant;

namespace BeComponents.Pages;

/// <summary>
/// Varmepumpens editable page.
/// </summary>
[Route("/varmepumpe")]
public partial class HeatPump : BePageBase
{
    /// <summary>
    /// Inline SVG group markup passed as MudBlazor icon strings for the undo, redo, add, heat-pump
    /// and delete buttons; the path data is used as it stands.
    /// </summary>
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string HeatPumpIcon = "<g transform=\"scale(0.09375)\"><path d=\"M128,153V48a8,8,0,0,0-16,0V153a32,32,0,1,0,16,0Zm-8,47a16,16,0,1,1,16-16A16,16,0,0,1,120,200Zm40-66V48a40,40,0,0,0-80,0v86a64,64,0,1,0,80,0Zm-40,98a48,48,0,0,1-27.42-87.4A8,8,0,0,0,96,138V48a24,24,0,0,1,48,0v90a8,8,0,0,0,3.42,6.560A48,48,0,0,1,120,232ZM177.3,80.77a8,8,0,0,1,2.33-11.07c15-9.79,26.87-4.75,35.51-1.06C223,72,227.76,74,235.63,68.89a8,8,0,0,1,8.74,13.41C237.88,86.53,232,88,226.69,88c-7,0-12.92-2.54-17.830-4.63C201,80,196.24,78,188.37,83.11A8,8,0,0,1,177.3,80.77Zm69.4,22.46a8,8,0,0,1-2.33,11.07C237.88,118.53,232,120,226.69,120c-7,0-12.92-2.54-17.83-4.63-7.87-3.36-12.62-5.38-20.49-.25a8,8,0,0,1-8.74-13.41c15-9.79,26.87-4.75,35.51-1.06,7.87,3.36,12.62,5.39,20.49.25A8,8,0,0,1,246.7,103.23Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// Set by injection before the first render, hence the null! initializers. Validation supplies
    /// the IsInvalid, GetErrorText and Correct checks against BuildingLimits used by the numeric
    /// fields, and Loc resolves every localized label key.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = null!;
    [Inject] private IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = null!;

    /// <summary>
    /// Static, so all instances of the page share it. It names HEAT_PUMP and VP_COMP as the element
    /// types this page edits, which are the same element type strings passed to RecordField below,
    /// plus the link from HEATING_SYSTEMS through has_heat_pump.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        pageId: "HeatPump",
        elementTypes: ["HEAT_PUMP", "VP_COMP"],
        parentRefs: [("HEATING_SYSTEMS", "has_heat_pump")]);

    /// <summary>
    /// The same literal is passed as PageId to each FieldHelp on this page.
    /// </summary>
    protected override string PageId => "HeatPump";
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Assigned by the component reference capture on each pump's type select during rendering.
    /// With several pumps, each render overwrites it, so it ends up holding the select of the pump
    /// rendered last.
    /// </summary>
    private MudSelect<string> _hpTypeSelect = null!;

    /// <summary>
    /// Per-pump "monthly heat-source temperature" panel state (UI only,
    /// not a tracked field). Tracked by
    /// <see cref="FenbeVan.Model.WrapperBase.Uid"/> so the flag survives the
    /// <c>RebuildModel()</c> calls structural mutations trigger.
    /// </summary>
    private readonly HashSet<string> _tsourceOpen = new();

    /// <summary>
    /// Ctrl+F target: expands the first heat pump and, for the
    /// temperature anchors, its monthly-heat-source-temperature panel.
    /// </summary>
    protected override bool RevealForHelp(string anchorId)
    {
        // Only the first heat pump is revealed. With no model, or an empty list, there is nothing
        // to expand and the method reports false.
        var hp = State.Model?.HeatPumps.FirstOrDefault();
        if (hp is null) return false;

        // The result tells the caller whether state was altered. It is true only when the pump was
        // collapsed or the panel flag was newly added. HashSet.Add returns false for a Uid already
        // present, so a repeated call for the same anchor returns false.
        var changed = false;
        if (!hp.IsExpanded) { hp.IsExpanded = true; changed = true; }
        // The is-pattern with or is evaluated as a whole before &&. So the set is touched only for
        // the two temperature anchors, and any other anchor only expands the pump.
        if (anchorId is "field_hp_tdif_cold" or "field_hp_tsource" && _tsourceOpen.Add(hp.Uid)) changed = true;
        return changed;
    }

    private static string MonthLabel(int index)
    {
        // index runs from 0 to 11 in the month loop, and AbbreviatedMonthNames is indexed
        // directly, so the label follows the current UI culture.
        var name = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedMonthNames[index];
        // An empty name falls back to the one-based number with a dot, so index 0 gives "1.".
        // Otherwise only the first character is upper-cased, so "jan" becomes "Jan".
        return name.Length == 0 ? $"{index + 1}." : char.ToUpper(name[0]) + name[1..];
    }

    /// <summary>
    /// Handed to the child cards and used by the edit handlers to request a re-render after the
    /// model changed.
    /// </summary>
    private void Changed() => StateHasChanged();

    private void AddHeatPump()
    {
        // The structural change is recorded before the model is touched, and RebuildModel runs
        // only after the mutation.
        RecordStructural("BTN_ADD_HEAT_PUMP");
        State.Model!.AddHeatPump();
        RebuildModel();
    }

    private void DeleteHeatPump(HeatPumpWrapper hp)
    {
        // Same order as adding: record, remove this wrapper from the model, then rebuild. The
        // Uid-keyed _tsourceOpen set is what lets the monthly panel flags outlast the rebuild.
        RecordStructural("BTN_DELETE_HEAT_PUMP");
        State.Model!.RemoveHeatPump(hp);
        RebuildModel();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position and do not repeat across this page's methods
    /// (0 to 6 here, 7 to 25 in the toolbar, 65 upward for the pump panels), because the renderer's
    /// diff matches frames by sequence. Renumbering one site carelessly can make the diff rebuild
    /// subtrees instead of updating them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Loc["NAV_HEAT_PUMPS"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n\r\n");

        // The toolbar is not placed here; SectionContent hands it to whichever SectionOutlet named
        // page-toolbar renders it. It is emitted before the null-model check, so undo and redo
        // stay present even without a model.
        builder.OpenComponent<SectionContent>(4);
        builder.AddComponentParameter(5, "SectionName", "page-toolbar");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // Without a model, only the info alert with a link to the root page is shown and rendering
        // stops. Everything after this point can rely on State.Model being non-null.
        if (State.Model is null)
        {
            builder.OpenComponent<MudAlert>(26);
            builder.AddComponentParameter(27, "Severity", Severity.Info);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(29, Loc["MSG_NO_MODEL_PREFIX"].Value);
                b.AddMarkupContent(30, "\r\n        ");
                b.OpenComponent<MudLink>(31);
                b.AddComponentParameter(32, "Href", "./");
                b.AddAttribute(33, "ChildContent", (RenderFragment)(link => link.AddContent(34, Loc["MSG_NO_MODEL_LINK"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(35, "\r\n        ");
                b.AddContent(36, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(37);
        builder.AddComponentParameter(38, "Typo", Typo.h5);
        builder.AddComponentParameter(39, "Class", "mb-4");
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(b => b.AddContent(41, State.Model!.Name)));
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\r\n\r\n");

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(45);
        builder.AddComponentParameter(46, "Typo", Typo.h6);
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(b => b.AddContent(48, Loc["NAV_HEAT_PUMPS"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\r\n    ");
        builder.OpenComponent<MudSpacer>(50);
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\r\n    ");
        // Blazor re-renders this component after an EventCallback created with this as receiver,
        // so AddHeatPump and the expansion handlers need no explicit Changed call.
        builder.OpenComponent<MudButton>(52);
        builder.AddComponentParameter(53, "Color", Color.Primary);
        builder.AddComponentParameter(54, "StartIcon", AddIcon);
        builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddHeatPump));
        builder.AddAttribute(56, "ChildContent", (RenderFragment)(b => b.AddContent(57, Loc["BTN_ADD_HEAT_PUMP"].Value)));
        builder.CloseComponent();
        builder.CloseElement();

        // An empty pump list shows a warning but still renders the empty panels container below,
        // so the add button above stays the way forward.
        if (!State.Model.HeatPumps.Any())
        {
            builder.OpenComponent<MudAlert>(58);
            builder.AddComponentParameter(59, "Severity", Severity.Warning);
            builder.AddAttribute(60, "ChildContent", (RenderFragment)(b => b.AddContent(61, Loc["MSG_NO_BUILDING_ELEMENT"].Value)));
            builder.CloseComponent();
        }

        // MultiExpansion comes from the user settings, while each pump's own open state is held in
        // its IsExpanded.
        builder.OpenComponent<MudExpansionPanels>(62);
        builder.AddComponentParameter(63, "MultiExpansion", Settings.MultiExpand);
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var hp in State.Model!.HeatPumps)
                RenderHeatPump(b, hp);
        }));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(7);
        // The tooltip shows the top undo entry's field key with its old and new values, or a fixed
        // text when nothing can be undone. Disabled mirrors CanUndo, so the button is inert on an
        // empty stack.
        var undoTop = _undoStack.UndoTop;
        builder.AddComponentParameter(8, "Text", undoTop is not null
            ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})"
            : "Intet at fortryde");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(10);
            b.AddComponentParameter(11, "Icon", UndoIcon);
            b.AddComponentParameter(12, "Color", Color.Inherit);
            b.AddComponentParameter(13, "Size", Size.Small);
            b.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
            b.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n    ");

        builder.OpenComponent<MudTooltip>(17);
        // The redo tooltip shows only the new value of the top redo entry.
        var redoTop = _undoStack.RedoTop;
        builder.AddComponentParameter(18, "Text", redoTop is not null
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

    private void RenderHeatPump(RenderTreeBuilder builder, HeatPumpWrapper hp)
    {
        // Expanded is bound two-way to the wrapper's IsExpanded. The panel reads it on each render
        // and ExpandedChanged writes user toggles back, which is also how a change made by
        // RevealForHelp becomes visible. ChildContent uses sequence 93 because the title fragment
        // occupies 69 to 92.
        builder.OpenComponent<MudExpansionPanel>(65);
        builder.AddComponentParameter(66, "Expanded", hp.IsExpanded);
        builder.AddComponentParameter(67, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => hp.IsExpanded = value));
        builder.AddAttribute(68, "TitleContent", (RenderFragment)(b => RenderHeatPumpTitle(b, hp)));
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(b => RenderHeatPumpBody(b, hp)));
        builder.CloseComponent();
    }

    private void RenderHeatPumpTitle(RenderTreeBuilder builder, HeatPumpWrapper hp)
    {
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "d-flex align-center flex-grow-1");

        builder.OpenComponent<MudIcon>(71);
        builder.AddComponentParameter(72, "Icon", HeatPumpIcon);
        builder.AddComponentParameter(73, "Class", "mr-3");
        builder.CloseComponent();
        builder.AddMarkupContent(74, "\r\n                    ");

        builder.OpenComponent<FieldHelp>(75);
        builder.AddComponentParameter(76, "PageId", "HeatPump");
        builder.AddComponentParameter(77, "FieldId", "FIELD_NAME");
        builder.AddAttribute(78, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<EditableLabel>(79);
            b.AddComponentParameter(80, "Label", Loc["FIELD_NAME"].Value);
            b.AddComponentParameter(81, "Value", hp.Name);
            b.AddComponentParameter(82, "Placeholder", "Varmepumpe");
            b.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                // RecordField runs before the assignment, so hp.Name still holds the old name. The
                // name fills both the display pair and the stored id pair. FlushEdit follows at
                // once because a committed label edit is a finished change.
                RecordField(Loc["FIELD_NAME"].Value, hp.Name, v, hp.Uid, "HEAT_PUMP", "id", hp.Name, v);
                hp.Name = v;
                FlushEdit();
                Changed();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(84, "\r\n                    ");

        builder.OpenComponent<MudSpacer>(85);
        builder.CloseComponent();
        builder.AddMarkupContent(86, "\r\n                    ");

        builder.OpenComponent<MudIconButton>(87);
        builder.AddComponentParameter(88, "Icon", DeleteIcon);
        builder.AddComponentParameter(89, "Color", Color.Error);
        builder.AddComponentParameter(90, "Size", Size.Small);
        // The lambda captures this pump's wrapper, so each panel's button deletes its own pump
        // even though all panels share the same render code.
        builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteHeatPump(hp)));
        builder.AddComponentParameter(92, "Class", "mr-4");
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderHeatPumpBody(RenderTreeBuilder builder, HeatPumpWrapper hp)
    {
        builder.OpenComponent<MudGrid>(94);
        builder.AddComponentParameter(95, "Spacing", 3);
        builder.AddAttribute(96, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(97);
            grid.AddComponentParameter(98, "xs", 12);
            grid.AddAttribute(99, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(100);
                item.AddComponentParameter(101, "Outlined", true);
                item.AddComponentParameter(102, "Class", "pa-4");
                item.AddAttribute(103, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudGrid>(104);
                    card.AddComponentParameter(105, "Spacing", 2);
                    card.AddAttribute(106, "ChildContent", (RenderFragment)(fields => RenderGeneralFields(fields, hp)));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // The room-heating card is hidden for the DHW-only type and when no RoomHeating
            // component exists. For .VP_COMB. and .VP_DUO. both cards can appear, and lg 6 puts
            // them side by side on large screens.
            if (hp.SystemType != ".VP_DHW." && hp.RoomHeating is not null)
            {
                grid.OpenComponent<MudItem>(177);
                grid.AddComponentParameter(178, "xs", 12);
                grid.AddComponentParameter(179, "lg", 6);
                grid.AddAttribute(180, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<VpCompCard>(181);
                    item.AddComponentParameter(182, "Component", hp.RoomHeating);
                    item.AddComponentParameter(183, "Title", Loc["SECTION_HP_ROOM"].Value);
                    // The cards report their edits through OnChanged, which here only re-renders
                    // the page.
                    item.AddComponentParameter(184, "OnChanged", EventCallback.Factory.Create(this, Changed));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            // Mirror of the room condition: the DHW card is hidden for the room-only type or a
            // missing Dhw component, and only this card gets IsDhw set.
            if (hp.SystemType != ".VP_ROOM." && hp.Dhw is not null)
            {
                grid.OpenComponent<MudItem>(185);
                grid.AddComponentParameter(186, "xs", 12);
                grid.AddComponentParameter(187, "lg", 6);
                grid.AddAttribute(188, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<VpCompCard>(189);
                    item.AddComponentParameter(190, "Component", hp.Dhw);
                    item.AddComponentParameter(191, "Title", Loc["SECTION_HP_DHW"].Value);
                    item.AddComponentParameter(192, "IsDhw", true);
                    item.AddComponentParameter(193, "OnChanged", EventCallback.Factory.Create(this, Changed));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            // The monthly source-temperature panel is rendered for every pump, whatever its type.
            grid.OpenComponent<MudItem>(194);
            grid.AddComponentParameter(195, "xs", 12);
            grid.AddAttribute(196, "ChildContent", (RenderFragment)(item => RenderTSourcePanel(item, hp)));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderGeneralFields(RenderTreeBuilder builder, HeatPumpWrapper hp)
    {
        builder.OpenComponent<MudItem>(107);
        builder.AddComponentParameter(108, "xs", 12);
        builder.AddComponentParameter(109, "md", 4);
        builder.AddAttribute(110, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<FieldHelp>(111);
            item.AddComponentParameter(112, "PageId", "HeatPump");
            item.AddComponentParameter(113, "FieldId", "FIELD_HP_TYPE");
            item.AddAttribute(114, "ChildContent", (RenderFragment)(help =>
            {
                help.OpenComponent<MudSelect<string>>(115);
                help.AddComponentParameter(116, "Variant", Variant.Outlined);
                help.AddComponentParameter(117, "Margin", Margin.Dense);
                help.AddComponentParameter(118, "Label", Loc["FIELD_HP_TYPE"].Value);
                help.AddComponentParameter(119, "Value", hp.SystemType);
                help.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    // Type changes are recorded under has_type, with the same old and new strings
                    // for display and data, then flushed at once since a select choice is final.
                    // On the next render the new type decides which cards, difference fields and
                    // the shared-zone checkbox appear.
                    RecordField(Loc["FIELD_HP_TYPE"].Value, hp.SystemType, v, hp.Uid, "HEAT_PUMP", "has_type", hp.SystemType, v);
                    hp.SystemType = v;
                    FlushEdit();
                    Changed();
                }));
                help.AddComponentParameter(121, "Adornment", Adornment.End);
                help.AddAttribute(122, "ChildContent", (RenderFragment)(options =>
                {
                    // Through AddSelectItem each option takes three sequence numbers in this
                    // builder (item, Value, ChildContent), so options start at 123, 128, 133 and
                    // 138. Each label uses its own number inside its child fragment.
                    AddSelectItem(options, 123, ".VP_COMB.", o => o.AddContent(126, Loc["OPT_HP_COMB"].Value));
                    options.AddMarkupContent(127, "\r\n                                        ");
                    AddSelectItem(options, 128, ".VP_ROOM.", o => o.AddContent(131, Loc["OPT_HP_ROOM"].Value));
                    options.AddMarkupContent(132, "\r\n                                        ");
                    AddSelectItem(options, 133, ".VP_DHW.", o => o.AddContent(136, Loc["OPT_HP_DHW"].Value));
                    options.AddMarkupContent(137, "\r\n                                        ");
                    AddSelectItem(options, 138, ".VP_DUO.", o => o.AddContent(141, Loc["OPT_HP_DUO"].Value));
                }));
                help.AddComponentReferenceCapture(142, component => _hpTypeSelect = (MudSelect<string>)component);
                help.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(143, "\r\n                                ");

        builder.OpenComponent<MudItem>(144);
        builder.AddComponentParameter(145, "xs", 12);
        builder.AddComponentParameter(146, "md", 4);
        builder.AddAttribute(147, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<FieldHelp>(148);
            item.AddComponentParameter(149, "PageId", "HeatPump");
            item.AddComponentParameter(150, "FieldId", "FIELD_HP_FRACTION");
            item.AddAttribute(151, "ChildContent", (RenderFragment)(help =>
            {
                help.OpenComponent<BeNumericField<double>>(152);
                help.AddComponentParameter(153, "Variant", Variant.Outlined);
                help.AddComponentParameter(154, "ShrinkLabel", true);
                help.AddComponentParameter(155, "Margin", Margin.Dense);
                help.AddComponentParameter(156, "HideSpinButtons", true);
                help.AddComponentParameter(157, "Label", Loc["FIELD_HP_FRACTION"].Value);
                // The field edits FractionMagnitude, but the record is built from Fraction read
                // before and after the write, so whatever Fraction becomes is what gets stored.
                help.AddComponentParameter(158, "Value", hp.FractionMagnitude);
                help.AddComponentParameter(159, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    // before must be read before the magnitude is set. The display strings are
                    // absolute values in F2 with the current culture's separator, so a Fraction of
                    // 0.5 shows as 0.50, while the data pair keeps Fraction unrounded in invariant
                    // culture. Flushing waits for the blur handler.
                    var before = hp.Fraction;
                    hp.FractionMagnitude = v;
                    RecordField(Loc["FIELD_HP_FRACTION"].Value, Math.Abs(before).ToString("F2"), v.ToString("F2"), hp.Uid, "HEAT_PUMP", "a_frac",
                        before.ToString(CultureInfo.InvariantCulture), hp.Fraction.ToString(CultureInfo.InvariantCulture));
                    Changed();
                }));
                help.AddComponentParameter(160, "Format", "F2");
                // Error state and message are recomputed from the current magnitude on each
                // render, so an out-of-range value is flagged while typing but changed only on
                // blur.
                help.AddComponentParameter(161, "Error", Validation.IsInvalid(hp.FractionMagnitude, BuildingLimits.HpFraction));
                help.AddComponentParameter(162, "ErrorText", Validation.GetErrorText(hp.FractionMagnitude, BuildingLimits.HpFraction));
                help.AddComponentParameter(163, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    // On blur the magnitude is replaced by the result of Validation.Correct
                    // against BuildingLimits.HpFraction. RecordField is called on every blur,
                    // whether or not the value changed, and then the edit is flushed.
                    var before = hp.Fraction;
                    var corrected = Validation.Correct(hp.FractionMagnitude, BuildingLimits.HpFraction);
                    hp.FractionMagnitude = corrected;
                    RecordField(Loc["FIELD_HP_FRACTION"].Value, Math.Abs(before).ToString("F2"), corrected.ToString("F2"), hp.Uid, "HEAT_PUMP", "a_frac",
                        before.ToString(CultureInfo.InvariantCulture), hp.Fraction.ToString(CultureInfo.InvariantCulture));
                    FlushEdit();
                    Changed();
                }));
                help.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        // The shared-zone checkbox is hidden for the DHW-only type.
        if (hp.SystemType != ".VP_DHW.")
        {
            builder.OpenComponent<MudItem>(164);
            builder.AddComponentParameter(165, "xs", 12);
            builder.AddComponentParameter(166, "md", 4);
            builder.AddComponentParameter(167, "Class", "d-flex align-center");
            builder.AddAttribute(168, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(169);
                item.AddComponentParameter(170, "PageId", "HeatPump");
                item.AddComponentParameter(171, "FieldId", "FIELD_HP_SHARED_ZONE");
                item.AddAttribute(172, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<MudCheckBox<bool>>(173);
                    help.AddComponentParameter(174, "Label", Loc["FIELD_HP_SHARED_ZONE"].Value);
                    help.AddComponentParameter(175, "Value", hp.SharedZone);
                    help.AddComponentParameter(176, "ValueChanged", EventCallback.Factory.Create<bool>(this, v =>
                    {
                        // Recorded under a_frac rather than a separate key, with Fraction read
                        // before and after the SharedZone write, so the entry stores whatever
                        // effect the flag has on Fraction. The display pair takes the old state as
                        // the opposite of v: checking the box shows ✗ to ✓.
                        var before = hp.Fraction;
                        hp.SharedZone = v;
                        RecordField(Loc["FIELD_HP_SHARED_ZONE"].Value, !v ? "✓" : "✗", v ? "✓" : "✗", hp.Uid, "HEAT_PUMP", "a_frac",
                            before.ToString(CultureInfo.InvariantCulture), hp.Fraction.ToString(CultureInfo.InvariantCulture));
                        FlushEdit();
                        Changed();
                    }));
                    help.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Emits one MudSelectItem using sequence, sequence+1 and sequence+2, so callers must leave
    /// those three numbers free. content builds its frames with its own builder and its own
    /// sequence numbers.
    /// </summary>
    private static void AddSelectItem(RenderTreeBuilder builder, int sequence, string value, RenderFragment content)
    {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderTSourcePanel(RenderTreeBuilder builder, HeatPumpWrapper hp)
    {
        builder.OpenComponent<MudExpansionPanels>(197);
        builder.AddAttribute(198, "ChildContent", (RenderFragment)(panels =>
        {
            panels.OpenComponent<MudExpansionPanel>(199);
            panels.AddComponentParameter(200, "Text", Loc["SECTION_HP_TSOURCE"].Value);
            // Open state comes from the Uid set rather than the wrapper, and ExpandedChanged keeps
            // the set in step. This lets the flag outlive RebuildModel and lets RevealForHelp open
            // the panel.
            panels.AddComponentParameter(201, "Expanded", _tsourceOpen.Contains(hp.Uid));
            panels.AddComponentParameter(202, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, v =>
            {
                if (v) _tsourceOpen.Add(hp.Uid);
                else _tsourceOpen.Remove(hp.Uid);
            }));
            panels.AddAttribute(203, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<MudText>(204);
                panel.AddComponentParameter(205, "Typo", Typo.subtitle2);
                panel.AddComponentParameter(206, "Class", "mb-2");
                panel.AddAttribute(207, "ChildContent", (RenderFragment)(t => t.AddContent(208, Loc["SECTION_HP_TDIF_COLD"].Value)));
                panel.CloseComponent();
                panel.AddMarkupContent(209, "\r\n                                ");

                panel.OpenComponent<MudGrid>(210);
                panel.AddComponentParameter(211, "Spacing", 1);
                panel.AddComponentParameter(212, "Class", "mb-4");
                panel.AddAttribute(213, "ChildContent", (RenderFragment)(grid =>
                {
                    // Same type conditions as the cards. Each RenderTempDiffCold call uses 21
                    // sequence numbers, base to base+20, so the room block takes 214 to 234 and
                    // the DHW block 235 to 255, just below the 256 used next.
                    if (hp.SystemType != ".VP_DHW." && hp.RoomHeating is not null)
                        RenderTempDiffCold(grid, 214, hp.RoomHeating, "FIELD_HP_TDIF_ROOM");
                    if (hp.SystemType != ".VP_ROOM." && hp.Dhw is not null)
                        RenderTempDiffCold(grid, 235, hp.Dhw, "FIELD_HP_TDIF_DHW");
                }));
                panel.CloseComponent();
                panel.AddMarkupContent(256, "\r\n\r\n                                ");

                panel.OpenElement(257, "div");
                panel.AddAttribute(258, "class", "d-flex align-center");
                panel.OpenComponent<MudText>(259);
                panel.AddComponentParameter(260, "Typo", Typo.subtitle2);
                panel.AddComponentParameter(261, "Class", "mb-2");
                panel.AddAttribute(262, "ChildContent", (RenderFragment)(t => t.AddContent(263, Loc["FIELD_HP_TSOURCE"].Value)));
                panel.CloseComponent();
                panel.AddMarkupContent(264, "\r\n                                    ");
                panel.OpenComponent<MudSpacer>(265);
                panel.CloseComponent();
                panel.AddMarkupContent(266, "\r\n                                    ");
                // A FieldHelp with no child content, pushed to the header's right edge by the
                // spacer.
                panel.OpenComponent<FieldHelp>(267);
                panel.AddComponentParameter(268, "PageId", "HeatPump");
                panel.AddComponentParameter(269, "FieldId", "FIELD_HP_TSOURCE");
                panel.CloseComponent();
                panel.CloseElement();
                panel.AddMarkupContent(270, "\r\n                                ");

                panel.OpenComponent<MudGrid>(271);
                panel.AddComponentParameter(272, "Spacing", 1);
                panel.AddAttribute(273, "ChildContent", (RenderFragment)(grid =>
                {
                    // A for loop shares one variable across iterations, so the closures below
                    // capture the copy in index. Capturing month directly would leave every
                    // handler reading 12 after the loop and indexing past the twelve values.
                    // Reusing sequences 274 to 290 in each pass is the expected pattern for loop
                    // bodies.
                    for (var month = 0; month < 12; month++)
                    {
                        var index = month;
                        // In the twelve-column grid, xs 4, sm 2 and md 1 give three, six and
                        // twelve month fields per row.
                        grid.OpenComponent<MudItem>(274);
                        grid.AddComponentParameter(275, "xs", 4);
                        grid.AddComponentParameter(276, "sm", 2);
                        grid.AddComponentParameter(277, "md", 1);
                        grid.AddAttribute(278, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<BeNumericField<double>>(279);
                            item.AddComponentParameter(280, "Variant", Variant.Outlined);
                            item.AddComponentParameter(281, "ShrinkLabel", true);
                            item.AddComponentParameter(282, "Margin", Margin.Dense);
                            item.AddComponentParameter(283, "HideSpinButtons", true);
                            item.AddComponentParameter(284, "Label", MonthLabel(index));
                            // Indexes 0 to 11 are read on each render, so TSource must hold at
                            // least twelve entries.
                            item.AddComponentParameter(285, "Value", hp.TSource[index]);
                            item.AddComponentParameter(286, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                            {
                                // values is whatever the TSource getter returns, so both strings
                                // are built around the in-place write: before from the untouched
                                // array, after once the month is set. Each string is the values in
                                // invariant culture joined by semicolons, so 0;1;2;3 with index 2
                                // set to 5 becomes 0;1;5;3. The setter then hands the array back
                                // to the wrapper, and flushing waits for blur.
                                var values = hp.TSource;
                                var before = string.Join(";", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                values[index] = v;
                                var after = string.Join(";", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                RecordField(Loc["FIELD_HP_TSOURCE"].Value, before, after, hp.Uid, "HEAT_PUMP", "t_source", before, after);
                                hp.TSource = values;
                                Changed();
                            }));
                            item.AddComponentParameter(287, "Format", "F1");
                            item.AddComponentParameter(288, "Error", Validation.IsInvalid(hp.TSource[index], BuildingLimits.TSource));
                            item.AddComponentParameter(289, "ErrorText", Validation.GetErrorText(hp.TSource[index], BuildingLimits.TSource));
                            item.AddComponentParameter(290, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                            {
                                var values = hp.TSource;
                                var before = string.Join(";", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                // Blur applies Validation.Correct against BuildingLimits.TSource
                                // to the one edited month only, records the whole series again,
                                // writes it back and flushes.
                                values[index] = Validation.Correct(values[index], BuildingLimits.TSource);
                                var after = string.Join(";", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                                RecordField(Loc["FIELD_HP_TSOURCE"].Value, before, after, hp.Uid, "HEAT_PUMP", "t_source", before, after);
                                hp.TSource = values;
                                FlushEdit();
                                Changed();
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                panel.CloseComponent();
            }));
            panels.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Serves both the room and the DHW components. The caller supplies the base sequence and the
    /// label key, and every frame inside uses an offset from that base so two calls never collide.
    /// Edits are recorded against the component's own Uid as a VP_COMP element under tdif_cold.
    /// </summary>
    private void RenderTempDiffCold(RenderTreeBuilder builder, int sequence, VpCompWrapper comp, string labelKey)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 6);
        builder.AddComponentParameter(sequence + 2, "sm", 3);
        builder.AddComponentParameter(sequence + 3, "md", 2);
        builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<FieldHelp>(sequence + 5);
            item.AddComponentParameter(sequence + 6, "PageId", "HeatPump");
            item.AddComponentParameter(sequence + 7, "FieldId", "FIELD_HP_TDIF_COLD");
            item.AddAttribute(sequence + 8, "ChildContent", (RenderFragment)(help =>
            {
                help.OpenComponent<BeNumericField<double>>(sequence + 9);
                help.AddComponentParameter(sequence + 10, "Variant", Variant.Outlined);
                help.AddComponentParameter(sequence + 11, "ShrinkLabel", true);
                help.AddComponentParameter(sequence + 12, "Margin", Margin.Dense);
                help.AddComponentParameter(sequence + 13, "HideSpinButtons", true);
                help.AddComponentParameter(sequence + 14, "Label", Loc[labelKey].Value);
                help.AddComponentParameter(sequence + 15, "Value", comp.TempDiffCold);
                help.AddComponentParameter(sequence + 16, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                {
                    // Recorded before the assignment, so comp.TempDiffCold still holds the old
                    // value. The display pair is F1 in the current culture, and the data pair
                    // keeps full precision in invariant culture. Flushing waits for blur.
                    RecordField(Loc[labelKey].Value, comp.TempDiffCold.ToString("F1"), v.ToString("F1"), comp.Uid, "VP_COMP", "tdif_cold",
                        comp.TempDiffCold.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                    comp.TempDiffCold = v;
                    Changed();
                }));
                help.AddComponentParameter(sequence + 17, "Format", "F1");
                help.AddComponentParameter(sequence + 18, "Error", Validation.IsInvalid(comp.TempDiffCold, BuildingLimits.HpTdifCold));
                help.AddComponentParameter(sequence + 19, "ErrorText", Validation.GetErrorText(comp.TempDiffCold, BuildingLimits.HpTdifCold));
                help.AddComponentParameter(sequence + 20, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                {
                    // Blur corrects the value against BuildingLimits.HpTdifCold, records the old
                    // value against the corrected one, then writes and flushes, even when the
                    // correction left the value unchanged.
                    var corrected = Validation.Correct(comp.TempDiffCold, BuildingLimits.HpTdifCold);
                    RecordField(Loc[labelKey].Value, comp.TempDiffCold.ToString("F1"), corrected.ToString("F1"), comp.Uid, "VP_COMP", "tdif_cold",
                        comp.TempDiffCold.ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                    comp.TempDiffCold = corrected;
                    FlushEdit();
                    Changed();
                }));
                help.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
