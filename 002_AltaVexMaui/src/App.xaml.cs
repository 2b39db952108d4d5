/*
 * Builds the versioned main window and, once its native WinUI window exists, asks the close guard
 * before closing and detaches the Blazor view afterwards.
 */
namespace AltaVex.Maui;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();
	}

	protected override Window CreateWindow(Microsoft.Maui.IActivationState? activationState)
	{
		var mainPage = new MainPage();
		var version = typeof(App).Assembly.GetName().Version?.ToString() ?? "";
		var window = new Window(mainPage)
		{
			Title = $"Be26 - {version}"
		};

		// Hook into the native window Closing event for the X button
		EventHandler? onHandlerChanged = null;
		onHandlerChanged = (s, e) =>
		{
			// Until a WinUI window backs it, wait for a later handler change.
			if (window.Handler?.PlatformView is Microsoft.UI.Xaml.Window nativeWindow)
			{
				// Unsubscribe so the closing hooks attach only once.
				window.HandlerChanged -= onHandlerChanged;
				var closeGuard = Microsoft.Maui.IPlatformApplication.Current?.Services.GetService<BeComponents.Services.AppCloseGuard>();
				bool closeConfirmed = false;
				nativeWindow.AppWindow.Closing += async (s, args) =>
				{
					if (closeConfirmed || closeGuard is null) return;
					// Cancel before the await, since the handler yields to the caller there; the
					// confirmed Close re-enters and passes through.
					args.Cancel = true;
					if (await closeGuard.CanCloseAsync())
					{
						closeConfirmed = true;
						nativeWindow.Close();
					}
				};
				nativeWindow.Closed += (s, args) =>
				{
					AltaVex.Maui.WinUI.App.NotifyClosing();
					mainPage.DisconnectBlazorHandler();
				};
			}
		};
		window.HandlerChanged += onHandlerChanged;

		return window;
	}
}
