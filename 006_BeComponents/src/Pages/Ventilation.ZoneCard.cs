/*
 * Builds, in code rather than markup, the Blazor render fragment for one ventilation zone card on
 * the Ventilation page, bound to a single VentilationWrapper. Two local factories produce grid
 * cells: NumericItem for numeric fields checked against a BuildingLimits.FieldLimit, and CheckItem
 * for boolean flags. Every edit first calls RecordField with the old and new values, read before
 * the setter runs. It then writes the wrapper property and calls Changed, and commits from blur,
 * checkboxes and the name label also call FlushEdit. The card header holds an editable zone name
 * and a button that passes this zone to DeleteZone.
 */
using System;
using System.Globalization;
using BeComponents.Components;
using FenbeVan.Model;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BeComponents.Pages;

public partial class Ventilation : BePageBase
{
    /// <summary>
    /// Returns a fragment instead of rendering directly, so the caller can emit one card per zone;
    /// every lambda closes over vent, so each handler acts on the zone this card was built for.
    /// </summary>
    private RenderFragment ZoneCard(VentilationWrapper vent)
    {
        // Both icons are raw SVG markup strings handed to MudIcon and MudIconButton as their Icon
        // parameter.
        const string windIcon = "<g transform=\"scale(0.09375)\"><path d=\"M184,184a32,32,0,0,1-32,32c-13.7,0-26.95-8.93-31.5-21.22a8,8,0,0,1,15-5.56C137.74,195.27,145,200,152,200a16,16,0,0,0,0-32H40a8,8,0,0,1,0-16H152A32,32,0,0,1,184,184Zm-64-80a32,32,0,0,0,0-64c-13.7,0-26.95,8.93-31.5,21.22a8,8,0,0,0,15,5.56C105.74,60.73,113,56,120,56a16,16,0,0,1,0,32H24a8,8,0,0,0,0,16Zm88-32c-13.7,0-26.95,8.93-31.5,21.22a8,8,0,0,0,15,5.56C193.74,92.73,201,88,208,88a16,16,0,0,1,0,32H32a8,8,0,0,0,0,16H208a32,32,0,0,0,0-64Z\"/></g>";
        const string trashIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        // getValue and setValue let one factory serve any double property of the zone, and key is
        // the field identifier passed to RecordField. showLimit only decides whether FieldHelp
        // receives the limit; the validation below always uses it.
        RenderFragment NumericItem(string fieldId, string format, BuildingLimits.FieldLimit limit, bool showLimit, string key, Func<double> getValue, Action<double> setValue) => item =>
        {
            item.OpenComponent<MudItem>(0);
            // Breakpoints on MudBlazor's 12-column grid give one field per row on extra-small
            // screens, two from sm and three from md.
            item.AddComponentParameter(1, "xs", 12);
            item.AddComponentParameter(2, "sm", 6);
            item.AddComponentParameter(3, "md", 4);
            item.AddAttribute(4, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<FieldHelp>(0);
                cell.AddComponentParameter(1, "PageId", "Ventilation");
                cell.AddComponentParameter(2, "FieldId", fieldId);
                // The Limit parameter is added only when showLimit is set, but its sequence number
                // stays 3 either way, keeping Blazor's diffing stable.
                if (showLimit)
                    cell.AddComponentParameter(3, "Limit", (BuildingLimits.FieldLimit?)limit);
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    help.AddComponentParameter(1, "Variant", Variant.Outlined);
                    help.AddComponentParameter(2, "ShrinkLabel", true);
                    help.AddComponentParameter(3, "Margin", Margin.Dense);
                    help.AddComponentParameter(4, "HideSpinButtons", true);
                    help.AddComponentParameter(5, "Label", (string)Loc[fieldId]);
                    // getValue runs at render time, so the field shows the wrapper's current value
                    // on every re-render.
                    help.AddComponentParameter(6, "Value", getValue());
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // RecordField runs before setValue so getValue still returns the old
                        // value; logging after the write would record identical old and new
                        // values. Each value is recorded twice, once with the field's format for
                        // display and once in invariant culture for storage: 1.5 with "F2" gives
                        // "1.50" in the current culture's separator, and "1.5".
                        RecordField(Loc[fieldId], getValue().ToString(format), v.ToString(format), vent.Uid, "VENTILATION", key, getValue().ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        setValue(v);
                        // No FlushEdit here; the value is only flushed when the field loses focus.
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", format);
                    // Error state and text are computed from the value at render time, so they
                    // follow the re-render triggered by Changed.
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(getValue(), limit));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(getValue(), limit));
                    help.AddComponentParameter(11, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                    {
                        // On blur the value is replaced by whatever Validation.Correct returns for
                        // the limit, recorded as an edit from the current value and then flushed;
                        // this happens even when the corrected value equals the current one.
                        var corrected = Validation.Correct(getValue(), limit);
                        RecordField(Loc[fieldId], getValue().ToString(format), corrected.ToString(format), vent.Uid, "VENTILATION", key, getValue().ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        setValue(corrected);
                        FlushEdit();
                        Changed();
                    }));
                    help.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            item.CloseComponent();
        };

        // Boolean counterpart of NumericItem that neither records nor flushes by itself; the
        // caller's valueChanged delegate does all of that. value is captured when the fragment is
        // built.
        RenderFragment CheckItem(string fieldId, bool value, Action<bool> valueChanged) => item =>
        {
            item.OpenComponent<MudItem>(0);
            item.AddComponentParameter(1, "xs", 12);
            item.AddComponentParameter(2, "sm", 6);
            item.AddComponentParameter(3, "md", 4);
            // Flex centring aligns the checkbox vertically within its grid cell beside the taller
            // numeric fields.
            item.AddComponentParameter(4, "Class", "d-flex align-center");
            item.AddAttribute(5, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<FieldHelp>(0);
                cell.AddComponentParameter(1, "PageId", "Ventilation");
                cell.AddComponentParameter(2, "FieldId", fieldId);
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<MudCheckBox<bool>>(0);
                    help.AddComponentParameter(1, "Label", (string)Loc[fieldId]);
                    help.AddComponentParameter(2, "Value", value);
                    help.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
                    help.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            item.CloseComponent();
        };

        return builder =>
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Elevation", 2);
            // A flex basis of 360px with grow and shrink lets cards share a row in a flex
            // container while min-width keeps each at least 360px wide.
            builder.AddComponentParameter(2, "Style", "min-width: 360px; flex: 1 1 360px;");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderAvatar", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MudIcon>(0);
                    avatar.AddComponentParameter(1, "Icon", windIcon);
                    avatar.CloseComponent();
                }));
                card.AddAttribute(2, "CardHeaderContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<FieldHelp>(0);
                    content.AddComponentParameter(1, "PageId", "Ventilation");
                    content.AddComponentParameter(2, "FieldId", "FIELD_NAME");
                    content.AddAttribute(3, "ChildContent", (RenderFragment)(help =>
                    {
                        help.OpenComponent<EditableLabel>(0);
                        help.AddComponentParameter(1, "Label", (string)Loc["FIELD_NAME"]);
                        help.AddComponentParameter(2, "Value", vent.Name);
                        help.AddComponentParameter(3, "Placeholder", (string)Loc["SECTION_VENTILATION_ZONE"]);
                        help.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                        {
                            // Name edits are recorded under key "id" with the raw string as both
                            // the display and the stored value, then flushed at once.
                            RecordField(Loc["FIELD_NAME"], vent.Name, v, vent.Uid, "VENTILATION", "id", vent.Name, v);
                            vent.Name = v;
                            FlushEdit();
                            Changed();
                        }));
                        help.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                card.AddAttribute(3, "CardHeaderActions", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIconButton>(0);
                    actions.AddComponentParameter(1, "Icon", trashIcon);
                    actions.AddComponentParameter(2, "Color", Color.Error);
                    actions.AddComponentParameter(3, "Size", Size.Small);
                    // The click passes the captured vent to DeleteZone, so each card's button
                    // targets only its own zone.
                    actions.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteZone(vent)));
                    actions.CloseComponent();
                }));
                card.CloseComponent();

                // Sequence numbers 4 and 5 continue after the header's 0 to 3 inside the same card
                // builder, so each call site keeps its own stable number.
                card.OpenComponent<MudCardContent>(4);
                card.AddAttribute(5, "ChildContent", (RenderFragment)(cardContent =>
                {
                    cardContent.OpenComponent<MudGrid>(0);
                    cardContent.AddComponentParameter(1, "Spacing", 2);
                    cardContent.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Cells appear in this order. Each passes the localisation and help id,
                        // the display format, the limit, the showLimit flag, the RecordField key
                        // and a getter/setter pair for one wrapper property. "F1" fields show one
                        // decimal and "F2" fields two.
                        grid.AddContent(0, NumericItem("FIELD_VENT_AREA", "F1", BuildingLimits.VentArea, false, "area", () => vent.Area, v => vent.Area = v));
                        grid.AddContent(1, NumericItem("FIELD_VENT_OCC_FACTOR", "F2", BuildingLimits.OccupancyFactor, false, "fo", () => vent.OccupancyFactor, v => vent.OccupancyFactor = v));
                        grid.AddContent(2, NumericItem("FIELD_VENT_MECH_FLOW", "F2", BuildingLimits.MechVentFlow, false, "qvm", () => vent.MechVentFlow, v => vent.MechVentFlow = v));
                        grid.AddContent(3, NumericItem("FIELD_VENT_HR_EFF", "F2", BuildingLimits.HeatRecoveryEff, false, "nvgv", () => vent.HeatRecoveryEff, v => vent.HeatRecoveryEff = v));
                        grid.AddContent(4, NumericItem("FIELD_VENT_SUPPLY_TEMP", "F1", BuildingLimits.SupplyAirTemp, false, "tin", () => vent.SupplyAirTemp, v => vent.SupplyAirTemp = v));
                        grid.AddContent(5, NumericItem("FIELD_VENT_INF_OCC", "F2", BuildingLimits.Infiltration, false, "qid", () => vent.InfiltrationOccupied, v => vent.InfiltrationOccupied = v));
                        // showLimit is true only for standby infiltration and the four day/night
                        // fields, so only these hand their limit to FieldHelp.
                        grid.AddContent(6, NumericItem("FIELD_VENT_INF_STB", "F2", BuildingLimits.InfiltrationStandby, true, "qis", () => vent.InfiltrationStandby, v => vent.InfiltrationStandby = v));
                        grid.AddContent(7, NumericItem("FIELD_VENT_SEL", "F2", BuildingLimits.SpecificElectricity, false, "sel", () => vent.SpecificElectricity, v => vent.SpecificElectricity = v));
                        grid.AddContent(8, NumericItem("FIELD_VENT_DAY_FLOW", "F2", BuildingLimits.MechVentFlowDay, true, "qvm_day", () => vent.MechVentDay, v => vent.MechVentDay = v));
                        grid.AddContent(9, NumericItem("FIELD_VENT_DAY_INF", "F2", BuildingLimits.InfiltrationDay, true, "qid_day", () => vent.InfiltrationDay, v => vent.InfiltrationDay = v));
                        grid.AddContent(10, NumericItem("FIELD_VENT_NIGHT_FLOW", "F2", BuildingLimits.MechVentFlowNight, true, "qvm_night", () => vent.MechVentNight, v => vent.MechVentNight = v));
                        grid.AddContent(11, NumericItem("FIELD_VENT_NIGHT_INF", "F2", BuildingLimits.InfiltrationNight, true, "qis_night", () => vent.InfiltrationNight, v => vent.InfiltrationNight = v));
                        // Checkbox handlers inline the NumericItem sequence: record from the
                        // property as it stands before assignment, write the new value, then
                        // FlushEdit and Changed. Stored values are written as ".T." or ".F.".
                        grid.AddContent(12, CheckItem("FIELD_VENT_EL_PREHEAT", vent.ElectricPreHeat, v => { RecordField(Loc["FIELD_VENT_EL_PREHEAT"], vent.ElectricPreHeat ? "?" : "�", v ? "?" : "�", vent.Uid, "VENTILATION", "el_vf", vent.ElectricPreHeat ? ".T." : ".F.", v ? ".T." : ".F."); vent.ElectricPreHeat = v; FlushEdit(); Changed(); }));
                        grid.AddContent(13, CheckItem("FIELD_VENT_MECH_COOL", vent.MechanicalCooling, v => { RecordField(Loc["FIELD_VENT_MECH_COOL"], vent.MechanicalCooling ? ".T." : ".F.", v ? ".T." : ".F.", vent.Uid, "VENTILATION", "mech_cooling", vent.MechanicalCooling ? ".T." : ".F.", v ? ".T." : ".F."); vent.MechanicalCooling = v; FlushEdit(); Changed(); }));
                        // The checkbox shows the inverse of InclInCoolingFrac. The display pair
                        // records the checkbox state (negated old value, then v), while the stored
                        // pair records the property itself (old value, then negated v). Ticking
                        // the box when InclInCoolingFrac is true logs display ".F." to ".T." and
                        // stored ".T." to ".F.", then sets the property to false.
                        grid.AddContent(14, CheckItem("FIELD_VENT_OVERLAPPING", !vent.InclInCoolingFrac, v => { RecordField(Loc["FIELD_VENT_OVERLAPPING"], !vent.InclInCoolingFrac ? ".T." : ".F.", v ? ".T." : ".F.", vent.Uid, "VENTILATION", "incl_in_cooling_frac", vent.InclInCoolingFrac ? ".T." : ".F.", !v ? ".T." : ".F."); vent.InclInCoolingFrac = !v; FlushEdit(); Changed(); }));
                    }));
                    cardContent.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        };
    }
}
