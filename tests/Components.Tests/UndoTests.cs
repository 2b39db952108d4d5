/*
 * Exercises PageUndoStack on models loaded from sample.bex for field edits, added elements and
 * conflicts. A field edit is recorded with its old and new values before the write, then flushed.
 * A structural change is recorded before the model is changed. Undo and redo are applied through
 * the cold bridge page's ownership, so they act on that page's elements and the building
 * reference. PrepareUndo compares the recorded value with the model's current one before anything
 * is applied.
 */
using BeComponents.Services;
using FenbeVan.Model;

namespace Components.Tests;

public class UndoTests
{
    // The cold bridge page's ownership: its COLD_BRIDGE elements and BUILDING's has_cold_bridge.
    private static readonly IPageOwnership ColdBridgePage =
        new SimplePageOwnership("ColdBridges", ["COLD_BRIDGE"], [("BUILDING", "has_cold_bridge")]);

    [Fact]
    public void Field_edit_is_undone_and_redone()
    {
        var model = Be05Model.LoadFromFile("sample.bex");
        var stack = new PageUndoStack();
        EditDwellings(model, stack, 4);

        // No conflict: the field still holds 4, the value the edit recorded.
        Assert.False(stack.PrepareUndo(model).hasConflict);
        stack.ApplyUndo(model, ColdBridgePage);
        // 1 is the sample file's dwelling count before the edit.
        Assert.Equal(1, model.Building!.Dwellings);
        stack.ApplyRedo(model, ColdBridgePage);
        Assert.Equal(4, model.Building!.Dwellings);
    }

    [Fact]
    public void Added_element_is_taken_out_by_undo_and_put_back_by_redo()
    {
        var model = Be05Model.LoadFromFile("sample.bex");
        var stack = new PageUndoStack();
        // Recorded before AddColdBridge, so undo goes back to the state without the new bridge.
        stack.RecordStructural("ColdBridges", "BTN_ADD_COLD_BRIDGE", model, ColdBridgePage);
        model.AddColdBridge();

        Assert.True(stack.ApplyUndo(model, ColdBridgePage));
        // Re-reads the document so the count comes from the XML itself.
        Assert.Empty(Be05Model.FromDocument(model.Document).ColdBridges);
        Assert.True(stack.ApplyRedo(model, ColdBridgePage));
        Assert.Single(Be05Model.FromDocument(model.Document).ColdBridges);
    }

    [Fact]
    public void Undo_of_a_field_changed_since_is_a_conflict()
    {
        var model = Be05Model.LoadFromFile("sample.bex");
        var stack = new PageUndoStack();
        EditDwellings(model, stack, 4);
        // The field now differs from the recorded 4, so undoing would overwrite a later change.
        model.Building!.Dwellings = 7;

        var (hasConflict, conflict, _) = stack.PrepareUndo(model);

        Assert.True(hasConflict);
        Assert.Equal("MSG_UNDO_CONFLICT_FIELD", conflict!.MessageKey);
    }

    // As the building page records an edit: before the value is written, then flushed.
    private static void EditDwellings(Be05Model model, PageUndoStack stack, int value)
    {
        var building = model.Building!;
        var old = building.Dwellings.ToString();
        stack.RecordField("BuildingData", "FIELD_DWELLINGS", old, value.ToString(),
            building.Uid, "BUILDING", "dwellings", old, value.ToString());
        building.Dwellings = value;
        // The record is held as pending until it is flushed; the tests flush so the edit is on the
        // stack before undo.
        stack.FlushPending();
    }
}
