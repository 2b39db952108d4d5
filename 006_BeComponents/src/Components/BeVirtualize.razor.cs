/*
 * Renders a list either directly or, once it grows past a threshold, through Blazor's Virtualize
 * so only the visible rows are rendered; ChildContent is the row template on both paths.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace BeComponents.Components;

public class BeVirtualize<TItem> : ComponentBase
{
    [Parameter, EditorRequired]
    public ICollection<TItem> Items { get; set; }

    [Parameter, EditorRequired]
    public RenderFragment<TItem> ChildContent { get; set; }

    [Parameter]
    public int Threshold { get; set; } = 200;

    [Parameter]
    public float ItemSize { get; set; } = 300.0f;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Strictly greater: with the default 200, 200 items render inline and 201 virtualize.
        // Items must be set, since Count is read here.
        if (Items.Count > Threshold)
        {
            builder.OpenComponent<Virtualize<TItem>>(0);
            builder.AddComponentParameter(1, nameof(Virtualize<TItem>.Items), Items);
            builder.AddComponentParameter(2, nameof(Virtualize<TItem>.ItemSize), ItemSize);
            // Twelve extra items are rendered beyond the visible area to reduce blank gaps while
            // scrolling.
            builder.AddComponentParameter(3, nameof(Virtualize<TItem>.OverscanCount), 12);
            builder.AddAttribute(4, nameof(Virtualize<TItem>.ChildContent),
                (RenderFragment<TItem>)(item => itemBuilder => itemBuilder.AddContent(5, ChildContent(item))));
            builder.CloseComponent();
            return;
        }

        foreach (var item in Items)
        {
            builder.AddContent(6, ChildContent(item));
        }
    }
}
