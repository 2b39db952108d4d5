using System.Xml.Linq;

namespace BeComponents.Services;

/// <summary>
/// Builds result HTML from XML whose root holds &lt;table&gt; elements with &lt;row&gt; children.
/// All text goes through Enc before insertion.
/// </summary>
public static class HtmlConverter
{
    /// <summary>
    /// Column order for monthly rows: twelve months then "sum". The first monthly row's values in
    /// these tags become the header cells, and every later row is read in the same order, so the
    /// order must stay aligned.
    /// </summary>
    private static readonly string[] MonthTags =
        { "jan", "feb", "mar", "apr", "maj", "jun", "jul", "aug", "sep", "okt", "nov", "dec", "sum" };

    /// <summary>
    /// Source culture for numbers in the XML. Val parses with it and only reformats when
    /// BeCulture.Culture uses a different decimal separator.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Da = System.Globalization.CultureInfo.GetCultureInfo("da-DK");

    private const string TableCssLight = """

<style>
  .be26-results { font-family: Arial, sans-serif; font-size: 12px; }
  .be26-results h2 { color: #333; margin: 24px 0 4px; font-size: 13px; font-weight: bold; }
  .be26-results table { border-collapse: collapse; margin-bottom: 16px; width: 100%; }
  .be26-results td, .be26-results th { border: 1px solid #999; padding: 3px 7px; text-align: right; white-space: nowrap; }
  .be26-results th { background-color: #e0edff; }
  .be26-results td:first-child, .be26-results th:first-child { text-align: left; min-width: 180px; }
  .be26-results .sum-col { background-color: #f5f5f5; font-weight: bold; }
</style>
""";

    private const string TableCssDark = """

<style>
  .be26-results { font-family: Arial, sans-serif; font-size: 12px; color: #ddd; }
  .be26-results h2 { color: #e0e0e0; margin: 24px 0 4px; font-size: 13px; font-weight: bold; }
  .be26-results table { border-collapse: collapse; margin-bottom: 16px; width: 100%; }
  .be26-results td, .be26-results th { border: 1px solid #555; padding: 3px 7px; text-align: right; white-space: nowrap; color: #ddd; }
  .be26-results th { background-color: #1e2f4a; }
  .be26-results td:first-child, .be26-results th:first-child { text-align: left; min-width: 180px; }
  .be26-results .sum-col { background-color: #000; color: #eee; font-weight: bold; }
</style>
""";

    /// <summary>Returns an MudBlazor-friendly HTML fragment with CSS and all &lt;result&gt; tables.</summary>
    public static string ToBodyMarkup(string xmlContent, bool showIds = false, bool english = false, bool isDark = false)
    {
        var sb = new System.Text.StringBuilder();
        // The CSS is scoped to .be26-results, so this wrapper div is needed for the styles to
        // apply.
        sb.Append(isDark ? TableCssDark : TableCssLight);
        sb.Append("\n<div class=\"be26-results\">");
        AppendTables(sb, xmlContent, showIds, english);
        sb.Append("\n</div>");
        return sb.ToString();
    }

    /// <summary>Wraps pre-parsed table HTML fragments in CSS + results div (used when tables.html is already available).</summary>
    public static string WrapBody(string innerHtml, bool isDark = false)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(isDark ? TableCssDark : TableCssLight);
        sb.Append("\n<div class=\"be26-results\">");
        sb.Append(innerHtml);
        sb.Append("\n</div>");
        return sb.ToString();
    }

    /// <summary>HTML-encodes text for safe insertion as plain text into a div.</summary>
    public static string Encode(string s) => Enc(s);

    /// <summary>Oversætter en etiket fra dansk til engelsk via ResultLabelTranslations.</summary>
    private static string Tr(string s, bool english) =>
        english && ResultLabelTranslations.DanishToEnglish.TryGetValue(s.Trim(), out var en) ? en : s;

    /// <summary>
    /// Generates a complete, self-contained HTML file from the be26 XML result string.
    /// When <paramref name="english"/> is true, the page title, header labels, table titles
    /// and row labels are shown in English and the page <c>lang</c> attribute is set to "en".
    /// Uses UTF-8 encoding so Danish characters (æ, ø, å) are displayed correctly
    /// independently of the local Windows codepage.
    /// </summary>
    public static byte[] ToFullHtmlBytes(string xmlContent, bool english = false)
    {
        var root = XDocument.Parse(xmlContent).Root!;
        bool isBe05 = root.Name.LocalName == "be05results";
        string version = root.Attribute("version")?.Value ?? "";
        string date    = root.Attribute("date")?.Value    ?? "";
        string company = root.Attribute("company")?.Value ?? "";
        string model   = root.Attribute("model")?.Value   ?? "";
        // Root name "be05results" picks the "Results" title. Any other root picks "Key Figures" /
        // "Nøgletal".
        string title = english
            ? $"Be26 {(isBe05 ? "Results" : "Key Figures")} – {model}"
            : $"Be26 {(isBe05 ? "Resultater" : "Nøgletal")} – {model}";

        var sb = new System.Text.StringBuilder();
        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine(english ? "<html lang=\"en\">" : "<html lang=\"da\">");
        sb.AppendLine("<head>");
        sb.AppendLine("  <meta charset=\"UTF-8\">");
        sb.AppendLine($"  <title>{Enc(title)}</title>");
        // The standalone file always uses the light styles, whatever theme the app is showing.
        sb.AppendLine(TableCssLight);
        sb.AppendLine("</head>");
        sb.AppendLine("<body>");
        sb.AppendLine("  <div class=\"be26-results\">");
        sb.AppendLine("    <div class=\"header\" style=\"margin-bottom:20px\">");
        sb.AppendLine($"      <strong>{Enc(title)}</strong><br>");
        sb.AppendLine(english
            ? $"      Version: {Enc(version)} | Date: {Enc(date)} | Company: {Enc(company)}"
            : $"      Version: {Enc(version)} | Dato: {Enc(date)} | Firma: {Enc(company)}");
        sb.AppendLine("    </div>");
        // AppendTables parses the XML again, so the document is parsed twice per call.
        AppendTables(sb, xmlContent, english: english);
        sb.AppendLine("  </div>");
        sb.AppendLine("</body>");
        sb.AppendLine("</html>");
        return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Renders <c>&lt;table&gt;</c>/<c>&lt;row&gt;</c> elements as HTML tables (no &lt;style&gt;
    /// block, no outer div). When <paramref name="showIds"/> is true, the XML id of each table
    /// and row is appended as a small <c>be-field-id</c> span after its title or label.
    /// When <paramref name="english"/> is true, table titles and row labels are translated
    /// via ResultLabelTranslations.
    /// </summary>
    private static void AppendTables(System.Text.StringBuilder sb, string xmlContent, bool showIds = false, bool english = false)
    {
        var root = XDocument.Parse(xmlContent).Root!;
        foreach (var table in root.Elements("table"))
        {
            string head = Tr(table.Attribute("head")?.Value ?? "", english);
            string tableId = table.Attribute("id")?.Value ?? "";
            var rows = table.Elements("row").ToList();
            // A table with no head attribute still renders its rows, just without an <h2>.
            if (head.Length > 0)
            {
                if (showIds && tableId.Length > 0)
                    sb.AppendLine($"\n  <h2>{Enc(head)} <span class=\"be-field-id\" style=\"display:inline;font-size:0.65em\">{Enc(tableId)}</span></h2>");
                else
                    sb.AppendLine($"\n  <h2>{Enc(head)}</h2>");
            }
            // A heading can appear with no table under it when the table has no rows.
            if (rows.Count == 0) continue;

            sb.AppendLine("  <table>");
            bool first = true;
            foreach (var row in rows)
            {
                string id    = Tr(row.Element("id")?.Value ?? "", english);
                bool hasJan  = row.Element("jan")     != null;
                bool hasVal  = row.Element("value")   != null;
                // A row is only treated as sum-only when it has neither jan nor value. Rows that
                // match none of the three shapes produce no output.
                bool hasSum  = !hasJan && !hasVal && row.Element("sum") != null;
                // Show the row's XML id inline after the label when showIds is set.
                string fieldId = row.Attribute("id")?.Value ?? "";
                string tipId = showIds && fieldId.Length > 0
                    ? " <span class=\"be-field-id\" style=\"display:inline;font-size:0.65em\">" + Enc(fieldId) + "</span>"
                    : "";

                if (hasJan)
                {
                    // The first monthly row in each table is treated as the header. Its month
                    // texts become <th> cells and its label and id are not shown. Value or sum
                    // rows before it do not clear the flag.
                    if (first)
                    {
                        sb.Append("    <tr><th></th>");
                        foreach (var m in MonthTags)
                        {
                            string v = row.Element(m)?.Value ?? "";
                            bool isSum = m == "sum";
                            sb.Append(isSum ? "<th class=\"sum-col\">" + Enc(v) + "</th>" : "<th>" + Enc(v) + "</th>");
                        }
                        sb.AppendLine("</tr>");
                        first = false;
                    }
                    else
                    {
                        sb.Append($"    <tr><td>{Enc(id)}{tipId}</td>");
                        foreach (var m in MonthTags)
                        {
                            // Only data cells go through Val. Header text is emitted unchanged.
                            string v = Val(row.Element(m)?.Value ?? "");
                            bool isSum = m == "sum";
                            sb.Append(isSum ? "<td class=\"sum-col\">" + Enc(v) + "</td>" : "<td>" + Enc(v) + "</td>");
                        }
                        sb.AppendLine("</tr>");
                    }
                }
                else if (hasVal)
                {
                    string v = Val(row.Element("value")?.Value ?? "");
                    sb.AppendLine($"    <tr><td>{Enc(id)}{tipId}</td><td class=\"sum-col\">{Enc(v)}</td></tr>");
                }
                else if (hasSum)
                {
                    string v = Val(row.Element("sum")?.Value ?? "");
                    sb.AppendLine($"    <tr><td>{Enc(id)}{tipId}</td><td class=\"sum-col\">{Enc(v)}</td></tr>");
                }
            }
            sb.AppendLine("  </table>");
        }
    }

    private static string Val(string s)
    {
        // Tal i XML'en er dansk formateret; skrives om til BeCulture.Culture med samme
        // antal decimaler, når decimaltegnet afviger fra det danske.
        var culture = Services.BeCulture.Culture;
        // When the separators match, the text is returned as is, including its thousands grouping.
        if (culture.NumberFormat.NumberDecimalSeparator == Da.NumberFormat.NumberDecimalSeparator)
            return s;

        string trimmed = s.Trim();
        // Empty or unparsable text is passed through unchanged.
        if (trimmed.Length == 0 || !double.TryParse(trimmed, System.Globalization.NumberStyles.Any, Da, out double n))
            return s;

        // Decimals are counted after the last comma. For example "1.234,50" gives 2 decimals and
        // becomes "1234.50" under an en-US style culture, so the thousands grouping is dropped.
        int dp = trimmed.LastIndexOf(',');
        int decimals = dp < 0 ? 0 : trimmed.Length - dp - 1;
        return n.ToString("F" + decimals, culture);
    }
    /// <summary>
    /// "&amp;" must be replaced first, or the entities added by the later replacements would be
    /// escaped again. Single quotes are not encoded, so output is only fit for text and
    /// double-quoted attributes.
    /// </summary>
    private static string Enc(string s) =>
        s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
}
