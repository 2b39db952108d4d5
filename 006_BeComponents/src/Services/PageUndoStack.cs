/*
 * Keeps undo and redo lists of edits to a Be05Model XML document and replays them against it. A
 * field edit is first held in a single pending entry that coalesces repeats. It reaches the undo
 * list only through FlushPending, which RecordField, RecordStructural and Export call. Structural
 * steps are snapshots taken and restored by an IPageOwnership. Callers may check PrepareUndo for
 * conflicts before calling ApplyUndo. Each undo or redo first captures the current state as an
 * inverse entry on the opposite list, and only then changes the model. Elements are found by their
 * uid attribute.
 */
using System.Xml.Linq;
using FenbeVan.Model;

namespace BeComponents.Services;

// Per-page undo/redo stack. Two entry types: FieldUndoEntry (coalesces consecutive
// edits to the same UID+field so rapid typing doesn't spam the stack) and StructuralUndoEntry
// (snapshot/restore of structural changes).
public sealed class PageUndoStack
{
	/// <summary>
	/// Cap applied by Push and Import. Once the undo list holds 50 entries, the oldest is dropped
	/// before a new one is added.
	/// </summary>
	private const int MaxEntries = 50;

	private readonly List<UndoEntry> _undoList = new();
	private readonly List<UndoEntry> _redoList = new();
	/// <summary>
	/// The field edit still being coalesced. It is not in _undoList, so CanUndo, UndoTop and
	/// History ignore it until it is flushed.
	/// </summary>
	private FieldUndoEntry? _pendingFieldEntry;

	public bool CanUndo => _undoList.Count > 0;
	public bool CanRedo => _redoList.Count > 0;

	public UndoEntry? UndoTop => _undoList.Count > 0 ? _undoList[^1] : null;
	public UndoEntry? RedoTop => _redoList.Count > 0 ? _redoList[^1] : null;

	// Full undo stack, oldest first
	public IReadOnlyList<UndoEntry> History => _undoList;

	public event Action? Changed;

	public void RecordField(string pageId, string fieldKey, string displayOld, string displayNew,
		string elementUid, string elementType, string xFieldName, string xOldValue, string xNewValue)
	{
		if (_pendingFieldEntry is { } pending &&
			pending.ElementUid == elementUid &&
			pending.XFieldName == xFieldName)
		{
			// Coalesce: only the first old value and the latest new value are kept
			if (xNewValue == pending.XOldValue)
			{
				// Example: edits '10'→'11'→'10' end back at the first old value, so the pending
				// entry is dropped and nothing is recorded.
				_pendingFieldEntry = null;
				return;
			}
			// Keeps the pending entry's old values and timestamp. For example, '10'→'11' followed
			// by '11'→'12' becomes one entry '10'→'12'.
			_pendingFieldEntry = pending with { NewValue = displayNew, XNewValue = xNewValue };
			return;
		}

		// An edit to a different element or field ends the coalescing run, so the previous pending
		// edit is committed first.
		FlushPending();
		if (xOldValue == xNewValue)
			return;
		_pendingFieldEntry = new FieldUndoEntry(
			pageId, fieldKey, displayOld, displayNew, DateTimeOffset.UtcNow,
			elementUid, elementType, xFieldName, xOldValue, xNewValue);
	}

	public void FlushPending()
	{
		if (_pendingFieldEntry is { } pending)
		{
			_pendingFieldEntry = null;
			if (pending.XOldValue != pending.XNewValue)
				Push(pending);
		}
	}

	// Called before a structural action gets applied so the inverse snapshot captures pre-state
	public void RecordStructural(string pageId, string actionKey, Be05Model model, IPageOwnership ownership)
	{
		FlushPending();
		var (snapshots, parentSnapshots, refs) = ownership.Capture(model);
		// Goes through Push, so recording a structural step also clears the redo list.
		Push(new StructuralUndoEntry(
			pageId, actionKey, "", "", DateTimeOffset.UtcNow,
			snapshots, parentSnapshots, refs));
	}

	private void Push(UndoEntry entry)
	{
		// Trims from the front because the list is ordered oldest first.
		if (_undoList.Count >= MaxEntries)
			_undoList.RemoveAt(0);
		_undoList.Add(entry);
		// A new edit made after undos discards the redo branch.
		_redoList.Clear();
		Changed?.Invoke();
	}

	/// <summary>
	/// Changes neither list. A conflict result still carries the entry, so the caller can show the
	/// message and then choose whether to call ApplyUndo.
	/// </summary>
	public (bool hasConflict, UndoConflict? conflict, UndoEntry? entry) PrepareUndo(Be05Model model)
	{
		if (!CanUndo)
			return (false, null, null);

		// Read-only peek; the entry stays on the stack until ApplyUndo runs
		var entry = _undoList[^1];
		return entry switch
		{
			FieldUndoEntry f => CheckFieldConflict(model, f),
			StructuralUndoEntry s => CheckStructuralConflict(model, s),
			_ => (false, null, entry),
		};
	}

	private static (bool hasConflict, UndoConflict? conflict, UndoEntry? entry) CheckFieldConflict(Be05Model model, FieldUndoEntry f)
	{
		var element = FindByUid(model, f.ElementUid);
		if (element is null)
			return (true, new UndoConflict("MSG_UNDO_CONFLICT_DELETED", [f.ElementType]), f);

		// A missing child element reads as an empty string, so a field that was recorded as empty
		// compares equal.
		var currentValue = element.Element(f.XFieldName)?.Value ?? "";
		if (currentValue == f.XNewValue)
			return (false, null, f);
		// The field already holds what undo would write, so undo writes the same value again and
		// no conflict is reported.
		if (currentValue == f.XOldValue)
			return (false, null, f);

		// Example: the entry was recorded as '10'→'12' but the field now holds '15'. Neither value
		// matches, so the conflict names the field, the recorded new value and the current one.
		return (true, new UndoConflict("MSG_UNDO_CONFLICT_FIELD", [f.FieldKey, f.XNewValue, currentValue]), f);
	}

	private static (bool hasConflict, UndoConflict? conflict, UndoEntry? entry) CheckStructuralConflict(Be05Model model, StructuralUndoEntry s)
	{
		// With no referenced uids there is nothing to check, and the full document scan is
		// skipped.
		if (s.ReferencedUids.Count == 0)
			return (false, null, s);
		// Collects every uid in the document once, so each referenced uid becomes a set lookup.
		var allUids = model.Document.Root!.Descendants()
			.Select(e => e.Attribute("uid")?.Value)
			.Where(u => u is not null)
			.ToHashSet();
		var missing = s.ReferencedUids.Where(u => !allUids.Contains(u)).ToList();
		return missing.Count > 0
			? (true, new UndoConflict("MSG_UNDO_CONFLICT_REFS", [string.Join(", ", missing)]), s)
			: (false, null, s);
	}

	// Returns true when a structural entry was restored, false for plain field-value undos.
	public bool ApplyUndo(Be05Model model, IPageOwnership ownership)
	{
		if (!CanUndo)
			return false;

		var entry = _undoList[^1];
		// Removed before the deleted-element check, so an entry whose element is gone is discarded
		// rather than left on the stack.
		_undoList.RemoveAt(_undoList.Count - 1);

		// Element deleted since the record: drop the entry without pushing an inverse to _redoList.
		if (entry is FieldUndoEntry deletedCheck && FindByUid(model, deletedCheck.ElementUid) is null)
		{
			Changed?.Invoke();
			return false;
		}

		// The inverse must read the model before ApplyEntry changes it; captured afterwards, it
		// would hold the restored state.
		var inverse = CaptureInverse(model, entry, ownership);
		_redoList.Add(inverse);
		ApplyEntry(model, entry, ownership);
		Changed?.Invoke();
		return entry is StructuralUndoEntry;
	}

	public bool ApplyRedo(Be05Model model, IPageOwnership ownership)
	{
		if (!CanRedo)
			return false;

		var entry = _redoList[^1];
		_redoList.RemoveAt(_redoList.Count - 1);

		// Same order as ApplyUndo, but the inverse is added directly instead of through Push, so
		// the remaining redo entries are kept.
		var inverse = CaptureInverse(model, entry, ownership);
		_undoList.Add(inverse);
		ApplyEntry(model, entry, ownership);
		Changed?.Invoke();
		return entry is StructuralUndoEntry;
	}

	private static void ApplyEntry(Be05Model model, UndoEntry entry, IPageOwnership ownership)
	{
		switch (entry)
		{
			case FieldUndoEntry f:
				// Writes XOldValue. If the element is gone, the null-conditional makes this a
				// no-op. SetElementValue adds the child element when it does not exist.
				FindByUid(model, f.ElementUid)?.SetElementValue(f.XFieldName, f.XOldValue);
				break;
			case StructuralUndoEntry s:
				ownership.Apply(model, s.ElementSnapshots, s.ParentRefSnapshots);
				break;
		}
	}

	private static UndoEntry CaptureInverse(Be05Model model, UndoEntry original, IPageOwnership ownership)
	{
		switch (original)
		{
			case FieldUndoEntry f:
			{
				var element = FindByUid(model, f.ElementUid);
				// Example: for entry '10'→'12' with the field now at '12', the inverse is
				// '12'→'10'. Because ApplyEntry writes XOldValue, applying that inverse later
				// writes '12' back.
				var currentValue = element?.Element(f.XFieldName)?.Value ?? "";
				return f with
				{
					OldValue = f.NewValue, NewValue = f.OldValue,
					XOldValue = currentValue, XNewValue = f.XOldValue,
				};
			}
			case StructuralUndoEntry s:
			{
				// Snapshots the current state through the same ownership, so applying the inverse
				// returns the model to its state just before this undo or redo.
				var (snapshots, parentSnapshots, refs) = ownership.Capture(model);
				return s with
				{
					OldValue = s.NewValue, NewValue = s.OldValue,
					ElementSnapshots = snapshots, ParentRefSnapshots = parentSnapshots, ReferencedUids = refs,
				};
			}
			default:
				throw new InvalidOperationException("Unknown undo entry type");
		}
	}

	public void Clear()
	{
		// Drops any pending edit without flushing it.
		_pendingFieldEntry = null;
		_undoList.Clear();
		_redoList.Clear();
		Changed?.Invoke();
	}

	// Serializable snapshot of both stacks
	public UndoHistoryStash.PageStackDto Export()
	{
		// Flushes first so a pending edit is included in the exported undo list.
		FlushPending();
		return new UndoHistoryStash.PageStackDto
		{
			Undo = _undoList.Select(UndoHistoryStash.ToDto).ToList(),
			Redo = _redoList.Select(UndoHistoryStash.ToDto).ToList(),
		};
	}

	public void Import(UndoHistoryStash.PageStackDto dto)
	{
		_pendingFieldEntry = null;
		_undoList.Clear();
		_redoList.Clear();
		// OfType drops any FromDto result that is not an UndoEntry, null included. TakeLast keeps
		// only the newest 50 entries of each list.
		_undoList.AddRange(dto.Undo.Select(UndoHistoryStash.FromDto).OfType<UndoEntry>().TakeLast(MaxEntries));
		_redoList.AddRange(dto.Redo.Select(UndoHistoryStash.FromDto).OfType<UndoEntry>().TakeLast(MaxEntries));
		Changed?.Invoke();
	}

	/// <summary>
	/// Linear scan of every descendant in document order, where the first element with a matching
	/// uid wins. Root! assumes the document has a root element.
	/// </summary>
	internal static XElement? FindByUid(Be05Model model, string uid)
		=> model.Document.Root!.Descendants()
			.FirstOrDefault(e => e.Attribute("uid")?.Value == uid);
}
