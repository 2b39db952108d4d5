/*
 * Holds a license result's success flag, company, raw expiry text and error.
 */
namespace BeComponents.Services;

public record SoapLicenseResult(
    bool Success,
    string? Company,
    string? ExpireDateRaw,
    string? Error);
