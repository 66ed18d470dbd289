using System;
using System.Linq;
using Xunit;

public class JsonTokenizerTests
{
    private static string[] ReadAll(JsonTokenizer tokenizer, int count)
    {
        return Enumerable.Range(0, count).Select(_ => tokenizer.ParseElement().Text).ToArray();
    }

    [Fact]
    public void KeysValuesAndBracesAreTokensAndEscapesKeepTheirLetter()
    {
        JsonTokenizer tokenizer = new JsonTokenizer("\"apps\" {\n\t\"271590\" \"-a \\\"b\\\" \\\\ \\n\" }", true);

        Assert.Equal(new[] { "\"apps\"", "{", "\"271590\"", "\"-a \"b\" \\ n\"", "}" }, ReadAll(tokenizer, 5));
    }

    [Fact]
    public void AnUnknownEscapeCountsBothOfItsCharacters()
    {
        Assert.Equal(new[] { "\"ab\"", "}" }, ReadAll(new JsonTokenizer("\"a\\xb\" }", true), 2));
    }

    [Fact]
    public void SkippingStopsAtTheLastBlankOfTheText()
    {
        Assert.Equal(new[] { "}", "\n" }, ReadAll(new JsonTokenizer("} \n", true), 2));
    }

    [Fact]
    public void WithoutSkippingEachBlankIsItsOwnToken()
    {
        JsonTokenizer tokenizer = new JsonTokenizer("{ \"a\"\t}", false);

        Assert.Equal(new[] { "{", " ", "\"a\"", "\t", "}" }, ReadAll(tokenizer, 5));
    }

    [Fact]
    public void PeekRestoresItsPlaceButKeepsTheToken()
    {
        JsonTokenizer tokenizer = new JsonTokenizer("\"k\" { }", true);
        tokenizer.ParseElement();

        Assert.Equal("{", tokenizer.ReadElement().Text);
        Assert.Equal("{", tokenizer.ParseElement().Text);
        Assert.Equal("}", tokenizer.ParseElement().Text);
        Assert.Equal(new[] { "\"k\"", "{", "{", "}" }, tokenizer.Tokens.Select(t => t.Text).ToArray());
    }

    [Fact]
    public void ACharacterOutsideQuotesAndBracesIsRefused()
    {
        JsonTokenizer tokenizer = new JsonTokenizer("\"k\" value", true);
        tokenizer.ParseElement();

        Assert.Throws<NotImplementedException>(() => tokenizer.ParseElement());
    }
}
