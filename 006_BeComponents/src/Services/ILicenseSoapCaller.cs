/*
 * Asynchronously checks one license key, returning a SoapLicenseResult; cancellation is optional.
 */
namespace BeComponents.Services;

public interface ILicenseSoapCaller
{
    Task<SoapLicenseResult> CheckAsync(
        string licenseKey,
        CancellationToken ct = default);
}
