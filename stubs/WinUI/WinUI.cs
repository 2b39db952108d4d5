// Stand-in for the WinUI 3 types the app's head calls (Microsoft.UI.Xaml.Application and Window,
// Microsoft.UI.Windowing.AppWindow, Windows.Foundation.TypedEventHandler). There is no native
// window: the MAUI window is shown by its BlazorWebView in a browser tab, and closing it is asked
// for with SIGTERM or Ctrl+C, which go through AppWindow.Closing as the title bar's X button does.
using Microsoft.Maui.StandIn;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.UI.Dispatching
{
    /// <summary>The UI thread's queue. WinUI's head imports this namespace and calls nothing of it.</summary>
    public sealed class DispatcherQueue;
}

namespace Microsoft.UI.Windowing
{
    using Windows.Foundation;

    public sealed class AppWindowClosingEventArgs
    {
        public bool Cancel { get; set; }
    }

    public sealed class AppWindow
    {
        readonly Microsoft.UI.Xaml.Window _window;

        internal AppWindow(Microsoft.UI.Xaml.Window window) => _window = window;

        public event TypedEventHandler<AppWindow, AppWindowClosingEventArgs>? Closing;

        /// <summary>What the title bar's X button does: ask the handlers, then close unless one cancelled.</summary>
        public void RequestClose()
        {
            var args = new AppWindowClosingEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel) _window.Close();
        }
    }
}

namespace Microsoft.UI.Xaml
{
    using Windows.Foundation;

    public sealed class WindowEventArgs;

    public class Window
    {
        bool _closed;
        string _title = "";

        public Window() => AppWindow = new Microsoft.UI.Windowing.AppWindow(this);

        public Microsoft.UI.Windowing.AppWindow AppWindow { get; }

        /// <summary>There is no title bar: a new title is printed.</summary>
        public string Title
        {
            get => _title;
            set { if (_title != value) Console.WriteLine($"[window] {_title = value}"); }
        }

        public event TypedEventHandler<object, WindowEventArgs>? Closed;

        /// <summary>Raised by the platform after Closed's handlers, when the window is gone.</summary>
        internal event Action? Gone;

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            Closed?.Invoke(this, new WindowEventArgs());
            Gone?.Invoke();
        }
    }

    public sealed class UnhandledExceptionEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e);

    public sealed class ApplicationInitializationCallbackParams;

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public sealed class LaunchActivatedEventArgs;

    public class Application
    {
        public static Application Current { get; private set; } = null!;

        protected Application() => Current = this;

        public event UnhandledExceptionEventHandler? UnhandledException;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args) { }

        /// <summary>
        /// What WinUI's generated Main does: makes this thread the UI thread, creates the app, launches
        /// it and runs the UI loop until the last window has closed.
        /// </summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            var loop = UiLoop.StartOnThisThread(() => Current.OnLaunched(new LaunchActivatedEventArgs()));
            callback(new ApplicationInitializationCallbackParams());
            loop.Run(Current.OnUnhandled);
        }

        /// <summary>Ends the UI loop, as WinUI does when the app exits.</summary>
        public void Exit() => UiLoop.Current?.Stop();

        bool OnUnhandled(Exception e)
        {
            var args = new UnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }
}
