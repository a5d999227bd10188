using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Drawing;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides functionality for the <see cref="Int32Rect"/> class.
/// </summary>
[ExcludeFromCodeCoverage]
public static class Int32RectExtensions
{
    /// <summary>
    /// Implicitly converts an <see cref="Int32Rect"/> to a <see cref="Rectangle"/>.
    /// </summary>
    /// <param name="r">The rectangle to convert.</param>
	public static Rectangle ToRectangle(this Int32Rect r)
    {
        // The values are copied field by field with no change.
        return new Rectangle(r.X, r.Y, r.Width, r.Height);
    }

    /// <summary>
    /// Implicitly converts an <see cref="Int32Rect"/> to a <see cref="Rect"/>.
    /// </summary>
    /// <param name="r">The rectangle to convert.</param>
	public static Rect ToRect(this Int32Rect r)
    {
        return new Rect(r.X, r.Y, r.Width, r.Height);
    }

    /// <summary>
    /// Implicitly converts a <see cref="Rect"/> to an <see cref="Int32Rect"/>.
    /// </summary>
    /// <param name="rect">The rectangle to convert.</param>
    /// <returns>The converted rectangle with integer coordinates and dimensions.</returns>
    public static Int32Rect FromRect(this Rect rect)
    {
        // Each component is rounded on its own. For example, a Rect of (0.4,0,1.4,1) gives
        // (0,0,1,1), so the right edge can shift by a pixel.
        return new Int32Rect((int)Math.Round(rect.Left), (int)Math.Round(rect.Top), (int)Math.Round(rect.Width),
            (int)Math.Round(rect.Height));
    }

    /// <summary>
    /// Union of this and a given <see cref="Int32Rect"/> instance.
    /// </summary>
    /// <param name="thisInstance">This rectangle.</param>
    /// <param name="other">Instance for the union.</param>
    public static Int32Rect Union(this Int32Rect thisInstance, Int32Rect other)
    {
        // An empty operand acts as the identity, so the other rectangle is returned unchanged.
        if (thisInstance == Int32Rect.Empty)
        {
            return other;
        }

        if (other == Int32Rect.Empty)
        {
            return thisInstance;
        }

        int left = Math.Min(thisInstance.X, other.X);
        // The right edge is computed as X+Width and can overflow int for large values.
        int right = Math.Max(thisInstance.X + thisInstance.Width, other.X + other.Width);
        int top = Math.Min(thisInstance.Y, other.Y);
        int bottom = Math.Max(thisInstance.Y + thisInstance.Height, other.Y + other.Height);

        // The union spans the extremes. For example, (0,0,10,10) with (5,5,10,10) gives
        // (0,0,15,15).
        int width = Math.Max(0, right - left);
        int height = Math.Max(0, bottom - top);

        return new Int32Rect(left, top, width, height);
    }

    /// <summary>
    /// Intersection of this and given <see cref="Int32Rect"/> instance.
    /// </summary>
    /// <param name="thisInstance">This rectangle.</param>
    /// <param name="other">Instance for the intersection.</param>
    public static Int32Rect Intersect(this Int32Rect thisInstance, Int32Rect other)
    {
        // An empty operand returns the other rectangle instead of an empty result.
        if (thisInstance == Int32Rect.Empty)
        {
            return other;
        }

        if (other == Int32Rect.Empty)
        {
            return thisInstance;
        }

        // Overlap is computed from the inner edges. For example, (0,0,10,10) with (5,5,10,10)
        // gives (5,5,5,5).
        int left = Math.Max(thisInstance.X, other.X);
        int right = Math.Min(thisInstance.X + thisInstance.Width, other.X + other.Width);
        int top = Math.Max(thisInstance.Y, other.Y);
        int bottom = Math.Min(thisInstance.Y + thisInstance.Height, other.Y + other.Height);

        // Disjoint rectangles clamp to zero size at the computed origin instead of going negative.
        int width = Math.Max(0, right - left);
        int height = Math.Max(0, bottom - top);

        return new Int32Rect(left, top, width, height);
    }

    /// <summary>
    /// Intersection of this and given <see cref="Int32Rect"/> instance.
    /// </summary>
    /// <param name="thisInstance">This rectangle.</param>
    /// <param name="other">Instance for the intersection.</param>
    /// <param name="skipZeroSizes">Whether zero-sized rectangles should be treated as empty or not. When set to true, a behavior similar to <see cref="Int32Rect"/> is emulated.</param>
    public static Int32Rect Intersect(this Int32Rect thisInstance, Int32Rect other, bool skipZeroSizes)
    {
        var result = Intersect(thisInstance, other);

        // With this flag, a zero-width or zero-height overlap becomes Empty, matching the way
        // Int32Rect reports no intersection.
        if (skipZeroSizes)
            if ((result.Width < 1) || (result.Height < 1))
                result = Int32Rect.Empty;

        return result;
    }

    /// <summary>
    /// Rescales this <see cref="Int32Rect"/> by the given horizontal and vertical relative scale factors.
    /// </summary>
    /// <param name="thisInstance">This rectangle.</param>
    /// <param name="scaleX">Horizontal scale factor.</param>
    /// <param name="scaleY">Vertical scale factor.</param>
    /// <returns>Rescaled rectangle</returns>
    public static Int32Rect RescaleSize(this Int32Rect thisInstance, double scaleX, double scaleY)
    {
        if (thisInstance == Int32Rect.Empty)
        {
            return Int32Rect.Empty;
        }

        // The position is kept, and only the width and height are multiplied.
        var result = new Int32Rect((int)Math.Round((double)thisInstance.X),
            (int)Math.Round((double)thisInstance.Y),
            (int)Math.Round(thisInstance.Width * scaleX),
            (int)Math.Round(thisInstance.Height * scaleY));

        // A negative scale yields a negative size. That size is shifted into the origin and
        // flipped positive, so the rectangle is mirrored to the left of X. For example, X=10, W=4
        // with -2 gives X=2, W=8.
        if (scaleX < 0.0d)
        {
            result.X += result.Width;
            result.Width *= -1;
        }

        if (scaleY < 0.0d)
        {
            result.Y += result.Height;
            result.Height *= -1;
        }

        return result;
    }

    /// <summary>
    /// Scales this <see cref="Int32Rect"/> with the given horizontal and vertical scale factors.
    /// </summary>
    /// <param name="thisInstance">This rectangle.</param>
    /// <param name="scaleX">Horizontal scale factor.</param>
    /// <param name="scaleY">Vertical scale factor.</param>
    /// <returns>Scaled rectangle</returns>
    public static Int32Rect Scale(this Int32Rect thisInstance, double scaleX, double scaleY)
    {
        if (thisInstance == Int32Rect.Empty)
        {
            return Int32Rect.Empty;
        }

        // Unlike RescaleSize, this scales the position as well. For example, (10,10,4,4) by 0.5
        // gives (5,5,2,2).
        var result = new Int32Rect((int)Math.Round(thisInstance.X * scaleX),
            (int)Math.Round(thisInstance.Y * scaleY),
            (int)Math.Round(thisInstance.Width * scaleX),
            (int)Math.Round(thisInstance.Height * scaleY));

        // A negative scale mirrors the rectangle by moving the origin to the far edge, leaving a
        // non-negative width.
        if (scaleX < 0.0d)
        {
            result.X += result.Width;
            result.Width *= -1;
        }

        if (scaleY < 0.0d)
        {
            result.Y += result.Height;
            result.Height *= -1;
        }

        return result;
    }

    /// <summary>
    /// Gets the area in square pixels (uses <see cref="long"/> data type to allow large values).
    /// </summary>
    /// <param name="r">Rectangle.</param>
    public static long Area(this Int32Rect r)
    {
        // The widening to long happens before the multiply, so 50000×50000 does not overflow int.
        return (long)r.Width * r.Height;
    }

    /// <summary>
    /// Scales the <see cref="Int32Rect"/> by the specified horizontal and vertical scale factors,
    /// and returns the ceiling (rounded-up) values for position and size.  
    /// </summary>
    /// <param name="r">The rectangle to scale.</param>
    /// <param name="scaleX">The horizontal scaling factor.</param>
    /// <param name="scaleY">The vertical scaling factor.</param>
    /// <returns>A new <see cref="Int32Rect"/> containing the scaled and rounded-up rectangle.</returns>
    public static Int32Rect ScaleCeiling(this Int32Rect r, double scaleX, double scaleY)
    {
        // Rounding up both the origin and the size can make the result extend past the scaled
        // rectangle.
        if (r.IsEmpty) return Int32Rect.Empty;

        return new Int32Rect(
            (int)Math.Ceiling(r.X * scaleX),
            (int)Math.Ceiling(r.Y * scaleY),
            (int)Math.Ceiling(r.Width * scaleX),
            (int)Math.Ceiling(r.Height * scaleY));
    }

    /// <summary>
    /// Scales the <see cref="Int32Rect"/> by the specified horizontal and vertical scale factors,
    /// and returns the floor (rounded-down) values for position and size.
    /// </summary>
    /// <param name="r">The rectangle to scale.</param>
    /// <param name="scaleX">The horizontal scaling factor.</param>
    /// <param name="scaleY">The vertical scaling factor.</param>
    /// <returns>A new <see cref="Int32Rect"/> containing the scaled and rounded-down rectangle.</returns>
    public static Int32Rect ScaleFloor(this Int32Rect r, double scaleX, double scaleY)
    {
        // Rounding down both the origin and the size can make the result fall short of the scaled
        // rectangle.
        if (r.IsEmpty) return Int32Rect.Empty;

        return new Int32Rect(
            (int)Math.Floor(r.X * scaleX),
            (int)Math.Floor(r.Y * scaleY),
            (int)Math.Floor(r.Width * scaleX),
            (int)Math.Floor(r.Height * scaleY));
    }

    /// <summary>
    /// Gets the results of the current <see cref="Int32Rect"/> extended by border widths.
    /// </summary>
    /// <param name="r">Source rectangle.</param>
    /// <param name="bx">Horizontal offset.</param>
    /// <param name="by">Vertical offset.</param>
    /// <param name="bright">Horizontal border width.</param>
    /// <param name="bbottom">Vertical border width.</param>
    public static Int32Rect ExtendBy(this Int32Rect r, int bx, int by, int bright, int bbottom)
    {
        // The size is the outer span once both borders are added, taken as an absolute value so
        // that large negative borders give a positive size.
        var w = Math.Abs(r.Width + bx + bright);
        var h = Math.Abs(r.Height + by + bbottom);
        // The origin is the lesser of the two extended edges. For example,
        // Width=4 with bx=-1 and bright=-5 gives w=2 and X=r.X-1.
        return new Int32Rect(Math.Min(r.X - bx, r.X + r.Width + bright), Math.Min(r.Y - by, r.Y + r.Height + bbottom), w, h);
    }
}
