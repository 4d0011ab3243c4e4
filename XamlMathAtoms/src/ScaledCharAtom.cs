using XamlMath.Fonts;
using XamlMath.Utils;

namespace XamlMath.Atoms
{
    /// <summary>
    /// Character atom rendered with an explicit glyph scale and baseline lift.
    /// </summary>
    internal sealed record ScaledCharAtom : CharSymbol, IEquatable<ScaledCharAtom>
    {
        /// <summary>
        /// Record equality compares these fields too, so atoms differing only in scale or lift are
        /// unequal.
        /// </summary>
        private readonly char _character;
        private readonly string _textStyle;
        private readonly double _glyphScale;
        private readonly double _glyphLift;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaledCharAtom"/> class.
        /// </summary>
        public ScaledCharAtom(
            SourceSpan source,
            char character,
            string textStyle,
            double glyphScale,
            double glyphLift)
            : base(source, TexAtomType.Ordinary)
        {
            _character = character;
            _textStyle = textStyle;
            _glyphScale = glyphScale;
            _glyphLift = glyphLift;
        }

        /// <summary>
        /// Gets the source character before font-variant mapping.
        /// </summary>
        public char Character => _character;

        /// <summary>
        /// Gets the font-variant name.
        /// </summary>
        public string TextStyle => _textStyle;

        /// <summary>
        /// Gets the additional font-size multiplier.
        /// </summary>
        public double GlyphScale => _glyphScale;

        /// <summary>
        /// Gets the additional baseline lift in pixels.
        /// </summary>
        public double GlyphLift => _glyphLift;

        /// <inheritdoc/>
        public override ITeXFont GetStyledFont(TexEnvironment environment)
        {
            // Only the exact, case-sensitive "text" picks the environment's text font; any other
            // value, including null, falls back to the base font choice.
            if (TextStyle == "text")
            {
                return environment.TextFont;
            }

            return base.GetStyledFont(environment);
        }

        /// <inheritdoc/>
        protected override Result<CharInfo> GetCharInfo(ITeXFont texFont, TexStyle style)
        {
            // Scale and lift are applied after lookup, so a failed lookup stays a failure and is
            // never scaled.
            return texFont.GetCharInfo(Character, TextStyle, style)
                .Map(charInfo => charInfo.Scaled(GlyphScale, GlyphLift));
        }

        /// <inheritdoc/>
        public override Result<CharFont> GetCharFont(ITeXFont texFont)
        {
            // The font is always read from a Display-style lookup, whatever style is in use.
            return GetCharInfo(texFont, TexStyle.Display).Map(ci => ci.GetCharacterFont());
        }
    }
}
