/*
 * Estimates monthly photovoltaic yield by summing, over all panels, area, solar irradiation on the
 * panel plane, combined horizon and side-fin shading, peak power and system efficiency. Each
 * panel's azimuth is read either as numeric degrees or as a Danish or English compass abbreviation
 * and is then shifted by the building rotation.
 */
using System;
using System.Globalization;
using System.Linq;
using BeCalc.Enums;
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class PvCalc
{
    // Monthly PV yield per panel: Area * SunIns * shading * PeakPower * SystemEfficiency

    public static double QPv(Be05Model model, ClimateData climate, int month)
    {
        if (model.PvPanels.Count == 0) return 0;

        double q = 0;
        double N = model.Building.Rotation;
        foreach (var pv in model.PvPanels)
        {
            // The rotation is added without wrapping, so the azimuth passed on may fall outside
            // 0..360.
            double A_rot = ParseOrientationDegrees(pv.Orient) + N;
            double iIns = climate.SunIns(month, A_rot, pv.Slope);
            // Shading from horizon and left/right side fins
            double fs = ShadingCalc.ShadFacHoriz(climate, month, A_rot, pv.Slope, pv.Horizon)
                * ShadingCalc.ShadFacLeft(climate, month, A_rot, pv.Slope, pv.SidefinLeft)
                * ShadingCalc.ShadFacRight(climate, month, A_rot, pv.Slope, pv.SidefinRight);
            q += pv.Area * iIns * fs * pv.PeakPower * pv.SystemEfficiency;
        }
        return q;
    }

    /// <summary>
    /// Matching is case-insensitive and ignores surrounding spaces. Unknown text, including an
    /// empty string, maps to South.
    /// </summary>
    internal static Orientation ParseOrientation(string s) => s.ToLowerInvariant().Trim() switch
    {
        "nord" or "n" => Orientation.North,
        "nø" or "ne" => Orientation.NorthEast,
        "e" or "ø" => Orientation.East,
        "sø" or "se" => Orientation.SouthEast,
        "syd" or "s" => Orientation.South,
        "sv" or "sw" => Orientation.SouthWest,
        "vest" or "v" or "w" => Orientation.West,
        "nv" or "nw" => Orientation.NorthWest,
        "horiz" or "h" => Orientation.Horizontal,
        _ => Orientation.South
    };

    internal static double ParseOrientationDegrees(string? s)
    {
        s = (s ?? "").Trim();
        // Numeric input is tried first and wrapped into 0..360. Example: "-90" gives (-90 + 360) %
        // 360 = 270, and "450" gives 90.
        if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double deg))
            return (deg % 360 + 360) % 360;
        return ClimateData.OrientationDegrees(ParseOrientation(s));
    }
}
