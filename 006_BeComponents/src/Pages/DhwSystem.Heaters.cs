/*
 * Renders the pipe grid's editable columns and two cards, one for the electric water heater and
 * one for the gas water heater, on the DHW system page. Grid cells bind straight to each
 * DhwPipeWrapper row. The heater cards read State.Model.HeaterEl and HeaterGas on every render and
 * show either the heater's fields or an add button with an info alert. Heater numbers go through
 * HeaterNumberInput, and heater renames follow the same order: RecordField with the old and new
 * value, assign, then FlushEdit and Changed.
 */
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

public partial class DhwSystem : BePageBase
{
    /// <summary>
    /// Help key scope for the heater fields, passed by HeaterHelpField to FieldHelp; the grid
    /// headers use the inherited PageId instead.
    /// </summary>
    private const string HeaterPageId = "WaterHeaters";

    /// <summary>
    /// Raw SVG markup with a scale transform around the whole path, handed to MudButton as the add
    /// button's StartIcon.
    /// </summary>
    private const string PlusIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";

    // Pipe grid columns

    private RenderFragment<CellContext<DhwPipeWrapper>> PipeNameCell => context => builder =>
    {
        // Typing writes straight into context.Item.Name, and nothing here calls RecordField or
        // FlushEdit, unlike the heater fields.
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "Underline", false);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", context.Item.Name);
        builder.AddComponentParameter(5, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => context.Item.Name = value));
        builder.CloseComponent();
    };

    /// <summary>
    /// Header fragments ignore their context and pass ColumnHeader only a field id and localized
    /// text; the id and the localization key can differ, as FIELD_DHW_TUBE_LEN and
    /// TBL_HDR_DHW_TUBE_LEN show.
    /// </summary>
    private RenderFragment<HeaderContext<DhwPipeWrapper>> PipeNameHeader =>
        _ => ColumnHeader("FIELD_NAME", Loc["FIELD_NAME"]);

    private RenderFragment<HeaderContext<DhwPipeWrapper>> PipeLengthHeader =>
        _ => ColumnHeader("FIELD_DHW_TUBE_LEN", Loc["TBL_HDR_DHW_TUBE_LEN"]);

    /// <summary>
    /// The numeric pipe cells differ only in property and format: length shows one decimal, Psi
    /// three and BFactor two. Each setter lambda captures context.Item, so an edit writes back to
    /// its own row.
    /// </summary>
    private RenderFragment<CellContext<DhwPipeWrapper>> PipeLengthCell =>
        context => NumericCell(context.Item.Length, "F1", value => context.Item.Length = value);

    private RenderFragment<HeaderContext<DhwPipeWrapper>> PipePsiHeader =>
        _ => ColumnHeader("FIELD_DHW_TUBE_PSI", Loc["TBL_HDR_DHW_TUBE_PSI"]);

    private RenderFragment<CellContext<DhwPipeWrapper>> PipePsiCell =>
        context => NumericCell(context.Item.Psi, "F3", value => context.Item.Psi = value);

    private RenderFragment<HeaderContext<DhwPipeWrapper>> PipeBFactorHeader =>
        _ => ColumnHeader("FIELD_DHW_TUBE_B", Loc["TBL_HDR_DHW_TUBE_B"]);

    private RenderFragment<CellContext<DhwPipeWrapper>> PipeBFactorCell =>
        context => NumericCell(context.Item.BFactor, "F2", value => context.Item.BFactor = value);

    private RenderFragment ColumnHeader(string fieldId, string text) => builder =>
    {
        // Uses the inherited PageId rather than HeaterPageId, so grid headers and heater fields
        // look up help under different page ids.
        builder.OpenComponent<GridHeader>(0);
        builder.AddComponentParameter(1, "PageId", PageId);
        builder.AddComponentParameter(2, "FieldId", fieldId);
        builder.AddComponentParameter(3, "Text", text);
        builder.CloseComponent();
    };

    private RenderFragment NumericCell(double value, string format, Action<double> setValue) => builder =>
    {
        // The value is captured when the fragment renders; changes reach the row only through
        // setValue.
        builder.OpenComponent<BeNumericField<double>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "Underline", false);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        builder.AddComponentParameter(5, "Format", format);
        builder.AddComponentParameter(6, "Value", value);
        // The callback's receiver is this page, so after setValue runs the page re-renders and the
        // cell picks up the new value.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, setValue));
        builder.CloseComponent();
    };

    // Water heaters

    private void RenderHeaters(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pa-4");
        builder.OpenComponent<MudGrid>(2);
        builder.AddComponentParameter(3, "Spacing", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
        {
            // Each render method is converted to a RenderFragment and wrapped as a card; sequence
            // numbers 0 and 1 belong to this inner builder, not the outer one.
            grid.AddContent(0, HeaterItem(RenderHeaterEl));
            grid.AddContent(1, HeaterItem(RenderHeaterGas));
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private static RenderFragment HeaterItem(RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        // On MudBlazor's 12-column grid each card fills the row on small screens and takes half
        // from medium up, so the two cards sit side by side.
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 6);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(0);
            item.AddComponentParameter(1, "Outlined", true);
            // h-100 makes each card fill its item's height, so cards of unequal content line up.
            item.AddComponentParameter(2, "Class", "pa-4 h-100");
            item.AddAttribute(3, "ChildContent", content);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private void RenderHeaterEl(RenderTreeBuilder builder)
    {
        // Read once per render; null means no electric heater, and that choice drives every branch
        // below.
        var heater = State.Model.HeaterEl;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center mb-4");
        // Each branch gets its own sequence number (2 or 3, 5 or 6), so Blazor's diff treats
        // switching between label and title, or between add and remove, as a replacement rather
        // than reuse.
        if (heater != null)
        {
            builder.AddContent(2, HeaterHelpField("FIELD_NAME",
                NameLabel(heater.Name, "SECTION_HEATER_EL", RenameHeaterEl)));
        }
        else
        {
            builder.AddContent(3, SectionTitle("SECTION_HEATER_EL"));
        }
        // The spacer fills the flex row and pushes the add or remove button to the right edge.
        builder.OpenComponent<MudSpacer>(4);
        builder.CloseComponent();
        if (heater == null)
        {
            builder.AddContent(5, AddButton("BTN_ADD_HEATER_EL",
                EventCallback.Factory.Create<MouseEventArgs>(this, AddHeaterEl)));
        }
        else
        {
            builder.AddContent(6, RemoveButton(
                EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHeaterEl)));
        }
        builder.CloseElement();

        if (heater != null)
        {
            builder.AddContent(7, HeaterHelpField("FIELD_WHT_SHARE", HeaterElShareField(heater)));
            builder.AddContent(8, HeaterHelpField("FIELD_WHT_LOSS", HeaterElLossField(heater)));
            builder.AddContent(9, HeaterHelpField("FIELD_WHT_B", HeaterElBFactorField(heater)));
            // Returning here keeps the info alert for the empty case only.
            return;
        }

        builder.AddContent(10, NoHeaterAlert("MSG_NO_HEATER_EL"));
    }

    private void RenderHeaterGas(RenderTreeBuilder builder)
    {
        // Same layout as the electric card plus efficiency and pilot fields, so five fields
        // instead of three and sequence numbers up to 12.
        var heater = State.Model.HeaterGas;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center mb-4");
        if (heater != null)
        {
            builder.AddContent(2, HeaterHelpField("FIELD_NAME",
                NameLabel(heater.Name, "SECTION_HEATER_GAS", RenameHeaterGas)));
        }
        else
        {
            builder.AddContent(3, SectionTitle("SECTION_HEATER_GAS"));
        }
        builder.OpenComponent<MudSpacer>(4);
        builder.CloseComponent();
        if (heater == null)
        {
            builder.AddContent(5, AddButton("BTN_ADD_HEATER_GAS",
                EventCallback.Factory.Create<MouseEventArgs>(this, AddHeaterGas)));
        }
        else
        {
            builder.AddContent(6, RemoveButton(
                EventCallback.Factory.Create<MouseEventArgs>(this, RemoveHeaterGas)));
        }
        builder.CloseElement();

        if (heater != null)
        {
            builder.AddContent(7, HeaterHelpField("FIELD_WHT_SHARE", HeaterGasShareField(heater)));
            builder.AddContent(8, HeaterHelpField("FIELD_WHT_LOSS", HeaterGasLossField(heater)));
            builder.AddContent(9, HeaterHelpField("FIELD_WHT_EFF", HeaterGasEfficiencyField(heater)));
            builder.AddContent(10, HeaterHelpField("FIELD_WHT_PILOT", HeaterGasPilotField(heater)));
            builder.AddContent(11, HeaterHelpField("FIELD_WHT_B", HeaterGasBFactorField(heater)));
            return;
        }

        builder.AddContent(12, NoHeaterAlert("MSG_NO_HEATER_GAS"));
    }

    private void RenameHeaterEl(string value)
    {
        var heater = State.Model.HeaterEl;
        // RecordField runs before the assignment so it still sees the old name; the name pair is
        // passed twice, once in the display slots and once in the raw slots that numeric fields
        // fill with invariant strings. Only NameLabel calls this, and it is rendered only while
        // HeaterEl exists.
        RecordField(Loc["FIELD_NAME"], heater.Name, value, heater.Uid, "HEATER_EL", "id", heater.Name, value);
        heater.Name = value;
        // Same FlushEdit-then-Changed order as the blur path in HeaterNumberInput.
        FlushEdit();
        Changed();
    }

    private void RenameHeaterGas(string value)
    {
        var heater = State.Model.HeaterGas;
        // Mirrors RenameHeaterEl with the HEATER_GAS section; only wired up while HeaterGas
        // exists.
        RecordField(Loc["FIELD_NAME"], heater.Name, value, heater.Uid, "HEATER_GAS", "id", heater.Name, value);
        heater.Name = value;
        FlushEdit();
        Changed();
    }

    /// <summary>
    /// Both cards share HeaterPageId, so fields such as FIELD_WHT_B use one help entry for both
    /// heaters.
    /// </summary>
    private static RenderFragment HeaterHelpField(string fieldId, RenderFragment content) => builder =>
    {
        builder.OpenComponent<FieldHelp>(0);
        builder.AddComponentParameter(1, "PageId", HeaterPageId);
        builder.AddComponentParameter(2, "FieldId", fieldId);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    };

    private RenderFragment NameLabel(string name, string placeholderKey, Action<string> rename) => builder =>
    {
        builder.OpenComponent<EditableLabel>(0);
        // The (string) casts turn the localizer's result into the plain string these parameters
        // expect.
        builder.AddComponentParameter(1, "Label", (string)Loc["FIELD_NAME"]);
        builder.AddComponentParameter(2, "Value", name);
        // The section title key serves as placeholder, so an empty name shows the section title.
        builder.AddComponentParameter(3, "Placeholder", (string)Loc[placeholderKey]);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, rename));
        builder.CloseComponent();
    };

    private RenderFragment SectionTitle(string key) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)Loc[key])));
        builder.CloseComponent();
    };

    /// <summary>
    /// Used only while a heater is absent; the label comes from the given localization key.
    /// </summary>
    private RenderFragment AddButton(string key, EventCallback<MouseEventArgs> onClick) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "StartIcon", PlusIcon);
        builder.AddComponentParameter(3, "OnClick", onClick);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)Loc[key])));
        builder.CloseComponent();
    };

    private static RenderFragment RemoveButton(EventCallback<MouseEventArgs> onClick) => builder =>
    {
        builder.OpenComponent<MudIconButton>(0);
        // TrashIcon comes from outside this part of the class.
        builder.AddComponentParameter(1, "Icon", TrashIcon);
        builder.AddComponentParameter(2, "Color", Color.Error);
        builder.AddComponentParameter(3, "OnClick", onClick);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shown in place of the fields when the heater is missing.
    /// </summary>
    private RenderFragment NoHeaterAlert(string key) => builder =>
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)Loc[key])));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each builder fixes the section, model key, label field id, format, getter, setter and limit.
    /// Both heaters share dhw_frac, heat_loss and b with the same limits; only gas has ny and
    /// pilot_flame, and the pilot value shows no decimals.
    /// </summary>
    private RenderFragment HeaterElShareField(HeaterElWrapper h) =>
        HeaterNumberInput(h, "HEATER_EL", "dhw_frac", "FIELD_WHT_SHARE", "F2", () => h.DhwFrac, v => h.DhwFrac = v, BuildingLimits.DhwFrac);
    private RenderFragment HeaterElLossField(HeaterElWrapper h) =>
        HeaterNumberInput(h, "HEATER_EL", "heat_loss", "FIELD_WHT_LOSS", "F1", () => h.HeatLoss, v => h.HeatLoss = v, BuildingLimits.WhtHeatLoss);
    private RenderFragment HeaterElBFactorField(HeaterElWrapper h) =>
        HeaterNumberInput(h, "HEATER_EL", "b", "FIELD_WHT_B", "F2", () => h.B, v => h.B = v, BuildingLimits.WhtBFactor);
    private RenderFragment HeaterGasShareField(HeaterGasWrapper h) =>
        HeaterNumberInput(h, "HEATER_GAS", "dhw_frac", "FIELD_WHT_SHARE", "F2", () => h.DhwFrac, v => h.DhwFrac = v, BuildingLimits.DhwFrac);
    private RenderFragment HeaterGasLossField(HeaterGasWrapper h) =>
        HeaterNumberInput(h, "HEATER_GAS", "heat_loss", "FIELD_WHT_LOSS", "F1", () => h.HeatLoss, v => h.HeatLoss = v, BuildingLimits.WhtHeatLoss);
    private RenderFragment HeaterGasEfficiencyField(HeaterGasWrapper h) =>
        HeaterNumberInput(h, "HEATER_GAS", "ny", "FIELD_WHT_EFF", "F2", () => h.Efficiency, v => h.Efficiency = v, BuildingLimits.WhtEfficiency);
    private RenderFragment HeaterGasPilotField(HeaterGasWrapper h) =>
        HeaterNumberInput(h, "HEATER_GAS", "pilot_flame", "FIELD_WHT_PILOT", "F0", () => h.Pilot, v => h.Pilot = v, BuildingLimits.WhtPilot);
    private RenderFragment HeaterGasBFactorField(HeaterGasWrapper h) =>
        HeaterNumberInput(h, "HEATER_GAS", "b", "FIELD_WHT_B", "F2", () => h.B, v => h.B = v, BuildingLimits.WhtBFactor);

    /// <summary>
    /// Typing records and stores the raw value; leaving the field clamps it to the limit, records
    /// that and flushes the edit (the order private.DhwSystem.cs keeps for the gas heater).
    /// </summary>
    private RenderFragment HeaterNumberInput(WrapperBase heater, string section, string key, string fieldId, string format,
        Func<double> get, Action<double> set, BuildingLimits.FieldLimit limit) => builder =>
    {
        // get() is read before set, so RecordField gets the old value. The first pair uses the
        // field format in the current culture, the second pair full precision in invariant
        // culture: with F1, old 12.34 and new 15 give "12.3"/"15.0" and "12.34"/"15".
        void Store(double v)
        {
            RecordField(Loc[fieldId], get().ToString(format), v.ToString(format), heater.Uid, section, key,
                get().ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
            set(v);
        }
        builder.OpenComponent<BeNumericField<double>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "ShrinkLabel", true);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        builder.AddComponentParameter(5, "Label", (string)Loc[fieldId]);
        builder.AddComponentParameter(6, "Value", get());
        // Typing stores and notifies but does not call FlushEdit; that waits for blur.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v => { Store(v); Changed(); }));
        builder.AddComponentParameter(8, "Format", format);
        // Error and ErrorText come from the stored value at render time, so an out-of-range typed
        // value stays stored and flagged until blur replaces it.
        builder.AddComponentParameter(9, "Error", Validation.IsInvalid(get(), limit));
        builder.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(get(), limit));
        builder.AddComponentParameter(11, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
        {
            // Store runs on every blur, even when Validation.Correct returns the value unchanged,
            // so RecordField can get equal old and new values.
            Store(Validation.Correct(get(), limit));
            FlushEdit();
            Changed();
        }));
        builder.AddComponentParameter(12, "Class", "mb-3");
        builder.CloseComponent();
    };
}
