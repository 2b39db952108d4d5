/*
 * Renders the cold-bridge table page: a toolbar with undo and redo buttons, an editable grid of
 * the model's cold bridges, a transfer menu for import and export, and a summary of totals. The
 * data comes from State.Model and its ColdBridges list, and edits write straight onto each
 * ColdBridgeWrapper row. Each field edit first calls RecordField with display-formatted and
 * invariant-culture old and new values, then assigns the value, then calls FlushEdit and
 * StateHasChanged. Adding, deleting and importing rows call RecordStructural before the change and
 * RebuildModel after it. The same design-temperature fallbacks of 20 and -12 appear in four places
 * and must be changed together.
 */
using System.Globalization;
using BeComponents.Components;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Model.Table;
using FenbeVan.Validation;
using BeLocalize;
using BeComponents.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// The page is routed at this path and builds its markup by hand in BuildRenderTree rather than
/// from a .razor template.
/// </summary>
[Route("/kuldebroer")]
public class ColdBridges : BePageBase
{
    /// <summary>
    /// Each icon constant is inline SVG group markup, passed as the Icon, StartIcon or
    /// AdornmentIcon parameter of MudBlazor components.
    /// </summary>
    private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
    private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
    private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
    private const string LinkIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,88.23a54.43,54.43,0,0,1-16,37L189.25,160a54.27,54.27,0,0,1-38.63,16h-.05A54.63,54.63,0,0,1,96,119.84a8,8,0,0,1,16,.45A38.62,38.62,0,0,0,150.58,160h0a38.39,38.39,0,0,0,27.31-11.31l34.75-34.75a38.63,38.63,0,0,0-54.63-54.63l-11,11A8,8,0,0,1,135.7,59l11-11A54.65,54.65,0,0,1,224,48,54.86,54.86,0,0,1,240,88.23ZM109,185.66l-11,11A38.41,38.41,0,0,1,70.6,208h0a38.63,38.63,0,0,1-27.29-65.94L78,107.31A38.63,38.63,0,0,1,144,135.71a8,8,0,0,0,16,.45A54.86,54.86,0,0,0,144,96a54.65,54.65,0,0,0-77.27,0L32,130.75A54.62,54.62,0,0,0,70.56,224h0a54.28,54.28,0,0,0,38.64-16l11-11A8,8,0,0,0,109,185.66Z\"/></g>";
    private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

    [Inject] private BuildingValidationService Validation { get; set; } = default!;

    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    protected override string PageId => "ColdBridges";

    /// <summary>
    /// Static, so every page instance shares one ownership object built once; it lists the
    /// COLD_BRIDGE table and the BUILDING has_cold_bridge pair, and is exposed through the
    /// Ownership override below.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership("ColdBridges", new[]
    {
        "COLD_BRIDGE"
    }, new[] { ("BUILDING", "has_cold_bridge") }, null);

    protected override IPageOwnership Ownership => _ownershipStatic;

    /// <summary>
    /// Edit handlers call this last so the grid, totals and per-part chips re-render with the new
    /// row values.
    /// </summary>
    private void Changed() => StateHasChanged();

    /// <summary>
    /// Parses a display-formatted decimal string using the app's current culture.
    /// </summary>
    private static double ParseD(string s) => NumberText.ParseOrThrow(s, BeCulture.Culture);

    // ------------------------------------------------------------------
    // Layout
    // ------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, Loc["NAV_COLD_BRIDGES"].Value)));
        builder.CloseComponent();

        // The toolbar goes into the page-toolbar section and is emitted before the null-model
        // check, so the undo and redo buttons show even when no model is loaded.
        builder.OpenComponent<SectionContent>(4);
        builder.AddComponentParameter(5, "SectionName", "page-toolbar");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // With no model, the page shows an info alert whose text is split around a link to the
        // root path, then returns before any grid markup is built.
        var model = State.Model;
        if (model is null)
        {
            builder.OpenComponent<MudAlert>(26);
            builder.AddComponentParameter(27, "Severity", Severity.Info);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(a =>
            {
                a.AddContent(29, Loc["MSG_NO_MODEL_PREFIX"].Value);
                a.AddContent(30, " ");
                a.OpenComponent<MudLink>(31);
                a.AddComponentParameter(32, "Href", "./");
                a.AddAttribute(33, "ChildContent", (RenderFragment)(l => l.AddContent(34, Loc["MSG_NO_MODEL_LINK"].Value)));
                a.CloseComponent();
                a.AddContent(35, " ");
                a.AddContent(36, Loc["MSG_NO_MODEL_SUFFIX"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        // The outer column fills the viewport height minus the app bar and 32px, so the grid
        // wrapper below can flex into the space that is left.
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "d-flex flex-column");
        builder.AddAttribute(39, "style", "height: calc(100vh - var(--mud-appbar-height) - 32px)");

        builder.OpenComponent<MudText>(40);
        builder.AddComponentParameter(41, "Typo", Typo.h5);
        builder.AddComponentParameter(42, "Class", "mb-4");
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(t => t.AddContent(44, State.Model!.Name)));
        builder.CloseComponent();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "d-flex align-center mb-4");
        builder.OpenComponent<MudText>(48);
        builder.AddComponentParameter(49, "Typo", Typo.h6);
        builder.AddAttribute(50, "ChildContent", (RenderFragment)(t => t.AddContent(51, Loc["NAV_COLD_BRIDGES"].Value)));
        builder.CloseComponent();
        builder.OpenComponent<MudSpacer>(53);
        builder.CloseComponent();
        // The transfer menu gets the same column definitions the export uses, the live ColdBridges
        // list, and callbacks that add n rows or clear all rows. For a model named House the file
        // base name becomes House_kuldebroer.
        builder.OpenComponent<TableTransferMenu<ColdBridgeWrapper>>(55);
        builder.AddComponentParameter(56, "Columns", TransferColumns);
        builder.AddComponentParameter(57, "Rows", model.ColdBridges);
        builder.AddComponentParameter(58, "FileBaseName", model.Name + "_kuldebroer");
        builder.AddComponentParameter(59, "AddRows", new Func<int, IReadOnlyList<ColdBridgeWrapper>>(n => State.Model!.AddColdBridges(n)));
        builder.AddComponentParameter(60, "ClearRows", new Action(() => State.Model!.ClearColdBridges()));
        // Import is bracketed the same way as AddCB and DeleteCB: a structural record before the
        // rows change and RebuildModel after.
        builder.AddComponentParameter(61, "OnBeforeImport", new Action(() => RecordStructural("DLG_IMPORT_TITLE")));
        builder.AddComponentParameter(62, "OnAfterImport", new Action(RebuildModel));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(64);
        builder.AddComponentParameter(65, "Color", Color.Primary);
        builder.AddComponentParameter(66, "StartIcon", AddIcon);
        builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCB));
        builder.AddAttribute(68, "ChildContent", (RenderFragment)(t => t.AddContent(69, Loc["BTN_ADD_COLD_BRIDGE"].Value)));
        builder.CloseComponent();
        builder.CloseElement();

        // The empty-list warning is shown above the grid, but the grid is still rendered, so the
        // user sees the headers and can add rows.
        if (!model.ColdBridges.Any())
        {
            builder.OpenComponent<MudAlert>(70);
            builder.AddComponentParameter(71, "Severity", Severity.Warning);
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(t => t.AddContent(73, Loc["MSG_NO_BUILDING_ELEMENT"].Value)));
            builder.CloseComponent();
        }

        // flex: 1 with min-height: 0 lets this wrapper shrink inside the flex column, so the
        // fixed-header grid scrolls internally instead of pushing the summary off the screen.
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "style", "flex: 1; min-height: 0");
        builder.OpenComponent<MudDataGrid<ColdBridgeWrapper>>(76);
        builder.AddComponentParameter(77, "Striped", true);
        builder.AddComponentParameter(78, "Items", model.ColdBridges);
        builder.AddComponentParameter(79, "Dense", true);
        builder.AddComponentParameter(80, "Hover", true);
        builder.AddComponentParameter(81, "Bordered", true);
        builder.AddComponentParameter(82, "Elevation", 1);
        builder.AddComponentParameter(83, "FixedHeader", true);
        builder.AddComponentParameter(84, "Breakpoint", Breakpoint.None);
        // ShouldVirtualize decides from the row count whether the grid virtualizes; ItemSize and
        // OverscanCount come from the base class and only matter when it does.
        builder.AddComponentParameter(85, "Virtualize", ShouldVirtualize(model.ColdBridges.Count));
        builder.AddComponentParameter(86, "ItemSize", GridItemSize);
        builder.AddComponentParameter(87, "OverscanCount", VirtualizeOverscan);
        builder.AddComponentParameter(88, "Class", "be-table-grid be-rot-head");
        builder.AddComponentParameter(89, "ColumnResizeMode", ResizeMode.Column);
        builder.AddComponentParameter(90, "Height", "calc(100vh - var(--mud-appbar-height) - 280px)");
        builder.AddAttribute(91, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();
        builder.CloseElement();

        // The summary paper is added only when at least one cold bridge exists, so RenderSummary
        // can assume a non-null model with rows.
        if (model.ColdBridges.Any())
        {
            builder.OpenComponent<MudPaper>(249);
            builder.AddComponentParameter(250, "Elevation", 1);
            builder.AddComponentParameter(251, "Class", "pa-3 mt-3");
            builder.AddComponentParameter(252, "Style", "flex-shrink: 0");
            builder.AddAttribute(253, "ChildContent", (RenderFragment)RenderSummary);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Both tooltips read the undo stack at render time, so after each edit they refresh only when
    /// the page re-renders.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder b)
    {
        var undo = _undoStack.UndoTop;
        b.OpenComponent<MudTooltip>(7);
        // The undo tooltip shows the field key with its old and new values, or a fixed text when
        // the stack is empty; these texts are hard-coded rather than looked up through Loc.
        b.AddComponentParameter(8, "Text", undo != null ? $"Fortryd: {undo.FieldKey} ({undo.OldValue} ? {undo.NewValue})" : "Intet at fortryde");
        b.AddAttribute(9, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenComponent<MudIconButton>(10);
            t.AddComponentParameter(11, "Icon", UndoIcon);
            t.AddComponentParameter(12, "Color", Color.Inherit);
            t.AddComponentParameter(13, "Size", Size.Small);
            t.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
            t.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
            t.CloseComponent();
        }));
        b.CloseComponent();

        var redo = _undoStack.RedoTop;
        b.OpenComponent<MudTooltip>(17);
        // The redo tooltip shows only the value that redo would restore.
        b.AddComponentParameter(18, "Text", redo != null ? $"Gentag: {redo.FieldKey} ({redo.NewValue})" : "Intet at gentage");
        b.AddAttribute(19, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenComponent<MudIconButton>(20);
            t.AddComponentParameter(21, "Icon", RedoIcon);
            t.AddComponentParameter(22, "Color", Color.Inherit);
            t.AddComponentParameter(23, "Size", Size.Small);
            t.AddComponentParameter(24, "Disabled", !_undoStack.CanRedo);
            t.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
            t.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Column sequence numbers are spaced apart because RenderColumn uses seq through seq+4 for
    /// each column; a new column needs its own unused block.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder b)
    {
        // The name cell wraps an EditableLabel in FieldHelp, and shows the localized section title
        // as a placeholder when the name is empty.
        RenderColumn(b, 92, x => x.Name, "FIELD_NAME", "TBL_HDR_CB_NAME", ctx => c =>
        {
            var cb = ctx.Item;
            c.OpenComponent<FieldHelp>(0);
            c.AddComponentParameter(1, "PageId", PageId);
            c.AddComponentParameter(2, "FieldId", "FIELD_NAME");
            c.AddAttribute(3, "ChildContent", (RenderFragment)(l =>
            {
                l.OpenComponent<EditableLabel>(4);
                l.AddComponentParameter(5, "Label", Loc["FIELD_NAME"].Value);
                l.AddComponentParameter(6, "Value", cb.Name);
                l.AddComponentParameter(7, "Placeholder", Loc["SECTION_COLD_BRIDGE"].Value);
                // The name is stored under column key id, with the same strings used for the
                // display and raw old and new values; RecordField runs before assignment so it
                // still sees the old name.
                l.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    RecordField(Loc["FIELD_NAME"], cb.Name, v, cb.Uid, "COLD_BRIDGE", "id", cb.Name, v);
                    cb.Name = v;
                    FlushEdit();
                    Changed();
                }));
                l.CloseComponent();
            }));
            c.CloseComponent();
        });

        // Sorting uses the raw Length value, and the cell shows it in F2, so 3.456 sorts by 3.456
        // but displays as 3.46.
        RenderColumn(b, 111, x => x.Length, "FIELD_CB_LENGTH", "TBL_HDR_CB_LENGTH", ctx => c =>
        {
            var cb = ctx.Item;
            // Typing only records and assigns; FlushEdit runs in the blur handler, after the value
            // has been clamped by Validation.Correct.
            OpenNumberField(c, cb.Length, "F2", v =>
            {
                // Display strings use F2 in the current culture, while the raw strings use
                // InvariantCulture so they don't depend on the user's decimal separator.
                RecordField(Loc["FIELD_CB_LENGTH"], cb.Length.ToString("F2"), v.ToString("F2"),
                    cb.Uid, "COLD_BRIDGE", "area",
                    cb.Length.ToString(CultureInfo.InvariantCulture),
                    v.ToString(CultureInfo.InvariantCulture));
                cb.Length = v;
                Changed();
            },
            Validation.IsInvalid(cb.Length, BuildingLimits.CBLength),
            Validation.GetErrorText(cb.Length, BuildingLimits.CBLength),
            () =>
            {
                // On blur the stored length is replaced by Validation.Correct against
                // BuildingLimits.CBLength, and a field record is written even when the corrected
                // value equals the current one.
                var corrected = Validation.Correct(cb.Length, BuildingLimits.CBLength);
                RecordField(Loc["FIELD_CB_LENGTH"], cb.Length.ToString("F2"), corrected.ToString("F2"),
                    cb.Uid, "COLD_BRIDGE", "area",
                    cb.Length.ToString(CultureInfo.InvariantCulture),
                    corrected.ToString(CultureInfo.InvariantCulture));
                cb.Length = corrected;
                FlushEdit();
                Changed();
            });
            // OpenNumberField leaves the component open, so each number cell must close it itself.
            c.CloseComponent();
        });

        // Psi is shown with three decimals (F3), unlike the two used for length and B, and is
        // recorded under column key u.
        RenderColumn(b, 132, x => x.PsiValue, "FIELD_CB_PSI", "TBL_HDR_CB_PSI", ctx => c =>
        {
            var cb = ctx.Item;
            OpenNumberField(c, cb.PsiValue, "F3", v =>
            {
                RecordField(Loc["FIELD_CB_PSI"], cb.PsiValue.ToString("F3"), v.ToString("F3"),
                    cb.Uid, "COLD_BRIDGE", "u",
                    cb.PsiValue.ToString(CultureInfo.InvariantCulture),
                    v.ToString(CultureInfo.InvariantCulture));
                cb.PsiValue = v;
                Changed();
            },
            Validation.IsInvalid(cb.PsiValue, BuildingLimits.PsiValue),
            Validation.GetErrorText(cb.PsiValue, BuildingLimits.PsiValue),
            () =>
            {
                var corrected = Validation.Correct(cb.PsiValue, BuildingLimits.PsiValue);
                RecordField(Loc["FIELD_CB_PSI"], cb.PsiValue.ToString("F3"), corrected.ToString("F3"),
                    cb.Uid, "COLD_BRIDGE", "u",
                    cb.PsiValue.ToString(CultureInfo.InvariantCulture),
                    corrected.ToString(CultureInfo.InvariantCulture));
                cb.PsiValue = corrected;
                FlushEdit();
                Changed();
            });
            c.CloseComponent();
        });

        // The B-factor cell follows the same record-assign-correct pattern under column key has_b,
        // then adds adornment parameters before closing.
        RenderColumn(b, 153, x => x.BFactor, "FIELD_OPAQUE_B", "TBL_HDR_CB_B", ctx => c =>
        {
            var cb = ctx.Item;
            OpenNumberField(c, cb.BFactor, "F2", v =>
            {
                RecordField(Loc["FIELD_OPAQUE_B"], cb.BFactor.ToString("F2"), v.ToString("F2"),
                    cb.Uid, "COLD_BRIDGE", "has_b",
                    cb.BFactor.ToString(CultureInfo.InvariantCulture),
                    v.ToString(CultureInfo.InvariantCulture));
                cb.BFactor = v;
                Changed();
            },
            Validation.IsInvalid(cb.BFactor, BuildingLimits.BFactor),
            Validation.GetErrorText(cb.BFactor, BuildingLimits.BFactor),
            () =>
            {
                var corrected = Validation.Correct(cb.BFactor, BuildingLimits.BFactor);
                RecordField(Loc["FIELD_OPAQUE_B"], cb.BFactor.ToString("F2"), corrected.ToString("F2"),
                    cb.Uid, "COLD_BRIDGE", "has_b",
                    cb.BFactor.ToString(CultureInfo.InvariantCulture),
                    corrected.ToString(CultureInfo.InvariantCulture));
                cb.BFactor = corrected;
                FlushEdit();
                Changed();
            });
            // Sequence numbers 11 to 14 continue after the 0 to 10 used inside OpenNumberField.
            // The link adornment appears only when the model has unheated spaces, which matches
            // the early return in OpenBDialog.
            c.AddComponentParameter(11, "Adornment", State.Model!.UnheatedSpaces.Any() ? Adornment.End : Adornment.None);
            c.AddComponentParameter(12, "AdornmentIcon", LinkIcon);
            c.AddComponentParameter(13, "AdornmentAriaLabel", Loc["TOOLTIP_CTRL_CLICK_B"].Value);
            c.AddComponentParameter(14, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBDialog(cb)));
            c.CloseComponent();
        });

        // Computed columns are read-only text fields; sorting calls HtWK again on each row instead
        // of using a cached value.
        RenderColumn(b, 178, x => x.HtWK(), "LABEL_CB_HT", "TBL_HDR_CB_HT",
            ctx => ReadOnlyCell(ctx.Item.HtWK().ToString("F2")));

        // The two code columns edit raw strings through TextCell, which does not flush, so the
        // handler calls FlushEdit itself.
        RenderColumn(b, 194, x => x.TdIn, "FIELD_CB_TD_IN", "TBL_HDR_CB_TD_IN", ctx => TextCell(ctx.Item.TdIn, v =>
        {
            RecordField(Loc["FIELD_CB_TD_IN"], ctx.Item.TdIn, v, ctx.Item.Uid, "COLD_BRIDGE", "td_in", ctx.Item.TdIn, v);
            ctx.Item.TdIn = v;
            FlushEdit();
            Changed();
        }));

        RenderColumn(b, 210, x => x.TdOut, "FIELD_CB_TD_OUT", "TBL_HDR_CB_TD_OUT", ctx => TextCell(ctx.Item.TdOut, v =>
        {
            RecordField(Loc["FIELD_CB_TD_OUT"], ctx.Item.TdOut, v, ctx.Item.Uid, "COLD_BRIDGE", "td_out", ctx.Item.TdOut, v);
            ctx.Item.TdOut = v;
            FlushEdit();
            Changed();
        }));

        // TabW takes indoor and outdoor design temperatures from the building, with 20 and -12 as
        // fallbacks when Building is null; the sort key and the cell compute the value separately
        // with the same arguments.
        RenderColumn(b, 226, x => x.TabW(State.Model!.Building?.DesignRoomTemp ?? 20d, State.Model.Building?.OutdoorDesignTemp ?? -12d), "LABEL_CB_TAB_W", "TBL_HDR_CB_TAB_W",
            ctx => ReadOnlyCell(ctx.Item.TabW(State.Model!.Building?.DesignRoomTemp ?? 20d, State.Model.Building?.OutdoorDesignTemp ?? -12d).ToString("F2")));

        // The delete column has no header, is not sortable, and uses its own sequence numbers 242
        // and 243 outside the RenderColumn blocks.
        RenderFragment<CellContext<ColdBridgeWrapper>> deleteCell = ctx => c =>
        {
            c.OpenComponent<MudIconButton>(0);
            c.AddComponentParameter(1, "Icon", DeleteIcon);
            c.AddComponentParameter(2, "Color", Color.Error);
            c.AddComponentParameter(3, "Size", Size.Small);
            c.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCB(ctx.Item)));
            c.CloseComponent();
        };
        b.OpenComponent<TemplateColumn<ColdBridgeWrapper>>(242);
        b.AddComponentParameter(243, "CellTemplate", deleteCell);
        b.CloseComponent();
    }

    /// <summary>
    /// Every editable or computed column gets a sortable TemplateColumn with a help-aware header
    /// and the given cell fragment, using seq to seq+4.
    /// </summary>
    private void RenderColumn(RenderTreeBuilder b, int seq, Func<ColdBridgeWrapper, object> sortBy, string fieldId, string headerKey,
        RenderFragment<CellContext<ColdBridgeWrapper>> cell)
    {
        b.OpenComponent<TemplateColumn<ColdBridgeWrapper>>(seq);
        b.AddComponentParameter(seq + 1, "Sortable", true);
        b.AddComponentParameter(seq + 2, "SortBy", sortBy);
        b.AddComponentParameter(seq + 3, "HeaderTemplate", Header(fieldId, headerKey));
        b.AddComponentParameter(seq + 4, "CellTemplate", cell);
        b.CloseComponent();
    }

    /// <summary>
    /// The header context is ignored; the header depends only on the field id, which is used for
    /// help lookup, and on the localized header text.
    /// </summary>
    private RenderFragment<HeaderContext<ColdBridgeWrapper>> Header(string fieldId, string textKey) => _ => h =>
    {
        h.OpenComponent<GridHeader>(0);
        h.AddComponentParameter(1, "PageId", PageId);
        h.AddComponentParameter(2, "FieldId", fieldId);
        h.AddComponentParameter(3, "Text", Loc[textKey].Value);
        h.CloseComponent();
    };

    /// <summary>
    /// Emits parameters 0 to 10 of a BeNumericField but does not close it, so the caller can append
    /// adornment parameters and must call CloseComponent. The error flag and text are computed by
    /// the caller at render time.
    /// </summary>
    private void OpenNumberField(RenderTreeBuilder b, double value, string format, Action<double> changed, bool error, string? errorText, Action onBlur)
    {
        b.OpenComponent<BeNumericField<double>>(0);
        b.AddComponentParameter(1, "Variant", Variant.Text);
        b.AddComponentParameter(2, "Underline", false);
        b.AddComponentParameter(3, "Margin", Margin.Dense);
        b.AddComponentParameter(4, "HideSpinButtons", true);
        b.AddComponentParameter(5, "Value", value);
        b.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.AddComponentParameter(7, "Format", format);
        b.AddComponentParameter(8, "Error", error);
        b.AddComponentParameter(9, "ErrorText", errorText);
        b.AddComponentParameter(10, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, onBlur));
    }

    /// <summary>
    /// Unlike OpenNumberField this fragment closes its own component and has no blur or validation
    /// hook.
    /// </summary>
    private RenderFragment TextCell(string? value, Action<string> changed) => b =>
    {
        b.OpenComponent<MudTextField<string>>(0);
        b.AddComponentParameter(1, "Variant", Variant.Text);
        b.AddComponentParameter(2, "Underline", false);
        b.AddComponentParameter(3, "Margin", Margin.Dense);
        b.AddComponentParameter(4, "Value", value);
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.CloseComponent();
    };

    /// <summary>
    /// Static because it reads nothing from the page; the value is passed in already formatted.
    /// </summary>
    private static RenderFragment ReadOnlyCell(string value) => b =>
    {
        b.OpenComponent<MudTextField<string>>(0);
        b.AddComponentParameter(1, "Variant", Variant.Text);
        b.AddComponentParameter(2, "Underline", false);
        b.AddComponentParameter(3, "Margin", Margin.Dense);
        b.AddComponentParameter(4, "Value", value);
        b.AddComponentParameter(5, "ReadOnly", true);
        b.CloseComponent();
    };

    /// <summary>
    /// Total chips are always shown; the per-part breakdown appears only when the rows fall into
    /// more than one Part group.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder b)
    {
        var model = State.Model!;

        b.OpenElement(254, "div");
        b.AddAttribute(255, "class", "d-flex flex-wrap gap-4 align-center");
        b.OpenComponent<MudText>(256);
        b.AddComponentParameter(257, "Typo", Typo.subtitle2);
        b.AddAttribute(258, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(259, "strong");
            t.AddContent(260, Loc["SUM_TOTAL"].Value);
            t.AddContent(261, ":");
            t.CloseElement();
        }));
        b.CloseComponent();
        // The totals are evaluated as arguments here, once for each summary render. For example,
        // lengths of 3.5 and 2.0 give a length chip of 5.50.
        RenderTotalChip(b, 263, Color.Default, "SUM_TOTAL_LENGTH", TotalLength);
        RenderTotalChip(b, 272, Color.Primary, "SUM_TOTAL_HT", TotalHt);
        RenderTotalChip(b, 281, Color.Secondary, "SUM_TOTAL_TAB_W", TotalTab);
        b.CloseElement();

        // Part 0 covers all divisions; other parts are listed by number.
        var parts = model.ColdBridges.GroupBy(x => x.Part).OrderBy(g => g.Key).ToList();
        // With a single group the breakdown would only repeat the totals, so it is skipped. Parts
        // 0 and 2 would give two chips, labeled with the all-parts text and with 2.
        if (parts.Count > 1)
        {
            b.OpenComponent<MudDivider>(289);
            b.AddComponentParameter(290, "Class", "my-2");
            b.CloseComponent();
            b.OpenComponent<MudText>(292);
            b.AddComponentParameter(293, "Typo", Typo.button);
            b.AddComponentParameter(294, "Class", "d-block mb-1");
            b.AddAttribute(295, "ChildContent", (RenderFragment)(t => t.AddContent(296, Loc["SUM_BY_PART"].Value)));
            b.CloseComponent();
            b.OpenElement(298, "div");
            b.AddAttribute(299, "class", "d-flex flex-wrap gap-2");
            foreach (var part in parts)
            {
                // Each part chip sums Length and HtWK over its own rows only and shows them with
                // the fixed unit suffixes m and W/K.
                string partLabel = part.Key == 0 ? Loc["SUM_PART_ALL"].Value : part.Key.ToString();
                double len = part.Sum(x => x.Length);
                double ht = part.Sum(x => x.HtWK());
                b.OpenComponent<MudChip<string>>(300);
                b.AddComponentParameter(301, "Size", Size.Small);
                b.AddComponentParameter(302, "Variant", Variant.Text);
                b.AddAttribute(303, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(304, Loc["SUM_PART_LABEL"].Value);
                    t.AddContent(305, " ");
                    t.AddContent(306, partLabel);
                    t.AddContent(307, ": ");
                    t.AddContent(308, len.ToString("F2"));
                    t.AddContent(309, " m · ");
                    t.AddContent(310, ht.ToString("F2"));
                    t.AddContent(311, " W/K");
                }));
                b.CloseComponent();
            }
            b.CloseElement();
        }
    }

    /// <summary>
    /// The chip uses seq to seq+3 from the caller, so callers step their sequence numbers by nine,
    /// which leaves room between chips.
    /// </summary>
    private void RenderTotalChip(RenderTreeBuilder b, int seq, Color color, string labelKey, double value)
    {
        b.OpenComponent<MudChip<string>>(seq);
        b.AddComponentParameter(seq + 1, "Variant", Variant.Outlined);
        b.AddComponentParameter(seq + 2, "Color", color);
        b.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(t =>
        {
            t.AddContent(0, Loc[labelKey].Value);
            t.AddContent(1, ": ");
            t.OpenElement(2, "strong");
            t.AddContent(3, value.ToString("F2"));
            t.CloseElement();
        }));
        b.CloseComponent();
    }

    // ------------------------------------------------------------------
    // Transfer-menu columns.
    // ------------------------------------------------------------------
    private List<TableColumn<ColdBridgeWrapper>> TransferColumns
    {
        get
        {
            // The temperatures are read once per get and captured by the TAB_W column, and the
            // getter builds a new list on every access.
            double tin = State.Model!.Building?.DesignRoomTemp ?? 20d;
            double tout = State.Model.Building?.OutdoorDesignTemp ?? -12d;
            // Number setters parse the text with the app culture and then clamp it with
            // Validation.Correct, so imported values pass the same limits as blur correction; code
            // setters trim whitespace. The HT and TAB_W columns have no Set because they are
            // computed.
            return new List<TableColumn<ColdBridgeWrapper>>
            {
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_NAME"],       Kind = TableCellKind.Text,    Text = x => x.Name,          Set = (x, v) => x.Name = v },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_LENGTH"],     Kind = TableCellKind.Number,  Number = x => x.Length,     Set = (x, v) => x.Length = Validation.Correct(ParseD(v), BuildingLimits.CBLength) },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_PSI"],        Kind = TableCellKind.Number,  NumberFormat = "0.###", Number = x => x.PsiValue, Set = (x, v) => x.PsiValue = Validation.Correct(ParseD(v), BuildingLimits.PsiValue) },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_B"],          Kind = TableCellKind.Number,  Number = x => x.BFactor,     Set = (x, v) => x.BFactor = Validation.Correct(ParseD(v), BuildingLimits.BFactor) },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_HT"],         Kind = TableCellKind.Number,  NumberFormat = "0.##", Number = x => x.HtWK() },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_TD_IN"],      Kind = TableCellKind.Code,    Text = x => x.TdIn,   Set = (x, v) => x.TdIn  = v.Trim() },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_TD_OUT"],     Kind = TableCellKind.Code,    Text = x => x.TdOut,  Set = (x, v) => x.TdOut = v.Trim() },
                new TableColumn<ColdBridgeWrapper> { Header = Loc["TBL_HDR_CB_TAB_W"],      Kind = TableCellKind.Number,  NumberFormat = "0.##", Number = x => x.TabW(tin, tout) },
            };
        }
    }

    // ------------------------------------------------------------------
    // Totals
    // ------------------------------------------------------------------
    private double TotalLength => State.Model?.ColdBridges.Sum(x => x.Length) ?? 0;
    private double TotalHt     => State.Model?.ColdBridges.Sum(x => x.HtWK()) ?? 0;
    /// <summary>
    /// All three totals return 0 with no model. TotalTab uses the same temperature fallbacks as the
    /// grid column and the transfer columns.
    /// </summary>
    private double TotalTab    => State.Model?.ColdBridges.Sum(x => x.TabW(State.Model.Building?.DesignRoomTemp ?? 20d, State.Model.Building?.OutdoorDesignTemp ?? -12d)) ?? 0;

    /// <summary>
    /// Opens the B-value dialog for a cold bridge and copies the result into
    /// its <see cref="ColdBridgeWrapper.BFactor"/>.
    /// </summary>
    private async Task OpenBDialog(ColdBridgeWrapper cb)
    {
        // The early returns mean an adornment click with no model or no unheated spaces does
        // nothing.
        if (State.Model is null) return;
        if (!State.Model.UnheatedSpaces.Any()) return;
        var parameters = new DialogParameters<BValueFromUnheatedDialog>
        {
            { d => d.Spaces, State.Model.UnheatedSpaces },
        };
        // The dialog receives the model's unheated spaces, and the method waits for the user to
        // close it before going on.
        var dialog = await Dialogs.ShowAsync<BValueFromUnheatedDialog>(Loc["DIALOG_SELECT_B_TITLE"], parameters);
        var result = await dialog.Result;
        // Only a dialog that was not canceled and returned a double changes the row; any other
        // result leaves BFactor as it was. The chosen value is stored as returned, without
        // Validation.Correct.
        if (result is { Canceled: false, Data: double b })
        {
            RecordField(Loc["FIELD_OPAQUE_B"], cb.BFactor.ToString("F2"), b.ToString("F2"),
                cb.Uid, "COLD_BRIDGE", "has_b",
                cb.BFactor.ToString(System.Globalization.CultureInfo.InvariantCulture),
                b.ToString(System.Globalization.CultureInfo.InvariantCulture));
            cb.BFactor = b;
            FlushEdit(); Changed();
        }
    }

    // ------------------------------------------------------------------
    // Structural edits
    // ------------------------------------------------------------------

    private void AddCB()
    {
        // The structural record is written before the model changes, then RebuildModel runs, in
        // the same order as the import callbacks.
        RecordStructural("BTN_ADD_COLD_BRIDGE");
        State.Model!.AddColdBridge();
        RebuildModel();
    }

    /// <summary>
    /// The row to remove is the grid item captured when the delete cell was rendered.
    /// </summary>
    private void DeleteCB(ColdBridgeWrapper cb)
    {
        RecordStructural("BTN_DELETE_COLD_BRIDGE");
        State.Model!.RemoveColdBridge(cb);
        RebuildModel();
    }
}
