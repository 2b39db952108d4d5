using Microsoft.Maui.StandIn;

namespace App.Tests;

/// <summary>The program started as Program.cs starts it, on a thread of its own that is its UI thread.</summary>
sealed class RunningApp
{
    readonly Thread _thread;
    Exception? _failure;

    RunningApp() => _thread = new Thread(() =>
    {
        try { Microsoft.UI.Xaml.Application.Start(_ => new AltaVex.Maui.WinUI.App()); }
        catch (Exception e) { _failure = e; }
    }) { IsBackground = true };

    public Window Window { get; private set; } = null!;
    public IServiceProvider Services => IPlatformApplication.Current!.Services;
    public Microsoft.UI.Xaml.Window NativeWindow => (Microsoft.UI.Xaml.Window)Window.Handler!.PlatformView!;
    public bool IsRunning => _thread.IsAlive;

    public static async Task<RunningApp> StartAsync()
    {
        var previous = UiLoop.Current;
        var app = new RunningApp();
        app._thread.Start();
        for (var i = 0; UiLoop.Current == previous && app._thread.IsAlive && i < 500; i++) await Task.Delay(20);
        // Queued behind the launch, so the window is there when this runs.
        try { app.Window = await OnUi(() => Application.Current!.Windows[0]); }
        catch (TimeoutException) when (app._failure is not null) { throw app._failure; } // the launch failed
        return app;
    }

    /// <summary>What the title bar's X button (or SIGTERM) does; true when the program has ended.</summary>
    public async Task<bool> CloseAsync()
    {
        await OnUi(() => { NativeWindow.AppWindow.RequestClose(); return 0; });
        await Task.Delay(300);
        var ended = _thread.Join(TimeSpan.FromSeconds(3));
        if (_failure is not null) throw _failure;
        return ended;
    }

    public static async Task<T> OnUi<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        UiLoop.Current!.Dispatch(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception e) { done.SetException(e); }
        });
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }
}
