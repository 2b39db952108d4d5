/*
 * Builds the tank part of the hot-water form as render fragments written straight against
 * RenderTreeBuilder instead of markup. NumericInput and CheckInput make inputs that read a tank
 * wrapper property through a getter when rendered and write it back through a setter. HelpField
 * wraps such an input in FieldHelp under the same key that labels it. The Tank* methods join these
 * for each property. PipesSection draws a title, an add button and a grid, and serves both the
 * tank's pipe list and the pump's pipe list.
 */
using System;
using BeComponents.Components;
using FenbeVan.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BeComponents.Pages
{
    public partial class DhwSystem : BePageBase
    {
        private const string AddPipeIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";

        /// <summary>
        /// PageId is fixed to "DhwSystem", so FieldId only has to be unique within this page. Each
        /// call site passes the same key it uses for the input label, which ties the help text to
        /// its field.
        /// </summary>
        private static RenderFragment HelpField(string fieldId, RenderFragment content) => builder =>
        {
            builder.OpenComponent<FieldHelp>(0);
            builder.AddComponentParameter(1, "PageId", "DhwSystem");
            builder.AddComponentParameter(2, "FieldId", fieldId);
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        };

        /// <summary>
        /// The getter runs each time the fragment renders, so the field shows the tank's current
        /// value. Because the callback is created with this as its receiver, Blazor re-renders the
        /// page after setValue runs. The format string controls the display: with "F0" a volume of
        /// 199.6 shows as "200", and with "F1" a temperature of 55 shows as "55.0".
        /// </summary>
        private RenderFragment NumericInput(string labelKey, string format, Func<double> getValue, Action<double> setValue) => builder =>
        {
            // Sequence numbers start again at 0 in every fragment. Blazor uses them to match tree
            // positions between renders, so they must stay fixed literals and must not be
            // computed.
            builder.OpenComponent<BeNumericField<double>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "FullWidth", true);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "HideSpinButtons", true);
            // Loc returns a localized value, and the cast turns it into the plain string that
            // Label expects.
            builder.AddComponentParameter(5, "Label", (string)Loc[labelKey]);
            builder.AddComponentParameter(6, "Format", format);
            builder.AddComponentParameter(7, "Value", getValue());
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<double>(this, setValue));
            builder.CloseComponent();
        };

        /// <summary>
        /// Works like NumericInput, but for a bool property, and renders a MudCheckBox instead of a
        /// numeric field.
        /// </summary>
        private RenderFragment CheckInput(string labelKey, Func<bool> getValue, Action<bool> setValue) => builder =>
        {
            builder.OpenComponent<MudCheckBox<bool>>(0);
            builder.AddComponentParameter(1, "Label", (string)Loc[labelKey]);
            builder.AddComponentParameter(2, "Value", getValue());
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.CloseComponent();
        };

        private RenderFragment TankVolumeInput(DhwTankWrapper tank) =>
            NumericInput("FIELD_DHW_VOL", "F0", () => tank.Volume, v => tank.Volume = v);

        private RenderFragment TankOutletTempField(DhwTankWrapper tank) =>
            HelpField("FIELD_DHW_OUTLET_TEMP",
                NumericInput("FIELD_DHW_OUTLET_TEMP", "F1", () => tank.OutletTemp, v => tank.OutletTemp = v));

        private RenderFragment TankElHeatField(DhwTankWrapper tank) => HelpField("FIELD_DHW_EL_HEAT", builder =>
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "Margin", Margin.Dense);
            builder.AddComponentParameter(3, "Label", (string)Loc["FIELD_DHW_EL_HEAT"]);
            builder.AddComponentParameter(4, "Value", tank.ElHeat);
            // Unlike the setters passed to NumericInput and CheckInput, this handler also calls
            // Changed() after it stores the chosen value on the tank.
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                tank.ElHeat = v;
                Changed();
            }));
            builder.AddComponentParameter(6, "FullWidth", true);
            builder.AddComponentParameter(7, "Adornment", Adornment.End);
            // The options come from ElHeatItems. Each one stores a fixed code string as its value
            // and shows localized text.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)ElHeatItems);
            // Each time the select renders, the rendered instance is stored in _dhwElHeatSelect so
            // the page can reach the component itself.
            builder.AddComponentReferenceCapture(9, select => _dhwElHeatSelect = (MudSelect<string>)select);
            builder.CloseComponent();
        });

        /// <summary>
        /// The three options appear in this order. Their sequence numbers keep counting from 0 to 8
        /// across all of them, because they share one builder call.
        /// </summary>
        private void ElHeatItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelectItem<string>>(0);
            builder.AddComponentParameter(1, "Value", ".DHW_N.");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)ElHeatTextN);
            builder.CloseComponent();
            builder.OpenComponent<MudSelectItem<string>>(3);
            builder.AddComponentParameter(4, "Value", ".DHW_S.");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)ElHeatTextS);
            builder.CloseComponent();
            builder.OpenComponent<MudSelectItem<string>>(6);
            builder.AddComponentParameter(7, "Value", ".DHW_A.");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)ElHeatTextA);
            builder.CloseComponent();
        }

        /// <summary>
        /// These are properties, so each read returns a new fragment. The localized text is looked
        /// up when the fragment renders.
        /// </summary>
        private RenderFragment ElHeatTextN => text => text.AddContent(0, (string)Loc["OPT_EL_HEAT_NEJ"]);
        private RenderFragment ElHeatTextS => text => text.AddContent(0, (string)Loc["OPT_EL_HEAT_SOMMER"]);
        private RenderFragment ElHeatTextA => text => text.AddContent(0, (string)Loc["OPT_EL_HEAT_ALTID"]);
        private RenderFragment PipesTitle => text => text.AddContent(0, (string)Loc["SECTION_DHW_TANK_PIPES"]);

        private RenderFragment TankSolarField(DhwTankWrapper tank) =>
            HelpField("FIELD_DHW_SOLAR",
                CheckInput("FIELD_DHW_SOLAR", () => tank.SolarHeat, v => tank.SolarHeat = v));

        private RenderFragment TankHeatLossField(DhwTankWrapper tank) =>
            HelpField("FIELD_DHW_HL",
                NumericInput("FIELD_DHW_HL", "F1", () => tank.HeatLoss, v => tank.HeatLoss = v));

        private RenderFragment TankBFactorField(DhwTankWrapper tank) =>
            HelpField("FIELD_DHW_B",
                NumericInput("FIELD_DHW_B", "F2", () => tank.BFactor, v => tank.BFactor = v));

        /// <summary>
        /// Emits three grid cells. On narrow screens, power and efficiency share one row (6 + 6 =
        /// 12) and the regulated check takes the next full row (12). From md upward, all three fit
        /// in one row (4 + 4 + 4 = 12).
        /// </summary>
        private RenderFragment TankLoadRow(DhwTankWrapper tank) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 6);
            builder.AddComponentParameter(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", HelpField("FIELD_DHW_LOAD_POWER",
                NumericInput("FIELD_DHW_LOAD_POWER", "F0", () => tank.PumpPower, v => tank.PumpPower = v)));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(4);
            builder.AddComponentParameter(5, "xs", 6);
            builder.AddComponentParameter(6, "md", 4);
            // The efficiency and regulated cells center their content vertically, so a checkbox
            // lines up with the outlined numeric fields next to it.
            builder.AddComponentParameter(7, "Class", "d-flex align-center");
            builder.AddAttribute(8, "ChildContent", HelpField("FIELD_DHW_EFF",
                NumericInput("FIELD_DHW_EFF", "F1", () => tank.LoadEff, v => tank.LoadEff = v)));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(9);
            builder.AddComponentParameter(10, "xs", 12);
            builder.AddComponentParameter(11, "md", 4);
            builder.AddComponentParameter(12, "Class", "d-flex align-center");
            builder.AddAttribute(13, "ChildContent", HelpField("CHECK_DHW_REGULATED",
                CheckInput("CHECK_DHW_REGULATED", () => tank.Regulated, v => tank.Regulated = v)));
            builder.CloseComponent();
        };

        /// <summary>
        /// The add action is a closure over this tank, so the button adds to the list of the tank
        /// it was rendered for.
        /// </summary>
        private RenderFragment TankPipesSection(DhwTankWrapper tank) =>
            PipesSection(tank, PipesTitle, tank.Pipes, () => AddTankPipe(tank));

        /// <summary>
        /// The pump's own pipes, in the same table as the tank's pipes.
        /// </summary>
        private RenderFragment TankPumpDetails(DhwTankWrapper tank) =>
            PipesSection(tank, PumpPipesTitle, tank.Pump!.Pipes, () => AddPumpPipe(tank));

        private RenderFragment PumpPipesTitle => text => text.AddContent(0, (string)Loc["SECTION_DHW_PUMP_PIPES"]);

        private RenderFragment PipesSection(DhwTankWrapper tank, RenderFragment title, IReadOnlyList<DhwPipeWrapper> pipes, Action add) => builder =>
        {
            // The header row is a flex div. MudSpacer pushes the add button to the right of the
            // title.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center mb-2");
            builder.OpenComponent<MudText>(2);
            builder.AddComponentParameter(3, "Typo", Typo.subtitle2);
            builder.AddAttribute(4, "ChildContent", title);
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(5);
            builder.CloseComponent();
            builder.OpenComponent<MudIconButton>(6);
            // The icon is raw SVG markup, not a named icon constant.
            builder.AddComponentParameter(7, "Icon", AddPipeIcon);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "Size", Size.Small);
            // This overload takes a parameterless Action, so the click arguments are dropped and
            // only add runs. Because the receiver is this, the page re-renders after the click,
            // which lets the new pipe appear in the grid.
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, add));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<MudDataGrid<DhwPipeWrapper>>(11);
            builder.AddComponentParameter(12, "Striped", true);
            // The grid shows the list as it is at render time. A pipe added to it appears on the
            // render that follows the click.
            builder.AddComponentParameter(13, "Items", pipes);
            builder.AddComponentParameter(14, "Dense", true);
            builder.AddComponentParameter(15, "Hover", true);
            builder.AddComponentParameter(16, "Bordered", true);
            builder.AddComponentParameter(17, "Elevation", 0);
            builder.AddComponentParameter(18, "Class", "be-table-grid be-rot-head be-rot-head-sm be-rot-head-eq");
            builder.AddComponentParameter(19, "ColumnResizeMode", ResizeMode.Container);
            // PipeColumns gets the tank as well as the list, so columns for both the tank's pipes
            // and the pump's pipes are built in the context of the same tank.
            builder.AddAttribute(20, "Columns", PipeColumns(tank));
            builder.CloseComponent();
        };
    }
}
