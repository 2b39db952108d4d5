namespace BeComponents.Services;

/// <summary>Verified data loaded from a license file.</summary>
public record LicenseFileData(
    string   Company,
    string   LicenseKey,
    DateOnly ExpiryDate,
    DateOnly IssuedAt);

/// <summary>Shape of the JSON payload inside a license file, before signature verification.</summary>
public class LicenseFilePayload
{
    /// <summary>
    /// Nullable because this is unverified input; Validate turns a null company or key into "" and
    /// rejects a missing date.
    /// </summary>
    public string? Company { get; set; }
    public string? LicenseKey { get; set; }
    public string? ExpiryDate { get; set; }
    public string? IssuedAt { get; set; }
    /// <summary>Base64-encoded RSA-SHA256 signature of the canonical form,
    /// <c>{company}|{licenseKey}|{expiryDate}|{issuedAt}</c>.</summary>
    public string? Signature { get; set; }
}
