/*
 * Builds an in-memory .xlsx workbook from sheet names and (cell, value) pairs for the compare
 * tests. Sheets get ids 1, 2, … in the order given. Within a row, cells keep the order the caller
 * lists them in.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Compare.Tests;

/// <summary>Writes a small .xlsx; a cell holds a number (double) or a text.</summary>
static class Book
{
    public static byte[] Write(params (string Sheet, (string Cell, object Value)[] Cells)[] sheets)
    {
        using var ms = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
        {
            var wb = doc.AddWorkbookPart();
            wb.Workbook = new Workbook(new Sheets());
            uint id = 1;
            foreach (var (name, cells) in sheets)
            {
                var data = new SheetData();
                // The row number is what remains after trimming the column letters, e.g. "C7"
                // gives 7. Rows are sorted ascending. Only uppercase letters are trimmed, so a
                // lowercase reference makes uint.Parse throw.
                foreach (var row in cells.GroupBy(c => uint.Parse(c.Cell.TrimStart("ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray()))).OrderBy(g => g.Key))
                    data.Append(new Row(row.Select(c => c.Value is double d
                        ? new Cell { CellReference = c.Cell, CellValue = new CellValue(d) }
                        : new Cell { CellReference = c.Cell, DataType = CellValues.InlineString, InlineString = new InlineString(new Text((string)c.Value)) }))
                    { RowIndex = row.Key });
                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new Worksheet(data);
                wb.Workbook.Sheets!.Append(new Sheet { Name = name, SheetId = id++, Id = wb.GetIdOfPart(ws) });
            }
        }
        // Taken after the document is disposed, because the package is written to the stream only
        // on close.
        return ms.ToArray();
    }
}
