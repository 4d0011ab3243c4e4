// Stand-in for the XamlMath renderer (not served by NuGet): only the types that ScaledCharAtom
// calls, plus the one renderer step that runs an atom's character lookup.
using XamlMath.Fonts;
using XamlMath.Utils;

namespace XamlMath
{
    public sealed record SourceSpan(string Source, int Start, int Length);

    public enum TexAtomType { Ordinary }

    public enum TexStyle { Display, Text, Script }

    public sealed record TexEnvironment(TexStyle Style, ITeXFont MathFont, ITeXFont TextFont);

    public sealed record CharFont(char Character, int FontId);

    /// <summary>Glyph size and metrics in pixels; Height is above the baseline, Depth below it.</summary>
    public sealed record CharInfo(char Character, int FontId, double Size, double Width, double Height, double Depth)
    {
        public CharFont GetCharacterFont() => new(Character, FontId);

        /// <summary>Size and metrics times <paramref name="scale"/>, glyph raised by <paramref name="lift"/>.</summary>
        public CharInfo Scaled(double scale, double lift) => this with
        {
            Size = Size * scale,
            Width = Width * scale,
            Height = Height * scale + lift,
            Depth = Depth * scale - lift,
        };
    }
}

namespace XamlMath.Atoms
{
    public abstract record CharSymbol(SourceSpan Source, TexAtomType Type)
    {
        /// <summary>The base font choice: the environment's math font.</summary>
        public virtual ITeXFont GetStyledFont(TexEnvironment environment) => environment.MathFont;

        protected abstract Result<CharInfo> GetCharInfo(ITeXFont texFont, TexStyle style);

        public abstract Result<CharFont> GetCharFont(ITeXFont texFont);

        /// <summary>The renderer's step: looks the character up in the styled font and the environment's style.</summary>
        public Result<CharInfo> GetCharInfo(TexEnvironment environment) =>
            GetCharInfo(GetStyledFont(environment), environment.Style);
    }
}

namespace XamlMath.Fonts
{
    public interface ITeXFont
    {
        Result<CharInfo> GetCharInfo(char character, string textStyle, TexStyle style);
    }

    /// <summary>A font given its metrics (width, height, depth at size 1); Script style is 0.7 of the size.</summary>
    public sealed class PlainTeXFont(int fontId, double size, IReadOnlyDictionary<char, (double Width, double Height, double Depth)> metrics) : ITeXFont
    {
        public Result<CharInfo> GetCharInfo(char character, string textStyle, TexStyle style)
        {
            if (!metrics.TryGetValue(character, out var m))
            {
                return Result<CharInfo>.Failure($"font {fontId} has no character '{character}'");
            }

            double s = style == TexStyle.Script ? size * 0.7 : size;
            return Result<CharInfo>.Ok(new CharInfo(character, fontId, s, m.Width * s, m.Height * s, m.Depth * s));
        }
    }
}

namespace XamlMath.Utils
{
    public readonly record struct Result<T>(T? Value, string? Error)
    {
        public bool IsSuccess => Error is null;

        public static Result<T> Ok(T value) => new(value, null);

        public static Result<T> Failure(string error) => new(default, error);

        public Result<TOut> Map<TOut>(Func<T, TOut> selector) =>
            IsSuccess ? Result<TOut>.Ok(selector(Value!)) : Result<TOut>.Failure(Error!);
    }
}
