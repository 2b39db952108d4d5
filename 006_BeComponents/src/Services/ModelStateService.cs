using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// Holds the loaded model, its file path and dirty flag; ModelChanged fires on load, clear, loading
/// toggle and explicit MarkDirty.
/// </summary>
public sealed class ModelStateService
{
	private readonly UndoHistoryService _undoHistory;

	public ModelStateService(UndoHistoryService undoHistory)
	{
		_undoHistory = undoHistory;
		// Any change to the undo history marks a loaded model as having unsaved work
		_undoHistory.AnyChanged += () =>
		{
			if (Model != null)
				IsDirty = true;
		};
	}

	public Be05Model? Model { get; private set; }

	public string FilePath { get; private set; } = "";

	public string? LastResXml { get; private set; }

	public bool IsDirty { get; private set; }

	public bool IsLoading { get; private set; }

	public event Action? ModelChanged;

	public void SetLoading(bool value)
	{
		this.IsLoading = value;
		this.ModelChanged?.Invoke();
	}

	public void SetModel(Be05Model model, string filePath = "")
	{
		// Reloading the same path keeps undo history and the dirty flag, so a refresh of the
		// current file does not lose work.
		if (filePath != FilePath)
		{
			// Undo history belongs to one file; switching FilePath starts a fresh one. Clearing it is
			// no edit, so it must not mark the outgoing model as having unsaved work.
			Model = null;
			_undoHistory.ClearAll();
			LastResXml = null;
			IsDirty = false;
		}
		Model = model;
		FilePath = filePath;
		if (model.LegacyCoolingMigration != null)
			IsDirty = true; // a migrated legacy model starts out with unsaved changes
		ModelChanged?.Invoke();
	}

	/// <summary>
	/// Raises no ModelChanged, so listeners see the clean state only on their next refresh.
	/// </summary>
	public void MarkClean()
	{
		IsDirty = false;
	}

	public void MarkDirty()
	{
		// Without a loaded model there is nothing to save, so the flag stays false.
		if (Model is null)
			return;
		IsDirty = true;
		ModelChanged?.Invoke();
	}

	public void SetLastResXml(string resXml)
	{
		LastResXml = resXml;
	}

	public void Clear()
	{
		_undoHistory.ClearAll();
		Model = null;
		FilePath = "";
		LastResXml = null;
		IsDirty = false;
		ModelChanged?.Invoke();
	}
}
