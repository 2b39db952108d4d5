using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>
/// Energy frame (EFrame) threshold computation. Each function computes the
/// maximum allowable annual energy requirement (kWh/m²·yr) for a given
/// building by its BuildingType and dwelling count.
/// </summary>
public static class EnergyFrameCalc
{
    /// <summary>
    /// Shared tolerance for treating an area as zero, so the per-area terms never divide by a
    /// vanishing denominator.
    /// </summary>
    private const double Delta = 1e-6;

    /// <summary>
    /// Net heated area Aeg = S1 + 0.5·S2 (heated area + half the basement).
    /// </summary>
    private static double Aeg(Building b) => b.HeatedArea + 0.5 * b.HeatedBasement;

    /// <summary>
    /// Gross floor area Atot = S1 + S2 + Sother.
    /// </summary>
    private static double Atot(Building b) => b.HeatedArea + b.HeatedBasement + b.OtherArea;

    /// <summary>
    /// Returns the count of dwelling units for the N/dk term: if the building is
    /// Terraced with a positive count, returns the dwelling count; otherwise 1.
    /// </summary>
    private static double DwellingFac(Building b)
    {
        // Only Terraced buildings scale the per-area term by dwelling count; a zero or negative
        // count, and every other type, uses 1 so the term never collapses to zero.
        return (b.BuildingType == BuildingType.Terraced && b.Dwellings > 0) ? b.Dwellings : 1.0;
    }

    // ---------------------------------------------------------------------
    // 1. BR limit (EFrameBR)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given building
    /// per the BR limit. Term: 1000·fN/Aeg.
    /// Returns 0.0 when Aeg ≈ 0.
    /// </summary>
    public static double EFrameBR(Building b)
    {
        double a = Aeg(b);
        // Returns 0 rather than dividing by a near-zero area; callers get 0 for an empty building
        // instead of infinity.
        if (a <= Delta)
            return 0.0;
        // In this frame only Other takes the higher base; Warehouse keeps the lower one, unlike
        // the 2015 and later frames.
        bool isHighRise = b.BuildingType == BuildingType.Other;
        // E.g. a 3-dwelling Terraced building with Aeg = 150 m² gives 30 + 3·1000/150 = 50.
        return (isHighRise ? 41.0 : 30.0) + DwellingFac(b) * 1000.0 / a;
    }

    /// <summary>
    /// Convenience wrapper matching the standard calculator signature that
    /// operates on the full BE05 model. Delegates to <see cref="EFrameBR"/>.
    /// </summary>
    public static double StandardFrame(Be05Model model) => EFrameBR(model.Building);

    // ---------------------------------------------------------------------
    // 2. Class 1 (EFrameClass1) — constant
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the constant Class 1 energy frame value for the given building.
    /// Returns 0.0 when HeatedArea ≈ 0.
    /// </summary>
    public static double EFrameClass1(Building b)
    {
        // Tests HeatedArea alone, so a building with only basement area still gets 0.
        if (b.HeatedArea <= Delta)
            return 0.0;
        if (b.BuildingType != BuildingType.Other)
            return 27.0;
        return 33.0;
    }

    // ---------------------------------------------------------------------
    // 3. Class 2 (EFrameClass2)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given
    /// building per Class 2. Term: 1600·fN/Aeg where Aeg = S1 + 0.5·S2.
    /// Returns 0.0 when Aeg ≈ 0.
    /// </summary>
    public static double EFrameClass2(Building b)
    {
        double a = Aeg(b);
        if (a <= Delta)
            return 0.0;
        bool isHighRise = b.BuildingType == BuildingType.Other;
        // E.g. a detached building with Aeg = 160 m² gives 50 + 1600/160 = 60.
        return (isHighRise ? 70.0 : 50.0) + DwellingFac(b) * 1600.0 / a;
    }

    // ---------------------------------------------------------------------
    // 4. 2015 frame (EFrame2015)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given building
    /// per the 2015 frame. Term: 1000·fN/Atot where
    /// Atot = S1 + S2 + Sother. Returns 0.0 when HeatedArea ≈ 0 or Atot ≈ 0.
    /// </summary>
    public static double EFrame2015(Building b)
    {
        double a = Atot(b);
        // Both checks are needed: Atot can be positive from basement or other area while
        // HeatedArea is zero, and that case must still give 0.
        if (b.HeatedArea <= Delta || a <= Delta)
            return 0.0;
        // From this frame on Warehouse joins Other in taking the higher base.
        bool isHighRise = b.BuildingType == BuildingType.Warehouse || b.BuildingType == BuildingType.Other;
        // E.g. a non-high-rise with Atot = 200 m² gives 30 + 1000/200 = 35.
        return (isHighRise ? 41.0 : 30.0) + DwellingFac(b) * 1000.0 / a;
    }

    // ---------------------------------------------------------------------
    // 4x. 2020 frame (EFrame2020) — constant
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the constant 2020 energy frame value for the given building.
    /// Returns 0.0 when HeatedArea ≈ 0.
    /// </summary>
    public static double EFrame2020(Building b)
    {
        if (b.HeatedArea <= Delta)
            return 0.0;
        bool isHighRise = b.BuildingType == BuildingType.Warehouse || b.BuildingType == BuildingType.Other;
        return isHighRise ? 33.0 : 27.0;
    }

    // ---------------------------------------------------------------------
    // 5. Renovation limit 2 (EFrameRen2)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given building
    /// per renovation limit 2. Term: 2200·fN/Atot where
    /// Atot = S1 + S2 + Sother. Returns 0.0 when HeatedArea ≈ 0 or Atot ≈ 0.
    /// </summary>
    public static double EFrameRen2(Building b)
    {
        double a = Atot(b);
        if (b.HeatedArea <= Delta || a <= Delta)
            return 0.0;
        bool isHighRise = b.BuildingType == BuildingType.Warehouse || b.BuildingType == BuildingType.Other;
        // E.g. a Warehouse with Atot = 400 m² gives 95 + 2200/400 = 100.5.
        return (isHighRise ? 95.0 : 70.0) + DwellingFac(b) * 2200.0 / a;
    }

    // ---------------------------------------------------------------------
    // 6. Renovation ZEB (EFrameRenZEB)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given building
    /// per renovation ZEB. Term: 2000·fN/Atot where
    /// Atot = S1 + S2 + Sother. Returns 0.0 when HeatedArea ≈ 0 or Atot ≈ 0.
    /// </summary>
    public static double EFrameRenZEB(Building b)
    {
        double a = Atot(b);
        if (b.HeatedArea <= Delta || a <= Delta)
            return 0.0;
        bool isHighRise = b.BuildingType == BuildingType.Warehouse || b.BuildingType == BuildingType.Other;
        // E.g. a non-high-rise with Atot = 250 m² gives 63 + 2000/250 = 71.
        return (isHighRise ? 85.5 : 63.0) + DwellingFac(b) * 2000.0 / a;
    }

    // ---------------------------------------------------------------------
    // 7. BR limit 2010 (EFrameBR2010)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the allowable annual energy per m² for the given building
    /// per BR limit 2010. Term: 1650·fN/Atot where
    /// Atot = S1 + S2 + Sother. Returns 0.0 when HeatedArea ≈ 0 or Atot ≈ 0.
    /// </summary>
    public static double EFrameBR2010(Building b)
    {
        double a = Atot(b);
        if (b.HeatedArea <= Delta || a <= Delta)
            return 0.0;
        bool isHighRise = b.BuildingType == BuildingType.Warehouse || b.BuildingType == BuildingType.Other;
        // E.g. a non-high-rise with Atot = 150 m² gives 52.5 + 1650/150 = 63.5.
        return (isHighRise ? 71.3 : 52.5) + DwellingFac(b) * 1650.0 / a;
    }

    // ---------------------------------------------------------------------
    // 8. Additional specification (EFrameAddSpec)
    // ---------------------------------------------------------------------

    /// <summary>
    /// Returns the building's energy frame correction.
    /// </summary>
    public static double EFrameAddSpec(Building b) => b.EnergyFrameCorrection;
}
