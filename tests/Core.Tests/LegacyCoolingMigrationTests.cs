/*
 * Runs LegacyCoolingFractionMigration.Apply on small documents that hold a building with legacy
 * mech_cooling and cooling_frac values and any number of ventilation zones. It checks the outcome,
 * the zone count and the zone flags. It also checks that cooling_frac is removed, so a second run
 * returns null.
 */
using System.Xml.Linq;
using FenbeVan.Model;

namespace Core.Tests;

public class LegacyCoolingMigrationTests
{
    /// <summary>
    /// Each zone string becomes one VENTILATION element's content; an empty string gives an empty
    /// zone.
    /// </summary>
    private static XDocument Doc(string building, params string[] zones) =>
        XDocument.Parse($"<be05><BUILDING rid=\"#1\">{building}</BUILDING>{string.Concat(zones.Select(z => $"<VENTILATION>{z}</VENTILATION>"))}</be05>");

    [Fact]
    public void Apply_flags_every_zone_and_tells_a_partial_fraction_from_a_whole_one()
    {
        var doc = Doc("<mech_cooling>.T.</mech_cooling><cooling_frac>0.4</cooling_frac>", "", "");
        var r = LegacyCoolingFractionMigration.Apply(doc);
        // 0.4 is below one, so the outcome is CappedAtOne.
        Assert.Equal(LegacyCoolingOutcome.CappedAtOne, r!.Outcome);
        Assert.Equal(2, r.ZoneCount);
        Assert.All(doc.Root!.Elements("VENTILATION"), z => Assert.Equal(".T.", z.Element("mech_cooling")!.Value));
        Assert.Null(doc.Root!.Element("BUILDING")!.Element("cooling_frac"));
        // the legacy element is gone, so a second run has nothing to do
        Assert.Null(LegacyCoolingFractionMigration.Apply(doc));

        var whole = Doc("<mech_cooling>.T.</mech_cooling><cooling_frac>0.9999995</cooling_frac>", "");
        // 0.9999995 is close enough to one to count as whole, giving Inherited.
        Assert.Equal(LegacyCoolingOutcome.Inherited, LegacyCoolingFractionMigration.Apply(whole)!.Outcome);
    }

    [Fact]
    public void Apply_leaves_zoned_and_uncooled_models_alone()
    {
        var zoned = Doc("<mech_cooling>.T.</mech_cooling><cooling_frac>1</cooling_frac>", "<mech_cooling>.F.</mech_cooling>", "");
        Assert.Equal(LegacyCoolingOutcome.AlreadyZoned, LegacyCoolingFractionMigration.Apply(zoned)!.Outcome);
        // A zone with its own mech_cooling makes the outcome AlreadyZoned, and the empty zone is
        // not given one.
        Assert.Null(zoned.Root!.Elements("VENTILATION").Last().Element("mech_cooling"));

        var none = Doc("<mech_cooling>.F.</mech_cooling><cooling_frac>1</cooling_frac>", "");
        // With mech_cooling .F. the result is still non-null, with outcome NoCooling.
        Assert.Equal(LegacyCoolingOutcome.NoCooling, LegacyCoolingFractionMigration.Apply(none)!.Outcome);
    }
}
