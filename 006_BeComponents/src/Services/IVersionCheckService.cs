namespace BeComponents.Services;

public interface IVersionCheckService
{
    /// <summary>
    /// Checks for updates and reports the result.
    /// </summary>
    Task<VersionCheckResult> CheckAsync(bool force = false, CancellationToken ct = default);
    /// <summary>
    /// Fetches the version history text, which can be cancelled through the token.
    /// </summary>
    Task<string> GetVersionHistoryAsync(CancellationToken ct= default);
    /// <summary>
    /// The location of the version history, for linking to it directly.
    /// </summary>
    string VersionHistoryUrl { get; }

}
