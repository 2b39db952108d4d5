// Stand-in for the WebView2 handler of Microsoft.AspNetCore.Components.WebView.Maui: the web view is
// a browser tab. A loopback web server serves the host page and the static web assets through a
// WebViewManager of the served Microsoft.AspNetCore.Components.WebView package, over the app's own
// services; the tab and the manager talk over a WebSocket, and a script put into the host page gives
// blazor.webview.js the window.external.sendMessage/receiveMessage that WebView2 gives it.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.StandIn;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public sealed class BlazorWebViewHandler()
    : ViewHandler<BlazorWebView, BrowserTab>(new PropertyMapper<BlazorWebView, BlazorWebViewHandler>())
{
    protected override BrowserTab CreatePlatformView() => new();

    protected override void ConnectHandler(BrowserTab tab) => tab.Start(VirtualView, MauiContext!.Services);

    protected override void DisconnectHandler(BrowserTab tab) => tab.Stop();
}

public sealed class BrowserTab
{
    const string IpcPath = "/_standin/ipc";

    readonly Channel<string> _outbox = Channel.CreateUnbounded<string>();
    WebApplication? _web;
    Manager? _manager;
    Uri _baseUri = null!;
    WebSocket? _socket;

    internal void Start(BlazorWebView view, IServiceProvider services)
    {
        // Paths as MAUI takes them: the host page's folder under the app is the content root.
        var hostPage = view.HostPage ?? "wwwroot/index.html";
        var root = Path.Combine(AppContext.BaseDirectory, Path.GetDirectoryName(hostPage) ?? "");
        IFileProvider files = Directory.Exists(root) ? new PhysicalFileProvider(root) : new NullFileProvider();

        var port = services.GetService<IConfiguration>()?["StandIn:Port"] ?? "0";
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // The window's close flow ends the server; the host's own Ctrl+C handling would race it.
        builder.Services.AddSingleton<IHostLifetime, NoSignalsLifetime>();
        _web = builder.Build();
        _web.UseWebSockets();
        _web.Run(ServeAsync);
        Task.Run(() => _web.StartAsync()).GetAwaiter().GetResult();
        _baseUri = new Uri(_web.Urls.First().TrimEnd('/') + "/");

        _manager = new Manager(this, services, new UiThreadDispatcher(view.Dispatcher), _baseUri, files, Path.GetFileName(hostPage));
        foreach (var component in view.RootComponents)
            _ = _manager.Dispatcher.InvokeAsync(() => _manager.AddRootComponentAsync(component.ComponentType!, component.Selector!, ParameterView.Empty));
        // Always opens "/"; the real handler navigates to the view's StartPath, which this stub's
        // BlazorWebView does not have.
        _manager.Navigate("/");
        _ = Task.Run(PumpAsync);
        Console.WriteLine($"The window is a browser tab: open {_baseUri} in a browser.");
    }

    internal void Stop()
    {
        if (_manager is null) return;
        // Dispose before the socket closes: components' JS interop waits for the page to answer.
        // On the UI thread the disposal needs the loop to go on, and a closed tab never answers.
        var disposed = _manager.DisposeAsync().AsTask();
        var loop = UiLoop.Current;
        if (loop is { IsDispatchRequired: false }) loop.WaitPumping(disposed, TimeSpan.FromSeconds(3));
        else disposed.Wait(TimeSpan.FromSeconds(3));
        _manager = null;
        _outbox.Writer.TryComplete();
        Task.Run(async () =>
        {
            if (_socket is { State: WebSocketState.Open } s)
                await s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed", default);
            await _web!.StopAsync();
        }).Wait(TimeSpan.FromSeconds(3));
    }

    async Task ServeAsync(HttpContext context)
    {
        if (context.Request.Path == IpcPath && context.WebSockets.IsWebSocketRequest)
        {
            await ReceiveAsync(await context.WebSockets.AcceptWebSocketAsync());
            return;
        }
        // Files are looked up by their path alone, so a query string (?v=...) is dropped.
        var uri = _baseUri + context.Request.Path.Value!.TrimStart('/');
        // Falls back on the host page for any request whose Accept header names text/html, where
        // the WebView2 handler falls back only for paths whose last segment has no file extension.
        var html = context.Request.Headers.Accept.ToString().Contains("text/html");
        if (_manager is null || !_manager.TryGet(uri, html, out var status, out var content, out var headers))
        {
            context.Response.StatusCode = 404;
            await context.Response.WriteAsync("Not found");
            return;
        }
        context.Response.StatusCode = status;
        foreach (var (name, value) in headers)
            if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                context.Response.Headers[name] = value;
        await using (content)
        {
            if (context.Response.ContentType?.StartsWith("text/html") == true)
            {
                var page = await new StreamReader(content).ReadToEndAsync();
                var head = page.IndexOf("<head>", StringComparison.OrdinalIgnoreCase);
                await context.Response.WriteAsync(head < 0 ? BridgeScript + page : page.Insert(head + 6, BridgeScript));
            }
            else await content.CopyToAsync(context.Response.Body);
        }
    }

    /// <summary>The latest tab to connect is the window's; a reload attaches the page anew.</summary>
    async Task ReceiveAsync(WebSocket socket)
    {
        _socket = socket;
        var buffer = new byte[64 * 1024];
        using var message = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, default);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                // Every message gets the base URI as its source, whichever tab sent it, where
                // WebView2 reports the source of the page that posted it.
                _manager?.Receive(_baseUri, Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
            }
        }
        catch (WebSocketException) { } // the tab went away
    }

    void Send(string message) => _outbox.Writer.TryWrite(message);

    async Task PumpAsync()
    {
        await foreach (var message in _outbox.Reader.ReadAllAsync())
        {
            if (_socket is not { State: WebSocketState.Open } socket) continue;
            try { await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default); }
            catch (WebSocketException) { }
        }
    }

    const string BridgeScript = """
        <script>
        (() => {
          const ws = new WebSocket(`ws://${location.host}/_standin/ipc`), waiting = [];
          let receive = () => {};
          ws.onopen = () => waiting.splice(0).forEach(m => ws.send(m));
          ws.onmessage = e => e.data.startsWith('__standin:nav:') ? location.href = e.data.substring(14) : receive(e.data);
          ws.onclose = () => document.title = '(closed) ' + document.title;
          window.external = { sendMessage: m => ws.readyState === 1 ? ws.send(m) : waiting.push(m), receiveMessage: cb => receive = cb };
          // blazor.webview.js starts itself unless its tag says autostart="false", as MAUI pages do.
          document.addEventListener('DOMContentLoaded', () => {
            if (document.querySelector('script[src*="blazor.webview.js"][autostart="false"]')) Blazor.start();
          });
        })();
        </script>
        """;

    sealed class Manager(BrowserTab tab, IServiceProvider services, Dispatcher dispatcher, Uri baseUri, IFileProvider files, string hostPage)
        : WebViewManager(services, dispatcher, baseUri, files, new JSComponentConfigurationStore(), hostPage)
    {
        /// <summary>
        /// Navigation is a message that the bridge script turns into a location.href change, where
        /// the WebView2 handler sets the control's Source.
        /// </summary>
        protected override void NavigateCore(Uri absoluteUri) => tab.Send("__standin:nav:" + absoluteUri);

        protected override void SendMessage(string message) => tab.Send(message);

        public void Receive(Uri source, string message) => MessageReceived(source, message);

        public bool TryGet(string uri, bool fallbackOnHostPage, out int status, out Stream content, out IDictionary<string, string> headers) =>
            TryGetResponseContent(uri, fallbackOnHostPage, out status, out _, out content, out headers);
    }

    sealed class NoSignalsLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}

/// <summary>Runs Blazor on the UI thread, as MAUI does.</summary>
sealed class UiThreadDispatcher(Microsoft.Maui.Dispatching.IDispatcher ui) : Dispatcher
{
    public override bool CheckAccess() => !ui.IsDispatchRequired;

    public override Task InvokeAsync(Action work) => RunAsync(() => { work(); return Task.FromResult(0); });
    public override Task InvokeAsync(Func<Task> work) => RunAsync(async () => { await work(); return 0; });
    public override Task<T> InvokeAsync<T>(Func<T> work) => RunAsync(() => Task.FromResult(work()));
    public override Task<T> InvokeAsync<T>(Func<Task<T>> work) => RunAsync(work);

    Task<T> RunAsync<T>(Func<Task<T>> work)
    {
        if (CheckAccess())
        {
            try { return work(); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        ui.Dispatch(async () =>
        {
            try { done.SetResult(await work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task;
    }
}
