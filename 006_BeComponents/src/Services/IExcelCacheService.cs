namespace BeComponents.Services;

/// <summary>
/// Caches the values extracted from the reference Excel by
/// the <see cref="Pages.Compare"/> page, keyed on a per-environment "storage key"
/// so the cache from one source doesn't get reused after switching to another.
///
/// Key scheme:
/// - Desktop: <c>"desktop::" + full path + "::" + lastModifiedTicks</c>. Using
///   the last-modified timestamp means saving the workbook in Excel
///   automatically invalidates the cache without any explicit signalling.
/// - Web: <c>"web::" + filename</c>. The browser never gives us a stable mtime
///   for re-picked files, so a filename-only key is the only sensible
///   identifier.
///
/// Storage contract per origin/user profile. Values are a category-keyed
/// dictionary like <c>{ "COP", 3.20, "COPheat", 4.50, "IPLV", 5.10 }</c>,
/// stored as JSON. So far 3 categories are stored: COP (cooling,cold well) , COPheat (heating,hot well), and IPLV (IP valued, for some classes)
/// The cache does NOT hold the <c>BeCalcResult</c> blob because a) it's bulky, b) the
/// archive-path picker only needs scalars, and c) we'd lock ourselves on to a
/// particular serialization of the result type.
/// </summary>
public interface IExcelCacheService
{
    /// <summary>
    /// Builds the desktop cache key. <paramref name="lastModified"/> is UTC. If
    /// the path no longer exists, pass <see cref="DateTime.MinValue"/> and the
    /// resulting key will simply never match anything that was cached.
    /// </summary>
    string BuildDesktopKey(string filePath, DateTime lastModified);

    /// <summary>Builds the web cache key from a client-side filename.</summary>
    string BuildWebKey(string fileName);

    /// <summary>Reads the cached values for <paramref name="storageKey"/>, or
    /// null when nothing is cached under that key.</summary>
    Task<Dictionary<string, double>?> TryGetAsync(string storageKey);

    /// <summary>Saves the values under <paramref name="storageKey"/>.</summary>
    Task SaveAsync(string storageKey, Dictionary<string, double> values);

    /// <summary>Removes the cache entry for the given key (used when a load
    /// fails and we want to clear a stale entry to avoid lasting bad data).</summary>
    Task DeleteAsync(string storageKey);

    /// <summary>Returns the storage key of the most recently saved cache,
    /// regardless of which source was used. Used to auto-load the reference
    /// values on startup without needing to know the previous source.</summary>
    Task<string?> GetLastUsedKeyAsync();

    /// <summary>Records <paramref name="storageKey"/> as the most recently used.</summary>
    Task SetLastUsedKeyAsync(string storageKey);
}
