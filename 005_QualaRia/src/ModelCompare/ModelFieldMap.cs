/*
 * Maps a building model to and from letter codes and numbers read from spreadsheet cells, and
 * supplies the list of entity specs per layout. The private helpers turn model values into short
 * codes, numbers into invariant-culture text, and back, so a cell and a model value can be
 * compared or written. For builds the spec list once per layout and caches it under a lock, and
 * Detect picks the layout from one probed cell.
 */
using System.Globalization;
using FenbeVan;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

public static partial class ModelFieldMap
{
    // ========================================================================
    // Format helpers
    // ========================================================================

    private static string N(double v) => v.ToString(Inv);
    /// <summary>
    /// Parses cell text after trimming and turning commas into dots, so "1,5" and "1.5" both give
    /// 1.5.
    /// </summary>
    private static double D(string s) =>
        double.Parse(s.Trim().Replace(",", "."), NumberStyles.Any, Inv);
    /// <summary>The column <paramref name="offset"/> places right of a one-letter column: C("C", 4) is "G".</summary>
    private static string C(string col, int offset) => ((char)(col[0] + offset)).ToString();

    /// <summary>
    /// Check order matters: "Kedel" becomes "KEDEL", fails the F and B tests and returns "K" at the
    /// boiler test, before the "EL" test could claim it. Text matching nothing comes back trimmed
    /// and upper-cased.
    /// </summary>
    private static string SupplyCanon(string s)
    {
        string UP = s.Trim().ToUpperInvariant();
        if (UP == "F" || UP.Contains("DH") || UP.Contains("DISTRICT")) return "F";
        if (UP == "B" || UP.Contains("BLOCK") || UP.Contains("BLOK")) return "B";
        if (UP == "K" || UP.Contains("BOIL") || UP.Contains("KEDEL")) return "K";
        if (UP == "E" || UP.Contains("EL")) return "E";
        return UP;
    }

    /// <summary>
    /// Inverse of the supply letters; an unknown letter returns the input as given, untrimmed.
    /// </summary>
    private static string LetterToSupply(string v) => v.Trim().ToUpperInvariant() switch
    {
        "F" => ".SUP_DH.",
        "E" => ".SUP_EL.",
        "K" => ".SUP_BOILER.",
        "B" => ".SUP_BLOCK.",
        _ => v,
    };

    /// <summary>
    /// Gives "N" when there is no building, the heat-pump flag is off, or the list is empty; an
    /// unrecognised system type reads as "K".
    /// </summary>
    private static string HpModeCode(Be05Model m) =>
        m.Building is { HeatPump: true } && m.HeatPumps.Count > 0
            ? m.HeatPumps[0].SystemType switch
            {
                ".VP_COMB." => "K",
                ".VP_ROOM." => "R",
                ".VP_DHW." => "B",
                ".VP_DUO." => "D",
                _ => "K",
            }
            : "N";

    /// <summary>
    /// Without a building nothing changes. Any code but "N" turns the flag on, and an unknown code
    /// such as "X" writes the combined type to the first heat pump only.
    /// </summary>
    private static void SetHpMode(Be05Model m, string code)
    {
        code = code.Trim().ToUpperInvariant();
        if (m.Building is not { } b) return;
        b.HeatPump = code != "N";
        if (code != "N" && m.HeatPumps.Count > 0)
            m.HeatPumps[0].SystemType = code switch
            {
                "R" => ".VP_ROOM.",
                "B" => ".VP_DHW.",
                "D" => ".VP_DUO.",
                _ => ".VP_COMB.",
            };
    }

    /// <summary>
    /// Keeps the first letter after the last underscore: ".FU_OIL." gives "O" and ".FTYPE." gives
    /// "F". With a trailing underscore, "ABC_" keeps the whole text and gives "A"; empty input
    /// gives "".
    /// </summary>
    private static string DotCode(string s)
    {
        string t = s.Trim().Trim('.').ToUpperInvariant();
        int u = t.LastIndexOf('_');
        if (u >= 0 && u + 1 < t.Length) t = t[(u + 1)..];
        return t.Length > 0 ? t[..1] : "";
    }

    private static string LetterToBtype(string v) => v.Trim().ToUpperInvariant() switch
    {
        "F" => ".FTYPE.",
        "S" => ".STYPE.",
        "E" => ".ETYPE.",
        "A" => ".ATYPE.",
        "L" => ".LTYPE.",
        _ => v,
    };

    private static string LetterToFuel(string v) => v.Trim().ToUpperInvariant() switch
    {
        "O" => ".FU_OIL.",
        "G" => ".FU_GAS.",
        "B" => ".FU_BIO.",
        _ => v,
    };

    /// <summary>
    /// Same mapping as HpModeCode but for the heat pump at idx, giving "N" when idx is past the
    /// end.
    /// </summary>
    private static string HpModeCodeAt(Be05Model m, int idx) =>
        m.Building is { HeatPump: true } && m.HeatPumps.Count > idx
            ? m.HeatPumps[idx].SystemType switch
            {
                ".VP_COMB." => "K",
                ".VP_ROOM." => "R",
                ".VP_DHW." => "B",
                ".VP_DUO." => "D",
                _ => "K",
            }
            : "N";

    /// <summary>
    /// Returns the 1-based position of the window's shading, first by object identity, then by
    /// matching its stored rid against each shading's rid attribute; 0 means none or not found.
    /// </summary>
    private static int ShadingNr(WindowRow r)
    {
        if (r.W.Shading is not { } s) return 0;
        for (int i = 0; i < r.M.Shadings.Count; i++) if (ReferenceEquals(r.M.Shadings[i], s)) return i + 1;
        string rid = r.W.ShadingRid;
        for (int i = 0; i < r.M.Shadings.Count; i++)
            if (r.M.Shadings[i].Element.Attribute("rid")?.Value == rid) return i + 1;
        return 0;
    }

    /// <summary>
    /// Any number outside 1 to the shading count clears the link and writes "$" as the rid.
    /// </summary>
    private static void SetShadingNr(WindowRow r, int n)
    {
        if (n <= 0 || n > r.M.Shadings.Count)
        {
            r.W.Shading = null;
            r.W.ShadingRid = "$";
            return;
        }
        var s = r.M.Shadings[n - 1];
        r.W.Shading = s;
        r.W.ShadingRid = s.Element.Attribute("rid")?.Value ?? "$";
    }

    /// <summary>
    /// Each usage load starts a row. Each lighting load joins the first unlit row with active gains
    /// and the same trimmed name, ignoring case, else the first unlit row without active gains,
    /// else a new light-only row. Light-only rows already have Light set, so the name test never
    /// reaches their null Usage.
    /// </summary>
    private static List<ZoneRow> Zones(Be05Model m)
    {
        var list = new List<ZoneRow>();
        foreach (var u in m.Usage?.Loads ?? Array.Empty<UsageLoadWrapper>())
            list.Add(new ZoneRow { Usage = u });
        foreach (var l in m.Lighting?.Loads ?? Array.Empty<LightLoadWrapper>())
        {
            var z = list.FirstOrDefault(z => z.Light is null && z.GainsActive &&
                string.Equals(z.Usage.Name.Trim(), l.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                    ?? list.FirstOrDefault(z => z.Light is null && !z.GainsActive);
            if (z != null) z.Light = l; else list.Add(new ZoneRow { Light = l });
        }
        return list;
    }

    // ========================================================================
    // Pump / solar values.
    // ========================================================================

    private static double PumpPnom(Be05Model m, string cat)
        => m.HeatDistribution?.Pumps.Where(p => p.PumpType == cat).Sum(p => p.Pnom) ?? 0;

    /// <summary>
    /// Returns the Pnom-weighted mean Fp of pumps of this type: 100 at 0.5 and 300 at 1.0 give (50
    /// + 300) / 400 = 0.875. When the Pnom sum is zero the first pump's Fp is used; no pumps gives
    /// 0.
    /// </summary>
    private static double PumpFp(Be05Model m, string cat)
    {
        var ps = m.HeatDistribution?.Pumps.Where(p => p.PumpType == cat).ToList();
        if (ps == null || ps.Count == 0) return 0;
        double w = ps.Sum(p => p.Pnom);
        return w > 0 ? ps.Sum(p => p.Pnom * p.Fp) / w : ps[0].Fp;   // pnom-weighted
    }

    /// <summary>
    /// "N" unless a building with the solar flag set has a collector; unrecognised collector types
    /// read as "K".
    /// </summary>
    private static string SolarModeCode(Be05Model m) =>
        m.Building is { SolarCollector: true } && m.SolarCollectors.Count > 0
            ? m.SolarCollectors[0].CollectorType switch
            {
                ".K_TYPE." => "K",
                ".R_TYPE." => "R",
                ".B_TYPE." => "B",
                _ => "K",
            }
            : "N";

    /// <summary>
    /// Any code but "N" turns the solar flag on and, for an unknown code, writes the K type to the
    /// first collector.
    /// </summary>
    private static void SetSolarMode(Be05Model m, string code)
    {
        code = code.Trim().ToUpperInvariant();
        if (m.Building is not { } b) return;
        b.SolarCollector = code != "N";
        if (code != "N" && m.SolarCollectors.Count > 0)
            m.SolarCollectors[0].CollectorType = code switch
            {
                "R" => ".R_TYPE.",
                "B" => ".B_TYPE.",
                _ => ".K_TYPE.",
            };
    }

    /// <summary>
    /// Specs for the Ver2604 layout, built through the same cache as For.
    /// </summary>
    public static IReadOnlyList<EntitySpec> All => For(BeLayout.Ver2604);

    /// <summary>
    /// The lock makes concurrent first calls build one list per layout and share it afterwards.
    /// </summary>
    public static IReadOnlyList<EntitySpec> For(BeLayout layout)
    {
        lock (Cache)
        {
            if (!Cache.TryGetValue(layout, out var specs))
                Cache[layout] = specs = Build(layout);
            return specs;
        }
    }

    /// <summary>
    /// The specs of every kept part for one layout. The hot-water, heater and battery cells sit on
    /// the main sheet "Hoved", where the heat-pump components (ModelFieldMap.ScalarsAndRows.cs) also sit.
    /// </summary>
    private static IReadOnlyList<EntitySpec> Build(BeLayout layout) =>
    [
        VentSpec(layout),
        .. InternSpecs(layout),
        new EntitySpec<DhwTankWrapper>
        {
            Group = "VBV-beholder", Items = m => m.DhwSystem?.Tanks.FirstOrDefault() is { } t ? [t] : [],
            Name = (t, _) => t.Name, Fields = [.. DhwTankFields("Hoved")],
        },
        DhwPumpSpec("Hoved"),
        DhwPipeSpec("Hoved"),
        HeaterElSpec("Hoved"),
        HeaterGasSpec("Hoved"),
        BatterySpec("Hoved"),
    ];

    /// <summary>
    /// A missing cell reads as empty text; only "m²" in Intern!C31, ignoring case and surrounding
    /// spaces, selects Ver2606.
    /// </summary>
    public static BeLayout Detect(IInputCellProbe probe) =>
        string.Equals((probe.ReadText("Intern", "C31") ?? "").Trim(), "m²", StringComparison.OrdinalIgnoreCase)
            ? BeLayout.Ver2606
            : BeLayout.Ver2604;
}
