/*
 * Stands in for auto-save: every call completes at once, stores nothing and reads back no entry.
 */
namespace BeComponents.Services;

public sealed class NullAutoSaveService : IAutoSaveService
{
	public Task SaveNowAsync() => Task.CompletedTask;
	public Task<AutoSaveEntry?> TryReadAsync() => Task.FromResult<AutoSaveEntry?>(null);
	public Task ClearAsync() => Task.CompletedTask;
}
