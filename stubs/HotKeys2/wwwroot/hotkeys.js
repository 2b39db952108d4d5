// Stand-in for Toolbelt.Blazor.HotKeys2's script: calls the .NET action bound to a key combination.
export function attach(dotnet) {
  const keys = [];
  const onKeyDown = e => {
    if (e.target.closest?.('input, textarea, select, [contenteditable="true"]')) return;
    const mods = (e.altKey ? 1 : 0) | (e.ctrlKey ? 2 : 0) | (e.shiftKey ? 4 : 0) | (e.metaKey ? 8 : 0);
    const index = keys.findIndex(k => k && k.code === e.code && k.mods === mods);
    if (index < 0) return;
    e.preventDefault();
    dotnet.invokeMethodAsync('Invoke', index);
  };
  document.addEventListener('keydown', onKeyDown);
  return {
    add: (index, mods, code) => { keys[index] = { mods, code }; },
    detach: () => document.removeEventListener('keydown', onKeyDown),
  };
}
