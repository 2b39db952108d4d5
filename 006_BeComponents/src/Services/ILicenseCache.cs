/*
 * Async store for a single LicenseCacheEntry: read it (null when absent), replace it, or clear it.
 */
namespace BeComponents.Services;

public interface ILicenseCache
{
    Task<LicenseCacheEntry?> GetAsync();
    Task SetAsync(LicenseCacheEntry entry);
    Task ClearAsync();
}
