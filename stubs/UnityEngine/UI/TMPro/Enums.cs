// Stand-in for TextMeshPro's text option enums (alignment, wrapping, overflow, font styles).
using System;

namespace TMPro
{
    /// <summary>Where text sits in its rectangle: a row (top, middle, bottom, midline, capline) and a side (left, centre, right).</summary>
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight,
        Left, Center, Right,
        BottomLeft, Bottom, BottomRight,
        MidlineLeft, Midline, MidlineRight,
        CaplineLeft, Capline, CaplineRight,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
    }
}
