namespace PELLERIX.Controls;

// Create an instance of a FontFamily
// Change the FontFamily outward appearance
// Compare Objects
internal class FontFamilyListItem : TextBlock, IComparable
{
    // Initialize the control with the display name of the font.
    public FontFamilyListItem(FontFamily fontFamily)
    {
        // The display name is computed once and then serves as the text, the tooltip, the ToString
        // result and the sort key.
        _displayName = GetDisplayName(fontFamily);

        // The entry uses its own font, so each name is shown in the face it names.
        FontFamily = fontFamily;
        Text = _displayName;
        ToolTip = _displayName;

        // a symbol font cannot show its own name readably,
        // so its name is shown in the message font instead.
        if (IsSymbolFont(fontFamily))
        {
            TextRange range = new TextRange(ContentStart, ContentEnd);

            // the symbol font now displays in the message font
            range.ApplyPropertyValue(TextBlock.FontFamilyProperty, SystemFonts.MessageFontFamily);
        }
    }

    public override string ToString()
    {
        return _displayName;
    }

    // Compare, but ignore the case of the strings
    int IComparable.CompareTo(object obj)
    {
        // obj.ToString() means a comparison with another entry uses that entry's display name.
        // Ordering ignores case and follows the current culture.
        return string.Compare(_displayName, obj.ToString(), true, System.Globalization.CultureInfo.CurrentCulture);
    }

    internal static bool IsSymbolFont(FontFamily fontFamily)
    {
        // find out if the font is a symbol font
        // the first typeface that yields a glyph typeface decides.

        // This is different from FontFamily.FamilyTypefaces because the following 
        // will return all the faces for a single font family that are available on
        // the user's system (face->. light, bold, etc), rather than all the possible family 
        // names which we don't want.

        foreach (Typeface tf in fontFamily.GetTypefaces())
        {
            // Faces without a glyph typeface are skipped. A family where no face has one is
            // treated as not a symbol font.
            if (tf.TryGetGlyphTypeface(out GlyphTypeface ggt))
            {
                return ggt.Symbol;
            }
        }

        return false;
    }

    internal static string GetDisplayName(FontFamily family)
    {
        return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
    }

    private string  _displayName;
}
