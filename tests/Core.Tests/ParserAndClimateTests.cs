/*
 * These tests parse a sample file, read as Latin-1 from the test output folder, and check its
 * model fields, the window orientation defaults, the transmission loss and the overtemperature
 * hours. They also check how climate data loads from a zip. Each climate test writes a temporary
 * zip with one CSV entry, loads it, then deletes the file, so later steps work only with what was
 * already read.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using BeCalc.Calculation;
using BeCalc.Climate;
using BeCalc.Model;
using DataHub;

namespace Core.Tests;

public class ParserAndClimateTests
{
    private static BeCalc.Model.Be05Model Sample() =>
        Be05ModelParser.Parse(Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "sample.bex"))));

    [Fact]
    public void The_parser_reads_the_sample_through_its_references()
    {
        var m = Sample();
        Assert.Equal(("Eksempelhus Ærø", 150.0), (m.Building.Name, m.Building.HeatedArea));
        Assert.Equal("dry_2013", m.ClimateFileName);
        var wall = Assert.Single(m.OpaqueConstructions);
        Assert.Equal((120.0, 0.15), (wall.Area, wall.UValue));
        var w = Assert.Single(m.Windows);
        Assert.Equal((2, 135.0), (w.Count, w.OrientationDegrees));
        Assert.Equal(0.3, Assert.Single(m.Ventilations).MechVentFlow);
        var boiler = Assert.Single(m.Boilers);
        Assert.Equal(("gas", 0.96), (boiler.FuelType, boiler.FullNgn));
    }

    [Fact]
    public void A_window_without_orientation_faces_south_and_a_Swedish_east_letter_reads_as_east()
    {
        // With no orient element the window gets 180, and the letters "SÖ" give 135.
        Assert.Equal(180, Window.FromXElement(new XElement("WINDOW"), []).OrientationDegrees);
        Assert.Equal(135, Window.FromXElement(new XElement("WINDOW", new XElement("orient", "SÖ")), []).OrientationDegrees);
    }

    [Fact]
    public void Transmission_loss_of_the_sample_uses_the_design_temperatures()
    {
        // (20 - -12) K × (wall 120 × 0.15 + windows 2 × 1.5 × 0.8)
        Assert.Equal(32 * (18 + 2.4), HeatLossCalc.TransLoss(Sample()), 6);
    }

    [Fact]
    public void Summer_comfort_writes_the_yearly_hours_above_25_with_the_monthly_ones()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("DRY_2014-2023.csv").Open()))
            w.Write("header\n" + string.Concat(Enumerable.Repeat("0;0;0;0;30;0;0\n", 8760)));
        var climate = ClimateData.From(ClimateFiles.FromZip(path));
        File.Delete(path);
        var model = Sample();
        model.HeatedRoom = new HeatedRoom { Area = 20, HeatCapacity = 100, VentBasic = 0.3 };
        var results = new BeCalc.Results.MonthlyResults();

        OvertemperatureCalc.Compute(model, climate, results);

        Assert.True(results.SummerH25.Sum() > 8000);
        // The yearly figure must equal the sum of the monthly values.
        Assert.Equal(results.SummerH25.Sum(), results.TempAbove25);
    }

    [Fact]
    public void A_climate_zip_is_read_by_entry_name_and_a_missing_one_is_refused()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("set/CLIM_OUTDOORTEMP.csv").Open()))
            w.Write("label;jan;feb\nt;-1.5;0.5\n");
        var climate = ClimateFiles.FromZip(path);
        File.Delete(path);
        // The CSV gives only two months, so a month without data reads as 0.
        Assert.Equal([-1.5, 0.5, 0], climate.LoadOutdoorTemp()[..3]);
        // The zip has no ground-temperature entry, so every value reads as 0.
        Assert.All(climate.LoadGroundTemp(), v => Assert.Equal(0, v));

        Assert.Throws<ClimateFileException>(() => ClimateFiles.FromZip(path));
    }
}
