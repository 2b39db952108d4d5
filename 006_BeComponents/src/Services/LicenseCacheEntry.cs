using System.Text.Json;

namespace BeComponents.Services;

/// <summary>
/// CheckedAt records when validity was last determined, so the cache can be aged.
/// </summary>
public record LicenseCacheEntry(
    bool IsValid,
    string Company,
    string ExpireDateRaw,   // empty string if no expiry
    DateTime CheckedAt);
