/*
 * Holds the license configuration and tracks one session's license status, based on stored
 * credentials, a cached check result and a remote SOAP check. InitializeAsync runs once per
 * instance. It loads the credentials and stops at NoKey if the key is blank. Otherwise it uses a
 * cache entry younger than 24 hours, or calls the SOAP caller. CheckNowAsync clears the cache and
 * always calls the SOAP caller. State changes go through SetState, which sets the public
 * properties and raises StateChanged. When a SOAP call fails, a cache entry younger than seven
 * days serves as a fallback.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using BeLocalize;

namespace BeComponents.Services;


/// <summary>Options for license validation (configuration section)</summary>
public class LicenseOptions {
    public const string SectionName = "LicenseOptions";

    /// <summary>License key.</summary>
    public string LicenseKey { get; set; } = "";
    /// <summary>Company name of the license holder.</summary>
    public string LicenseCompany { get; set; } = "";
    /// <summary>License password.</summary>
    public string LicensePassword { get; set; } = "";
    /// <summary>License expiry date.</summary>
    public string LicenseExpiry { get; set; } = "";
    /// <summary>Path of the private key file.</summary>
    public string PrivateKeyPath { get; set; } = "";
    /// <summary>SOAP endpoint URL.</summary>
    public string SoapEndpoint { get; set; } = "http://validate.example/be06service.asmx";
    /// <summary>Proxy URL.</summary>
    public string ProxyUrl { get; set; } = "";
    /// <summary>Diagnostics switch.</summary>
    public bool DiagEnabled { get; set; }
    /// <summary>Trusted mode: skip cache and SOAP, set Valid immediately if key is non-empty.</summary>
    public bool TrustedMode { get; set; }
}

/// <summary>
/// Service managing the license state for the session.
/// </summary>
public sealed class LicenseStateService : ILicenseService, IAsyncDisposable {

    /// <summary>
    /// Age limits for a cache entry: under 24 hours it is used without a SOAP call, and under 7
    /// days it can still stand in when the SOAP call fails.
    /// </summary>
    const int CacheValidHours = 24;
    const int CacheFallbackDays = 7;

    readonly ILicenseSoapCaller _caller;
    readonly ILicenseCache _cache;
    readonly ILicenseCredentials _creds;
    readonly LicenseOptions _options;
    readonly IStringLocalizer<SharedResources> _loc;
    readonly ILogger<LicenseStateService> _log;

    bool _initialized;
    /// <summary>
    /// Token source for the running SOAP check; each new check cancels the previous one, so a
    /// slower earlier response cannot overwrite newer state.
    /// </summary>
    CancellationTokenSource? _cts;

    public LicenseStatus Status { get; private set; }
    public string? Company { get; private set; }
    public DateOnly? ExpireDate { get; private set; }
    public DateTime? LastChecked { get; private set; }
    public string? LastError { get; private set; }

    /// <summary>Fires when the license state changes.</summary>
    public event Action? StateChanged;

    public LicenseStateService(
        ILicenseSoapCaller caller,
        ILicenseCache cache,
        ILicenseCredentials creds,
        IOptions<LicenseOptions> options,
        IStringLocalizer<SharedResources> loc,
        ILogger<LicenseStateService> log) {
        _caller  = caller;
        _cache   = cache;
        _creds   = creds;
        _options = options.Value;
        _loc     = loc;
        _log     = log;
    }

    /// <summary>
    /// Initializes the service: loads the credentials, then uses a fresh cache entry or runs the SOAP check.
    /// </summary>
    public async Task InitializeAsync() {
        // The flag is set before the first await, so a second call made while the first is still
        // loading returns at once instead of starting a second check.
        if (_initialized)
            return;
        _initialized = true;

        await _creds.LoadAsync();

        if (string.IsNullOrWhiteSpace(_creds.Key)) {
            this.SetState(LicenseStatus.NoKey, null, null, null);
            return;
        }

        // Trusted mode needs only a non-blank key; the company comes from the options rather than
        // the credentials, and no expiry is set.
        if (_options.TrustedMode) {
            this.SetState(LicenseStatus.Valid, _options.LicenseCompany, null, null);
            return;
        }

        LicenseCacheEntry? cached = null;
        // A failing cache read is logged and treated as no cache, so the SOAP path runs.
        try { cached = await _cache.GetAsync(); } catch (Exception ex) {
            _log.LogWarning(ex, "Could not read license cache");
        }

        // Example: an entry checked 23.5 hours ago is applied as is, while one checked 30 hours
        // ago leads to a SOAP check and is passed along as a possible fallback.
        if (cached != null && (DateTime.UtcNow - cached.CheckedAt).TotalHours < CacheValidHours) {
            // Cache still fresh — no SOAP call
            this.ApplyCache(cached, false);
            return;
        }

        // Cache stale or missing — run SOAP check
        await this.RunSoapCheckAsync(_creds.Key, cached);
    }

    /// <summary>Forces a SOAP check after clearing the cache.</summary>
    public async Task CheckNowAsync() {
        // A check already in progress is not restarted; RunSoapCheckAsync sets Checking before it
        // awaits the caller.
        if (this.Status == LicenseStatus.Checking) {
            return;
        }
        await _creds.LoadAsync();
        if (string.IsNullOrWhiteSpace(_creds.Key)) {
            this.SetState(LicenseStatus.NoKey, null, null, null);
            return;
        }
        // Errors while clearing are ignored, and no fallback is passed, so a SOAP failure here
        // ends in Unknown rather than a cached status.
        try { await _cache.ClearAsync(); } catch { }
        await RunSoapCheckAsync(_creds.Key, null);
    }

    async Task RunSoapCheckAsync(string key, LicenseCacheEntry? cachedFallback) {
        this._cts?.Cancel();
        this._cts = new CancellationTokenSource();
        CancellationToken ct = this._cts.Token;

        SetState(LicenseStatus.Checking, null, null, null);

        SoapLicenseResult result = await _caller.CheckAsync(key, ct);
        // If a newer check has cancelled this token in the meantime, this result is dropped and
        // the newer check sets the state.
        if (ct.IsCancellationRequested) return;

        if (result.Success) {
            // The entry is stored as valid whenever SOAP succeeds, because ApplyCache re-tests
            // expiry and password each time the entry is read.
            var entry = new LicenseCacheEntry(true, result.Company,result.ExpireDateRaw, DateTime.UtcNow);
            try { await _cache.SetAsync(entry); } catch (Exception ex) {
                _log.LogWarning(ex,"Could not write license cache");
            }
            LastChecked = entry.CheckedAt;
            var expireDate = ParseExpireDate(result.ExpireDateRaw);
            // A missing or unparsable expiry counts as not expired, and an expiry equal to today
            // still counts as valid.
            var dateOk    = !expireDate.HasValue || expireDate.Value >= DateOnly.FromDateTime(DateTime.Today);
            var pwdOk     = Be06LicenseValidator.Verify(key, _creds.Company, _creds.Password, result.ExpireDateRaw);
            // Only a password mismatch gets an error text; an expired date on its own yields
            // Invalid with no error.
            SetState((dateOk && pwdOk ? LicenseStatus.Valid : LicenseStatus.Invalid),result.Company, expireDate,pwdOk ? null : _loc["LIC_PASSWORD_MISMATCH"]);
            return;
        }

        // SOAP-fejl — prøv cache-fallback
        if (cachedFallback != null && (DateTime.UtcNow - cachedFallback.CheckedAt).TotalDays < CacheFallbackDays) {
            ApplyCache(cachedFallback, true);
            // ApplyCache has just cleared LastError, so the SOAP error is set afterwards and
            // StateChanged is raised a second time to report it.
            LastError = result.Error;
            StateChanged?.Invoke();
            return;
        }

        SetState(LicenseStatus.Unknown, null, null, result.Error);
    }

    /// <summary>
    /// Derives the status from a cache entry using the stored validity flag plus the same expiry
    /// and password tests applied to fresh SOAP results; fromFallback selects the Cached variants.
    /// </summary>
    void ApplyCache(LicenseCacheEntry c, bool fromFallback) {
        LastChecked = c.CheckedAt;
        var expireDate = ParseExpireDate(c.ExpireDateRaw);
        var dateOk     = !expireDate.HasValue || expireDate.Value >= DateOnly.FromDateTime(DateTime.Today);
        var pwdOk      = Be06LicenseValidator.Verify(_creds.Key, _creds.Company, _creds.Password, c.ExpireDateRaw);

        LicenseStatus status;
        if (c.IsValid && dateOk && pwdOk) {
            status = fromFallback ? LicenseStatus.CachedValid : LicenseStatus.Valid;
        } else {
            status = fromFallback ? LicenseStatus.CachedInvalid : LicenseStatus.Invalid;
        }
        SetState(status, c.Company, expireDate, null);
    }

    void SetState(LicenseStatus status, string? company, DateOnly? expiry, string? error) {
        this.Status = status;
        this.Company = company;
        this.ExpireDate = expiry;
        this.LastError = error;
        StateChanged?.Invoke();
    }

    static DateOnly? ParseExpireDate(string? raw) {
        // "0" or a blank value means no expiry; otherwise only a two-digit day and month and a
        // four-digit year separated by dots parses, and anything else yields null, which counts as
        // not expired.
        if (string.IsNullOrWhiteSpace(raw) || raw == "0") return null;
        if (DateOnly.TryParseExact(raw, "dd.MM.yyyy",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None, out var d))
            return d;
        return null;
    }

    public ValueTask DisposeAsync() {
        // Cancelling makes a check that is still awaiting the caller discard its result instead of
        // changing the state.
        _cts?.Cancel();
        _cts?.Dispose();
        return ValueTask.CompletedTask;
    }
}
