using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>
/// Solar gain calculations.
/// </summary>
public static class SolarGainsCalc
{
    private const double Fw = 0.86;
    private const double Delta = 1e-6;

    /// <summary>
    /// Solar gains for a single window in one month.
    /// </summary>
    public static double QsWindow(Window w, ClimateData climate, double rotation, int month)
    {
        double orientDeg = w.OrientationDegrees + rotation;

        // A U-value of about 0 uses the complement of the b-factor; otherwise the b-factor is clamped to 0–1
        double bEff = w.UValue < Delta ? 1.0 - w.BFactor : Math.Clamp(w.BFactor, 0.0, 1.0);

        double sunIns_ = climate.SunIns(month, orientDeg, w.Slope);
        double formFact_ = climate.FormFact(month, orientDeg, w.Slope);

        double shfac = ShadingCalc.GeometricShadingFactor(climate, w, orientDeg, month);

        // Watts-based product; the callers scale it by 0.001 to give kWh.
        return bEff * w.Count * w.Area * w.FrameFactor * Fw * w.SolarGainCoef *
               shfac * sunIns_ * formFact_;
    }

    /// <summary>
    /// Total window solar gains Qs for one month (kWh).
    /// Sums over all windows, applies per-window movable shading.
    /// </summary>
    public static double Qs(Be05Model model, ClimateData climate, int month)
    {
        double rotation = model.Building.Rotation;
        double sumQs = 0.0;

        foreach (var w in model.Windows)
        {
            double qsw = QsWindow(w, climate, rotation, month);
            double orientDeg = w.OrientationDegrees + rotation;
            // Movable shading is applied on top of the geometric factor and is not part of
            // QsWindow.
            double fs = ShadingCalc.ShadFacShading(climate, month, orientDeg, w.Slope);
            double shfac = ShadingCalc.MovableShadingFactor(w.ShadingFactor, fs, month);
            sumQs += qsw * shfac;
        }

        // The sum is converted from the per-window units to kWh.
        return 0.001 * sumQs;
    }

    /// <summary>
    /// Overtemp solar gains QsOvertemp (kWh) — windows flagged overtemp only.
    /// Applies movable shading.
    /// </summary>
    public static double QsOvertemp(Be05Model model, ClimateData climate, int month)
    {
        double rotation = model.Building.Rotation;
        double sumQs = 0.0;

        foreach (var w in model.Windows)
        {
            if (!w.Overtemp)
                continue;

            double qsw = QsWindow(w, climate, rotation, month);
            double orientDeg = w.OrientationDegrees + rotation;
            double fs = ShadingCalc.ShadFacShading(climate, month, orientDeg, w.Slope);
            double shfac = ShadingCalc.MovableShadingFactor(w.ShadingFactor, fs, month);
            sumQs += qsw * shfac;
        }

        return 0.001 * sumQs;
    }

    /// <summary>
    /// Overtemp solar gains QsOvertempGeometric (kWh) — windows flagged overtemp only.
    /// No movable shading applied.
    /// </summary>
    public static double QsOvertempGeometric(Be05Model model, ClimateData climate, int month)
    {
        double rotation = model.Building.Rotation;
        double sumQs = 0.0;

        foreach (var w in model.Windows)
        {
            if (!w.Overtemp)
                continue;

            // This matches QsOvertemp but has no movable shading, which gives the unshaded case.
            sumQs += QsWindow(w, climate, rotation, month);
        }

        return 0.001 * sumQs;
    }
}
