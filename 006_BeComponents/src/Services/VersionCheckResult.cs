namespace BeComponents.Services;

/// <summary>Result of a version check.</summary>
public sealed record VersionCheckResult(bool Succeeded, Version? Latest, bool UpdateAvailable, string Error);
