namespace BeComponents.Services;

/// <summary>
/// Cached states are used only when the live check cannot reach the network.
/// </summary>
public enum LicenseStatus
{
    /// <summary>No check has been attempted yet.</summary>
    Unknown,
    /// <summary>A SOAP check is currently in flight.</summary>
    Checking,
    /// <summary>Last check confirmed the license is valid.</summary>
    Valid,
    /// <summary>Last check: license is invalid, expired, or the key/password is wrong.</summary>
    Invalid,
    /// <summary>No network — showing last cached result (valid).</summary>
    CachedValid,
    /// <summary>No network — showing last cached result (invalid).</summary>
    CachedInvalid,
    /// <summary>No license key is configured; app is running as fully licensed.</summary>
    NoKey,
    /// <summary>The check could not reach the server, and no cache or licence file stood in.</summary>
    Unreachable
}

/// <summary>
/// Holds the current license state and raises StateChanged whenever it changes, so the UI can
/// redraw.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Starts as Unknown until InitializeAsync has read the cache.
    /// </summary>
    LicenseStatus  Status      { get; }
    string?        Company     { get; }
    DateOnly?      ExpireDate  { get; }
    DateTime?      LastChecked { get; }
    /// <summary>
    /// Holds the message from the last failed check, or null.
    /// </summary>
    string?        LastError   { get; }
    event Action StateChanged;

    /// <summary>
    /// Called once at startup. Reads the cached result instantly so the UI
    /// shows something immediately, then fires a background check if online.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Manually triggers a fresh check (e.g. from the info window Refresh button).
    /// Always checks, so useful to force recheck of a download page: the expireDate might have been altered by a yearly payment!
    /// </summary>
    Task CheckNowAsync();
}
