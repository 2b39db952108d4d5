/*
 * Serves the root route as a page whose only rendered output is the document title, taken from the
 * localized "PAGE_HOME" string. It gives its base class a page id and an ownership record.
 */
namespace BeComponents.Pages;

using System;
using BeLocalize;
using BeComponents.Components;
using BeComponents.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

[Route("/")]
public class Home: BePageBase
{
   protected override void BuildRenderTree(RenderTreeBuilder __builder)
{
#pragma warning disable 219, 8073, 3016, 8604
#line hidden
// Sequence numbers 0 to 2 must stay fixed and increasing, because Blazor uses them to diff this
// output between renders.
__builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
__builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
    __builder2.AddContent(2, Loc["PAGE_HOME"]);
}
));
__builder.CloseComponent();
#pragma warning restore 219, 8073, 3016, 8604
#line default
}
/// <summary>
/// One instance, shared by every Home page, since Ownership returns it; its id matches PageId.
/// </summary>
private static readonly IPageOwnership _ownershipStatic = new
SimplePageOwnership("Start", Array.Empty<string>(), Array.Empty<(string, string)>(), null);

   [Inject]
   private IStringLocalizer<SharedResources> Loc { get; set; }
   protected override string PageId { get => "Start"; }
   protected override IPageOwnership Ownership { get => _ownershipStatic; }
}
