/*
 * Data a font selector binds to: the chosen family from a list, style, weight, brush colour, size
 * and text decorations, plus a get-only text describing the format and get-only flags for which
 * style toggles to show.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Interfaces
{
    public interface IFontSelectorData
    {
        /// <summary>
        /// Get-only source list; FontFamilyListItem holds the entry chosen from it.
        /// </summary>
        MetadataListItemCollection FontFamilyListItems
        {
            get;
        }

        MetadataListItem FontFamilyListItem
        {
            get;
            set;
        }

        FontStyle FontStyle
        {
            get;
            set;
        }

        FontWeight FontWeight
        {
            get;
            set;
        }

        SolidColorBrush FontColor
        {
            get;
            set;
        }

        double FontSize
        {
            get;
            set;
        }

        bool IsFontUnderline
        {
            get;
            set;
        }

        bool IsFontStrikethrough
        {
            get;
            set;
        }

        bool IsFontUppercase
        {
            get;
            set;
        }

        bool IsFontSmallCaps
        {
            get;
            set;
        }

        /// <summary>
        /// Summary text of the current settings; callers can only read it.
        /// </summary>
        string FontFormatDisplayText
        {
            get;
        }

        /// <summary>
        /// The visibility flags have only getters, so the implementer alone decides which toggles
        /// the selector offers.
        /// </summary>
        bool IsBoldVisible
        {
            get;
        }

        bool IsItalicVisible
        {
            get;
        }

        bool IsUnderlineVisible
        {
            get;
        }

        bool IsStrikethroughVisible
        {
            get;
        }

        bool IsUppercaseVisible
        {
            get;
        }

        bool IsSmallCapsVisible
        {
            get;
        }

    }
}
