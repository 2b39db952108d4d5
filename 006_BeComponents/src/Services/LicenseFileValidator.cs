using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BeComponents.Services;

/// <summary>
/// Validates and loads license files (JSON format).
///
/// File format:
///   {"company":"…","licenseKey":"…","expiryDate":"…","issuedAt":"…","signature":"<Base64>"}
///
/// Signature = Base64(RSA-SHA256(canonical)) where
///   canonical = "{company}|{licenseKey}|{expiryDate}|{issuedAt}"
///
/// The public key is embedded below.
/// </summary>
public static class LicenseFileValidator
{
    // ── Public key (RSA 2048, X.509 PEM) ─────────────────────────────────────
    internal const string PublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAkzTi79tZPHVl/hUW+VJ6
        2MUoyXn9qGVslMZsbyni5o72ns+lKAqFbD2Gpo11uiKE8gxvHyfOzuJkAqzWXu+b
        89IbBHZpB/MkUAvKwSjqpnG9NxDagzvKL/pVgHmGeR5z0QrBEdpGSsfYDngvX33v
        Toco0/PYmTh67eJ5ACpeuOxHEpQGEqcMIVYxFF64JKrnmrgafrwv9qWcz0WgJ3cE
        eH7eQFWA0Xi70ngH0fNBRSe6d1p9mC7jQGYzuW6vPD0LIxZU2ibOcg5GFlVjCevJ
        jUP1fOdEPWU/2aNtsg/sPjTtreVKhKYspNLng8wLGsp7o6kHUJiNxa8dhcbMCjMd
        7QIDAQAB
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Case-insensitive so the camelCase keys in the file bind to the PascalCase properties of
    /// LicenseFilePayload.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Parses and RSA-verifies a license file.
    /// Returns the license data on success, or <c>null</c> when the signature is
    /// invalid or the JSON cannot be parsed.
    /// </summary>
    public static LicenseFileData? Validate(string json)
    {
        LicenseFilePayload? payload;
        try { payload = JsonSerializer.Deserialize<LicenseFilePayload>(json, _jsonOptions); }
        catch { return null; }

        if (payload is null) return null;

        // Must match the signer's canonical form byte for byte; a null field contributes an empty
        // segment, and reordering the fields breaks every issued file.
        string canonical =
            $"{payload.Company}|{payload.LicenseKey}|{payload.ExpiryDate}|{payload.IssuedAt}";

        byte[] sigBytes;
        try { sigBytes = Convert.FromBase64String(payload.Signature ?? ""); }
        catch { return null; }

        // Any exception during import or verification is treated exactly like a bad signature.
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(PublicKeyPem);
            if (!rsa.VerifyData(
                    Encoding.UTF8.GetBytes(canonical),
                    sigBytes,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1))
                return null; // forged / tampered
        }
        catch { return null; }

        // Dates are parsed only after the signature check; expiry is returned to the caller, not
        // compared with today here.
        if (!DateOnly.TryParse(payload.ExpiryDate, out var expiry)) return null;
        if (!DateOnly.TryParse(payload.IssuedAt, out var issued)) return null;

        return new LicenseFileData(
            Company:    payload.Company ?? "",
            LicenseKey: payload.LicenseKey ?? "",
            ExpiryDate: expiry,
            IssuedAt:   issued);
    }
}
