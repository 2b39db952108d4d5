/*
 * Works out the license state at startup and on request, and keeps it in the public properties.
 * InitializeAsync runs once: with no key it tries the license file; with a key it uses a cache
 * entry younger than 24 hours, or else runs a SOAP check. After a failed check, RunSoapCheckAsync
 * falls back to a cache entry younger than 7 days, then to the license file, and otherwise reports
 * Unreachable. Every status change goes through SetState, which raises StateChanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BeComponents.Services;
using BeLocalize;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

public sealed class MauiLicenseService : ILicenseService
{
    private const int CacheValidHours = 24;
    private const int CacheFallbackDays = 7;

    private readonly ILicenseSoapCaller _caller;
    private readonly MauiLicenseCache _cache;
    private readonly ISettingsService _settings;
    private readonly IStringLocalizer<SharedResources> _loc;
    private readonly ILogger<MauiLicenseService> _log;
    private bool _initialized;

    public LicenseStatus Status { get; private set; }
    public string? Company { get; private set; }
    public DateOnly? ExpireDate { get; private set; }
    public DateTime? LastChecked { get; private set; }
    public string? LastError { get; private set; }
    public event Action? StateChanged;

    public MauiLicenseService(
        ILicenseSoapCaller caller,
        MauiLicenseCache cache,
        ISettingsService settings,
        IStringLocalizer<SharedResources> loc,
        ILogger<MauiLicenseService> log)
    {
        _caller = caller;
        _cache = cache;
        _settings = settings;
        _loc = loc;
        _log = log;
    }

    public async Task InitializeAsync()
    {
        // The flag is set before the first await, so a second call returns at once even while the
        // first is still running.
        if (_initialized) return;
        _initialized = true;

        if (string.IsNullOrWhiteSpace(_settings.LicenseKey))
        {
            if (!TryLicenseFile())
                SetState(LicenseStatus.NoKey);
            return;
        }

        LicenseCacheEntry? cached = null;
        try { cached = await _cache.GetAsync(); }
        catch (Exception ex) { _log.LogWarning(ex, "Could not read MAUI license cache"); }

        // A cache entry checked 23 hours ago is applied without any network call. One checked 25
        // hours ago goes on to the SOAP check but is still passed along as the fallback.
        if (cached is not null && (DateTime.UtcNow - cached.CheckedAt).TotalHours < CacheValidHours)
        {
            ApplyCache(cached, fromFallback: false);
            return;
        }

        await RunSoapCheckAsync(_settings.LicenseKey, cached);
    }

    public async Task CheckNowAsync()
    {
        // Skips a new check while one is still in progress.
        if (Status == LicenseStatus.Checking) return;
        if (string.IsNullOrWhiteSpace(_settings.LicenseKey))
        {
            SetState(LicenseStatus.NoKey);
            return;
        }
        // With the cache cleared and a null fallback, a failed manual check can only end at the
        // license file or at Unreachable.
        await _cache.ClearAsync();
        await RunSoapCheckAsync(_settings.LicenseKey, null);
    }

    private async Task RunSoapCheckAsync(string key, LicenseCacheEntry? cachedFallback)
    {
        SetState(LicenseStatus.Checking);
        var result = await _caller.CheckAsync(key, CancellationToken.None);

        if (result.Success)
        {
            // The cached entry stores the raw expiry string. The date and password checks are run
            // again each time ApplyCache reads it.
            var entry = new LicenseCacheEntry(true, result.Company, result.ExpireDateRaw, DateTime.UtcNow);
            await _cache.SetAsync(entry);
            LastChecked = entry.CheckedAt;

            var expiry = ParseExpireDate(result.ExpireDateRaw);
            // A missing, "0" or unparsable expiry counts as valid. A license that expires today is
            // still valid.
            var dateValid = expiry is null || expiry.Value >= DateOnly.FromDateTime(DateTime.Today);
            var passwordValid = Be06LicenseValidator.Verify(
                key, _settings.LicenseCompany, _settings.LicensePassword, result.ExpireDateRaw);

            // A password mismatch sets the localized error; an expired date alone leaves LastError
            // null.
            SetState(
                dateValid && passwordValid ? LicenseStatus.Valid : LicenseStatus.Invalid,
                result.Company,
                expiry,
                passwordValid ? null : _loc["LIC_PASSWORD_MISMATCH"]);
            return;
        }

        // After a failed check, a cache entry 3 days old is applied as CachedValid or
        // CachedInvalid. One 8 days old is skipped.
        if (cachedFallback is not null
            && (DateTime.UtcNow - cachedFallback.CheckedAt).TotalDays < CacheFallbackDays)
        {
            ApplyCache(cachedFallback, fromFallback: true);
            // ApplyCache clears LastError through SetState, so the network error is put back
            // afterwards and the event is raised again so that listeners see it.
            LastError = result.Error;
            StateChanged?.Invoke();
            return;
        }

        // No usable cache: last chance is a validated license file.
        if (TryLicenseFile())
            return;

        SetState(LicenseStatus.Unreachable, null, null, result.Error);
    }

    /// <summary>
    /// Reads, validates and applies a .belicense file from AppDataDirectory.
    /// Returns true when the file made the license valid; on false the current
    /// state remains untouched.
    /// </summary>
    private bool TryLicenseFile()
    {
        try
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, "license.belicense");
            if (!File.Exists(path))
                return false;

            var data = LicenseFileValidator.Validate(File.ReadAllText(path));
            if (data is null)
                return false;

            // A file expiring today is accepted; an earlier date leaves the state unchanged.
            if (data.ExpiryDate < DateOnly.FromDateTime(DateTime.Today))
                return false;

            SetState(LicenseStatus.Valid, data.Company, data.ExpiryDate, null);
            return true;
        }
        catch (Exception ex)
        {
            // Any read or validation exception counts as no usable file.
            _log.LogDebug(ex, "License file fallback failed (expected when no file present)");
            return false;
        }
    }

    /// <summary>
    /// Validates against the key, company and password in the current settings, not the ones that
    /// were in use when the entry was cached.
    /// </summary>
    private void ApplyCache(LicenseCacheEntry c, bool fromFallback)
    {
        LastChecked = c.CheckedAt;
        var expiry = ParseExpireDate(c.ExpireDateRaw);
        var dateValid = expiry is null || expiry.Value >= DateOnly.FromDateTime(DateTime.Today);
        var passwordValid = Be06LicenseValidator.Verify(
            _settings.LicenseKey, _settings.LicenseCompany, _settings.LicensePassword, c.ExpireDateRaw);
        // A stale fallback entry that fails validation is marked CachedInvalid, not Invalid.
        var status = c.IsValid && dateValid && passwordValid
            ? (fromFallback ? LicenseStatus.CachedValid : LicenseStatus.Valid)
            : (fromFallback ? LicenseStatus.CachedInvalid : LicenseStatus.Invalid);
        SetState(status, c.Company, expiry);
    }

    /// <summary>
    /// Omitted arguments reset to null, so every call overwrites all four fields.
    /// </summary>
    private void SetState(LicenseStatus status, string? company = null, DateOnly? expiry = null, string? error = null)
    {
        Status = status;
        Company = company;
        ExpireDate = expiry;
        LastError = error;
        StateChanged?.Invoke();
    }

    private static DateOnly? ParseExpireDate(string? raw)
    {
        // Blank or "0" means no expiry. Only two-digit day, two-digit month and four-digit year
        // separated by dots will parse; any other format gives null.
        if (string.IsNullOrWhiteSpace(raw) || raw == "0") return null;
        return DateOnly.TryParseExact(raw, "dd.MM.yyyy",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }
}
