namespace BeComponents.Services;

/// <summary>
/// Bus between keyboard shortcuts and the component that owns the undo/redo history.
/// Shortcut handlers dispatch; consumers subscribe.
/// </summary>
public sealed class KeyboardShortcutService
{
    /// <summary>Fires when undo is triggered.</summary>
    public event Action? UndoRequested;
    /// <summary>Fires when redo is triggered.</summary>
    public event Action? RedoRequested;

    /// <summary>Raises <see cref="UndoRequested"/>.</summary>
    public void TriggerUndo() => UndoRequested?.Invoke();
    /// <summary>Raises <see cref="RedoRequested"/>.</summary>
    public void TriggerRedo() => RedoRequested?.Invoke();
}
