/*
 * Renders an editable MudBlazor card for one heat pump component, building the render tree in code
 * rather than in markup. BuildRenderTree draws the card and a header with Title, then hands the
 * body to BuildContent, which adds a name field and a MudGrid that BuildGrid fills. BuildGrid uses
 * AddNumberItem for each numeric property and AddSelectItem for the type selectors, and
 * AddFieldHelp wraps every field in a FieldHelp. Each edit writes straight into Component and then
 * raises OnChanged. Numeric fields are also checked against BuildingLimits and rewritten through
 * the validation service when they lose focus.
 */
using System;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Components;

/// <summary>
/// Card showing a heat pump component.
/// Used for both the heating (VP) and domestic hot water (TV) systems —
/// the DHW variant hides the warm-side type selector and the dimensioning indoor temperature.
/// </summary>
public class VpCompCard : ComponentBase
{
    /// <summary>
    /// Passed as PageId to every FieldHelp, next to each field's own id.
    /// </summary>
    private const string PageId = "HeatPump";

    /// <summary>
    /// Mutated in place by every value callback; it must be set before the first render, because
    /// BuildContent reads Component.Name and each number getter dereferences it without a null
    /// check.
    /// </summary>
    [Parameter] public FenbeVan.Model.VpCompWrapper Component { get; set; }

    /// <summary>True when used for domestic hot water (hides the warm-side type and dimensioning temperature).</summary>
    [Parameter] public bool IsDhw { get; set; }
    /// <summary>
    /// Invoked after each write and on each blur; the returned task is discarded, so the card never
    /// waits for the parent's handler.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public string Title { get; set; } = "";

    [Inject] private BeComponents.Services.ISettingsService Settings { get; set; }
    /// <summary>
    /// Supplies the IsInvalid, GetErrorText and Correct checks that each numeric field applies with
    /// its own BuildingLimits entry.
    /// </summary>
    [Inject] private BeComponents.Services.BuildingValidationService Validation { get; set; }
    /// <summary>
    /// Field ids double as localization keys for labels; option labels use their own keys.
    /// </summary>
    [Inject] private IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; }

    // References to the type selectors.
    private MudSelect<string> _hpTypeColdSelect;
    /// <summary>
    /// Both are assigned by the reference capture in AddSelectItem after the select renders; the
    /// warm one is never assigned while IsDhw is true, since its selector is not rendered.
    /// </summary>
    private MudSelect<string> _hpTypeWarmSelect;

    /// <summary>
    /// Sequence numbers are fixed constants per builder so the diff can match frames between
    /// renders; each RenderFragment lambda gets its own builder, which is why its numbering starts
    /// again at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Outlined", true);
        builder.AddComponentParameter(2, "Class", "pa-4 h-100");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardHeader>(0);
            cardBuilder.AddComponentParameter(1, "Class", "pa-0 mb-4");
            cardBuilder.AddAttribute(2, "CardHeaderContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudText>(0);
                headerBuilder.AddComponentParameter(1, "Typo", Typo.h6);
                headerBuilder.AddComponentParameter(2, "Color", Color.Primary);
                headerBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Title)));
                headerBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();

            // Continues from 3 because the header used 0 to 2 on the same cardBuilder.
            cardBuilder.OpenComponent<MudCardContent>(3);
            cardBuilder.AddComponentParameter(4, "Class", "pa-0");
            cardBuilder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The name field goes above the grid so it sits outside the grid's columns and spans the card.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        AddFieldHelp(builder, 0, "FIELD_HP_NAME", fieldBuilder =>
        {
            fieldBuilder.OpenComponent<MudTextField<string>>(0);
            fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
            fieldBuilder.AddComponentParameter(2, "ShrinkLabel", true);
            fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
            fieldBuilder.AddComponentParameter(4, "Label", Loc["FIELD_HP_NAME"].Value);
            fieldBuilder.AddComponentParameter(5, "Value", Component.Name);
            // Name has no limits, so unlike the numeric fields it is neither validated nor
            // corrected.
            fieldBuilder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                Component.Name = v;
                _ = OnChanged.InvokeAsync();
            }));
            fieldBuilder.AddComponentParameter(7, "Class", "mb-3");
            fieldBuilder.CloseComponent();
        });

        builder.OpenComponent<MudGrid>(1);
        builder.AddComponentParameter(2, "Spacing", 2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildGrid);
        builder.CloseComponent();
    }

    /// <summary>
    /// The numeric helpers take a getter, a setter and three limit checks so every field follows
    /// the same validate-and-correct flow. Widths are MudGrid columns out of 12, so two xs=6 items
    /// share a row and xs=12 fills one.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder)
    {
        // The format strings are standard .NET fixed-point specifiers, for example F2 turns 2.456
        // into 2.46 and F0 turns 3.6 into 4.
        AddNumberItem(builder, 0, 6, "FIELD_HP_NOM_EFF", "F1",
            () => Component.NomEff, v => Component.NomEff = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpNomEff),
            v => Validation.GetErrorText(v, BuildingLimits.HpNomEff),
            v => Validation.Correct(v, BuildingLimits.HpNomEff));

        AddNumberItem(builder, 1, 6, "FIELD_HP_NOM_COP", "F2",
            () => Component.NomCop, v => Component.NomCop = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpNomCop),
            v => Validation.GetErrorText(v, BuildingLimits.HpNomCop),
            v => Validation.Correct(v, BuildingLimits.HpNomCop));

        AddNumberItem(builder, 2, 12, "FIELD_HP_REL_COP50", "F2",
            () => Component.RelCop50, v => Component.RelCop50 = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpRelCop50),
            v => Validation.GetErrorText(v, BuildingLimits.HpRelCop50),
            v => Validation.Correct(v, BuildingLimits.HpRelCop50));

        AddNumberItem(builder, 3, 6, "FIELD_HP_TEMP_COLD", "F1",
            () => Component.TempCold, v => Component.TempCold = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpTempCold),
            v => Validation.GetErrorText(v, BuildingLimits.HpTempCold),
            v => Validation.Correct(v, BuildingLimits.HpTempCold));

        AddNumberItem(builder, 4, 6, "FIELD_HP_TEMP_WARM", "F1",
            () => Component.TempWarm, v => Component.TempWarm = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpTempWarm),
            v => Validation.GetErrorText(v, BuildingLimits.HpTempWarm),
            v => Validation.Correct(v, BuildingLimits.HpTempWarm));

        // In each pair the first string is the value stored in TypeCold and the second is the
        // localization key for its label; the array order sets the dropdown order.
        AddSelectItem(builder, 5, "FIELD_HP_TYPE_COLD",
            Component.TypeCold, v => Component.TypeCold = v,
            new[]
            {
                (".VP_J.", "OPT_COLD_GROUND"),
                (".VP_A.", "OPT_COLD_EXHAUST"),
                (".VP_U.", "OPT_COLD_OUTDOOR"),
            },
            reference => _hpTypeColdSelect = reference);

        // Sequences 6 and 13 stay reserved even when skipped, so toggling IsDhw never shifts the
        // sequence numbers of the other items.
        if (!IsDhw)
        {
            AddSelectItem(builder, 6, "FIELD_HP_TYPE_WARM",
                Component.TypeWarm, v => Component.TypeWarm = v,
                new[]
                {
                    (".VP_R.", "OPT_WARM_RADIATOR"),
                    (".VP_I.", "OPT_WARM_AIR"),
                    (".VP_V.", "OPT_WARM_FLOOR"),
                },
                reference => _hpTypeWarmSelect = reference);
        }

        AddNumberItem(builder, 7, 6, "FIELD_HP_EQUIP", "F0",
            () => Component.Equip, v => Component.Equip = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpEquip),
            v => Validation.GetErrorText(v, BuildingLimits.HpEquip),
            v => Validation.Correct(v, BuildingLimits.HpEquip));

        AddNumberItem(builder, 8, 6, "FIELD_HP_AUTO_STB", "F0",
            () => Component.AutoStb, v => Component.AutoStb = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpAutoStb),
            v => Validation.GetErrorText(v, BuildingLimits.HpAutoStb),
            v => Validation.Correct(v, BuildingLimits.HpAutoStb));

        // The section heading is built inline rather than through a helper, so it consumes
        // sequences 9 to 11 here, and the next item starts at 12.
        builder.OpenComponent<MudItem>(9);
        builder.AddComponentParameter(10, "xs", 12);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudText>(0);
            itemBuilder.AddComponentParameter(1, "Typo", Typo.subtitle2);
            itemBuilder.AddComponentParameter(2, "Class", "mt-2");
            itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.OpenElement(0, "b");
                textBuilder.AddContent(1, Loc["SECTION_HP_VENT"].Value);
                textBuilder.CloseElement();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // The fields after this point appear under the section heading above.
        AddNumberItem(builder, 12, 6, "FIELD_HP_NY_VGV", "F2",
            () => Component.NyVgv, v => Component.NyVgv = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpNyVgv),
            v => Validation.GetErrorText(v, BuildingLimits.HpNyVgv),
            v => Validation.Correct(v, BuildingLimits.HpNyVgv));

        if (!IsDhw)
        {
            AddNumberItem(builder, 13, 6, "FIELD_HP_DIM_TI", "F1",
                () => Component.DimTi, v => Component.DimTi = v,
                v => Validation.IsInvalid(v, BuildingLimits.HpDimTi),
                v => Validation.GetErrorText(v, BuildingLimits.HpDimTi),
                v => Validation.Correct(v, BuildingLimits.HpDimTi));
        }

        AddNumberItem(builder, 14, 12, "FIELD_HP_AIR_FLOW", "F4",
            () => Component.AirFlow, v => Component.AirFlow = v,
            v => Validation.IsInvalid(v, BuildingLimits.HpAirFlow),
            v => Validation.GetErrorText(v, BuildingLimits.HpAirFlow),
            v => Validation.Correct(v, BuildingLimits.HpAirFlow));
    }

    /// <summary>
    /// The region gives the FieldHelp its own sequence scope, so the caller only needs one unique
    /// number and the inner 0 to 3 cannot collide with the caller's frames.
    /// </summary>
    private static void AddFieldHelp(RenderTreeBuilder builder, int sequence, string fieldId, RenderFragment content)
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
    /// The value is read once per render and feeds Value, Error and ErrorText, so the error state
    /// always matches the displayed number. ValueChanged stores the edit and notifies. OnBlur then
    /// reads the current value again, writes back whatever correct returns, and notifies again,
    /// even when the result is unchanged.
    /// </summary>
    private void AddNumberItem(RenderTreeBuilder builder, int sequence, int xs, string fieldId, string format,
        Func<double> getValue, Action<double> setValue,
        Func<double, bool> isInvalid, Func<double, string> errorText, Func<double, double> correct)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder => AddFieldHelp(itemBuilder, 0, fieldId, fieldBuilder =>
        {
            // This snapshot belongs to the render that built it, so the callbacks must not rely on
            // it after a later edit.
            var value = getValue();
            fieldBuilder.OpenComponent<BeNumericField<double>>(0);
            fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
            fieldBuilder.AddComponentParameter(2, "ShrinkLabel", true);
            fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
            fieldBuilder.AddComponentParameter(4, "HideSpinButtons", true);
            fieldBuilder.AddComponentParameter(5, "Label", Loc[fieldId].Value);
            fieldBuilder.AddComponentParameter(6, "Value", value);
            fieldBuilder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
            {
                setValue(v);
                _ = OnChanged.InvokeAsync();
            }));
            fieldBuilder.AddComponentParameter(8, "Format", format);
            // Evaluated during rendering, so a bad value shows its error once a render runs after
            // the edit.
            fieldBuilder.AddComponentParameter(9, "Error", isInvalid(value));
            fieldBuilder.AddComponentParameter(10, "ErrorText", errorText(value));
            fieldBuilder.AddComponentParameter(11, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, e =>
            {
                // Calls getValue rather than reusing value, because a ValueChanged earlier in the
                // same focus session may have replaced the number since this fragment was built.
                setValue(correct(getValue()));
                _ = OnChanged.InvokeAsync();
            }));
            fieldBuilder.CloseComponent();
        })));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Receives the current value directly instead of a getter, because the select only needs it
    /// for display; later writes happen through setValue. Every select spans the full row.
    /// </summary>
    private void AddSelectItem(RenderTreeBuilder builder, int sequence, string fieldId, string value, Action<string> setValue,
        (string Value, string LabelKey)[] options, Action<MudSelect<string>> captureReference)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder => AddFieldHelp(itemBuilder, 0, fieldId, fieldBuilder =>
        {
            fieldBuilder.OpenComponent<MudSelect<string>>(0);
            fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
            fieldBuilder.AddComponentParameter(2, "Margin", Margin.Dense);
            fieldBuilder.AddComponentParameter(3, "Label", Loc[fieldId].Value);
            fieldBuilder.AddComponentParameter(4, "Value", value);
            fieldBuilder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                setValue(v);
                _ = OnChanged.InvokeAsync();
            }));
            fieldBuilder.AddComponentParameter(6, "Adornment", Adornment.End);
            fieldBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Every option reuses sequences 0 to 2 inside the loop, which Blazor allows; with
                // no key set, options are matched by their position in the array.
                foreach (var option in options)
                {
                    optionsBuilder.OpenComponent<MudSelectItem<string>>(0);
                    optionsBuilder.AddComponentParameter(1, "Value", option.Value);
                    optionsBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Loc[option.LabelKey].Value)));
                    optionsBuilder.CloseComponent();
                }
            }));
            // Blazor passes the reference as object, so it is cast before being handed to the
            // field-specific capture action.
            fieldBuilder.AddComponentReferenceCapture(8, reference => captureReference((MudSelect<string>)reference));
            fieldBuilder.CloseComponent();
        })));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
