/*
 * Reads numeric values out of a spreadsheet opened read-only through the Open XML SDK. A lookup
 * first resolves the sheet by exact name or by case-insensitive containment. It then streams that
 * sheet's cells once into a cached address-to-text map, turning shared-string indexes into text
 * from a lazily loaded table. GetCellValue parses the cached text as a number, accepting a decimal
 * comma. Disposing the reader closes the underlying document.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Globalization;

namespace QualaRia.Readers
{
    public class ExcelReader : IDisposable
    {
        private readonly SpreadsheetDocument _doc;
        private readonly WorkbookPart _workbookPart;
        /// <summary>
        /// Built on the first shared-string cell and reused for every later lookup in any sheet.
        /// </summary>
        private string[]? _sharedStrings;
        /// <summary>
        /// Keyed by the resolved sheet name, so different requested names that land on the same
        /// sheet share one read.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _sheetCache
            = new(StringComparer.OrdinalIgnoreCase);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public ExcelReader(string filePath)
            : this(SpreadsheetDocument.Open(filePath, false))
        { }

        public ExcelReader(Stream stream)
            : this(SpreadsheetDocument.Open(stream, false))
        { }

        private ExcelReader(SpreadsheetDocument doc)
        {
            _doc = doc;
            // A package without a workbook part fails at construction instead of on every lookup.
            _workbookPart = doc.WorkbookPart
                ?? throw new InvalidDataException("Workbook part is missing from the spreadsheet.");
        }

        /// <summary>
        /// Reads a single cell value from a named sheet. Returns null when the
        /// cell is empty or not numeric.
        /// </summary>
        public double? GetCellValue(string sheetName, string cellAddress)
        {
            var cells = GetSheetCells(sheetName);
            if (cells == null)
                return null;

            if (!cells.TryGetValue(cellAddress, out var raw) || string.IsNullOrEmpty(raw))
                return null;

            // A single comma and no point is a decimal comma, so "3,75" skips the invariant parse,
            // which would read the comma as a thousands separator.
            bool commaDecimal = raw.Count(c => c == ',') == 1 && !raw.Contains('.');
            // Text with more than one comma, or with a point, goes through the invariant parse,
            // where NumberStyles.Any allows thousands separators: "1,234,567" reads as 1234567.
            if (!commaDecimal && double.TryParse(raw, NumberStyles.Any, Inv, out var v))
                return v;

            // Retry with commas turned into points for text written with a decimal comma.
            if (double.TryParse(raw.Replace(",", "."), NumberStyles.Any, Inv, out var v2))
                return v2;

            return null;
        }

        public IReadOnlyList<string> GetSheetNames()
        {
            return EnumerateSheets()
                .Select(s => s.Name?.Value ?? string.Empty)
                .ToList();
        }

        private IEnumerable<Sheet> EnumerateSheets()
        {
            return _workbookPart.Workbook.Sheets?.Elements<Sheet>()
                   ?? Enumerable.Empty<Sheet>();
        }

        private Sheet? ResolveSheet(string sheetName)
        {
            // Both tests return only the first match in workbook order.
            var sheets = EnumerateSheets().ToList();

            // Exact (ordinal) match first.
            var exact = sheets.FirstOrDefault(
                s => string.Equals(s.Name?.Value, sheetName, StringComparison.Ordinal));
            if (exact != null)
                return exact;

            // Case-insensitive containment (e.g. "LANTMANNAMÄTNING" ⊆ "Lantmannamätning").
            return sheets.FirstOrDefault(
                s => s.Name?.Value?.Contains(sheetName, StringComparison.OrdinalIgnoreCase) == true);
        }

        private Dictionary<string, string>? GetSheetCells(string sheetName)
        {
            var sheet = ResolveSheet(sheetName);
            if (sheet == null)
                return null;

            var resolvedName = sheet.Name?.Value ?? sheetName;
            if (_sheetCache.TryGetValue(resolvedName, out var cached))
                return cached;

            var cells = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // A sheet whose relationship is missing or does not point to a worksheet part is
            // cached as an empty map, so its cells read as null.
            var relId = sheet.Id?.Value;
            if (relId != null &&
                _workbookPart.GetPartById(relId) is WorksheetPart wsPart)
            {
                ReadSheetCells(wsPart, cells);
            }

            _sheetCache[resolvedName] = cells;
            return cells;
        }

        private void ReadSheetCells(WorksheetPart part, Dictionary<string, string> cells)
        {
            // The streaming reader visits elements one at a time instead of loading the whole
            // sheet tree.
            using var reader = DocumentFormat.OpenXml.OpenXmlReader.Create(part);
            while (reader.Read())
            {
                if (reader.ElementType != typeof(Cell)) continue;
                var cell = (Cell)reader.LoadCurrentElement()!;
                var reference = cell.CellReference?.Value;
                if (reference == null) continue;
                var text = ResolveCellText(cell);
                // Cells without resolvable text are left out, so lookups for them return null.
                if (text != null)
                    cells[reference] = text;
            }
        }

        private string? ResolveCellText(Cell cell)
        {
            if (cell.DataType?.Value == CellValues.SharedString)
            {
                var txt = cell.CellValue?.InnerText;
                if (txt != null && int.TryParse(txt, NumberStyles.Integer, Inv, out var idx))
                    return SharedString(idx);
                return null;
            }
            if (cell.DataType?.Value == CellValues.InlineString)
            {
                return cell.InlineString?.Text?.Text;
            }
            // Any other cell type yields its stored value text, which for a formula cell is its
            // last cached result.
            return cell.CellValue?.InnerText;
        }

        private string? SharedString(int index)
        {
            _sharedStrings ??= _workbookPart.SharedStringTablePart
                ?.SharedStringTable
                .Elements<SharedStringItem>()
                .Select(item => item.InnerText)
                .ToArray()
                ?? Array.Empty<string>();

            // An index outside the table gives null rather than throwing.
            return index >= 0 && index < _sharedStrings.Length
                ? _sharedStrings[index]
                : null;
        }

        public void Dispose() => _doc.Dispose();
    }
}
