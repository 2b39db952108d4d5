/*
 * Tests result comparison against a reference workbook, plus loading the mapping that ties result
 * XML rows to workbook cells. Reference books come from Book.Write. Results are small inline XML
 * strings using a decimal comma.
 */
using QualaRia;
using QualaRia.Mapping;

namespace Compare.Tests;

public class ResultCompareTests
{
    [Fact]
    public void Results_are_rated_per_mapped_cell_in_the_csv_and_the_html_report()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var xlsx = Path.Combine(dir, "reference.xlsx");
        File.WriteAllBytes(xlsx, Book.Write(("RESULTAT", [("Q81", 100.0), ("Q82", 50.0)])));
        // The heat sum 100,1 is 0.1% above its reference of 100. The electricity sum 60 is 20%
        // above its reference of 50.
        var res = """<res><table id="energydemand"><row id="energydemand_heat"><sum>100,1</sum></row><row id="energydemand_electricity"><sum>60</sum></row></table></res>""";

        // As the compare page does: read the mapped cells once, then compare a result against them.
        var (cells, warning) = ComparisonService.ReadAllMappedCellsWithDiagnostics(xlsx);
        // No warning is expected even though only two of the mapped cells exist in the book.
        Assert.Null(warning);
        var csv = ComparisonService.CompareXmlToCachedExcel(cells, res).Split(Environment.NewLine);
        Assert.StartsWith("Status;TableCode;", csv[0]);
        Assert.StartsWith("Stellar;energydemand;energydemand_heat;", csv[1]);
        Assert.StartsWith("Fail;energydemand;energydemand_electricity;", csv[2]);
        // A mapped table absent from the result gives a Missing line.
        Assert.StartsWith("Missing;totalenergyfactors;", csv[3]);

        File.WriteAllText(Path.Combine(dir, "res.xml"), res);
        // The same comparison from file paths with format "html" marks each rated row with a class
        // of the same name.
        var html = ComparisonService.FullCompare(xlsx, Path.Combine(dir, "res.xml"), format: "html");
        Assert.Contains("<tr class='stellar'>", html);
        Assert.Contains("<tr class='fail'>", html);
    }

    [Fact]
    public void A_reference_cell_written_as_text_reads_a_single_comma_as_the_decimal_mark()
    {
        using var book = new MemoryStream(Book.Write(("RESULTAT", [("Q81", "100,1"), ("Q82", "1,234.5")])));
        var (cells, _) = ComparisonService.ReadAllMappedCellsWithDiagnostics(book);
        // "100,1" has one comma and no point, so the comma is the decimal mark. In "1,234.5" the
        // comma groups thousands.
        Assert.Equal((100.1, 1234.5), (cells["RESULTAT!Q81"], cells["RESULTAT!Q82"]));
    }

    [Fact]
    public void A_mapping_line_with_too_few_fields_is_skipped_and_defaults_fill_the_rest()
    {
        // Lines are pipe-separated and trimmed, and may end in \n or \r\n. The "#" line is
        // skipped, and "bad|line|only" has only three fields, so it is dropped.
        var m = MappingLoader.LoadMappingFromString("# header\nt1|r1|RESULTAT|Q1\nbad|line|only\r\nt2 | r2 | S | B2 | Tekst | key");
        Assert.Equal(["t1", "t2"], m.Select(e => e.XmlTableCode));
        // A line with four fields gets an empty Description and Source "res".
        Assert.Equal(("", "res"), (m[0].Description, m[0].Source));
        Assert.Equal(("B2", "Tekst", "key"), (m[1].ExcelCell, m[1].Description, m[1].Source));
    }
}
