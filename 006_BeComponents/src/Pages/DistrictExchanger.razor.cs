/*
 * Renders the district heating exchanger editing page as a hand-built render tree: a toolbar with
 * undo and redo, then one card that either offers to add an exchanger or shows its fields. Each
 * edit goes through RecordField or RecordNumber before the value is written to the wrapper, so the
 * old value is still readable when it is recorded. Numeric fields store raw input on change, then
 * apply the validation correction on blur and flush the edit. Adding or removing the exchanger
 * records a structural step, changes the model and rebuilds it. The shared ownership object ties
 * the page id to the D_H_EXCH element type and its parent reference.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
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

[Route("/fjernvarmeveksler")]
public class DistrictExchanger : BePageBase
{
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    /// <summary>
    /// The null! initialisers only silence nullable warnings; the injected services are assigned by
    /// dependency injection before the first render.
    /// </summary>
    [Inject] private BuildingValidationService Validation { get; set; } = null!;
    [Inject] private IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = null!;

    /// <summary>
    /// This id is also passed to every FieldHelp wrapper and matches the pageId given to the
    /// ownership object, so help lookups and ownership refer to the same page.
    /// </summary>
    protected override string PageId => "DistrictExchanger";
    /// <summary>
    /// Every instance of the page returns the same static ownership object rather than building a
    /// new one.
    /// </summary>
    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Sequence numbers inside each nested RenderFragment lambda start again at 0 because each
    /// fragment has its own sequence scope; within one scope they must stay constant between
    /// renders so the diff can match elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Loc["NAV_DH_EXCH"].Value)));
        builder.CloseComponent();

        // The toolbar is rendered into the layout's page-toolbar section, so the undo and redo
        // buttons appear outside this page's own markup.
        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionName", "page-toolbar");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // With no model loaded, the title and toolbar are still rendered but the page shows only
        // an info alert linking to the root path, and the early return skips the card.
        if (State.Model == null)
        {
            builder.OpenComponent<MudAlert>(6);
            builder.AddComponentParameter(7, "Severity", Severity.Info);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(0, Loc["MSG_NO_MODEL_PREFIX"].Value);
                alert.AddContent(1, " ");
                alert.OpenComponent<MudLink>(2);
                alert.AddComponentParameter(3, "Href", "./");
                alert.AddAttribute(4, "ChildContent", (RenderFragment)(link => link.AddContent(0, Loc["MSG_NO_MODEL_LINK"].Value)));
                alert.CloseComponent();
                alert.AddContent(5, " ");
                alert.AddContent(6, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.h5);
        builder.AddComponentParameter(11, "Class", "mb-4");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, State.Model.Name)));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(13);
        builder.AddComponentParameter(14, "Spacing", 3);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddComponentParameter(2, "md", 8);
            grid.AddComponentParameter(3, "lg", 6);
            grid.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(0);
                item.AddComponentParameter(1, "Outlined", true);
                item.AddComponentParameter(2, "Class", "pa-4");
                item.AddAttribute(3, "ChildContent", (RenderFragment)RenderCard);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// When a stack is empty its top entry is null, so each tooltip falls back to fixed text and
    /// the matching button is disabled through CanUndo or CanRedo.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        var undoTop = _undoStack.UndoTop;
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", undoTop != null
            ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})"
            : "Intet at fortryde");
        builder.AddAttribute(2, "ChildContent", HistoryButton(UndoIcon, !_undoStack.CanUndo, Undo));
        builder.CloseComponent();

        var redoTop = _undoStack.RedoTop;
        builder.OpenComponent<MudTooltip>(3);
        builder.AddComponentParameter(4, "Text", redoTop != null
            ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})"
            : "Intet at gentage");
        builder.AddAttribute(5, "ChildContent", HistoryButton(RedoIcon, !_undoStack.CanRedo, Redo));
        builder.CloseComponent();
    }

    /// <summary>
    /// Passing this as the receiver of the callback makes Blazor re-render this page after the undo
    /// or redo task completes, which refreshes field values and tooltips.
    /// </summary>
    private RenderFragment HistoryButton(string icon, bool disabled, Func<Task> onClick) => builder =>
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Color", Color.Inherit);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
    };

    /// <summary>
    /// Only rendered after BuildRenderTree has checked State.Model for null, which is why the
    /// null-forgiving operator below is used without its own check.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, Loc["NAV_DH_EXCH"].Value)));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(5);
        builder.CloseComponent();
        // The header row shows an add button when there is no exchanger and a delete icon when
        // there is one, so at most one exchanger is handled.
        if (State.Model!.DistrictExchanger == null)
        {
            builder.OpenComponent<MudButton>(6);
            builder.AddComponentParameter(7, "Color", Color.Primary);
            builder.AddComponentParameter(8, "StartIcon", AddIcon);
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddDistrictExchanger));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(button => button.AddContent(0, Loc["BTN_ADD_DH_EXCH"].Value)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudIconButton>(11);
            builder.AddComponentParameter(12, "Icon", DeleteIcon);
            builder.AddComponentParameter(13, "Color", Color.Error);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveDistrictExchanger));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Every field closure below captures this dx, so each handler edits the wrapper that was
        // current when the card was rendered.
        var dx = State.Model.DistrictExchanger;
        if (dx == null)
        {
            builder.OpenComponent<MudAlert>(15);
            builder.AddComponentParameter(16, "Severity", Severity.Info);
            builder.AddComponentParameter(17, "Dense", true);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, Loc["MSG_NO_DH_EXCH"].Value)));
            builder.CloseComponent();
            return;
        }

        // The name is recorded under the id column with the same text as both display and raw
        // value, and recording comes before the assignment so dx.Name still holds the old value.
        builder.AddContent(19, Help("FIELD_NAME", field =>
        {
            field.OpenComponent<MudTextField<string>>(0);
            field.AddComponentParameter(1, "Variant", Variant.Outlined);
            field.AddComponentParameter(2, "ShrinkLabel", true);
            field.AddComponentParameter(3, "Margin", Margin.Dense);
            field.AddComponentParameter(4, "Label", Loc["FIELD_NAME"].Value);
            field.AddComponentParameter(5, "Value", dx.Name);
            field.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                RecordField(Loc["FIELD_NAME"].Value, dx.Name, v, dx.Uid, "D_H_EXCH", "id", dx.Name, v);
                dx.Name = v;
                FlushEdit();
                Changed();
            }));
            field.AddComponentParameter(7, "Class", "mb-3");
            field.CloseComponent();
        }));

        builder.OpenComponent<MudGrid>(20);
        builder.AddComponentParameter(21, "Spacing", 2);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(grid =>
        {
            // Item widths of 6 place two fields side by side on the twelve-column grid, while
            // width 12 gives a row to itself.
            grid.AddContent(0, Item(6, Help("FIELD_SUP_NOM_EFF", NumericField(dx, "FIELD_SUP_NOM_EFF", "nom_eff", "F1",
                () => dx.NomEff, v => dx.NomEff = v,
                v => Validation.IsInvalid(v, BuildingLimits.SupNomEff),
                v => Validation.GetErrorText(v, BuildingLimits.SupNomEff),
                v => Validation.Correct(v, BuildingLimits.SupNomEff)))));

            grid.AddContent(1, Item(6, Help("FIELD_SUP_HEAT_LOSS", NumericField(dx, "FIELD_SUP_HEAT_LOSS", "heat_loss", "F1",
                () => dx.HeatLoss, v => dx.HeatLoss = v,
                v => Validation.IsInvalid(v, BuildingLimits.SupHeatLoss),
                v => Validation.GetErrorText(v, BuildingLimits.SupHeatLoss),
                v => Validation.Correct(v, BuildingLimits.SupHeatLoss)))));

            // The checkbox writes the new value at once and flushes, with no blur step, since a
            // boolean needs no correction.
            grid.AddContent(2, Item(12, Help("FIELD_SUP_DHW", field =>
            {
                field.OpenComponent<MudCheckBox<bool>>(0);
                field.AddComponentParameter(1, "Label", Loc["FIELD_SUP_DHW"].Value);
                field.AddComponentParameter(2, "Value", dx.Dhw);
                field.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v =>
                {
                    // Booleans are recorded as the markers .T. and .F., used both as the display
                    // text and as the raw value.
                    RecordField(Loc["FIELD_SUP_DHW"].Value, dx.Dhw ? ".T." : ".F.", v ? ".T." : ".F.", dx.Uid, "D_H_EXCH", "dhw", dx.Dhw ? ".T." : ".F.", v ? ".T." : ".F.");
                    dx.Dhw = v;
                    FlushEdit();
                    Changed();
                }));
                field.CloseComponent();
            })));

            grid.AddContent(3, Item(6, Help("FIELD_SUP_MIN_TEMP", NumericField(dx, "FIELD_SUP_MIN_TEMP", "min_temp", "F1",
                () => dx.MinTemp, v => dx.MinTemp = v,
                v => Validation.IsInvalid(v, BuildingLimits.SupMinTemp),
                v => Validation.GetErrorText(v, BuildingLimits.SupMinTemp),
                v => Validation.Correct(v, BuildingLimits.SupMinTemp)))));

            // The b factor is the only field formatted with two decimals; the others use one.
            grid.AddContent(4, Item(6, Help("FIELD_SUP_B", NumericField(dx, "FIELD_SUP_B", "b_factor", "F2",
                () => dx.BFactor, v => dx.BFactor = v,
                v => Validation.IsInvalid(v, BuildingLimits.SupBFactor),
                v => Validation.GetErrorText(v, BuildingLimits.SupBFactor),
                v => Validation.Correct(v, BuildingLimits.SupBFactor)))));

            grid.AddContent(5, Item(12, Help("FIELD_SUP_AUTO_STB", NumericField(dx, "FIELD_SUP_AUTO_STB", "auto_stb", "F1",
                () => dx.AutoStb, v => dx.AutoStb = v,
                v => Validation.IsInvalid(v, BuildingLimits.SupAutoStb),
                v => Validation.GetErrorText(v, BuildingLimits.SupAutoStb),
                v => Validation.Correct(v, BuildingLimits.SupAutoStb)))));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a fragment in a grid item; xs is the number of grid columns the item spans.
    /// </summary>
    private static RenderFragment Item(int xs, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Every field is wrapped so FieldHelp can attach help content keyed by the page id and field
    /// id.
    /// </summary>
    private RenderFragment Help(string fieldId, RenderFragment content) => builder =>
    {
        builder.OpenComponent<FieldHelp>(0);
        builder.AddComponentParameter(1, "PageId", PageId);
        builder.AddComponentParameter(2, "FieldId", fieldId);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// get and set let one builder serve every numeric property. Error and ErrorText are worked out
    /// from get() at render time, so a bad value shows its error after the re-render that Changed
    /// triggers.
    /// </summary>
    private RenderFragment NumericField(DistrictExchangerWrapper dx, string fieldId, string column, string format,
        Func<double> get, Action<double> set,
        Func<double, bool> isInvalid, Func<double, string> errorText, Func<double, double> correct) => builder =>
    {
        builder.OpenComponent<BeNumericField<double>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "ShrinkLabel", true);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        builder.AddComponentParameter(5, "Label", Loc[fieldId].Value);
        builder.AddComponentParameter(6, "Value", get());
        // While typing, the raw value is recorded and stored but not flushed; correction and
        // flushing wait for blur.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
        {
            RecordNumber(dx, fieldId, column, format, get(), v);
            set(v);
            Changed();
        }));
        builder.AddComponentParameter(8, "Format", format);
        builder.AddComponentParameter(9, "Error", isInvalid(get()));
        builder.AddComponentParameter(10, "ErrorText", errorText(get()));
        // On blur the current value goes through the correct delegate, and the corrected value is
        // recorded, stored and flushed. RecordNumber runs before set, so get() still returns the
        // value before correction.
        builder.AddComponentParameter(11, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
        {
            double corrected = correct(get());
            RecordNumber(dx, fieldId, column, format, get(), corrected);
            set(corrected);
            FlushEdit();
            Changed();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Display text uses the field's format in the current culture and raw text uses the invariant
    /// culture. For 12.345 with F1 in a culture that uses a comma as decimal separator, the display
    /// pair shows 12,3 while the raw value is 12.345.
    /// </summary>
    private void RecordNumber(DistrictExchangerWrapper dx, string fieldId, string column, string format, double oldValue, double newValue) =>
        RecordField(Loc[fieldId].Value, oldValue.ToString(format), newValue.ToString(format), dx.Uid, "D_H_EXCH", column,
            oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Used after every edit to re-render, so validation state and toolbar tooltips reflect the new
    /// value.
    /// </summary>
    private void Changed() => StateHasChanged();

    /// <summary>
    /// RecordStructural runs before the model is changed, and RebuildModel runs after it, so the
    /// card re-renders from the rebuilt model.
    /// </summary>
    private void AddDistrictExchanger()
    {
        RecordStructural("BTN_ADD_DH_EXCH");
        State.Model!.AddDistrictExchanger();
        RebuildModel();
    }

    /// <summary>
    /// Same order as adding: record first, then remove from the model, then rebuild.
    /// </summary>
    private void RemoveDistrictExchanger()
    {
        RecordStructural("BTN_DELETE_DH_EXCH");
        State.Model!.RemoveDistrictExchanger();
        RebuildModel();
    }

    /// <summary>
    /// The page owns the D_H_EXCH key and shares only the has_d_h_exch ref of HEATING_SYSTEMS, which
    /// adding or removing the exchanger touches alongside the owned record.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        pageId: "DistrictExchanger",
        elementTypes: new[] { "D_H_EXCH" },
        parentRefs: new[] { ("HEATING_SYSTEMS", "has_d_h_exch") });
}
