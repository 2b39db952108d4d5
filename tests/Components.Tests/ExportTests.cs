/*
 * Tests the export paths. Result XML becomes HTML tables, a model becomes an HTML document through
 * the localizer, and a table of rows round-trips through both CSV and XLSX under Danish number
 * formatting.
 */
using System.Globalization;
using System.Text;
using BeComponents.Services;
using BeComponents.Services.TableTransfer;
using BeLocalize;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Model.Table;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Components.Tests;

public class ExportTests
{
    [Fact]
    public void Result_xml_renders_as_html_tables()
    {
        const string resXml = """
            <be05results version="26.0" model="Hus">
              <table head="Varmebehov" id="t1">
                <row><id/><jan>Jan</jan><sum>I alt</sum></row>
                <row id="r1"><id>Rum</id><jan>1,5</jan><sum>12,5</sum></row>
                <row id="r2"><id>Areal</id><value>150</value></row>
              </table>
            </be05results>
            """;

        var body = HtmlConverter.ToBodyMarkup(resXml);
        var file = Encoding.UTF8.GetString(HtmlConverter.ToFullHtmlBytes(resXml));

        Assert.Contains("<h2>Varmebehov</h2>", body);
        Assert.Contains("<tr><th></th><th>Jan</th>", body);
        Assert.Contains("<tr><td>Rum</td><td>1,5</td>", body);
        // A row with only a value element puts it in the sum column.
        Assert.Contains("<tr><td>Areal</td><td class=\"sum-col\">150</td></tr>", body);
        // The title takes the model attribute of the result root.
        Assert.Contains("<title>Be26 Resultater – Hus</title>", file);
    }

    [Fact]
    public void Model_renders_as_an_html_document()
    {
        var model = Be05Model.LoadFromFile("sample.bex");
        var loc = new ServiceCollection().AddBeLocalization().BuildServiceProvider()
            .GetRequiredService<IStringLocalizer<SharedResources>>();

        var html = ModelHtmlBuilder.Build(model, loc);

        Assert.Contains($"<h1>{model.Name}</h1>", html);
        Assert.Contains(loc["DOC_META_MODEL"].Value, html);
    }

    [Fact]
    public void Table_round_trips_through_csv_and_xlsx()
    {
        var da = CultureInfo.GetCultureInfo("da-DK");
        // The first name holds a semicolon and quotes to force CSV quoting. A length of 12.5 needs
        // a decimal comma under da-DK.
        var rows = new List<Row> { new() { Name = "Hjørne; \"A\"", Length = 12.5 }, new() { Name = "Sokkel", Length = 3 } };
        var cols = new List<TableColumn<Row>>
        {
            new() { Header = "Navn", Text = r => r.Name, Set = (r, v) => r.Name = v },
            new() { Header = "Længde", Kind = TableCellKind.Number, Number = r => r.Length,
                Set = (r, v) => r.Length = NumberText.TryParse(v, da, out var d) ? d : double.NaN },
        };
        // ResolveImport separates data rows from a column map. A null map entry means an unmatched
        // column, whose cells are skipped.
        List<Row> Import(List<string[]> parsed)
        {
            var (data, map) = GridSerializer.ResolveImport(parsed, cols);
            return data.Select(cells =>
            {
                var row = new Row();
                for (var c = 0; c < cells.Length; c++) map[c]?.Set!(row, cells[c]);
                return row;
            }).ToList();
        }

        var csv = GridSerializer.ToDelimited(rows, cols, ';', da);

        // The delimiter is detected from the CSV text rather than passed in, so detection is
        // tested too.
        Assert.Equal(rows, Import(GridSerializer.ParseDelimited(csv, GridSerializer.DetectDelimiter(csv))));
        Assert.Equal(rows, Import(GridSerializer.ParseXlsx(GridSerializer.ToXlsx(rows, cols, da))));
    }

    /// <summary>
    /// A record gives value equality, so lists of rows compare by contents.
    /// </summary>
    private sealed record Row
    {
        public string Name { get; set; } = "";
        public double Length { get; set; }
    }
}
