using System.Xml.Linq;

namespace LicenseServer;

/// <summary>
/// Stands in for the licence vendor's SOAP check service, which is not on this machine. It reads
/// the key from each check and refuses it: this stand-in holds no licence register, so no key,
/// date or setting passes. Listens on 127.0.0.1 only, port from LicenseServer:Port (0 = any free).
/// </summary>
public static class RefusingLicenseServer
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Svc = "http://tempuri.org/";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration.GetValue("LicenseServer:Port", 5080)}");
        var app = builder.Build();
        app.MapPost("/{**path}", async (HttpRequest request, ILogger<WebApplication> log) =>
        {
            string? key;
            try { key = (string?)XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync())
                    .Descendants(Svc + "licenseKey").FirstOrDefault(); }
            catch (System.Xml.XmlException) { key = null; }
            if (key is null)
                return Answer(500, new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Client"), new XElement("faultstring", "No licenseKey in the request")));
            log.LogInformation("Licence check for key '{Key}': refused", key);
            return Answer(200, new XElement(Svc + "CheckLicenseResponse", new XElement(Svc + "CheckLicenseResult",
                new XElement(Svc + "Success", "false"), new XElement(Svc + "Company", ""),
                new XElement(Svc + "ExpireDateRaw", ""), new XElement(Svc + "Error", $"Licensnøglen '{key}' er ikke gyldig"))));
        });
        return app;
    }

    private static IResult Answer(int status, XElement body) => Results.Content(
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
            new XElement(Soap + "Body", body)).ToString(),
        "text/xml; charset=utf-8", System.Text.Encoding.UTF8, status);
}
