/*
 * Renders an editing page for the building element of the loaded model as a hand-built Blazor
 * render tree. It shows cards for building data, heat supply, description and comments, and sends
 * undo and redo buttons into a shared toolbar section. Each editor follows the same path: its
 * handler records the old and new value through a RecBld helper, ChangeDescription or RecordField,
 * then assigns the model property, then calls FlushEdit and Changed to re-render. Numeric fields
 * show range errors from BuildingValidationService on every render and are pulled back into range
 * on blur. Comment additions and removals call RecordStructural before the model is changed and
 * rebuilt.
 */
using System;
using System.Threading.Tasks;
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using BeLocalize;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages
{
    /// <summary>
    /// UI component exposing editable fields of editable building element.
    /// </summary>
    [Route("/buildingdata")]
    public class BuildingData : BePageBase
    {
        #region Services

        /// <summary>
        /// Checks, describes and corrects building values against their limits.
        /// </summary>
        [Inject]
        private BuildingValidationService Validation { get; set; } = null!;

        #endregion

        /// <summary>
        /// Passed to every FieldHelp wrapper as its PageId, so each help entry is identified by
        /// this string together with a field id such as "FIELD_DWELLINGS".
        /// </summary>
        protected override string PageId => "BuildingData";

        /// <summary>
        /// Returns the same static object for every instance of this page.
        /// </summary>
        protected override IPageOwnership Ownership => _ownershipStatic;
        /// <summary>
        /// Built once for the type; the page name, the list and the trailing arguments go straight
        /// to SimplePageOwnership as they stand.
        /// </summary>
        private static readonly IPageOwnership _ownershipStatic =
            new SimplePageOwnership("BuildingData", ["COMMENTS"], [], null);


        #region Component refs

        /// <summary>
        /// Assigned by the reference-capture callback in RenderSelect when the building type select
        /// renders, so it is null until that render has completed.
        /// </summary>
        private MudSelect<string> _buildingTypeSelect;
        /// <summary>
        /// Assigned the same way as the building type select, by the heat supply basis select's
        /// capture callback.
        /// </summary>
        private MudSelect<string> _heatSupplyBasisSelect;

        #endregion

        #region Rendering

        /// <summary>
        /// These four constants hold inline SVG markup handed to MudBlazor icon parameters: undo
        /// and redo go to the toolbar buttons, add goes to the comment button's StartIcon, and
        /// delete goes to each comment row's remove button.
        /// </summary>
        private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
        private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
        private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
        private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        /// <summary>
        /// Each pair holds the string stored in bld.BuildingType and the localizer key for its
        /// visible label, and array order is dropdown order. ".STYPE." is the only value that
        /// enables the dwellings field in RenderBuildingSection.
        /// </summary>
        private static readonly (string Value, string TextKey)[] BuildingTypeOptions =
        {
            (".FTYPE.", "OPT_BTYPE_DETACHED"),
            (".STYPE.", "OPT_BTYPE_TERRACED"),
            (".ETYPE.", "OPT_BTYPE_APARTMENT"),
            (".LTYPE.", "OPT_BTYPE_WAREHOUSE"),
            (".ATYPE.", "OPT_BTYPE_OTHER"),
        };

        /// <summary>
        /// Same pairing for the heat supply select. Choosing ".SUP_EL." makes
        /// RenderHeatSupplySection add the heat distribution checkbox on the next render.
        /// </summary>
        private static readonly (string Value, string TextKey)[] HeatSupplyOptions =
        {
            (".SUP_BOILER.", "OPT_HSUPPLY_BOILER"),
            (".SUP_DH.", "OPT_HSUPPLY_DISTRICT"),
            (".SUP_BLOCK.", "OPT_HSUPPLY_BLOCK"),
            (".SUP_EL.", "OPT_HSUPPLY_ELECTRIC"),
        };

        /// <summary>
        /// Sequence numbers on one builder must be stable from render to render so the diff can
        /// match components, and each nested RenderFragment numbers its own frames from 0. The
        /// title and toolbar are emitted before the model checks, so they appear even when there is
        /// nothing to edit.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The browser title comes from the localizer key PAGE_BUILDING, looked up on each
            // render.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Loc["PAGE_BUILDING"].Value)));
            builder.CloseComponent();

            // The toolbar goes into the "page-toolbar" section, so it appears wherever a matching
            // SectionOutlet sits in the layout. Because RenderToolbar runs again on every page
            // render, the button states and tooltips follow the undo stack.
            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionName", "page-toolbar");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderToolbar);
            builder.CloseComponent();

            // With no model loaded, the page shows only an info alert built from a prefix, a link
            // and a suffix. It returns before any code reads State.Model.
            if (State.Model == null)
            {
                builder.OpenComponent<MudAlert>(6);
                builder.AddComponentParameter(7, "Severity", Severity.Info);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(0, Loc["MSG_NO_MODEL_PREFIX"].Value);
                    alert.OpenComponent<MudLink>(1);
                    alert.AddComponentParameter(2, "Href", "");
                    alert.AddAttribute(3, "ChildContent", (RenderFragment)(link => link.AddContent(4, Loc["MSG_NO_MODEL_LINK"].Value)));
                    alert.CloseComponent();
                    alert.AddContent(5, Loc["MSG_NO_MODEL_SUFFIX"].Value);
                }));
                builder.CloseComponent();
                return;
            }

            // Every change handler below captures bld, so a handler acts on the building instance
            // that was current when this render ran.
            var bld = State.Model.Building;
            // A model without a building element gets a warning alert and no editors. The
            // State.Model!.Building! dereferences in the RecBld helpers depend on this return,
            // because handlers only exist once a building has been rendered.
            if (bld == null)
            {
                builder.OpenComponent<MudAlert>(9);
                builder.AddComponentParameter(10, "Severity", Severity.Warning);
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(alert => alert.AddContent(12, Loc["MSG_NO_BUILDING_ELEMENT"].Value)));
                builder.CloseComponent();
                return;
            }

            // The name editor sits in a FieldHelp at sequence 13, which takes 13 to 16, so the
            // grid starts at 17. Its handler passes the old bld.Name before the assignment, so the
            // recorded old value comes from before the edit; it then flushes and re-renders.
            RenderFieldHelp(builder, 13, "FIELD_NAME", help =>
            {
                help.OpenComponent<EditableLabel>(0);
                help.AddComponentParameter(1, "Typo", Typo.h5);
                help.AddComponentParameter(2, "Class", "mb-4");
                help.AddComponentParameter(3, "Label", "Projektnavn");
                help.AddComponentParameter(4, "Value", State.Model!.Name);
                help.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    RecBldStr("Projektnavn", "id", v, bld.Name);
                    bld.Name = v;
                    FlushEdit();
                    Changed();
                }));
                help.CloseComponent();
            });

            // Two columns, each with xs 12 and md 6, stack on narrow screens and sit side by side
            // from the md breakpoint. Cards within a column use sequences 0 and 5 because
            // RenderCard takes seq to seq+2.
            builder.OpenComponent<MudGrid>(17);
            builder.AddComponentParameter(18, "Spacing", 3);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(grid =>
            {
                RenderItem(grid, 0, 12, "md", 6, column =>
                {
                    RenderCard(column, 0, "SECTION_BUILDING", card => RenderBuildingSection(card, bld));
                    RenderCard(column, 5, "SECTION_HEAT_SUPPLY", card => RenderHeatSupplySection(card, bld));
                });
                RenderItem(grid, 4, 12, "md", 6, column =>
                {
                    RenderCard(column, 0, "SECTION_DESCRIPTION", RenderDescriptionSection);
                    // Only the comments card passes header actions, which places the add button in
                    // that card's header.
                    RenderCard(column, 5, "SECTION_COMMENTS", RenderCommentsSection, RenderAddCommentButton);
                });
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the undo and redo buttons, each inside a tooltip that describes the entry on top
        /// of its stack. Each top is read once per render. When it is null, the tooltip falls back
        /// to fixed text, and CanUndo or CanRedo disables the button.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            var undoTop = _undoStack.UndoTop;
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", undoTop != null
                ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})"
                : "Intet at fortryde");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tip => RenderHistoryButton(tip, UndoIcon, !_undoStack.CanUndo, Undo)));
            builder.CloseComponent();

            // The redo tooltip shows the field key and only the entry's NewValue, while the undo
            // tooltip above shows both old and new.
            var redoTop = _undoStack.RedoTop;
            builder.OpenComponent<MudTooltip>(3);
            builder.AddComponentParameter(4, "Text", redoTop != null
                ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})"
                : "Intet at gentage");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(tip => RenderHistoryButton(tip, RedoIcon, !_undoStack.CanRedo, Redo)));
            builder.CloseComponent();
        }

        /// <summary>
        /// onClick is a Func&lt;Task&gt;, so the EventCallback awaits the async Undo or Redo
        /// handler. Because the receiver is this page, the page re-renders after the task finishes.
        /// </summary>
        private void RenderHistoryButton(RenderTreeBuilder builder, string icon, bool disabled, Func<Task> onClick)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "Icon", icon);
            builder.AddComponentParameter(2, "Color", Color.Inherit);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "Disabled", disabled);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fills the building card with the type select followed by five two-column grids. The
        /// grids use sequences 4, 10, 16, 22 and 28, six apart, which covers the four numbers
        /// RenderGrid takes. Items inside a grid step 0, 4, 8 because RenderItem takes four.
        /// </summary>
        private void RenderBuildingSection(RenderTreeBuilder builder, BuildingWrapper bld)
        {
            // The select has no blur handler, so this handler records, assigns and flushes in one
            // step. Calling Changed re-renders the card, which re-evaluates the dwellings field's
            // Disabled flag against the new type.
            RenderFieldHelp(builder, 0, "FIELD_BUILDING_TYPE", help => RenderSelect(help, "FIELD_BUILDING_TYPE", bld.BuildingType,
                v =>
                {
                    RecBldStr(Loc["FIELD_BUILDING_TYPE"], "has_btype", v, bld.BuildingType);
                    bld.BuildingType = v;
                    FlushEdit();
                    Changed();
                },
                BuildingTypeOptions, select => _buildingTypeSelect = select));

            RenderGrid(builder, 4, 2, "mb-2", grid =>
            {
                RenderItem(grid, 0, 6, item => RenderFieldHelp(item, 0, "FIELD_DWELLINGS", help =>
                {
                    // Dwellings is stored as int but edited through a long field, so it is widened
                    // to long for the value and for validation.
                    help.OpenComponent<BeNumericField<long>>(0);
                    AddNumericFieldDefaults(help, "FIELD_DWELLINGS");
                    help.AddComponentParameter(6, "Value", (long)bld.Dwellings);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<long>(this, v =>
                    {
                        // Unlike the other numeric fields, this handler corrects the typed value
                        // at once and narrows it to int. The recorded value and the stored value
                        // are therefore the corrected count, not the raw input.
                        int dwellings = (int)Validation.Correct(v, BuildingLimits.Dwellings);
                        RecBldInt(Loc["FIELD_DWELLINGS"], "dwellings", dwellings, bld.Dwellings);
                        bld.Dwellings = dwellings;
                        Changed();
                    }));
                    // Error and ErrorText are computed from the stored value on every render. The
                    // message shows as soon as an out-of-range value is stored and clears when a
                    // corrected value comes back.
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid((long)bld.Dwellings, BuildingLimits.Dwellings));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText((long)bld.Dwellings, BuildingLimits.Dwellings));
                    // On blur, the stored count goes through Correct again and is written back,
                    // and CorrectOnBlur then flushes and re-renders.
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() => bld.Dwellings = Validation.Correct(bld.Dwellings, BuildingLimits.Dwellings)));
                    // The field is enabled only while the type equals ".STYPE."; any other type,
                    // including an unset one, makes the comparison true and disables it.
                    help.AddComponentParameter(12, "Disabled", bld.BuildingType != ".STYPE.");
                    help.CloseComponent();
                }));
                RenderItem(grid, 4, 6, item => RenderFieldHelp(item, 0, "FIELD_ROTATION", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_ROTATION");
                    help.AddComponentParameter(6, "Value", bld.Rotation);
                    // The typed value is recorded and stored as entered. Range checks are left to
                    // the Error parameters and to the blur correction, and FlushEdit is called
                    // only from the blur path.
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        RecBldDbl(Loc["FIELD_ROTATION"], "rotation", "F0", v, bld.Rotation);
                        bld.Rotation = v;
                        Changed();
                    }));
                    // F0 makes the field show whole numbers, which matches the F0 display strings
                    // given to RecBldDbl.
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.Rotation, BuildingLimits.Rotation));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.Rotation, BuildingLimits.Rotation));
                    // On blur, the current value is corrected, the pair from stored value to
                    // corrected value is recorded, and the result is assigned. When the value is
                    // already in range, both values in the pair are equal, and RecordField is
                    // still called with them.
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.Rotation, BuildingLimits.Rotation);
                        RecBldDbl(Loc["FIELD_ROTATION"], "rotation", "F0", corrected, bld.Rotation);
                        bld.Rotation = corrected;
                    }));
                    help.CloseComponent();
                }));
            });

            RenderGrid(builder, 10, 2, "mb-2", grid =>
            {
                RenderItem(grid, 0, 6, item => RenderFieldHelp(item, 0, "FIELD_HEATED_AREA", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_HEATED_AREA");
                    help.AddComponentParameter(6, "Value", bld.HeatedArea);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // Heated area follows the rotation pattern: raw value stored on change,
                        // errors shown on render, correction and a new record on blur.
                        RecBldDbl(Loc["FIELD_HEATED_AREA"], "ae", "F0", v, bld.HeatedArea);
                        bld.HeatedArea = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.HeatedArea, BuildingLimits.HeatedArea));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.HeatedArea, BuildingLimits.HeatedArea));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.HeatedArea, BuildingLimits.HeatedArea);
                        RecBldDbl(Loc["FIELD_HEATED_AREA"], "ae", "F0", corrected, bld.HeatedArea);
                        bld.HeatedArea = corrected;
                    }));
                    help.CloseComponent();
                }));
                RenderItem(grid, 4, 6, item => RenderFieldHelp(item, 0, "FIELD_HEATED_BASEMENT", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_HEATED_BASEMENT");
                    help.AddComponentParameter(6, "Value", bld.HeatedBasement);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // Same edit, record and blur-correction cycle as heated area, under its
                        // own xTag.
                        RecBldDbl(Loc["FIELD_HEATED_BASEMENT"], "ae3", "F0", v, bld.HeatedBasement);
                        bld.HeatedBasement = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.HeatedBasement, BuildingLimits.HeatedBasement));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.HeatedBasement, BuildingLimits.HeatedBasement));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.HeatedBasement, BuildingLimits.HeatedBasement);
                        RecBldDbl(Loc["FIELD_HEATED_BASEMENT"], "ae3", "F0", corrected, bld.HeatedBasement);
                        bld.HeatedBasement = corrected;
                    }));
                    help.AddComponentParameter(12, "id", "Hello");
                    help.CloseComponent();
                }));
            });

            RenderGrid(builder, 16, 2, "mb-2", grid =>
            {
                RenderItem(grid, 0, 6, item => RenderFieldHelp(item, 0, "FIELD_OTHER_AREA", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_OTHER_AREA");
                    help.AddComponentParameter(6, "Value", bld.OtherArea);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // Same cycle again for the other-area field, under its own xTag.
                        RecBldDbl(Loc["FIELD_OTHER_AREA"], "ae2", "F0", v, bld.OtherArea);
                        bld.OtherArea = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.OtherArea, BuildingLimits.OtherArea));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.OtherArea, BuildingLimits.OtherArea));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.OtherArea, BuildingLimits.OtherArea);
                        RecBldDbl(Loc["FIELD_OTHER_AREA"], "ae2", "F0", corrected, bld.OtherArea);
                        bld.OtherArea = corrected;
                    }));
                    help.CloseComponent();
                }));
                RenderItem(grid, 4, 6, item => RenderFieldHelp(item, 0, "FIELD_GROSS_AREA", help =>
                {
                    // Gross area repeats the numeric defaults inline instead of calling
                    // AddNumericFieldDefaults, with the Filled variant and ReadOnly. It has no
                    // ValueChanged or blur handler, so it only displays bld.GrossArea and never
                    // records a change.
                    help.OpenComponent<BeNumericField<double>>(0);
                    help.AddComponentParameter(1, "Variant", Variant.Filled);
                    help.AddComponentParameter(2, "ShrinkLabel", true);
                    help.AddComponentParameter(3, "Margin", Margin.Dense);
                    help.AddComponentParameter(4, "HideSpinButtons", true);
                    help.AddComponentParameter(5, "Label", Loc["FIELD_GROSS_AREA"].Value);
                    help.AddComponentParameter(6, "Value", bld.GrossArea);
                    help.AddComponentParameter(7, "ReadOnly", true);
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Style", "input-right;");
                    help.CloseComponent();
                }));
            });

            RenderGrid(builder, 22, 2, "mb-2", grid =>
            {
                RenderItem(grid, 0, 6, item => RenderFieldHelp(item, 0, "FIELD_FOOTPRINT_AREA", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_FOOTPRINT_AREA");
                    help.AddComponentParameter(6, "Value", bld.FootprintArea);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // Footprint area uses the same cycle. Its value also feeds the
                        // FootprintExceedsStoriesArea check read further down in this grid.
                        RecBldDbl(Loc["FIELD_FOOTPRINT_AREA"], "ae4", "F0", v, bld.FootprintArea);
                        bld.FootprintArea = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.FootprintArea, BuildingLimits.FootprintArea));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.FootprintArea, BuildingLimits.FootprintArea));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.FootprintArea, BuildingLimits.FootprintArea);
                        RecBldDbl(Loc["FIELD_FOOTPRINT_AREA"], "ae4", "F0", corrected, bld.FootprintArea);
                        bld.FootprintArea = corrected;
                    }));
                    help.CloseComponent();
                }));
                RenderItem(grid, 4, 6, item => RenderFieldHelp(item, 0, "FIELD_HEAT_CAPACITY", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_HEAT_CAPACITY");
                    help.AddComponentParameter(6, "Value", bld.HeatCapacity);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        RecBldDbl(Loc["FIELD_HEAT_CAPACITY"], "heat_cap", "F0", v, bld.HeatCapacity);
                        bld.HeatCapacity = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.HeatCapacity, BuildingLimits.HeatCapacity));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.HeatCapacity, BuildingLimits.HeatCapacity));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.HeatCapacity, BuildingLimits.HeatCapacity);
                        RecBldDbl(Loc["FIELD_HEAT_CAPACITY"], "heat_cap", "F0", corrected, bld.HeatCapacity);
                        bld.HeatCapacity = corrected;
                    }));
                    help.CloseComponent();
                }));
                // When the flag is set, a full-width item at sequence 8, after the items at 0 and
                // 4, shows an error alert. StoriesArea is formatted with F0 and passed as the
                // localizer's format argument, so 152.7 appears as "153".
                if (bld.FootprintExceedsStoriesArea)
                {
                    RenderItem(grid, 8, 12, item =>
                    {
                        item.OpenComponent<MudAlert>(0);
                        item.AddComponentParameter(1, "Severity", Severity.Error);
                        item.AddComponentParameter(2, "Dense", true);
                        item.AddComponentParameter(3, "Variant", Variant.Outlined);
                        item.AddAttribute(4, "ChildContent", (RenderFragment)(alert =>
                            alert.AddContent(5, Loc["VAL_FOOTPRINT_GT_HEATED", bld.StoriesArea.ToString("F0")].Value)));
                        item.CloseComponent();
                    });
                }
            });

            RenderGrid(builder, 28, 2, null, grid =>
            {
                // The last grid has three items of xs 4, which fill the twelve columns in one row.
                // No CSS class is passed, so RenderGrid skips its Class parameter.
                RenderItem(grid, 0, 4, item => RenderFieldHelp(item, 0, "FIELD_USAGE_HOURS", help =>
                {
                    help.OpenComponent<BeNumericField<double>>(0);
                    AddNumericFieldDefaults(help, "FIELD_USAGE_HOURS");
                    help.AddComponentParameter(6, "Value", bld.UsageHoursPerWeek);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        RecBldDbl(Loc["FIELD_USAGE_HOURS"], "tb", "F0", v, bld.UsageHoursPerWeek);
                        bld.UsageHoursPerWeek = v;
                        Changed();
                    }));
                    help.AddComponentParameter(8, "Format", "F0");
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.UsageHoursPerWeek, BuildingLimits.UsageHoursPerWeek));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.UsageHoursPerWeek, BuildingLimits.UsageHoursPerWeek));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.UsageHoursPerWeek, BuildingLimits.UsageHoursPerWeek);
                        RecBldDbl(Loc["FIELD_USAGE_HOURS"], "tb", "F0", corrected, bld.UsageHoursPerWeek);
                        bld.UsageHoursPerWeek = corrected;
                    }));
                    help.CloseComponent();
                }));
                RenderItem(grid, 4, 4, item => RenderFieldHelp(item, 0, "FIELD_START_HOUR", help =>
                {
                    // Start and end hours are int fields recorded through RecBldInt. No Format
                    // parameter is set, so sequence 8 is left free in these two blocks.
                    help.OpenComponent<BeNumericField<int>>(0);
                    AddNumericFieldDefaults(help, "FIELD_START_HOUR");
                    help.AddComponentParameter(6, "Value", bld.StartHour);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, v =>
                    {
                        RecBldInt(Loc["FIELD_START_HOUR"], "start_time", v, bld.StartHour);
                        bld.StartHour = v;
                        Changed();
                    }));
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.StartHour, BuildingLimits.StartHour));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.StartHour, BuildingLimits.StartHour));
                    // The blur correction records the pair from stored hour to corrected hour
                    // before assigning, the same order the double fields use.
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        var corrected = Validation.Correct(bld.StartHour, BuildingLimits.StartHour);
                        RecBldInt(Loc["FIELD_START_HOUR"], "start_time", corrected, bld.StartHour);
                        bld.StartHour = corrected;
                    }));
                    help.CloseComponent();
                }));
                RenderItem(grid, 8, 4, item => RenderFieldHelp(item, 0, "FIELD_END_HOUR", help =>
                {
                    help.OpenComponent<BeNumericField<int>>(0);
                    AddNumericFieldDefaults(help, "FIELD_END_HOUR");
                    help.AddComponentParameter(6, "Value", bld.EndHour);
                    help.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, v =>
                    {
                        RecBldInt(Loc["FIELD_END_HOUR"], "end_time", v, bld.EndHour);
                        bld.EndHour = v;
                        Changed();
                    }));
                    help.AddComponentParameter(9, "Error", Validation.IsInvalid(bld.EndHour, BuildingLimits.EndHour));
                    help.AddComponentParameter(10, "ErrorText", Validation.GetErrorText(bld.EndHour, BuildingLimits.EndHour));
                    help.AddComponentParameter(11, "OnBlur", CorrectOnBlur(() =>
                    {
                        // End hour has its own limits entry and goes through the same correct,
                        // record, assign order as start hour.
                        var corrected = Validation.Correct(bld.EndHour, BuildingLimits.EndHour);
                        RecBldInt(Loc["FIELD_END_HOUR"], "end_time", corrected, bld.EndHour);
                        bld.EndHour = corrected;
                    }));
                    help.CloseComponent();
                }));
            });
        }

        /// <summary>
        /// Fills the heat supply card with the basis select, an optional distribution checkbox, a
        /// caption and seven contribution checkboxes. The conditional checkbox at sequence 4 takes
        /// 4 to 7 through RenderFieldHelp, so the caption keeps sequence 8 whether or not the
        /// checkbox renders.
        /// </summary>
        private void RenderHeatSupplySection(RenderTreeBuilder builder, BuildingWrapper bld)
        {
            // Like the type select, this select records, assigns and flushes at once and then
            // re-renders, which re-evaluates the ".SUP_EL." check below.
            RenderFieldHelp(builder, 0, "FIELD_HEAT_SUPPLY_BASIS", help => RenderSelect(help, "FIELD_HEAT_SUPPLY_BASIS", bld.HeatSupply,
                v =>
                {
                    RecBldStr(Loc["FIELD_HEAT_SUPPLY_BASIS"], "basic_heat_supply", v, bld.HeatSupply);
                    bld.HeatSupply = v;
                    FlushEdit();
                    Changed();
                },
                HeatSupplyOptions, select => _heatSupplyBasisSelect = select));

            // Shown only for the ".SUP_EL." basis. Picking or leaving that option adds or removes
            // the checkbox on the next render. Nothing resets bld.HeatDistribution when the
            // checkbox is hidden.
            if (bld.HeatSupply == ".SUP_EL.")
            {
                RenderCheckBox(builder, 4, "FIELD_HEAT_DISTRIBUTION", "heat_dist",
                    () => bld.HeatDistribution, v => bld.HeatDistribution = v, "mb-2");
            }

            builder.OpenComponent<MudText>(8);
            builder.AddComponentParameter(9, "Typo", Typo.caption);
            builder.AddComponentParameter(10, "Class", "mt-2 mb-1");
            builder.AddComponentParameter(11, "Color", Color.Secondary);
            // The caption text comes from the localizer key CAPTION_HEAT_CONTRIBUTIONS and heads
            // the checkbox grid below it.
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, Loc["CAPTION_HEAT_CONTRIBUTIONS"].Value)));
            builder.CloseComponent();

            // Each item has xs 12 and sm 6, which gives two checkboxes per row from sm upward, and
            // items step by four for RenderItem. Each getter and setter pair targets one boolean
            // on bld, and the xTag string is passed through to the record.
            RenderGrid(builder, 13, 1, null, grid =>
            {
                RenderItem(grid, 0, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_ELECTRIC_RAD", "sup_heating",
                    () => bld.SupplementaryHeating, v => bld.SupplementaryHeating = v));
                RenderItem(grid, 4, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_WOOD_STOVE", "sup_oven",
                    () => bld.SupplementaryOven, v => bld.SupplementaryOven = v));
                RenderItem(grid, 8, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_SOLAR_THERMAL", "solarpanel",
                    () => bld.SolarCollector, v => bld.SolarCollector = v));
                RenderItem(grid, 12, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_PUMP", "heatpump",
                    () => bld.HeatPump, v => bld.HeatPump = v));
                RenderItem(grid, 16, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_PV", "pv_panel",
                    () => bld.PvPanel, v => bld.PvPanel = v));
                RenderItem(grid, 20, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_WIND", "windmill",
                    () => bld.Windmill, v => bld.Windmill = v));
                RenderItem(grid, 24, 12, "sm", 6, item => RenderCheckBox(item, 0, "CHECK_HEAT_BATTERY", "battery",
                    () => bld.Battery, v => bld.Battery = v));
            });
        }

        /// <summary>
        /// Description may be null. Every field reads it through ?. and shows "" in that case, and
        /// ChangeDescription creates it on the first edit through EnsureDescription.
        /// </summary>
        private void RenderDescriptionSection(RenderTreeBuilder builder)
        {
            // The label text and the help key both come from FIELD_DESC_BBR, and the handler
            // passes bbr as its xTag.
            RenderFieldHelp(builder, 0, "FIELD_DESC_BBR", help => RenderTextField(help, 0, "mb-3", Loc["FIELD_DESC_BBR"].Value,
                State.Model!.Description?.Bbr ?? "",
                v => ChangeDescription("FIELD_DESC_BBR", "bbr", d => d.Bbr, (d, value) => d.Bbr = value, v)));

            RenderFieldHelp(builder, 4, "FIELD_DESC_OWNER", help => RenderTextField(help, 0, "mb-3", Loc["FIELD_DESC_OWNER"].Value,
                State.Model!.Description?.Owner ?? "",
                v => ChangeDescription("FIELD_DESC_OWNER", "owner", d => d.Owner, (d, value) => d.Owner = value, v)));

            // This bold caption serves as the heading for the three address lines, which are
            // rendered with a null label.
            builder.OpenComponent<MudText>(8);
            builder.AddComponentParameter(9, "Typo", Typo.caption);
            builder.AddComponentParameter(10, "Class", "mb-1");
            builder.AddComponentParameter(11, "Color", Color.Secondary);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenElement(0, "b");
                text.AddContent(1, Loc["FIELD_DESC_ADDRESS"].Value);
                text.CloseElement();
            }));
            builder.CloseComponent();

            // Only the first address line is wrapped in FieldHelp. All three lines record under
            // the FIELD_DESC_ADDRESS key and differ only in xTag. FieldHelp at 13 takes 13 to 16,
            // and the plain text fields at 17 and 25 each take eight numbers, seq to seq+7.
            RenderFieldHelp(builder, 13, "FIELD_DESC_ADDRESS", help => RenderTextField(help, 0, "mb-2", null,
                State.Model!.Description?.Addr1 ?? "",
                v => ChangeDescription("FIELD_DESC_ADDRESS", "addr1", d => d.Addr1, (d, value) => d.Addr1 = value, v)));

            RenderTextField(builder, 17, "mb-2", null,
                State.Model!.Description?.Addr2 ?? "",
                v => ChangeDescription("FIELD_DESC_ADDRESS", "addr2", d => d.Addr2, (d, value) => d.Addr2 = value, v));

            RenderTextField(builder, 25, null, null,
                State.Model!.Description?.Addr3 ?? "",
                v => ChangeDescription("FIELD_DESC_ADDRESS", "addr3", d => d.Addr3, (d, value) => d.Addr3 = value, v));
        }

        /// <summary>
        /// The button's OnClick has this page as receiver, so the page re-renders after AddComment
        /// returns.
        /// </summary>
        private void RenderAddCommentButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "StartIcon", AddIcon);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddComment));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Loc["BTN_ADD_COMMENT"].Value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders each comment line as a row with a three-line text field and a delete button.
        /// When Comments is null or has no lines, it renders a placeholder text instead.
        /// </summary>
        private void RenderCommentsSection(RenderTreeBuilder builder)
        {
            var comments = State.Model!.Comments;
            // The property pattern is false for a null Comments, a null Lines or a count of zero,
            // and all three cases fall through to the placeholder.
            if (comments?.Lines is { Count: > 0 })
            {
                foreach (var line in comments.Lines)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "d-flex align-start gap-1 mb-2");
                    // Every row reuses the same sequence numbers, so keying by the line's Uid lets
                    // the diff match rows to lines when a line is inserted or removed in the
                    // middle.
                    builder.SetKey(line.Uid);
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "flex-grow-1");
                    RenderFieldHelp(builder, 4, "FIELD_COMMENT", help =>
                    {
                        help.OpenComponent<MudTextField<string>>(0);
                        help.AddComponentParameter(1, "Variant", Variant.Outlined);
                        help.AddComponentParameter(2, "ShrinkLabel", true);
                        help.AddComponentParameter(3, "Margin", Margin.Dense);
                        help.AddComponentParameter(4, "Class", "flex-grow-1");
                        help.AddComponentParameter(5, "Lines", 3);
                        help.AddComponentParameter(6, "spellcheck", "true");
                        help.AddComponentParameter(7, "Label", Loc["FIELD_COMMENT"].Value);
                        help.AddComponentParameter(8, "Value", line.Text);
                        help.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                        {
                            // Comment edits call RecordField directly with the "LINE" kind and the
                            // line's Uid. line.Text is read before the assignment below, so the
                            // record holds the text from before the edit.
                            RecordField(Loc["FIELD_COMMENT"], line.Text, v, line.Uid, "LINE", "id", line.Text, v);
                            line.Text = v;
                            FlushEdit();
                            Changed();
                        }));
                        help.CloseComponent();
                    });
                    builder.CloseElement();
                    builder.OpenComponent<MudIconButton>(8);
                    builder.AddComponentParameter(9, "Icon", DeleteIcon);
                    builder.AddComponentParameter(10, "Color", Color.Error);
                    builder.AddComponentParameter(11, "Size", Size.Small);
                    // Each delete callback closes over its own loop variable, so the button passes
                    // its own line to RemoveComment.
                    builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveComment(line)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            else
            {
                // The placeholder's sequences 13 to 17 sit apart from the row's 0 to 12, because
                // the two branches share this builder.
                builder.OpenComponent<MudText>(13);
                builder.AddComponentParameter(14, "Typo", Typo.body2);
                builder.AddComponentParameter(15, "Color", Color.Secondary);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, Loc["MSG_NO_COMMENTS"].Value)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Wraps content in a FieldHelp keyed by this page's PageId and the given field id. It
        /// takes seq to seq+3; for example, seq 13 uses 13, 14, 15 and 16, so consecutive calls
        /// need to be at least four apart.
        /// </summary>
        private void RenderFieldHelp(RenderTreeBuilder builder, int seq, string fieldId, RenderFragment content)
        {
            builder.OpenComponent<FieldHelp>(seq);
            builder.AddComponentParameter(seq + 1, "PageId", PageId);
            builder.AddComponentParameter(seq + 2, "FieldId", fieldId);
            builder.AddAttribute(seq + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a card with a bold localized title. It takes seq to seq+2 on the outer builder,
        /// and the header and content frames inside are numbered locally within the card fragment.
        /// </summary>
        private void RenderCard(RenderTreeBuilder builder, int seq, string titleKey, RenderFragment content, RenderFragment? actions = null)
        {
            builder.OpenComponent<MudCard>(seq);
            builder.AddComponentParameter(seq + 1, "Class", "mb-3");
            builder.AddAttribute(seq + 2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(0);
                    header.AddComponentParameter(1, "Typo", Typo.subtitle1);
                    header.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                    {
                        text.OpenElement(0, "b");
                        text.AddContent(1, Loc[titleKey].Value);
                        text.CloseElement();
                    }));
                    header.CloseComponent();
                }));
                // CardHeaderActions is set only when actions is given, so cards without actions
                // leave that parameter unset.
                if (actions != null)
                    card.AddAttribute(2, "CardHeaderActions", actions);
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(3);
                card.AddAttribute(4, "ChildContent", content);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Takes seq to seq+3. When cssClass is null, Class is skipped and seq+2 stays unused; for
        /// example, seq 28 with a null class emits 28, 29 and 31.
        /// </summary>
        private static void RenderGrid(RenderTreeBuilder builder, int seq, int spacing, string? cssClass, RenderFragment content)
        {
            builder.OpenComponent<MudGrid>(seq);
            builder.AddComponentParameter(seq + 1, "Spacing", spacing);
            if (cssClass != null)
                builder.AddComponentParameter(seq + 2, "Class", cssClass);
            builder.AddAttribute(seq + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Passes a null breakpoint, so the main overload sets only xs and ignores size.
        /// </summary>
        private static void RenderItem(RenderTreeBuilder builder, int seq, int xs, RenderFragment content)
            => RenderItem(builder, seq, xs, null, 0, content);

        /// <summary>
        /// The breakpoint string is used directly as the parameter name. For example,
        /// RenderItem(grid, 4, 12, "sm", 6) emits the item at 4, xs=12 at 5, sm=6 at 6 and the
        /// content at 7.
        /// </summary>
        private static void RenderItem(RenderTreeBuilder builder, int seq, int xs, string? breakpoint, int size, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(seq);
            builder.AddComponentParameter(seq + 1, "xs", xs);
            if (breakpoint != null)
                builder.AddComponentParameter(seq + 2, breakpoint, size);
            builder.AddAttribute(seq + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds an outlined, full-width select with one localized item per option. ValueChanged
        /// has this page as receiver, so the page re-renders after onChanged even though the
        /// select's own render is separate.
        /// </summary>
        private void RenderSelect(RenderTreeBuilder builder, string labelKey, string value, Action<string> onChanged,
            (string Value, string TextKey)[] options, Action<MudSelect<string>> capture)
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "Margin", Margin.Dense);
            builder.AddComponentParameter(3, "Label", Loc[labelKey].Value);
            builder.AddComponentParameter(4, "Value", value);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
            builder.AddComponentParameter(6, "FullWidth", true);
            builder.AddComponentParameter(7, "Class", "mb-3");
            builder.AddComponentParameter(8, "Adornment", Adornment.End);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(items =>
            {
                // Every item reuses sequences 10 to 13 inside the ChildContent fragment. Item
                // order follows the static array, which stays the same from render to render.
                foreach (var option in options)
                {
                    items.OpenComponent<MudSelectItem<string>>(10);
                    items.AddComponentParameter(11, "Value", option.Value);
                    items.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, Loc[option.TextKey].Value)));
                    items.CloseComponent();
                }
            }));
            // The reference capture at 14 gives the rendered MudSelect instance to the caller's
            // setter, which stores it in one of the component fields.
            builder.AddComponentReferenceCapture(14, component => capture((MudSelect<string>)component));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes sequences 1 to 5 onto a numeric field that is already open. The caller must open
        /// the component at 0 and continue from 6; otherwise the sequences collide.
        /// </summary>
        private void AddNumericFieldDefaults(RenderTreeBuilder builder, string labelKey)
        {
            builder.AddComponentParameter(1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(2, "ShrinkLabel", true);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "HideSpinButtons", true);
            builder.AddComponentParameter(5, "Label", Loc[labelKey].Value);
        }

        /// <summary>
        /// Turns a correction action into a blur callback that runs the correction, then FlushEdit,
        /// then a re-render, in that order, and ignores the FocusEventArgs.
        /// </summary>
        private EventCallback<FocusEventArgs> CorrectOnBlur(Action correct) =>
            EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
            {
                correct();
                FlushEdit();
                Changed();
            });

        /// <summary>
        /// The label key is also the FieldHelp field id. The handler passes get() as the old value
        /// before set(v) runs, so the record holds the value from before the click.
        /// </summary>
        private void RenderCheckBox(RenderTreeBuilder builder, int seq, string labelKey, string xTag,
            Func<bool> get, Action<bool> set, string? cssClass = null)
        {
            RenderFieldHelp(builder, seq, labelKey, help =>
            {
                help.OpenComponent<MudCheckBox<bool>>(0);
                help.AddComponentParameter(1, "Label", Loc[labelKey].Value);
                help.AddComponentParameter(2, "Value", get());
                help.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v =>
                {
                    RecBldBool(Loc[labelKey], xTag, v, get());
                    set(v);
                    FlushEdit();
                    Changed();
                }));
                // Class is added only when cssClass is given; only the heat distribution checkbox
                // passes one.
                if (cssClass != null)
                    help.AddComponentParameter(4, "Class", cssClass);
                help.CloseComponent();
            });
        }

        /// <summary>
        /// Takes seq to seq+7 on the given builder. Class and Label are skipped when null, which
        /// leaves gaps at seq+4 or seq+5, while Value and ValueChanged keep fixed offsets.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int seq, string? cssClass, string? label, string value, Action<string> onChanged)
        {
            builder.OpenComponent<MudTextField<string>>(seq);
            builder.AddComponentParameter(seq + 1, "Variant", Variant.Outlined);
            builder.AddComponentParameter(seq + 2, "ShrinkLabel", true);
            builder.AddComponentParameter(seq + 3, "Margin", Margin.Dense);
            if (cssClass != null)
                builder.AddComponentParameter(seq + 4, "Class", cssClass);
            if (label != null)
                builder.AddComponentParameter(seq + 5, "Label", label);
            builder.AddComponentParameter(seq + 6, "Value", value);
            builder.AddComponentParameter(seq + 7, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared change path for description fields. EnsureDescription runs first, so the record
        /// gets a real Uid even when Description was null. get reads the old value before set
        /// writes v, and then the edit is flushed and the page re-rendered.
        /// </summary>
        private void ChangeDescription(string labelKey, string xTag, Func<DescriptWrapper, string> get,
            Action<DescriptWrapper, string> set, string v)
        {
            DescriptWrapper descript = State.Model!.EnsureDescription();
            RecordField(Loc[labelKey], get(descript), v, descript.Uid, "DESCRIPT", xTag, get(descript), v);
            set(descript, v);
            FlushEdit();
            Changed();
        }

        #endregion

        #region Handling state changes

        /// <summary>
        /// Trigger page level update.
        /// </summary>
        private void Changed() => StateHasChanged();
        #endregion

        #region Handling comments

        void AddComment()
        {
            // The structural record is made before the model changes, then the comment is added
            // and RebuildModel runs. No explicit Changed is needed, because the button's
            // EventCallback re-renders the page.
            RecordStructural("BTN_ADD_COMMENT");
            State.Model!.AddComment();
            RebuildModel();
        }

        private void RemoveComment(CommentLineWrapper line)
        {
            // Same order as adding: record, remove the line captured by the delete button,
            // rebuild.
            RecordStructural("BTN_DELETE_COMMENT");
            State.Model!.RemoveComment(line);
            RebuildModel();
        }
        #endregion

        #region Undo recording for building fields

        /// <summary>
        /// Records a building field change. The caller-passed new value is
        /// recorded directly rather than read back from the field after
        /// assignment.
        /// </summary>
        private void RecBldDbl(string fieldKey, string xTag, string fmt, double newV, double oldV)
        {
            // The display pair uses fmt in the current culture, while the stored pair uses
            // InvariantCulture at full precision. For example, 123.6 with "F0" records "124" for
            // display and "123.6" for storage, and the stored form keeps a dot even where the
            // culture uses a comma.
            RecordField(fieldKey, oldV.ToString(fmt), newV.ToString(fmt),
                State.Model!.Building!.Uid, "BUILDING", xTag,
                oldV.ToString(System.Globalization.CultureInfo.InvariantCulture),
                newV.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void RecBldInt(string fieldKey, string xTag, int newV, int oldV)
        {
            // Int values use the same ToString() text for both the display pair and the stored
            // pair.
            RecordField(fieldKey, oldV.ToString(), newV.ToString(),
                State.Model!.Building!.Uid, "BUILDING", xTag, oldV.ToString(), newV.ToString());
        }

        private void RecBldStr(string fieldKey, string xTag, string newV, string oldV)
        {
            // String values are passed through unchanged as both the display pair and the stored
            // pair.
            RecordField(fieldKey, oldV, newV, State.Model!.Building!.Uid, "BUILDING", xTag, oldV, newV);
        }

        private void RecBldBool(string fieldKey, string xTag, bool newV, bool oldV)
        {
            // Booleans are shown as check and cross marks and stored as ".T." and ".F.".
            RecordField(fieldKey, oldV ? "✓" : "✗", newV ? "✓" : "✗",
                State.Model!.Building!.Uid, "BUILDING", xTag, oldV ? ".T." : ".F.", newV ? ".T." : ".F.");
        }
        #endregion
        /// <summary>
        /// The localizer resolves labels, titles, messages and format-argument keys such as
        /// VAL_FOOTPRINT_GT_HEATED by key on each render.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> Loc { get; set; } = null!;
    }
}
