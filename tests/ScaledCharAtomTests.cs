/*
 * Tests how ScaledCharAtom picks a font and scales glyph metrics. Both fonts share one entry for
 * 'x' (width 0.5, height 0.4, depth 0.1 per unit size); the math font has id 1 and size 10, the
 * text font id 2 and size 20.
 */
using XamlMath;
using XamlMath.Atoms;
using XamlMath.Fonts;
using Xunit;

public class ScaledCharAtomTests
{
    private static readonly Dictionary<char, (double, double, double)> Metrics = new() { ['x'] = (0.5, 0.4, 0.1) };
    private static readonly PlainTeXFont MathFont = new(1, 10, Metrics);
    private static readonly PlainTeXFont TextFont = new(2, 20, Metrics);
    private static readonly SourceSpan Source = new("x", 0, 1);

    private static ScaledCharAtom Atom(char c, string style) => new(Source, c, style, 2, 3);

    [Theory]
    [InlineData("text", 2)]
    [InlineData("Text", 1)]
    [InlineData("mathrm", 1)]
    [InlineData(null, 1)]
    public void OnlyExactTextPicksTheTextFont(string? style, int fontId)
    {
        var environment = new TexEnvironment(TexStyle.Text, MathFont, TextFont);
        var info = Atom('x', style!).GetCharInfo(environment);
        Assert.Equal(fontId, info.Value!.FontId);
    }

    [Fact]
    public void CharInfoIsScaledAndLiftedInTheEnvironmentsStyle()
    {
        var environment = new TexEnvironment(TexStyle.Script, MathFont, TextFont);
        var info = Atom('x', "mathit").GetCharInfo(environment).Value!;
        // size 10 in Script style is 7, then doubled; the glyph is raised by 3
        Assert.Equal(14, info.Size, 9);
        // Each metric is multiplied by the scaled size 14: width 0.5×14 = 7, height 0.4×14 = 5.6
        // then +3, depth 0.1×14 = 1.4 then −3.
        Assert.Equal(7, info.Width, 9);
        Assert.Equal(5.6 + 3, info.Height, 9);
        Assert.Equal(1.4 - 3, info.Depth, 9);
    }

    [Fact]
    public void FailedLookupStaysAFailure()
    {
        var environment = new TexEnvironment(TexStyle.Display, MathFont, TextFont);
        // 'q' has no metrics entry, so both lookups fail.
        Assert.False(Atom('q', "text").GetCharInfo(environment).IsSuccess);
        Assert.False(Atom('q', "text").GetCharFont(MathFont).IsSuccess);
    }

    [Fact]
    public void CharFontComesFromTheGivenFont()
    {
        Assert.Equal(new CharFont('x', 2), Atom('x', "mathit").GetCharFont(TextFont).Value);
    }
}
