/*
 * Shows a MudBlazor dialog with a caller-supplied undo conflict reason and a localized
 * explanation, and lets the user cancel or apply anyway. BuildRenderTree builds the markup by
 * hand: it opens a MudDialog and passes it three fragments for title, content and actions. The
 * answer goes back through the cascaded dialog instance: Cancel cancels it, and ApplyAnyway closes
 * it with an Ok result of true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using BeLocalize;

namespace BeComponents.Components;

public class UndoConflictDialog : ComponentBase
{
    /// <summary>
    /// Inline SVG markup, passed straight to MudIcon as its Icon value.
    /// </summary>
    private const string WarningIcon = "<g transform=\"scale(0.09375)\"><path d=\"M236.8,188.09,149.35,36.22h0a24.76,24.76,0,0,0-42.7,0L19.2,188.09a23.51,23.51,0,0,0,0,23.72A24.35,24.35,0,0,0,40.55,224h174.9a24.35,24.35,0,0,0,21.33-12.19A23.51,23.51,0,0,0,236.8,188.09ZM222.93,203.8a8.5,8.5,0,0,1-7.48,4.2H40.55a8.5,8.5,0,0,1-7.48-4.2,7.59,7.59,0,0,1,0-7.72L120.52,44.21a8.75,8.75,0,0,1,15,0l87.45,151.87A7.59,7.59,0,0,1,222.93,203.8ZM120,144V104a8,8,0,0,1,16,0v40a8,8,0,0,1-16,0Zm20,36a12,12,0,1,1-12-12A12,12,0,0,1,140,180Z\"/></g>";

    /// <summary>
    /// Cascaded from the enclosing dialog host. Both button handlers call it, so the component must
    /// be shown as a dialog for the buttons to work.
    /// </summary>
    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;
    /// <summary>
    /// Rendered with AddContent, so it appears as encoded text rather than markup. An empty value
    /// gives an empty first paragraph.
    /// </summary>
    [Parameter] public string Reason { get; set; } = "";

    private void Cancel() => MudDialog.Cancel();
    /// <summary>
    /// The result carries true, while Cancel gives a canceled result, which lets the caller tell
    /// the two choices apart.
    /// </summary>
    private void ApplyAnyway() => MudDialog.Close(DialogResult.Ok(true));

    /// <summary>
    /// Sequence numbers run from 0 to 33 across all fragments in a fixed, increasing order so
    /// render diffing can match frames. Edits should keep each number unique and in order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(11, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(22, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(5);
            title.AddComponentParameter(6, "Icon", WarningIcon);
            title.AddComponentParameter(7, "Color", Color.Warning);
            title.AddComponentParameter(8, "Class", "mr-2");
            title.CloseComponent();
            // Whitespace markup between the icon and the title text.
            title.AddMarkupContent(9, "\r\n            ");
            title.AddContent(10, Loc["DLG_UNDO_CONFLICT_TITLE"].Value);
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(reason => reason.AddContent(14, Reason)));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n        ");
        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Class", "mt-2");
        builder.AddComponentParameter(18, "Typo", Typo.body2);
        builder.AddComponentParameter(19, "Color", Color.Secondary);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, Loc["DLG_UNDO_CONFLICT_TEXT"].Value)));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(23);
        // Creating the callback with this as receiver makes this component re-render after the
        // click.
        builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(label => label.AddContent(26, Loc["BTN_CANCEL"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\r\n        ");
        // The filled warning style marks the apply action as the prominent, risky choice.
        builder.OpenComponent<MudButton>(28);
        builder.AddComponentParameter(29, "Color", Color.Warning);
        builder.AddComponentParameter(30, "Variant", Variant.Filled);
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAnyway));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(label => label.AddContent(33, Loc["BTN_APPLY_ANYWAY"].Value)));
        builder.CloseComponent();
    }
}
