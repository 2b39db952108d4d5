/*
 * Blazor page at /results that loads a building model from a typed path, a configured sample path
 * or a browser upload, stores it in the shared ModelStateService and shows calculation results for
 * it. On its first render it wires up the drop zone, initializes the license service and, when the
 * license counts as valid and a model is present, runs the calculation service once. A successful
 * load stores the model and navigates to the buildingdata page instead of calculating. Calculate
 * fills the private result fields, converts the key and result XML to HTML markup once, and
 * BuildRenderTree turns those fields into an alert, load controls, model chips, export buttons and
 * result tabs. Model, license and theme events from the services update the fields and re-render
 * through InvokeAsync, and Dispose removes all three handlers.
 */
using BeCalc.Calculation;
using BeCalc.Model;
using BeComponents.Services;
using FenbeVan.Model;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Be05Model = FenbeVan.Model.Be05Model;

namespace BeComponents.Pages;

/// <summary>
/// Routed page built with a hand-written render tree instead of Razor markup; IDisposable lets
/// Dispose detach the service event handlers when the page is left.
/// </summary>
[Route("/results")]
public class Results : ComponentBase, IDisposable
{
    // --- services ----------------------------------------------------------------
    [Inject]
    private ICalculationService BeCalcSvc { get; set; } = default!;
    [Inject]
    private IFileHandlingService FileSvc { get; set; } = default!;
    [Inject]
    private ModelStateService State { get; set; } = default!;
    [Inject]
    private ILicenseService LicenseSvc { get; set; } = default!;
    [Inject]
    private IConfiguration Config { get; set; } = default!;
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;
    [Inject]
    private IJSRuntime JS { get; set; } = default!;
    [Inject]
    private NavigationManager Nav { get; set; } = default!;
    [Inject]
    private ISettingsService SettingsSvc { get; set; } = default!;
    [Inject]
    private ThemeService ThemeSvc { get; set; } = default!;
    [Inject]
    private IStringLocalizer<SharedResources> Loc { get; set; } = default!;

    /// <summary>
    /// Read at each access, but the key and result markup only picks up the language when it is
    /// rebuilt, which happens in Calculate and OnThemeChanged.
    /// </summary>
    private static bool IsEnglish => BeCulture.Language == "en";

    // --- state -------------------------------------------------------------------
    private string _filePath = "";
    /// <summary>
    /// Empty when the configuration key is missing, which hides the sample button and makes
    /// LoadSample a silent no-op.
    /// </summary>
    private string _samplePath = "";
    /// <summary>
    /// Disables the load buttons; TryLoad and Calculate set it and clear it in their finally
    /// blocks, so an exception cannot leave it stuck.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Evaluated only on initialization, after license initialization and on license events, not on
    /// every render.
    /// </summary>
    private bool _licenseValid;
    /// <summary>
    /// Shown as a dismissible error alert; cleared at the start of every load and calculation and
    /// by the alert's close icon.
    /// </summary>
    private string? _errorMsg;
    /// <summary>
    /// Gates the whole results section of the render; set after RunAsync returns even when the
    /// result reports failure, so the failure tab can show.
    /// </summary>
    private bool _hasResults;
    /// <summary>
    /// Local time with minute precision in the yyyy-MM-dd HH:mm format, shown next to the results
    /// heading.
    /// </summary>
    private string _resultDate = "";
    /// <summary>
    /// Null before any calculation, after ResetResults and if RunAsync returns null; with null only
    /// the heat summary tab can appear.
    /// </summary>
    private BeCalcResult? _beCalcResult;

    // Pre-rendered markup of the key and result XML
    private string? _csKeyMarkup;
    /// <summary>
    /// Both markup fields stay null unless the result succeeded; the tabs then render an empty
    /// string.
    /// </summary>
    private string? _csResMarkup;
    /// <summary>
    /// File name prefix for every export; UpdateModelBaseName falls back to "model", so it is never
    /// empty.
    /// </summary>
    private string _modelBaseName = "model";

    // --- icons -------------------------------------------------------------------
    private const string IconLock = "<g transform=\"scale(0.09375)\"><path d=\"M208,80H176V56a48,48,0,0,0-96,0V80H48A16,16,0,0,0,32,96V208a16,16,0,0,0,16,16H208a16,16,0,0,0,16-16V96A16,16,0,0,0,208,80ZM96,56a32,32,0,0,1,64,0V80H96ZM208,208H48V96H208V208Zm-68-56a12,12,0,1,1-12-12A12,12,0,0,1,140,152Z\"/></g>";
    private const string IconFileHtml = "<g transform=\"scale(0.09375)\"><path d=\"M216,120V88a8,8,0,0,0-2.34-5.66l-56-56A8,8,0,0,0,152,24H56A16,16,0,0,0,40,40v80a8,8,0,0,0,16,0V40h88V88a8,8,0,0,0,8,8h48v24a8,8,0,0,0,16,0ZM160,51.31,188.69,80H160ZM68,160v48a8,8,0,0,1-16,0V192H32v16a8,8,0,0,1-16,0V160a8,8,0,0,1,16,0v16H52V160a8,8,0,0,1,16,0Zm56,0a8,8,0,0,1-8,8h-8v40a8,8,0,0,1-16,0V168H84a8,8,0,0,1,0-16h32A8,8,0,0,1,124,160Zm72,0v48a8,8,0,0,1-16,0V184l-9.6,12.8a8,8,0,0,1-12.8,0L148,184v24a8,8,0,0,1-16,0V160a8,8,0,0,1,14.4-4.8L164,178.67l17.6-23.47A8,8,0,0,1,196,160Zm56,48a8,8,0,0,1-8,8H216a8,8,0,0,1-8-8V160a8,8,0,0,1,16,0v40h20A8,8,0,0,1,252,208Z\"/></g>";
    private const string IconFloppy = "<g transform=\"scale(0.09375)\"><path d=\"M219.31,72,184,36.69A15.86,15.86,0,0,0,172.69,32H48A16,16,0,0,0,32,48V208a16,16,0,0,0,16,16H208a16,16,0,0,0,16-16V83.31A15.86,15.86,0,0,0,219.31,72ZM168,208H88V152h80Zm40,0H184V152a16,16,0,0,0-16-16H88a16,16,0,0,0-16,16v56H48V48H172.69L208,83.31ZM160,72a8,8,0,0,1-8,8H96a8,8,0,0,1,0-16h56A8,8,0,0,1,160,72Z\"/></g>";
    private const string IconChart = "<g transform=\"scale(0.09375)\"><path d=\"M224,200h-8V40a8,8,0,0,0-8-8H152a8,8,0,0,0-8,8V80H96a8,8,0,0,0-8,8v40H48a8,8,0,0,0-8,8v64H32a8,8,0,0,0,0,16H224a8,8,0,0,0,0-16ZM160,48h40V200H160ZM104,96h40V200H104ZM56,144H88v56H56Z\"/></g>";
    private const string IconFlask = "<g transform=\"scale(0.09375)\"><path d=\"M221.69,199.77,160,96.92V40h8a8,8,0,0,0,0-16H88a8,8,0,0,0,0,16h8V96.92L34.31,199.77A16,16,0,0,0,48,224H208a16,16,0,0,0,13.72-24.23ZM110.86,103.25A7.93,7.93,0,0,0,112,99.14V40h32V99.14a7.93,7.93,0,0,0,1.14,4.11L183.36,167c-12,2.370-29.07,1.370-51.75-10.11-15.91-8.05-31.05-12.32-45.22-12.81ZM48,208l28.54-47.58c14.25-1.74,30.31,1.85,47.82,10.72,19,9.61,35,12.88,48,12.88a69.89,69.89,0,0,0,19.55-2.7L208,208Z\"/></g>";
    private const string IconKey = "<g transform=\"scale(0.09375)\"><path d=\"M216.57,39.43A80,80,0,0,0,83.91,120.78L28.69,176A15.86,15.86,0,0,0,24,187.31V216a16,16,0,0,0,16,16H72a8,8,0,0,0,8-8V208H96a8,8,0,0,0,8-8V184h16a8,8,0,0,0,5.66-2.34l9.56-9.57A79.73,79.73,0,0,0,160,176h.1A80,80,0,0,0,216.57,39.43ZM224,98.1c-1.09,34.09-29.75,61.86-63.89,61.9H160a63.7,63.7,0,0,1-23.65-4.51,8,8,0,0,0-8.84,1.68L116.69,168H96a8,8,0,0,0-8,8v16H72a8,8,0,0,0-8,8v16H40V187.31l58.83-58.82a8,8,0,0,0,1.68-8.84A63.72,63.72,0,0,1,96,95.92c0-34.14,27.81-62.8,61.9-63.89A64,64,0,0,1,224,98.1ZM192,76a12,12,0,1,1-12-12A12,12,0,0,1,192,76Z\"/></g>";
    private const string IconTable = "<g transform=\"scale(0.09375)\"><path d=\"M224,48H32a8,8,0,0,0-8,8V192a16,16,0,0,0,16,16H216a16,16,0,0,0,16-16V56A8,8,0,0,0,224,48ZM40,112H80v32H40Zm56,0H216v32H96ZM216,64V96H40V64ZM40,160H80v32H40Zm176,32H96V160H216v32Z\"/></g>";
    private const string IconFileText = "<g transform=\"scale(0.09375)\"><path d=\"M213.66,82.34l-56-56A8,8,0,0,0,152,24H56A16,16,0,0,0,40,40V216a16,16,0,0,0,16,16H200a16,16,0,0,0,16-16V88A8,8,0,0,0,213.66,82.34ZM160,51.31,188.69,80H160ZM200,216H56V40h88V88a8,8,0,0,0,8,8h48V216Zm-32-80a8,8,0,0,1-8,8H96a8,8,0,0,1,0-16h64A8,8,0,0,1,168,136Zm0,32a8,8,0,0,1-8,8H96a8,8,0,0,1,0-16h64A8,8,0,0,1,168,168Z\"/></g>";
    private const string IconThermometer = "<g transform=\"scale(0.09375)\"><path d=\"M212,56a28,28,0,1,0,28,28A28,28,0,0,0,212,56Zm0,40a12,12,0,1,1,12-12A12,12,0,0,1,212,96Zm-84,57V88a8,8,0,0,0-16,0v65a32,32,0,1,0,16,0Zm-8,47a16,16,0,1,1,16-16A16,16,0,0,1,120,200Zm40-66V48a40,40,0,0,0-80,0v86a64,64,0,1,0,80,0Zm-40,98a48,48,0,0,1-27.42-87.4A8,8,0,0,0,96,138V48a24,24,0,0,1,48,0v90a8,8,0,0,0,3.42,6.56A48,48,0,0,1,120,232Z\"/></g>";
    private const string IconWind = "<g transform=\"scale(0.09375)\"><path d=\"M184,184a32,32,0,0,1-32,32c-13.7,0-26.95-8.930-31.5-21.22a8,8,0,0,1,15-5.560C137.74,195.27,145,200,152,200a16,16,0,0,0,0-32H40a8,8,0,0,1,0-16H152A32,32,0,0,1,184,184Zm-64-80a32,32,0,0,0,0-64c-13.7,0-26.95,8.93-31.5,21.22a8,8,0,0,0,15,5.56C105.74,60.73,113,56,120,56a16,16,0,0,1,0,32H24a8,8,0,0,0,0,16Zm88-32c-13.7,0-26.95,8.93-31.5,21.22a8,8,0,0,0,15,5.56C193.74,92.73,201,88,208,88a16,16,0,0,1,0,32H32a8,8,0,0,0,0,16H208a32,32,0,0,0,0-64Z\"/></g>";
    private const string IconRuler = "<g transform=\"scale(0.09375)\"><path d=\"M235.32,73.37,182.63,20.69a16,16,0,0,0-22.63,0L20.68,160a16,16,0,0,0,0,22.63l52.69,52.68a16,16,0,0,0,22.63,0L235.32,96A16,16,0,0,0,235.32,73.37ZM84.68,224,32,171.31l32-32,26.34,26.35a8,8,0,0,0,11.32-11.32L75.31,128,96,107.31l26.34,26.35a8,8,0,0,0,11.32-11.32L107.31,96,128,75.31l26.34,26.35a8,8,0,0,0,11.32-11.32L139.31,64l32-32L224,84.69Z\"/></g>";
    private const string IconFlame = "<g transform=\"scale(0.09375)\"><path d=\"M183.89,153.34a57.6,57.6,0,0,1-46.56,46.55A8.75,8.75,0,0,1,136,200a8,8,0,0,1-1.32-15.89c16.57-2.79,30.63-16.85,33.44-33.45a8,8,0,0,1,15.78,2.68ZM216,144a88,88,0,0,1-176,0c0-27.92,11-56.47,32.66-84.85a8,8,0,0,1,11.93-.89l24.12,23.41,22-60.41a8,8,0,0,1,12.63-3.41C165.21,36,216,84.55,216,144Zm-16,0c0-46.09-35.79-85.92-58.21-106.33L119.52,98.74a8,8,0,0,1-13.09,3L80.06,76.16C64.09,99.21,56,122,56,144a72,72,0,0,0,144,0Z\"/></g>";

    // --- lifecycle ---------------------------------------------------------------

    protected override void OnInitialized()
    {
        // A missing key yields an empty sample path rather than null.
        _samplePath = Config["EngineOptions:SampleModelPath"] ?? "";
        // The state's path wins over the sample path, so the text field shows the path of the
        // model already held in the state.
        _filePath = State.FilePath.Length > 0 ? State.FilePath : _samplePath;
        UpdateModelBaseName(_filePath);
        // Runs before LicenseSvc.InitializeAsync, so the first render uses whatever status the
        // service already holds.
        RefreshLicenseState();

        // Subscribed here because the state and theme services exist before rendering; the license
        // handler is added only after the first render.
        State.ModelChanged += OnModelChanged;
        ThemeSvc.OnChange += OnThemeChanged;
    }

    /// <summary>
    /// Work that needs the rendered DOM or JS interop happens only on the first render; later
    /// renders return at once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // The element id must equal the drop zone div id in BuildRenderTree, which is why that div
        // renders even without a model.
        await JS.InvokeVoidAsync("initDropZone", "bexml-drop-zone");
        // Subscribing before InitializeAsync lets status changes raised during initialization
        // reach the page; removing a handler that was never added in Dispose has no effect, so an
        // early dispose stays harmless.
        LicenseSvc.StateChanged += OnLicenseChanged;
        await LicenseSvc.InitializeAsync();
        RefreshLicenseState();

        // This is the only automatic calculation: once per page instance, and only with a valid
        // license and a loaded model.
        if (_licenseValid && State.Model is not null)
            await Calculate();

        // Needed because the lifecycle does not re-render after OnAfterRenderAsync, and the
        // license state or results may have changed here.
        StateHasChanged();
    }

    /// <summary>
    /// Detaches every handler added in OnInitialized and OnAfterRenderAsync so the longer-lived
    /// services do not keep this page alive or call into it.
    /// </summary>
    public void Dispose()
    {
        State.ModelChanged -= OnModelChanged;
        LicenseSvc.StateChanged -= OnLicenseChanged;
        ThemeSvc.OnChange -= OnThemeChanged;
    }

    private void RefreshLicenseState()
    {
        // A cached valid status counts the same as a freshly checked one; every other status
        // blocks calculation.
        _licenseValid = LicenseSvc.Status is LicenseStatus.Valid or LicenseStatus.CachedValid;
    }

    private void OnLicenseChanged()
    {
        RefreshLicenseState();
        // The event may be raised outside the renderer's context, so the re-render is marshalled
        // with InvokeAsync and the task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    // --- event handlers ------------------------------------------------------------

    private void OnThemeChanged()
    {
        // Theme colours are baked into the pre-rendered markup, so a theme switch must rebuild
        // both strings; without a successful result there is nothing to rebuild.
        if (_beCalcResult?.Success == true)
        {
            _csKeyMarkup = HtmlConverter.ToBodyMarkup(_beCalcResult.KeyXml, SettingsSvc.ShowFieldIds, IsEnglish, ThemeSvc.IsDark);
            _csResMarkup = HtmlConverter.ToBodyMarkup(_beCalcResult.ResXml, SettingsSvc.ShowFieldIds, IsEnglish, ThemeSvc.IsDark);
        }
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnModelChanged()
    {
        // Results from the previous model no longer match the new one, so they are dropped rather
        // than shown next to it.
        _filePath = State.FilePath;
        UpdateModelBaseName(_filePath);
        ResetResults();
        _ = InvokeAsync(StateHasChanged);
    }

    // --- actions -----------------------------------------------------------------

    private async Task LoadFromPath()
    {
        // A blank path is ignored without an error message.
        if (string.IsNullOrWhiteSpace(_filePath)) return;
        // LoadFromFile runs synchronously when TryLoad invokes the loader, so its exceptions are
        // raised inside TryLoad's try block and reported there.
        await TryLoad(_filePath, () => Task.FromResult(Be05Model.LoadFromFile(_filePath)));
    }

    private async Task LoadSample()
    {
        // Replaces whatever path was typed, so the text field then shows the sample path.
        _filePath = _samplePath;
        await LoadFromPath();
    }

    private async Task LoadFromBrowser(IBrowserFile file)
    {
        // Only the browser file name, without any directory, becomes the stored path and the
        // source of the export base name.
        await TryLoad(file.Name, async () =>
        {
            using Stream s = file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
            return await Be05Model.LoadFromStreamAsync(s);
        });
    }

    /// <summary>
    /// Shared load flow: clear old results and error, run the loader, then either store the model
    /// and leave the page or show the error and clear the state.
    /// </summary>
    private async Task TryLoad(string path, Func<Task<Be05Model>> loader)
    {
        _busy = true;
        _errorMsg = null;
        // Results are dropped before loading, so a failed load does not leave stale results on
        // screen.
        ResetResults();
        try
        {
            Be05Model model = await loader();
            // Order on success: store the model with its path, set the export base name, show the
            // toast, then navigate to buildingdata, so a successful load never stays on this page.
            State.SetModel(model, path);
            UpdateModelBaseName(path);
            Snackbar.Add(Loc["MSG_MODEL_LOADED", model.Name], Severity.Success);
            Nav.NavigateTo("buildingdata");
        }
        catch (Exception ex)
        {
            // The exception message is embedded in the localized text; State.Clear also removes
            // any model loaded earlier, so the page then renders only the title, the alert and the
            // load controls.
            _errorMsg = Loc["MSG_MODEL_LOAD_FAILED", ex.Message];
            State.Clear();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Does nothing without a model; resets results first, so an exception from RunAsync leaves
    /// _hasResults false and only the error alert appears.
    /// </summary>
    private async Task Calculate()
    {
        if (State.Model is null) return;
        _busy = true;
        ResetResults();
        _errorMsg = null;

        Stopwatch sw = Stopwatch.StartNew();
        try
        {
            // The null-conditional checks below handle a null result as a failure without a
            // diagnostic code.
            _beCalcResult  = await BeCalcSvc.RunAsync(State.Model);
            _resultDate    = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (_beCalcResult?.Success == true)
            {
                // The result XML goes into the shared state only when the calculation succeeded;
                // failed runs leave the state's last result untouched.
                State.SetLastResXml(_beCalcResult.ResXml);
                _csKeyMarkup = HtmlConverter.ToBodyMarkup(_beCalcResult.KeyXml, SettingsSvc.ShowFieldIds, IsEnglish, ThemeSvc.IsDark);
                _csResMarkup = HtmlConverter.ToBodyMarkup(_beCalcResult.ResXml, SettingsSvc.ShowFieldIds, IsEnglish, ThemeSvc.IsDark);
            }
            // Set even for failed results, so the failure tab with its diagnostic can render.
            _hasResults = true;
            // The elapsed time covers RunAsync and both markup conversions, and it is the
            // millisecond value shown in the success toast.
            sw.Stop();
            if (_beCalcResult?.Success == true)
            {
                Snackbar.Add(Loc["MSG_CALC_DONE", sw.ElapsedMilliseconds], Severity.Success);
            }
            else
            {
                // A failure with a diagnostic code gets an error toast; one without a code shows
                // no toast, only the warning in the failure tab.
                string? code = _beCalcResult?.DiagnosticCode;
                if (code?.Length > 0)
                    Snackbar.Add(Loc["MSG_CALC_BLOCKED", code], Severity.Error);
            }
        }
        catch (Exception ex)
        {
            _errorMsg = Loc["MSG_UNEXPECTED_ERROR", ex.Message];
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Works from the loaded model alone, without a calculation result, and encodes the HTML as
    /// UTF-8.
    /// </summary>
    private async Task SaveModelDocHtmlAsync()
    {
        if (State.Model is null) return;
        string html = ModelHtmlBuilder.Build(State.Model, Loc, false);
        byte[] bytes = Encoding.UTF8.GetBytes(html);
        await FileSvc.SaveBytesAsAsync(bytes, BuildExportFileName("_model.html"), "text/html");
        Snackbar.Add(Loc["MSG_MODEL_DOC_SAVED"], Severity.Success);
    }

    private async Task SaveKeyXmlAsync()
    {
        if (_beCalcResult?.Success != true) return;
        // Latin-1 maps each character up to U+00FF to one byte; characters above that cannot be
        // represented and are replaced by the encoder's fallback.
        byte[] bytes = Encoding.Latin1.GetBytes(_beCalcResult.KeyXml);
        await FileSvc.SaveBytesAsAsync(bytes, BuildExportFileName("_key.xml"), "application/xml");
    }

    private async Task SaveResXmlAsync()
    {
        if (_beCalcResult?.Success != true) return;
        byte[] bytes = Encoding.Latin1.GetBytes(_beCalcResult.ResXml);
        await FileSvc.SaveBytesAsAsync(bytes, BuildExportFileName("_res.xml"), "application/xml");
    }

    private async Task SaveKeyHtmlAsync()
    {
        if (_beCalcResult?.Success != true) return;
        // The full HTML export receives no theme flag, unlike the on-screen markup, which follows
        // IsDark.
        byte[] bytes = HtmlConverter.ToFullHtmlBytes(_beCalcResult.KeyXml, IsEnglish);
        await FileSvc.SaveBytesAsAsync(bytes, BuildExportFileName("_key.html"), "text/html");
    }

    private async Task SaveResHtmlAsync()
    {
        if (_beCalcResult?.Success != true) return;
        byte[] bytes = HtmlConverter.ToFullHtmlBytes(_beCalcResult.ResXml, IsEnglish);
        await FileSvc.SaveBytesAsAsync(bytes, BuildExportFileName("_res.html"), "text/html");
    }


    /// <summary>
    /// Examples: a path to "House A.bexml" gives "House A"; null or "   " gives "model"; ".bexml"
    /// has an empty name without extension and therefore also falls back to "model".
    /// </summary>
    private void UpdateModelBaseName(string? path)
    {
        _modelBaseName = string.IsNullOrWhiteSpace(path)
            ? "model"
            : Path.GetFileNameWithoutExtension(path).Trim();
        if (_modelBaseName.Length == 0)
            _modelBaseName = "model";
    }

    /// <summary>
    /// "House A" plus "_key.xml" gives "House A_key.xml".
    /// </summary>
    private string BuildExportFileName(string suffix) => _modelBaseName + suffix;

    /// <summary>
    /// Watt values with their per-m² counterparts for transmission, ventilation and totals, each
    /// with and without heat recovery; the two frame values are per-m² limits that the transmission
    /// value is compared against.
    /// </summary>
    private sealed record HeatSummary(
        double TransW, double TransWm2,
        double VentNoHrW, double VentNoHrWm2,
        double TotalNoHrW, double TotalNoHrWm2,
        double VentHrW, double VentHrWm2,
        double TotalHrW, double TotalHrWm2,
        double FrameStd, double FrameLow);

    /// <summary>
    /// Clears every result field but not _errorMsg, which callers clear themselves.
    /// </summary>
    private void ResetResults()
    {
        _hasResults = false;
        _resultDate = "";
        _beCalcResult = null;
        _csKeyMarkup = null;
        _csResMarkup = null;
    }

    // --- UI helpers ---------------------------------------------------------------


    private string BuildingTypeLabel(string supply) => supply switch
    {
        ".SUP_BOILER."   => Loc["OPT_HSUPPLY_BOILER"],
        ".SUP_DH."       => Loc["OPT_HSUPPLY_DISTRICT"],
        ".SUP_BLOCK."    => Loc["OPT_HSUPPLY_BLOCK"],
        ".SUP_EL."       => Loc["OPT_HSUPPLY_ELECTRIC"],
        _                => supply,
    };
    /// <summary>
    /// Converts W to kW with one decimal in the app culture, for example 12345 W becomes 12.345 and
    /// prints as "12.3" (the decimal mark depends on BeCulture.Culture).
    /// </summary>
    private static string KwVal(double watts) => (watts / 1000.0).ToString("0.0", BeCulture.Culture);
    /// <summary>
    /// Rounds to one decimal in the app culture, for example 41.27 becomes "41.3".
    /// </summary>
    private static string Wm2Val(double v)    => v.ToString("0.0", BeCulture.Culture);

    /// <summary>
    /// Builds the body of the heat summary as an HTML string: a kW and W/m² table for losses, then
    /// a W/m² table comparing the transmission loss with the two frame limits.
    /// </summary>
    private string BuildHeatSummaryMarkup(HeatSummary hs)
    {
        static string Row(string label, double w, double wm2, bool bold)
        {
            // The sum-col class marks only the two total rows; the label is HTML-encoded and the
            // numbers come from the culture formatters.
            string cls = bold ? " class=\"sum-col\"" : "";
            return $"\n    <tr><td>{HtmlConverter.Encode(label)}</td><td{cls}>{KwVal(w)}</td><td{cls}>{Wm2Val(wm2)}</td></tr>";
        }
        static string FrameRow(string label, double v, bool ok)
        {
            // Green when the transmission value is within the limit, red otherwise; these colours
            // are fixed and do not follow the theme.
            string color = ok ? "color:#2e7d32;" : "color:#c62828;";
            return $"\n    <tr><td>{HtmlConverter.Encode(label)}</td><td class=\"sum-col\" style=\"{color}\">{Wm2Val(v)}</td></tr>";
        }

        var sb = new System.Text.StringBuilder();
        sb.Append("\n  <h2>").Append(HtmlConverter.Encode(Loc["SECTION_HEATLOSS_SUMMARY"])).Append("</h2>");
        sb.Append("\n  <table>");
        sb.Append("\n    <tr><th></th><th>kW</th><th>W/m²</th></tr>");
        sb.Append(Row(Loc["SUMMARY_TRANS"],        hs.TransW,       hs.TransWm2,       false));
        sb.Append(Row(Loc["SUMMARY_VENT_NO_HR"],   hs.VentNoHrW,    hs.VentNoHrWm2,    false));
        // The same total label appears twice; the first total is the sum without heat recovery,
        // the second, after the heat recovery row, is the sum with it.
        sb.Append(Row(Loc["SUMMARY_TOTAL"],         hs.TotalNoHrW,   hs.TotalNoHrWm2,   true));
        sb.Append(Row(Loc["SUMMARY_VENT_HR"],       hs.VentHrW,     hs.VentHrWm2,       false));
        sb.Append(Row(Loc["SUMMARY_TOTAL"],          hs.TotalHrW,    hs.TotalHrWm2,      true));
        sb.Append("\n  </table>");
        sb.Append("\n  <h2>").Append(HtmlConverter.Encode(Loc["SUMMARY_TRANS_FRAME"])).Append("</h2>");
        sb.Append("\n  <table>");
        sb.Append("\n    <tr><th></th><th>W/m²</th></tr>");
        // Example: TransWm2 30.0 with FrameStd 32.5 passes (green); with FrameLow 28.0 the second
        // row fails (red).
        sb.Append(FrameRow(Loc["SUMMARY_FRAME_STD"], hs.FrameStd, hs.TransWm2 <= hs.FrameStd));
        sb.Append(FrameRow(Loc["SUMMARY_FRAME_LOW"], hs.FrameLow, hs.TransWm2 <= hs.FrameLow));
        sb.Append("\n  </table>");

        // Wrapped with the current IsDark on every render, so unlike the key and result markup
        // this tab follows the theme directly.
        return HtmlConverter.WrapBody(sb.ToString(), ThemeSvc.IsDark);
    }

    /// <summary>
    /// Parses the model's XML into the calculation model and derives the summary; it runs on each
    /// render of the results tabs, and any exception yields null, which hides the tab.
    /// </summary>
    private HeatSummary? BuildHeatSummary()
    {
        try
        {
            // The null-forgiving operator relies on BuildRenderTree calling this only after its
            // model null check; the XML is serialized without formatting before parsing.
            var be = Be05ModelParser.Parse(State.Model!.Document.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            var bld = be.Building;

            double ae = HeatLossCalc.AeCellar(bld);
            // A zero or negative area would break the per-m² divisions, so the summary is dropped
            // instead.
            if (ae <= 0.0) return null;

            double trans  = HeatLossCalc.TransLoss(be);
            double vNoHr  = HeatLossCalc.VentLossDesign(be, false);
            double vHr    = HeatLossCalc.VentLossDesign(be, true);
            double frame     = HeatLossCalc.DimTransLossFrame(be);
            double frameLow  = HeatLossCalc.DimTransLossFrameLow(be);

            // Example: trans 6000 W, vNoHr 3000 W and ae 150 m² give TransWm2 40, TotalNoHrW 9000
            // and TotalNoHrWm2 60.
            return new HeatSummary(
                trans, trans / ae,
                vNoHr, vNoHr / ae,
                trans + vNoHr, (trans + vNoHr) / ae,
                vHr, vHr / ae,
                trans + vHr, (trans + vHr) / ae,
                frame, frameLow);
        }
        catch { return null; }
    }

    // --- layout ------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each literal sequence number identifies its code position for Blazor's diffing, so added
        // calls need numbers not already used in this method or in BuildCalcFailureContent.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Loc["SECTION_RESULTS"].Value)));
        builder.CloseComponent();

        // Closing the alert sets _errorMsg to null; the EventCallback then re-renders the page
        // without it.
        if (_errorMsg != null)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Error);
            builder.AddComponentParameter(5, "Class", "mb-4");
            builder.AddComponentParameter(6, "ShowCloseIcon", true);
            builder.AddComponentParameter(7, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => _errorMsg = null));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, _errorMsg)));
            builder.CloseComponent();
        }

        // The load controls render with or without a model, so that initDropZone finds the drop
        // zone on the first render; it hands dropped files to the zone's InputFile.
        builder.OpenElement(210, "div");
        // This id is what initDropZone looks up after the first render.
        builder.AddAttribute(211, "id", "bexml-drop-zone");
        builder.AddAttribute(212, "class", "d-flex align-center flex-wrap gap-2 pa-4 mb-4");
        builder.AddAttribute(213, "style", "border:2px dashed var(--mud-palette-lines-default)");
        builder.OpenComponent<InputFile>(214);
        // The accept attribute only filters the browser's file picker; the loader still decides
        // whether the content is usable.
        builder.AddAttribute(215, "accept", ".bex,.bexml");
        // Only e.File is loaded, so a multi-file drop or selection uses a single file.
        builder.AddComponentParameter(216, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => LoadFromBrowser(e.File)));
        builder.CloseComponent();
        builder.OpenComponent<MudTextField<string>>(217);
        builder.AddComponentParameter(218, "Label", Loc["FIELD_MODEL_PATH"].Value);
        // Value and ValueChanged together give manual two-way binding to _filePath.
        builder.AddComponentParameter(219, "Value", _filePath);
        builder.AddComponentParameter(220, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _filePath = v));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(221);
        // Both load buttons are disabled while a load or calculation is running.
        builder.AddComponentParameter(222, "Disabled", _busy);
        builder.AddComponentParameter(223, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadFromPath));
        builder.AddAttribute(224, "ChildContent", (RenderFragment)(b => b.AddContent(225, Loc["BTN_LOAD"].Value)));
        builder.CloseComponent();
        // The sample button exists only when a sample path is configured.
        if (_samplePath.Length > 0)
        {
            builder.OpenComponent<MudButton>(226);
            builder.AddComponentParameter(227, "Disabled", _busy);
            builder.AddComponentParameter(228, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadSample));
            builder.AddAttribute(229, "ChildContent", (RenderFragment)(b => b.AddContent(230, Loc["BTN_LOAD_SAMPLE"].Value)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Captured in a local so the render fragments below keep the model seen at the start of
        // this render.
        Be05Model? model = State.Model;
        // Without a model, only the title, a possible error and the load controls are rendered.
        if (model is null) return;

        builder.OpenComponent<MudStack>(10);
        builder.AddComponentParameter(11, "Row", true);
        builder.AddComponentParameter(12, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(13, "Class", "mb-3");
        builder.AddComponentParameter(14, "Spacing", 2);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(16);
            b.AddComponentParameter(17, "Typo", Typo.h5);
            b.AddAttribute(18, "ChildContent", (RenderFragment)(t => t.AddContent(19, model.Name)));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        // The chip row is skipped when the model has no building data.
        var bld = model.Building;
        if (bld is not null)
        {
            builder.OpenComponent<MudStack>(20);
            builder.AddComponentParameter(21, "Row", true);
            builder.AddComponentParameter(22, "Wrap", Wrap.Wrap);
            builder.AddComponentParameter(23, "Class", "mb-4");
            builder.AddComponentParameter(24, "Spacing", 1);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudChip<string>>(26);
                b.AddComponentParameter(27, "Size", Size.Small);
                b.AddComponentParameter(28, "Icon", IconRuler);
                b.AddAttribute(29, "ChildContent", (RenderFragment)(c =>
                {
                    // The heated area is rendered as it stands, followed by the unit.
                    c.AddContent(30, bld.HeatedArea);
                    c.AddMarkupContent(31, " m²\r\n            ");
                }));
                b.CloseComponent();
                b.AddMarkupContent(32, "\r\n            ");
                b.OpenComponent<MudChip<string>>(33);
                b.AddComponentParameter(34, "Size", Size.Small);
                b.AddComponentParameter(35, "Icon", IconFlame);
                // Known heat supply codes map to localized labels; any other code is shown raw.
                b.AddAttribute(36, "ChildContent", (RenderFragment)(c => c.AddContent(37, BuildingTypeLabel(bld.HeatSupply))));
                b.CloseComponent();
                // Heat pump, PV, solar collector and battery chips appear only for flags that are
                // set.
                if (bld.HeatPump)
                {
                    b.OpenComponent<MudChip<string>>(38);
                    b.AddComponentParameter(39, "Size", Size.Small);
                    b.AddComponentParameter(40, "Color", Color.Info);
                    b.AddAttribute(41, "ChildContent", (RenderFragment)(c => c.AddContent(42, Loc["CHIP_HEAT_PUMP"].Value)));
                    b.CloseComponent();
                }
                if (bld.PvPanel)
                {
                    b.OpenComponent<MudChip<string>>(43);
                    b.AddComponentParameter(44, "Size", Size.Small);
                    b.AddComponentParameter(45, "Color", Color.Info);
                    b.AddAttribute(46, "ChildContent", (RenderFragment)(c => c.AddContent(47, Loc["NAV_PV"].Value)));
                    b.CloseComponent();
                }
                if (bld.SolarCollector)
                {
                    b.OpenComponent<MudChip<string>>(48);
                    b.AddComponentParameter(49, "Size", Size.Small);
                    b.AddComponentParameter(50, "Color", Color.Info);
                    b.AddAttribute(51, "ChildContent", (RenderFragment)(c => c.AddContent(52, Loc["NAV_SOLAR_THERMAL"].Value)));
                    b.CloseComponent();
                }
                if (bld.Battery)
                {
                    b.OpenComponent<MudChip<string>>(53);
                    b.AddComponentParameter(54, "Size", Size.Small);
                    b.AddComponentParameter(55, "Color", Color.Info);
                    b.AddAttribute(56, "ChildContent", (RenderFragment)(c => c.AddContent(57, Loc["NAV_BATTERY"].Value)));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        // With an invalid license the alert shows above any results, and the automatic calculation
        // on first render never ran.
        if (!_licenseValid)
        {
            builder.OpenComponent<MudAlert>(58);
            builder.AddComponentParameter(59, "Severity", Severity.Error);
            builder.AddComponentParameter(60, "Class", "mb-6");
            builder.AddComponentParameter(61, "Icon", IconLock);
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(b => b.AddContent(63, Loc["ENTER_LICENSE_IN_SETTINGS"].Value)));
            builder.CloseComponent();
        }

        // Without results the page ends after the model header and possible license alert.
        if (!_hasResults) return;

        builder.OpenComponent<MudStack>(64);
        builder.AddComponentParameter(65, "Row", true);
        builder.AddComponentParameter(66, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(67, "Spacing", 2);
        builder.AddComponentParameter(68, "Class", "mb-4");
        builder.AddComponentParameter(69, "Wrap", Wrap.Wrap);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(71);
            b.AddComponentParameter(72, "Typo", Typo.h5);
            b.AddAttribute(73, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenComponent<MudIcon>(74);
                t.AddComponentParameter(75, "Icon", IconChart);
                t.AddComponentParameter(76, "Class", "me-2");
                t.CloseComponent();
                t.AddMarkupContent(77, "\r\n                ");
                t.AddContent(78, Loc["SECTION_RESULTS"].Value);
                t.AddMarkupContent(79, " — ");
                t.AddContent(80, _resultDate);
            }));
            b.CloseComponent();
            b.AddMarkupContent(81, "\r\n            ");
            b.OpenComponent<MudSpacer>(82);
            b.CloseComponent();
            // All five export buttons, including the model document that needs no result, appear
            // only after a successful calculation.
            if (_beCalcResult?.Success == true)
            {
                b.OpenComponent<MudButton>(83);
                b.AddComponentParameter(84, "Variant", Variant.Filled);
                b.AddComponentParameter(85, "Color", Color.Primary);
                b.AddComponentParameter(86, "Size", Size.Small);
                b.AddComponentParameter(87, "StartIcon", IconFileHtml);
                b.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveKeyHtmlAsync));
                b.AddAttribute(89, "ChildContent", (RenderFragment)(t => t.AddContent(90, Loc["BTN_EXPORT_KEY_HTML"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(91, "\r\n                ");
                b.OpenComponent<MudButton>(92);
                b.AddComponentParameter(93, "Variant", Variant.Filled);
                b.AddComponentParameter(94, "Color", Color.Primary);
                b.AddComponentParameter(95, "Size", Size.Small);
                b.AddComponentParameter(96, "StartIcon", IconFileHtml);
                b.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveResHtmlAsync));
                b.AddAttribute(98, "ChildContent", (RenderFragment)(t => t.AddContent(99, Loc["BTN_EXPORT_RES_HTML"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(100, "\r\n                ");
                b.OpenComponent<MudButton>(101);
                b.AddComponentParameter(102, "Variant", Variant.Filled);
                b.AddComponentParameter(103, "Color", Color.Primary);
                b.AddComponentParameter(104, "Size", Size.Small);
                b.AddComponentParameter(105, "StartIcon", IconFileHtml);
                b.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveModelDocHtmlAsync));
                b.AddAttribute(107, "ChildContent", (RenderFragment)(t => t.AddContent(108, Loc["BTN_EXPORT_MODEL_HTML"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(109, "\r\n                ");
                b.OpenComponent<MudButton>(110);
                b.AddComponentParameter(111, "Variant", Variant.Outlined);
                b.AddComponentParameter(112, "Color", Color.Primary);
                b.AddComponentParameter(113, "Size", Size.Small);
                b.AddComponentParameter(114, "StartIcon", IconFloppy);
                b.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveKeyXmlAsync));
                b.AddAttribute(116, "ChildContent", (RenderFragment)(t => t.AddContent(117, Loc["BTN_EXPORT_KEY_XML"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(118, "\r\n                ");
                b.OpenComponent<MudButton>(119);
                b.AddComponentParameter(120, "Variant", Variant.Outlined);
                b.AddComponentParameter(121, "Color", Color.Primary);
                b.AddComponentParameter(122, "Size", Size.Small);
                b.AddComponentParameter(123, "StartIcon", IconFloppy);
                b.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveResXmlAsync));
                b.AddAttribute(125, "ChildContent", (RenderFragment)(t => t.AddContent(126, Loc["BTN_EXPORT_RES_XML"].Value)));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTabs>(127);
        builder.AddComponentParameter(128, "Elevation", 1);
        builder.AddComponentParameter(129, "Rounded", true);
        builder.AddComponentParameter(130, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(131, "Class", "mb-4");
        builder.AddAttribute(132, "ChildContent", (RenderFragment)(b =>
        {
            // With no result object only the heat summary tab below can appear.
            if (_beCalcResult is not null)
            {
                // A failed result gets a single tab whose content comes from
                // BuildCalcFailureContent instead of the key, values and model tabs.
                if (!_beCalcResult.Success)
                {
                    b.OpenComponent<MudTabPanel>(133);
                    b.AddComponentParameter(134, "Text", Loc["TAB_RES_CALC"].Value);
                    b.AddComponentParameter(135, "Icon", IconFlask);
                    b.AddAttribute(136, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudPaper>(137);
                        p.AddComponentParameter(138, "Elevation", 0);
                        p.AddComponentParameter(139, "Class", "pa-4");
                        p.AddAttribute(140, "ChildContent", (RenderFragment)BuildCalcFailureContent);
                        p.CloseComponent();
                    }));
                    b.CloseComponent();
                }
                else
                {
                    b.OpenComponent<MudTabPanel>(170);
                    b.AddComponentParameter(171, "Text", Loc["TAB_RES_KEY"].Value);
                    b.AddComponentParameter(172, "Icon", IconKey);
                    b.AddAttribute(173, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudPaper>(174);
                        p.AddComponentParameter(175, "Elevation", 0);
                        p.AddComponentParameter(176, "Class", "pa-4 overflow-auto");
                        // The stored markup is inserted as raw HTML through MarkupString without
                        // further encoding.
                        p.AddAttribute(177, "ChildContent", (RenderFragment)(c => c.AddContent(178, (MarkupString)(_csKeyMarkup ?? ""))));
                        p.CloseComponent();
                    }));
                    b.CloseComponent();
                    b.AddMarkupContent(179, "\r\n                    ");
                    b.OpenComponent<MudTabPanel>(180);
                    b.AddComponentParameter(181, "Text", Loc["TAB_RES_VALUES"].Value);
                    b.AddComponentParameter(182, "Icon", IconTable);
                    b.AddAttribute(183, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudPaper>(184);
                        p.AddComponentParameter(185, "Elevation", 0);
                        p.AddComponentParameter(186, "Class", "pa-4 overflow-auto");
                        p.AddAttribute(187, "ChildContent", (RenderFragment)(c => c.AddContent(188, (MarkupString)(_csResMarkup ?? ""))));
                        p.CloseComponent();
                    }));
                    b.CloseComponent();
                    b.AddMarkupContent(189, "\r\n                    ");
                    b.OpenComponent<MudTabPanel>(190);
                    b.AddComponentParameter(191, "Text", Loc["TAB_RES_MODEL"].Value);
                    b.AddComponentParameter(192, "Icon", IconFileText);
                    b.AddAttribute(193, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenComponent<MudPaper>(194);
                        p.AddComponentParameter(195, "Elevation", 0);
                        p.AddComponentParameter(196, "Class", "pa-4 overflow-auto");
                        // The model tab's body is rebuilt on every render with the current theme
                        // rather than cached.
                        p.AddAttribute(197, "ChildContent", (RenderFragment)(c => c.AddContent(198, (MarkupString)ModelHtmlBuilder.BuildBody(model, Loc, ThemeSvc.IsDark))));
                        p.CloseComponent();
                    }));
                    b.CloseComponent();
                }
            }

            // Computed independently of the calculation outcome, so the summary tab can appear
            // next to a failure tab or alone.
            HeatSummary? hs = BuildHeatSummary();
            if (hs is not null)
            {
                b.OpenComponent<MudTabPanel>(199);
                b.AddComponentParameter(200, "Text", Loc["SECTION_HEATLOSS_SUMMARY"].Value);
                b.AddComponentParameter(201, "Icon", IconThermometer);
                b.AddAttribute(202, "ChildContent", (RenderFragment)(p =>
                {
                    p.OpenComponent<MudPaper>(203);
                    p.AddComponentParameter(204, "Elevation", 0);
                    p.AddComponentParameter(205, "Class", "pa-4 overflow-auto");
                    p.AddAttribute(206, "ChildContent", (RenderFragment)(c => c.AddContent(207, (MarkupString)BuildHeatSummaryMarkup(hs))));
                    p.CloseComponent();
                }));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the contents of the failure tab; the null-forgiving access relies on that tab
    /// existing only for a non-null, unsuccessful result.
    /// </summary>
    private void BuildCalcFailureContent(RenderTreeBuilder b)
    {
        string? diagCode = _beCalcResult!.DiagnosticCode;
        // With a diagnostic code the alert shows the blocked message with the code plus the error
        // message; without one, a warning wraps the error message instead.
        if (diagCode?.Length > 0)
        {
            b.OpenComponent<MudAlert>(141);
            b.AddComponentParameter(142, "Severity", Severity.Error);
            b.AddComponentParameter(143, "Class", "mb-3");
            b.AddAttribute(144, "ChildContent", (RenderFragment)(a =>
            {
                a.OpenComponent<MudText>(145);
                a.AddComponentParameter(146, "Typo", Typo.subtitle1);
                a.AddAttribute(147, "ChildContent", (RenderFragment)(t =>
                {
                    t.OpenElement(148, "b");
                    t.AddContent(149, Loc["MSG_CALC_BLOCKED", diagCode].Value);
                    t.CloseElement();
                }));
                a.CloseComponent();
                a.AddMarkupContent(150, "\r\n                                    ");
                a.OpenComponent<MudText>(151);
                a.AddAttribute(152, "ChildContent", (RenderFragment)(t => t.AddContent(153, _beCalcResult?.ErrorMessage ?? "")));
                a.CloseComponent();
            }));
            b.CloseComponent();

            // Only this code adds a hint text and a button that navigates to the ventilation page.
            if (diagCode == "E001")
            {
                b.OpenComponent<MudText>(154);
                b.AddComponentParameter(155, "Class", "mb-3");
                b.AddAttribute(156, "ChildContent", (RenderFragment)(t => t.AddContent(157, Loc["MSG_E001_HINT"].Value)));
                b.CloseComponent();
                b.AddMarkupContent(158, "\r\n                                    ");
                b.OpenComponent<MudButton>(159);
                b.AddComponentParameter(160, "Variant", Variant.Outlined);
                b.AddComponentParameter(161, "Color", Color.Primary);
                b.AddComponentParameter(162, "StartIcon", IconWind);
                b.AddComponentParameter(163, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("ventilation")));
                b.AddAttribute(164, "ChildContent", (RenderFragment)(t => t.AddContent(165, Loc["BTN_GOTO_VENTILATION"].Value)));
                b.CloseComponent();
            }
        }
        else
        {
            // A warning rather than an error is used when the result carries no diagnostic code.
            b.OpenComponent<MudAlert>(166);
            b.AddComponentParameter(167, "Severity", Severity.Warning);
            b.AddAttribute(168, "ChildContent", (RenderFragment)(t => t.AddContent(169, Loc["MSG_BECALC_FAILED", _beCalcResult?.ErrorMessage ?? ""].Value)));
            b.CloseComponent();
        }
    }
}
