using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// App-wide settings backed by MAUI <c>Preferences</c>.
///
/// Properties load synchronously (the store's in-memory cache is already
/// populated at startup). Saves are async - the caller awaits the actual
/// persistence, and event fan-out happens before the caller resumes (see
/// <see cref="Changed"/>). This avoids the fire-and-forget
/// <c>_ = svc.SaveAsync()</c> pattern that left the page in the new state
/// while the settings file (which other pages/services read) still
/// reflected the old one, breaking the next save/load cycle.
/// </summary>
public interface ISettingsService
{
    // ── Pricing censorship ────────────────────────────────────────────────────

    /// <summary>True when the app is running on the docs site, where the user
    /// may not disclose their product key. Drives the force-file-fallback
    /// behaviour and the disabled state of the related UI controls.</summary>
    bool IsEditable { get; }

    /// <summary>
    /// When true, file-based fallbacks are used instead of the licensed path; this is fixed on the
    /// docs site.
    /// </summary>
    bool ForceFileFallback { get; }
    Task SaveForceFileFallbackAsync(bool value);

    // ── License ───────────────────────────────────────────────────────────────

    string? LicenseKey { get; }
    /// <summary>
    /// Awaits persistence, and Changed has fired before the call returns.
    /// </summary>
    Task SaveLicenseKeyAsync(string key);

    /// <summary>The organisation name tied to the master license key.</summary>
    string? LicenseCompany { get; }
    /// <summary>
    /// Saved separately from the key, so both have to be saved to keep them in step.
    /// </summary>
    Task SaveLicenseCompanyAsync(string value);

    /// <summary>The per-renewal product password (paired with the key).</summary>
    string? LicensePassword { get; }
    /// <summary>
    /// Must be updated on every renewal, because the password changes with each one.
    /// </summary>
    Task SaveLicensePasswordAsync(string value);

    /// <summary>Local badge display name only. The actual expireDate is fetched
    /// from the SOAP license service, not read from here.</summary>
    string? LicenseExpiry { get; }
    /// <summary>
    /// Affects only what the badge shows, never the license status.
    /// </summary>
    Task SaveLicenseExpiryAsync(string value);

    /// <summary>
    /// When true, the most recent file is reopened automatically at startup.
    /// </summary>
    bool LoadMostRecentOnStartup { get; }

    // ── Results ───────────────────────────────────────────────────────────────

    bool ShowFieldIds { get; }
    /// <summary>
    /// Each Save method follows the same contract: it awaits persistence and Changed has fired
    /// before it returns.
    /// </summary>
    Task SaveShowFieldIdsAsync(bool value);
    bool ShowLimitIds { get; }
    Task SaveShowLimitIdsAsync(bool value);

    /// <summary>Fires after every successful save. Subscribers' handlers run
    /// to completion before the corresponding Save call resumes its caller,
    /// so callers can rely on subscribers having seen the new value.</summary>
    event Action? Changed;

    /// <summary>
    /// Toggle for the yellow CURRENT PAGE diagnostics panel at the bottom left.
    /// **Intentionally private-only**: do not document in the README or other
    /// user-facing material. The panel shows raw reference numbers (RefNo)
    /// and element IDs that are useful for cross-checking calculations against
    /// the XML, but walk users away from the friendlier ElName descriptions.
    /// </summary>
    bool ShowCurrentPage { get; }
    /// <summary>
    /// Keep this toggle out of user-facing material; see the note on ShowCurrentPage.
    /// </summary>
    Task SaveShowCurrentPageAsync(bool value);

    /// <summary>
    /// Toggle for the Compare download in the top nav. Private: also disables
    /// the Compare button under each result table.
    /// </summary>
    bool ShowCompareNav { get; }
    /// <summary>
    /// Turning this off also hides the Compare buttons under the result tables.
    /// </summary>
    Task SaveShowCompareNavAsync(bool value);

    /// <summary>
    /// Saver for LoadMostRecentOnStartup, kept apart from its getter.
    /// </summary>
    Task SaveLoadMostRecentOnStartupAsync(bool value);

    // ── Multi-instance sections ───────────────────────────────────────────────

    bool MultiExpand { get; }
    /// <summary>
    /// When true, multi-instance sections open expanded.
    /// </summary>
    Task SaveMultiExpandAsync(bool value);

    // ── Win / Vent ────────────────────────────────────────────────────────────

    bool WinShowAsTable { get; }
    /// <summary>
    /// Chooses between the table and card layout; stored separately for each page.
    /// </summary>
    Task SaveWinShowAsTableAsync(bool value);
    bool VentShowAsTable { get; }
    Task SaveVentShowAsTableAsync(bool value);

    // ── Horizontal table views ────────────────────────────────────────────────

    bool OpaqueShowAsTable { get; }
    /// <summary>
    /// Table-view toggles for the Opaque, HeatGains and Lighting pages, one per page.
    /// </summary>
    Task SaveOpaqueShowAsTableAsync(bool value);
    bool HeatGainsShowAsTable { get; }
    Task SaveHeatGainsShowAsTableAsync(bool value);
    bool LightingShowAsTable { get; }
    Task SaveLightingShowAsTableAsync(bool value);

    // ── File I/O settings ─────────────────────────────────────────────────────

    bool PrettyFormatXml { get; }
    /// <summary>
    /// When true, exported XML is indented.
    /// </summary>
    Task SavePrettyFormatXmlAsync(bool value);

    // ── Updates ───────────────────────────────────────────────────────────────

    bool CheckForUpdatesOnStartup { get; }
    /// <summary>
    /// When false, update checks run only on request.
    /// </summary>
    Task SaveCheckForUpdatesOnStartupAsync(bool value);
    string? LastNotifiedUpdateVersion { get; }
    /// <summary>
    /// Stored so the user is not notified twice about the same version.
    /// </summary>
    Task SaveLastNotifiedUpdateVersionAsync(string value);

    // ── Compare settings ───────────────────────────────────────────────────────

    /// <summary>
    /// Last-used path for the Compare Excel workbook. On desktop this is an
    /// absolute file path; on web it is a userId (an IndexedDB
    /// key). May be null (nothing chosen yet).
    /// </summary>
    string? CompareExcelPath { get; }
    /// <summary>
    /// The value is a file path on desktop but a userId on web, so never treat it as a path on web.
    /// </summary>
    Task SaveCompareExcelPathAsync(string path);

    /// <summary>
    /// Prompts the user to choose a Compare Excel workbook and returns the new
    /// location (absolute file path on desktop, userId on web), or null if
    /// they cancelled. Browse-only: persistence is the caller's job, so a page
    /// that keeps the location as a draft while the dialog is open (Settings)
    /// is not clobbered.
    /// </summary>
    Task<string?> PickExcelFileAsync();
}
