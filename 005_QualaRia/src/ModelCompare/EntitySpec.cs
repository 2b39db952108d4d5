using System.Globalization;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// One model↔Excel binding: a human label, the sheet and the cell address of
/// each item row, how to read the modelled value, and how to parse the
/// Excel cell into a comparable canonical form.
/// </summary>
public sealed class FieldMap<T>
{
    public required string Label { get; init; }
    public FieldKind Kind { get; init; }
    public required string Sheet { get; init; }
    /// <summary>Cell address of this field for the zero-based item row.</summary>
    public required Func<int, string> Cell { get; init; }
    /// <summary>Extracts the modelled value as a canonical string (see <see cref="FieldKind"/>).</summary>
    public required Func<T, string> Get { get; init; }
    /// <summary>Parses a canonical model string back into the model (omit for read-only compare).</summary>
    public Action<T, string>? Set { get; init; }
    /// <summary>Canonicalises a raw Excel string for comparison.</summary>
    public Func<string, string>? Canon { get; init; }
    /// <summary>Compared only; never written to the sheet.</summary>
    public bool NoExcelWrite { get; init; }
    /// <summary>A value the sheet leaves empty counts as a match.</summary>
    public bool IgnoreMissing { get; init; }
    /// <summary>Never cleared as surplus.</summary>
    public bool NoClear { get; init; }
    /// <summary>An empty model value is written as a blank cell and matches an empty or zero cell.</summary>
    public bool EmptyIsBlank { get; init; }
    /// <summary>Decimals used for the comparison tolerance and display (default 2).</summary>
    public int Decimals { get; init; } = 2;
}

/// <summary>One comparison result row for the GUI.</summary>
public sealed class ModelDiffRow
{
    public required string Group { get; init; }
    public required int Index { get; init; }
    public required string ItemName { get; init; }
    public required string Field { get; init; }
    public required string ModelValue { get; init; }
    public required string ExcelValue { get; init; }
    public required DiffStatus Status { get; init; }
    /// <summary>Present when the Excel value should be written back into the model (used when Status == Diff).</summary>
    public Action? ApplyToModel { get; init; }

    public bool IsDiff => Status == DiffStatus.Diff;
}

/// <summary>
/// Non-generic facade so <see cref="ModelFieldMap"/> can hold a heterogeneous
/// registry of entity types and <see cref="ModelInputComparer"/> / <see cref="ModelInputWriter"/>
/// can dispatch compare/write without knowing T.
/// </summary>
public abstract class EntitySpec
{
    public abstract IEnumerable<ModelDiffRow> Build(Be05Model model, ExcelInputBook xls);
    public abstract int WriteAll(Be05Model model, IInputCellWriter writer);
    public abstract int ClearSurplus(Be05Model model, IInputCellWriter writer, IInputCellProbe probe);
}

/// <summary>
/// Generic model-collection ↔ fixed-row block. Every item of the collection
/// occupies one template row, so a single type covers all the catalogued lists.
/// </summary>
public sealed class EntitySpec<T> : EntitySpec
{
    public required string Group { get; init; }
    public required Func<Be05Model, IReadOnlyList<T>> Items { get; init; }
    /// <summary>Display name for the i-th item.</summary>
    public required Func<T, int, string> Name { get; init; }
    public required List<FieldMap<T>> Fields { get; init; }

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>Extra slack absorbing floating-point drift on top of the decimal tolerance.</summary>
    private const double NumTol = 1e-9;

    private static double Tol(FieldMap<T> f)
        => 0.5 * Math.Pow(10, -f.Decimals); // 0.005 for 2dp, 5e-6 for 5dp

    public override IEnumerable<ModelDiffRow> Build(Be05Model model, ExcelInputBook xls)
    {
        var items = Items(model);
        // Items are read once per call; the index i doubles as the template row passed to each
        // field's Cell.
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            string name = Name(item, i);
            foreach (var f in Fields)
            {
                string cell = f.Cell(i);
                string modelCanon = f.Get(item);
                string? excelRaw = ReadExcel(xls, f, cell);

                var (status, excelDisplay) = Evaluate(f, modelCanon, excelRaw);

                Action? apply = null;
                // A write-back is offered only for a real difference on a settable field whose
                // cell had a value; Missing rows never get one.
                if (status == DiffStatus.Diff && f.Set is not null && excelRaw is not null)
                {
                    // The closure captures this item and the raw sheet string; canonicalising
                    // happens only when the row is applied, so a BoolJN "Ja" is stored as "J".
                    apply = () => f.Set(item, Canonical(f, excelRaw));
                }

                yield return new ModelDiffRow
                {
                    Group = Group,
                    Index = i,
                    ItemName = name,
                    Field = f.Label,
                    ModelValue = Display(f, modelCanon),
                    ExcelValue = excelDisplay,
                    Status = status,
                    ApplyToModel = apply,
                };
            }
        }
    }

    /// <summary>
    /// Hard ceiling on the number of input rows per block; writing past it
    /// would walk into the section's Sum row.
    /// </summary>
    public int MaxTemplateRows { get; init; } = 20;

    public override int WriteAll(Be05Model model, IInputCellWriter writer)
    {
        int written = 0;
        var items = Items(model);
        // Only blocks whose cells move with the row index can run past their end.
        if (Fields.Count > 0 && Fields[0].Cell(0) != Fields[0].Cell(1) && items.Count > MaxTemplateRows)
            throw new InvalidOperationException(
                $"{Group}: the model has {items.Count} items but the template block only holds " +
                $"{MaxTemplateRows} rows — writing past it would overwrite the block's Sum row.");

        for (int i = 0; i < items.Count; i++)
            foreach (var f in Fields)
            {
                if (f.NoExcelWrite) continue;
                WriteExcel(writer, f, f.Cell(i), f.Get(items[i]));
                written++;
            }
        return written;
    }

    /// <summary>
    /// Clears the block rows BEYOND this model's items — leftover data from
    /// another building used as the starting template. Stops at the first
    /// empty row. Fields marked NoExcelWrite or NoClear are never cleared.
    /// </summary>
    public override int ClearSurplus(Be05Model model, IInputCellWriter writer, IInputCellProbe probe)
    {
        var slots = Fields.Where(f => !f.NoExcelWrite && !f.NoClear).ToList();
        if (slots.Count == 0) return 0;
        int from = Items(model).Count;

        // Only blocks whose cells move with the row index have surplus rows.
        bool isRowBlock = slots.Any(f => f.Cell(0) != f.Cell(1));
        int cleared = 0;
        if (!isRowBlock) return 0;

        // Rows run from the first slot past the model's items up to the template ceiling, so a
        // model with 20 or more items clears nothing.
        for (int row = from; row < MaxTemplateRows; row++)
        {
            bool any = false;
            foreach (var f in slots)
            {
                if (probe.IsPopulated(f.Sheet, f.Cell(row)))
                {
                    writer.ClearCell(f.Sheet, f.Cell(row));
                    cleared++;
                    any = true;
                }
            }
            // The first row with no populated slot ends the sweep, so data after a gap is left in
            // place.
            if (!any) break;
        }
        return cleared;

    }

    private static string? ReadExcel(ExcelInputBook xls, FieldMap<T> f, string cell)
        => f.Kind == FieldKind.Number
            ? xls.ReadNumber(f.Sheet, cell)?.ToString(Inv)
            : xls.ReadString(f.Sheet, cell) is string s && !string.IsNullOrWhiteSpace(s) ? s : null;

    private static void WriteExcel(IInputCellWriter xls, FieldMap<T> f, string cell, string modelVal)
    {
        // EmptyIsBlank clears rather than writes, so an empty model value leaves no zero or empty
        // string in the sheet.
        if (f.EmptyIsBlank && string.IsNullOrWhiteSpace(modelVal)) { xls.ClearCell(f.Sheet, cell); return; }
        // Model strings that do not parse as a number fall through and are written as text even in
        // a Number field.
        if (f.Kind == FieldKind.Number && double.TryParse(modelVal, NumberStyles.Any, Inv, out double n))
            xls.WriteNumber(f.Sheet, cell, n);
        else
            xls.WriteString(f.Sheet, cell, Canonical(f, modelVal));
    }

    /// <summary>Compares the model value against an Excel string; returns (status, rendered excel value).</summary>
    private (DiffStatus, string) Evaluate(FieldMap<T> f, string modelVal, string? excelRaw)
    {
        // This branch runs before the missing check, so an EmptyIsBlank field is never reported
        // Missing.
        if (f.EmptyIsBlank && string.IsNullOrWhiteSpace(modelVal))
        {
            bool excelEmpty = string.IsNullOrWhiteSpace(excelRaw)
                || (f.Kind == FieldKind.Number && double.TryParse(excelRaw, NumberStyles.Any, Inv, out var z) && z == 0);
            return (excelEmpty ? DiffStatus.Match : DiffStatus.Diff,
                    excelRaw is null ? "—" : excelRaw);
        }
        if (excelRaw is null)
        {
            // A zero in the model matches an empty number cell.
            if (f.Kind == FieldKind.Number && double.TryParse(modelVal, NumberStyles.Any, Inv, out var mz) && mz == 0)
                return (DiffStatus.Match, "—");
            return (f.IgnoreMissing ? DiffStatus.Match : DiffStatus.Missing, "—");
        }

        if (f.Kind == FieldKind.Number)
        {
            bool mOk = double.TryParse(modelVal, NumberStyles.Any, Inv, out double m);
            bool eOk = double.TryParse(excelRaw, NumberStyles.Any, Inv, out double e);
            // The display keeps at least one optional decimal; 3.14159 shown with 2 decimals
            // becomes "3.14" and 4.0 becomes "4".
            string eDisp = eOk ? e.ToString("0." + new string('#', Math.Max(1, f.Decimals)), Inv) : excelRaw;
            if (mOk && eOk)
                return (Math.Abs(m - e) <= Tol(f) + NumTol ? DiffStatus.Match : DiffStatus.Diff, eDisp);
            // Non-numeric in a Number cell: fall back to case-insensitive string compare.
            return (string.Equals(modelVal, excelRaw, StringComparison.OrdinalIgnoreCase) ? DiffStatus.Match : DiffStatus.Diff, eDisp);
        }

        string mc = Canonical(f, modelVal);
        string ec = Canonical(f, excelRaw);
        // Both sides pass through the same canonical form, so "Ja" against "true" in a BoolJN
        // field compares "J" to "J" and matches.
        return (string.Equals(mc, ec, StringComparison.OrdinalIgnoreCase) ? DiffStatus.Match : DiffStatus.Diff, ec);
    }

    private static string Display(FieldMap<T> f, string modelVal)
    {
        if (f.Kind == FieldKind.Number && double.TryParse(modelVal, NumberStyles.Any, Inv, out double n))
            return n.ToString("0." + new string('#', Math.Max(1, f.Decimals)), Inv);
        return Canonical(f, modelVal);
    }

    private static string Canonical(FieldMap<T> f, string v)
    {
        // Null becomes "", and surrounding whitespace is dropped before any custom Canon runs.
        v = (v ?? "").Trim();
        // A custom Canon replaces the BoolJN mapping entirely.
        if (f.Canon is not null) return f.Canon(v);
        if (f.Kind == FieldKind.BoolJN)
        {
            // Accept the logical-yes/no spellings (Ja|J|.T.|True|1; Nej|N|.F.|False|0);
            // canonical output is "J"/"N" only.
            string l = v.ToLowerInvariant();
            if (l is "j" or "ja" or ".t." or "true" or "1") return "J";
            // An empty BoolJN value canonicalises to "N"; unrecognised spellings fall through
            // unchanged.
            if (l is "n" or "nej" or ".f." or "false" or "0" or "") return "N";
        }
        return v;
    }
}
