/*
 * Tests that compare a model with an Excel input book, write a model into a book, and detect the
 * book's layout. Model parses a small document with one building and one ventilation zone, named
 * "Hele huset" with area 150 and qvm 0.3. Books come from Book.Write, so only the cells each test
 * lists exist.
 */
using System.Xml.Linq;
using FenbeVan.Model;
using QualaRia.ModelCompare;

namespace Compare.Tests;

public class ModelInputTests
{
    /// <summary>
    /// With no usage text, has_usage holds "$" and no USAGE element is added. Otherwise it points
    /// at #50, which the given text must define.
    /// </summary>
    private static Be05Model Model(string usage = "") => Be05Model.FromDocument(XDocument.Parse($"""
        <BE26>
          <BUILDING rid="#3"><id>Hus</id><has_ventilation>#30</has_ventilation><has_usage>{(usage == "" ? "$" : "#50")}</has_usage></BUILDING>
          <VENTILATION rid="#30"><id>Hele huset</id><area>150</area><qvm>0.3</qvm></VENTILATION>
          {usage}
        </BE26>
        """));

    [Fact]
    public void A_differing_cell_gives_a_diff_row_whose_apply_changes_the_model()
    {
        var model = Model();
        using var book = new ExcelInputBook(Book.Write(("Vent", [("B7", "Hele huset"), ("C7", 150.0), ("E7", 0.5)])));

        // Name and area match, and only qvm differs (0.3 against 0.5), so exactly one row is a
        // diff.
        var diff = Assert.Single(ModelInputComparer.Compare(model, book), r => r.IsDiff);
        Assert.Equal(("Ventilation", "qvm", "0.3", "0.5"), (diff.Group, diff.Field, diff.ModelValue, diff.ExcelValue));
        // ApplyToModel writes the book's value into the model, where it reads back as
        // MechVentFlow.
        diff.ApplyToModel!();
        Assert.Equal(0.5, model.Ventilations[0].MechVentFlow);
    }

    [Fact]
    public void A_text_cell_with_a_decimal_comma_matches_its_number_and_an_empty_text_cell_is_missing()
    {
        using var book = new ExcelInputBook(Book.Write(("Vent", [("C7", 150.0), ("E7", "0,3")])));

        var rows = ModelInputComparer.Compare(Model(), book).Where(r => r.Group == "Ventilation").ToList();
        // The text "0,3" with a decimal comma compares equal to the model's 0.3.
        Assert.Equal(DiffStatus.Match, Assert.Single(rows, r => r.Field == "qvm").Status);
        var name = Assert.Single(rows, r => r.ModelValue == "Hele huset");
        // B7 is not in the book, so the name row is Missing and offers no apply action.
        Assert.Equal(DiffStatus.Missing, name.Status);
        Assert.Null(name.ApplyToModel);
    }

    [Fact]
    public void Writing_a_model_fills_its_cells_and_clears_rows_left_from_another_building()
    {
        // Rows 7 and 8 hold leftovers. The model has one zone, so row 7 is overwritten and row 8
        // must end up blank.
        using var book = new ExcelInputBook(Book.Write(("Vent", [("B7", "Gammel"), ("B8", "Gammel 2"), ("E8", 9.0)])));

        ModelInputWriter.WriteModel(Model(), book, book);
        using var back = new ExcelInputBook(book.ToBytes());
        Assert.Equal("Hele huset", back.ReadString("Vent", "B7"));
        Assert.Equal(0.3, back.ReadNumber("Vent", "E7"));
        Assert.Null(back.ReadString("Vent", "B8"));
        Assert.Null(back.ReadString("Vent", "E8"));
    }

    [Fact]
    public void The_newer_layout_is_detected_only_when_Intern_C31_reads_m2()
    {
        using var newer = new ExcelInputBook(Book.Write(("Intern", [("C31", "m²")])));
        using var older = new ExcelInputBook(Book.Write(("Intern", [("C31", "kWh")])));
        // Detection reads only Intern!C31: "m²" means Ver2606, and anything else gives Ver2604.
        Assert.Equal(BeLayout.Ver2606, ModelFieldMap.Detect(newer));
        Assert.Equal(BeLayout.Ver2604, ModelFieldMap.Detect(older));
    }

    [Fact]
    public void In_the_older_layout_a_usage_zone_without_lighting_has_blank_lighting_cells()
    {
        var model = Model("""<USAGE rid="#50"><has_usage_load>#51</has_usage_load></USAGE><USAGE_LOAD rid="#51"><id>Bolig</id><area>150</area></USAGE_LOAD>""");
        using var book = new ExcelInputBook(Book.Write(("Intern", [("B6", "Bolig"), ("D6", 150.0)])));

        var light = ModelInputComparer.Compare(model, book).Where(r => r.Group == "Belysning").ToList();
        // Ten lighting rows, all matching: blank lighting cells agree with a zone that has no
        // lighting.
        Assert.Equal(10, light.Count);
        Assert.All(light, r => Assert.Equal(DiffStatus.Match, r.Status));
    }
}
