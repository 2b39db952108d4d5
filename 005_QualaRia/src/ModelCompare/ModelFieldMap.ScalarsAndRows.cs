/*
 * Builds the lists of comparable fields that link a labelled value in a sheet cell to a getter and
 * setter on parsed model objects, and defines the row types that group model parts for comparison.
 * Row numbers are fixed per field, while the column and an optional row offset come from the
 * caller.
 */
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// The comparable data fields per entity, with each field's location in (A) and
/// (C). Fields are read/written straight off the resolved parsed instances.
/// </summary>
public static partial class ModelFieldMap
{
    /// <summary>
    /// Cell addresses are the given column plus rows 15, 19 and 23 of "Intern", so col "E" gives
    /// "E15". A missing Lighting or Usage section reads as 0, and writes to it are dropped.
    /// </summary>
    static List<FieldMap<Be05Model>> InternScalarFields(string col)
        => [
            new() { Label = "Udebelysning (W)",                  Sheet = "Intern", Cell = _ => $"{col}15", Decimals = 0, Get = m => N(m.Lighting?.OutdoorLighting ?? 0), Set = (m,v) => { if (m.Lighting != null) m.Lighting.OutdoorLighting = D(v); } },
            new() { Label = "Særligt apparatur i brugstid (W)",  Sheet = "Intern", Cell = _ => $"{col}19", Decimals = 0, Get = m => N(m.Usage?.ApplianceUse ?? 0), Set = (m,v) => { if (m.Usage != null) m.Usage.ApplianceUse = D(v); } },
            new() { Label = "Særligt apparatur altid (W)",       Sheet = "Intern", Cell = _ => $"{col}23", Decimals = 0, Get = m => N(m.Usage?.ApplianceAlways ?? 0), Set = (m,v) => { if (m.Usage != null) m.Usage.ApplianceAlways = D(v); } },
        ];

    /// <summary>
    /// Every row number is shifted by off, so off 20 moves nominal power from row 138 to 158. When
    /// dimTi is true, the list gains one field.
    /// </summary>
    static List<FieldMap<VpCompWrapper>> VpCompFields(string col, int off = 0, bool dimTi = false)
    {
        // The text fields write back a normalised code, so an input of " j " is stored as
        // ".VP_J.". The Canon function is applied to these values when they are compared.
        List<FieldMap<VpCompWrapper>> xs =
        [
            new() { Label = "Nominel effekt (kW)",     Sheet = "Hoved", Cell = _ => $"{col}{138 + off}", Decimals = 2, Get = c => N(c.NomEff),        Set = (c, v) => c.NomEff = D(v) },
            new() { Label = "Nominel COP",             Sheet = "Hoved", Cell = _ => $"{col}{139 + off}", Decimals = 2, Get = c => N(c.NomCop),        Set = (c, v) => c.NomCop = D(v) },
            new() { Label = "Rel. COP ved 50%",        Sheet = "Hoved", Cell = _ => $"{col}{140 + off}", Decimals = 2, Get = c => N(c.RelCop50),      Set = (c, v) => c.RelCop50 = D(v) },
            new() { Label = "Test-temp kold side",     Sheet = "Hoved", Cell = _ => $"{col}{141 + off}", Decimals = 1, Get = c => N(c.TempCold),      Set = (c, v) => c.TempCold = D(v) },
            new() { Label = "Test-temp varm side",     Sheet = "Hoved", Cell = _ => $"{col}{142 + off}", Decimals = 1, Get = c => N(c.TempWarm),       Set = (c, v) => c.TempWarm = D(v) },
            new() { Label = "Type kold side (J/A/U/X)", Kind = FieldKind.Text, Sheet = "Hoved", Cell = _ => $"{col}{144 + off}", Get = c => c.TypeCold, Canon = DotCode, Set = (c, v) => c.TypeCold = ".VP_" + v.Trim().ToUpperInvariant() + "." },
            new() { Label = "Type varm side (R/I/V)",   Kind = FieldKind.Text, Sheet = "Hoved", Cell = _ => $"{col}{145 + off}", Get = c => c.TypeWarm, Canon = DotCode, Set = (c, v) => c.TypeWarm = ".VP_" + v.Trim().ToUpperInvariant() + "." },
            new() { Label = "Særligt hjælpeudstyr (W)", Sheet = "Hoved", Cell = _ => $"{col}{147 + off}", Decimals = 0, Get = c => N(c.Equip),       Set = (c, v) => c.Equip = D(v) },
            new() { Label = "El til automatik (W)",    Sheet = "Hoved", Cell = _ => $"{col}{148 + off}", Decimals = 0, Get = c => N(c.AutoStb),     Set = (c, v) => c.AutoStb = D(v) },
            new() { Label = "Temp. virk.grad vgv før VP", Sheet = "Hoved", Cell = _ => $"{col}{151 + off}", Decimals = 2, Get = c => N(c.NyVgv),     Set = (c, v) => c.NyVgv = D(v) },
            new() { Label = "Luftstrøm (m³/s)",        Sheet = "Hoved", Cell = _ => $"{col}{153 + off}", Decimals = 3, Get = c => N(c.AirFlow),      Set = (c, v) => c.AirFlow = D(v) },
            new() { Label = "Temp.dif. veksler kold side", Sheet = "Hoved", Cell = _ => $"{col}{158 + off}", Decimals = 1, Get = c => N(c.TempDiffCold), Set = (c, v) => c.TempDiffCold = D(v) },
        ];
        // Index 10 puts the field after the row 151 field and before air flow at row 153, which
        // keeps the list in row order. The list then has 13 entries instead of 12.
        if (dimTi) xs.Insert(10, new() { Label = "Dim. indblæsningstemp.",        Sheet = "Hoved", Cell = _ => $"{col}{152 + off}", Decimals = 1, Get = c => N(c.DimTi),        Set = (c, v) => c.DimTi = D(v) });
        return xs;
    }

    // ---------------- Windows ----------------

    public sealed record WindowRow(TranspConstructWrapper W, Be05Model M);

    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Maps each layout to its entity spec list. Being static, it is shared by every use of the
    /// class in the process.
    /// </summary>
    static readonly Dictionary<BeLayout, IReadOnlyList<EntitySpec>> Cache = new();

    /// <summary>One zone row with GainsActive/ZoneName/ZoneArea. Name falls back
    /// to the zone's light row when the gains row is inactive.</summary>
    public sealed class ZoneRow
    {
        /// <summary>
        /// Either part may be null, and the properties below fall back between them.
        /// </summary>
        public UsageLoadWrapper? Usage;
        public LightLoadWrapper? Light;

        /// <summary>
        /// True only with a Usage part that has a non-blank name or a nonzero area, occupant gain
        /// or day or night equipment gain. A Usage part that is all blank or zero counts as
        /// inactive.
        /// </summary>
        public bool GainsActive => Usage is { } u && (!string.IsNullOrWhiteSpace(u.Name) || u.Area != 0 || u.OccupantGain != 0 || u.EquipmentGainDay != 0 || u.EquipmentGainNight != 0);
        /// <summary>
        /// The null-forgiving access holds because GainsActive implies Usage is set. When gains are
        /// inactive, the name comes from Light, then Usage, then "".
        /// </summary>
        public string ZoneName => GainsActive ? Usage!.Name : (Light?.Name ?? Usage?.Name ?? "");
        /// <summary>
        /// Uses the same fallback as the name. For example, an all-zero Usage part with a Light
        /// part of area 40 gives 40.
        /// </summary>
        public double ZoneArea => GainsActive ? Usage!.Area : (Light?.Area ?? Usage?.Area ?? 0);
    }
}
