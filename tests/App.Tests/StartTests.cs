/*
 * Starts the whole app through RunningApp and checks the window title, the close guard, and that
 * settings and language survive a close followed by a fresh start. Each test closes the app it
 * started, so the next test can start another.
 */
using BeComponents.Services;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_OpensTitledWindow_AndCloseGuardHoldsCloseBack()
    {
        var app = await RunningApp.StartAsync();
        // The title is "Be26 - " followed by the app assembly's version.
        Assert.Equal($"Be26 - {typeof(AltaVex.Maui.App).Assembly.GetName().Version}", app.Window.Title);

        var guard = app.Services.GetRequiredService<AppCloseGuard>();
        // While a guard answering false is registered, CloseAsync reports false. After a guard
        // answering true is registered, it reports true.
        guard.Register(() => Task.FromResult(false));
        Assert.False(await app.CloseAsync());

        guard.Register(() => Task.FromResult(true));
        Assert.True(await app.CloseAsync());
    }

    [Fact]
    public async Task Restart_KeepsSettingsAndLanguage()
    {
        var app = await RunningApp.StartAsync();
        await app.Services.GetRequiredService<ISettingsService>().SaveShowFieldIdsAsync(true);
        await app.Services.GetRequiredService<ICultureSwitcher>().SwitchAsync("en");
        Assert.True(await app.CloseAsync());
        // The restarted app must show English because it was saved, not because the static was
        // left set.
        BeCulture.Set("da"); // what a new process starts with

        app = await RunningApp.StartAsync();
        Assert.Equal("en", BeCulture.Language);
        Assert.Equal("en", System.Globalization.CultureInfo.CurrentUICulture.Name); // month names, help pages
        Assert.True(app.Services.GetRequiredService<ISettingsService>().ShowFieldIds);
        // Switches back to Danish before closing, so later tests start in Danish.
        await app.Services.GetRequiredService<ICultureSwitcher>().SwitchAsync("da");
        Assert.True(await app.CloseAsync());
    }
}
