/*
 * Async contract for writing text to, and reading text from, the clipboard.
 */
namespace BeComponents.Services;

public interface IClipboardService
{
    Task SetTextAsync(string text);
    Task<string> GetTextAsync();
}
