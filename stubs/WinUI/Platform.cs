// Stand-in for MAUI's Windows platform (Microsoft.Maui.MauiWinUIApplication and the UI thread it
// runs on): it makes the Essentials ready, calls CreateMauiApp(), has the app create its window,
// gives the window and its views handlers (a BlazorWebView gets the handler it registered), and runs
// the UI loop until the window has closed. SIGTERM and Ctrl+C ask the window to close.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.StandIn;

namespace Microsoft.Maui
{
    public abstract class MauiWinUIApplication : Microsoft.UI.Xaml.Application, IPlatformApplication
    {
        public IServiceProvider Services { get; protected set; } = null!;
        public IApplication Application { get; protected set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        /// <summary>What WinUI generates from the head's App.xaml, which declares no resources.</summary>
        protected void InitializeComponent() { }

        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            IPlatformApplication.Current = this;
            StandInEssentials.MakeReady();
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            var context = new MauiContext(Services);
            var window = Application.CreateWindow(new ActivationState(context));
            StandInPlatform.Show(window, context);
        }
    }
}

namespace Microsoft.Maui.StandIn
{
    static class StandInPlatform
    {
        internal static void Show(IWindow window, IMauiContext context)
        {
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            foreach (var child in ((IVisualTreeElement)window).GetVisualChildren())
                if (child is IView view) Attach(view, context);
            window.Created();
            window.Activated();
        }

        /// <summary>
        /// Every view gets a handler, or MAUI queues alerts and changes for a platform that never comes.
        /// MAUI's own handlers need the real platform views, so those views get a blank one.
        /// </summary>
        static void Attach(IView view, IMauiContext context)
        {
            if (view.Handler is null)
            {
                var handler = context.Handlers.GetHandler(view.GetType()) as IViewHandler;
                if (handler is null || handler.GetType().Assembly.GetName().Name!.StartsWith("Microsoft.Maui"))
                    handler = new BlankViewHandler();
                handler.SetMauiContext(context);
                view.Handler = handler;
            }
            foreach (var child in ((IVisualTreeElement)view).GetVisualChildren())
                if (child is IView v) Attach(v, context);
        }
    }

    sealed class BlankViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, BlankViewHandler>())
    {
        protected override object CreatePlatformView() => new();
    }

    sealed class WindowHandler() : ElementHandler<IWindow, Microsoft.UI.Xaml.Window>(Mapper)
    {
        static readonly PropertyMapper<IWindow, WindowHandler> Mapper = new()
        {
            [nameof(IWindow.Title)] = (h, w) => h.PlatformView.Title = w.Title ?? "",
        };

        readonly List<PosixSignalRegistration> _signals = new();

        protected override Microsoft.UI.Xaml.Window CreatePlatformElement() => new();

        protected override void ConnectHandler(Microsoft.UI.Xaml.Window platformView)
        {
            var loop = UiLoop.Current!;
            foreach (var signal in new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT })
                _signals.Add(PosixSignalRegistration.Create(signal, c =>
                {
                    c.Cancel = true;
                    loop.Dispatch(platformView.AppWindow.RequestClose);
                }));
            platformView.Gone += () =>
            {
                _signals.ForEach(s => s.Dispose());
                VirtualView.Destroying();
                Microsoft.UI.Xaml.Application.Current.Exit();
            };
        }
    }

    /// <summary>The UI thread: a queue of work run in order on the thread that started the app.</summary>
    public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> _queue = new();
        readonly Thread _thread = Thread.CurrentThread;
        Func<Exception, bool> _onUnhandled = _ => false;
        bool _stopped;

        public static UiLoop? Current { get; private set; }

        /// <summary>The first work is queued before the loop is seen, so it runs before any other.</summary>
        internal static UiLoop StartOnThisThread(Action first)
        {
            var loop = new UiLoop();
            loop.Dispatch(first);
            Current = loop;
            SetSynchronizationContext(loop);
            // Before CreateMauiApp, so MAUI's MainThread and dispatchers use this loop.
            DispatcherProvider.SetCurrent(loop);
            return loop;
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LoopTimer(this);

        public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

        public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!IsDispatchRequired) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Dispatch(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Run(Func<Exception, bool> onUnhandled)
        {
            _onUnhandled = onUnhandled;
            while (!_stopped && _queue.TryTake(out var action, Timeout.Infinite))
                RunOne(action);
        }

        /// <summary>Runs queued work while waiting, so a wait on the UI thread for work queued to it ends.</summary>
        public bool WaitPumping(Task task, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!task.IsCompleted && DateTime.UtcNow < end)
                if (_queue.TryTake(out var action, 20))
                    RunOne(action);
            return task.IsCompleted;
        }

        internal void Stop()
        {
            _stopped = true;
            Dispatch(() => { });
        }

        void RunOne(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                // Logged even when handled: the head hides exceptions while closing.
                Console.Error.WriteLine($"Unhandled exception on the UI thread: {e}");
                if (!_onUnhandled(e)) throw;
            }
        }

        sealed class LoopTimer(UiLoop loop) : IDispatcherTimer
        {
            Timer? _timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer is not null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                _timer = new Timer(_ => loop.Dispatch(() =>
                {
                    if (!IsRepeating) Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
