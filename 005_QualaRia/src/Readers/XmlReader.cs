/*
 * Loads XML text once and looks up numbers in it by table id, row id and child element name.
 * GetValue searches every table element at any depth, but only the direct row children of each,
 * matching ids case-insensitively.
 */
using System.Globalization;
using System.Xml.Linq;

namespace QualaRia.Readers
{
    public class XmlReader
    {
        private readonly XDocument _doc;

        public XmlReader(string xmlContent)
        {
            _doc = XDocument.Parse(xmlContent);
        }

        public static XmlReader FromFile(string filePath)
        {
            return new XmlReader(File.ReadAllText(filePath));
        }

        public double? GetValue(string tableId, string rowId, string column = "sum")
        {
            var tables = _doc.Descendants("table");
            foreach (var table in tables)
            {
                var tid = table.Attribute("id")?.Value;
                if (tid == null || !tid.Equals(tableId, StringComparison.OrdinalIgnoreCase))
                    continue;

                var rows = table.Elements("row");
                foreach (var row in rows)
                {
                    var rid = row.Attribute("id")?.Value;
                    if (rid == null || !rid.Equals(rowId, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var colElement = row.Element(column);
                    // Commas become points, so "12,5" reads as 12.5. An unparseable or absent
                    // element does not end the search, and later matching rows or tables are still
                    // tried.
                    if (colElement != null && double.TryParse(
                        colElement.Value.Replace(",", "."),
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out var val))
                    {
                        return val;
                    }
                }
            }
            return null;
        }
    }
}
