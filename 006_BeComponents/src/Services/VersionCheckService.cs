/*
 * Checks whether a newer build is published by fetching a version file from the configured base
 * URLs in turn and comparing it with AppVersion.Current. Successful results are cached for
 * CacheHours. A semaphore lets one fetch run at a time, and the cache is checked again inside it,
 * so waiting callers reuse a result fetched in the meantime. Failures are returned but not cached,
 * so the next call tries again. The version history is fetched the same way and is not cached.
 */
using System.Net.Http;

using Microsoft.Extensions.Options;

namespace BeComponents.Services;

public sealed class VersionCheckService : IVersionCheckService
{
    /// <summary>
    /// This is the name under which the HttpClient is requested from the factory.
    /// </summary>
    public const string HttpClientName = "BuildVersions";

    private readonly IHttpClientFactory _httpFactory;
    private readonly BuildVersionOptions _options;

    private VersionCheckResult? _cached;
    private DateTime _cachedAtUtc;
    /// <summary>
    /// With one slot, the gate lets only one caller at a time into the fetch section of CheckAsync.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public VersionCheckService(IHttpClientFactory httpFactory, IOptions<BuildVersionOptions> options)
    {
        _httpFactory = httpFactory;
        _options = options.Value;
    }

    /// <inheritdoc />
    public string? VersionHistoryUrl => _options.VersionHistoryUrl;

    /// <inheritdoc />
    public async Task<VersionCheckResult> CheckAsync(bool force = false, CancellationToken ct = default)
    {
        if (!_options.Enabled)
            return new VersionCheckResult(false, null, false, "Deaktiveret");

        // This is a fast path without the lock. For example, with CacheHours at 6 and a result
        // cached 2 hours ago, that result is returned. Setting force always skips the cache.
        if (!force
            && _cached is not null
            && DateTime.UtcNow - _cachedAtUtc < TimeSpan.FromHours(_options.CacheHours))
            return _cached;

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Checked again after waiting, because another caller may have filled the cache while
            // this one was blocked.
            if (!force
                && _cached is not null
                && DateTime.UtcNow - _cachedAtUtc < TimeSpan.FromHours(_options.CacheHours))
                return _cached;

            var result = await FetchAsync(ct).ConfigureAwait(false);
            // Only successful results are cached, so a network failure never blocks rechecking for
            // CacheHours.
            if (result.Succeeded)
            {
                _cached = result;
                _cachedAtUtc = DateTime.UtcNow;
            }

            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<VersionCheckResult> FetchAsync(CancellationToken ct)
    {
        VersionCheckResult? firstFailure = null;
        // URLs are tried in configured order, and the first success wins.
        foreach (var baseUrl in _options.BaseUrls)
        {
            ct.ThrowIfCancellationRequested();

            var attempt = await FetchFromAsync(baseUrl, ct).ConfigureAwait(false);
            if (attempt.Succeeded)
                return attempt;

            // A parse failure means a server did answer, so the remaining URLs are not tried. This
            // match depends on the exact message text produced in FetchFromAsync.
            if (attempt.Error?.StartsWith("Kunne ikke fortolke") == true)
                return attempt;

            firstFailure ??= attempt;
        }

        // The first failure is reported rather than the last. An empty BaseUrls list gives the
        // "Ingen adresse konfigureret" result.
        return firstFailure ?? new VersionCheckResult(false, null, false, "Ingen adresse konfigureret");
    }

    private async Task<VersionCheckResult> FetchFromAsync(string baseUrl, CancellationToken ct)
    {
        try
        {
            // Bryd browser-/proxy-cache.
            var url = $"{baseUrl}{_options.LatestVersionFile}?t={DateTime.UtcNow.Ticks}";
            var raw = await GetStringAsync(url, ct).ConfigureAwait(false);
            if (raw is null)
                return new VersionCheckResult(false, null, false, "Intet svar fra " + baseUrl);

            // Removes whitespace, a byte-order mark and a leading v, so "v2.3.1\n" becomes "2.3.1"
            // before parsing.
            var text = raw.Trim().TrimStart('\uFEFF').TrimStart('v', 'V').Trim();

            if (!Version.TryParse(text, out var remote))
                return new VersionCheckResult(false, null, false,
                    "Kunne ikke fortolke versionsnummer: '" + text + "'");

            // Version compares component by component numerically, so 1.10.0 is newer than 1.9.0.
            var isNewer = remote > AppVersion.Current;
            return new VersionCheckResult(true, remote, isNewer, null);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // A cancellation that did not come from the caller's token is reported as a timeout
            // against this URL.
            return new VersionCheckResult(false, null, false,
                "Timeout mod " + baseUrl);
        }
        catch (Exception ex)
        {
            // Any other exception becomes a failed result carrying its message, so FetchAsync can
            // move on to the next URL.
            return new VersionCheckResult(false, null, false, ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<string?> GetVersionHistoryAsync(CancellationToken ct = default)
    {
        if (!_options.Enabled)
            return null;

        // Returns the first body that comes back. Non-success responses (null) and exceptions both
        // move on to the next URL.
        foreach (var baseUrl in _options.BaseUrls)
        {
            try
            {
                var url = $"{baseUrl}{_options.VersionHistoryFile}?t={DateTime.UtcNow.Ticks}";
                var json = await GetStringAsync(url, ct).ConfigureAwait(false);
                if (json is not null)
                    return json;
            }
            catch (Exception)
            {
                // Best-effort: prøv næste adresse.
            }
        }

        return null;
    }

    private async Task<string?> GetStringAsync(string url, CancellationToken ct)
    {
        var http = _httpFactory.CreateClient(HttpClientName);

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The no-cache and no-store headers work together with the ticks query string to avoid
        // getting a stale copy.
        request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
        {
            NoCache = true,
            NoStore = true,
        };

        using var response = await http.SendAsync(request, ct).ConfigureAwait(false);
        // A non-success status returns null rather than throwing, and callers treat null as no
        // answer from that URL.
        if (!response.IsSuccessStatusCode)
            return null;

        return await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
    }
}
