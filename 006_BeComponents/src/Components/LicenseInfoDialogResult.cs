/*
 * Immutable record holding a license key, company name and password.
 */
namespace BeComponents.Components;

public sealed record LicenseInfoDialogResult(
    string LicenseKey,
    string Company,
    string Password);
