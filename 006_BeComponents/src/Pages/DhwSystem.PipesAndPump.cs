/*
 * Renders, through RenderTreeBuilder calls rather than markup, the pipe-table columns and the
 * circulation-pump section for one tank of the DhwSystem page. PipeColumns and PipeActionsCell
 * supply the columns for a table of DhwPipeWrapper rows, and each row's delete button sends the
 * row to either the tank's or the pump's delete method. TankPumpSection shows an add button or a
 * delete button depending on whether tank.Pump is null, and it nests PumpGrid only when a pump
 * exists. PumpGrid in turn holds PumpCardContent and TankPumpDetails. The editors bind straight to
 * properties of tank.Pump through ValueChanged callbacks created with this page as receiver, so
 * each edit writes into the wrapper and then lets the page re-render.
 */
using BeComponents.Components;
using FenbeVan;
using FenbeVan.Model;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;

namespace BeComponents.Pages
{
    public partial class DhwSystem : BePageBase
    {
        /// <summary>
        /// SVG markup handed to MudIconButton's Icon parameter; both the pipe-row delete button and
        /// the pump delete button use it.
        /// </summary>
        private const string TrashIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        /// <summary>
        /// Columns of the pipe table of a tank.
        /// </summary>
        private RenderFragment PipeColumns(DhwTankWrapper tank) => builder =>
        {
            // Sequence numbers are fixed per call site and distinct within this fragment, which
            // lets Blazor's diff match each column to its previous render.
            builder.OpenComponent<TemplateColumn<DhwPipeWrapper>>(0);
            builder.AddComponentParameter(1, "Sortable", true);
            // SortBy must be a Func returning object, so the lambda is wrapped explicitly, and
            // numeric keys such as Length are boxed for the comparison.
            builder.AddComponentParameter(2, "SortBy", new Func<DhwPipeWrapper, object>(x => x.Name));
            builder.AddComponentParameter(3, "HeaderTemplate", PipeNameHeader);
            builder.AddComponentParameter(4, "CellTemplate", PipeNameCell);
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<DhwPipeWrapper>>(5);
            builder.AddComponentParameter(6, "Sortable", true);
            builder.AddComponentParameter(7, "SortBy", new Func<DhwPipeWrapper, object>(x => x.Length));
            builder.AddComponentParameter(8, "HeaderTemplate", PipeLengthHeader);
            builder.AddComponentParameter(9, "CellTemplate", PipeLengthCell);
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<DhwPipeWrapper>>(10);
            builder.AddComponentParameter(11, "Sortable", true);
            builder.AddComponentParameter(12, "SortBy", new Func<DhwPipeWrapper, object>(x => x.Psi));
            builder.AddComponentParameter(13, "HeaderTemplate", PipePsiHeader);
            builder.AddComponentParameter(14, "CellTemplate", PipePsiCell);
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<DhwPipeWrapper>>(15);
            builder.AddComponentParameter(16, "Sortable", true);
            builder.AddComponentParameter(17, "SortBy", new Func<DhwPipeWrapper, object>(x => x.BFactor));
            builder.AddComponentParameter(18, "HeaderTemplate", PipeBFactorHeader);
            builder.AddComponentParameter(19, "CellTemplate", PipeBFactorCell);
            builder.CloseComponent();

            // The actions column gets no Sortable, SortBy or HeaderTemplate, so it cannot be
            // sorted and shows no header content.
            builder.OpenComponent<TemplateColumn<DhwPipeWrapper>>(20);
            // The cell template closes over tank, so every row's button acts on the tank this
            // table was built for, not on the table's data source.
            builder.AddComponentParameter(21, "CellTemplate",
                (RenderFragment<CellContext<DhwPipeWrapper>>)(context => PipeActionsCell(tank, context)));
            builder.CloseComponent();
        };

        /// <summary>
        /// One table serves the tank's pipes and its pump's pipes, so the row's list says which one
        /// to delete it from.
        /// </summary>
        private RenderFragment PipeActionsCell(DhwTankWrapper tank, CellContext<DhwPipeWrapper> context) => builder =>
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "Icon", TrashIcon);
            builder.AddComponentParameter(2, "Color", Color.Error);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Membership in tank.Pipes decides the target. A row found there goes to
                // DeleteTankPipe, and any other row is treated as a pump pipe, so a row in neither
                // list still reaches DeletePumpPipe.
                if (tank.Pipes.Contains(context.Item)) DeleteTankPipe(tank, context.Item);
                else DeletePumpPipe(tank, context.Item);
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Both labels read Loc on every render, and the string cast takes the localized text of
        /// the key.
        /// </summary>
        private RenderFragment PumpTitle => text => text.AddContent(0, (string)Loc["SECTION_DHW_CIRC_PUMP"]);
        private RenderFragment AddPumpLabel => text => text.AddContent(0, (string)Loc["BTN_ADD_DHW_PUMP"]);

        /// <summary>
        /// Circulation pump section of a tank.
        /// </summary>
        private RenderFragment TankPumpSection(DhwTankWrapper tank) => builder =>
        {
            builder.OpenComponent<MudDivider>(0);
            builder.AddComponentParameter(1, "Class", "my-4");
            builder.CloseComponent();

            // The header row is a flex container. MudSpacer between the title and the button
            // pushes the button to the right edge.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-center mb-2");
            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.subtitle2);
            builder.AddAttribute(6, "ChildContent", PumpTitle);
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(7);
            builder.CloseComponent();
            // Only one of the two buttons is ever emitted. With no pump the user can add one, and
            // with a pump they can delete it.
            if (tank.Pump == null)
            {
                builder.OpenComponent<MudButton>(8);
                builder.AddComponentParameter(9, "Color", Color.Primary);
                builder.AddComponentParameter(10, "Size", Size.Small);
                builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTankPump(tank)));
                builder.AddAttribute(12, "ChildContent", AddPumpLabel);
                builder.CloseComponent();
            }
            else
            {
                // This branch uses sequence numbers 13–17 rather than reusing 8–12. The diff then
                // treats the delete button as a different component from the add button, and a
                // switch replaces it instead of patching it.
                builder.OpenComponent<MudIconButton>(13);
                builder.AddComponentParameter(14, "Icon", TrashIcon);
                builder.AddComponentParameter(15, "Color", Color.Error);
                builder.AddComponentParameter(16, "Size", Size.Small);
                builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTankPump(tank)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The grid reads tank.Pump's properties, so it is added only after the same null
            // check. Deleting the pump removes the whole grid on the next render.
            if (tank.Pump != null)
            {
                builder.OpenComponent<MudGrid>(18);
                builder.AddComponentParameter(19, "Spacing", 2);
                builder.AddAttribute(20, "ChildContent", PumpGrid(tank));
                builder.CloseComponent();
            }
        };

        private RenderFragment PumpGrid(DhwTankWrapper tank) => builder =>
        {
            // xs and md are both 12, so the card takes the full row width at every breakpoint, and
            // the details item below it stacks underneath.
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 12);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudCard>(0);
                itemBuilder.AddComponentParameter(1, "Elevation", 0);
                itemBuilder.AddComponentParameter(2, "Outlined", true);
                itemBuilder.AddComponentParameter(3, "Class", "pa-4");
                itemBuilder.AddAttribute(4, "ChildContent", PumpCardContent(tank));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Sequence numbers continue at 4 here because this second item is in the same fragment
            // as the first.
            builder.OpenComponent<MudItem>(4);
            builder.AddComponentParameter(5, "xs", 12);
            builder.AddComponentParameter(6, "md", 12);
            builder.AddAttribute(7, "ChildContent", TankPumpDetails(tank));
            builder.CloseComponent();
        };

        private RenderFragment PumpCardContent(DhwTankWrapper tank) => builder =>
        {
            // The fragment dereferences tank.Pump without a check, so it must only be used while a
            // pump exists; PumpGrid is only added by TankPumpSection after that check.
            builder.OpenComponent<FieldHelp>(0);
            builder.AddComponentParameter(1, "PageId", "DhwSystem");
            builder.AddComponentParameter(2, "FieldId", "FIELD_NAME");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<MudTextField<string>>(0);
                fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
                // Immediate pushes each keystroke through ValueChanged rather than waiting for
                // blur, so the wrapper is updated as the user types.
                fieldBuilder.AddComponentParameter(2, "Immediate", true);
                fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
                fieldBuilder.AddComponentParameter(4, "Label", "Navn");
                fieldBuilder.AddComponentParameter(5, "Class", "mb-2");
                fieldBuilder.AddComponentParameter(6, "Value", tank.Pump.Name);
                // The callback reads tank.Pump when the event fires, not when the field was built.
                // The edit therefore lands on whatever pump the tank holds at that moment.
                fieldBuilder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tank.Pump.Name = value));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FieldHelp>(4);
            builder.AddComponentParameter(5, "PageId", "DhwSystem");
            builder.AddComponentParameter(6, "FieldId", "FIELD_DHW_RFAC");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<BeNumericField<double>>(0);
                fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
                fieldBuilder.AddComponentParameter(2, "Immediate", true);
                fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
                fieldBuilder.AddComponentParameter(4, "HideSpinButtons", true);
                fieldBuilder.AddComponentParameter(5, "Label", Loc["FIELD_DHW_RFAC"].Value);
                // F2 shows two decimals; for example, 0.5 is written as 0.50.
                fieldBuilder.AddComponentParameter(6, "Format", "F2");
                fieldBuilder.AddComponentParameter(7, "Class", "mb-2");
                fieldBuilder.AddComponentParameter(8, "Value", tank.Pump.RFac);
                fieldBuilder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<double>(this, value => tank.Pump.RFac = value));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // The nested grid lays NCp and Power side by side. Its own builder starts sequence
            // numbers again at 0, because each RenderFragment has its own numbering scope.
            builder.OpenComponent<MudGrid>(8);
            builder.AddComponentParameter(9, "Spacing", 2);
            builder.AddComponentParameter(10, "Class", "mb-2");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(0);
                // xs 6 of the 12-column grid gives each of the two fields half the width at every
                // breakpoint.
                gridBuilder.AddComponentParameter(1, "xs", 6);
                gridBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<FieldHelp>(0);
                    itemBuilder.AddComponentParameter(1, "PageId", "DhwSystem");
                    itemBuilder.AddComponentParameter(2, "FieldId", "FIELD_DHW_N_CP");
                    itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<BeNumericField<double>>(0);
                        fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
                        fieldBuilder.AddComponentParameter(2, "Immediate", true);
                        fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
                        fieldBuilder.AddComponentParameter(4, "HideSpinButtons", true);
                        fieldBuilder.AddComponentParameter(5, "Label", Loc["FIELD_DHW_N_CP"].Value);
                        // F0 shows no decimals even though NCp is a double; for example, 2.6 is
                        // written as 3.
                        fieldBuilder.AddComponentParameter(6, "Format", "F0");
                        fieldBuilder.AddComponentParameter(7, "Value", tank.Pump.NCp);
                        fieldBuilder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<double>(this, value => tank.Pump.NCp = value));
                        fieldBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(3);
                gridBuilder.AddComponentParameter(4, "xs", 6);
                gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<FieldHelp>(0);
                    itemBuilder.AddComponentParameter(1, "PageId", "DhwSystem");
                    itemBuilder.AddComponentParameter(2, "FieldId", "FIELD_DHW_P_EFF");
                    itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.OpenComponent<BeNumericField<double>>(0);
                        fieldBuilder.AddComponentParameter(1, "Variant", Variant.Outlined);
                        fieldBuilder.AddComponentParameter(2, "Immediate", true);
                        fieldBuilder.AddComponentParameter(3, "Margin", Margin.Dense);
                        fieldBuilder.AddComponentParameter(4, "HideSpinButtons", true);
                        fieldBuilder.AddComponentParameter(5, "Label", Loc["FIELD_DHW_P_EFF"].Value);
                        // F1 shows the power with one decimal; for example, 25 is written as 25.0.
                        fieldBuilder.AddComponentParameter(6, "Format", "F1");
                        fieldBuilder.AddComponentParameter(7, "Value", tank.Pump.Power);
                        fieldBuilder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<double>(this, value => tank.Pump.Power = value));
                        fieldBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FieldHelp>(12);
            builder.AddComponentParameter(13, "PageId", "DhwSystem");
            builder.AddComponentParameter(14, "FieldId", "FIELD_DHW_EL_TRACING");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                // The checkbox has the same Value/ValueChanged pairing as the text fields. Its
                // bool goes straight into tank.Pump.ElTracing when the user toggles it.
                fieldBuilder.OpenComponent<MudCheckBox<bool>>(0);
                fieldBuilder.AddComponentParameter(1, "Label", "El-tracing");
                fieldBuilder.AddComponentParameter(2, "Value", tank.Pump.ElTracing);
                fieldBuilder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => tank.Pump.ElTracing = value));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        };
    }
}
