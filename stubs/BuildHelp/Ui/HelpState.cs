// Stand-in for BuildHelp.Ui.HelpState of the help library BuildHelp (not in the repo, not served):
// the highlight request that BePageBase listens to.
namespace BuildHelp.Ui;

public sealed class HelpState
{
    /// <summary>Raised with the anchor Id whose help is shown, so the page can reveal that anchor.</summary>
    public event Action<string>? HighlightRequested;

    public void RequestHighlight(string anchorId) => HighlightRequested?.Invoke(anchorId);
}
