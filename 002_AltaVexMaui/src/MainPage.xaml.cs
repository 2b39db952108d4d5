/*
 * Hosts the Blazor web view page and disconnects its handler on request.
 */
using BeComponents;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace AltaVex.Maui;

public partial class MainPage : ContentPage
{
	int _disconnected;

	public MainPage()
	{
		InitializeComponent();
	}

	internal void DisconnectBlazorHandler()
	{
		// Only the first call disconnects; later calls return.
		if (Interlocked.Exchange(ref _disconnected, 1) != 0) return;
		blazorWebView!.Handler?.DisconnectHandler();
	}
}
