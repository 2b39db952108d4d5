// Stand-in for the public surface of Microsoft.AspNetCore.Components.WebView.Maui (not served):
// BlazorWebView, RootComponent and AddMauiBlazorWebView(). Its handler (BrowserTab.cs) shows the
// web view in a browser tab instead of WebView2.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.StandIn;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : Microsoft.Maui.Controls.View
    {
        public string? HostPage { get; set; }
        public RootComponentsCollection RootComponents { get; } = new();
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent>;

    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddBlazorWebView();
            services.ConfigureMauiHandlers(h => h.AddHandler<BlazorWebView, BlazorWebViewHandler>());
            // The Windows platform's Essentials and alerts, as the app's services see them.
            StandInEssentials.AddTo(services);
            return services;
        }
    }
}
