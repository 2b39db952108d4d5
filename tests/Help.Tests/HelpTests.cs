/*
 * Tests the help content source and the HelpAnchor component. The source reads a text file for a
 * language, gives the Danish file when the English one is absent, and returns null when neither
 * exists. The anchor renders its child content and help text, and its button raises
 * HelpState.HighlightRequested with the anchor's id.
 */
using BeDoc;
using BuildHelp.Ui;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace Help.Tests;

public class HelpTests
{
    [Fact]
    public async Task Content_source_reads_the_asked_language_falls_back_to_da_and_gives_null_when_missing()
    {
        string? danish = await new BeHelpContentSource("da").ReadTextAsync("tabelvisning.txt");
        var english = new BeHelpContentSource("en");

        Assert.Contains("tabel", danish);
        // The English source returns the Danish text, which shows the fall back to da.
        Assert.Equal(danish, await english.ReadTextAsync("tabelvisning.txt"));
        Assert.Null(await english.ReadTextAsync("findes-ikke.txt"));
    }

    [Fact]
    public void Anchor_shows_its_content_and_asked_for_help_requests_highlight_of_its_id()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddBeHelp();
        string? highlighted = null;
        // Subscribed before rendering so the click's event is captured.
        ctx.Services.GetRequiredService<HelpState>().HighlightRequested += id => highlighted = id;

        var cut = ctx.Render<HelpAnchor>(p => p
            .Add(a => a.Id, "tabeloverfoersel")
            .Add(a => a.Title, "Tabeloverførsel")
            .AddChildContent("<button id=\"menu\">Menu</button>"));
        // Find throws when nothing matches, so this checks that the child content was rendered.
        cut.Find("#menu");
        cut.Find(".help-anchor-button").Click();

        Assert.Equal("tabeloverfoersel", highlighted);
        Assert.Contains("udklipsholderen", cut.Find(".help-anchor-text").TextContent);
    }
}
