/*
 * Tests services that need no page. It covers the localizer's handling of missing and formatted
 * strings, theme preferences kept across ThemeService instances, clamping with a single snackbar,
 * the version check against a local HTTP server, and refusal of a licence file signed by a foreign
 * key. MemoryPrefs stands in for the preference store, and FreePort supplies an address where
 * nothing listens.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BeComponents.Services;
using BeLocalize;
using Bunit;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using MudBlazor;
using MudBlazor.Services;

namespace Components.Tests;

public class ServiceTests
{
    [Fact]
    public void Localizer_gives_the_key_for_a_missing_string_and_formats_a_present_one()
    {
        var loc = new ServiceCollection().AddBeLocalization().BuildServiceProvider()
            .GetRequiredService<IStringLocalizer<SharedResources>>();

        // A missing key reports ResourceNotFound and returns the key itself as its value.
        Assert.True(loc["NO_SUCH_KEY"].ResourceNotFound);
        Assert.Equal("NO_SUCH_KEY", loc["NO_SUCH_KEY"].Value);
        // The field's text and 2.5 are formatted into the message, with a Danish decimal comma.
        Assert.Equal("Længde (m) er rettet til 2,5.", loc["VAL_CORRECTED", loc["FIELD_CB_LENGTH"].Value, 2.5].Value);
    }

    [Fact]
    public async Task Theme_and_dark_mode_are_kept_in_the_prefs_store()
    {
        var prefs = new MemoryPrefs();
        var themes = new ThemeService(prefs);
        await themes.SetThemeAsync("Moderne");
        await themes.ToggleDarkAsync();

        // The second instance shares the same MemoryPrefs, so it can only know the theme through
        // what the first instance wrote.
        var reopened = new ThemeService(prefs);
        Assert.True(reopened.IsModern);
        Assert.True(reopened.IsDark);
    }

    [Fact]
    public void Validation_clamps_a_value_to_its_limit_and_tells_the_user_once()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddMudServices().AddBeLocalization().AddScoped<BuildingValidationService>();
        var validation = ctx.Services.GetRequiredService<BuildingValidationService>();

        // 99.0 exceeds the limit and is clamped to Max. 0.2 is within the limit and passes
        // unchanged, so only one snackbar is shown.
        Assert.Equal(BuildingLimits.PsiValue.Max, validation.Correct(99.0, BuildingLimits.PsiValue));
        Assert.Equal(0.2, validation.Correct(0.2, BuildingLimits.PsiValue));
        Assert.Single(ctx.Services.GetRequiredService<ISnackbar>().ShownSnackbars);
    }

    [Fact]
    public async Task Version_check_tells_a_newer_version_from_the_same_and_from_no_answer()
    {
        // The endpoint lambda reads this variable on each request, so changing it changes the next
        // answer.
        var latest = "";
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the OS choose one. server.Urls holds the actual address once the server has
        // started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var server = builder.Build();
        server.MapGet("/latest-version.txt", () => latest);
        await server.StartAsync();
        Task<VersionCheckResult> Check(string baseUrl) => new VersionCheckService(
            new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
            Options.Create(new BuildVersionOptions { BaseUrl = baseUrl, FallbackBaseUrl = "" })).CheckAsync();

        // A "v" prefix and a trailing newline are accepted, and 99.0 is above the current version.
        latest = "v99.0\n";
        Assert.True((await Check(server.Urls.First() + "/")).UpdateAvailable);
        latest = AppVersion.Current.ToString();
        var same = await Check(server.Urls.First() + "/");
        Assert.True(same.Succeeded && !same.UpdateAvailable);
        // Nothing listens on the free port, so the request fails and Succeeded is false rather
        // than an exception being thrown.
        Assert.False((await Check($"http://127.0.0.1:{FreePort()}/")).Succeeded);
    }

    [Fact]
    public void Licence_file_signed_by_another_key_is_refused()
    {
        // A freshly generated key, not the one the validator checks against. Validate must return
        // null for this otherwise well-formed file.
        using var otherKey = RSA.Create(2048);
        var signature = otherKey.SignData(Encoding.UTF8.GetBytes("Firma|ABCD-1234|2099-12-31|2026-01-01"),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var file = JsonSerializer.Serialize(new
        {
            company = "Firma", licenseKey = "ABCD-1234", expiryDate = "2099-12-31", issuedAt = "2026-01-01",
            signature = Convert.ToBase64String(signature),
        });

        Assert.Null(LicenseFileValidator.Validate(file));
    }

    /// <summary>
    /// Binds to port 0, reads the assigned port and releases it. Another process could still take
    /// it before use.
    /// </summary>
    private static int FreePort()
    {
        var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Keeps preferences in a dictionary for the life of the instance. A missing key reads as null.
    /// </summary>
    private sealed class MemoryPrefs : IUiPrefsStore
    {
        private readonly Dictionary<string, string> _values = new();
        public string? Get(string key) => _values.GetValueOrDefault(key);
        public Task SetAsync(string key, string value) { _values[key] = value; return Task.CompletedTask; }
    }
}
