/*
 * Runs the app's shell in bUnit over the services MauiProgram registers, with each test taking its
 * scoped services from a fresh scope of that shared provider. A static local web server is started
 * once, before the app is built. It refuses licence SOAP calls and serves a one-entry version
 * history, and environment variables point the app's options at it. Each test copies an example
 * .bex file to its own temp path and sets it as the startup file. It then renders Routes at a
 * page, waits for the model to load and works through the MudBlazor markup. Window titles are
 * collected in a list rather than set on a window.
 */
using System.Text;
using AltaVex.Maui;
using BeComponents;
using BeComponents.Services;
using Bunit;
using LicenseServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui.StandIn;
using MudBlazor.Services;
using Toolbelt.Blazor.Extensions.DependencyInjection;
using Toolbelt.Blazor.HotKeys2;

namespace Components.Tests;

/// <summary>
/// The shell (Routes, MainLayout, FileMenu, Settings, About) over the services the program registers
/// (MauiProgram on the Essentials stand-in), with the licence stand-in and a version listener on 127.0.0.1.
/// </summary>
public sealed class ShellTests : IAsyncLifetime
{
    private static readonly WebApplication Server = StartServer();
    /// <summary>
    /// Static initializers run in declaration order, so Server is already listening when BuildApp
    /// reads Server.Urls; swapping these two lines would make BuildApp read a null Server.
    /// </summary>
    private static readonly IServiceProvider AppServices = BuildApp();

    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own renderer, title list and temp
    /// file.
    /// </summary>
    private readonly BunitContext _ctx = new();
    /// <summary>
    /// Filled by Titles in call order; tests read the newest title with [^1].
    /// </summary>
    private readonly List<string> _titles = [];
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"shell-{Guid.NewGuid():N}.bex");

    public ShellTests()
    {
        // The tests write to this copy, so the example file itself is never changed.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Examples", "Parcelhus.bex"), _file);
        // One session per test: the scoped services (model state, undo history) start empty.
        var session = AppServices.CreateScope().ServiceProvider;
        // Removes auto-saved changes an earlier test may have left. The call blocks with Wait
        // because a constructor cannot await.
        session.GetRequiredService<IAutoSaveService>().ClearAsync().Wait();
        // Must be set before Routes renders, because the startup file is opened from it (checked
        // by the startup test).
        session.GetRequiredService<StartupArgs>().FilePath = _file;
        // Loose mode lets JS calls with no setup, such as MudBlazor's, return defaults instead of
        // failing the render.
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.Services.AddMudServices().AddHotKeys2().AddBeLocalization().AddScoped<BuildingValidationService>();
        // bUnit's own container is asked first and the session only as a fallback, so this
        // recorder wins over any title service the app registers.
        _ctx.Services.AddSingleton<IWindowTitleService>(new Titles(_titles));
        _ctx.Services.AddFallbackServiceProvider(session);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        await _ctx.DisposeAsync();
        File.Delete(_file);
    }

    private static WebApplication StartServer()
    {
        var server = RefusingLicenseServer.Build(["--LicenseServer:Port=0"]);
        server.MapGet("/versions/versionhistory.md", () => "## 26.0\n- Skallen");
        server.StartAsync().Wait();
        return server;
    }

    private static IServiceProvider BuildApp()
    {
        Environment.SetEnvironmentVariable("StandIn__AppData", Directory.CreateTempSubdirectory("be26-shell-tests").FullName);
        Environment.SetEnvironmentVariable("LicenseOptions__SoapEndpoint", Server.Urls.First() + "/be06service.asmx");
        Environment.SetEnvironmentVariable("BuildVersionOptions__BaseUrl", Server.Urls.First() + "/versions/");
        Environment.SetEnvironmentVariable("BuildVersionOptions__FallbackBaseUrl", "");
        StandInEssentials.MakeReady();
        return MauiProgram.CreateMauiApp().Services;
    }

    /// <summary>
    /// Resolves through bUnit's container and its fallback, so the test sees the same scoped
    /// instances the rendered components use.
    /// </summary>
    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    private IRenderedComponent<Routes> Start(string page)
    {
        // Navigating before the first render makes Routes open at this page; "" is the root page.
        Get<NavigationManager>().NavigateTo(page);
        var cut = _ctx.Render<Routes>();
        // The startup file loads asynchronously; waiting up to ten seconds for a model keeps later
        // lookups from racing the load.
        cut.WaitForAssertion(() => Assert.NotNull(Get<ModelStateService>().Model), TimeSpan.FromSeconds(10));
        return cut;
    }

    private static void EditRotation(IRenderedComponent<Routes> cut, string value)
    {
        // Typed, then left: the page records the edit when the field loses focus.
        cut.FindAll(".mud-input-control").First(c => c.TextContent.Contains("Rotation")).QuerySelector("input")!.Change(value);
        // Looked up again after Change, because the change re-renders the field.
        cut.FindAll(".mud-input-control").First(c => c.TextContent.Contains("Rotation")).QuerySelector("input")!.Blur();
    }

    private static void Save(IRenderedComponent<Routes> cut)
    {
        cut.FindAll(".mud-appbar button").First(b => b.TextContent.Trim() == "Filer").Click();
        // The menu opens asynchronously, so the find-and-click is retried until the item exists.
        cut.WaitForAssertion(() => cut.FindAll(".mud-menu-item").First(i => i.TextContent.Trim() == "Gem").Click());
    }

    [Fact]
    public void Layout_shows_the_page_toolbar_in_the_app_bar()
    {
        var cut = Start("kedel");

        // Boiler's undo and redo buttons, rendered into SectionContent "page-toolbar".
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".mud-appbar button[disabled]").Count));
    }

    [Fact]
    public void EN_in_the_app_bar_shows_the_file_menu_and_the_nav_menu_in_English()
    {
        var cut = Start("kedel");

        // The finally block switches back so the next test finds the Danish texts it searches for.
        cut.FindAll(".mud-appbar button").First(b => b.TextContent.Trim() == "EN").Click();
        try
        {
            // The file menu sits outside the page that the switch renders anew.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".mud-appbar button"), b => b.TextContent.Trim() == "File"));
            Assert.Contains(cut.FindAll(".mud-nav-link"), l => l.TextContent.Trim() == "Home");
        }
        finally { cut.FindAll(".mud-appbar button").First(b => b.TextContent.Trim() == "DA").Click(); }
    }

    [Fact]
    public void Startup_file_opens_through_the_file_service_and_names_the_window()
    {
        Start("");

        Assert.Equal(_file, Get<ModelStateService>().FilePath);
        // The title is set more than once during startup; only the newest one must end with the
        // file name.
        Assert.EndsWith(Path.GetFileName(_file), _titles[^1]);
    }

    [Fact]
    public async Task An_edit_makes_the_close_guard_ask_and_Save_clears_it()
    {
        var cut = Start("buildingdata");
        EditRotation(cut, "45");
        // A trailing " *" in the title marks unsaved changes.
        Assert.EndsWith(" *", _titles[^1]);

        // Started without awaiting, since CanCloseAsync only finishes once the dialog is answered;
        // awaiting here would hang.
        var closing = cut.InvokeAsync(() => Get<AppCloseGuard>().CanCloseAsync());
        cut.WaitForAssertion(() => cut.Find(".mud-dialog"));
        cut.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Annuller").Click();
        // Cancelling the dialog makes the guard refuse to close.
        Assert.False(await closing);

        Save(cut);
        cut.WaitForAssertion(() => Assert.False(Get<ModelStateService>().IsDirty));
        Assert.True(await Get<AppCloseGuard>().CanCloseAsync());
        // The save writes Latin-1, so the file is read back with that encoding.
        Assert.Contains("<rotation>45</rotation>", File.ReadAllText(_file, Encoding.Latin1));
    }

    [Fact]
    public void Save_after_a_drop_zone_load_asks_for_a_file_instead_of_writing_over_the_opened_one()
    {
        var cut = Start("results");
        var opened = File.ReadAllBytes(_file);
        var other = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Examples", "Kontorbygning.bex"));
        // After an upload the model's path is only the file name, with no folder, so the save
        // cannot go to the opened file.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(other, "Kontorbygning.bex"));
        cut.WaitForAssertion(() => Assert.Equal("Kontorbygning.bex", Get<ModelStateService>().FilePath));

        Save(cut); // the save dialog gets no answer here: a cancel

        // Comparing bytes shows that the cancelled save left the opened file exactly as it was.
        Assert.Equal(opened, File.ReadAllBytes(_file));
    }

    [Fact]
    public async Task Opening_another_file_leaves_no_changes_to_restore_at_the_next_start()
    {
        var cut = Start("buildingdata");
        // Run on the renderer's dispatcher because opening a file changes state the rendered
        // components read.
        await cut.InvokeAsync(() => Get<IFileHandlingService>().OpenByPathAsync(Path.Combine(AppContext.BaseDirectory, "Examples", "Kontorbygning.bex")));

        Assert.Null(await Get<IAutoSaveService>().TryReadAsync());
    }

    [Fact]
    public void CtrlZ_undoes_an_edit()
    {
        // Mocks the hot-keys script module; its attach call answers true so the library registers
        // its keys.
        var hotKeys = _ctx.JSInterop.SetupModule("./_content/Toolbelt.Blazor.HotKeys2/hotkeys.js");
        var keys = hotKeys.SetupModule("attach", _ => true);
        var cut = Start("buildingdata");
        EditRotation(cut, "45");

        // The script's keydown handler calls back the action that the shell bound to Ctrl+Z.
        var ctrlZ = keys.Invocations["add"].Single(i => (int)i.Arguments[1]! == (int)ModCode.Ctrl && (string)i.Arguments[2]! == "KeyZ");
        // Attach's first argument is the .NET reference the script would call on keydown.
        var context = (DotNetObjectReference<HotKeysContext>)hotKeys.Invocations["attach"][0].Arguments[0]!;
        cut.InvokeAsync(() => context.Value.Invoke((int)ctrlZ.Arguments[0]!));

        // Zero is the rotation the example file had before the edit to 45.
        cut.WaitForAssertion(() => Assert.Equal(0, Get<ModelStateService>().Model!.Building!.Rotation));
    }

    [Fact]
    public async Task Settings_saves_a_flag_and_the_licence_entry_ends_in_a_refused_check()
    {
        var cut = Start("settings");
        // The current value is read first, so the test flips the flag whichever way it starts.
        var fieldIds = Get<ISettingsService>().ShowFieldIds;
        cut.FindAll(".mud-switch").First(s => s.TextContent.Contains("felt-id")).QuerySelector("input")!.Change(!fieldIds);
        // The switch change reaches the settings service at once, with no separate save step.
        Assert.Equal(!fieldIds, Get<ISettingsService>().ShowFieldIds);

        cut.FindAll("button").First(b => b.TextContent.Trim() == "Indtast licens").Click();
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".mud-dialog input").Count));
        // Each input re-renders the dialog, so every element is found anew on the renderer's thread.
        string[] values = ["ABCD-1234", "Firma", "hemmelig"];
        foreach (var (value, i) in values.Select((v, i) => (v, i)))
            await cut.InvokeAsync(() => cut.FindAll(".mud-dialog input")[i].Input(value));
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last().Click()); // save

        // The stand-in refuses every key; the refusal is shown and nothing is licensed.
        cut.WaitForAssertion(() => Assert.Contains("ABCD-1234", cut.Find(".mud-error-text").TextContent), TimeSpan.FromSeconds(10));
        // The entered key is kept in settings even though the check refused it.
        Assert.Equal("ABCD-1234", Get<ISettingsService>().LicenseKey);
        Assert.Equal(LicenseStatus.Unreachable, Get<ILicenseService>().Status);
        // The logged SOAP answer shows the refusal.
        Assert.Contains("<Success>false</Success>", Get<SoapDebugLog>().Text);
    }

    [Fact]
    public void About_shows_the_version_history()
    {
        var cut = Start("about");

        // Skallen comes from the version history the local server serves.
        cut.WaitForAssertion(() => Assert.Contains("Skallen", cut.Find("pre").TextContent));
    }

    private sealed class Titles(List<string> titles) : IWindowTitleService
    {
        public void SetTitle(string title) => titles.Add(title);
    }
}
