/*
 * Tests Be05Model against sample.bex and small inline documents. The areas covered are reading
 * parts through rid references, and adding and removing parts while the space-separated reference
 * lists are kept in step. It also covers shared shading instances, heating parts and the legacy
 * cooling migration on load. The save and version tests live in their own class because they set
 * the static EngineVersion. xUnit runs the tests of one class one after another, so keeping them
 * together stops those writes from overlapping.
 */
using System.Text;
using System.Xml.Linq;
using FenbeVan.Model;

namespace Model.Tests;

public class Be05ModelTests
{
    private static Be05Model Sample() => Be05Model.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "sample.bex"));

    /// <summary>
    /// Returns the text of a reference list, such as "#20 #42", from the first parent element under
    /// the root.
    /// </summary>
    private static string Refs(Be05Model m, string parent, string tag) => m.Document.Root!.Element(parent)!.Element(tag)!.Value;

    [Fact]
    public void A_file_opens_with_its_parts_read_through_the_references()
    {
        var m = Sample();
        Assert.Equal("Eksempelhus Ærø", m.Name);
        Assert.Equal(150, m.Building!.HeatedArea);
        Assert.Equal("Ydervæg mod syd", Assert.Single(m.OpaqueElements).Name);
        var w = Assert.Single(m.Windows);
        Assert.Equal(("Vindue sydøst", 2, 135.0), (w.Name, w.Count, w.OrientationDegrees));
        Assert.Null(w.Shading);
        Assert.Equal(0.3, Assert.Single(m.Ventilations).MechVentFlow);
        Assert.Equal(0.96, Assert.Single(m.Boilers).FullNgn);
        Assert.Empty(m.ColdBridges);
        Assert.Null(m.DhwSystem);
        Assert.Null(m.LegacyCoolingMigration);
    }

    [Fact]
    public void An_orientation_typed_with_a_decimal_comma_is_stored_as_those_degrees()
    {
        // The decimal comma is stored as a decimal point.
        Assert.Equal("22.5", TranspConstructWrapper.ToModelOrientation("22,5"));
    }

    [Fact]
    public async Task An_upload_stream_is_read_asynchronously_only()
    {
        var bytes = await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, "sample.bex"));
        // The stream throws on any synchronous read, so the load only passes if it reads
        // asynchronously.
        var m = await Be05Model.LoadFromStreamAsync(new AsyncOnlyStream(bytes));
        Assert.Equal("Eksempelhus Ærø", m.Name);
    }

    [Fact]
    public void Adding_and_removing_a_window_a_boiler_and_a_zone_keeps_the_references()
    {
        var m = Sample();
        var w = m.AddWindow();
        var b = m.AddBoiler();
        var zones = m.AddVentilations(2, false, true);
        // New rids are handed out in the order of adding: the window #42, the boiler #43 and the
        // two zones #44 and #45, each appended to its owner's list.
        Assert.Equal("#42", w.Element.Attribute("rid")!.Value);
        Assert.Equal("#20 #42", Refs(m, "BUILDING", "has_transp_const"));
        Assert.Equal("#41 #43", Refs(m, "HEATING_SYSTEMS", "has_boiler"));
        Assert.Equal("#30 #44 #45", Refs(m, "BUILDING", "has_ventilation"));
        Assert.Equal(".T.", zones[0].Element.Element("incl_in_cooling_frac")!.Value);
        // Every root element must carry a uid, with none repeated.
        var uids = m.Document.Root!.Elements().Select(e => e.Attribute("uid")?.Value).ToList();
        Assert.DoesNotContain(null, uids);
        Assert.Equal(uids.Count, uids.Distinct().Count());

        var rebuilt = Be05Model.FromDocument(m.Document);
        // FromDocument wraps the same XDocument rather than a copy, so edits through rebuilt show
        // up in m.
        Assert.Same(m.Document, rebuilt.Document);
        Assert.Equal(w.Uid, rebuilt.Windows[1].Uid);
        Assert.Equal(2, rebuilt.Boilers.Count);

        rebuilt.RemoveWindow(rebuilt.Windows[0]);
        rebuilt.RemoveBoiler(rebuilt.Boilers[0]);
        rebuilt.ClearVentilations(_ => true);
        Assert.Equal("#42", Refs(m, "BUILDING", "has_transp_const"));
        Assert.Equal("#43", Refs(m, "HEATING_SYSTEMS", "has_boiler"));
        // "$" is what an emptied reference list holds.
        Assert.Equal("$", Refs(m, "BUILDING", "has_ventilation"));
        Assert.Null(m.Document.Root!.Elements().FirstOrDefault(e => e.Attribute("rid")!.Value == "#20"));
    }

    [Fact]
    public void A_window_shares_the_shading_instance_and_loses_it_when_the_shading_goes()
    {
        var m = Sample();
        var s = m.AddShading();
        m.Windows[0].Element.SetElementValue("has_shading", s.Element.Attribute("rid")!.Value);
        var rebuilt = Be05Model.FromDocument(m.Document);
        Assert.Same(rebuilt.Shadings[0], rebuilt.Windows[0].Shading);

        rebuilt.RemoveShading(rebuilt.Shadings[0]);
        Assert.Equal("$", rebuilt.Windows[0].ShadingRid);
        Assert.Equal("$", Refs(m, "BUILDING", "has_shading"));
    }

    [Fact]
    public void Parts_are_created_with_their_containers_and_removed_with_what_they_own()
    {
        var m = Be05Model.FromDocument(XDocument.Parse("<BE26><BUILDING rid=\"#1\"/></BE26>"));
        var hd = m.EnsureHeatDistribution();
        // The second call returns the existing distribution instead of adding another.
        Assert.Same(hd, m.EnsureHeatDistribution());
        Assert.Equal((65.0, 45.0), (hd.InletTemp, hd.ReturnTemp));
        var pump = m.AddDistPump("pump_const_year");
        m.UpdatePumpType(pump, "pump_combi");
        Assert.Equal("pump_combi", Be05Model.FromDocument(m.Document).HeatDistribution!.Pumps.Single().PumpType);

        var tank = m.AddDhwTank();
        m.AddDhwTankPipe(tank);
        m.AddDhwPumpPipe(m.AddDhwTankPump(tank));
        // With no tank pump there is nothing to attach a pipe to, and null comes back.
        Assert.Null(m.AddDhwPumpPipe(null));
        var hp = m.AddHeatPump();
        Assert.NotNull(Be05Model.FromDocument(m.Document).HeatPumps.Single().Dhw);

        var count = m.Document.Root!.Elements().Count();
        m.RemoveDhwTank(tank);
        m.RemoveHeatPump(hp);
        // Removing the tank takes four elements (the tank, its pipe, its pump and that pump's
        // pipe), and removing the heat pump takes three more.
        Assert.Equal(count - 4 - 3, m.Document.Root!.Elements().Count());
        Assert.Equal("$", Refs(m, "DHW_SYSTEM", "has_dhw_tank"));
    }

    [Fact]
    public void A_legacy_cooling_fraction_marks_the_model_migrated_once()
    {
        var doc = XDocument.Parse("<BE26><BUILDING rid=\"#1\"><mech_cooling>.T.</mech_cooling><cooling_frac>1</cooling_frac>"
            + "<has_ventilation>#2</has_ventilation></BUILDING><VENTILATION rid=\"#2\"/></BE26>");
        var m = Be05Model.FromDocument(doc);
        // A cooling_frac of 1 gives Inherited, and the only zone takes over mech_cooling .T.
        Assert.Equal(LegacyCoolingOutcome.Inherited, m.LegacyCoolingMigration!.Outcome);
        Assert.Equal(".T.", m.Ventilations[0].Element.Element("mech_cooling")!.Value);
        // The first load removed cooling_frac, so loading the same document again migrates
        // nothing.
        Assert.Null(Be05Model.FromDocument(doc).LegacyCoolingMigration);
    }

    /// <summary>
    /// Allows only ReadAsync, so loading code that reads synchronously fails.
    /// </summary>
    private sealed class AsyncOnlyStream(byte[] bytes) : MemoryStream(bytes)
    {
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException("synchronous read");
        public override int Read(Span<byte> buffer) => throw new NotSupportedException("synchronous read");
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            var chunk = new byte[buffer.Length];
            // base.Read is MemoryStream's own read, not the throwing override; at the end of the
            // stream it returns 0, which ends the caller's loop.
            var n = base.Read(chunk, 0, chunk.Length);
            chunk.AsSpan(0, n).CopyTo(buffer.Span);
            return ValueTask.FromResult(n);
        }
    }
}

/// <summary>Save and version: these set the static EngineVersion, so they stay in one class.</summary>
public class Be05ModelSaveTests
{
    [Fact]
    public void Saving_writes_latin1_with_the_version_and_keeps_uids_and_danish_letters()
    {
        // The save stamps this value into the file as its version.
        Be05Model.EngineVersion = "26.1.0.0";
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bexml");
        File.WriteAllBytes(path, Encoding.Latin1.GetBytes(
            "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><BE26><BUILDING rid=\"#1\"><id>Æblegården</id></BUILDING><SHADING rid=\"#2\"/></BE26>"));
        var m = Be05Model.LoadFromFile(path);
        // The file carries no version attribute, so SourceVersion is null.
        Assert.Null(m.SourceVersion);
        var uids = m.Document.Root!.Elements().Select(e => e.Attribute("uid")!.Value).ToList();
        // Loading gives each of the two elements its own uid.
        Assert.Equal(2, uids.Distinct().Count());

        var bytes = m.ToXmlBytes();
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", Encoding.Latin1.GetString(bytes));
        File.WriteAllBytes(path, bytes);
        var again = Be05Model.LoadFromFile(path);
        File.Delete(path);
        Assert.Equal("Æblegården", again.Name);
        Assert.Equal(new Version(26, 1, 0, 0), again.SourceVersion);
        Assert.Equal(uids, again.Document.Root!.Elements().Select(e => e.Attribute("uid")!.Value));

        // a file from a newer program is told apart by its version
        again.Document.Root!.SetAttributeValue("version", "27.0.0.0");
        Assert.True(Be05Model.FromDocument(again.Document).SourceVersion > Version.Parse(Be05Model.EngineVersion));
    }
}
