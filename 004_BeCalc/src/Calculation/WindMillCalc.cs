/*
 * Estimates monthly wind-turbine output by spreading the month's mean wind speed into a Weibull
 * distribution over whole speeds 0 to 20 m/s. Each speed is scaled by a hub-height factor and
 * mapped through a linear power curve. The curve's power, weighted by probability, is accumulated
 * over 24 hours per day, and all turbines are summed.
 */
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>モジュール24： 風力発電設備</summary>
public static class WindMillCalc
{
    private const double WeibullK = 1.8;

    /// <summary>zngvMonateyGWind_Culc: wind power for one month.</summary>
    public static double QWind(Be05Model model, ClimateData climate, int month)
    {
        if (model.WindMills.Count == 0) return 0.0;

        double sum = 0.0;
        foreach (var wm in model.WindMills)
        {
            // Eqn for hub height scaling
            double tempWind = Math.Log((wm.Height - 0.67 * wm.RotorDiameter) / wm.RoughnessLength)
                / Math.Log(1000.0);
            double lambda = climate.WindSpeedAt(month);
            double days = climate.DaysIn(month);

            // Weibull distribution over wind speeds (m/s) truncated at 20 m/s
            var pws = new double[21];
            double cumulativeProb = 0.0;
            for (int p = 0; p <= 20; p++)
            {
                // Speeds are divided by the monthly mean and evaluated with scale 1 and shape 1.8;
                // p = 0 always gives 0.
                pws[p] = lambda > 1e-6 ? Weibull(p / lambda, WeibullK, 1.0) : 0.0;
                cumulativeProb += pws[p];
            }
            // A month with zero or near-zero mean wind speed gives zero probabilities, so the
            // turbine is skipped.
            if (cumulativeProb < 1e-12) continue;
            // The probabilities are normalised to sum to 1 over the 21 steps.
            for (int p = 0; p <= 20; p++) pws[p] /= cumulativeProb;

            double monthSum = 0.0;
            for (int p = 0; p <= 20; p++)
            {
                double windAtHub = tempWind * p;
                double power = 0.0;
                if (windAtHub > wm.StartWindSpeed)
                {
                    // Power rises linearly from StartWindSpeed to NominalPower at
                    // NominalWindSpeed, then stays at nominal.
                    power = windAtHub > wm.NominalWindSpeed
                        ? wm.NominalPower
                        : wm.NominalPower * (windAtHub - wm.StartWindSpeed)
                            / (wm.NominalWindSpeed - wm.StartWindSpeed);
                }
                monthSum += 24.0 * days * pws[p] * power;
            }
            sum += monthSum;
        }
        return sum;
    }

    /// <summary>Weibull PDF for wind speed.</summary>
    private static double Weibull(double x, double k, double lambda)
    {
        // Negative inputs or a near-zero scale give density 0.
        if (lambda < 1e-12 || x < 0) return 0.0;
        double xr = x / lambda;
        if (xr < 1e-12) return 0.0;
        return (k / lambda) * Math.Pow(xr, k - 1.0) * Math.Exp(-Math.Pow(xr, k));
    }
}
