/*
 * Sends a license key to the browser function beLicenseSoapCheck through JS interop and maps its
 * reply into a SoapLicenseResult. Any exception, including cancellation through ct, is logged as a
 * warning and returned as a failed result instead of propagating.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace BeComponents.Services;

/// <summary>
/// Runs the SOAP license check in the browser via JS interop.
/// </summary>
public sealed class JsLicenseSoapCaller : ILicenseSoapCaller
{
    private readonly IJSRuntime _js;
    private readonly ILogger<JsLicenseSoapCaller> _log;

    public JsLicenseSoapCaller(IJSRuntime js, ILogger<JsLicenseSoapCaller> log)
    {
        _js = js;
        _log = log;
    }

    public async Task<SoapLicenseResult> CheckAsync(string licenseKey, CancellationToken ct = default)
    {
        try
        {
            // The reply is deserialized into the private JsResult record, and ct lets the caller
            // abandon the interop call.
            var result = await _js.InvokeAsync<JsResult>(
                "beLicenseSoapCheck", ct, licenseKey);

            return new SoapLicenseResult(
                result.Success,
                result.Company,
                result.ExpireDateRaw,
                result.Error);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Browser-side SOAP license check failed");
            // Empty company and expiry strings keep the failed result non-null.
            return new SoapLicenseResult(false, "", "", ex.Message);
        }
    }

    /// <summary>Mirrors the JSON shape returned by beLicenseSoapCheck.</summary>
    private sealed record JsResult(
        bool Success, string Company, string ExpireDateRaw, string Error);
}
