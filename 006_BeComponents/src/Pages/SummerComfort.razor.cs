/*
 * Renders a page for editing the model's single heated room (name, area, heat capacity and three
 * ventilation rates) and shows the hours above 27 °C and 28 °C taken from a calculation run. Each
 * field edit first passes the old and new values to RecordField or RecordRoomField, then writes to
 * the room wrapper, then calls Changed, which sets _dirty and re-renders. After every render,
 * OnAfterRenderAsync starts RecomputeOvertemp if four things hold: the license is valid, a room
 * exists, no run is in progress, and either the model is dirty or a different model instance is
 * loaded. The run parses two rows from the report XML. The license event subscription made on the
 * first render is removed in Dispose.
 */
using System.Globalization;
using System.Xml.Linq;
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BeLocalize;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Sommerkomfort — side for det opvarmede rum og timer med overtemperatur.
/// </summary>
[Route("/sommerkomfort")]
public class SummerComfort : BePageBase
{
    [Inject] private ILicenseService LicenseSvc { get; set; } = default!;
    [Inject] private ICalculationService BeCalcSvc { get; set; } = default!;
    [Inject] private BuildingValidationService Validation { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Passed to every FieldHelp component and matches the pageId in the ownership descriptor
    /// below.
    /// </summary>
    protected override string PageId => "SummerComfort";

    /// <summary>
    /// Starts true, so the first eligible render after the license check runs the calculation
    /// without waiting for an edit.
    /// </summary>
    private bool _dirty = true;
    /// <summary>
    /// Blocks a second run from starting while one is awaited, and shows the progress spinner.
    /// </summary>
    private bool _calculating;
    private bool _licenseValid;
    /// <summary>
    /// The model instance the last run was started for. It is compared by reference, so loading a
    /// different model object triggers a run even when _dirty is false.
    /// </summary>
    private Be05Model? _computedFor;
    /// <summary>
    /// Stays null until a report has been parsed. The chips appear only when both hour values have
    /// a value.
    /// </summary>
    private int? _hoursOver27;
    private int? _hoursOver28;
    /// <summary>
    /// When set, this is shown instead of the hour chips. It is cleared at the start of each run.
    /// </summary>
    private string? _calcError;

    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Static and shared by all instances of the page. It ties the page to HEATED_ROOM elements
    /// linked under BUILDING through has_heated_room.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        pageId:         "SummerComfort",
        elementTypes: ["HEATED_ROOM"],
        parentRefs: [("BUILDING", "has_heated_room")]);

    /// <summary>
    /// Icon markup strings. They are passed as the Icon parameter of MudIconButton and as the
    /// StartIcon of MudButton.
    /// </summary>
    private const string UndoIcon =
        "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";

    private const string RedoIcon =
        "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";

    private const string AddIcon =
        "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";

    private const string DeleteIcon =
        "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    // ── Rendering ───────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each RenderFragment lambda gets its own builder, so sequence numbers restart at 0 inside
        // each lambda and only need to be unique within one.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Loc["NAV_SUMMER_COMFORT"].Value)));
        builder.CloseComponent();

        // SectionContent puts the undo/redo toolbar into the layout's "page-toolbar" section
        // instead of rendering it inline here.
        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionName", "page-toolbar");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // With no model loaded, only the title, the toolbar and an info alert with a link to "./"
        // are rendered. The return prevents the reads of State.Model further down.
        if (State.Model is null)
        {
            builder.OpenComponent<MudAlert>(6);
            builder.AddComponentParameter(7, "Severity", Severity.Info);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(0, Loc["MSG_NO_MODEL_PREFIX"].Value);
                alert.AddContent(1, " ");
                alert.OpenComponent<MudLink>(2);
                alert.AddComponentParameter(3, "Href", "./");
                alert.AddAttribute(4, "ChildContent", (RenderFragment)(link => link.AddContent(5, Loc["MSG_NO_MODEL_LINK"].Value)));
                alert.CloseComponent();
                alert.AddContent(6, " ");
                alert.AddContent(7, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.h5);
        builder.AddComponentParameter(11, "Class", "mb-4");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, State.Model.Name)));
        builder.CloseComponent();

        // A single full-width grid item that holds the heated-room card.
        builder.OpenComponent<MudGrid>(14);
        builder.AddComponentParameter(15, "Spacing", 3);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(0);
                item.AddComponentParameter(1, "Outlined", true);
                item.AddComponentParameter(2, "Class", "pa-4");
                item.AddAttribute(3, "ChildContent", (RenderFragment)RenderHeatedRoomCard);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        // The top entries are read once per render, so the tooltip text shows the stack as it
        // stands at that render.
        var undoTop = _undoStack.UndoTop;
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", undoTop is not null
            ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} ? {undoTop.NewValue})"
            : "Intet at fortryde");
        // The button is disabled when CanUndo is false, but the tooltip still shows "Intet at
        // fortryde".
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tip => RenderToolbarButton(tip, UndoIcon, !_undoStack.CanUndo, Undo)));
        builder.CloseComponent();

        builder.AddContent(3, " ");

        var redoTop = _undoStack.RedoTop;
        builder.OpenComponent<MudTooltip>(4);
        builder.AddComponentParameter(5, "Text", redoTop is not null
            ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})"
            : "Intet at gentage");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(tip => RenderToolbarButton(tip, RedoIcon, !_undoStack.CanRedo, Redo)));
        builder.CloseComponent();
    }

    private void RenderToolbarButton(RenderTreeBuilder builder, string icon, bool disabled, Func<Task> onClick)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Color", Color.Inherit);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "Disabled", disabled);
        // The callback is created with this as its receiver, so the component re-renders after
        // onClick's task completes.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
    }

    private void RenderHeatedRoomCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, Loc["HR_HEADER"].Value)));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(6);
        builder.CloseComponent();
        // Shows the add button while no room exists and the delete button once one does. Only one
        // of them is rendered at a time.
        if (State.Model.HeatedRoom is null)
        {
            builder.OpenComponent<MudButton>(7);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "StartIcon", AddIcon);
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddHeatedRoom));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(button => button.AddContent(12, Loc["BTN_ADD_HEATED_ROOM"].Value)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudIconButton>(13);
            builder.AddComponentParameter(14, "Icon", DeleteIcon);
            builder.AddComponentParameter(15, "Color", Color.Error);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteHeatedRoom));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Captured in a local variable so every field lambda below closes over the same wrapper
        // instance.
        var room = State.Model.HeatedRoom;
        if (room is null)
        {
            builder.OpenComponent<MudAlert>(17);
            builder.AddComponentParameter(18, "Severity", Severity.Info);
            builder.AddComponentParameter(19, "Dense", true);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(alert => alert.AddContent(21, Loc["MSG_SUMMER_COMFORT_OFF"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(22);
        builder.AddComponentParameter(23, "Spacing", 3);
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
        {
            // The first column holds the name, area and heat capacity fields. The second holds the
            // three ventilation rates.
            RenderRoomColumn(grid, card =>
            {
                RenderFieldHelp(card, "FIELD_NAME", null, field => RenderNameField(field, room));
                // Every numeric field follows the same pattern. On change, it records old → new
                // and then assigns. On blur, it replaces the value with Validation.Correct's
                // result for the field's limit, records the change, and assigns. Recording before
                // assigning keeps the old value available for the record.
                RenderFieldHelp(card, "FIELD_HR_AREA", null, field => RenderNumberField(field, "FIELD_HR_AREA",
                    room.Area, "F1", BuildingLimits.HrArea,
                    v =>
                    {
                        RecordRoomField(room, "FIELD_HR_AREA", "area", "F1", room.Area, v);
                        room.Area = v;
                    },
                    () =>
                    {
                        var corrected = Validation.Correct(room.Area, BuildingLimits.HrArea);
                        RecordRoomField(room, "FIELD_HR_AREA", "area", "F1", room.Area, corrected);
                        room.Area = corrected;
                    }));
                RenderFieldHelp(card, "FIELD_HR_HEAT_CAP", null, field => RenderNumberField(field, "FIELD_HR_HEAT_CAP",
                    room.HeatCapacity, "F1", BuildingLimits.HrHeatCapacity,
                    v =>
                    {
                        RecordRoomField(room, "FIELD_HR_HEAT_CAP", "heat_cap", "F1", room.HeatCapacity, v);
                        room.HeatCapacity = v;
                    },
                    () =>
                    {
                        var corrected = Validation.Correct(room.HeatCapacity, BuildingLimits.HrHeatCapacity);
                        RecordRoomField(room, "FIELD_HR_HEAT_CAP", "heat_cap", "F1", room.HeatCapacity, corrected);
                        room.HeatCapacity = corrected;
                    },
                    helperKey: "HELP_HR_HEAT_CAP"));
            });
            RenderRoomColumn(grid, card =>
            {
                RenderFieldHelp(card, "FIELD_HR_VENT_BASIC", null, field => RenderNumberField(field, "FIELD_HR_VENT_BASIC",
                    room.VentBasic, "F2", BuildingLimits.HrVentFlow,
                    v =>
                    {
                        RecordRoomField(room, "FIELD_HR_VENT_BASIC", "vent_basic", "F2", room.VentBasic, v);
                        room.VentBasic = v;
                    },
                    () =>
                    {
                        var corrected = Validation.Correct(room.VentBasic, BuildingLimits.HrVentFlow);
                        RecordRoomField(room, "FIELD_HR_VENT_BASIC", "vent_basic", "F2", room.VentBasic, corrected);
                        room.VentBasic = corrected;
                    }));
                // Unlike area or heat capacity, the day and night fields also pass their limit to
                // FieldHelp.
                RenderFieldHelp(card, "FIELD_HR_VENT_DAY", BuildingLimits.HrVentFlowDay, field => RenderNumberField(field, "FIELD_HR_VENT_DAY",
                    room.VentDay, "F2", BuildingLimits.HrVentFlowDay,
                    v =>
                    {
                        RecordRoomField(room, "FIELD_HR_VENT_DAY", "vent_day", "F2", room.VentDay, v);
                        room.VentDay = v;
                        // The evening rate has no field on this page and always takes the same
                        // value as the day rate.
                        room.VentEvening = v;
                    },
                    () =>
                    {
                        var corrected = Validation.Correct(room.VentDay, BuildingLimits.HrVentFlowDay);
                        RecordRoomField(room, "FIELD_HR_VENT_DAY", "vent_day", "F2", room.VentDay, corrected);
                        room.VentDay = corrected;
                        // Copies the corrected day value, so the evening rate stays equal to the
                        // day rate after a blur correction too.
                        room.VentEvening = room.VentDay;
                    }));
                RenderFieldHelp(card, "FIELD_HR_VENT_NIGHT", BuildingLimits.HrVentFlowNight, field => RenderNumberField(field, "FIELD_HR_VENT_NIGHT",
                    room.VentNight, "F2", BuildingLimits.HrVentFlowNight,
                    v =>
                    {
                        RecordRoomField(room, "FIELD_HR_VENT_NIGHT", "vent_night", "F2", room.VentNight, v);
                        room.VentNight = v;
                    },
                    () =>
                    {
                        var corrected = Validation.Correct(room.VentNight, BuildingLimits.HrVentFlowNight);
                        RecordRoomField(room, "FIELD_HR_VENT_NIGHT", "vent_night", "F2", room.VentNight, corrected);
                        room.VentNight = corrected;
                    },
                    cssClass: null));
            });
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(25);
        builder.AddComponentParameter(26, "Class", "my-4");
        builder.CloseComponent();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "d-flex align-center flex-wrap gap-4");
        // The spinner is shown next to whichever status is rendered below it, not instead of it.
        if (_calculating)
        {
            builder.OpenComponent<MudProgressCircular>(29);
            builder.AddComponentParameter(30, "Size", Size.Small);
            builder.AddComponentParameter(31, "Indeterminate", true);
            builder.CloseComponent();
        }
        // The status shown follows a fixed priority: the license message first, then _calcError,
        // then the two chips. The chips appear only when both hour values are present.
        if (!_licenseValid)
        {
            builder.OpenComponent<MudText>(32);
            builder.AddComponentParameter(33, "Color", Color.Default);
            builder.AddComponentParameter(34, "Typo", Typo.body2);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, Loc["HR_HOURS_NEED_LICENSE"].Value)));
            builder.CloseComponent();
        }
        else if (_calcError is not null)
        {
            builder.OpenComponent<MudText>(37);
            builder.AddComponentParameter(38, "Color", Color.Error);
            builder.AddComponentParameter(39, "Typo", Typo.body2);
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, _calcError)));
            builder.CloseComponent();
        }
        else if (_hoursOver27.HasValue && _hoursOver28.HasValue)
        {
            RenderHoursChip(builder, Color.Warning, "HR_HOURS_OVER_27", _hoursOver27);
            RenderHoursChip(builder, Color.Error, "HR_HOURS_OVER_28", _hoursOver28);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// With xs 12 and md 6, the two columns sit side by side from the medium breakpoint up and
    /// stack on smaller screens.
    /// </summary>
    private static void RenderRoomColumn(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 6);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(4);
            item.AddComponentParameter(5, "Elevation", 0);
            item.AddComponentParameter(6, "Outlined", true);
            item.AddComponentParameter(7, "Class", "pa-4 h-100");
            item.AddAttribute(8, "ChildContent", content);
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Limit is added only when it is non-null, so FieldHelp keeps its own default for fields that
    /// pass none.
    /// </summary>
    private void RenderFieldHelp(RenderTreeBuilder builder, string fieldId, BuildingLimits.FieldLimit? limit, RenderFragment content)
    {
        builder.OpenComponent<FieldHelp>(0);
        builder.AddComponentParameter(1, "PageId", PageId);
        builder.AddComponentParameter(2, "FieldId", fieldId);
        if (limit is not null)
            builder.AddComponentParameter(3, "Limit", limit);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderNameField(RenderTreeBuilder builder, HeatedRoomWrapper room)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "ShrinkLabel", true);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Label", Loc["FIELD_NAME"].Value);
        builder.AddComponentParameter(5, "Value", room.Name);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            // The name is recorded under the "id" attribute of HEATED_ROOM. Because it is text,
            // the display form and the raw form of each value are the same string.
            RecordField(Loc["FIELD_NAME"].Value, room.Name, v, room.Uid, "HEATED_ROOM", "id", room.Name, v);
            room.Name = v;
            // FlushEdit runs on every name change, whereas the numeric fields call it only on
            // blur.
            FlushEdit();
            Changed();
        }));
        builder.AddComponentParameter(7, "Class", "mb-3");
        builder.CloseComponent();
    }

    private void RenderNumberField(RenderTreeBuilder builder, string labelKey, double value, string format,
        BuildingLimits.FieldLimit limit, Action<double> onChanged, Action onBlur,
        string? helperKey = null, string? cssClass = "mb-3")
    {
        builder.OpenComponent<BeNumericField<double>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "ShrinkLabel", true);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        builder.AddComponentParameter(5, "Label", Loc[labelKey].Value);
        builder.AddComponentParameter(6, "Value", value);
        // Each value the field reports goes through onChanged, which records and mutates the room.
        // Changed then marks the model dirty, so the next render recalculates.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
        {
            onChanged(v);
            Changed();
        }));
        builder.AddComponentParameter(8, "Format", format);
        if (helperKey is not null)
            builder.AddComponentParameter(9, "HelperText", Loc[helperKey].Value);
        // Error and ErrorText are recomputed from the current value on every render, so an
        // out-of-range value shows as an error until the blur correction replaces it.
        builder.AddComponentParameter(10, "Error", Validation.IsInvalid(value, limit));
        builder.AddComponentParameter(11, "ErrorText", Validation.GetErrorText(value, limit));
        // The order is: onBlur corrects and records, FlushEdit runs next, and then Changed marks
        // dirty and re-renders.
        builder.AddComponentParameter(12, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
        {
            onBlur();
            FlushEdit();
            Changed();
        }));
        if (cssClass is not null)
            builder.AddComponentParameter(13, "Class", cssClass);
        builder.CloseComponent();
    }

    private void RenderHoursChip(RenderTreeBuilder builder, Color color, string labelKey, int? hours)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Color", (Color?)color);
        builder.AddComponentParameter(2, "Variant", (Variant?)Variant.Outlined);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chip =>
        {
            chip.AddContent(4, Loc[labelKey].Value);
            chip.AddContent(5, ": ");
            // hours is passed as a nullable int. Callers only reach this method when both values
            // have been checked with HasValue.
            chip.AddContent(6, hours);
        }));
        builder.CloseComponent();
    }

    private void RecordRoomField(HeatedRoomWrapper room, string labelKey, string attribute, string format, double oldValue, double newValue)
    {
        // Each value is sent in two forms: a display form using format in the current culture, and
        // an invariant raw form. For example, oldValue 12.345 with "F1" gives display "12.3" (or
        // "12,3" in a comma-decimal culture) and raw "12.345".
        RecordField(Loc[labelKey].Value, oldValue.ToString(format), newValue.ToString(format), room.Uid, "HEATED_ROOM", attribute,
            oldValue.ToString(CultureInfo.InvariantCulture), newValue.ToString(CultureInfo.InvariantCulture));
    }

    // ── Beregning ───────────────────────────────────────────────────────────────

    private void Changed()
    {
        // The calculation itself is not started here. OnAfterRenderAsync sees _dirty after the
        // re-render and starts it.
        _dirty = true;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The handler is attached before InitializeAsync, so license state changes raised
            // during initialization are handled too.
            LicenseSvc.StateChanged += OnLicenseChanged;
            await LicenseSvc.InitializeAsync();
            RefreshLicenseState();
        }

        var model = State.Model;
        // Returns early while a run is in progress. An edit made during a run leaves _dirty true,
        // and the render requested in RecomputeOvertemp's finally block then starts a new run.
        if (model?.HeatedRoom is null || _calculating) return;

        if (!_licenseValid) return;

        if (_dirty || !ReferenceEquals(model, _computedFor))
        {
            // Cleared before the await, so edits made while the run is in flight set it again and
            // are not lost.
            _dirty       = false;
            _computedFor = model;
            await RecomputeOvertemp();
        }
    }

    private void RefreshLicenseState()
    {
        // Both Valid and CachedValid count as a usable license. Any other status disables the
        // calculation.
        _licenseValid = LicenseSvc.Status is LicenseStatus.Valid or LicenseStatus.CachedValid;
    }

    private void OnLicenseChanged()
    {
        bool wasValid = _licenseValid;
        RefreshLicenseState();
        // Only a switch from invalid to valid forces a rerun. Losing the license simply stops
        // further runs, and the last results stay in the fields.
        if (_licenseValid && !wasValid)
            _dirty = true;              // nyt adgang → kør beregningen
        // InvokeAsync moves the re-render onto the component's dispatcher, because the event can
        // be raised from outside a render call.
        InvokeAsync(StateHasChanged);
    }

    public override void Dispose()
    {
        // Detaching the handler stops the license service from calling into a disposed page.
        LicenseSvc.StateChanged -= OnLicenseChanged;
        base.Dispose();
    }

    /// <summary>
    /// Kører beregningen og læser timer over 27 °C og over 28 °C fra rapportens XML
    /// (summercomfort_h27/h28). Kører kun ved gyldig licens.
    /// </summary>
    private async Task RecomputeOvertemp()
    {
        // Repeats the caller's checks, so the method can be called directly without a model or
        // license.
        if (State.Model is null || !_licenseValid) return;

        _calculating = true;
        _calcError   = null;
        // Renders the spinner before the await, so it is visible while RunAsync is running.
        StateHasChanged();

        try
        {
            var result = await BeCalcSvc.RunAsync(State.Model);

            // The pattern requires both Success to be true and ResXml to be non-null. Otherwise
            // the else branch uses result.ErrorMessage.
            if (result is { Success: true, ResXml: { } xml })
            {
                var doc = XDocument.Parse(xml);
                _hoursOver27 = ReadSummerHours(doc, "summercomfort_h27");
                _hoursOver28 = ReadSummerHours(doc, "summercomfort_h28");
                // If either row is missing or unparsable, the localized message is set. Any value
                // that was read stays stored but is not shown, because the error takes precedence
                // over the chips.
                _calcError   = (_hoursOver27 is null || _hoursOver28 is null)
                    ? Loc["MSG_SUMMER_COMFORT_UNREADABLE"] : null;
            }
            else
            {
                _hoursOver27 = _hoursOver28 = null;
                // Uses a fixed Danish message when the service gives no ErrorMessage.
                _calcError   = result.ErrorMessage ?? "Beregningen mislykkedes.";
            }
        }
        catch (Exception ex)
        {
            // Any exception, including an XML parse failure, clears both hour values and is shown
            // as text. The finally block still resets _calculating.
            _hoursOver27 = _hoursOver28 = null;
            _calcError   = "Uventet fejl: " + ex.Message;
        }
        finally
        {
            _calculating = false;
            StateHasChanged();
        }
    }

    /// <summary>Timer af en sommerkomfort-række i rapport-XML'en.</summary>
    private static int? ReadSummerHours(XDocument doc, string rowId)
    {
        // Takes the first "row" element anywhere in the document whose id attribute equals rowId,
        // then the text of its "sum" child. If the row or the sum is missing, the result is null.
        var sum = doc.Descendants("row")
            .FirstOrDefault(r => (string?)r.Attribute("id") == rowId)
            ?.Element("sum")?.Value;
        // Parsed with da-DK and NumberStyles.Any, so "." counts as a group separator: "1.234"
        // gives 1234. A null or unparsable sum returns null.
        return int.TryParse(sum, NumberStyles.Any, CultureInfo.GetCultureInfo("da-DK"), out var hours)
            ? hours : null;
    }

    // ── Tilføj/slet opvarmet rum ──────────────────────────────────────────────────

    private void AddHeatedRoom()
    {
        // The structural change is recorded before the model is mutated, and RebuildModel runs
        // after it.
        RecordStructural("BTN_ADD_HEATED_ROOM");
        State.Model.AddHeatedRoom();
        RebuildModel();
    }

    private void DeleteHeatedRoom()
    {
        // Follows the same order as AddHeatedRoom: record, remove, rebuild. Once the room is gone,
        // RenderHeatedRoomCard shows the info alert and OnAfterRenderAsync skips the calculation.
        RecordStructural("BTN_DELETE_HEATED_ROOM");
        State.Model.RemoveHeatedRoom();
        RebuildModel();
    }
}
