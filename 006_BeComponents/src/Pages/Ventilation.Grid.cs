/*
 * Builds the ventilation-zone table as a MudDataGrid by writing the render tree by hand, one row
 * per VentilationWrapper in the list it is given. Every column is a sortable TemplateColumn made
 * by AddColumn, with a header from ColumnHeader and a cell made by NumericCell, CheckCell or an
 * inline EditableLabel. Each edit follows the same order: RecordField is called with the old and
 * new values, then the wrapper is set, then FlushEdit and Changed run. Numeric cells also check
 * against a BuildingLimits field limit, showing an error while the value is out of range and
 * writing a corrected value back when the field loses focus.
 */
using System;
using System.Collections.Generic;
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
    /// Grid options are read again on every render, so virtualization follows the current row count
    /// through ShouldVirtualize.
    /// </summary>
    RenderFragment VentGrid(List<VentilationWrapper> items) => builder =>
    {
        builder.OpenComponent<MudDataGrid<VentilationWrapper>>(0);
        builder.AddComponentParameter(1, "Striped", true);
        // The cast gives the Items parameter the IEnumerable type the grid declares, not List.
        builder.AddComponentParameter(2, "Items", (IEnumerable<VentilationWrapper>)items);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Hover", true);
        builder.AddComponentParameter(5, "Bordered", true);
        builder.AddComponentParameter(6, "Elevation", 1);
        builder.AddComponentParameter(7, "FixedHeader", true);
        builder.AddComponentParameter(8, "Breakpoint", Breakpoint.None);
        builder.AddComponentParameter(9, "Virtualize", ShouldVirtualize(items.Count));
        builder.AddComponentParameter(10, "ItemSize", GridItemSize);
        builder.AddComponentParameter(11, "OverscanCount", VirtualizeOverscan);
        builder.AddComponentParameter(12, "Class", "be-table-grid be-rot-head");
        builder.AddComponentParameter(13, "ColumnResizeMode", ResizeMode.Column);
        // The grid height is the viewport less the app bar and a fixed 280px, so it scrolls inside
        // the page under its fixed header.
        builder.AddComponentParameter(14, "Height", "calc(100vh - var(--mud-appbar-height) - 280px)");
        // Columns appear left to right in the order they are added below.
        builder.AddComponentParameter(15, "Columns", (RenderFragment)(columns =>
        {
            // The name cell is wrapped in FieldHelp so the help for FIELD_NAME is attached to the
            // editable label.
            AddColumn(columns, x => x.Name, ColumnHeader("FIELD_NAME", "TBL_HDR_VENT_NAME"), context => cell =>
            {
                cell.OpenComponent<FieldHelp>(0);
                cell.AddComponentParameter(1, "PageId", "Ventilation");
                cell.AddComponentParameter(2, "FieldId", "FIELD_NAME");
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<EditableLabel>(4);
                    content.AddComponentParameter(5, "Label", (string)Loc["FIELD_NAME"]);
                    content.AddComponentParameter(6, "Value", context.Item.Name);
                    content.AddComponentParameter(7, "Placeholder", (string)Loc["SECTION_VENTILATION_ZONE"]);
                    content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        // RecordField is called before the assignment, so context.Item.Name still
                        // holds the old name when it is logged under the "id" column key.
                        RecordField(Loc["FIELD_NAME"], context.Item.Name, v, context.Item.Uid, "VENTILATION", "id", context.Item.Name, v);
                        context.Item.Name = v;
                        FlushEdit();
                        Changed();
                    }));
                    content.CloseComponent();
                }));
                cell.CloseComponent();
            });

            // Each numeric column gives the display format (F1 or F2), the column key that
            // RecordField logs, a getter and setter for the property, and the limit used to check
            // it.
            AddColumn(columns, x => x.Area, ColumnHeader("FIELD_VENT_AREA", "TBL_HDR_VENT_AREA"),
                NumericCell("FIELD_VENT_AREA", "F1", "area", x => x.Area, (x, v) => x.Area = v, BuildingLimits.VentArea));

            AddColumn(columns, x => x.OccupancyFactor, ColumnHeader("FIELD_VENT_OCC_FACTOR", "TBL_HDR_VENT_OCC"),
                NumericCell("FIELD_VENT_OCC_FACTOR", "F2", "fo", x => x.OccupancyFactor, (x, v) => x.OccupancyFactor = v, BuildingLimits.OccupancyFactor));

            AddColumn(columns, x => x.MechVentFlow, ColumnHeader("FIELD_VENT_MECH_FLOW", "TBL_HDR_VENT_MECH_FLOW"),
                NumericCell("FIELD_VENT_MECH_FLOW", "F2", "qvm", x => x.MechVentFlow, (x, v) => x.MechVentFlow = v, BuildingLimits.MechVentFlow));

            AddColumn(columns, x => x.HeatRecoveryEff, ColumnHeader("FIELD_VENT_HR_EFF", "TBL_HDR_VENT_HR_EFF"),
                NumericCell("FIELD_VENT_HR_EFF", "F2", "nvgv", x => x.HeatRecoveryEff, (x, v) => x.HeatRecoveryEff = v, BuildingLimits.HeatRecoveryEff));

            AddColumn(columns, x => x.SupplyAirTemp, ColumnHeader("FIELD_VENT_SUPPLY_TEMP", "TBL_HDR_VENT_SUPPLY_TEMP"),
                NumericCell("FIELD_VENT_SUPPLY_TEMP", "F1", "tin", x => x.SupplyAirTemp, (x, v) => x.SupplyAirTemp = v, BuildingLimits.SupplyAirTemp));

            AddColumn(columns, x => x.InfiltrationOccupied, ColumnHeader("FIELD_VENT_INF_OCC", "TBL_HDR_VENT_INF_OCC"),
                NumericCell("FIELD_VENT_INF_OCC", "F2", "qid", x => x.InfiltrationOccupied, (x, v) => x.InfiltrationOccupied = v, BuildingLimits.Infiltration));

            // Columns that pass the limit to ColumnHeader too also show that limit in the header's
            // FieldHelp. Columns without it give only the help text.
            AddColumn(columns, x => x.InfiltrationStandby, ColumnHeader("FIELD_VENT_INF_STB", "TBL_HDR_VENT_INF_STB", BuildingLimits.InfiltrationStandby),
                NumericCell("FIELD_VENT_INF_STB", "F2", "qis", x => x.InfiltrationStandby, (x, v) => x.InfiltrationStandby = v, BuildingLimits.InfiltrationStandby));

            AddColumn(columns, x => x.SpecificElectricity, ColumnHeader("FIELD_VENT_SEL", "TBL_HDR_VENT_SEL"),
                NumericCell("FIELD_VENT_SEL", "F2", "sel", x => x.SpecificElectricity, (x, v) => x.SpecificElectricity = v, BuildingLimits.SpecificElectricity));

            AddColumn(columns, x => x.MechVentDay, ColumnHeader("FIELD_VENT_DAY_FLOW", "TBL_HDR_VENT_DAY_FLOW", BuildingLimits.MechVentFlowDay),
                NumericCell("FIELD_VENT_DAY_FLOW", "F2", "qvm_day", x => x.MechVentDay, (x, v) => x.MechVentDay = v, BuildingLimits.MechVentFlowDay));

            AddColumn(columns, x => x.InfiltrationDay, ColumnHeader("FIELD_VENT_DAY_INF", "TBL_HDR_VENT_DAY_INF", BuildingLimits.InfiltrationDay),
                NumericCell("FIELD_VENT_DAY_INF", "F2", "qid_day", x => x.InfiltrationDay, (x, v) => x.InfiltrationDay = v, BuildingLimits.InfiltrationDay));

            AddColumn(columns, x => x.MechVentNight, ColumnHeader("FIELD_VENT_NIGHT_FLOW", "TBL_HDR_VENT_NIGHT_FLOW", BuildingLimits.MechVentFlowNight),
                NumericCell("FIELD_VENT_NIGHT_FLOW", "F2", "qvm_night", x => x.MechVentNight, (x, v) => x.MechVentNight = v, BuildingLimits.MechVentFlowNight));

            AddColumn(columns, x => x.InfiltrationNight, ColumnHeader("FIELD_VENT_NIGHT_INF", "TBL_HDR_VENT_NIGHT_INF", BuildingLimits.InfiltrationNight),
                NumericCell("FIELD_VENT_NIGHT_INF", "F2", "qis_night", x => x.InfiltrationNight, (x, v) => x.InfiltrationNight = v, BuildingLimits.InfiltrationNight));

            AddColumn(columns, x => x.ElectricPreHeat, ColumnHeader("FIELD_VENT_EL_PREHEAT", "TBL_HDR_VENT_EL_PREHEAT"),
                CheckCell(x => x.ElectricPreHeat, (item, v) =>
                {
                    // The logged stored values use ".T." and ".F.", read from the flag before and
                    // after the change.
                    RecordField(Loc["FIELD_VENT_EL_PREHEAT"], item.ElectricPreHeat ? "?" : "�", v ? "?" : "�", item.Uid, "VENTILATION", "el_vf", item.ElectricPreHeat ? ".T." : ".F.", v ? ".T." : ".F.");
                    item.ElectricPreHeat = v;
                    FlushEdit();
                    Changed();
                }));

            AddColumn(columns, x => x.MechanicalCooling, ColumnHeader("FIELD_VENT_MECH_COOL", "TBL_HDR_VENT_MECH_COOLING"),
                CheckCell(x => x.MechanicalCooling, (item, v) =>
                {
                    // The log label is taken from the TAB_VENT_MECH_COOLING key, not the FIELD_
                    // key used for the header.
                    RecordField(Loc["TAB_VENT_MECH_COOLING"], item.MechanicalCooling ? ".T." : ".F.", v ? ".T." : ".F.", item.Uid, "VENTILATION", "mech_cooling", item.MechanicalCooling ? ".T." : ".F.", v ? ".T." : ".F.");
                    item.MechanicalCooling = v;
                    FlushEdit();
                    Changed();
                }));

            // The box shows the inverse of InclInCoolingFrac. For example, ticking it (v = true)
            // sets InclInCoolingFrac to false, and the stored values logged for
            // incl_in_cooling_frac are the underlying flag: the new value ".F.", the old value
            // ".T.".
            AddColumn(columns, x => !x.InclInCoolingFrac, ColumnHeader("FIELD_VENT_OVERLAPPING", "TBL_HDR_VENT_OVERLAPPING"),
                CheckCell(x => !x.InclInCoolingFrac, (item, v) =>
                {
                    // The first pair of values logged is the value as displayed (the inverse). The
                    // second pair is the value as stored.
                    RecordField(Loc["TAB_VENT_OVERLAPPING"], !item.InclInCoolingFrac ? ".T." : ".F.", v ? ".T." : ".F.", item.Uid, "VENTILATION", "incl_in_cooling_frac", item.InclInCoolingFrac ? ".T." : ".F.", !v ? ".T." : ".F.");
                    item.InclInCoolingFrac = !v;
                    FlushEdit();
                    Changed();
                }));

            // The delete column is added directly, without AddColumn, so it has no header template
            // and is not sortable.
            columns.OpenComponent<TemplateColumn<VentilationWrapper>>(16);
            columns.AddComponentParameter(17, "CellTemplate", (RenderFragment<CellContext<VentilationWrapper>>)(context => cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>");
                cell.AddComponentParameter(2, "Color", Color.Error);
                cell.AddComponentParameter(3, "Size", Size.Small);
                // Clicking deletes the row's own item through DeleteZone. The grid changes only
                // when Items is supplied again.
                cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteZone(context.Item)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Every column made here is marked sortable. SortBy returns object so that string, double and
    /// bool properties can share one signature.
    /// </summary>
    static void AddColumn(RenderTreeBuilder builder,
                          Func<VentilationWrapper, object> sortBy,
                          RenderFragment<HeaderContext<VentilationWrapper>> header,
                          RenderFragment<CellContext<VentilationWrapper>> cell)
    {
        builder.OpenComponent<TemplateColumn<VentilationWrapper>>(0);
        builder.AddComponentParameter(1, "Sortable", (bool?)true);
        builder.AddComponentParameter(2, "SortBy", sortBy);
        builder.AddComponentParameter(3, "HeaderTemplate", header);
        builder.AddComponentParameter(4, "CellTemplate", cell);
        builder.CloseComponent();
    }

    /// <summary>
    /// The header context is ignored. The label sits in a div with class rot-lbl, which works with
    /// the grid's be-rot-head class to style the header text.
    /// </summary>
    RenderFragment<HeaderContext<VentilationWrapper>> ColumnHeader(string fieldId, string headerKey, BuildingLimits.FieldLimit? limit = null) => _ => header =>
    {
        header.OpenElement(0, "div");
        header.AddAttribute(1, "class", "rot-lbl");
        header.OpenComponent<FieldHelp>(2);
        header.AddComponentParameter(3, "PageId", "Ventilation");
        header.AddComponentParameter(4, "FieldId", fieldId);
        // Limit is set only when a limit is given, so otherwise FieldHelp keeps its own default.
        if (limit.HasValue)
            header.AddComponentParameter(5, "Limit", limit);
        header.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(7, "span");
            // The header text is looked up in Loc on each render under headerKey, which differs
            // from the fieldId used for help.
            content.AddContent(8, (string)Loc[headerKey]);
            content.CloseElement();
        }));
        header.CloseComponent();
        header.CloseElement();
    };

    /// <summary>
    /// The item is captured when the cell renders. The get and set delegates bind the cell to one
    /// double property of that item.
    /// </summary>
    RenderFragment<CellContext<VentilationWrapper>> NumericCell(string fieldKey,
                                                              string format,
                                                              string column,
                                                              Func<VentilationWrapper, double> get,
                                                              Action<VentilationWrapper, double> set,
                                                              BuildingLimits.FieldLimit limit) => context => cell =>
    {
        var item = context.Item;
        cell.OpenComponent<BeNumericField<double>>(0);
        cell.AddComponentParameter(1, "Variant", Variant.Text);
        cell.AddComponentParameter(2, "Underline", false);
        cell.AddComponentParameter(3, "Margin", Margin.Dense);
        cell.AddComponentParameter(4, "HideSpinButtons", true);
        cell.AddComponentParameter(5, "Value", get(item));
        cell.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
        {
            // The old and new values are logged twice: once as display text in the column's
            // format, and once in invariant culture for the stored value. The setter follows, but
            // FlushEdit is not called here. It is called on blur instead.
            RecordField(Loc[fieldKey], get(item).ToString(format), v.ToString(format), item.Uid, "VENTILATION", column, get(item).ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
            set(item, v);
            Changed();
        }));
        cell.AddComponentParameter(7, "Format", format);
        // Error and ErrorText are worked out from the current value at render time, so they only
        // change after Changed triggers a new render.
        cell.AddComponentParameter(8, "Error", Validation.IsInvalid(get(item), limit));
        cell.AddComponentParameter(9, "ErrorText", Validation.GetErrorText(get(item), limit));
        cell.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
        {
            // On blur the current value is passed through Validation.Correct against the same
            // limit. RecordField is then called whether or not Correct changed the value, and the
            // result is set, flushed and signalled.
            var corrected = Validation.Correct(get(item), limit);
            RecordField(Loc[fieldKey], get(item).ToString(format), corrected.ToString(format), item.Uid, "VENTILATION", column, get(item).ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
            set(item, corrected);
            FlushEdit();
            Changed();
        }));
        cell.CloseComponent();
    };

    /// <summary>
    /// CheckCell only binds the box to the getter. Logging, assignment, flushing and notification
    /// are left to the caller's changed delegate, which gets the row item and the new checked
    /// state.
    /// </summary>
    RenderFragment<CellContext<VentilationWrapper>> CheckCell(Func<VentilationWrapper, bool> get,
                                                            Action<VentilationWrapper, bool> changed) => context => cell =>
    {
        cell.OpenComponent<MudCheckBox<bool>>(0);
        cell.AddComponentParameter(1, "Dense", true);
        cell.AddComponentParameter(2, "Value", get(context.Item));
        cell.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => changed(context.Item, v)));
        cell.CloseComponent();
    };
}
