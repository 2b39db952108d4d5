/*
 * Renders an editing page for a building model's optional electric and gas water heaters, and puts
 * undo/redo buttons into the shared "page-toolbar" section. BuildRenderTree stops at an info alert
 * when no model is loaded. Otherwise it lays out two cards, and each card shows either an add
 * button with a notice or the heater's editable name, a delete button and its numeric fields.
 * Every edit first records its old and new values through the inherited RecordField or
 * RecordStructural, then changes the model, then re-renders. Adding or removing a heater calls
 * RebuildModel, while name edits and blur-time corrections call FlushEdit.
 */
using System.Globalization;
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Vandvarmere: ejer både HEATER_EL- og HEATER_GAS-sektionerne og
/// giver besked til DHW_SYSTEM via has_heater.
/// </summary>
[Route("/vandvarmere")]
public class WaterHeaters : BePageBase
{
    /// <summary>
    /// A single shared ownership description for all instances of the page. It lists the two heater
    /// sections this page owns and the has_el_heater/has_gas_heater refs of BUILDING that they hang on.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic =
        new SimplePageOwnership(
            "WaterHeaters",
            ["HEATER_EL", "HEATER_GAS"],
            [("BUILDING", "has_el_heater"), ("BUILDING", "has_gas_heater")],
            null);

    /// <summary>
    /// Inline SVG markup, passed as-is as the Icon or StartIcon of the toolbar and card buttons
    /// below.
    /// </summary>
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.670,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// The same "WaterHeaters" string also appears as the ownership name and as the PageId of every
    /// FieldHelp, so renaming the page means changing all of them.
    /// </summary>
    protected override string PageId => "WaterHeaters";
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Used only through IsInvalid, GetErrorText and Correct, each called with the BuildingLimits
    /// entry that belongs to one field.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Loc["NAV_WATER_HEATERS"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n\r\n");

        // The toolbar is emitted before the model null check, so undo and redo stay reachable even
        // when no model is loaded.
        builder.OpenComponent<SectionContent>(4);
        builder.AddComponentParameter(5, "SectionName", "page-toolbar");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // Returning early here lets the toolbar callbacks and card renderers below dereference
        // State.Model with the null-forgiving operator.
        if (State.Model == null)
        {
            builder.OpenComponent<MudAlert>(26);
            builder.AddComponentParameter(27, "Severity", Severity.Info);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(29, Loc["MSG_NO_MODEL_PREFIX"].Value);
                alert.AddMarkupContent(30, "\r\n        ");
                alert.OpenComponent<MudLink>(31);
                alert.AddComponentParameter(32, "Href", "./");
                alert.AddAttribute(33, "ChildContent", (RenderFragment)(link => link.AddContent(34, Loc["MSG_NO_MODEL_LINK"].Value)));
                alert.CloseComponent();
                alert.AddMarkupContent(35, "\r\n        ");
                alert.AddContent(36, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(37);
        builder.AddComponentParameter(38, "Typo", Typo.h5);
        builder.AddComponentParameter(39, "Class", "mb-4");
        // Heading with the building model's name; the captured State.Model is read when the
        // fragment runs, not when it is built.
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, State.Model!.Name)));
        builder.CloseComponent();
        builder.AddMarkupContent(42, "\r\n\r\n");

        builder.OpenComponent<MudGrid>(43);
        builder.AddComponentParameter(44, "Spacing", 3);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(grid =>
        {
            // RenderCard uses seq through seq+7, so the two cards take 46–53 and 136–143, and each
            // card's own content numbers start just past that, at 54 and 144.
            RenderCard(grid, 46, RenderHeaterElCard);
            grid.AddMarkupContent(135, "\r\n\r\n    ");
            RenderCard(grid, 136, RenderHeaterGasCard);
        }));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder toolbar)
    {
        // The top entries are read once per render. The tooltip names the step that the next click
        // would undo, or shows a fallback text when the stack is empty, and CanUndo disables the
        // button in that case.
        var undoTop = _undoStack.UndoTop;
        toolbar.OpenComponent<MudTooltip>(7);
        toolbar.AddComponentParameter(8, "Text",
            undoTop != null ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})" : "Intet at fortryde");
        toolbar.AddAttribute(9, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(10);
            tip.AddComponentParameter(11, "Icon", UndoIcon);
            tip.AddComponentParameter(12, "Color", Color.Inherit);
            tip.AddComponentParameter(13, "Size", Size.Small);
            tip.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
            tip.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
            tip.CloseComponent();
        }));
        toolbar.CloseComponent();
        toolbar.AddMarkupContent(16, "\r\n    ");

        // Mirrors the undo button; the tooltip shows only the value that redo would restore.
        var redoTop = _undoStack.RedoTop;
        toolbar.OpenComponent<MudTooltip>(17);
        toolbar.AddComponentParameter(18, "Text",
            redoTop != null ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})" : "Intet at gentage");
        toolbar.AddAttribute(19, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(20);
            tip.AddComponentParameter(21, "Icon", RedoIcon);
            tip.AddComponentParameter(22, "Color", Color.Inherit);
            tip.AddComponentParameter(23, "Size", Size.Small);
            tip.AddComponentParameter(24, "Disabled", !_undoStack.CanRedo);
            tip.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
            tip.CloseComponent();
        }));
        toolbar.CloseComponent();
    }

    /// <summary>
    /// Wraps a card body in a grid item that spans the full width on extra-small screens (xs 12)
    /// and half the width from medium up (md 6), so the two cards sit side by side on wider
    /// screens. The caller reserves seq through seq+7.
    /// </summary>
    private static void RenderCard(RenderTreeBuilder grid, int seq, RenderFragment content)
    {
        grid.OpenComponent<MudItem>(seq);
        grid.AddComponentParameter(seq + 1, "xs", 12);
        grid.AddComponentParameter(seq + 2, "md", 6);
        grid.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(seq + 4);
            item.AddComponentParameter(seq + 5, "Outlined", true);
            item.AddComponentParameter(seq + 6, "Class", "pa-4 h-100");
            item.AddAttribute(seq + 7, "ChildContent", content);
            item.CloseComponent();
        }));
        grid.CloseComponent();
    }

    /// <summary>
    /// Header row first, then either the three numeric fields or an info alert, depending on
    /// whether the model has an electric heater.
    /// </summary>
    private void RenderHeaterElCard(RenderTreeBuilder card)
    {
        card.OpenElement(54, "div");
        card.AddAttribute(55, "class", "d-flex align-center mb-4");
        // With a heater the header is its editable name; without one it is a plain localized
        // section heading.
        if (State.Model!.HeaterEl != null)
        {
            card.OpenComponent<FieldHelp>(56);
            card.AddComponentParameter(57, "PageId", "WaterHeaters");
            card.AddComponentParameter(58, "FieldId", "FIELD_NAME");
            card.AddAttribute(59, "ChildContent", (RenderFragment)(help =>
            {
                help.OpenComponent<EditableLabel>(60);
                help.AddComponentParameter(61, "Label", Loc["FIELD_NAME"].Value);
                help.AddComponentParameter(62, "Value", State.Model!.HeaterEl!.Name);
                help.AddComponentParameter(63, "Placeholder", Loc["SECTION_HEATER_EL"].Value);
                help.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    // The heater is looked up again when the event fires rather than captured at
                    // render time, so the edit goes to whichever heater the model holds at that
                    // point.
                    var heater = State.Model!.HeaterEl!;
                    // Recording happens before the assignment so that heater.Name still holds the
                    // old value; the name serves as both the display and raw value under key "id",
                    // with the object's Uid.
                    RecordField(Loc["FIELD_NAME"].Value, heater.Name, v, heater.Uid, "HEATER_EL", "id", heater.Name, v);
                    heater.Name = v;
                    FlushEdit();
                    Changed();
                }));
                help.CloseComponent();
            }));
            card.CloseComponent();
        }
        else
        {
            card.OpenComponent<MudText>(65);
            card.AddComponentParameter(66, "Typo", Typo.h6);
            card.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddContent(68, Loc["SECTION_HEATER_EL"].Value)));
            card.CloseComponent();
        }
        // The spacer pushes the add or delete button to the right end of the header row.
        card.OpenComponent<MudSpacer>(69);
        card.CloseComponent();
        // Only one of these is shown. Add creates the heater and delete removes it; both go
        // through RebuildModel.
        if (State.Model.HeaterEl == null)
        {
            card.OpenComponent<MudButton>(70);
            card.AddComponentParameter(71, "Color", Color.Primary);
            card.AddComponentParameter(72, "StartIcon", AddIcon);
            card.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddHeaterEl));
            card.AddAttribute(74, "ChildContent", (RenderFragment)(button => button.AddContent(75, Loc["BTN_ADD_HEATER_EL"].Value)));
            card.CloseComponent();
        }
        else
        {
            card.OpenComponent<MudIconButton>(76);
            card.AddComponentParameter(77, "Icon", DeleteIcon);
            card.AddComponentParameter(78, "Color", Color.Error);
            card.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHeaterEl));
            card.CloseComponent();
        }
        card.CloseElement();

        if (State.Model.HeaterEl != null)
        {
            // Each RenderNumberField call uses seq through seq+16, which is why the starts are 17
            // apart: 80–96, 97–113 and 114–130.
            var el = State.Model.HeaterEl;
            RenderNumberField(card, 80, el, "HEATER_EL", "dhw_frac", "FIELD_WHT_SHARE",
                () => el.DhwFrac, v => el.DhwFrac = v, "F2",
                v => Validation.IsInvalid(v, BuildingLimits.DhwFrac),
                v => Validation.GetErrorText(v, BuildingLimits.DhwFrac),
                v => Validation.Correct(v, BuildingLimits.DhwFrac));
            RenderNumberField(card, 97, el, "HEATER_EL", "heat_loss", "FIELD_WHT_LOSS",
                () => el.HeatLoss, v => el.HeatLoss = v, "F1",
                v => Validation.IsInvalid(v, BuildingLimits.WhtHeatLoss),
                v => Validation.GetErrorText(v, BuildingLimits.WhtHeatLoss),
                v => Validation.Correct(v, BuildingLimits.WhtHeatLoss));
            // The last field is rendered without the bottom margin class.
            RenderNumberField(card, 114, el, "HEATER_EL", "b", "FIELD_WHT_B",
                () => el.B, v => el.B = v, "F2",
                v => Validation.IsInvalid(v, BuildingLimits.WhtBFactor),
                v => Validation.GetErrorText(v, BuildingLimits.WhtBFactor),
                v => Validation.Correct(v, BuildingLimits.WhtBFactor),
                spaced: false);
        }
        else
        {
            // This alert's sequence numbers only render when the field block above does not, so
            // the two branches never appear together.
            card.OpenComponent<MudAlert>(130);
            card.AddComponentParameter(131, "Severity", Severity.Info);
            card.AddComponentParameter(132, "Dense", true);
            card.AddAttribute(133, "ChildContent", (RenderFragment)(alert => alert.AddContent(134, Loc["MSG_NO_HEATER_EL"].Value)));
            card.CloseComponent();
        }
    }

    /// <summary>
    /// Same layout as the electric card with two more fields, efficiency and pilot flame. Its
    /// sequence numbers run from 144: fields start at 170, 187, 204, 221 and 238, and each takes 17
    /// numbers.
    /// </summary>
    private void RenderHeaterGasCard(RenderTreeBuilder card)
    {
        card.OpenElement(144, "div");
        card.AddAttribute(145, "class", "d-flex align-center mb-4");
        if (State.Model!.HeaterGas != null)
        {
            card.OpenComponent<FieldHelp>(146);
            card.AddComponentParameter(147, "PageId", "WaterHeaters");
            card.AddComponentParameter(148, "FieldId", "FIELD_NAME");
            card.AddAttribute(149, "ChildContent", (RenderFragment)(help =>
            {
                help.OpenComponent<EditableLabel>(150);
                help.AddComponentParameter(151, "Label", Loc["FIELD_NAME"].Value);
                help.AddComponentParameter(152, "Value", State.Model!.HeaterGas!.Name);
                help.AddComponentParameter(153, "Placeholder", Loc["SECTION_HEATER_GAS"].Value);
                help.AddComponentParameter(154, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    // Read from the model at event time, then recorded before the assignment, as
                    // for the electric heater.
                    var heater = State.Model!.HeaterGas!;
                    RecordField(Loc["FIELD_NAME"].Value, heater.Name, v, heater.Uid, "HEATER_GAS", "id", heater.Name, v);
                    heater.Name = v;
                    FlushEdit();
                    Changed();
                }));
                help.CloseComponent();
            }));
            card.CloseComponent();
        }
        else
        {
            card.OpenComponent<MudText>(155);
            card.AddComponentParameter(156, "Typo", Typo.h6);
            card.AddAttribute(157, "ChildContent", (RenderFragment)(text => text.AddContent(158, Loc["SECTION_HEATER_GAS"].Value)));
            card.CloseComponent();
        }
        card.OpenComponent<MudSpacer>(159);
        card.CloseComponent();
        if (State.Model.HeaterGas == null)
        {
            card.OpenComponent<MudButton>(160);
            card.AddComponentParameter(161, "Color", Color.Primary);
            card.AddComponentParameter(162, "StartIcon", AddIcon);
            card.AddComponentParameter(163, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddHeaterGas));
            card.AddAttribute(164, "ChildContent", (RenderFragment)(button => button.AddContent(165, Loc["BTN_ADD_HEATER_GAS"].Value)));
            card.CloseComponent();
        }
        else
        {
            card.OpenComponent<MudIconButton>(166);
            card.AddComponentParameter(167, "Icon", DeleteIcon);
            card.AddComponentParameter(168, "Color", Color.Error);
            card.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHeaterGas));
            card.CloseComponent();
        }
        card.CloseElement();

        if (State.Model.HeaterGas != null)
        {
            var gas = State.Model.HeaterGas;
            RenderNumberField(card, 170, gas, "HEATER_GAS", "dhw_frac", "FIELD_WHT_SHARE",
                () => gas.DhwFrac, v => gas.DhwFrac = v, "F2",
                v => Validation.IsInvalid(v, BuildingLimits.DhwFrac),
                v => Validation.GetErrorText(v, BuildingLimits.DhwFrac),
                v => Validation.Correct(v, BuildingLimits.DhwFrac));
            RenderNumberField(card, 187, gas, "HEATER_GAS", "heat_loss", "FIELD_WHT_LOSS",
                () => gas.HeatLoss, v => gas.HeatLoss = v, "F1",
                v => Validation.IsInvalid(v, BuildingLimits.WhtHeatLoss),
                v => Validation.GetErrorText(v, BuildingLimits.WhtHeatLoss),
                v => Validation.Correct(v, BuildingLimits.WhtHeatLoss));
            // Efficiency is stored under the model key "ny" and pilot flame under "pilot_flame";
            // these keys go into the undo record, not the labels.
            RenderNumberField(card, 204, gas, "HEATER_GAS", "ny", "FIELD_WHT_EFF",
                () => gas.Efficiency, v => gas.Efficiency = v, "F2",
                v => Validation.IsInvalid(v, BuildingLimits.WhtEfficiency),
                v => Validation.GetErrorText(v, BuildingLimits.WhtEfficiency),
                v => Validation.Correct(v, BuildingLimits.WhtEfficiency));
            // Shown with format "F0", so the displayed value and the recorded display strings
            // carry no decimals.
            RenderNumberField(card, 221, gas, "HEATER_GAS", "pilot_flame", "FIELD_WHT_PILOT",
                () => gas.Pilot, v => gas.Pilot = v, "F0",
                v => Validation.IsInvalid(v, BuildingLimits.WhtPilot),
                v => Validation.GetErrorText(v, BuildingLimits.WhtPilot),
                v => Validation.Correct(v, BuildingLimits.WhtPilot));
            RenderNumberField(card, 238, gas, "HEATER_GAS", "b", "FIELD_WHT_B",
                () => gas.B, v => gas.B = v, "F2",
                v => Validation.IsInvalid(v, BuildingLimits.WhtBFactor),
                v => Validation.GetErrorText(v, BuildingLimits.WhtBFactor),
                v => Validation.Correct(v, BuildingLimits.WhtBFactor),
                spaced: false);
        }
        else
        {
            card.OpenComponent<MudAlert>(254);
            card.AddComponentParameter(255, "Severity", Severity.Info);
            card.AddComponentParameter(256, "Dense", true);
            card.AddAttribute(257, "ChildContent", (RenderFragment)(alert => alert.AddContent(258, Loc["MSG_NO_HEATER_GAS"].Value)));
            card.CloseComponent();
        }
    }

    /// <summary>
    /// Renders one labelled numeric input inside a FieldHelp. The get and set delegates read and
    /// write the owner's property, format controls both the display and the recorded strings, and
    /// the three validation delegates drive error state and blur correction. The caller reserves
    /// seq through seq+16; seq+16 is used only when spaced is true.
    /// </summary>
    private void RenderNumberField(RenderTreeBuilder card, int seq, WrapperBase owner, string section, string key, string fieldId,
        Func<double> get, Action<double> set, string format,
        Func<double, bool> isInvalid, Func<double, string> errorText, Func<double, double> correct,
        bool spaced = true)
    {
        card.OpenComponent<FieldHelp>(seq);
        card.AddComponentParameter(seq + 1, "PageId", "WaterHeaters");
        card.AddComponentParameter(seq + 2, "FieldId", fieldId);
        card.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(help =>
        {
            help.OpenComponent<BeNumericField<double>>(seq + 4);
            help.AddComponentParameter(seq + 5, "Variant", Variant.Outlined);
            help.AddComponentParameter(seq + 6, "ShrinkLabel", true);
            help.AddComponentParameter(seq + 7, "Margin", Margin.Dense);
            help.AddComponentParameter(seq + 8, "HideSpinButtons", true);
            help.AddComponentParameter(seq + 9, "Label", Loc[fieldId].Value);
            // The value, error flag and error text are evaluated at render time, so they change
            // only when the page re-renders.
            help.AddComponentParameter(seq + 10, "Value", get());
            help.AddComponentParameter(seq + 11, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
            {
                // get() is called before set(v), so the recorded old value is the one before this
                // change. Unlike the blur handler, this path does not call FlushEdit.
                RecordNumber(fieldId, owner, section, key, get(), v, format);
                set(v);
                Changed();
            }));
            help.AddComponentParameter(seq + 12, "Format", format);
            // For example, if get() returns a value outside the field's BuildingLimits range,
            // IsInvalid marks the field and GetErrorText supplies the message for the same value.
            help.AddComponentParameter(seq + 13, "Error", isInvalid(get()));
            help.AddComponentParameter(seq + 14, "ErrorText", errorText(get()));
            help.AddComponentParameter(seq + 15, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
            {
                // On blur the current value goes through Correct, the change to the corrected
                // value is recorded, and then it is written and flushed. The record call is made
                // even when Correct returns the value unchanged.
                var corrected = correct(get());
                RecordNumber(fieldId, owner, section, key, get(), corrected, format);
                set(corrected);
                FlushEdit();
                Changed();
            }));
            if (spaced)
                help.AddComponentParameter(seq + 16, "Class", "mb-3");
            help.CloseComponent();
        }));
        card.CloseComponent();
    }

    /// <summary>
    /// Passes each value twice: formatted for display with the current culture, and in invariant
    /// culture for the stored raw value. For example, 0.5 with "F2" gives "0.50" (or "0,50" under a
    /// comma-decimal culture) for display and "0.5" as raw.
    /// </summary>
    private void RecordNumber(string fieldId, WrapperBase owner, string section, string key, double oldValue, double newValue, string format)
    {
        RecordField(Loc[fieldId].Value, oldValue.ToString(format), newValue.ToString(format), owner.Uid, section, key,
            oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Re-rendering refreshes the number fields' error state and the toolbar tooltips from the
    /// updated model and stacks.
    /// </summary>
    private void Changed()
    {
        StateHasChanged();
    }

    /// <summary>
    /// RecordStructural runs before the model changes, so the recorded step is taken from the state
    /// before the heater exists, and RebuildModel runs after.
    /// </summary>
    private void AddHeaterEl()
    {
        RecordStructural("BTN_ADD_HEATER_EL");
        State.Model!.AddHeaterEl();
        RebuildModel();
    }

    /// <summary>
    /// Same order for removal: record, remove from the model, then rebuild.
    /// </summary>
    private void RemoveHeaterEl()
    {
        RecordStructural("BTN_DELETE_HEATER_EL");
        State.Model!.RemoveHeaterEl();
        RebuildModel();
    }

    /// <summary>
    /// Gas counterpart of AddHeaterEl, in the same record, change, rebuild order.
    /// </summary>
    private void AddHeaterGas()
    {
        RecordStructural("BTN_ADD_HEATER_GAS");
        State.Model!.AddHeaterGas();
        RebuildModel();
    }

    /// <summary>
    /// Gas counterpart of RemoveHeaterEl; the delete button only appears while a gas heater exists.
    /// </summary>
    private void RemoveHeaterGas()
    {
        RecordStructural("BTN_DELETE_HEATER_GAS");
        State.Model!.RemoveHeaterGas();
        RebuildModel();
    }
}
