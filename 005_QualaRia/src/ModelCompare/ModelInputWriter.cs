using QualaRia.Mapping;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// Writes a .xmodel's input values into an Excel input book via
/// <see cref="IInputCellWriter"/>, one row set per <see cref="EntitySpec"/>.
/// </summary>
public static class ModelInputWriter
{
    /// <param name="model">Source .xmodel.</param>
    /// <param name="writer">Open book to write into.</param>
    /// <param name="probe">Used to detect the book's layout (<see cref="ModelFieldMap.Detect"/>)
    /// and to find surplus cells to clear.</param>
    public static WriteStats WriteModel(Be05Model model, IInputCellWriter writer, IInputCellProbe probe)
    {
        // Detect the layout once for all entities.
        var specs = ModelFieldMap.For(ModelFieldMap.Detect(probe));
        // Clear-then-write: surplus cells are emptied first, so old values don't stick
        // around after model import (e.g. pipe names left over from a longer pipe list).
        int cellsCleared = 0;
        // Every spec clears before any spec writes. Interleaving them could let one spec's
        // clearing wipe cells another spec had just written.
        foreach (var spec in specs)
            cellsCleared += spec.ClearSurplus(model, writer, probe);
        int cellsWritten = 0;
        // Written cells are counted separately from cleared ones, so a cell emptied and then
        // refilled counts in both totals.
        foreach (var spec in specs)
            cellsWritten += spec.WriteAll(model, writer);
        return new WriteStats(cellsWritten, cellsCleared);
    }

    /// <summary>
    /// CellsWritten and CellsCleared are per-cell counts summed over all specs.
    /// </summary>
    public readonly record struct WriteStats(int CellsWritten, int CellsCleared);
}
