using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace QualaRia.ModelCompare;

/// <summary>
///     Opens a baseline workbook's <c>.xlsx</c> bytes, records input-cell edits, and emits an edited copy
///     at the end (<see cref="ToBytes" />).
///     <para>
///         Cell values are read STRAIGHT from each sheet's cell XML —
///         <c>&lt;c r="A5" t="str"&gt;&lt;v&gt;…&lt;/v&gt;</c>, with
///         <c>t="s"</c> indirecting into the shared-string table.
///     </para>
///     <para>
///         Writes REPLACE a cell's whole payload, dropping any saved formula,
///         and the emitted copy has full-recalc-on-load forced.
///     </para>
/// </summary>
public sealed class ExcelInputBook : IDisposable, IInputCellWriter, IInputCellProbe
{
    private static readonly System.Globalization.CultureInfo Inv =
        System.Globalization.CultureInfo.InvariantCulture;

    // ---- reading --------------------------------------------------------

    private readonly byte[] _original;
    private readonly SpreadsheetDocument _readDoc;
    private readonly WorkbookPart _wb;
    private string[]? _sharedStrings;
    private readonly Dictionary<string, Dictionary<string, string>> _sheetTextCache =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Dictionary<string, CellEdit>> _edits =
        new(StringComparer.OrdinalIgnoreCase);

    public ExcelInputBook(byte[] bytes)
    {
        _original = bytes;
        // The read-only stream over the caller's array keeps this reading view from altering the
        // baseline; the array itself is kept by reference, not copied.
        _readDoc = SpreadsheetDocument.Open(new MemoryStream(bytes, writable: false), false);
        _wb = _readDoc.WorkbookPart
              ?? throw new InvalidDataException("Workbook part is missing from the spreadsheet.");
    }

    /// <summary>Sheet-exists probe.</summary>
    public bool HasSheet(string name) => ResolveSheet(name) != null;

    /// <summary>
    /// Trimmed string content of an input cell, or
    /// null when the sheet or cell is missing. Reads the edits overlay over the
    /// sheet cache, so it reflects unsaved writes too.
    /// </summary>
    public string? ReadString(string sheet, string cell)
    {
        Sheet? s = ResolveSheet(sheet);
        if (s == null)
        {
            return null;
        }

        // Edits and the cache are keyed by the resolved display name, so lookups through a partial
        // name and through the exact name share the same entries.
        string name = s.Name?.Value ?? sheet;
        if (_edits.TryGetValue(name, out Dictionary<string, CellEdit>? edits) &&
            edits.TryGetValue(cell, out CellEdit edit))
        {
            if (edit.Kind == EditKind.Clear)
            {
                return null;
            }

            // A numeric edit is rendered invariantly, so 2.5 reads back as "2.5" even on a
            // comma-decimal machine.
            string text = edit.Kind == EditKind.Number
                ? edit.Number.ToString(Inv)
                : edit.Text;
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        Dictionary<string, string>? map = SheetText(name, s);
        return map != null && map.TryGetValue(cell, out string? t) && !string.IsNullOrWhiteSpace(t)
            ? t.Trim()
            : null;
    }

    /// <summary>
    /// Numeric content of an input cell, with a German-comma
    /// fold: null = missing / blank / non-numeric.
    /// Edits win, so freshly written values read back immediately.
    /// </summary>
    public double? ReadNumber(string sheet, string cell)
    {
        Sheet? s = ResolveSheet(sheet);
        if (s == null)
        {
            return null;
        }

        string name = s.Name?.Value ?? sheet;
        if (_edits.TryGetValue(name, out Dictionary<string, CellEdit>? edits) &&
            edits.TryGetValue(cell, out CellEdit edit))
        {
            return edit.Kind switch
            {
                EditKind.Number => edit.Number,
                EditKind.Clear => null,
                _ => ParseNumber(edit.Text)
            };
        }

        Dictionary<string, string>? map = SheetText(name, s);
        return map != null && map.TryGetValue(cell, out string? raw) ? ParseNumber(raw) : null;
    }

    /// <summary>
    /// Invariant-culture parse first, then the
    /// <c>,</c>→<c>.</c> fold for German-locale strings.
    /// </summary>
    private static double? ParseNumber(string? raw)
    {
        if (string.IsNullOrEmpty(raw))
        {
            return null;
        }

        // The invariant parse with NumberStyles.Any reads "1,234.5" as 1234.5 (comma as a group
        // separator). A string with a single comma and no dot skips it and goes to the fold,
        // turning "3,75" into 3.75.
        bool commaDecimal = raw.Count(c => c == ',') == 1 && !raw.Contains('.');
        if (!commaDecimal &&
            double.TryParse(raw, System.Globalization.NumberStyles.Any, Inv, out double value))
        {
            return value;
        }

        // A string mixing separators, such as "1.234,5", fails both parses and yields null.
        return double.TryParse(raw.Replace(",", "."), System.Globalization.NumberStyles.Any, Inv, out value)
            ? value
            : null;
    }

    // ---- writing --------------------------------------------------------

    /// <summary>Replace an input cell with a numeric value (drops any saved formula).</summary>
    public void WriteNumber(string sheet, string cell, double value)
    {
        string? name = ResolveSheet(sheet)?.Name?.Value;
        if (name != null)
        {
            Edits(name)[cell] = new CellEdit(EditKind.Number, value, string.Empty);
        }
    }

    /// <summary>Replace an input cell with a text value (drops any saved formula).</summary>
    public void WriteString(string sheet, string cell, string value)
    {
        string? name = ResolveSheet(sheet)?.Name?.Value;
        if (name != null)
        {
            Edits(name)[cell] = new CellEdit(EditKind.Text, 0d, value ?? string.Empty);
        }
    }

    /// <summary>
    /// Empty an input cell entirely (payload + saved formula gone). Emitted as an empty
    /// cell node so the loading engine sees a blank input.
    /// </summary>
    public void ClearCell(string sheet, string cell)
    {
        string? name = ResolveSheet(sheet)?.Name?.Value;
        if (name != null)
        {
            Edits(name)[cell] = new CellEdit(EditKind.Clear, 0d, string.Empty);
        }
    }

    /// <summary>
    /// Trimmed text content of an input cell — delegates to <see cref="ReadString" />;
    /// null rather than empty for a missing cell.
    /// </summary>
    public string? ReadText(string sheet, string cell)
    {
        return ReadString(sheet, cell);
    }

    /// <summary>
    /// True if a value is present on a sheet cell. An empty
    /// cell is NOT populated.
    /// </summary>
    public bool IsPopulated(string sheet, string cell)
    {
        Sheet? s = ResolveSheet(sheet);
        if (s == null)
        {
            return false;
        }

        Dictionary<string, string>? map = SheetText(s.Name?.Value ?? sheet, s);
        // This reads only the saved sheet text, ignoring the edits overlay, so a value written or
        // cleared in this session does not change the result.
        return map != null && map.TryGetValue(cell, out string? v) && !string.IsNullOrWhiteSpace(v);
    }

    private Dictionary<string, CellEdit> Edits(string sheetName)
    {
        if (!_edits.TryGetValue(sheetName, out Dictionary<string, CellEdit>? d))
        {
            _edits[sheetName] = d = new Dictionary<string, CellEdit>(StringComparer.OrdinalIgnoreCase);
        }

        return d;
    }

    /// <summary>
    /// Emit the workbook bytes: the original with the recorded edits applied on
    /// a fresh open. No edits → a copy of the original bytes verbatim.
    /// </summary>
    public byte[] ToBytes()
    {
        if (_edits.Count == 0)
        {
            // With nothing edited, the caller gets its own copy, so mutating the result cannot
            // affect this instance's baseline bytes.
            return (byte[])_original.Clone();
        }

        using MemoryStream ms = new();
        // The baseline is copied into a growable stream, because opening for edit needs a
        // writable, resizable stream and the original array must stay untouched for later calls.
        ms.Write(_original, 0, _original.Length);
        ms.Position = 0;
        using (SpreadsheetDocument doc = SpreadsheetDocument.Open(ms, true))
        {
            WorkbookPart wb = doc.WorkbookPart
                              ?? throw new InvalidDataException("Workbook part is missing from the spreadsheet.");

            // Full recalc on load, so stale cached values and the cells
            // depending on edited or cleared inputs are re-evaluated.
            CalculationProperties cal = wb.Workbook.CalculationProperties ??
                                        (wb.Workbook.CalculationProperties =
                                            new CalculationProperties { CalculationId = 0U });
            // The cached values in the copy are stale once inputs change; forcing a full recalc on
            // load makes the engine re-evaluate every cell, not just those it believes are dirty.
            cal.FullCalculationOnLoad = true;
            wb.Workbook.Save();

            // Drop the calc chain if the part is present.
            if (wb.CalculationChainPart != null)
            {
                // The calc chain lists formula cells, so it can disagree with the edited sheets
                // once a formula is overwritten; without it the engine rebuilds the chain during
                // the forced recalc.
                wb.DeletePart(wb.CalculationChainPart);
            }

            foreach ((string sheetName, Dictionary<string, CellEdit> cells) in _edits)
            {
                // Edits are keyed by the resolved display name, so an exact ordinal match finds
                // the sheet again here; a sheet that cannot be matched to a worksheet part is
                // skipped and its edits are silently lost.
                Sheet? sheet = wb.Workbook.Sheets?.Elements<Sheet>()
                    .FirstOrDefault(s => string.Equals(s.Name?.Value, sheetName, StringComparison.Ordinal));
                string? relId = sheet?.Id?.Value;
                if (relId == null ||
                    wb.GetPartById(relId) is not WorksheetPart partData)
                {
                    continue;
                }

                Worksheet ws = partData.Worksheet;
                // A worksheet without a sheet-data element gets an empty one appended, so new
                // cells have somewhere to go.
                SheetData sheetData = ws.GetFirstChild<SheetData>() ?? new SheetData();
                if (ws.GetFirstChild<SheetData>() == null)
                {
                    ws.AppendChild(sheetData);
                }

                foreach ((string cellRef, CellEdit edit) in cells)
                {
                    // A clear on a cell that does not exist creates nothing, because an absent
                    // cell already reads as blank.
                    if (edit.Kind == EditKind.Clear)
                    {
                        Cell? existing = FindCell(sheetData, cellRef);
                        existing?.RemoveAllChildren();
                        if (existing != null)
                        {
                            // Removing the type attribute with the children leaves an empty node,
                            // so no shared-string or inline-string type is left pointing at a
                            // missing payload.
                            existing.DataType = null;
                        }
                    }
                    else
                    {
                        ApplyEdit(GetOrCreateCell(sheetData, cellRef), edit);
                    }
                }
                ws.Save();
            }
        }
        // The array is taken only after the document is disposed, since disposal is what flushes
        // the package into the stream.
        return ms.ToArray();
    }

    private static void ApplyEdit(Cell cell, CellEdit edit)
    {
        // Clearing every child first keeps a stale formula or cached value from sitting beside the
        // new payload.
        cell.RemoveAllChildren(); // drop any formula + cached value + old payload
        if (edit.Kind == EditKind.Number)
        {
            cell.DataType = null;
            // Numbers are formatted with the invariant culture, so the XML always gets a dot
            // decimal whatever the host locale is.
            cell.AppendChild(new CellValue(edit.Number.ToString(Inv)));
        }
        else
        {
            // Text is written as an inline string, so the shared-string table never needs
            // changing; preserve-space keeps leading and trailing blanks.
            cell.DataType = CellValues.InlineString;
            cell.AppendChild(new InlineString(
                new Text(edit.Text) { Space = SpaceProcessingModeValues.Preserve }));
        }
    }

    private readonly record struct CellEdit(EditKind Kind, double Number, string Text);

    private enum EditKind
    {
        Number,
        Text,
        Clear
    }

    // ---- sheet resolution -----------------------------------------------

    private IEnumerable<Sheet> Sheets() =>
        _wb.Workbook.Sheets?.Elements<Sheet>() ?? Enumerable.Empty<Sheet>();

    /// <summary>
    /// Exact display name first, then the first sheet whose name contains the
    /// requested name (case-insensitive), e.g. "Inputs" → "1_Inputs".
    /// </summary>
    private Sheet? ResolveSheet(string name)
    {
        var sheets = Sheets().ToList();
        // Falling back to a containment match means a short name can hit a different sheet than
        // intended when several names contain it; the first such sheet in workbook order wins.
        return sheets.FirstOrDefault(s =>
                   string.Equals(s.Name?.Value, name, StringComparison.Ordinal)) ??
               sheets.FirstOrDefault(s =>
                   s.Name?.Value?.Contains(name, StringComparison.OrdinalIgnoreCase) == true);
    }

    // ---- raw cell-value extraction --------------------------------------

    /// <summary>
    /// One sheet's cell refs -> cell text, read straight from the
    /// sheet part and cached per sheet.
    /// </summary>
    private Dictionary<string, string>? SheetText(string key, Sheet sheet)
    {
        if (_sheetTextCache.TryGetValue(key, out Dictionary<string, string>? cached))
        {
            return cached;
        }

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string? relId = sheet.Id?.Value;
        if (relId != null &&
            _wb.GetPartById(relId) is WorksheetPart part)
        {
            using OpenXmlReader reader = OpenXmlReader.Create(part);
            while (reader.Read())
            {
                // The streaming reader avoids loading the whole worksheet DOM; only cell elements
                // are materialised one at a time.
                if (reader.ElementType != typeof(Cell))
                {
                    continue;
                }

                var cell = (Cell)reader.LoadCurrentElement()!;
                string? r = cell.CellReference?.Value;
                if (r == null)
                {
                    continue;
                }

                string? text = ResolveCellText(cell);
                if (text != null)
                {
                    // Cells with no resolvable text are left out of the map, so they read as
                    // missing rather than empty.
                    map[r] = text;
                }
            }
        }

        // The cache holds baseline text only; edits are layered on top at read time, so the cache
        // never needs invalidation.
        _sheetTextCache[key] = map;
        return map;
    }

    private string? ResolveCellText(Cell cell)
    {
        if (cell.DataType?.Value == CellValues.SharedString)
        {
            string? v = cell.CellValue?.InnerText;
            return v != null && int.TryParse(v, System.Globalization.NumberStyles.Integer, Inv, out int idx)
                ? SharedString(idx)
                : null;
        }

        if (cell.DataType?.Value == CellValues.InlineString)
        {
            return cell.InlineString?.Text?.Text;
        }

        // Booleans come back as "0" or "1" and numbers in the file's invariant form, which
        // ParseNumber reads directly.
        return cell.CellValue?.InnerText; // numeric / boolean / error value as-is
    }

    private string? SharedString(int index)
    {
        // The shared-string table is materialised once on first use; InnerText joins rich-text
        // runs into plain text.
        _sharedStrings ??= _wb.SharedStringTablePart == null
            ? []
            : _wb.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>()
                .Select(item => item.InnerText)
                .ToArray();
        // An out-of-range index gives null, so that cell is simply omitted.
        return index >= 0 && index < _sharedStrings.Length ? _sharedStrings[index] : null;
    }

    // ---- cell lookup / get-or-create ------------------------------------

    private static Cell? FindCell(SheetData sheetData, string cellRef)
    {
        (string colName, uint rowIndex) = SplitReference(cellRef);
        Row? row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex?.Value == rowIndex);
        return row?.Elements<Cell>()
            .FirstOrDefault(c => string.Equals(c.CellReference?.Value, cellRef, StringComparison.OrdinalIgnoreCase));
    }

    private static Cell GetOrCreateCell(SheetData sheetData, string cellRef)
    {
        (string colName, uint rowIndex) = SplitReference(cellRef);

        Row? row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex?.Value == rowIndex);
        if (row == null)
        {
            row = new Row { RowIndex = rowIndex };
            // Rows must stay in ascending row-index order, so a new row goes before the first row
            // with a larger index, or at the end when none is larger.
            Row? insertBefore = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex?.Value > rowIndex);
            if (insertBefore == null)
            {
                sheetData.AppendChild(row);
            }
            else
            {
                sheetData.InsertBefore(row, insertBefore);
            }
        }

        Cell? existing = row.Elements<Cell>()
            .FirstOrDefault(c => string.Equals(c.CellReference?.Value, cellRef, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            return existing;
        }

        var cell = new Cell { CellReference = cellRef };
        int colNum = ColumnNumber(colName);
        // Existing cells are assumed to carry a reference, since the lookup dereferences it.
        // Keeping cells in column order matters because an out-of-order row can be rejected on
        // load; for example, writing C5 into a row holding A5 and D5 places it before D5 (column 3
        // < 4).
        Cell? insertBeforeCell = row.Elements<Cell>().FirstOrDefault(c => ColumnNumber(SplitReference(c.CellReference!.Value!).Item1) > colNum);
        if (insertBeforeCell == null)
        {
            row.AppendChild(cell);
        }
        else
        {
            row.InsertBefore(cell, insertBeforeCell);
        }

        return cell;
    }

    private static (string Column, uint Row) SplitReference(string cellRef)
    {
        int i = 0;
        while (i < cellRef.Length && char.IsLetter(cellRef[i]))
        {
            i++;
        }

        string colName = cellRef[..i];
        // A reference with no digits yields row 0, which matches no real row, so FindCell returns
        // null.
        uint row = uint.TryParse(cellRef[i..], out uint r) ? r : 0;
        return (colName, row);
    }

    private static int ColumnNumber(string col)
    {
        int n = 0;
        string upper = col.ToUpperInvariant();
        for (int i = 0; i < upper.Length; i++)
        {
            char ch = upper[i];
            // Bijective base-26: "A" is 1, "Z" is 26, "AA" is 27 (1*26+1), "AB" is 28.
            n = (n * 26) + (ch - 'A' + 1);
        }

        return n;
    }

    public void Dispose() => _readDoc.Dispose();
}
