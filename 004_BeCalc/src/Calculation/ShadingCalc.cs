/*
 * Gives the factors (usually 0 to 1) by which shading cuts the solar radiation reaching a tilted
 * surface in a given month. Each factor comes from climate tables that Interp reads by orientation
 * and slope. The horizon, overhang, side-fin and reveal factors blend neighbouring tables linearly
 * by the size of the obstruction and fade to zero past the last table. GeometricShadingFactor
 * multiplies these factors for a window. MovableShadingFactor mixes a movable-shading table value
 * with a window's own coefficient, which can depend on the month.
 */
using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>
/// Shading factor calculations.
/// Interp() defaults to ydist=45; the overhang tables use ydist=15.
/// </summary>
public static class ShadingCalc
{
    /// <summary>
    /// Threshold below which a slope or obstruction size counts as zero, so the lookup or factor
    /// returns its unshaded value.
    /// </summary>
    private const double Delta = 1e-6;

    /// <summary>
    /// Bilinear interpolation on the shading tables.
    /// Orientation is mirrored so only 5 columns cover 0°–180°.
    /// Row index = floor(90/ydist)*5; data depth = row at slope=0.
    /// </summary>
    public static double Interp(double[,] table, int month, double orientationDegrees, double slope, double ydist = 45)
    {
        // Each slope band has five rows, one per 45° orientation step. Row `depth` is the
        // horizontal row: ydist 45 gives row 10, and ydist 15 gives row 30.
        int depth = (int)(90.0 / ydist) * 5;
        // Clamping keeps v inside 0…90/ydist, so jj never points past the last slope band.
        slope = Math.Clamp(slope, 0.0, 90.0);

        // Horizontal surface — direct lookup
        if (slope < Delta)
            return table[depth, month];

        // Mirror orientation to 0–180° (West = East reflected)
        double o = orientationDegrees % 360.0;
        // The C# remainder keeps the sign of the dividend, so -30 stays -30 and needs +360, which
        // gives 330.
        if (o < 0) o += 360;
        // Folds the west half onto the east half: 330 becomes 30 and 270 becomes 90. A table only
        // has to cover 0–180°.
        if (o > 180) o = 360 - o;

        // Orientation bracket
        double w = o / 45.0;
        // w is in units of 45°. For o = 160, w = 3.556, so ii = 3 and the weight toward the next
        // orientation is x = 0.556.
        double x0 = Math.Floor(w);
        double x  = w - x0;
        double x1 = 1.0 - x;
        int ii = (int)x0;

        // Slope bracket
        double v = (90.0 - slope) / ydist;
        // Vertical (slope 90) gives v = 0, which is the first band. For ydist 45 and slope 30, v =
        // 1.333, so the band start is 1 (jj = 5) and y = 0.333 toward the flatter band.
        double y0 = Math.Floor(v);
        double y  = v - y0;
        double y1 = 1.0 - y;
        int jj = (int)y0 * 5;

        int g1 = jj + ii;
        // At o = 180 (ii = 4) there is no next orientation in the band, so both corners use the
        // same row. x is 0 there anyway.
        int g2 = ii < 4 ? g1 + 1 : g1;
        int g3 = g1 + 5;
        int g4 = ii < 4 ? g3 + 1 : g3;

        // Any corner past the horizontal row is pinned to it. With jj = 5 and ii = 3, g3 = 13 and
        // g4 = 14 both become 10.
        if (g1 > depth) g1 = depth;
        if (g2 > depth) g2 = depth;
        if (g3 > depth) g3 = depth;
        if (g4 > depth) g4 = depth;

        // Bilinear blend. y1 weights the steeper band and x1 weights the lower orientation, so the
        // four weights sum to 1.
        return y1 * (x1 * table[g1, month] + x * table[g2, month])
             + y  * (x1 * table[g3, month] + x * table[g4, month]);
    }

    // ── Neutral (opaque) shading ──────────────────────────────────────────────

    /// <summary>Horizon shading factor.</summary>
    public static double ShadFacHoriz(ClimateData climate, int month, double orientDeg, double slope, double horiz)
    {
        // Horizon angle is piecewise linear over the breakpoints 0, 10, 20, 30, 45 and 60. It is 1
        // at 0° and 0 at 90°. Beyond 90 it gives 0.
        if (horiz <= Delta) return 1.0;
        // Example: a horizon of 5 takes half of 1.0 and half of the 10° table value.
        if (horiz <= 10)  return LerpBracket(0,  10, 1.0,                                             Interp(climate.HorizShad10, month, orientDeg, slope), horiz);
        // Example: a horizon of 15 gives t = 0.5, the average of the 10° and 20° lookups.
        if (horiz <= 20)  return LerpBracket(10, 20, Interp(climate.HorizShad10, month, orientDeg, slope), Interp(climate.HorizShad20, month, orientDeg, slope), horiz);
        if (horiz <= 30)  return LerpBracket(20, 30, Interp(climate.HorizShad20, month, orientDeg, slope), Interp(climate.HorizShad30, month, orientDeg, slope), horiz);
        if (horiz <= 45)  return LerpBracket(30, 45, Interp(climate.HorizShad30, month, orientDeg, slope), Interp(climate.HorizShad45, month, orientDeg, slope), horiz);
        if (horiz <= 60)  return LerpBracket(45, 60, Interp(climate.HorizShad45, month, orientDeg, slope), Interp(climate.HorizShad60, month, orientDeg, slope), horiz);
        if (horiz <= 90)  return LerpBracket(60, 90, Interp(climate.HorizShad60, month, orientDeg, slope), 0.0,                                           horiz);
        return 0.0;
    }

    /// <summary>Overhang shading factor.</summary>
    public static double ShadFacOverhang(ClimateData climate, int month, double orientDeg, double slope, double ovh)
    {
        // Overhang tables use ydist 15, so they have 30 slope rows above the horizontal row.
        if (ovh <= Delta) return 1.0;
        // The overhang angle at which the factor reaches zero. It depends on the surface tilt:
        // slope 90 gives 90.
        double maxOvh = 180.0 - slope;
        if (ovh <= 45)
        {
            double t = ovh / 45.0;
            return (1 - t) + t * Interp(climate.Overhang45, month, orientDeg, slope, 15);
        }
        // Between 45 and 63 the overhang blends the two table values over an 18° span.
        if (ovh <= 63)
        {
            double t = (ovh - 45) / 18.0;
            return (1 - t) * Interp(climate.Overhang45, month, orientDeg, slope, 15) + t * Interp(climate.Overhang63, month, orientDeg, slope, 15);
        }
        // Example: with slope 90, an overhang of 76.5 gives t = 0.5, which is half the 63° table
        // value.
        if (ovh <= maxOvh)
        {
            double t = (ovh - 63) / (maxOvh - 63);
            return (1 - t) * Interp(climate.Overhang63, month, orientDeg, slope, 15);
        }
        return 0.0;
    }

    /// <summary>Left side fin — dispatches north/south based on orientation.</summary>
    public static double ShadFacLeft(ClimateData climate, int month, double orientDeg, double slope, double fin)
    {
        // Normalises only to pick a branch. The sub-methods get the raw angle because Interp
        // normalises it itself.
        double o = orientDeg % 360.0;
        if (o < 0) o += 360;
        // Orientations in [0, 180) use the north tables, and the rest use the south tables.
        return o < 180 ? ShadFacNorth(climate, month, orientDeg, slope, fin)
                       : ShadFacSouth(climate, month, orientDeg, slope, fin);
    }

    /// <summary>Right side fin — dispatches south/north (opposite of left).</summary>
    public static double ShadFacRight(ClimateData climate, int month, double orientDeg, double slope, double fin)
    {
        double o = orientDeg % 360.0;
        if (o < 0) o += 360;
        // Orientations in (0, 180] use the south tables, the opposite of the left fin. At exactly
        // 0 both fins use north, and at 180 both use south.
        return (o > 0 && o <= 180) ? ShadFacSouth(climate, month, orientDeg, slope, fin)
                                   : ShadFacNorth(climate, month, orientDeg, slope, fin);
    }

    /// <summary>Side-fin shading, south-facing variant.</summary>
    public static double ShadFacSouth(ClimateData climate, int month, double orientDeg, double slope, double fin)
    {
        if (fin <= Delta) return 1.0;
        // Bands are 30° wide. Example: a fin of 45 gives n = 1 and w = 0.5, the average of the 30°
        // and 60° lookups.
        int n = (int)Math.Floor(fin / 30);
        double w = (fin - 30.0 * n) / 30.0;
        double nr = 1 - w;
        // From 90° up, the 90° value fades linearly to zero at 180°. A fin of 135 gives 0.5 times
        // the 90° value.
        return n switch
        {
            0 => nr + w * Interp(climate.SidefinSouth30, month, orientDeg, slope),
            1 => nr * Interp(climate.SidefinSouth30, month, orientDeg, slope) + w * Interp(climate.SidefinSouth60, month, orientDeg, slope),
            2 => nr * Interp(climate.SidefinSouth60, month, orientDeg, slope) + w * Interp(climate.SidefinSouth90, month, orientDeg, slope),
            _ => Math.Clamp(1 - (fin - 90) / 90, 0.0, 1.0) * Interp(climate.SidefinSouth90, month, orientDeg, slope)
        };
    }

    /// <summary>Side-fin shading, north-facing variant.</summary>
    public static double ShadFacNorth(ClimateData climate, int month, double orientDeg, double slope, double fin)
    {
        if (fin <= Delta) return 1.0;
        // Same banding as the south variant, but with the north fin tables.
        int n = (int)Math.Floor(fin / 30);
        double w = (fin - 30.0 * n) / 30.0;
        double nr = 1 - w;
        return n switch
        {
            0 => nr + w * Interp(climate.SidefinNorth30, month, orientDeg, slope),
            1 => nr * Interp(climate.SidefinNorth30, month, orientDeg, slope) + w * Interp(climate.SidefinNorth60, month, orientDeg, slope),
            2 => nr * Interp(climate.SidefinNorth60, month, orientDeg, slope) + w * Interp(climate.SidefinNorth90, month, orientDeg, slope),
            _ => Math.Clamp(1 - (fin - 90) / 90, 0.0, 1.0) * Interp(climate.SidefinNorth90, month, orientDeg, slope)
        };
    }

    /// <summary>Reveal/opening shading.</summary>
    public static double ShadFacOpen(ClimateData climate, int month, double orientDeg, double slope, double opn)
    {
        if (opn <= Delta) return 1.0;
        // Reveal depth uses 10-unit bands over the 10, 20 and 30 tables. Past 30 it fades to zero
        // at 100: a depth of 65 gives 0.5 times the 30 lookup.
        int n = (int)Math.Floor(opn / 10);
        double w = (opn - 10.0 * n) / 10.0;
        double nr = 1 - w;
        return n switch
        {
            0 => nr + w * Interp(climate.Depth10, month, orientDeg, slope),
            1 => nr * Interp(climate.Depth10, month, orientDeg, slope) + w * Interp(climate.Depth20, month, orientDeg, slope),
            2 => nr * Interp(climate.Depth20, month, orientDeg, slope) + w * Interp(climate.Depth30, month, orientDeg, slope),
            _ => Math.Clamp(1 - (opn - 30) / 70, 0.0, 1.0) * Interp(climate.Depth30, month, orientDeg, slope)
        };
    }

    // ── Movable shading ───────────────────────────────────────────────────────

    /// <summary>
    /// Solar shading table lookup.
    /// Returns table value for the given window orientation and slope.
    /// </summary>
    public static double ShadFacShading(ClimateData climate, int month, double orientDeg, double slope)
        => Interp(climate.SolarShad, month, orientDeg, slope);

    // ── Combined geometric factor ─────────────────────────────────────────────

    /// <summary>
    /// Combined geometric shading factor for a window.
    /// Product of all neutral (opaque) shading factors. Movable shading is separate.
    /// </summary>
    public static double GeometricShadingFactor(ClimateData climate, Window w, double orientDeg, int month)
    {
        var sh = w.Shading;
        // A window with no shading data is unshaded. Otherwise every factor returns 1 when its
        // input is at or below Delta, so an absent element leaves the product unchanged.
        if (sh == null) return 1.0;

        return ShadFacHoriz(climate, month, orientDeg, w.Slope, sh.Horizon)
             * ShadFacOverhang(climate, month, orientDeg, w.Slope, sh.Overhang)
             * ShadFacLeft(climate, month, orientDeg, w.Slope, sh.SidefinLeft)
             * ShadFacRight(climate, month, orientDeg, w.Slope, sh.SidefinRight)
             * ShadFacOpen(climate, month, orientDeg, w.Slope, sh.Opening);
    }

    /// <summary>
    /// Movable shading factor.
    /// fc ≥ 0: applied in every month.
    /// fc &lt; 0: applied only in months 3–8, at half weight in months 3 and 8;
    ///   fc below -0.9999 gives no shading.
    /// </summary>
    public static double MovableShadingFactor(double fc, double shfac, int month)
    {
        // Example: fc = 0.3 and shfac = 0.4 give 1 − 0.7 × 0.6 = 0.58. At fc = 1 the table value
        // has no effect.
        if (fc < 0)
        {
            if (month < 3 || month > 8 || fc < -0.9999)
                return 1.0;
            // In months 3 and 8 only half the reduction applies. fc = −0.3 with shfac 0.4 gives 1
            // − 0.5 × 0.42 = 0.79.
            if (month == 3 || month == 8)
                return 1.0 - 0.5 * (1.0 - Math.Abs(fc)) * (1.0 - shfac);
            return 1.0 - (1.0 - Math.Abs(fc)) * (1.0 - shfac);
        }
        return 1.0 - (1.0 - Math.Abs(fc)) * (1.0 - shfac);
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    private static double LerpBracket(double a0, double a1, double v0, double v1, double x)
    {
        // t is the weight on v0 and falls from 1 at a0 to 0 at a1.
        double t = (a1 - x) / (a1 - a0);
        return t * v0 + (1 - t) * v1;
    }

    /// <summary>
    /// Maps compass points to 0–7 in 45° steps. An unlisted value gives 4.
    /// </summary>
    private static int GetOrientIndex(Orientation orient) => orient switch
    {
        Orientation.North     => 0,
        Orientation.NorthEast => 1,
        Orientation.East      => 2,
        Orientation.SouthEast => 3,
        Orientation.South     => 4,
        Orientation.SouthWest => 5,
        Orientation.West      => 6,
        Orientation.NorthWest => 7,
        _                     => 4
    };

    /// <summary>
    /// Compass point to clockwise degrees from north. An unlisted value gives 0.
    /// </summary>
    private static double OrientationDegrees(Orientation o) => o switch
    {
        Orientation.North     => 0,
        Orientation.NorthEast => 45,
        Orientation.East      => 90,
        Orientation.SouthEast => 135,
        Orientation.South     => 180,
        Orientation.SouthWest => 225,
        Orientation.West      => 270,
        Orientation.NorthWest => 315,
        _                     => 0
    };
}
