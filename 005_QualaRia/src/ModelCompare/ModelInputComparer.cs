using System.Globalization;
using QualaRia.Mapping;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// Same shape as <see cref="ModelInputWriter"/> but read-only: compares a model's
/// input values against an Excel input book and returns the differences as
/// <see cref="ModelDiffRow"/> rows.
/// </summary>
public static class ModelInputComparer
{
    /// <param name="xls">Already-open Excel book; model is compared against it, no file I/O here.</param>
    public static List<ModelDiffRow> Compare(Be05Model model, ExcelInputBook xls, bool includeConsistency = true)
    {
        List<ModelDiffRow> rows = [];
        // The layout is detected from this book, the same way the writer detects it, so both use
        // the same cell positions.
        var specs = ModelFieldMap.For(ModelFieldMap.Detect(xls));
        foreach (var s in specs)
            rows.AddRange(s.Build(model, xls));
        // Consistency rows check the model against itself, not against any cell. They come after
        // all cell differences.
        if (includeConsistency)
            rows.AddRange(ConsistencyChecks(model));
        return rows;
    }

    private static IEnumerable<ModelDiffRow> ConsistencyChecks(Be05Model model)
    {
        // A model without a DHW system yields no consistency rows.
        var tanks = model.DhwSystem?.Tanks ?? [];
        for (int i = 0; i < tanks.Count; i++)
        {
            var tank = tanks[i];
            // A load efficiency above 0 on an unregulated tank is flagged. The "Excel" value is
            // fixed text, and applying the row only sets Regulated to true.
            if (tank.LoadEff > 0 && !tank.Regulated)
                yield return new ModelDiffRow
                {
                    Group = "VBV-beholder", Index = i, ItemName = tank.Name,
                    Field = "Ladestyring (reg ↔ ladeeff)",
                    ModelValue = $"reg=N, ladeeff={tank.LoadEff.ToString("0.#", CultureInfo.InvariantCulture)}",
                    ExcelValue = "reg=J forventet", Status = DiffStatus.Diff,
                    ApplyToModel = () => tank.Regulated = true,
                };
        }
    }
}
