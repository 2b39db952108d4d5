/*
 * Builds the worksheet mappings for ventilation and internal-gain data. Each field pairs a cell
 * address, computed from the item's position i, with a getter that turns a model value into text
 * and a setter that writes text back. The layout argument picks one of two sheet arrangements.
 * Ver2606 adds a mechanical-cooling column for ventilation and replaces per-zone gain rows with
 * one row per usage load and per lighting load, moving value columns one column right. Each
 * EntitySpec says where its items come from in the model and how each is named, and LightFields
 * produces the lighting columns for both layouts from a starting column.
 */
using System.Collections.Generic;
using FenbeVan.Model;
using static QualaRia.ModelCompare.ModelFieldMap;

namespace QualaRia.ModelCompare;

/// <summary>
/// Maps model fields to worksheet cells, with a getter and a setter per field.
/// </summary>
public static partial class ModelFieldMap
{
    // ================= Vent =================
    private static EntitySpec VentSpec(BeLayout layout)
    {
        // The i-th ventilation item fills row 7+i in the main block and row 34+i in the summer
        // block further down the same sheet. For example, i = 2 uses B9 to K9 and D36, E36, J36,
        // K36. The J/N field reads "J" or "N", and its setter sets true only for an exact "J", so
        // "j" or " J" becomes false.
        List<FieldMap<VentilationWrapper>> fields = [
            new FieldMap<VentilationWrapper>
            {
                // The name is the only Text field here. The numeric fields instead carry Decimals,
                // 1 or 2, chosen per column.
                Label = "Navn", Kind = FieldKind.Text, Sheet = "Vent", Cell = i => $"B{7 + i}",
                Get = v => v.Name, Set = (v, s) => v.Name = s
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Areal", Sheet = "Vent", Cell = i => $"C{7 + i}", Decimals = 1,
                Get = v => N(v.Area), Set = (v, s) => v.Area = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Fo", Sheet = "Vent", Cell = i => $"D{7 + i}", Decimals = 2,
                Get = v => N(v.OccupancyFactor), Set = (v, s) => v.OccupancyFactor = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "qvm", Sheet = "Vent", Cell = i => $"E{7 + i}", Decimals = 2,
                Get = v => N(v.MechVentFlow), Set = (v, s) => v.MechVentFlow = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Varmegenv. ηvgv", Sheet = "Vent", Cell = i => $"F{7 + i}", Decimals = 2,
                Get = v => N(v.HeatRecoveryEff), Set = (v, s) => v.HeatRecoveryEff = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Indbl.temp", Sheet = "Vent", Cell = i => $"G{7 + i}", Decimals = 1,
                Get = v => N(v.SupplyAirTemp), Set = (v, s) => v.SupplyAirTemp = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "El-varmeflade", Kind = FieldKind.BoolJN, Sheet = "Vent", Cell = i => $"H{7 + i}",
                Get = v => v.ElectricPreHeat ? "J" : "N", Set = (v, s) => v.ElectricPreHeat = s == "J"
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "qid (brug)", Sheet = "Vent", Cell = i => $"I{7 + i}", Decimals = 2,
                Get = v => N(v.InfiltrationOccupied), Set = (v, s) => v.InfiltrationOccupied = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "qis (stb)", Sheet = "Vent", Cell = i => $"J{7 + i}", Decimals = 2,
                Get = v => N(v.InfiltrationStandby), Set = (v, s) => v.InfiltrationStandby = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "SEL", Sheet = "Vent", Cell = i => $"K{7 + i}", Decimals = 2,
                Get = v => N(v.SpecificElectricity), Set = (v, s) => v.SpecificElectricity = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Sommer qvm dag", Sheet = "Vent", Cell = i => $"D{34 + i}", Decimals = 2,
                Get = v => N(v.MechVentDay), Set = (v, s) => v.MechVentDay = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Sommer qid dag", Sheet = "Vent", Cell = i => $"E{34 + i}", Decimals = 2,
                Get = v => N(v.InfiltrationDay), Set = (v, s) => v.InfiltrationDay = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Sommer qvm nat", Sheet = "Vent", Cell = i => $"J{34 + i}", Decimals = 2,
                Get = v => N(v.MechVentNight), Set = (v, s) => v.MechVentNight = D(s)
            },
            new FieldMap<VentilationWrapper>
            {
                Label = "Sommer qis nat", Sheet = "Vent", Cell = i => $"K{34 + i}", Decimals = 2,
                Get = v => N(v.InfiltrationNight), Set = (v, s) => v.InfiltrationNight = D(s)
            },
        ];
        // Only the Ver2606 layout gets the cooling column O34+i. Adding it after the shared list
        // keeps every other field in the same order for both layouts. Reading gives "1" or "0".
        // Writing sets true for any nonzero D(s), so "2" also counts as true.
        if (layout == BeLayout.Ver2606)
            fields.Add(new FieldMap<VentilationWrapper>
            {
                Label = "Mekanisk køling (0/1)", Sheet = "Vent", Cell = i => $"O{34 + i}", Decimals = 0,
                Get = v => v.MechanicalCooling ? "1" : "0", Set = (v, s) => v.MechanicalCooling = D(s) != 0d
            });
        // Items are the model's Ventilations in list order, and that order gives each item its row
        // index. The naming delegate ignores its second argument and returns the item's Name.
        return new EntitySpec<VentilationWrapper>
        {
            Group = "Ventilation", Items = m => m.Ventilations, Name = (v, _) => v.Name, Fields = fields
        };
    }

    // ================= Intern =================
    private static IEnumerable<EntitySpec> InternSpecs(BeLayout layout) =>
        layout == BeLayout.Ver2606 ? InternSpecsNew() : InternSpecsOld();

    // Old layout: gains and lighting per zone row; building scalars on the Intern sheet.
    private static List<EntitySpec> InternSpecsOld() =>
    [
        new EntitySpec<ZoneRow>
        {
            // The gains spec and the Belysning spec below both iterate Zones(m), so one zone list
            // lays out rows 6+i for gains and 32+i for lighting. Building scalars start in column
            // K, against L in the new layout.
            Group = "Internt varmetilskud", Items = m => Zones(m), Name = (z, _) => z.ZoneName,
            Fields =
            [
                new FieldMap<ZoneRow>
                {
                    // Name and Area writes go to the zone's Light when it has lighting and gains
                    // are inactive; otherwise they go to Usage if present. With neither, the write
                    // is dropped. The three gain fields read blank unless GainsActive, and their
                    // getters use Usage! on that basis. Their setters still write into any present
                    // Usage, even when gains are inactive.
                    Label = "Navn", Kind = FieldKind.Text, Sheet = "Intern", Cell = i => $"B{6 + i}",
                    Get = z => z.ZoneName, Set = (z, v) => { if (z.Light is not null && !z.GainsActive) z.Light.Name = v; else if (z.Usage is not null) z.Usage.Name = v; }
                },
                new FieldMap<ZoneRow>
                {
                    Label = "Areal", Sheet = "Intern", Cell = i => $"D{6 + i}", Decimals = 1,
                    Get = z => N(z.ZoneArea), Set = (z, v) => { if (z.Light is not null && !z.GainsActive) z.Light.Area = D(v); else if (z.Usage is not null) z.Usage.Area = D(v); }
                },
                new FieldMap<ZoneRow>
                {
                    Label = "Personer (Ppers)", Sheet = "Intern", Cell = i => $"E{6 + i}", Decimals = 2,
                    EmptyIsBlank = true, Get = z => z.GainsActive ? N(z.Usage!.OccupantGain) : "", Set = (z, v) => { if (z.Usage is not null) z.Usage.OccupantGain = D(v); }
                },
                new FieldMap<ZoneRow>
                {
                    Label = "Apparatur (Papp)", Sheet = "Intern", Cell = i => $"F{6 + i}", Decimals = 2,
                    EmptyIsBlank = true, Get = z => z.GainsActive ? N(z.Usage!.EquipmentGainDay) : "", Set = (z, v) => { if (z.Usage is not null) z.Usage.EquipmentGainDay = D(v); }
                },
                new FieldMap<ZoneRow>
                {
                    Label = "Apparatur nat", Sheet = "Intern", Cell = i => $"G{6 + i}", Decimals = 2,
                    EmptyIsBlank = true, Get = z => z.GainsActive ? N(z.Usage!.EquipmentGainNight) : "", Set = (z, v) => { if (z.Usage is not null) z.Usage.EquipmentGainNight = D(v); }
                },
            ],
        },
        new EntitySpec<ZoneRow>
        {
            Group = "Belysning", Items = m => Zones(m), Name = (z, _) => z.ZoneName,
            Fields = LightFields<ZoneRow>("C", z => z.Light, includeBlanks: true),
        },
        new EntitySpec<Be05Model>
        {
            Group = "Intern (bygning)", Items = m => new[] { m }, Name = (_, _) => "",
            Fields = InternScalarFields("K"),
        },
    ];

    // New layout: one row per load; value columns sit one column further right than in the old layout.
    private static List<EntitySpec> InternSpecsNew() =>
    [
        new EntitySpec<UsageLoadWrapper>
        {
            // A model without Usage yields an empty list, so the spec has no rows instead of
            // failing. Here the area sits in E, not D as in the old layout, and the gains follow
            // in F to H.
            Group = "Internt varmetilskud", Items = m => m.Usage?.Loads ?? [], Name = (u, _) => u.Name,
            Fields =
            [
                new FieldMap<UsageLoadWrapper>
                {
                    // Items are the loads themselves, so the getters and setters act on them
                    // directly with no null checks or routing between Light and Usage.
                    Label = "Navn", Kind = FieldKind.Text, Sheet = "Intern", Cell = i => $"B{6 + i}",
                    Get = u => u.Name, Set = (u, v) => u.Name = v
                },
                new FieldMap<UsageLoadWrapper>
                {
                    Label = "Areal", Sheet = "Intern", Cell = i => $"E{6 + i}", Decimals = 1,
                    Get = u => N(u.Area), Set = (u, v) => u.Area = D(v)
                },
                new FieldMap<UsageLoadWrapper>
                {
                    Label = "Personer (Ppers)", Sheet = "Intern", Cell = i => $"F{6 + i}", Decimals = 2,
                    Get = u => N(u.OccupantGain), Set = (u, v) => u.OccupantGain = D(v)
                },
                new FieldMap<UsageLoadWrapper>
                {
                    Label = "Apparatur (Papp)", Sheet = "Intern", Cell = i => $"G{6 + i}", Decimals = 2,
                    Get = u => N(u.EquipmentGainDay), Set = (u, v) => u.EquipmentGainDay = D(v)
                },
                new FieldMap<UsageLoadWrapper>
                {
                    Label = "Apparatur nat", Sheet = "Intern", Cell = i => $"H{6 + i}", Decimals = 2,
                    Get = u => N(u.EquipmentGainNight), Set = (u, v) => u.EquipmentGainNight = D(v)
                },
            ],
        },
        new EntitySpec<LightLoadWrapper>
        {
            Group = "Belysning", Items = m => m.Lighting?.Loads ?? [], Name = (l, _) => l.Name,
            Fields =
            [
                new FieldMap<LightLoadWrapper>
                {
                    // Lighting loads use rows 32+i, like the old zone rows, with their own Name in
                    // B and Area in C. Area is marked NoClear. The shared lighting columns then
                    // start at D, one column right of the old layout's C.
                    Label = "Navn", Kind = FieldKind.Text, Sheet = "Intern", Cell = i => $"B{32 + i}",
                    Get = l => l.Name, Set = (l, v) => l.Name = v
                },
                new FieldMap<LightLoadWrapper>
                {
                    Label = "Areal", Sheet = "Intern", Cell = i => $"C{32 + i}", Decimals = 1, NoClear = true,
                    Get = l => N(l.Area), Set = (l, v) => l.Area = D(v)
                },
                .. LightFields<LightLoadWrapper>("D", l => l, includeBlanks: false),
            ],
        },
        new EntitySpec<Be05Model>
        {
            Group = "Intern (bygning)", Items = m => new[] { m }, Name = (_, _) => "",
            Fields = InternScalarFields("L"),
        },
    ];

    /// <summary>
    /// firstCol plus a fixed offset from 0 to 9 passed to C gives each lighting column, so one list
    /// serves both layouts. The light selector may return null in the old layout, where a zone has
    /// no lighting. includeBlanks sets EmptyIsBlank on every field it produces.
    /// </summary>
    private static List<FieldMap<T>> LightFields<T>(string firstCol, System.Func<T, LightLoadWrapper?> light, bool includeBlanks)
    {
        // Num captures firstCol, light and includeBlanks from the enclosing call. Each numeric
        // field then only needs its label, offset, decimals and a pair of accessors on doubles.
        FieldMap<T> Num(string label, int idx, int dec, System.Func<LightLoadWrapper, double> get, System.Action<LightLoadWrapper, double> set) =>
            new()
            {
                Label = label, Sheet = "Intern", Cell = i => $"{C(firstCol, idx)}{32 + i}", Decimals = dec, EmptyIsBlank = includeBlanks,
                // A zone row without lighting (old layout) reads blank and takes no writes.
                Get = v => light(v) is { } l ? N(get(l)) : "", Set = (v, s) => { if (light(v) is { } l) set(l, D(s)); }
            };
        // The offsets run 0 to 9 without gaps. Offset 4 is the only Text field, because the
        // control type is a code, not a number. Its setter trims and upper-cases the cell text
        // before wrapping it in dots, so " m" is stored as ".M.". Any other text is wrapped the
        // same way without checking it against U, M, A or K.
        return
        [
            Num("Alm. belysning min (W/m²)", 0, 2, l => l.IlluminanceMin, (l, d) => l.IlluminanceMin = d),
            Num("Alm. belysning inst (W/m²)", 1, 2, l => l.IlluminanceMax, (l, d) => l.IlluminanceMax = d),
            Num("Belysningsniveau (lux)", 2, 0, l => l.IlluminanceSetpoint, (l, d) => l.IlluminanceSetpoint = d),
            Num("Dagslysfaktor (DF %)", 3, 2, l => l.DaylightFactor, (l, d) => l.DaylightFactor = d),
            new FieldMap<T>
            {
                Label = "Styring (U/M/A/K)", Kind = FieldKind.Text, Sheet = "Intern", EmptyIsBlank = includeBlanks,
                Cell = i => $"{C(firstCol, 4)}{32 + i}",
                Get = v => light(v)?.ControlType ?? "", Canon = DotCode,
                // The model keeps the control as a dot-code (".U."); the sheet holds the letter.
                Set = (v, s) => { if (light(v) is { } l) l.ControlType = "." + s.Trim().ToUpperInvariant() + "."; }
            },
            Num("Benyttelsesfaktor (Fo)", 5, 2, l => l.OccupancyFactor, (l, d) => l.OccupancyFactor = d),
            Num("Arbejdsbelysning (W/m²)", 6, 2, l => l.TaskLighting, (l, d) => l.TaskLighting = d),
            Num("Anden belysning (W/m²)", 7, 2, l => l.OtherLighting, (l, d) => l.OtherLighting = d),
            Num("Stand-by (W/m²)", 8, 2, l => l.StandbyPower, (l, d) => l.StandbyPower = d),
            Num("Natbelysning (W/m²)", 9, 2, l => l.NightLighting, (l, d) => l.NightLighting = d),
        ];
    }
}
