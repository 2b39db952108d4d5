/*
 * Renders the shading table page for the loaded building model and routes every change through the
 * page's undo and edit-recording helpers. Cell edits record the old and new values with
 * RecordField before writing them to the ShadingWrapper row. Numeric cells are corrected to their
 * BuildingLimits range on blur and then flushed. Adding, deleting and importing rows call
 * RecordStructural first, change the model, and then call RebuildModel. When no model is loaded,
 * the page shows only the title, the undo toolbar and a notice linking to the start page.
 */
using System.Globalization;
using FenbeVan.Model.Table;
using FenbeVan.Validation;
using BeComponents.Components;
using BeComponents.Services;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using FenbeVan;
using FenbeVan.Model;

namespace BeComponents.Pages;

/// <summary>
/// DB-regnearket for skygge (shading).
/// </summary>
[Route("/skygge")]
public class Shadows : BePageBase
{
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    [Inject] private BuildingValidationService Validation { get; set; } = null!;

    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

    /// <inheritdoc/>
    protected override string PageId => nameof(Shadows);

    /// <inheritdoc/>
    protected override IPageOwnership? Ownership => _ownershipStatic;

    /// <summary>
    /// One static instance is shared by every instance of the page, since the ownership data (the
    /// "SHADING" table and the BUILDING "has_shading" pair) does not depend on page state.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
        nameof(Shadows),
        ["SHADING"],
        [("BUILDING", "has_shading")]);

    /// <summary>
    /// Used after in-place edits that only need a re-render; structural changes go through
    /// RebuildModel instead.
    /// </summary>
    private void Changed() => StateHasChanged();

    /// <summary>
    /// Parses with BeCulture.Culture rather than the current thread culture, and throws on text it
    /// cannot parse, so a bad imported cell fails instead of becoming zero.
    /// </summary>
    private static double ParseD(string s) => NumberText.ParseOrThrow(s, BeCulture.Culture);

    /// <summary>
    /// Column definitions for the import/export menu, rebuilt on each access. Imported numbers are
    /// parsed and then passed through Validation.Correct, so an out-of-range value is stored in
    /// corrected form rather than rejected. Names are stored as given. Only the horizon column sets
    /// a NumberFormat.
    /// </summary>
    private List<TableColumn<ShadingWrapper>> TransferColumns => [
        new() { Header = Loc["TBL_HDR_SHAD_NAME"], Kind = TableCellKind.Text, Text = x => x.Name, Set = (x, v) => x.Name = v },
        new() { Header = Loc["TBL_HDR_SHAD_HORIZON"], Kind = TableCellKind.Number, NumberFormat = "0.#",
            Number = x => x.Horizon, Set = (x, v) => x.Horizon = Validation.Correct(ParseD(v), BuildingLimits.ShadingHorizon) },
        new() { Header = Loc["TBL_HDR_SHAD_OVERHANG"], Kind = TableCellKind.Number,
            Number = x => x.Overhang, Set = (x, v) => x.Overhang = Validation.Correct(ParseD(v), BuildingLimits.ShadingOverhang) },
        new() { Header = Loc["TBL_HDR_SHAD_OPENING"], Kind = TableCellKind.Number,
            Number = x => x.Opening, Set = (x, v) => x.Opening = Validation.Correct(ParseD(v), BuildingLimits.ShadingOpening) },
        new() { Header = Loc["TBL_HDR_SHAD_SIDE_L"], Kind = TableCellKind.Number,
            Number = x => x.SidefinLeft, Set = (x, v) => x.SidefinLeft = Validation.Correct(ParseD(v), BuildingLimits.ShadingSidefinLeft) },
        new() { Header = Loc["TBL_HDR_SHAD_SIDE_R"], Kind = TableCellKind.Number,
            Number = x => x.SidefinRight, Set = (x, v) => x.SidefinRight = Validation.Correct(ParseD(v), BuildingLimits.ShadingSidefinRight) },
    ];

    /// <summary>
    /// RecordStructural runs before the model changes, the same order used by the import hooks:
    /// record first, mutate, then RebuildModel.
    /// </summary>
    private void AddShading()
    {
        RecordStructural("BTN_ADD_SHADING");
        State.Model!.AddShading();
        RebuildModel();
    }

    /// <summary>
    /// The row object comes from the delete button's cell context, so the exact wrapper shown in
    /// that grid row is removed.
    /// </summary>
    private void DeleteShading(ShadingWrapper s)
    {
        RecordStructural("BTN_DELETE_SHADING");
        State.Model!.RemoveShading(s);
        RebuildModel();
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Title and toolbar section are emitted before the model check, so both still render when
        // no model is loaded.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)Loc["SECTION_SHADING"])));
        builder.CloseComponent();

        // Sends the undo/redo buttons into the layout's "page-toolbar" section instead of
        // rendering them in the page body.
        builder.OpenComponent<SectionContent>(2);
        builder.AddComponentParameter(3, "SectionName", "page-toolbar");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)RenderUndoToolbar);
        builder.CloseComponent();

        // Early return: with no model, only the info alert is added after the title and toolbar.
        // The alert uses sequence numbers 5–7 and the main layout uses 8 onward, so the two
        // branches never share sequence numbers.
        if (State.Model == null)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(0, (string)Loc["MSG_NO_MODEL_PREFIX"]);
                b.AddMarkupContent(1, " ");
                b.OpenComponent<MudLink>(2);
                b.AddComponentParameter(3, "Href", "./");
                b.AddComponentParameter(4, "ChildContent", (RenderFragment)(l => l.AddContent(0, (string)Loc["MSG_NO_MODEL_LINK"])));
                b.CloseComponent();
                b.AddMarkupContent(5, " ");
                b.AddContent(6, (string)Loc["MSG_NO_MODEL_SUFFIX"]);
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex flex-column");
        // Column flex container sized to the viewport minus the app bar, so the grid below can use
        // a fixed height.
        builder.AddAttribute(10, "style", "height: calc(100vh - var(--mud-appbar-height) - 32px)");

        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "Typo", Typo.h5);
        builder.AddComponentParameter(13, "Class", "mb-4");
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(b => b.AddContent(0, State.Model!.Name)));
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex align-center mb-4");

        builder.OpenComponent<MudText>(17);
        builder.AddComponentParameter(18, "Typo", Typo.h6);
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)Loc["SECTION_SHADING"])));
        builder.CloseComponent();

        // The spacer pushes the transfer menu and the add button to the right end of the heading
        // row.
        builder.OpenComponent<MudSpacer>(20);
        builder.CloseComponent();

        // The transfer menu gets callbacks rather than the model. AddRows(n) returns the n new
        // wrappers for it to fill, ClearRows empties the table, and the before/after hooks bracket
        // the whole import as one structural undo step.
        builder.OpenComponent<TableTransferMenu<ShadingWrapper>>(21);
        builder.AddComponentParameter(22, "Columns", (IReadOnlyList<TableColumn<ShadingWrapper>>)TransferColumns);
        builder.AddComponentParameter(23, "Rows", State.Model!.Shadings);
        builder.AddComponentParameter(24, "FileBaseName", State.Model!.Name + "_skygge");
        builder.AddComponentParameter(25, "AddRows", new Func<int, IReadOnlyList<ShadingWrapper>>(n => State.Model!.AddShadings(n)));
        builder.AddComponentParameter(26, "ClearRows", new Action(() => State.Model!.ClearShadings()));
        builder.AddComponentParameter(27, "OnBeforeImport", new Action(() => RecordStructural("DLG_IMPORT_TITLE")));
        builder.AddComponentParameter(28, "OnAfterImport", new Action(() => RebuildModel()));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(29);
        builder.AddComponentParameter(30, "Color", Color.Primary);
        builder.AddComponentParameter(31, "StartIcon", AddIcon);
        builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddShading));
        builder.AddComponentParameter(33, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)Loc["BTN_ADD_SHADING"])));
        builder.CloseComponent();

        builder.CloseElement();

        // An empty table shows a warning, but the grid below is still rendered, so its headers
        // stay visible.
        if (!State.Model!.Shadings.Any())
        {
            builder.OpenComponent<MudAlert>(34);
            builder.AddComponentParameter(35, "Severity", Severity.Warning);
            builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)Loc["MSG_NO_BUILDING_ELEMENT"])));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudDataGrid<ShadingWrapper>>(37);
        builder.AddComponentParameter(38, "Striped", true);
        builder.AddComponentParameter(39, "Items", State.Model!.Shadings);
        builder.AddComponentParameter(40, "Dense", true);
        builder.AddComponentParameter(41, "Hover", true);
        builder.AddComponentParameter(42, "Bordered", true);
        builder.AddComponentParameter(43, "Elevation", 1);
        builder.AddComponentParameter(44, "FixedHeader", true);
        builder.AddComponentParameter(45, "Breakpoint", Breakpoint.None);
        // Virtualization is switched on or off from the current row count on each render, using
        // the item size and overscan from the base page.
        builder.AddComponentParameter(46, "Virtualize", ShouldVirtualize(State.Model!.Shadings.Count));
        builder.AddComponentParameter(47, "ItemSize", GridItemSize);
        builder.AddComponentParameter(48, "OverscanCount", VirtualizeOverscan);
        builder.AddComponentParameter(49, "Class", "be-table-grid be-rot-head");
        builder.AddComponentParameter(50, "ColumnResizeMode", ResizeMode.Column);
        // The grid height subtracts a larger offset than the outer container to leave room for the
        // name heading and the toolbar row above it.
        builder.AddComponentParameter(51, "Height", "calc(100vh - var(--mud-appbar-height) - 280px)");
        builder.AddComponentParameter(52, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Tooltips describe the top entry of each stack. The undo text shows the old and new values,
    /// while the redo text shows only the value that would be reapplied. The Danish fallback texts
    /// are used when a stack is empty.
    /// </summary>
    private void RenderUndoToolbar(RenderTreeBuilder builder)
    {
        UndoEntry? undo = _undoStack.UndoTop;
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", undo != null ? $"Fortryd: {undo.FieldKey} ({undo.OldValue} ? {undo.NewValue})" : "Intet at fortryde");
        // The button is disabled from CanUndo rather than from a null UndoTop, so the enabled
        // state follows the stack's own rule.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => RenderToolbarButton(b, UndoIcon, !_undoStack.CanUndo, Undo)));
        builder.CloseComponent();

        UndoEntry? redo = _undoStack.RedoTop;
        builder.OpenComponent<MudTooltip>(3);
        builder.AddComponentParameter(4, "Text", redo != null ? $"Gentag: {redo.FieldKey} ({redo.NewValue})" : "Intet at gentage");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(b => RenderToolbarButton(b, RedoIcon, !_undoStack.CanRedo, Redo)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by undo and redo. Sequence numbers start at 0 because each call builds inside its own
    /// tooltip ChildContent fragment.
    /// </summary>
    private void RenderToolbarButton(RenderTreeBuilder builder, string icon, bool disabled, Func<Task> onClick)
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
    /// Every data column pairs a help-enabled header with an editing cell. For each numeric column
    /// the same BuildingLimits entry feeds the error flag, the error text and the blur correction,
    /// so all three stay consistent.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder builder)
    {
        AddColumn(builder, x => x.Name, "FIELD_NAME", "TBL_HDR_SHAD_NAME", NameCell);

        AddColumn(builder, x => x.Horizon, "FIELD_SHAD_HORIZON", "TBL_HDR_SHAD_HORIZON",
            NumberCell("FIELD_SHAD_HORIZON", "horizon", "F0", x => x.Horizon, (x, v) => x.Horizon = v,
                v => Validation.IsInvalid(v, BuildingLimits.ShadingHorizon),
                v => Validation.GetErrorText(v, BuildingLimits.ShadingHorizon),
                v => Validation.Correct(v, BuildingLimits.ShadingHorizon)));

        AddColumn(builder, x => x.Overhang, "FIELD_SHAD_OVERHANG", "TBL_HDR_SHAD_OVERHANG",
            NumberCell("FIELD_SHAD_OVERHANG", "overhang", "F0", x => x.Overhang, (x, v) => x.Overhang = v,
                v => Validation.IsInvalid(v, BuildingLimits.ShadingOverhang),
                v => Validation.GetErrorText(v, BuildingLimits.ShadingOverhang),
                v => Validation.Correct(v, BuildingLimits.ShadingOverhang)));

        // Opening is the only column displayed with two decimals. For example, 0.125 is shown and
        // recorded for display as "0.13" (with the current culture's separator), while the raw
        // value is recorded as "0.125".
        AddColumn(builder, x => x.Opening, "FIELD_SHAD_OPENING", "TBL_HDR_SHAD_OPENING",
            NumberCell("FIELD_SHAD_OPENING", "opening", "F2", x => x.Opening, (x, v) => x.Opening = v,
                v => Validation.IsInvalid(v, BuildingLimits.ShadingOpening),
                v => Validation.GetErrorText(v, BuildingLimits.ShadingOpening),
                v => Validation.Correct(v, BuildingLimits.ShadingOpening)));

        AddColumn(builder, x => x.SidefinLeft, "FIELD_SHAD_SIDE_L", "TBL_HDR_SHAD_SIDE_L",
            NumberCell("FIELD_SHAD_SIDE_L", "sidefin_left", "F0", x => x.SidefinLeft, (x, v) => x.SidefinLeft = v,
                v => Validation.IsInvalid(v, BuildingLimits.ShadingSidefinLeft),
                v => Validation.GetErrorText(v, BuildingLimits.ShadingSidefinLeft),
                v => Validation.Correct(v, BuildingLimits.ShadingSidefinLeft)));

        AddColumn(builder, x => x.SidefinRight, "FIELD_SHAD_SIDE_R", "TBL_HDR_SHAD_SIDE_R",
            NumberCell("FIELD_SHAD_SIDE_R", "sidefin_right", "F0", x => x.SidefinRight, (x, v) => x.SidefinRight = v,
                v => Validation.IsInvalid(v, BuildingLimits.ShadingSidefinRight),
                v => Validation.GetErrorText(v, BuildingLimits.ShadingSidefinRight),
                v => Validation.Correct(v, BuildingLimits.ShadingSidefinRight)));

        // The delete column has no header or sort. It removes the row bound to its own cell
        // context through DeleteShading.
        builder.OpenComponent<TemplateColumn<ShadingWrapper>>(10);
        builder.AddComponentParameter(11, "CellTemplate", (RenderFragment<CellContext<ShadingWrapper>>)(context => b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, "Icon", DeleteIcon);
            b.AddComponentParameter(2, "Color", Color.Error);
            b.AddComponentParameter(3, "Size", Size.Small);
            b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteShading(context.Item)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one sortable template column. sortBy returns object, so numeric values are boxed for
    /// sorting. The header is a GridHeader tied to this page and fieldId, so field help can be
    /// found per column.
    /// </summary>
    private void AddColumn(RenderTreeBuilder builder, Func<ShadingWrapper, object> sortBy, string fieldId, string headerKey,
        RenderFragment<CellContext<ShadingWrapper>> cell)
    {
        builder.OpenComponent<TemplateColumn<ShadingWrapper>>(0);
        builder.AddComponentParameter(1, "Sortable", (bool?)true);
        builder.AddComponentParameter(2, "SortBy", sortBy);
        builder.AddComponentParameter(3, "HeaderTemplate", (RenderFragment<HeaderContext<ShadingWrapper>>)(_ => b =>
        {
            b.OpenComponent<GridHeader>(0);
            b.AddComponentParameter(1, "PageId", nameof(Shadows));
            b.AddComponentParameter(2, "FieldId", fieldId);
            b.AddComponentParameter(3, "Text", (string)Loc[headerKey]);
            b.CloseComponent();
        }));
        builder.AddComponentParameter(4, "CellTemplate", cell);
        builder.CloseComponent();
    }

    /// <summary>
    /// The name cell uses "id" as the recorded column and passes the name as both display and raw
    /// value. The edit is recorded before the assignment so the old name is captured, then flushed
    /// immediately, because a label has no blur step.
    /// </summary>
    private RenderFragment NameCell(CellContext<ShadingWrapper> context) => builder =>
    {
        builder.OpenComponent<FieldHelp>(0);
        builder.AddComponentParameter(1, "PageId", nameof(Shadows));
        builder.AddComponentParameter(2, "FieldId", "FIELD_NAME");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<EditableLabel>(0);
            b.AddComponentParameter(1, "Label", (string)Loc["FIELD_NAME"]);
            b.AddComponentParameter(2, "Value", context.Item.Name);
            b.AddComponentParameter(3, "Placeholder", (string)Loc["SECTION_SHADING"]);
            b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
            {
                // Argument order, as in the numeric cells: label, old and new display text, row
                // Uid, table, column, and old and new raw values.
                RecordField(Loc["FIELD_NAME"], context.Item.Name, v, context.Item.Uid, "SHADING", "id", context.Item.Name, v);
                context.Item.Name = v;
                FlushEdit();
                Changed();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Returns a cell factory closed over one field's getter, setter and validation delegates, so
    /// each numeric column is built from a single call. The format is used both for display and for
    /// the readable undo text, while invariant-culture strings carry the exact values.
    /// </summary>
    private RenderFragment<CellContext<ShadingWrapper>> NumberCell(string fieldId, string column, string format,
        Func<ShadingWrapper, double> get, Action<ShadingWrapper, double> set,
        Func<double, bool> isInvalid, Func<double, string?> errorText, Func<double, double> correct)
        => context => builder =>
        {
            // The row is captured once per render, so both event handlers below act on the row
            // that was rendered, even if the grid re-sorts later.
            ShadingWrapper item = context.Item;
            builder.OpenComponent<BeNumericField<double>>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Text);
            builder.AddComponentParameter(2, "Underline", false);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "HideSpinButtons", true);
            builder.AddComponentParameter(5, "Value", get(item));
            // Typing stores the value as given (it may be out of range) and only re-renders.
            // Flushing is left to OnBlur. get(item) is read before set, so the recorded old value
            // is the one being replaced.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
            {
                RecordField(Loc[fieldId], get(item).ToString(format), v.ToString(format), item.Uid, "SHADING", column,
                    get(item).ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                set(item, v);
                Changed();
            }));
            builder.AddComponentParameter(7, "Format", format);
            // The error flag and text are computed from the stored value at render time, so an
            // out-of-range entry is marked until blur corrects it.
            builder.AddComponentParameter(8, "Error", isInvalid(get(item)));
            builder.AddComponentParameter(9, "ErrorText", errorText(get(item)));
            // On leaving the field the current value goes through the range correction, is
            // recorded and written back, and then FlushEdit runs. RecordField is called here even
            // when corrected equals the stored value.
            builder.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
            {
                var corrected = correct(get(item));
                RecordField(Loc[fieldId], get(item).ToString(format), corrected.ToString(format), item.Uid, "SHADING", column,
                    get(item).ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                set(item, corrected);
                FlushEdit();
                Changed();
            }));
            builder.CloseComponent();
        };
}
