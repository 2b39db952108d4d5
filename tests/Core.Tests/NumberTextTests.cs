using System.Globalization;
using FenbeVan;

namespace Core.Tests;

public class NumberTextTests
{
    private static readonly CultureInfo Da = CultureInfo.GetCultureInfo("da-DK");
    private static readonly CultureInfo En = CultureInfo.InvariantCulture;

    [Theory]
    // both separators: the last one is the decimal mark
    [InlineData("1.234,5", "da-DK", "1234,5")]
    // several of one kind are grouping
    [InlineData("1.234.567", "da-DK", "1234567")]
    // a lone foreign separator with three digits after it is grouping
    [InlineData("1,234", "", "1234")]
    // a lone separator otherwise becomes the culture's decimal mark
    [InlineData(" 2 ,5 ", "", "2.5")]
    public void Normalize_reads_the_separators_as_its_comments_say(string input, string culture, string expected)
    {
        var c = culture == "" ? En : Da;
        Assert.Equal(expected, NumberText.Normalize(input, c));
    }

    [Fact]
    public void TryParse_parses_a_normalized_number_and_refuses_text()
    {
        Assert.True(NumberText.TryParse("1.234,5", Da, out var d));
        Assert.Equal(1234.5, d);
        Assert.False(NumberText.TryParse("abc", Da, out _));
    }
}
