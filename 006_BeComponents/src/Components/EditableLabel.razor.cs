/*
 * Displays a text value with a small edit button that opens a dialog for changing it. Opening
 * copies Value into a draft, and the text field edits only that draft. Save closes the dialog and
 * hands the draft to ValueChanged. Cancel, Escape or the dialog closing itself drop the draft. The
 * parent must write the new value back into Value for the display to change. After opening,
 * OnAfterRenderAsync focuses the field and selects its text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BeComponents.Components;

public class EditableLabel : ComponentBase
{
    /// <summary>
    /// SVG markup passed as the icon button's Icon instead of a named icon.
    /// </summary>
    private const string EditIcon =
        "<g transform=\"scale(0.09375)\"><path d=\"M227.31,73.37,182.63,28.68a16,16,0,0,0-22.63,0L36.69,152A15.86,15.86,0,0,0,32,163.31V208a16,16,0,0,0,16,16H92.69A15.86,15.86,0,0,0,104,219.31L227.31,96a16,16,0,0,0,0-22.63ZM92.69,208H48V163.31l88-88L180.69,120ZM192,108.68,147.31,64l24-24L216,84.68Z\"/></g>";

    [Parameter, EditorRequired]
    public string Value { get; set; } = "";

    [Parameter]
    public Typo Typo { get; set; } = Typo.body1;

    [Parameter, EditorRequired]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string Label { get; set; } = "Rediger";

    // Class only affects the surrounding text display, not the dialog.
    [Parameter]
    public string Class { get; set; }

    // When true, the displayed text is wrapped in <b>.
    [Parameter]
    public bool Bold { get; set; }

    [Parameter]
    public string Placeholder { get; set; } = "";

    /// <summary>
    /// A whitespace-only Value falls back to Placeholder when that is non-empty; otherwise Value is
    /// shown as it is, so Value " " with Placeholder "" displays a blank.
    /// </summary>
    private string DisplayText =>
        !string.IsNullOrWhiteSpace(Value)
            ? Value
            : Placeholder.Length > 0 ? Placeholder : Value;

    /// <summary>
    /// Working copy of the text while the dialog is open; it is discarded unless Save runs.
    /// </summary>
    private string _draft = "";
    /// <summary>
    /// Captured when the text field renders and never cleared afterwards, so after the first
    /// opening the wait loop in OnAfterRenderAsync ends at once.
    /// </summary>
    private MudTextField<string> _field;
    private bool _open;
    /// <summary>
    /// Set on open and consumed by the next OnAfterRenderAsync to focus and select the field once.
    /// </summary>
    private bool _shouldSelect;

    private void OpenDialog()
    {
        _draft = Value;
        _open = true;
        _shouldSelect = true;
    }

    private void Cancel()
    {
        _open = false;
    }

    private async Task Save()
    {
        _open = false;
        await ValueChanged.InvokeAsync(_draft);
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Immediate makes the field push every keystroke into the draft, so Enter saves the text
        // as typed.
        if (e.Key == "Enter")
        {
            await Save();
        }

        // Escape only closes; the draft is reset from Value on the next open.
        if (e.Key == "Escape")
        {
            Cancel();
        }
    }

    /// <summary>
    /// Shared by every instance; CloseOnEscapeKey lets the dialog close itself, which
    /// VisibleChanged then mirrors into _open.
    /// </summary>
    private static readonly DialogOptions _options = new()
    {
        MaxWidth = MaxWidth.Large,
        FullWidth = true,
        CloseOnEscapeKey = true,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class just leaves a trailing space.
        builder.AddAttribute(1, "class", "d-flex align-center gap-1 " + Class);
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
        {
            if (Bold)
            {
                text.OpenElement(5, "b");
                text.AddContent(6, DisplayText);
                text.CloseElement();
                return;
            }

            text.AddContent(7, DisplayText);
        }));
        builder.CloseComponent();

        builder.OpenElement(9, "span");
        // Stops the click from reaching onclick handlers on ancestor elements, so pressing the
        // edit button triggers nothing else.
        builder.AddEventStopPropagationAttribute(10, "onclick", true);
        builder.OpenComponent<MudIconButton>(11);
        builder.AddComponentParameter(12, "Icon", EditIcon);
        builder.AddComponentParameter(13, "Size", Size.Small);
        builder.AddComponentParameter(14, "Title", Label);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDialog));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<MudDialog>(17);
        builder.AddComponentParameter(18, "Options", _options);
        builder.AddComponentParameter(19, "Visible", _open);
        // Keeps _open in step when the dialog closes on its own; otherwise the next render would
        // pass Visible true again.
        builder.AddComponentParameter(20, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, visible => _open = visible));
        builder.AddAttribute(21, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(22);
            title.AddComponentParameter(23, "Typo", Typo.h6);
            title.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, Label)));
            title.CloseComponent();
        }));
        builder.AddAttribute(26, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(27, "div");
            // Key handling sits on a wrapping div so Enter and Escape reach OnKeyDown while the
            // text field has focus.
            content.AddAttribute(28, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            content.OpenComponent<MudTextField<string>>(29);
            content.AddComponentParameter(30, "AutoFocus", true);
            content.AddComponentParameter(31, "Label", Label);
            content.AddComponentParameter(32, "Variant", Variant.Outlined);
            content.AddComponentParameter(33, "Immediate", true);
            content.AddComponentParameter(34, "Value", _draft);
            content.AddComponentParameter(35, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _draft = value));
            content.AddComponentReferenceCapture(36, field => _field = (MudTextField<string>)field);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.AddAttribute(37, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(38);
            actions.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Annuller")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(43);
            actions.AddComponentParameter(44, "Color", Color.Primary);
            actions.AddComponentParameter(45, "Variant", Variant.Filled);
            actions.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "Gem")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shouldSelect)
        {
            // Cleared first so later renders, which also run this method, do not focus again.
            _shouldSelect = false;
            // Wait up to ~1 s for the dialog to mount, then give MudBlazor a
            // beat to wire the input ref before calling focus + select.
            for (var i = 0; i < 40 && _field is null; i++)
            {
                await Task.Delay(25);
            }

            // If the field never appears within the wait, focus and selection are skipped.
            if (_field is not null)
            {
                await Task.Delay(50);
                await _field.FocusAsync();
                await _field.SelectAsync();
            }
        }
    }
}
