/*
 * Moves a building-level cooling_frac into the VENTILATION zones. It returns null when there is no
 * BUILDING or no cooling_frac. Otherwise the legacy element is always removed before any zone is
 * inspected.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>Result of reinterpreting legacy building-level cooling after an add-only apply.</summary>
public sealed record LegacyCoolingMigration(
    double Fraction,
    int ZoneCount,
    LegacyCoolingOutcome Outcome);

/// <summary>Utility-spec §3.6 cooling-fraction migration.</summary>
public static class LegacyCoolingFractionMigration
{
    private const double Delta = 1e-6;

    public static LegacyCoolingMigration? Apply(XDocument doc)
    {
        var root = doc.Root?.Element("BUILDING");
        var legacy = root?.Element("cooling_frac");
        if (root is null || legacy is null) return null;

        // Unparsable text counts as a fraction of 0, which then leads to NoCooling.
        var fraction = double.TryParse(legacy.Value, NumberStyles.Float,
            CultureInfo.InvariantCulture, out var value) ? value : 0.0;
        legacy.Remove();

        var zones = doc.Root!.Elements("VENTILATION").ToList();
        // If any zone already carries either cooling element, no zone is changed.
        var zoned = zones.Any(z => z.Element("mech_cooling") is not null
            || z.Element("incl_in_cooling_frac") is not null);
        if (zoned) return new(fraction, zones.Count, LegacyCoolingOutcome.AlreadyZoned);

        var building = root.Element("mech_cooling")?.Value == ".T.";
        // Delta absorbs rounding: fractions up to 1e-6 count as zero.
        if (!building || fraction <= Delta)
            return new(fraction, zones.Count, LegacyCoolingOutcome.NoCooling);

        foreach (var zone in zones)
        {
            zone.SetElementValue("mech_cooling", ".T.");
            zone.SetElementValue("incl_in_cooling_frac", ".T.");
        }
        // For example, 1.0 gives Inherited and 0.4 gives CappedAtOne. The reported Fraction is
        // always the parsed value, unchanged.
        var outcome = fraction >= 1.0 - Delta
            ? LegacyCoolingOutcome.Inherited
            : LegacyCoolingOutcome.CappedAtOne;
        return new(fraction, zones.Count, outcome);
    }
}
