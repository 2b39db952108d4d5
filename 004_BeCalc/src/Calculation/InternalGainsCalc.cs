/*
 * Builds monthly internal heat gains from usage loads (people and day and night appliances) and
 * from lighting figures already stored in the results. Each per-load term sums area times a W/m²
 * value over all usage loads, multiplies by the month's hours, weights by HeatLossCalc.Beta
 * (daytime terms) or 1 - beta (night terms), and divides by 1000. Every method returns 0 when the
 * model has no usage data.
 */
using System.Linq;
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class InternalGainsCalc
{
    private const double Delta = 1e-6;

    // Total monthly internal gain from people, appliances (day and night) and lighting
    public static double MonthlyInternalGain(Be05Model model, ClimateData climate, int month, Results.MonthlyResults results)
    {
        double qb = QPeop(model, climate, month);
        double qbApp = QApp(model, climate, month);
        double qdAppNight = QAppNight(model, climate, month);
        // The lighting arrays in results must already be filled for this month. They are
        // multiplied by 1000 here, and the return divides the whole sum by 1000, so they enter at
        // their stored scale.
        double Qleh_m = (results.QElLight[month] + results.QElLightStb[month] + results.QElLightWork[month]) * 1000;
        double MWqd_con = (results.QElLightWorkAdd[month] + results.QElLightNight[month]) * 1000;

        // Monthly gains including supplementary lights
        return (qbApp + qdAppNight + Qleh_m + MWqd_con + qb) / 1000.0;
    }

    // gv.Qpeop
    public static double QPeop(Be05Model model, ClimateData climate, int month)
    {
        if (model.Usage == null) return 0;
        double beta = HeatLossCalc.Beta(model.Building);
        // Example: two loads of 100 m² at 4 W/m² and 50 m² at 2 W/m² give 500 W. With 744 hours
        // and beta 0.5 this yields 744 * 500 * 0.5 / 1000 = 186.
        double Qpeop = model.Usage.Loads.Sum(ul => ul.Area * ul.OccupantGain);
        return climate.HoursIn(month) * Qpeop * beta / 1000.0;
    }

    // gv.QApp — appliance gain during day
    public static double QApp(Be05Model model, ClimateData climate, int month)
    {
        if (model.Usage == null) return 0;
        double beta = HeatLossCalc.Beta(model.Building);
        double Qapp = model.Usage.Loads.Sum(ul => ul.Area * ul.EquipmentGainDay);
        return climate.HoursIn(month) * Qapp * beta / 1000.0;
    }

    // gv.QAppNight — appliance gain during night
    public static double QAppNight(Be05Model model, ClimateData climate, int month)
    {
        if (model.Usage == null) return 0;
        double beta = HeatLossCalc.Beta(model.Building);
        double Qappnight = model.Usage.Loads.Sum(ul => ul.Area * ul.EquipmentGainNight);
        return climate.HoursIn(month) * Qappnight * (1 - beta) / 1000.0;
    }

    public static double QAppSpecWorkEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Usage == null) return 0;
        double beta = HeatLossCalc.Beta(model.Building);
        // ApplianceUse is taken as a total and is not multiplied by any area.
        return climate.HoursIn(month) * model.Usage.ApplianceUse * beta / 1000.0;
    }

    public static double QAppAlwaysEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Usage == null) return 0;
        // Always-on appliances run in every hour, so no beta weighting is applied.
        return climate.HoursIn(month) * model.Usage.ApplianceAlways / 1000.0;
    }
}
