using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides extension methods for the <see cref="ContentAlignment"/> enumeration to evaluate its type of alignment.
/// </summary>
[ExcludeFromCodeCoverage]
public static class ContentAlignmentExtensions
{
    /// <summary>
    /// Determines whether the content is left-aligned.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is aligned left, false otherwise.</returns>
    public static bool IsLeftAligned(this ContentAlignment alignment)
    {
        // Each of the three alignment values that share the left column counts, so TopLeft,
        // MiddleLeft and BottomLeft all qualify. A value that is not a single defined member
        // matches none of them.
        return alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.MiddleLeft ||
               alignment == ContentAlignment.BottomLeft;
    }

    /// <summary>
    /// Determines whether the content is right-aligned.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is aligned right, false otherwise.</returns>
    public static bool IsRightAligned(this ContentAlignment alignment)
    {
        // This is the right column, mirroring the left-column test, so exactly one of the
        // horizontal tests holds for any single defined value.
        return alignment == ContentAlignment.TopRight || alignment == ContentAlignment.MiddleRight ||
               alignment == ContentAlignment.BottomRight;
    }

    /// <summary>
    /// Determines whether the content is top-aligned.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is aligned top, false otherwise.</returns>
    public static bool IsTopAligned(this ContentAlignment alignment)
    {
        // This is the top row. The horizontal and vertical tests are independent, so TopLeft is
        // both top- and left-aligned.
        return alignment == ContentAlignment.TopLeft || alignment == ContentAlignment.TopCenter ||
               alignment == ContentAlignment.TopRight;
    }

    /// <summary>
    /// Determines whether the content is bottom-aligned.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is aligned bottom, false otherwise.</returns>
    public static bool IsBottomAligned(this ContentAlignment alignment)
    {
        // This is the bottom row. MiddleCenter is neither top- nor bottom-aligned and is caught
        // only by the centered tests.
        return alignment == ContentAlignment.BottomLeft || alignment == ContentAlignment.BottomCenter ||
               alignment == ContentAlignment.BottomRight;
    }

    /// <summary>
    /// Determines whether the content is horizontally centered.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is center aligned, false otherwise.</returns>
    public static bool IsHorizontallyCentered(this ContentAlignment alignment)
    {
        // This is the center column, the third horizontal case alongside the left and right tests.
        return alignment == ContentAlignment.TopCenter || alignment == ContentAlignment.MiddleCenter ||
               alignment == ContentAlignment.BottomCenter;
    }

    /// <summary>
    /// Determines whether the content is vertically centered.
    /// </summary>
    /// <param name="alignment">Specifies the alignment of the content.</param>
    /// <returns>True, if content is middle aligned, false otherwise.</returns>
    public static bool IsVerticallyCentered(this ContentAlignment alignment)
    {
        // This is the middle row, the third vertical case alongside the top and bottom tests.
        return alignment == ContentAlignment.MiddleLeft || alignment == ContentAlignment.MiddleCenter ||
               alignment == ContentAlignment.MiddleRight;
    }
}
