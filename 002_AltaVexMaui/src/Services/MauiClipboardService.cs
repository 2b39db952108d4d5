using BeComponents.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace AltaVex.Maui.Services;

/// <summary>
/// The system clipboard through MAUI Essentials, text only.
/// </summary>
public sealed class MauiClipboardService : IClipboardService
{
    public Task SetTextAsync(string text) => Clipboard.Default.SetTextAsync(text);

    /// <summary>An empty clipboard reads as an empty string.</summary>
    public async Task<string> GetTextAsync() => await Clipboard.Default.GetTextAsync() ?? "";
}
