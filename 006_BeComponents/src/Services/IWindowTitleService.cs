/*
 * Single synchronous operation that sets the window title to the given text.
 */
namespace BeComponents.Services;

public interface IWindowTitleService
{
    void SetTitle(string title);
}
