/*
 * Async culture change by name, plus a flag saying whether switching reloads the app.
 */
namespace BeComponents.Services;

public interface ICultureSwitcher
{
    bool ReloadsApp { get; }
    Task SwitchAsync(string culture);
}
