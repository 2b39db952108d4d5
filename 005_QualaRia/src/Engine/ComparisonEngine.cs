/*
 * Matches each mapping entry's XML figure against its Excel figure, grades the gap, and renders
 * the graded results as CSV or HTML text. Both Compare overloads walk the mapping in order. Each
 * gets the XML value from the reader registered under the entry's source. The Excel value comes
 * either from an open workbook or from a dictionary of cached formula results. Results come back
 * in mapping order, and the static report builders take that list without changing it.
 */
using QualaRia.Models;
using QualaRia.Readers;
using System.Text;

namespace QualaRia.Engine
{
    public class ComparisonEngine
    {
        /// <summary>
        /// Supplied once at construction and only read afterwards; every Compare call yields
        /// exactly one result per entry.
        /// </summary>
        private readonly List<ComparisonEntry> _mapping;

        public ComparisonEngine(List<ComparisonEntry> mapping)
        {
            _mapping = mapping;
        }

        public List<ComparisonResult> Compare(
            Dictionary<string, XmlReader> xmlReaders,
            ExcelReader excel)
        {
            var results = new List<ComparisonResult>();

            foreach (var entry in _mapping)
            {
                double? xmlValue = null;

                // An entry whose source has no registered reader keeps a null XML value and ends
                // up Missing rather than throwing.
                if (xmlReaders.TryGetValue(entry.Source, out var xr))
                    xmlValue = xr.GetValue(entry.XmlTableCode, entry.XmlRowCode, entry.XmlColumn);

                // Null here covers an unknown sheet, an absent or empty cell, and text that does
                // not parse as a number.
                double? excelVal = excel.GetCellValue(entry.ExcelSheet, entry.ExcelCell);

                var r = new ComparisonResult
                {
                    Entry = entry,
                    XmlValue = xmlValue,
                    ExcelValue = excelVal,
                };

                if (xmlValue == null || excelVal == null)
                    r.Status = "Missing";
                else
                {
                    // The graded number is the absolute value difference while that difference is
                    // under 0.006 or no percentage exists, and the absolute percentage otherwise.
                    // For example, a difference of 0.004 grades as 0.004 and is Stellar, while a
                    // difference of 2 with a percentage of -0.8 grades as 0.8 and is Close.
                    double pct = Math.Abs(r.ValueDifference ?? 0);
                    if (Math.Abs(r.ValueDifference ?? 0) >= 0.006 && r.PercentDifference.HasValue)
                        pct = Math.Abs(r.PercentDifference!.Value);
                    // Bands are checked in order, so the first upper bound the number falls below
                    // wins; 1.5 or more is Fail.
                    r.Status = pct switch
                    {
                        < 0.2 => "Stellar",
                        < 0.5 => "Perfect",
                        < 1.0 => "Close",
                        < 1.5 => "Attention",
                        _ => "Fail",
                    };
                }

                results.Add(r);
            }

            return results;
        }

        /// <summary>Percent column shows 0 when the absolute difference is below the rounding threshold.</summary>
        private static double? DisplayPercent(ComparisonResult r) =>
            Math.Abs(r.ValueDifference ?? 0) < 0.006 ? 0 : r.PercentDifference;

        /// <summary>
        /// Compares XML values against pre-computed cached Excel formula results.
        /// </summary>
        public List<ComparisonResult> Compare(
            Dictionary<string, XmlReader> xmlReaders,
            Dictionary<string, double> cachedExcelValues)
        {
            var results = new List<ComparisonResult>();

            foreach (var entry in _mapping)
            {
                double? xmlValue = null;
                if (xmlReaders.TryGetValue(entry.Source, out var xr))
                    xmlValue = xr.GetValue(entry.XmlTableCode, entry.XmlRowCode, entry.XmlColumn);

                // Keys take the form Sheet!Cell, for example Data!B4, and are looked up directly,
                // so the workbook reader's sheet-name matching does not apply here.
                string key = $"{entry.ExcelSheet}!{entry.ExcelCell}";
                double? excelVal = cachedExcelValues.TryGetValue(key, out var cv) ? cv : null;

                var r = new ComparisonResult
                {
                    Entry = entry,
                    XmlValue = xmlValue,
                    ExcelValue = excelVal,
                };

                if (xmlValue == null || excelVal == null)
                    r.Status = "Missing";
                else
                {
                    // Same grading as the workbook overload, so both sources give identical
                    // statuses for identical values.
                    double pct = Math.Abs(r.ValueDifference ?? 0);
                    if (Math.Abs(r.ValueDifference ?? 0) >= 0.006 && r.PercentDifference.HasValue)
                        pct = Math.Abs(r.PercentDifference!.Value);
                    r.Status = pct switch
                    {
                        < 0.2 => "Stellar",
                        < 0.5 => "Perfect",
                        < 1.0 => "Close",
                        < 1.5 => "Attention",
                        _ => "Fail",
                    };
                }

                results.Add(r);
            }

            return results;
        }

        public static string GenerateCsv(List<ComparisonResult> results)
        {
            var sb = new StringBuilder();
            // Fields are separated by semicolons, and sheet and cell get separate columns, unlike
            // the HTML report.
            sb.AppendLine("Status;TableCode;RowCode;Source;ExcelSheet;ExcelCell;Description;XmlValue;ExcelValue;Diff;%Diff");
            foreach (var r in results)
            {
                sb.AppendLine(
                    $"{r.Status};{r.Entry.XmlTableCode};{r.Entry.XmlRowCode};{r.Entry.Source};" +
                    $"{r.Entry.ExcelSheet};{r.Entry.ExcelCell};{r.Entry.Description};" +
                    $"{r.XmlValue:F2};{r.ExcelValue:F2};{r.ValueDifference:F2};{DisplayPercent(r):F2}%");
            }
            return sb.ToString();
        }

        public static string GenerateHtml(List<ComparisonResult> results)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<html><head><style>" +
                "table{border-collapse:collapse;width:100%}" +
                "th,td{border:1px solid #ddd;padding:8px}" +
                "tr:nth-child(even){background-color:#f2f2f2}" +
                "th{padding-top:12px;padding-bottom:12px;text-align:left;background-color:#4CAF50;color:white}" +
                ".fail{color:red;font-weight:bold}" +
                ".attention{color:orange}" +
                ".close{color:#1976d2}" +
                ".perfect{color:green}" +
                ".stellar{color:green;font-weight:bold}" +
                ".missing{color:grey}" +
                "</style></head><body>");
            sb.AppendLine("<h2>Comparison Report</h2>");
            sb.AppendLine("<table><tr><th>Status</th><th>Table CODE</th><th>Row CODE</th><th>Source</th><th>Excel Cell</th><th>Description</th><th>XML Value</th><th>Excel Value</th><th>Diff</th><th>% Diff</th></tr>");

            foreach (var r in results)
            {
                // Lowercasing the status picks the matching style rule, for example Attention
                // becomes the orange attention class.
                string cssClass = r.Status.ToLower();
                sb.AppendLine($"<tr class='{cssClass}'>");
                sb.AppendLine($"<td>{r.Status}</td>");
                sb.AppendLine($"<td>{r.Entry.XmlTableCode}</td>");
                sb.AppendLine($"<td>{r.Entry.XmlRowCode}</td>");
                sb.AppendLine($"<td>{r.Entry.Source}</td>");
                sb.AppendLine($"<td>{r.Entry.ExcelSheet}!{r.Entry.ExcelCell}</td>");
                sb.AppendLine($"<td>{r.Entry.Description}</td>");
                sb.AppendLine($"<td>{r.XmlValue:F2}</td>");
                sb.AppendLine($"<td>{r.ExcelValue:F2}</td>");
                sb.AppendLine($"<td>{r.ValueDifference:F2}</td>");
                // DisplayPercent turns tiny gaps into 0.00%, even when the underlying percentage
                // is large.
                sb.AppendLine($"<td>{DisplayPercent(r):F2}%</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table></body></html>");
            return sb.ToString();
        }
    }
}
