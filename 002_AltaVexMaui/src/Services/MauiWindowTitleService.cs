using System.Linq;
using BeComponents.Services;
using Microsoft.Maui.Controls;

namespace AltaVex.Maui.Services;

/// <summary>
/// Sets the native window title — on Windows the TITLE BAR text.
/// </summary>
public sealed class MauiWindowTitleService : IWindowTitleService
{
    public void SetTitle(string title)
    {
        // With no running application there is nothing to title, so the call is dropped.
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null) return;
        // The title is changed on the UI thread, and only the first window is renamed.
        dispatcher.Dispatch(() =>
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window is not null) window.Title = title;
        });
    }
}
