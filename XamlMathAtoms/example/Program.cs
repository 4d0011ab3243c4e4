/*
 * Builds a math font and a text font of different sizes from one metrics table, then, for 'x' and
 * 'y' under two text styles, prints which font a ScaledCharAtom picks, that font's plain lookup
 * and the atom's own.
 */
using XamlMath;
using XamlMath.Atoms;
using XamlMath.Fonts;

// Width, height and depth at size 1; for example, 'x' in the size 20 math font comes out 11.4 wide
// and 8.6 high.
var metrics = new Dictionary<char, (double, double, double)>
{
    ['x'] = (0.57, 0.43, 0.0),
    ['y'] = (0.49, 0.43, 0.19),
};
var mathFont = new PlainTeXFont(1, 20, metrics);
var textFont = new PlainTeXFont(2, 16, metrics);
var environment = new TexEnvironment(TexStyle.Text, mathFont, textFont);
var source = new SourceSpan("xy", 0, 2);

foreach (var (character, textStyle) in new[] { ('x', "text"), ('y', "mathit") })
{
    var atom = new ScaledCharAtom(source, character, textStyle, 1.5, 2.0);
    var font = atom.GetStyledFont(environment);
    Console.WriteLine($"'{character}' style \"{textStyle}\": {(font == textFont ? "text" : "math")} font");
    Console.WriteLine($"  unscaled: {font.GetCharInfo(character, textStyle, environment.Style).Value}");
    Console.WriteLine($"  scaled:   {atom.GetCharInfo(environment).Value}");
    Console.WriteLine($"  char font: {atom.GetCharFont(mathFont).Value}");
}

var missing = new ScaledCharAtom(source, 'z', "text", 1.5, 2.0);
// 'z' has no entry in the metrics, so a lookup of it fails in either font.
Console.WriteLine($"'z': {missing.GetCharInfo(environment).Error}");
