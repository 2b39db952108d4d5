/*
 * Stores one license cache entry in MAUI Preferences as a JSON envelope that holds the serialized
 * entry and an HMAC-SHA256 tag over it. SetAsync serializes the entry, tags it with ComputeMac and
 * writes the envelope under a single key. GetAsync does the reverse and returns null when the key
 * is missing, the JSON is malformed, a field is empty or the tag does not match. The HMAC key
 * comes from the machine name and assembly version, so a cache written on another machine or by
 * another build reads back as null.
 */
using BeComponents.Services;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

public sealed class MauiLicenseCache : ILicenseCache
{
    private const string CacheKey = "LicenseCacheJson";

    /// <summary>
    /// Case-insensitive property matching matters only when reading; SetAsync serializes with
    /// default options.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    // Envelope format: { "Data": "<entry-json>", "Mac": "<hmac-hex>" }
    private record TaggedCache(string Data, string Mac);

    public Task<LicenseCacheEntry?> GetAsync()
    {
        try
        {
            var raw = Preferences.Default.Get<string?>(CacheKey, null);
            if (raw is null)
                return Task.FromResult<LicenseCacheEntry?>(null);

            var envelope = JsonSerializer.Deserialize<TaggedCache>(raw, _json);
            if (envelope is null || string.IsNullOrEmpty(envelope.Data) || string.IsNullOrEmpty(envelope.Mac))
                return Task.FromResult<LicenseCacheEntry?>(null);

            // Verify HMAC-SHA256 over the serialized entry, keyed by machine identity.
            // This detects tampering and binds the cache to the local machine.
            var expected = ComputeMac(envelope.Data);
            // FixedTimeEquals returns false on a length mismatch. A Mac that is not valid hex
            // makes FromHexString throw, and the catch turns that into null.
            if (!CryptographicOperations.FixedTimeEquals(
                    Convert.FromHexString(envelope.Mac),
                    Convert.FromHexString(expected)))
            {
                return Task.FromResult<LicenseCacheEntry?>(null);
            }

            var entry = JsonSerializer.Deserialize<LicenseCacheEntry>(envelope.Data, _json);
            return Task.FromResult<LicenseCacheEntry?>(entry);
        }
        catch
        {
            return Task.FromResult<LicenseCacheEntry?>(null);
        }
    }

    public Task SetAsync(LicenseCacheEntry entry)
    {
        try
        {
            var payload = JsonSerializer.Serialize(entry);
            var mac = ComputeMac(payload);
            var envelope = JsonSerializer.Serialize(new TaggedCache(payload, mac));
            Preferences.Default.Set(CacheKey, envelope);
        }
        catch
        {
            // best effort
        }
        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        Preferences.Default.Remove(CacheKey);
        return Task.CompletedTask;
    }
    private static string ComputeMac(string data)
    {
        // Changing either part gives a different key, so earlier cached entries stop verifying.
        var keyMaterial = $"{Environment.MachineName}|{typeof(MauiLicenseCache).Assembly.GetName().Version}";
        var key = SHA256.HashData(Encoding.UTF8.GetBytes(keyMaterial));
        var dataBytes = Encoding.UTF8.GetBytes(data);
        return Convert.ToHexString(HMACSHA256.HashData(key, dataBytes));
    }
}
