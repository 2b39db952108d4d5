using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BeComponents.Services;

/// <summary>
/// Runs the SOAP license check over HTTP: posts the key to <see cref="LicenseOptions.SoapEndpoint"/>
/// through the named client "Be06Soap" and logs request and answer to <see cref="SoapDebugLog"/>.
/// </summary>
public sealed class Be06LicenseClient : ILicenseSoapCaller
{
    public const string HttpClientName = "Be06Soap";
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Svc = "http://tempuri.org/";

    private readonly IHttpClientFactory _httpFactory;
    private readonly LicenseOptions _options;
    private readonly SoapDebugLog _debugLog;
    private readonly ILogger<Be06LicenseClient> _log;

    public Be06LicenseClient(IHttpClientFactory httpFactory, IOptions<LicenseOptions> options,
        SoapDebugLog debugLog, ILogger<Be06LicenseClient> log)
    {
        _httpFactory = httpFactory;
        _options = options.Value;
        _debugLog = debugLog;
        _log = log;
    }

    /// <summary>
    /// Never throws: a network failure, a timeout or an answer that is not a check result comes
    /// back as a failed result carrying the reason.
    /// </summary>
    public async Task<SoapLicenseResult> CheckAsync(string licenseKey, CancellationToken ct = default)
    {
        var envelope = new XDocument(new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
            new XElement(Soap + "Body",
                new XElement(Svc + "CheckLicense", new XElement(Svc + "licenseKey", licenseKey))))).ToString();
        _debugLog.Append("SOAP request " + _options.SoapEndpoint, envelope);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _options.SoapEndpoint)
            {
                Content = new StringContent(envelope, Encoding.UTF8, "text/xml"),
            };
            request.Headers.Add("SOAPAction", $"\"{Svc.NamespaceName}CheckLicense\"");
            using var response = await _httpFactory.CreateClient(HttpClientName).SendAsync(request, ct);
            var body = await response.Content.ReadAsStringAsync(ct);
            _debugLog.Append($"SOAP response {(int)response.StatusCode}", body);
            return ReadAnswer(body)
                ?? new SoapLicenseResult(false, "", "", $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            _debugLog.Append("SOAP error", ex.Message);
            _log.LogWarning(ex, "SOAP license check failed");
            return new SoapLicenseResult(false, "", "", ex.Message);
        }
    }

    /// <summary>
    /// Reads the CheckLicenseResult fields, or a SOAP fault's text as the error; null when the
    /// body holds neither.
    /// </summary>
    private static SoapLicenseResult? ReadAnswer(string body)
    {
        XDocument doc;
        try { doc = XDocument.Parse(body); }
        catch (System.Xml.XmlException) { return null; }
        if (doc.Descendants(Svc + "CheckLicenseResult").FirstOrDefault() is { } r)
            return new SoapLicenseResult(
                (string?)r.Element(Svc + "Success") == "true",
                (string?)r.Element(Svc + "Company") ?? "",
                (string?)r.Element(Svc + "ExpireDateRaw") ?? "",
                (string?)r.Element(Svc + "Error") ?? "");
        if (doc.Descendants(Soap + "Fault").FirstOrDefault() is { } fault)
            return new SoapLicenseResult(false, "", "", (string?)fault.Element("faultstring") ?? "SOAP fault");
        return null;
    }
}
