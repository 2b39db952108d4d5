namespace BeComponents.Services;

/// <summary>
/// Local check that the licence password belongs to key, company and expiry. The rule that ties
/// them together is not part of this code base, so no combination can be confirmed: every check
/// refuses, and the licence stays closed.
/// </summary>
public static class Be06LicenseValidator
{
    public static bool Verify(string key, string company, string password, string? expireDateRaw) => false;
}
