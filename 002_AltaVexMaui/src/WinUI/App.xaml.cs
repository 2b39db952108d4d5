using AltaVex.Maui.Services;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

// To learn more about WinUI MAUI, visit https://docs.microsoft.com/en-us/dotnet/maui/platform-integration/

namespace AltaVex.Maui.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// True once the native window is closing. XAML resources (MudBlazor theme
    /// provider, dialog services) can be disposed during WebView2 teardown and
    /// surface a late "not registered in the current thread" marshalling
    /// exception on the UI thread — swallow it instead of crashing during exit.
    /// </summary>
    internal static bool IsClosing { get; private set; }

    /// <summary>
    /// Must be called before window teardown starts, or exceptions thrown while closing will still
    /// crash the app.
    /// </summary>
    internal static void NotifyClosing() => IsClosing = true;

    /// <summary>
    /// Initializes the singleton application object. This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        this.InitializeComponent();
        this.UnhandledException += (_, e) =>
        {
            // Only exceptions during closing are swallowed; in normal running they are left
            // unhandled.
            if (IsClosing)
                e.Handled = true;
        };
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
