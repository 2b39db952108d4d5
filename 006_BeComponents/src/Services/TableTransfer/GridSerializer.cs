using System.Globalization;
using System.IO;
using System.Text;

using FenbeVan.Model.Table;

using ClosedXML.Excel;

namespace BeComponents.Services.TableTransfer;

/// <summary>
/// Tabel → CSV/TSV- og Excel-tekst samt retur-parsing. Læser en kolonnes
/// <see cref="TableColumn{T}.Text"/>/<see cref="TableColumn{T}.Number"/>-kontrakt i
/// <see cref="TableColumn{T}"/>. Ren logik uden UI/JS.
/// </summary>
public static class GridSerializer
{
    // ── Eksport: tabel → tekst ─────────────────────────────────────────────

    /// <summary>CSV (<paramref name="sep"/> = <c>,</c>) eller TSV (<c>\t</c>). Celletekst skrives
    /// med <paramref name="culture"/>.</summary>
    public static string ToDelimited<T>(
        IEnumerable<T> rows, IReadOnlyList<TableColumn<T>> cols, char sep, CultureInfo culture)
    {
        // Header line first, then one line per row. Every line ends in '\n', not CRLF, and
        // ParseDelimited reads this back.
        var sb = new StringBuilder();
        AppendLine(sb, cols.Select(c => c.Header), sep);
        foreach (var row in rows)
            AppendLine(sb, cols.Select(c => c.ToText(row, culture)), sep);
        return sb.ToString();
    }

    /// <summary>Excel (.xlsx): overskrift-række i fed; tal som rigtige tal, ren tekst som tekst.
    /// Øvrige kolonner skrives som tekst.</summary>
    public static byte[] ToXlsx<T>(
        IEnumerable<T> rows, IReadOnlyList<TableColumn<T>> cols, CultureInfo culture,
        string sheetName = "Data")
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add(Sanitize(sheetName));

        for (var c = 0; c < cols.Count; c++)
            ws.Cell(1, c + 1).Value = cols[c].Header;

        var r = 2;
        foreach (var row in rows)
        {
            for (var c = 0; c < cols.Count; c++)
                WriteCell(ws.Cell(r, c + 1), cols[c], row, culture);
            r++;
        }

        ws.Row(1).Style.Font.Bold = true;
        ws.Columns().AdjustToContents();

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Text cells that NumberText.TryParse accepts in the culture are stored as numbers, so they
    /// stay calculable in Excel. Other kinds are written as plain text.
    /// </summary>
    private static void WriteCell<T>(IXLCell cell, TableColumn<T> col, T row, CultureInfo culture)
    {
        switch (col.Kind)
        {
            case TableCellKind.Number:
                var n = col.Number?.Invoke(row);
                if (n is { } d)
                {
                    cell.Value = d; // Excel-tal => rigtigt tal (forbliver regnbart)
                    return;
                }

                // A null Number leaves the cell empty. Text is not consulted.
                break;
            case TableCellKind.Text:
                var s = col.Text?.Invoke(row) ?? "";
                if (TryParseNumber(s, culture, out var dv))
                    cell.Value = dv;
                else
                    cell.Value = s;
                return;
            default:
                cell.Value = col.Text?.Invoke(row) ?? ""; // øvrige kolonnetyper => tekst
                break;
        }
    }

    /// <summary>Tal i tekst på Excel-udskrift — <see cref="FenbeVan.NumberText.TryParse"/> med
    /// <paramref name="culture"/>, bevaret som xlsx-tal.</summary>
    private static bool TryParseNumber(string? s, CultureInfo culture, out double value)
        => FenbeVan.NumberText.TryParse(s, culture, out value);

    // ── Import-parsning (ren; ingen UI/JS) ─────────────────────────────────

    /// <summary>Parser CSV/TSV (<paramref name="sep"/>) med citering (<c>"…"</c>, dobbelt <c>""</c> = <c>"</c>).
    /// Tomme linjer udelades.</summary>
    public static List<string[]> ParseDelimited(string text, char sep)
    {
        var rows = new List<string[]>();
        var field = new StringBuilder();
        var current = new List<string>();

        void EndField()
        {
            current.Add(field.ToString());
            field.Clear();
        }

        // A row made of one empty field, i.e. a blank line, is dropped. A line of only separators
        // is kept as empty fields.
        void EndRow()
        {
            EndField();
            if (current.Count > 1 || current[0].Length > 0)
                rows.Add(current.ToArray());
            current = new List<string>();
        }

        var inQuotes = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (inQuotes)
            {
                // Inside quotes, separators and newlines are literal and "" gives one quote. A
                // closing quote does not end the field, so a"b"c reads as abc.
                if (ch == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    field.Append(ch);
                }

                continue;
            }

            if (ch == '"')
                inQuotes = true;
            else if (ch == sep)
                EndField();
            else if (ch == '\r')
            {
            }
            else if (ch == '\n')
                EndRow();
            else
                field.Append(ch);
        }

        // Flushes a last line that has no trailing newline. An unclosed quote keeps its text as
        // the final field.
        if (field.Length > 0 || current.Count > 0)
            EndRow();
        return rows;
    }

    /// <summary>Parser første ark i en .xlsx til rå celle-tekst pr. række (til <see cref="ResolveImport{T}"/>).</summary>
    public static List<string[]> ParseXlsx(byte[] data)
    {
        using var ms = new MemoryStream(data);
        using var wb = new XLWorkbook(ms);
        var ws = wb.Worksheets.FirstOrDefault();
        var rows = new List<string[]>();
        if (ws is null)
            return rows;

        // Only the used range is read. Leading blank rows and columns are skipped, and blank cells
        // inside it give empty strings. A sheet with no used cells gives no rows.
        var range = ws.RangeUsed();
        if (range is null)
            return rows;

        foreach (var row in range.Rows())
            rows.Add(row.Cells().Select(c => c.GetString()).ToArray());
        return rows;
    }

    /// <summary>
    /// Matcher parsede celler mod kolonnerne: matcher mindst halvdelen af kolonnernes
    /// <see cref="TableColumn{T}.Header"/> i første række, bruges den som overskrift, de øvrige rækker
    /// bliver data, og kolonnerne sættes i overskriftens rækkefølge (null for ukendte overskrifter);
    /// ellers bruges alle rækker som data med <paramref name="cols"/> i eksport-rækkefølge.
    /// </summary>
    public static (List<string[]> DataRows, TableColumn<T>?[] Cols) ResolveImport<T>(
        List<string[]> parsed, IReadOnlyList<TableColumn<T>> cols)
    {
        if (parsed.Count == 0)
            return (new List<string[]>(), Array.Empty<TableColumn<T>?>());

        var first = parsed[0];
        var matched = first.Count(cell => cols.FirstOrDefault(c =>
                string.Equals(c.Header.Trim(), cell.Trim(), StringComparison.OrdinalIgnoreCase))
            is not null);

        // With 5 columns, 3 matching header cells (6 >= 5) make row one the header, but 2 matches
        // (4 < 5) do not. matched > 0 stops zero columns from counting as a header. A repeated
        // header cell counts once per occurrence.
        if (matched > 0 && matched * 2 >= cols.Count)
        {
            // A header cell that matches no column gives null at that position. Duplicate headers
            // map to the same column.
            var chosen = first
                .Select(cell => cols.FirstOrDefault(c =>
                    string.Equals(c.Header.Trim(), cell.Trim(), StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            return (parsed.Skip(1).ToList(), chosen);
        }

        // Positional mapping. Parsed positions past cols.Count stay null, and the width follows
        // the first row only.
        var defaults = new TableColumn<T>?[first.Length];
        for (var i = 0; i < first.Length && i < cols.Count; i++)
            defaults[i] = cols[i];
        return (parsed, defaults);
    }

    /// <summary>Semikolon eller komma, ud fra hvilket tegn der forekommer flest gange i første
    /// linje — semikolon ved lighed.</summary>
    public static char DetectDelimiter(string text)
    {
        var firstLine = text.IndexOf('\n');
        var head = firstLine >= 0 ? text[..firstLine] : text;
        // "a;b,c,d" has 1 semicolon against 2 commas, so ',' is returned. A tab is never returned,
        // so TSV must be chosen by the caller.
        return head.Count(c => c == ';') >= head.Count(c => c == ',') ? ';' : ',';
    }

    // ── intern hjælp ───────────────────────────────────────────────────────

    private static void AppendLine(StringBuilder sb, IEnumerable<string> values, char sep)
    {
        var first = true;
        foreach (var v in values)
        {
            if (!first)
                sb.Append(sep);
            first = false;
            sb.Append(Quote(v, sep));
        }

        sb.Append('\n');
    }

    /// <summary>
    /// Null is written as empty. Quoting is added only when the value holds sep, a quote, CR or LF.
    /// </summary>
    private static string Quote(string? value, char sep)
    {
        value ??= "";
        if (value.IndexOf(sep) < 0 && value.IndexOf('"') < 0 && value.IndexOf('\n') < 0
            && value.IndexOf('\r') < 0)
            return value;
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Removes the characters Excel forbids in sheet names and cuts to Excel's 31-character limit.
    /// If nothing is left, "Data" is used.
    /// </summary>
    private static string Sanitize(string name)
    {
        var bad = new string(name.Where(c => !@"\/?*[]:".Contains(c)).ToArray());
        if (bad.Length == 0)
            bad = "Data";
        return bad.Length > 31 ? bad[..31] : bad;
    }
}
