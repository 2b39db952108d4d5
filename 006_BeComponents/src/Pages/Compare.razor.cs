/*
 * Builds a page at /compare that checks the shared model against an Excel workbook in two ways.
 * Cell values are read through ComparisonService and cached by IExcelCacheService under one of two
 * keys: a desktop key built from the path and last write time, or a web key built from the file
 * name. The cache is restored after the first render. The results tab runs the model calculation,
 * compares its ResXml with the cached cells and parses the returned semicolon CSV into CompareRow
 * items. The model tab opens the workbook bytes as an ExcelInputBook, lists ModelDiffRow items
 * from ModelInputComparer and writes Excel values back into the model through each row's apply
 * action. The page subscribes to ModelStateService's change event in OnInitialized and detaches in
 * Dispose.
 */
using System.Text.Json.Serialization;
using QualaRia;
using BeComponents.Services;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using QualaRia.ModelCompare;

namespace BeComponents.Pages;

/// <summary>
/// The page derives from ComponentBase and writes its render tree by hand. IDisposable is needed to
/// detach the model-change handler and to release the open input book.
/// </summary>
[Route("/compare")]
public class Compare : ComponentBase, IDisposable
{
    /// <summary>
    /// _state is shared with other pages. Its Model gates both tabs, and this page writes back into
    /// it through SetLastResXml, MarkDirty and the row apply actions.
    /// </summary>
    [Inject] private ModelStateService _state { get; set; } = default!;
    /// <summary>
    /// _settings supplies the saved Excel path, the native picker, saving of a new path and the
    /// ForceFileFallback switch.
    /// </summary>
    [Inject] private ISettingsService _settings { get; set; } = default!;
    /// <summary>
    /// _excelCache stores cell dictionaries by key and remembers the last used key, which
    /// TryRestoreCacheAsync falls back to.
    /// </summary>
    [Inject] private IExcelCacheService _excelCache { get; set; } = default!;
    /// <summary>
    /// Runs the model calculation whose ResXml feeds the results comparison.
    /// </summary>
    [Inject] private ICalculationService _beCalcSvc { get; set; } = default!;
    [Inject] private ISnackbar _snackbar { get; set; } = default!;
    /// <summary>
    /// Only initialised in OnAfterRenderAsync; its Status then sets _licenseValid.
    /// </summary>
    [Inject] private ILicenseService _license { get; set; } = default!;

    // ---------------------------------------------------------------------
    // State
    // ---------------------------------------------------------------------
    bool _licenseChecked;
    /// <summary>
    /// Read only once _licenseChecked is true, so the lock alert never shows before the license
    /// service has answered.
    /// </summary>
    bool _licenseValid;
    /// <summary>
    /// Path of the workbook on disk, taken from settings at start or from the native picker. Web
    /// uploads leave it unchanged.
    /// </summary>
    string? _excelPath;
    /// <summary>
    /// Name shown next to the loaded cell count. It is either the file name or a name derived from
    /// the last used cache key.
    /// </summary>
    string? _displayName;
    /// <summary>
    /// Key of the cache entry currently held in _cachedValues. RunCompareAsync compares it with a
    /// fresh desktop key to notice a changed file. A non-null value shows the clear button and the
    /// key caption.
    /// </summary>
    string? _currentStorageKey;
    /// <summary>
    /// Mapped Excel cell values keyed by cell name. Null keeps the compare button disabled and
    /// hides the loaded alert.
    /// </summary>
    Dictionary<string, double>? _cachedValues;
    /// <summary>
    /// True when _cachedValues came from the cache rather than a fresh read. It only picks the
    /// wording of the loaded alert.
    /// </summary>
    bool _fromCache;
    /// <summary>
    /// Disables the pick, clear and compare buttons while a load or compare runs. Every handler
    /// that sets it resets it in a finally block.
    /// </summary>
    bool _busy;
    bool _hasPicker = true;   // assume; refined in OnAfterRenderAsync
    /// <summary>
    /// Progress text shown beside the spinner. The spinner only appears while _busy is true and
    /// this is set.
    /// </summary>
    string? _statusMsg;
    /// <summary>
    /// Error text for the top alert. It is cleared at the start of each action and by the alert's
    /// close icon.
    /// </summary>
    string? _errorMsg;
    /// <summary>
    /// Rows parsed from the comparison CSV. They are cleared before each compare and by
    /// ClearCacheAsync.
    /// </summary>
    List<CompareRow> _rows = [];

    // Model ↔ Excel sammenligning
    byte[]? _excelBytes;                 // seneste valgte/loadede xlsx som bytes
    ExcelInputBook? _inputBook;          // åbnet bog til model-sammenligning
    /// <summary>
    /// Rows from ModelInputComparer, rebuilt after every apply so that their statuses follow the
    /// edited model.
    /// </summary>
    List<ModelDiffRow> _modelRows = [];
    /// <summary>
    /// Kept separate from _busy, so a model comparison only locks its own button.
    /// </summary>
    bool _modelBusy;
    string? _modelError;
    /// <summary>
    /// Starts on, so the model table first lists only rows whose status is not Match.
    /// </summary>
    bool _showOnlyModelDiffs = true;

    /// <summary>
    /// JS is only called after the first render or from click handlers.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    // ---------------------------------------------------------------------
    // Icons
    // ---------------------------------------------------------------------
    private const string IconArrowsLeftRight = "<g transform=\"scale(0.09375)\"><path d=\"M213.66,181.66l-32,32a8,8,0,0,1-11.32-11.32L188.69,184H48a8,8,0,0,1,0-16H188.69l-18.35-18.34a8,8,0,0,1,11.32-11.32l32,32A8,8,0,0,1,213.66,181.66Zm-139.32-64a8,8,0,0,0,11.32-11.32L67.31,88H208a8,8,0,0,0,0-16H67.31L85.66,53.66A8,8,0,0,0,74.34,42.34l-32,32a8,8,0,0,0,0,11.32Z\"/></g>";
    /// <summary>
    /// Icon constants are raw SVG group markup passed to the Icon and StartIcon parameters of
    /// MudBlazor components.
    /// </summary>
    private const string IconWarning = "<g transform=\"scale(0.09375)\"><path d=\"M236.8,188.09,149.35,36.22h0a24.76,24.76,0,0,0-42.7,0L19.2,188.09a23.51,23.51,0,0,0,0,23.72A24.35,24.35,0,0,0,40.55,224h174.9a24.35,24.35,0,0,0,21.33-12.19A23.51,23.51,0,0,0,236.8,188.09ZM222.93,203.8a8.5,8.5,0,0,1-7.48,4.2H40.55a8.5,8.5,0,0,1-7.48-4.2,7.59,7.59,0,0,1,0-7.72L120.52,44.21a8.75,8.75,0,0,1,15,0l87.45,151.87A7.59,7.59,0,0,1,222.93,203.8ZM120,144V104a8,8,0,0,1,16,0v40a8,8,0,0,1-16,0Zm20,36a12,12,0,1,1-12-12A12,12,0,0,1,140,180Z\"/></g>";
    private const string IconLock = "<g transform=\"scale(0.09375)\"><path d=\"M208,80H176V56a48,48,0,0,0-96,0V80H48A16,16,0,0,0,32,96V208a16,16,0,0,0,16,16H208a16,16,0,0,0,16-16V96A16,16,0,0,0,208,80ZM96,56a32,32,0,0,1,64,0V80H96ZM208,208H48V96H208V208Zm-68-56a12,12,0,1,1-12-12A12,12,0,0,1,140,152Z\"/></g>";
    private const string IconFolderOpen = "<g transform=\"scale(0.09375)\"><path d=\"M245,110.64A16,16,0,0,0,232,104H216V88a16,16,0,0,0-16-16H130.67L102.94,51.2a16.14,16.14,0,0,0-9.6-3.2H40A16,16,0,0,0,24,64V208h0a8,8,0,0,0,8,8H211.1a8,8,0,0,0,7.59-5.47l28.49-85.47A16.05,16.05,0,0,0,245,110.64ZM93.34,64,123.2,86.4A8,8,0,0,0,128,88h72v16H69.77a16,16,0,0,0-15.18,10.94L40,158.7V64Zm112,136H43.1l26.67-80H232Z\"/></g>";
    private const string IconTrash = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";
    private const string IconTable = "<g transform=\"scale(0.09375)\"><path d=\"M224,48H32a8,8,0,0,0-8,8V192a16,16,0,0,0,16,16H216a16,16,0,0,0,16-16V56A8,8,0,0,0,224,48ZM40,112H80v32H40Zm56,0H216v32H96ZM216,64V96H40V64ZM40,160H80v32H40Zm176,32H96V160H216v32Z\"/></g>";
    private const string IconListChecks = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H128a8,8,0,0,1,0-16h88A8,8,0,0,1,224,128ZM128,72h88a8,8,0,0,0,0-16H128a8,8,0,0,0,0,16Zm88,112H128a8,8,0,0,0,0,16h88a8,8,0,0,0,0-16ZM82.34,42.34,56,68.69,45.66,58.34A8,8,0,0,0,34.34,69.66l16,16a8,8,0,0,0,11.32,0l32-32A8,8,0,0,0,82.34,42.34Zm0,64L56,132.69,45.66,122.34a8,8,0,0,0-11.32,11.32l16,16a8,8,0,0,0,11.32,0l32-32a8,8,0,0,0-11.32-11.32Zm0,64L56,196.69,45.66,186.34a8,8,0,0,0-11.32,11.32l16,16a8,8,0,0,0,11.32,0l32-32a8,8,0,0,0-11.32-11.32Z\"/></g>";
    private const string IconArrowLeft = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H59.31l58.35,58.34a8,8,0,0,1-11.32,11.32l-72-72a8,8,0,0,1,0-11.32l72-72a8,8,0,0,1,11.32,11.32L59.31,120H216A8,8,0,0,1,224,128Z\"/></g>";

    // ---------------------------------------------------------------------
    // Layout
    // ---------------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders in this order: title, heading, experimental notice, license alert, no-model
        // hint, Excel card, error alert, then the two tabs. Sequence numbers are fixed per call
        // site so Blazor's diff can match frames between renders. Numbers inside a child fragment
        // belong to that fragment's own builder.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Loc["PAGE_COMPARE"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.h4);
        builder.AddComponentParameter(6, "GutterBottom", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIcon>(8);
            b.AddComponentParameter(9, "Icon", IconArrowsLeftRight);
            b.AddComponentParameter(10, "Class", "me-2");
            b.CloseComponent();
            b.AddMarkupContent(11, " ");
            b.AddContent(12, Loc["PAGE_COMPARE"].Value);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudAlert>(14);
        builder.AddComponentParameter(15, "Severity", Severity.Warning);
        builder.AddComponentParameter(16, "Icon", IconWarning);
        builder.AddComponentParameter(17, "Class", "mb-4");
        builder.AddComponentParameter(18, "Style", "max-width:760px");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(b => b.AddContent(20, Loc["COMPARE_EXPERIMENTAL_DISCLAIMER"].Value)));
        builder.CloseComponent();

        // Shown only after the license check has finished, so the lock alert does not flash on the
        // first render while _licenseChecked is still false.
        if (_licenseChecked && !_licenseValid)
        {
            builder.OpenComponent<MudAlert>(21);
            builder.AddComponentParameter(22, "Severity", Severity.Error);
            builder.AddComponentParameter(23, "Icon", IconLock);
            builder.AddComponentParameter(24, "Class", "mb-4");
            builder.AddComponentParameter(25, "Style", "max-width:760px");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(b => b.AddContent(27, Loc["ENTER_LICENSE_IN_SETTINGS"].Value)));
            builder.CloseComponent();
        }

        // The no-model hint links to the app root. While Model is null, the compare button stays
        // disabled and the model tab shows only a hint.
        if (_state.Model is null)
        {
            builder.OpenComponent<MudAlert>(28);
            builder.AddComponentParameter(29, "Severity", Severity.Info);
            builder.AddComponentParameter(30, "Class", "mb-4");
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(32, Loc["COMPARE_NO_RESULTS"].Value);
                b.AddMarkupContent(33, " ");
                b.OpenComponent<MudLink>(34);
                b.AddComponentParameter(35, "Href", "./");
                b.AddAttribute(36, "ChildContent", (RenderFragment)(l => l.AddContent(37, Loc["COMPARE_NO_RESULTS_LINK"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(38, " ");
                b.AddContent(39, Loc["COMPARE_NO_RESULTS_SUFFIX"].Value);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCard>(40);
        builder.AddComponentParameter(41, "Class", "mb-4");
        builder.AddComponentParameter(42, "Style", "max-width:760px");
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(44);
            card.AddAttribute(45, "ChildContent", (RenderFragment)BuildExcelSection);
            card.CloseComponent();
        }));
        builder.CloseComponent();

        if (_errorMsg is not null)
        {
            // Dismissing the alert clears _errorMsg, and the EventCallback re-renders the page so
            // the alert disappears.
            builder.OpenComponent<MudAlert>(141);
            builder.AddComponentParameter(142, "Severity", Severity.Error);
            builder.AddComponentParameter(143, "Class", "mb-4");
            builder.AddComponentParameter(144, "ShowCloseIcon", true);
            builder.AddComponentParameter(145, "CloseIconClicked",
                EventCallback.Factory.Create<MudAlert>(this, () => { _errorMsg = null; }));
            builder.AddAttribute(146, "ChildContent", (RenderFragment)(b => b.AddContent(147, _errorMsg)));
            builder.CloseComponent();
        }

        // The results tab reads _cachedValues and _rows. The model tab reads the workbook bytes
        // and _modelRows, so the two comparisons do not share results.
        builder.OpenComponent<MudTabs>(148);
        builder.AddComponentParameter(149, "Elevation", 1);
        builder.AddComponentParameter(150, "Rounded", true);
        builder.AddComponentParameter(151, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(152, "PanelClass", "pt-4");
        builder.AddAttribute(153, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(154);
            tabs.AddComponentParameter(155, "Text", Loc["SECTION_RESULTS"].Value);
            tabs.AddComponentParameter(156, "Icon", IconTable);
            tabs.AddAttribute(157, "ChildContent", (RenderFragment)BuildResultsTab);
            tabs.CloseComponent();

            tabs.OpenComponent<MudTabPanel>(305);
            tabs.AddComponentParameter(306, "Text", Loc["BTN_COMPARE_MODEL"].Value);
            tabs.AddComponentParameter(307, "Icon", IconListChecks);
            tabs.AddAttribute(308, "ChildContent", (RenderFragment)BuildModelTab);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows one of three states: cells loaded (with count and name), a saved disk path that exists
    /// but has no loaded cells, or nothing. After that come the pick and clear buttons, the cache
    /// key caption and the XML source chip.
    /// </summary>
    private void BuildExcelSection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(46);
        builder.AddComponentParameter(47, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(48, "GutterBottom", true);
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(b => b.AddContent(50, Loc["COMPARE_EXCEL_SECTION"].Value)));
        builder.CloseComponent();

        if (_cachedValues is not null)
        {
            builder.OpenComponent<MudAlert>(51);
            builder.AddComponentParameter(52, "Severity", Severity.Success);
            builder.AddComponentParameter(53, "Dense", true);
            builder.AddComponentParameter(54, "Class", "mb-3");
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(b =>
            {
                // _fromCache only changes the wording. The cell count comes from the loaded
                // dictionary either way.
                b.AddContent(56, _fromCache
                    ? Loc["MSG_EXCEL_LOADED_CACHE_SHORT"].Value
                    : Loc["MSG_EXCEL_LOADED_SHORT"].Value);
                b.AddMarkupContent(57, " ");
                b.AddContent(58, Loc["MSG_EXCEL_CELLS", _cachedValues.Count].Value);
                if (!string.IsNullOrEmpty(_displayName))
                {
                    b.OpenElement(59, "span");
                    b.AddContent(60, " (");
                    b.AddContent(61, _displayName);
                    b.AddContent(62, ")");
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
        else if (!string.IsNullOrEmpty(_excelPath) && File.Exists(_excelPath))
        {
            // Reached when no cells are loaded but the saved path still exists, for example after
            // ClearCacheAsync, which keeps _excelPath.
            builder.OpenComponent<MudAlert>(63);
            builder.AddComponentParameter(64, "Severity", Severity.Warning);
            builder.AddComponentParameter(65, "Dense", true);
            builder.AddComponentParameter(66, "Class", "mb-3");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(68, Path.GetFileName(_excelPath));
                b.AddMarkupContent(69, " — ");
                b.AddContent(70, Loc["MSG_EXCEL_NOT_LOADED"].Value);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudStack>(71);
        builder.AddComponentParameter(72, "Row", true);
        builder.AddComponentParameter(73, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(74, "Spacing", 2);
        builder.AddComponentParameter(75, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddComponentParameter(76, "Class", "mb-2");
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(b =>
        {
            // ForceFileFallback forces the InputFile path even when the browser reports a picker.
            // Since _hasPicker starts true, the native button can be swapped for the fallback
            // right after the first render.
            if (_hasPicker && !_settings.ForceFileFallback)
            {
                b.OpenComponent<MudButton>(78);
                b.AddComponentParameter(79, "Variant", Variant.Outlined);
                b.AddComponentParameter(80, "StartIcon", IconFolderOpen);
                b.AddComponentParameter(81, "Color", Color.Primary);
                b.AddComponentParameter(82, "Disabled", _busy);
                b.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPickerClickAsync));
                b.AddAttribute(84, "ChildContent", (RenderFragment)(t => t.AddContent(85, Loc["COMPARE_EXCEL_BROWSE"].Value)));
                b.CloseComponent();
            }
            else
            {
                // The label points at the hidden InputFile by id, so clicking the span-rendered
                // button inside it opens the browser file dialog. display:contents keeps the label
                // from adding its own box.
                b.OpenElement(86, "label");
                b.AddAttribute(87, "for", "be-excel-open-input");
                b.AddAttribute(88, "style", "display:contents");
                b.OpenComponent<MudButton>(89);
                b.AddComponentParameter(90, "Variant", Variant.Outlined);
                b.AddComponentParameter(91, "StartIcon", IconFolderOpen);
                b.AddComponentParameter(92, "Color", Color.Primary);
                b.AddComponentParameter(93, "Disabled", _busy);
                b.AddComponentParameter(94, "HtmlTag", "span");
                b.AddAttribute(95, "ChildContent", (RenderFragment)(t => t.AddContent(96, Loc["COMPARE_EXCEL_BROWSE"].Value)));
                b.CloseComponent();
                b.CloseElement();

                // accept only filters the browser dialog to .xlsx files.
                // OnFallbackExcelSelectedAsync does not check the extension itself.
                b.OpenComponent<InputFile>(98);
                b.AddComponentParameter(99, "id", "be-excel-open-input");
                b.AddComponentParameter(100, "style", "display:none");
                b.AddComponentParameter(101, "accept", ".xlsx");
                b.AddComponentParameter(102, "OnChange",
                    EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFallbackExcelSelectedAsync));
                b.CloseComponent();
            }

            // The clear button only exists while a cache key is loaded. This also keeps
            // ClearCacheAsync from being offered with no key.
            if (_currentStorageKey is not null)
            {
                b.OpenComponent<MudTooltip>(103);
                b.AddComponentParameter(104, "Text", Loc["TOOLTIP_CLEAR_CACHE"].Value);
                b.AddAttribute(105, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<MudButton>(106);
                    t.AddComponentParameter(107, "Variant", Variant.Outlined);
                    t.AddComponentParameter(108, "StartIcon", IconTrash);
                    t.AddComponentParameter(109, "Color", Color.Error);
                    t.AddComponentParameter(110, "Disabled", _busy);
                    t.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearCacheAsync));
                    t.AddAttribute(112, "ChildContent", (RenderFragment)(x => x.AddContent(113, Loc["BTN_CLEAR_CACHE"].Value)));
                    t.CloseComponent();
                }));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (_currentStorageKey is not null)
        {
            builder.OpenComponent<MudText>(114);
            builder.AddComponentParameter(115, "Typo", Typo.caption);
            builder.AddComponentParameter(116, "Color", Color.Secondary);
            builder.AddComponentParameter(117, "Class", "d-block");
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(119, Loc["LABEL_CACHE_KEY"].Value);
                b.AddContent(120, ": ");
                b.AddContent(121, _currentStorageKey);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(122);
        builder.AddComponentParameter(123, "Typo", Typo.caption);
        builder.AddComponentParameter(124, "Color", Color.Secondary);
        builder.AddComponentParameter(125, "Class", "d-block mt-1");
        builder.AddAttribute(126, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(127, Loc["COMPARE_XML_SOURCE"].Value);
            b.AddMarkupContent(128, ": ");
            // The return ends this fragment early, so exactly one chip is rendered.
            if (_state.Model is not null)
            {
                b.OpenComponent<MudChip<string>>(129);
                b.AddComponentParameter(130, "Size", (Size?)Size.Small);
                b.AddComponentParameter(131, "Color", (Color?)Color.Success);
                b.AddComponentParameter(132, "Class", "ms-1");
                b.AddAttribute(133, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(134, "Model ✓")));
                b.CloseComponent();
                return;
            }
            b.OpenComponent<MudChip<string>>(135);
            b.AddComponentParameter(136, "Size", (Size?)Size.Small);
            b.AddComponentParameter(137, "Color", (Color?)Color.Default);
            b.AddComponentParameter(138, "Class", "ms-1");
            b.AddAttribute(139, "ChildContent", (RenderFragment)(c => c.AddContent(140, Loc["COMPARE_XML_NONE"].Value)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The compare button needs both a model and loaded cells. The result heading and table are
    /// built only when the last compare produced rows.
    /// </summary>
    private void BuildResultsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(158);
        builder.AddComponentParameter(159, "Row", true);
        builder.AddComponentParameter(160, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(161, "Spacing", 2);
        builder.AddComponentParameter(162, "Class", "mb-3");
        builder.AddComponentParameter(163, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddAttribute(164, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(165);
            b.AddComponentParameter(166, "Variant", Variant.Filled);
            b.AddComponentParameter(167, "Color", Color.Primary);
            b.AddComponentParameter(168, "StartIcon", IconArrowsLeftRight);
            b.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunCompareAsync));
            // Disabled while busy, with no model, or with no cells. For example, a page restored
            // from cache with no model open stays disabled until a model arrives, and
            // OnModelChanged then re-renders it.
            b.AddComponentParameter(170, "Disabled", _busy || _state.Model is null || _cachedValues is null);
            b.AddAttribute(171, "ChildContent", (RenderFragment)(t => t.AddContent(172, Loc["COMPARE_BTN"].Value)));
            b.CloseComponent();

            if (_busy && _statusMsg is not null)
            {
                b.OpenComponent<MudProgressCircular>(173);
                b.AddComponentParameter(174, "Size", Size.Small);
                b.AddComponentParameter(175, "Indeterminate", true);
                b.CloseComponent();

                b.OpenComponent<MudText>(177);
                b.AddComponentParameter(178, "Typo", Typo.body2);
                b.AddComponentParameter(179, "Color", Color.Secondary);
                b.AddAttribute(180, "ChildContent", (RenderFragment)(t => t.AddContent(181, _statusMsg)));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Before the first compare, or after the rows were cleared, neither the title nor an empty
        // table is rendered.
        if (_rows.Count == 0) return;

        builder.OpenComponent<MudText>(182);
        builder.AddComponentParameter(183, "Typo", Typo.h5);
        builder.AddComponentParameter(184, "GutterBottom", true);
        builder.AddAttribute(185, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(186, Loc["COMPARE_RESULTS_TITLE"].Value);
            b.AddContent(187, " (");
            b.AddContent(188, _rows.Count);
            b.AddMarkupContent(189, ")");
        }));
        builder.CloseComponent();

        // Sorting is done by the table using the key functions below. The value columns sort by
        // the parsed Raw numbers, and text that does not parse counts as 0 through
        // GetValueOrDefault.
        builder.OpenComponent<MudTable<CompareRow>>(190);
        builder.AddComponentParameter(191, "Items", (IEnumerable<CompareRow>)_rows);
        builder.AddComponentParameter(192, "Dense", true);
        builder.AddComponentParameter(193, "Striped", true);
        builder.AddComponentParameter(194, "Hover", true);
        builder.AddComponentParameter(195, "FixedHeader", true);
        builder.AddComponentParameter(196, "Height", "600px");
        builder.AddComponentParameter(197, "SortLabel", "Sort By");
        builder.AddComponentParameter(198, "Style", "max-width:1400px");
        builder.AddAttribute(199, "HeaderContent", (RenderFragment)(h =>
        {
            // StatusOrder puts Fail first in ascending order and unknown statuses last.
            AddSortHeader<CompareRow>(h, 200, x => x.StatusOrder, Loc["COMPARE_COL_STATUS"].Value);
            AddSortHeader<CompareRow>(h, 207, x => x.Description, Loc["COMPARE_COL_DESCRIPTION"].Value);
            AddSortHeader<CompareRow>(h, 214, x => x.Table, Loc["COMPARE_COL_TABLE"].Value);
            AddSortHeader<CompareRow>(h, 221, x => x.Row, Loc["COMPARE_COL_ROW"].Value);
            AddSortHeader<CompareRow>(h, 228, x => x.ExcelCell, Loc["COMPARE_COL_CELL"].Value);
            AddSortHeader<CompareRow>(h, 235, x => x.XmlValueRaw.GetValueOrDefault(), Loc["COMPARE_COL_XML"].Value);
            AddSortHeader<CompareRow>(h, 242, x => x.ExcelValueRaw.GetValueOrDefault(), Loc["COMPARE_COL_EXCEL"].Value);
            AddSortHeader<CompareRow>(h, 249, x => x.DiffRaw.GetValueOrDefault(), Loc["COMPARE_COL_DIFF"].Value);
            AddSortHeader<CompareRow>(h, 256, x => x.PctDiffRaw.GetValueOrDefault(), Loc["COMPARE_COL_PCTDIFF"].Value);
        }));
        // Each row shows a status chip coloured by StatusColor, followed by the CSV text as it was
        // parsed. Only the Diff and PctDiff cells get DiffStyle.
        builder.AddAttribute(262, "RowTemplate", (RenderFragment<CompareRow>)(context => r =>
        {
            r.OpenComponent<MudTd>(263);
            r.AddAttribute(264, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<MudChip<string>>(265);
                c.AddComponentParameter(266, "Size", (Size?)Size.Small);
                c.AddComponentParameter(267, "Color", (Color?)StatusColor(context.Status));
                c.AddAttribute(268, "ChildContent", (RenderFragment)(t => t.AddContent(269, context.Status)));
                c.CloseComponent();
            }));
            r.CloseComponent();

            // Cell sequences step by four or five, leaving room for AddCell's sequence+1 and
            // sequence+2.
            AddCell(r, 271, context.Description);
            AddCell(r, 275, context.Table);
            AddCell(r, 279, context.Row);
            AddCell(r, 283, context.ExcelCell);
            AddCell(r, 287, context.XmlValue);
            AddCell(r, 291, context.ExcelValue);
            AddCell(r, 295, context.Diff, DiffStyle(context.Status));
            AddCell(r, 300, context.PctDiff, DiffStyle(context.Status));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Without a model, only a hint is shown. Otherwise the compare button needs workbook bytes,
    /// either uploaded or readable from _excelPath. Bulk apply and the filter switch appear only
    /// after a comparison has produced rows.
    /// </summary>
    private void BuildModelTab(RenderTreeBuilder builder)
    {
        if (_state.Model is null)
        {
            builder.OpenComponent<MudAlert>(309);
            builder.AddComponentParameter(310, "Severity", Severity.Info);
            builder.AddAttribute(311, "ChildContent", (RenderFragment)(b => b.AddContent(312, Loc["MSG_OPEN_MODEL_FIRST"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(313);
        builder.AddComponentParameter(314, "Row", true);
        builder.AddComponentParameter(315, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(316, "Spacing", 2);
        builder.AddComponentParameter(317, "Class", "mb-3");
        builder.AddComponentParameter(318, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddAttribute(319, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(320);
            b.AddComponentParameter(321, "Variant", Variant.Filled);
            b.AddComponentParameter(322, "Color", Color.Primary);
            b.AddComponentParameter(323, "StartIcon", IconListChecks);
            // GetExcelBytes runs here and again below. When no uploaded bytes are held, each call
            // reads the whole file at _excelPath.
            b.AddComponentParameter(324, "Disabled", _modelBusy || GetExcelBytes() is null);
            b.AddComponentParameter(325, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunModelCompareAsync));
            b.AddAttribute(326, "ChildContent", (RenderFragment)(t => t.AddContent(327, Loc["BTN_COMPARE_MODEL"].Value)));
            b.CloseComponent();

            if (_modelRows.Count > 0)
            {
                b.OpenComponent<MudButton>(328);
                b.AddComponentParameter(329, "Variant", Variant.Outlined);
                b.AddComponentParameter(330, "Color", Color.Primary);
                b.AddComponentParameter(331, "StartIcon", IconArrowLeft);
                b.AddComponentParameter(332, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BulkToModel));
                b.AddAttribute(333, "ChildContent", (RenderFragment)(t => t.AddContent(334, Loc["BTN_UPDATE_FROM_EXCEL"].Value)));
                b.CloseComponent();

                b.OpenComponent<MudSwitch<bool>>(336);
                b.AddComponentParameter(337, "Color", Color.Primary);
                b.AddComponentParameter(338, "Label", Loc["LABEL_ONLY_DIFFERENCES"].Value);
                b.AddComponentParameter(339, "Value", _showOnlyModelDiffs);
                // The switch writes _showOnlyModelDiffs directly. The callback re-renders the tab,
                // which rebuilds the visible list.
                b.AddComponentParameter(340, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, v => { _showOnlyModelDiffs = v; }));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (GetExcelBytes() is null)
        {
            builder.OpenComponent<MudAlert>(341);
            builder.AddComponentParameter(342, "Severity", Severity.Warning);
            builder.AddComponentParameter(343, "Dense", true);
            builder.AddAttribute(344, "ChildContent", (RenderFragment)(b => b.AddContent(345, Loc["MSG_LOAD_EXCEL_FIRST"].Value)));
            builder.CloseComponent();
        }

        if (_modelError is not null)
        {
            builder.OpenComponent<MudAlert>(346);
            builder.AddComponentParameter(347, "Severity", Severity.Error);
            builder.AddComponentParameter(348, "Class", "mb-2");
            builder.AddComponentParameter(349, "ShowCloseIcon", true);
            builder.AddComponentParameter(350, "CloseIconClicked",
                EventCallback.Factory.Create<MudAlert>(this, () => { _modelError = null; }));
            builder.AddAttribute(351, "ChildContent", (RenderFragment)(b => b.AddContent(352, _modelError)));
            builder.CloseComponent();
        }

        if (_modelRows.Count == 0) return;

        // Materialized once per render. With the switch on, Match rows are hidden, while the
        // summary counts below still use all rows.
        var visible = (_showOnlyModelDiffs
            ? _modelRows.Where(r => r.Status != DiffStatus.Match)
            : _modelRows).ToList();

        builder.OpenComponent<MudText>(353);
        builder.AddComponentParameter(354, "Typo", Typo.body2);
        builder.AddComponentParameter(355, "Color", Color.Secondary);
        builder.AddComponentParameter(356, "Class", "mb-2");
        builder.AddAttribute(357, "ChildContent", (RenderFragment)(b =>
        {
            // IsDiff and Missing are counted separately here, so the two numbers need not add up
            // to the rows shown.
            b.AddContent(358, _modelRows.Count(r => r.IsDiff));
            b.AddMarkupContent(359, " forskelle · ");
            b.AddContent(360, _modelRows.Count(r => r.Status == DiffStatus.Missing));
            b.AddMarkupContent(361, " mangler · af ");
            b.AddContent(362, _modelRows.Count);
            b.AddMarkupContent(363, " felter");
        }));
        builder.CloseComponent();

        // The all-match notice depends on IsDiff only, so it can appear while Missing rows are
        // listed.
        if (!_modelRows.Any(r => r.IsDiff))
        {
            builder.OpenComponent<MudAlert>(364);
            builder.AddComponentParameter(365, "Severity", Severity.Success);
            builder.AddComponentParameter(366, "Dense", true);
            builder.AddComponentParameter(367, "Class", "mb-2");
            builder.AddAttribute(368, "ChildContent", (RenderFragment)(b => b.AddContent(369, Loc["COMPARE_MODEL_ALL_MATCH"].Value)));
            builder.CloseComponent();
        }

        // Items is the filtered list, so sorting and striping act only on the visible rows.
        builder.OpenComponent<MudTable<ModelDiffRow>>(370);
        builder.AddComponentParameter(371, "Items", (IEnumerable<ModelDiffRow>)visible);
        builder.AddComponentParameter(372, "Dense", true);
        builder.AddComponentParameter(373, "Striped", true);
        builder.AddComponentParameter(374, "Hover", true);
        builder.AddComponentParameter(375, "FixedHeader", true);
        builder.AddComponentParameter(376, "Height", "600px");
        builder.AddComponentParameter(377, "SortLabel", "Sortér");
        builder.AddComponentParameter(378, "Style", "max-width:1300px");
        builder.AddAttribute(379, "HeaderContent", (RenderFragment)(h =>
        {
            // Status sorts by ModelStatusOrder rather than by the enum value, so Diff rows come
            // first.
            AddSortHeader<ModelDiffRow>(h, 380, x => ModelStatusOrder(x.Status), "Status");
            AddSortHeader<ModelDiffRow>(h, 387, x => x.Group, "Gruppe");
            AddSortHeader<ModelDiffRow>(h, 394, x => x.Index, "Nr.");
            AddSortHeader<ModelDiffRow>(h, 401, x => x.ItemName, "Navn");
            AddSortHeader<ModelDiffRow>(h, 408, x => x.Field, "Felt");
            AddSortHeader<ModelDiffRow>(h, 415, x => x.ModelValue, "Model");
            AddSortHeader<ModelDiffRow>(h, 422, x => x.ExcelValue, "Excel");

            h.OpenComponent<MudTh>(429);
            h.AddAttribute(430, "ChildContent", (RenderFragment)(t => t.AddContent(431, "Handling")));
            h.CloseComponent();
        }));
        builder.AddAttribute(432, "RowTemplate", (RenderFragment<ModelDiffRow>)(context => r =>
        {
            r.OpenComponent<MudTd>(433);
            r.AddAttribute(434, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<MudChip<string>>(435);
                c.AddComponentParameter(436, "Size", (Size?)Size.Small);
                c.AddComponentParameter(437, "Color", (Color?)ModelStatusColor(context.Status));
                c.AddAttribute(438, "ChildContent", (RenderFragment)(t => t.AddContent(439, context.Status.ToString())));
                c.CloseComponent();
            }));
            r.CloseComponent();

            AddCell(r, 441, context.Group);
            // Index is stored zero-based and shown one-based, so Index 0 is shown as 1. Rows with
            // an empty ItemName get a blank number cell.
            AddCell(r, 445, context.ItemName.Length > 0 ? (context.Index + 1).ToString() : "");
            AddCell(r, 449, context.ItemName);
            AddCell(r, 453, context.Field);
            AddCell(r, 457, context.ModelValue, ModelDiffStyle(context.Status));
            AddCell(r, 462, context.ExcelValue, ModelDiffStyle(context.Status));

            r.OpenComponent<MudTd>(467);
            r.AddAttribute(468, "ChildContent", (RenderFragment)(c =>
            {
                // Only Diff rows get the apply button. Other statuses leave the cell empty.
                if (context.Status != DiffStatus.Diff) return;
                c.OpenComponent<MudTooltip>(469);
                c.AddComponentParameter(470, "Text", Loc["TOOLTIP_SET_MODEL_FROM_EXCEL"].Value);
                c.AddAttribute(471, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenComponent<MudIconButton>(472);
                    t.AddComponentParameter(473, "Icon", IconArrowLeft);
                    t.AddComponentParameter(474, "Size", Size.Small);
                    // A row can be Diff yet have no apply action. The button is then shown
                    // but disabled.
                    t.AddComponentParameter(475, "Disabled", context.ApplyToModel is null);
                    // ApplyRowToModel runs the row's action and then rebuilds all rows, so the
                    // clicked row's status can change or the row can vanish from the filtered
                    // list.
                    t.AddComponentParameter(476, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyRowToModel(context)));
                    t.CloseComponent();
                }));
                c.CloseComponent();
            }));
            r.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a MudTableSortLabel in a header cell, using sequence and sequence+1 at this level.
    /// Callers therefore space their numbers by at least two; they use seven. The inner fragment
    /// numbers its own frames from 0 to 3.
    /// </summary>
    private static void AddSortHeader<T>(RenderTreeBuilder builder, int sequence, Func<T, object> sortBy, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTableSortLabel<T>>(0);
            b.AddComponentParameter(1, "SortBy", sortBy);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, text)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence, sequence+1 and sequence+2. Skipping the Style frame when style is null is
    /// allowed because its number is the same whenever it is present. Callers pass an empty string
    /// when they want the frame with no visible style.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string? text, string? style = null)
    {
        builder.OpenComponent<MudTd>(sequence);
        if (style is not null)
            builder.AddComponentParameter(sequence + 1, "Style", style);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
    }

    // ---------------------------------------------------------------------
    // Lifecycle
    // ---------------------------------------------------------------------
    protected override void OnInitialized()
    {
        // The saved path is read before the first render so BuildExcelSection can show the
        // not-loaded warning. The cache itself is only restored after rendering.
        _excelPath = _settings.CompareExcelPath;
        // Subscribed once here and removed in Dispose. The handler only re-renders.
        _state.ModelChanged += OnModelChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once. JS interop is only usable after the component has rendered, so the picker
        // check, cache restore and license check all happen here.
        if (!firstRender) return;
        // The answer from beSupportsFilePicker can switch the Excel section from the native button
        // to the InputFile fallback.
        _hasPicker = await JS.InvokeAsync<bool>("beSupportsFilePicker");
        await TryRestoreCacheAsync();
        await _license.InitializeAsync();
        // Valid and CachedValid both count as licensed. Any other status shows the lock alert.
        _licenseValid = _license.Status is LicenseStatus.Valid or LicenseStatus.CachedValid;
        _licenseChecked = true;
        // Needed because state changed in OnAfterRenderAsync is not rendered automatically.
        StateHasChanged();
    }

    public void Dispose()
    {
        _state.ModelChanged -= OnModelChanged;
        // Releases the workbook opened by RunModelCompareAsync, if there is one.
        _inputBook?.Dispose();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, because the event can be
    /// raised by code running outside it.
    /// </summary>
    private void OnModelChanged() => InvokeAsync(StateHasChanged);

    // ---------------------------------------------------------------------
    // Auto-restore cache
    // ---------------------------------------------------------------------
    private async Task TryRestoreCacheAsync()
    {
        // First tries the entry for the saved disk path at its current last write time. If the
        // file is gone, the key is null or nothing was cached under it, the last used key is tried
        // instead. An edited file no longer matches its old entry, so the last used entry can be
        // restored in its place.
        if (!string.IsNullOrEmpty(_excelPath) && File.Exists(_excelPath))
        {
            var key = _excelCache.BuildDesktopKey(_excelPath, File.GetLastWriteTime(_excelPath));
            if (key is not null)
            {
                var cached = await _excelCache.TryGetAsync(key);
                if (cached is not null)
                {
                    // Uses the file name as the display name. The fallback below derives the name
                    // from the key instead.
                    ApplyCache(cached, key, Path.GetFileName(_excelPath));
                    return;
                }
            }
        }

        // The last used key can belong to a web upload. No bytes are restored with it, so the
        // model tab then depends on _excelPath for the workbook.
        var lastKey = await _excelCache.GetLastUsedKeyAsync();
        if (lastKey is not null)
        {
            var cached = await _excelCache.TryGetAsync(lastKey);
            if (cached is not null)
                ApplyCache(cached, lastKey, LastKeyToDisplayName(lastKey));
        }
    }

    /// <summary>
    /// Always marks the values as coming from the cache. Callers that have just read the file set
    /// _fromCache to false right after.
    /// </summary>
    private void ApplyCache(Dictionary<string, double> values, string key, string name)
    {
        _cachedValues = values;
        _currentStorageKey = key;
        _displayName = name;
        _fromCache = true;
    }

    /// <summary>
    /// Turns a cache key back into a readable name. Keys without the excel_ prefix are returned
    /// unchanged; otherwise the prefix and everything from the last underscore on are dropped.
    /// Example: excel_Budget_2_123 gives rest Budget_2_123 with its last underscore at index 8, so
    /// the result is Budget_2. An underscore only at index 0 leaves rest whole.
    /// </summary>
    private static string LastKeyToDisplayName(string key)
    {
        if (!key.StartsWith("excel_", StringComparison.Ordinal)) return key;
        var rest = key["excel_".Length..];
        var ticksSep = rest.LastIndexOf('_');
        return ticksSep > 0 ? rest[..ticksSep] : rest;
    }

    // ---------------------------------------------------------------------
    // File picker
    // ---------------------------------------------------------------------
    private async Task OnPickerClickAsync()
    {
        // Clears earlier messages before the dialog opens. _busy disables the pick button until
        // the finally block.
        _busy = true;
        _errorMsg = null;
        _statusMsg = null;
        try
        {
            // Native dialog først; ellers filvælgeren i browseren.
            var nativePath = await _settings.PickExcelFileAsync();
            if (nativePath is not null)
            {
                // A native path replaces the disk source. Uploaded bytes are dropped so
                // GetExcelBytes reads this file, and the path is saved before loading, so it
                // persists even if loading fails.
                _excelPath = nativePath;
                _excelBytes = null;
                await _settings.SaveCompareExcelPathAsync(nativePath);
                _statusMsg = Loc["COMPARE_LOADING_EXCEL"];
                // Shows the status text and spinner before the load starts.
                StateHasChanged();
                await LoadFromDiskAsync(nativePath);
            }
            else
            {
                // The JS helper returns the file name and base64 content, or null when nothing was
                // picked. The early return still runs the finally block that resets _busy.
                var result = await JS.InvokeAsync<ExcelFileResult?>("beExcelOpen");
                if (result is null) return;
                _statusMsg = Loc["COMPARE_LOADING_EXCEL"];
                StateHasChanged();
                // Decodes the base64 content into the bytes that ProcessExcelAsync keeps for the
                // model tab and reads for the cache.
                await ProcessExcelAsync(result.Name, Convert.FromBase64String(result.Content));
            }
        }
        catch (TaskCanceledException)
        {
            // Cancellation gets its own localized message. Any other exception's message is shown
            // as it is.
            _errorMsg = Loc["COMPARE_ERR_CANCELED"];
        }
        catch (Exception ex)
        {
            _errorMsg = ex.Message;
        }
        finally
        {
            _busy = false;
            _statusMsg = null;
        }
    }

    // Fallback: InputFile (browsere uden native file picker)
    private async Task OnFallbackExcelSelectedAsync(InputFileChangeEventArgs e)
    {
        // The file is already chosen here, so the status and spinner are shown straight away.
        _busy = true;
        _errorMsg = null;
        _statusMsg = Loc["COMPARE_LOADING_EXCEL"];
        StateHasChanged();
        try
        {
            using var ms = new MemoryStream();
            // Reads at most 20 * 1024 * 1024 = 20,971,520 bytes. A larger file makes the read
            // throw, and its message lands in _errorMsg.
            await e.File.OpenReadStream(maxAllowedSize: 20 * 1024 * 1024).CopyToAsync(ms);
            // The uploaded file's name becomes the web cache key source, and _excelPath is left
            // untouched.
            await ProcessExcelAsync(e.File.Name, ms.ToArray());
        }
        catch (TaskCanceledException)
        {
            _errorMsg = Loc["COMPARE_ERR_CANCELED"];
        }
        catch (Exception ex)
        {
            _errorMsg = ex.Message;
        }
        finally
        {
            _busy = false;
            _statusMsg = null;
        }
    }

    /// <summary>
    /// Looks up the entry for this path at its current last write time. A file saved since the last
    /// read gets a new key and is read again.
    /// </summary>
    private async Task LoadFromDiskAsync(string path)
    {
        var lastWrite = File.GetLastWriteTime(path);
        var key = _excelCache.BuildDesktopKey(path, lastWrite);

        var cached = await _excelCache.TryGetAsync(key);
        if (cached is not null)
        {
            // An entry with zero cells is deleted and treated as a miss, so the file is read again
            // below instead of loading an empty dictionary.
            if (cached.Count == 0)
            {
                await _excelCache.DeleteAsync(key);
                _snackbar.Add("Cache-posten var tom (0 celler) og er slettet. Filen læses på ny.", Severity.Warning);
            }
            else
            {
                ApplyCache(cached, key, Path.GetFileName(path));
                // Recording the key lets TryRestoreCacheAsync bring this entry back on a later
                // visit.
                await _excelCache.SetLastUsedKeyAsync(key);
                _snackbar.Add(Loc["MSG_EXCEL_FROM_CACHE", cached.Count], Severity.Info);
                return;
            }
        }

        // Reading runs on the thread pool so the UI stays responsive. When the diagnostics read
        // returns an error text, nothing is cached and the loaded state stays as it was.
        var (values, error) = await Task.Run(() =>
            ComparisonService.ReadAllMappedCellsWithDiagnostics(path));
        if (error is not null) { _errorMsg = "Advarsel: " + error; return; }

        // The cells are saved before ApplyCache is called. ApplyCache sets _fromCache to true,
        // which the next lines correct to false because these cells were just read.
        await _excelCache.SaveAsync(key, values);
        await _excelCache.SetLastUsedKeyAsync(key);
        ApplyCache(values, key, Path.GetFileName(path));
        _fromCache = false;
        _snackbar.Add($"Excel indlæst og cachelagret ({values.Count} celler).", Severity.Success);
    }

    private async Task ProcessExcelAsync(string fileName, byte[] bytes)
    {
        // The bytes are stored first, so the model tab can open this workbook even when the cells
        // come from the cache.
        _excelBytes = bytes;
        // Only the file name goes into BuildWebKey. A later upload with the same name therefore
        // finds the cells cached under that name.
        var key = _excelCache.BuildWebKey(fileName);
        var cached = await _excelCache.TryGetAsync(key);
        if (cached is not null)
        {
            if (cached.Count == 0)
            {
                await _excelCache.DeleteAsync(key);
                _snackbar.Add("Cache-posten var tom (0 celler) og er slettet. Filen læses på ny.", Severity.Warning);
            }
            else
            {
                ApplyCache(cached, key, fileName);
                await _excelCache.SetLastUsedKeyAsync(key);
                _snackbar.Add(Loc["MSG_EXCEL_FROM_CACHE_HINT", cached.Count], Severity.Info);
                return;
            }
        }

        // The stream is disposed only after the awaited read has finished with it.
        using var ms = new MemoryStream(bytes);
        var (values, error) = await Task.Run(() =>
            ComparisonService.ReadAllMappedCellsWithDiagnostics(ms));
        if (error is not null) { _errorMsg = "Advarsel: " + error; return; }

        await _excelCache.SaveAsync(key, values);
        await _excelCache.SetLastUsedKeyAsync(key);
        ApplyCache(values, key, fileName);
        _fromCache = false;
        _snackbar.Add($"Excel indlæst og cachelagret ({values.Count} celler).", Severity.Success);
    }

    /// <summary>
    /// Deletes the loaded entry. The last used pointer is overwritten only when it named this key,
    /// so a pointer to another entry is kept.
    /// </summary>
    private async Task ClearCacheAsync()
    {
        if (_currentStorageKey is null) return;
        await _excelCache.DeleteAsync(_currentStorageKey);
        if (await _excelCache.GetLastUsedKeyAsync() == _currentStorageKey)
            await _excelCache.SetLastUsedKeyAsync("");

        // Resets the cells, key, name, uploaded bytes and result rows, but not _excelPath,
        // _modelRows or the open input book. If the path still exists on disk, the not-loaded
        // warning shows next.
        _cachedValues = null;
        _currentStorageKey = null;
        _displayName = null;
        _fromCache = false;
        _excelBytes = null;
        _rows.Clear();
        _snackbar.Add("Excel cache slettet.", Severity.Info);
    }

    // ---------------------------------------------------------------------
    // Compare
    // ---------------------------------------------------------------------
    private async Task RunCompareAsync()
    {
        // Needs both a model and loaded cells, the same rule as the button's Disabled state.
        if (_state.Model is null || _cachedValues is null) return;
        _busy = true;
        _errorMsg = null;
        _statusMsg = Loc["COMPARE_LOADING_COMPARE"];
        _rows.Clear();
        // Rows are cleared and the spinner shown before the calculation, so old results never sit
        // beside a running compare.
        StateHasChanged();

        try
        {
            // A failed calculation stops here, and the finally block still clears _busy.
            var calcResult = await _beCalcSvc.RunAsync(_state.Model);
            if (!calcResult.Success)
            {
                _errorMsg = "Beregningsfejl: " + calcResult.ErrorMessage;
                return;
            }

            // Rapportér beregningens ResXml til state.
            _state.SetLastResXml(calcResult.ResXml);

            // Tjek om cached Excel er opdateret
            var cache = _cachedValues;
            // Rechecks the disk file. If its key at the current last write time differs from the
            // loaded key, the file is read again, cached, made current and used for this compare.
            // Example: if the workbook was saved after loading, its new key differs and its cells
            // are reread.
            if (!string.IsNullOrEmpty(_excelPath) && File.Exists(_excelPath))
            {
                var currentKey = _excelCache.BuildDesktopKey(_excelPath, File.GetLastWriteTime(_excelPath));
                if (currentKey != _currentStorageKey)
                {
                    var values = await Task.Run(() => ComparisonService.ReadAllMappedCells(_excelPath));
                    await _excelCache.SaveAsync(currentKey, values);
                    await _excelCache.SetLastUsedKeyAsync(currentKey);
                    ApplyCache(values, currentKey, Path.GetFileName(_excelPath));
                    _fromCache = false;
                    cache = values;
                }
            }

            // The comparison runs on the thread pool against the chosen dictionary and returns CSV
            // text, which ParseCsv turns into table rows.
            var csv = await Task.Run(() => ComparisonService.CompareXmlToCachedExcel(cache, calcResult.ResXml));
            _rows = ParseCsv(csv);

            // COMPARE_DONE is used as a format string, with the row count as its only argument.
            _snackbar.Add(string.Format(Loc["COMPARE_DONE"].ToString(), _rows.Count), Severity.Success);
        }
        catch (TaskCanceledException)
        {
            _errorMsg = Loc["COMPARE_ERR_CANCELED"];
        }
        catch (Exception ex)
        {
            _errorMsg = ex.Message;
        }
        finally
        {
            _busy = false;
            _statusMsg = null;
        }
    }

    // ---------------------------------------------------------------------
    // Model ↔ Excel sammenligning
    // ---------------------------------------------------------------------

    /// <summary>Bytes af den seneste Excel — enten _excelBytes eller fra disk.</summary>
    private byte[]? GetExcelBytes()
    {
        // Uploaded bytes win. Otherwise the whole file at _excelPath is read on each call, and the
        // result is null when neither source exists.
        if (_excelBytes is not null) return _excelBytes;
        if (!string.IsNullOrEmpty(_excelPath) && File.Exists(_excelPath))
            return File.ReadAllBytes(_excelPath);
        return null;
    }

    private async Task RunModelCompareAsync()
    {
        // The model tab does not render this button without a model, so this guard only covers a
        // direct call.
        if (_state.Model is null) return;
        _modelBusy = true;
        _modelError = null;
        try
        {
            var bytes = GetExcelBytes();
            if (bytes is null)
            {
                _modelError = Loc["MSG_NO_EXCEL_LOADED"];
                return;
            }

            // The previous book is disposed and the rows emptied before the new one opens. If
            // opening fails, no stale book or rows are left behind.
            _inputBook?.Dispose();
            _inputBook = null;
            _modelRows = [];
            // The workbook is opened on the thread pool. RefreshModelRows then needs both the
            // model and this book.
            _inputBook = await Task.Run(() => new ExcelInputBook(bytes));
            RefreshModelRows();
            _snackbar.Add($"Model sammenlignet ({_modelRows.Count(r => r.IsDiff)} forskelle).",
                Severity.Success);
        }
        catch (Exception ex)
        {
            _modelError = ex.Message;
        }
        finally
        {
            _modelBusy = false;
        }
    }

    private void RefreshModelRows()
    {
        if (_state.Model is null || _inputBook is null) return;
        // Rebuilds the whole list from the current model and open book, so statuses reflect any
        // apply done since the last comparison.
        _modelRows = ModelInputComparer.Compare(_state.Model, _inputBook, true);
    }

    private void ApplyRowToModel(ModelDiffRow row)
    {
        // Runs the row's action, then recomputes every row against the same open book and flags
        // the model through MarkDirty.
        row.ApplyToModel?.Invoke();
        RefreshModelRows();
        _state.MarkDirty();
    }

    private void BulkToModel()
    {
        // Applies every row that has an action, whatever its status, not only the Diff rows that
        // get a button. The selection is copied before the loop, and the rows are rebuilt once
        // afterwards.
        foreach (var r in _modelRows.Where(r => r.ApplyToModel is not null).ToList())
            r.ApplyToModel!();
        RefreshModelRows();
        _state.MarkDirty();
        // Nothing is saved here; the message reminds the user to save.
        _snackbar.Add("Model opdateret fra Excel. Husk at gemme.", Severity.Info);
    }

    /// <summary>
    /// Colour for each model-diff status. Only Diff is red, matching the rows where an apply
    /// action is offered.
    /// </summary>
    private static Color ModelStatusColor(DiffStatus s) => s switch
    {
        DiffStatus.Match   => Color.Success,
        DiffStatus.Diff    => Color.Error,
        DiffStatus.Missing => Color.Default,
        _ => Color.Default
    };

    /// <summary>
    /// Diff first, so the rows that can be applied sort to the top. Unknown statuses sort
    /// last.
    /// </summary>
    private static int ModelStatusOrder(DiffStatus s) => s switch
    {
        DiffStatus.Diff    => 0,
        DiffStatus.Missing => 1,
        DiffStatus.Match   => 2,
        _ => 3
    };

    /// <summary>
    /// Only Diff rows get the error colour and bold weight in the model and Excel cells. Every
    /// other status gets an empty style.
    /// </summary>
    private static string ModelDiffStyle(DiffStatus s) => s switch
    {
        DiffStatus.Diff => "color:var(--mud-palette-error);font-weight:600",
        _ => ""
    };

    // ---------------------------------------------------------------------
    // Helpers
    // ---------------------------------------------------------------------
    private sealed record ExcelFileResult(
        [property: JsonPropertyName("name")]    string Name,
        [property: JsonPropertyName("content")] string Content);

    /// <summary>
    /// Skips empty lines and treats the first remaining line as a header. Each other line is split
    /// on semicolons and needs at least 11 fields; extra fields are ignored. Example:
    /// Fail;T1;3;src;Sheet1;B7;Cost;10;12;-2;-20% gives ExcelCell Sheet1!B7, Diff -2 and PctDiff
    /// -20%. A CSV with only a header yields an empty list.
    /// </summary>
    private static List<CompareRow> ParseCsv(string csv)
    {
        var rows = new List<CompareRow>();
        var lines = csv.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 1; i < lines.Length; i++)
        {
            var c = lines[i].TrimEnd('\r').Split(';');
            // Short lines are dropped silently, so a malformed line lowers the row count instead
            // of failing the compare.
            if (c.Length < 11) continue;
            rows.Add(new CompareRow
            {
                Status      = c[0].Trim(), Table       = c[1].Trim(), Row          = c[2].Trim(),
                Source      = c[3].Trim(), ExcelCell   = c[4].Trim()+"!"+c[5].Trim(), Description  = c[6].Trim(),
                XmlValue    = c[7].Trim(), ExcelValue  = c[8].Trim(), Diff         = c[9].Trim(), PctDiff  = c[10].Trim()
            });
        }
        return rows;
    }

    /// <summary>
    /// One comparison line, kept as its trimmed CSV text. Numeric views are parsed from that text
    /// on demand.
    /// </summary>
    private sealed class CompareRow
    {
        public string Status   { get; init; } = "";
        public string Table    { get; init; } = "";
        public string Row      { get; init; } = "";
        public string Source   { get; init; } = "";
        public string ExcelCell         { get; init; } = "";
        public string Description { get; init; } = "";
        public string XmlValue  { get; init; } = "";
        public string ExcelValue { get; init; } = "";
        public string Diff     { get; init; } = "";
        public string PctDiff  { get; init; } = "";

        /// <summary>
        /// Parses with FenbeVan.NumberText under BeCulture.Culture. Text that does not parse gives
        /// null, which the sort headers turn into 0.
        /// </summary>
        private static double? Num(string s)
            => FenbeVan.NumberText.TryParse(s, BeCulture.Culture, out var d) ? d : null;

        /// <summary>
        /// These are recomputed on every access, including each comparison made during a sort.
        /// </summary>
        public double? XmlValueRaw   => Num(XmlValue);
        public double? ExcelValueRaw => Num(ExcelValue);
        public double? DiffRaw       => Num(Diff);
        /// <summary>
        /// Trailing percent signs are removed before parsing, so -20% is parsed as -20.
        /// </summary>
        public double? PctDiffRaw    => Num(PctDiff.TrimEnd('%'));

        /// <summary>
        /// Ranks statuses for sorting from Fail (0) to Stellar (5). Any other text, including a
        /// different casing, gets 99 and sorts last.
        /// </summary>
        public int StatusOrder => Status switch
        {
            "Fail"      => 0,
            "Attention" => 1,
            "Missing"   => 2,
            "Close"     => 3,
            "Perfect"  => 4,
            "Stellar"  => 5,
            _           => 99
        };
    }

    /// <summary>
    /// Stellar and Perfect share the success colour. Missing and any unknown text use the default
    /// colour.
    /// </summary>
    private static Color StatusColor(string status) => status switch
    {
        "Stellar"  => Color.Success,
        "Perfect"  => Color.Success,
        "Close"     => Color.Info,
        "Attention" => Color.Warning,
        "Fail"      => Color.Error,
        "Missing"  => Color.Default,
        _          => Color.Default
    };

    /// <summary>
    /// Used on the Diff and PctDiff cells. Fail text is shown in the error colour and Attention in
    /// the warning colour, both bold; other statuses get no style.
    /// </summary>
    private static string DiffStyle(string status) => status switch
    {
        "Fail"      => "color:var(--mud-palette-error);font-weight:600",
        "Attention" => "color:var(--mud-palette-warning);font-weight:600",
        _           => ""
    };
}
