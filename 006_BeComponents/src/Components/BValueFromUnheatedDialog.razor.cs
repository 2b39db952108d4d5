/*
 * Shows a dialog that lists unheated spaces in a table and returns the b factor of the row the
 * user clicks. It has to be opened through MudBlazor's dialog service, because Cancel and Select
 * both act on the cascaded dialog instance. The title, table and cancel action are built by hand.
 * Each row shows the name, Hi, Hu and the value from ComputeBFactor. A row click goes to Select,
 * which closes the dialog with that value as an Ok result.
 */
using FenbeVan.Model;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Components;

public class BValueFromUnheatedDialog : ComponentBase
{
    /// <summary>
    /// Inline style shared by the three numeric header and data cells so their values line up on
    /// the right.
    /// </summary>
    private const string RightAlign = "text-align:right";

    [Inject]
    private IStringLocalizer<SharedResources> Loc { get; set; }

    /// <summary>
    /// Supplied by the dialog host; without it Cancel and Select have no instance to close.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Rows of the table; the empty default renders a table with no rows.
    /// </summary>
    [Parameter]
    public IReadOnlyList<UnheatedSpaceWrapper> Spaces { get; set; } = [];

    /// <summary>
    /// Closes the dialog as canceled, so the caller receives no b factor.
    /// </summary>
    private void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// The caller gets the freshly computed factor, not the space itself; a null item leaves the
    /// dialog open.
    /// </summary>
    private void Select(UnheatedSpaceWrapper space)
    {
        if (space is null)
        {
            return;
        }

        MudDialog.Close(DialogResult.Ok(space.ComputeBFactor()));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
                text.AddContent(5, Loc["DIALOG_SELECT_B_TITLE"].Value)));
            title.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTable<UnheatedSpaceWrapper>>(7);
            content.AddComponentParameter(8, "Items", (IEnumerable<UnheatedSpaceWrapper>)Spaces);
            content.AddComponentParameter(9, "Dense", true);
            content.AddComponentParameter(10, "Hover", true);
            // Clicking anywhere on a row selects it; there is no separate select button.
            content.AddComponentParameter(11, "OnRowClick",
                EventCallback.Factory.Create<TableRowClickEventArgs<UnheatedSpaceWrapper>>(this, e => Select(e.Item)));
            content.AddAttribute(12, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(13);
                header.AddAttribute(14, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(15, Loc["DIALOG_SELECT_B_HEADER"].Value)));
                header.CloseComponent();

                header.OpenComponent<MudTh>(17);
                header.AddComponentParameter(18, "Style", RightAlign);
                header.AddAttribute(19, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(20, "Hi (W/K)")));
                header.CloseComponent();

                header.OpenComponent<MudTh>(22);
                header.AddComponentParameter(23, "Style", RightAlign);
                header.AddAttribute(24, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(25, "Hu (W/K)")));
                header.CloseComponent();

                header.OpenComponent<MudTh>(27);
                header.AddComponentParameter(28, "Style", RightAlign);
                header.AddAttribute(29, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(30, Loc["FIELD_OPAQUE_B"].Value)));
                header.CloseComponent();
            }));
            // Cells must stay in the same order as the four header cells above so each value sits
            // under its heading.
            content.AddAttribute(31, "RowTemplate", (RenderFragment<UnheatedSpaceWrapper>)(context => row =>
            {
                row.OpenComponent<MudTd>(32);
                row.AddAttribute(33, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(34, string.IsNullOrEmpty(context.Name) ? "—" : context.Name)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(36);
                row.AddComponentParameter(37, "Style", RightAlign);
                row.AddAttribute(38, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(39, context.Hi.ToString("F1"))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(41);
                row.AddComponentParameter(42, "Style", RightAlign);
                row.AddAttribute(43, "ChildContent", (RenderFragment)(cell =>
                    cell.AddContent(44, context.Hu.ToString("F1"))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(46);
                row.AddComponentParameter(47, "Style", RightAlign);
                row.AddAttribute(48, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(49, "b");
                    // Shown rounded to three decimals in bold, so 0.5 appears as 0.500; Select
                    // still returns the unrounded value.
                    cell.AddContent(50, context.ComputeBFactor().ToString("F3"));
                    cell.CloseElement();
                }));
                row.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(51, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(52);
            // The only action; closing without choosing a row goes through Cancel.
            actions.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(54, "ChildContent", (RenderFragment)(text =>
                text.AddContent(55, Loc["BTN_CANCEL"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
