using System.Reflection;
using BeComponents.Services;
using BeLocalize;
using Bunit;
using Bunit.Rendering;
using FenbeVan.Model;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor.Services;

// Two tests switch the static BeCulture to English; run the test classes one at a time so no
// other test reads a text meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Components.Tests;

/// <summary>
/// A bunit context with 006's services registered as MauiProgram registers them and the sample
/// model loaded; the host's own services (settings, files, clipboard, Excel cache, licence, engine) are <see cref="Host"/>.
/// </summary>
static class PageHost
{
    public static BunitContext Start(out ModelStateService state)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddBeLocalization();
        ctx.Services.AddMudServices();
        ctx.Services.AddScoped<UndoHistoryService>();
        ctx.Services.AddScoped<KeyboardShortcutService>();
        ctx.Services.AddScoped<ModelStateService>();
        ctx.Services.AddScoped<BuildingValidationService>();
        ctx.Services.AddBeHelp();
        ctx.Services.AddSingleton<FieldLimitService>();
        foreach (var host in new[] { typeof(ISettingsService), typeof(IExcelCacheService), typeof(ILicenseService), typeof(ICalculationService), typeof(IFileHandlingService), typeof(IClipboardService) })
            ctx.Services.AddSingleton(host, Host.For(host));
        // MudBlazor's popovers (selects, tooltips, menus) render into the provider.
        ctx.Render<MudBlazor.MudPopoverProvider>();
        state = ctx.Services.GetRequiredService<ModelStateService>();
        state.SetModel(Be05Model.LoadFromFile("sample.bex"), "sample.bex");
        return ctx;
    }

    /// <summary>The page under the app bar's toolbar outlet, where its undo and redo buttons render.</summary>
    public static IRenderedComponent<ContainerFragment> Page(this BunitContext ctx, Type page) => ctx.Render(b =>
    {
        b.OpenComponent<SectionOutlet>(0);
        b.AddComponentParameter(1, nameof(SectionOutlet.SectionName), "page-toolbar");
        b.CloseComponent();
        b.OpenComponent(2, page);
        b.CloseComponent();
    });

    public static string Text(this BunitContext ctx, string key) =>
        ctx.Services.GetRequiredService<IStringLocalizer<SharedResources>>()[key];

    /// <summary>Clicks the button, tab or panel header whose text is the string for <paramref name="key"/>.</summary>
    public static void Click(this IRenderedComponent<ContainerFragment> cut, BunitContext ctx, string key) =>
        cut.FindAll("button, .mud-tab, .mud-expand-panel-header").Last(e => e.TextContent.Trim() == ctx.Text(key)).Click();

    /// <summary>Clicks the icon button in the header row titled with the string for <paramref name="key"/>.</summary>
    public static void ClickBeside(this IRenderedComponent<ContainerFragment> cut, BunitContext ctx, string key) =>
        cut.FindAll("div.d-flex").Last(e => e.TextContent.Trim() == ctx.Text(key)).QuerySelector("button")!.Click();

    public static void Undo(this IRenderedComponent<ContainerFragment> cut) => cut.FindAll("button")[0].Click();
}

/// <summary>
/// A host service kept in memory: a property reads what its Save…Async last wrote, every other
/// member does nothing and answers the type's default (so the licence stays Unknown, not valid).
/// </summary>
public class Host : DispatchProxy
{
    private readonly Dictionary<string, object?> _saved = [];

    public static object For(Type service) =>
        typeof(DispatchProxy).GetMethod(nameof(Create), 2, Type.EmptyTypes)!.MakeGenericMethod(service, typeof(Host)).Invoke(null, null)!;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        if (name.StartsWith("Save") && name.EndsWith("Async") && args!.Length == 1) _saved[name[4..^5]] = args[0];
        if (name.StartsWith("get_") && _saved.TryGetValue(name[4..], out var value)) return value;
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, [Default(type.GenericTypeArguments[0])]);
        return type == typeof(void) ? null : Default(type);
    }

    private static object? Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
}
