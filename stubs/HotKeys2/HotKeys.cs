// Stand-in for Toolbelt.Blazor.HotKeys2 (not served): AddHotKeys2(), HotKeys.CreateContext() and
// HotKeysContext.Add(ModCode, Code, action). The page's keydown events reach the bound actions
// through the script wwwroot/hotkeys.js; as in the library, keys typed into a text field are left
// to the field.
using Microsoft.JSInterop;
using Toolbelt.Blazor.HotKeys2;

namespace Toolbelt.Blazor.HotKeys2
{
    [Flags]
    public enum ModCode { None = 0, Alt = 1, Ctrl = 2, Shift = 4, Meta = 8 }

    /// <summary>A key by its place on the keyboard (KeyboardEvent.code).</summary>
    public readonly record struct Code(string Value)
    {
        public static readonly Code Y = new("KeyY");
        public static readonly Code Z = new("KeyZ");
    }

    public class HotKeys(IJSRuntime js)
    {
        public HotKeysContext CreateContext() => new(js);
    }

    public sealed class HotKeysContext : IDisposable
    {
        readonly List<Action> _actions = new();
        readonly DotNetObjectReference<HotKeysContext> _self;
        readonly Task<IJSObjectReference> _keys;

        internal HotKeysContext(IJSRuntime js)
        {
            _self = DotNetObjectReference.Create(this);
            _keys = AttachAsync(js);
        }

        async Task<IJSObjectReference> AttachAsync(IJSRuntime js)
        {
            var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/Toolbelt.Blazor.HotKeys2/hotkeys.js");
            return await module.InvokeAsync<IJSObjectReference>("attach", _self);
        }

        public HotKeysContext Add(ModCode modifiers, Code code, Action action)
        {
            _actions.Add(action);
            _ = AddAsync(_actions.Count - 1, modifiers, code);
            return this;
        }

        async Task AddAsync(int index, ModCode modifiers, Code code) =>
            await (await _keys).InvokeVoidAsync("add", index, (int)modifiers, code.Value);

        [JSInvokable]
        public void Invoke(int index) => _actions[index]();

        public void Dispose() => _ = DetachAsync();

        async Task DetachAsync()
        {
            try { await (await _keys).InvokeVoidAsync("detach"); }
            catch (JSDisconnectedException) { } // the page is gone, and its listener with it
            _self.Dispose();
        }
    }
}

namespace Toolbelt.Blazor.Extensions.DependencyInjection
{
    using Microsoft.Extensions.DependencyInjection;

    public static class HotKeys2ServiceCollectionExtensions
    {
        public static IServiceCollection AddHotKeys2(this IServiceCollection services) => services.AddScoped<HotKeys>();
    }
}
