namespace BeComponents.Services;

/// <summary>
/// Singleton that holds the app-wide close guard.
/// Any component can register a handler that returns true (allow) or false (block) when close is requested.
/// </summary>
public sealed class AppCloseGuard
{
    /// <summary>
    /// Only one handler is kept; registering again replaces the previous one.
    /// </summary>
    private Func<Task<bool>>? _handler;

    public void Register(Func<Task<bool>> handler) => _handler = handler;

    public void Unregister(Func<Task<bool>> handler)
    {
        // Removes the handler only if it is the registered one, so a stale owner cannot clear a
        // newer guard.
        if (_handler == handler)
            _handler = null;
    }

    /// <summary>
    /// Returns true if the app may close (no guard registered or guard returns true).
    /// </summary>
    public Task<bool> CanCloseAsync() => _handler?.Invoke() ?? Task.FromResult(true);
}
