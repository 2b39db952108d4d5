using QualaRia.Mapping;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// Maps <see cref="Be05Model"/> input values to and from cells of the Excel input book,
/// one <see cref="EntitySpec"/> per kind of model entity.
/// </summary>
public static partial class ModelFieldMap
{
    // ------- VBV-beholder ------------------------------------------------------
    private static IReadOnlyList<FieldMap<DhwTankWrapper>> DhwTankFields(string t) =>
    [
        new() { Label = "Rørlængde samlet", Sheet = t, Cell = _ => "C90", Decimals = 1,
                Get = tank => N(tank.Pipes.Sum(p => p.Length)) },
        new() { Label = "Ψ-værdi gennemsnit", Sheet = t, Cell = _ => "D85", Decimals = 3,
                // Σ(L·Ψ)/Σ(L); without any pipe length the first pipe's Ψ is used.
                Get = tank => {
                    // Length-weighted mean Ψ, e.g. pipes of 10 m at Ψ 0.2 and 30 m at Ψ 0.4 give
                    // (2 + 12) / 40 = 0.35.
                    double l = tank.Pipes.Sum(p => p.Length);
                    // When the total length is zero, the first pipe's Ψ is used. A tank with no
                    // pipes gives 0.
                    return N(l > 0 ? tank.Pipes.Sum(p => p.Length * p.Psi) / l : tank.Pipes.FirstOrDefault()?.Psi ?? 0);
                } },
        new() { Label = "B faktor", Sheet = t, Cell = _ => "E85", Decimals = 0,
                Get = tank => N(tank.Pipes.FirstOrDefault()?.BFactor ?? 0) },
    ];

    // ------- Cirkulationspumpe -------------------------------------------------
    private static EntitySpec DhwPumpSpec(string t) => new EntitySpec<DhwPumpWrapper>
    {
        Group = "Cirkulationspumpe", Items = m => m.DhwSystem?.Tanks.FirstOrDefault()?.Pump is { } p ? [p] : [],
        Name = (_, _) => "",
        Fields =
        [
            new() { Label = "Varmtvandscirk. Pumpeeffekt", Sheet = t, Cell = _ => "C92", Decimals = 1,
                    Get = p => N(p.Power), Set = (p, s) => p.Power = D(s) },
            new() { Label = "Recirc. kompensationsfaktor", Sheet = t, Cell = _ => "C93", Decimals = 2,
                    Get = p => N(p.RFac), Set = (p, s) => p.RFac = D(s) },
            new() { Label = "Pumpe el-sporing", Sheet = t, Cell = _ => "C94",
                    Get = p => p.ElTracing ? "J" : "N", Set = (p, s) => p.ElTracing = s == "J" },
        ],
    };

    // ------- Rørsystem: rows 104+ ----------------------------------------------
    private static EntitySpec DhwPipeSpec(string t) => new EntitySpec<DhwPipeWrapper>
    {
        Group = "Rørsystem", Items = m => m.DhwSystem?.Tanks.FirstOrDefault()?.Pump?.Pipes ?? [],
        Name = (p, _) => p.Name,
        Fields =
        [
            new() { Label = "pipe <navn>", Sheet = t, Cell = i => $"B{104+i}",
                    Get = p => p.Name, Set = (p, s) => p.Name = s },
            new() { Label = "pipe længde", Sheet = t, Cell = i => $"C{104+i}", Decimals = 1,
                    Get = p => N(p.Length), Set = (p, s) => p.Length = D(s) },
            new() { Label = "pipe psi", Sheet = t, Cell = i => $"D{104+i}", Decimals = 3,
                    Get = p => N(p.Psi), Set = (p, s) => p.Psi = D(s) },
            new() { Label = "pipe B faktor", Sheet = t, Cell = i => $"E{104+i}", Decimals = 2,
                    Get = p => N(p.BFactor), Set = (p, s) => p.BFactor = D(s) },
        ],
    };

    // ------- Varmeanlæg: VARMELEGEME + GAS -------------------------------------
    private static EntitySpec HeaterElSpec(string t) => new EntitySpec<HeaterElWrapper>
    {
        Group = "Varmelegeme", Items = m => m.HeaterEl is { } h ? [h] : [],
        Name = (_, _) => "",
        Fields =
        [
            new() { Label = "Elv.barmek. andel", Sheet = t, Cell = _ => "C131", Decimals = 2,
                    Get = h => N(h.DhwFrac), Set = (h, s) => h.DhwFrac = D(s) },
            new() { Label = "Elv.barmek. tab", Sheet = t, Cell = _ => "C132", Decimals = 2,
                    Get = h => N(h.HeatLoss), Set = (h, s) => h.HeatLoss = D(s) },
            new() { Label = "Elv.barmek. B", Sheet = t, Cell = _ => "C133", Decimals = 2,
                    Get = h => N(h.B), Set = (h, s) => h.B = D(s) },
        ],
    };

    /// <summary>
    /// Efficiency reads back as 1 when the model holds 0 or less. So a model with 0 writes 1 to
    /// C140, and compared against a cell of 1 it shows no difference.
    /// </summary>
    private static EntitySpec HeaterGasSpec(string t) => new EntitySpec<HeaterGasWrapper>
    {
        Group = "Gasvarmeanlæg", Items = m => m.HeaterGas is { } h ? [h] : [],
        Name = (_, _) => "",
        Fields =
        [
            new() { Label = "Gasvarmeanl. andel", Sheet = t, Cell = _ => "C138", Decimals = 2,
                    Get = h => N(h.DhwFrac), Set = (h, s) => h.DhwFrac = D(s) },
            new() { Label = "Gasvarmeanl. tab", Sheet = t, Cell = _ => "C139", Decimals = 2,
                    Get = h => N(h.HeatLoss), Set = (h, s) => h.HeatLoss = D(s) },
            new() { Label = "Gasvarmeanl. virkningsgrad", Sheet = t, Cell = _ => "C140", Decimals = 2,
                    // 1 when the model has no efficiency.
                    Get = h => N(h.Efficiency > 0 ? h.Efficiency : 1),
                    Set = (h, s) => h.Efficiency = D(s) },
            new() { Label = "Gasvarmeanl. pilotteknp.", Sheet = t, Cell = _ => "C141", Decimals = 2,
                    Get = h => N(h.Pilot), Set = (h, s) => h.Pilot = D(s) },
            new() { Label = "Gasvarmeanl. B", Sheet = t, Cell = _ => "C142", Decimals = 2,
                    Get = h => N(h.B), Set = (h, s) => h.B = D(s) },
        ],
    };

    // ------- Batteri -----------------------------------------------------------
    private static EntitySpec BatterySpec(string t) => new EntitySpec<BatteryWrapper>
    {
        Group = "Batteri", Items = m => m.Building is { Battery: true } && m.Battery is { } b ? [b] : [],
        Name = (_, _) => "",
        Fields =
        [
            new() { Label = "Batterikapacitet", Sheet = t, Cell = _ => "AC234", Decimals = 1,
                    Get = b => N(b.Capacity), Set = (b, s) => b.Capacity = D(s) },
        ],
    };

    // Left out: zone, usage and lighting specs that compete with ModelFieldMap.VentAndIntern.cs's fuller InternSpecsOld/New and LightFields.
#if KEEP_OUT_DUPLICATE
    // ------- Zoner: rows 6+ ----------------------------------------------------
    private static EntitySpec ZoneSpec(string t) => new EntitySpec<ZoneRow>
    {
        Rows = m => Zones(m),
        ItemName = (z, _) => z.ZoneName,
        Fields =
        [
            new() { Label = "Zonenavn", Sheet = t, Cell = i => $"B{6+i}", EmptyIsBlank=true,
                    Get = z => z.ZoneName,
                    Set = (z, s) => { if (z.Light is {} l && !z.GainsActive) l.Name=s; else if (z.Usage is {} u) u.Name=s; } },
            new() { Label = "Zone areal", Sheet = t, Cell = i => $"D{6+i}", Decimals = 1, EmptyIsBlank=true,
                    Get = z => N(z.ZoneArea),
                    Set = (z, s) => { if (z.Light is {} l && !z.GainsActive) l.Area=D(s); else if (z.Usage is {} u) u.Area=D(s); } },
            // Blank (not "0") for zones without active gains.
            new() { Label = "Nuttebelastninger - Personlast", Sheet = t, Cell = i => $"E{6+i}", Decimals = 1,
                    Get = z => z.GainsActive ? N(z.Usage!.OccupantGain) : "",
                    Set = (z, s) => { if (z.Usage is {} u) u.OccupantGain=D(s); } },
            new() { Label = "Nuttebelastninger - Driftbetinget", Sheet = t, Cell = i => $"F{6+i}", Decimals = 1,
                    Get = z => z.GainsActive ? N(z.Usage!.EquipmentGainDay) : "",
                    Set = (z, s) => { if (z.Usage is {} u) u.EquipmentGainDay=D(s); } },
            new() { Label = "Nuttebelastninger - Spildvarme", Sheet = t, Cell = i => $"G{6+i}", Decimals = 1,
                    Get = z => z.GainsActive ? N(z.Usage!.EquipmentGainNight) : "",
                    Set = (z, s) => { if (z.Usage is {} u) u.EquipmentGainNight=D(s); } },
        ],
    };

    /// <summary>
    /// Has no sheet parameter because LightFields always targets the "Intern" sheet. The zone row
    /// index then lines up with lighting rows 32+.
    /// </summary>
    private static EntitySpec ZoneLightSpec(string firstCol, bool includeBlanks) => new EntitySpec<ZoneRow>
    {
        Rows = m => Zones(m),
        ItemName = (z, _) => z.ZoneName,
        Fields = LightFields<ZoneRow>(firstCol, includeBlanks, z => z.Light),
    };

    // ------- Interne varmetilskud: rows 6+ -------------------------------------
    private static EntitySpec UsageLoadSpec(string t) => new EntitySpec<UsageLoadWrapper>
    {
        Rows = m => m.Usage?.Loads ?? [],
        ItemName = (u, _) => u.Name,
        Fields =
        [
            new() { Label = "Zonenavn", Sheet = t, Cell = i => $"B{6+i}", EmptyIsBlank=true,
                    Get = u => u.Name,
                    Set = (u, s) => u.Name = s },
            new() { Label = "Zone areal", Sheet = t, Cell = i => $"E{6+i}", Decimals = 2,
                    Get = u => N(u.Area),
                    Set = (u, s) => u.Area = D(s) },
            new() { Label = "Nuttebelastninger - Personlast", Sheet = t, Cell = i => $"F{6+i}", Decimals = 1,
                    Get = u => N(u.OccupantGain),
                    Set = (u, s) => u.OccupantGain = D(s) },
            new() { Label = "Nuttebelastninger - Driftbetinget", Sheet = t, Cell = i => $"G{6+i}", Decimals = 1,
                    Get = u => N(u.EquipmentGainDay),
                    Set = (u, s) => u.EquipmentGainDay = D(s) },
            new() { Label = "Nuttebelastninger - Spildvarme", Sheet = t, Cell = i => $"H{6+i}", Decimals = 1,
                    Get = u => N(u.EquipmentGainNight),
                    Set = (u, s) => u.EquipmentGainNight = D(s) },
        ],
    };

    // ------- Belysning: rows 32+ -----------------------------------------------
    private static EntitySpec LightLoadSpec(string t, string firstCol, bool includeBlanks) => new EntitySpec<LightLoadWrapper>
    {
        Rows = m => m.Lighting?.Loads ?? [],
        ItemName = (l, _) => l.Name,
        Fields =
        [
            new() { Label = "Zonenavn", Sheet = t, Cell = i => $"B{32+i}", EmptyIsBlank=true,
                    Get = l => l.Name,
                    Set = (l, s) => l.Name = s },
            new() { Label = "Zone areal", Sheet = t, Cell = i => $"C{32+i}", Decimals = 1, EmptyIsBlank=true,
                    Get = l => N(l.Area),
                    Set = (l, s) => l.Area = D(s) },
            .. LightFields<LightLoadWrapper>(firstCol, includeBlanks, l => l),
        ],
    };

    /// <summary>Lighting columns on the "Intern" sheet, rows 32+: the control type
    /// sits four columns right of <paramref name="firstCol"/> and is stored in the
    /// model as ".X.".</summary>
    private static IReadOnlyList<FieldMap<T>> LightFields<T>(string firstCol, bool includeBlanks, Func<T, LightLoadWrapper?> light)
    {
        // Only the first letter of firstCol is shifted, e.g. "B" with offset 4 gives "F". Any
        // further letters are ignored.
        string Col(int offset) => ((char)(firstCol[0] + offset)).ToString();

        // Set wraps the trimmed, upper-cased text in dots, so "x" is stored as ".X.". Get returns
        // the model value with the surrounding dots removed.
        return
        [
            new() { Label = "Styringstype", Sheet = "Intern", Cell = i => $"{Col(4)}{32 + i}", EmptyIsBlank = includeBlanks,
                    Get = z => light(z)?.ControlType?.Trim('.') ?? "",
                    Set = (z, s) => { if (light(z) is { } l) l.ControlType = "." + s.Trim().ToUpperInvariant() + "."; } },
        ];
    }
#endif
}
