using BeDoc;

namespace Help.Tests;

public class HelpTests
{
    [Fact]
    public async Task Content_source_reads_the_asked_language_falls_back_to_da_and_gives_null_when_missing()
    {
        string? danish = await new BeHelpContentSource("da").ReadTextAsync("tabelvisning.txt");
        var english = new BeHelpContentSource("en");

        Assert.Contains("tabel", danish);
        Assert.Equal(danish, await english.ReadTextAsync("tabelvisning.txt"));
        Assert.Null(await english.ReadTextAsync("findes-ikke.txt"));
    }
}
