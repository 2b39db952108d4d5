namespace BeComponents.Services;

/// <summary>No-op fallback for environments that don't set the window title.</summary>
public sealed class NullWindowTitleService : IWindowTitleService
{
    /// <summary>
    /// Intentionally ignores the title, so callers need no capability check.
    /// </summary>
    public void SetTitle(string title) { /* deliberately empty */ }
}
