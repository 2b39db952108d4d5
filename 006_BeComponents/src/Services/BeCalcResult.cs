using System.Xml.Linq;

namespace BeComponents.Services;

/// <summary>
/// Outcome of one calculation run: the engine's result and key XML plus the key figures read from
/// them, or the diagnostic/error that stopped the run.
/// </summary>
public sealed class BeCalcResult
{
    public bool Success { get; init; }
    public string? DiagnosticCode { get; init; }
    public string? ErrorMessage { get; init; }
    public string? ResXml { get; init; }
    public string? KeyXml { get; init; }
    public double QhAnnualMWh { get; init; }
    public double QhPerM2 { get; init; }
    public double QDhwAnnualMWh { get; init; }
    public double HeatedArea { get; init; }

    /// <summary>
    /// The engine reports a blocking input fault in the shape BeCalc's <c>ModelDiagnostics.BuildDiagnosticsXml</c>
    /// writes: <c>&lt;diagnostics&gt;&lt;error code="E001"&gt;message&lt;/error&gt;&lt;/diagnostics&gt;</c> under the
    /// result root. Returns false for a result without one, or for text that is not XML.
    /// </summary>
    public static bool TryReadDiagnostic(string? resXml, out string? code, out string? message)
    {
        code = null;
        message = null;
        if (string.IsNullOrWhiteSpace(resXml)) return false;
        XElement? diagnostic;
        try { diagnostic = XDocument.Parse(resXml).Root?.Element("diagnostics")?.Element("error"); }
        catch (System.Xml.XmlException) { return false; }
        if (diagnostic is null) return false;
        code = diagnostic.Attribute("code")?.Value ?? "";
        message = diagnostic.Value.Trim();
        return true;
    }
}
