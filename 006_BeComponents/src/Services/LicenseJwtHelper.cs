using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BeComponents.Services;

/// <summary>
/// Signs and verifies RS256 JWTs for the license activation flow.
/// Verification uses the embedded public key (same key as license files).
/// </summary>
public static class LicenseJwtHelper
{
    /// <summary>
    /// Claim names come from this policy, so Sign and Verify must share it or the claims will not
    /// bind.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    // ── Issuer ───────────────────────────────────────────────────────────────

    /// <summary>
    /// Creates a signed RS256 JWT from a SOAP license lookup result.
    /// </summary>
    public static string Sign(SoapLicenseResult r, RSA privateKey)
    {
        // Tokens live 24 hours from issue; Verify rejects them once exp is reached.
        var now     = DateTimeOffset.UtcNow;
        var payload = new LicenseJwtClaims(r.Company, r.ExpireDateRaw,
                                           now.ToUnixTimeSeconds(),
                                           now.AddHours(24).ToUnixTimeSeconds());

        // The signature covers the encoded header and body text, so verification must hash the
        // same dot-joined string, not re-serialized JSON.
        string header  = Base64UrlEncode("{\"alg\":\"RS256\",\"typ\":\"JWT\"}");
        string body    = Base64UrlEncode(JsonSerializer.Serialize(payload, _jsonOptions));
        string message = $"{header}.{body}";

        var sig = Base64UrlEncode(
            privateKey.SignData(
                Encoding.UTF8.GetBytes(message),
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1));

        return $"{message}.{sig}";
    }

    // ── Consumer ─────────────────────────────────────────────────────────────

    /// <summary>
    /// RSA-verifies and decodes an RS256 JWT.
    /// Returns a <see cref="LicenseCacheEntry"/> on success, or <c>null</c>
    /// if the signature is invalid, the token is malformed, or it has expired.
    /// </summary>
    public static LicenseCacheEntry? Verify(string jwt)
    {
        // Validate format: header.payload.signature
        var parts = jwt.Split('.');
        if (parts.Length != 3) return null;

        byte[] sigBytes;
        try { sigBytes = Base64UrlDecode(parts[2]); }
        catch { return null; }
        // Signed bytes are exactly the first two segments as received, checked before the payload
        // is parsed.
        var message  = Encoding.UTF8.GetBytes($"{parts[0]}.{parts[1]}");

        // RSA verify — public key PEM is the same constant used by LicenseFileValidator
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(LicenseFileValidator.PublicKeyPem);
            if (!rsa.VerifyData(message, sigBytes,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return null; // signature does not match — forged token
        }
        catch { return null; }

        // Deserialize payload
        LicenseJwtClaims? claims;
        try
        {
            claims = JsonSerializer.Deserialize<LicenseJwtClaims>(
                Encoding.UTF8.GetString(Base64UrlDecode(parts[1])), _jsonOptions);
        }
        catch { return null; }
        if (claims is null) return null;

        // Check 24-h token expiry
        var now = DateTimeOffset.UtcNow;
        // An exp equal to the current second already counts as expired.
        if (claims.Exp <= now.ToUnixTimeSeconds()) return null;

        var cachedAt = DateTimeOffset.FromUnixTimeSeconds(claims.Iat).UtcDateTime;

        // Re-evaluate license registration expiry (dd.MM.yyyy) independently of the JWT TTL.
        // A registration that expires within the 24-h token window would otherwise stay valid
        // until the next token refresh.
        bool licenseValid = true;
        // An empty or "0" value, or one not in dd.MM.yyyy, leaves licenseValid true; "31.12.2030"
        // stays valid through that whole day.
        if (!string.IsNullOrEmpty(claims.ExpireDateRaw) &&
            claims.ExpireDateRaw != "0" &&
            DateOnly.TryParseExact(claims.ExpireDateRaw, "dd.MM.yyyy",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var expDate))
        {
            licenseValid = expDate >= DateOnly.FromDateTime(DateTime.Today);
        }

        return new LicenseCacheEntry(licenseValid, claims.Company ?? "",
                                     claims.ExpireDateRaw ?? "", cachedAt);
    }

    // ── Base64url helpers ────────────────────────────────────────────────────

    private static string Base64UrlEncode(string s) =>
        Base64UrlEncode(Encoding.UTF8.GetBytes(s));

    private static string Base64UrlEncode(byte[] data) =>
        Convert.ToBase64String(data)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');

    private static byte[] Base64UrlDecode(string s)
    {
        // Pad to a multiple of 4
        var padded = s.Replace('-', '+').Replace('_', '/');
        // For example, 22 characters leave remainder 2, so "==" makes 24; a remainder of 1 gets no
        // padding and decoding throws.
        padded += (padded.Length % 4) switch { 2 => "==", 3 => "=", _ => "" };
        return Convert.FromBase64String(padded);
    }
}
