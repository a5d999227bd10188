using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

using Int32 = System.Int32;
using Boolean = System.Boolean;
using Convert = System.Convert;
using Vector = System.Windows.Vector;

namespace Zenlelio.Micro.Utilities;

public static class RectangleExtensions
{
   
    public static RectangleF ToRectangleF( this Rectangle source )
    {
        return new RectangleF( source.X, source.Y, source.Width, source.Height );
    }

    public static System.Windows.Int32Rect ToInt32Rect( this Rectangle source )
    {
        return new System.Windows.Int32Rect( source.X, source.Y, source.Width, source.Height );
    }


    /// <summary>
    /// Swaps width and height but keeps the origin, unlike Transposed: (10, 20, 30, 40) becomes
    /// (10, 20, 40, 30).
    /// </summary>
    public static Rectangle TransposeSides( this Rectangle source )
    {
        return new Rectangle( source.X, source.Y, source.Height, source.Width );
    }

    /// <summary>
    /// Flips the rectangle around the axis going from top left corner to bottom right corner.
    /// </summary>
    /// <param name="source">rectangle to transpose</param>
    /// <returns>flipped rectangle</returns>
    public static Rectangle Transposed( this Rectangle source )
    {
        // Swaps both the origin and the size: (10, 20, 30, 40) becomes (20, 10, 40, 30).
        return new Rectangle( source.Y, source.X, source.Height, source.Width );
    }

    public static Rectangle Translate( this Rectangle source, Int32 offsetX, Int32 offsetY )
    {
        return new Rectangle( source.X + offsetX, source.Y + offsetY, source.Width, source.Height );
    }

    public static Rectangle Translate( this Rectangle source, Vector offset )
    {
        // Convert.ToInt32 rounds each component to the nearest integer, with ties to even: 2.5
        // gives 2 and 3.5 gives 4.
        return Translate( source, Convert.ToInt32( offset.X ), Convert.ToInt32( offset.Y ) );
    }

    //NOTE: PadWith(0, 50) is not the same as ExtendSize(0, 100)
    public static Rectangle PadWith( this Rectangle r, Int32 padleft, Int32 padtop, Int32 padright, Int32 padbottom )
    {
        // Shrinks by the sum of opposite pads, then moves the origin by the left and top pad. (0,
        // 0, 100, 100) padded 10, 20, 30, 40 gives (0, 0, 60, 40), then (10, 20, 60, 40). Pads
        // larger than the size make ExtendSize mirror the rectangle instead of giving a zero size.
        var extended = r.ExtendSize( -padleft - padright, -padtop - padbottom );
        extended.Offset( padleft, padtop );
        return extended;
    }

    //NOTE: PadWith(50) is not the same as ExtendSize(100)
    public static Rectangle PadWith( this Rectangle r, Size padall )
    {
        // Each side is padded by the full Size, so the total shrink is twice that value. (0, 0,
        // 200, 200).PadWith(50, 50) gives (50, 50, 100, 100), while ExtendSize(-100, -100) gives
        // (0, 0, 100, 100).
        return r.PadWith( padall.Width, padall.Height, padall.Width, padall.Height );
    }

    public static Rectangle AlignWithinRectangle( this Rectangle rectToAlign, Rectangle boundingRect, ContentAlignment alignment )
    {
        // The result is rounded to whole pixels. Centering width 3 in bounds at X 0 with width 10
        // gives X 3.5, which rounds to 4.
        return Rectangle.Round( ((RectangleF)rectToAlign).AlignWithinRectangleF( boundingRect, alignment ) );
    }

    /// <summary>
    /// Any alignment that is neither left nor right centers, and the same goes vertically. A
    /// rectangle larger than the bounds gets an origin before the bounds: width 10 centered in
    /// width 6 starts 2 before boundingRect.X.
    /// </summary>
    public static RectangleF AlignWithinRectangleF( this RectangleF rectToAlign, RectangleF boundingRect, ContentAlignment alignment )
    {
        // Width and Height are kept; only X and Y are replaced.
        var aligned = rectToAlign;

        //horizontal align
        if (alignment.IsLeftAligned())
        {
            aligned.X = boundingRect.X;
        }
        else if (alignment.IsRightAligned())
        {
            aligned.X = boundingRect.Right - rectToAlign.Width;
        }
        else//center align, default
        {
            aligned.X = boundingRect.X + ((boundingRect.Width - rectToAlign.Width) / 2f);
        }

        //vertical align
        if (alignment.IsTopAligned())
        {
            aligned.Y = boundingRect.Y;
        }
        else if (alignment.IsBottomAligned())
        {
            aligned.Y = boundingRect.Bottom - rectToAlign.Height;
        }
        else //center align, default
        {
            aligned.Y = boundingRect.Y + ((boundingRect.Height - rectToAlign.Height) / 2f);
        }

        return aligned;
    }

    public static RectangleF FlipAroundPointF( this RectangleF rect, Orientation direction, PointF pivotPoint )
    {
        // Orientation values other than the two defined ones leave the rectangle unchanged.
        if (direction != Orientation.Horizontal && direction != Orientation.Vertical)
        {
            return rect;
        }
        var result = rect;
        var distBetweenPipvotAndPoint = new PointF( rect.X - pivotPoint.X, rect.Y - pivotPoint.Y );
        if (direction == Orientation.Vertical)
        {
            // The far edge lands on the mirror of the near edge. Y 10 with height 5 about pivot 20
            // gives 20 + 10 - 5 = 25, so 10..15 maps to 25..30.
            result.Y = pivotPoint.Y - distBetweenPipvotAndPoint.Y - rect.Height;
        }
        else if (direction == Orientation.Horizontal)
        {
            result.X = pivotPoint.X - distBetweenPipvotAndPoint.X - rect.Width;
        }
        return result;
    }

    /// <summary>
    /// Flips the rectangle around an arbitrary point.
    /// </summary>
    /// <param name="rect">rectangle to flip</param>
    /// <param name="direction">the direction of the flip</param>
    /// <param name="pivotPoint">the point to flip around</param>
    /// <returns>new, flipped rectangle</returns>
    public static Rectangle FlipAroundPoint( this RectangleF rect, Orientation direction, PointF pivotPoint )
    {
        return Rectangle.Round( rect.FlipAroundPointF( direction, pivotPoint ) );
    }

    /// <summary>
    /// Adds a border to the rectangle of at least the size specified.
    /// </summary>
    /// <param name="rect">rectangle to handle</param>
    /// <param name="bysize">size of border to add</param>
    /// <returns>new rectangle with border</returns>
    public static Rectangle AddBorder( this Rectangle rect, Size bysize )
    {
        // Moves the origin out by the border, then grows by twice the border. (10, 10, 20, 20)
        // with (5, 5) gives (5, 5, 30, 30). A negative size shrinks the rectangle inward.
        rect.Offset( -bysize.Width, -bysize.Height );
        return rect.ExtendSize( bysize.Width * 2, bysize.Height * 2 );
    }

    /// <summary>
    /// Extends the rectangle as a border ring around it.
    /// </summary>
    /// <param name="rect">rectangle to handle</param>
    /// <param name="byszie">size to extend the borders by (negative values are allowed)</param>
    /// <returns>new rectangle with adjusted borders</returns>
    public static Rectangle ExtendSize( this Rectangle rect, Size byszie )
    {
        return rect.ExtendSize( byszie.Width, byszie.Height );
    }

    /// <summary>
    /// Extends the rectangle as a border ring around it.
    /// </summary>
    /// <param name="rect">rectangle to handle</param>
    /// <param name="widthdelta">width ring to extend (negative values are allowed)</param>
    /// <param name="heightdelta">height ring to extend (negative values are allowed)</param>
    /// <returns>new rectangle with adjusted borders</returns>
    public static Rectangle ExtendSize( this Rectangle rect, Int32 widthdelta, Int32 heightdelta )
    {
        var w = rect.Width + widthdelta;
        var h = rect.Height + heightdelta;
        // The origin stays and only the right and bottom edges move. A negative result size is
        // mirrored to keep the size non-negative: X 10, width 20, delta -30 gives X 0, width 10.
        return new Rectangle( Math.Min( rect.X, rect.X + w ), Math.Min( rect.Y, rect.Y + h ), Math.Abs( w ), Math.Abs( h ) );
    }

    /// <summary>
    /// Centers the given rectangle at the given point.
    /// </summary>
    /// <param name="rect">rectangle to center</param>
    /// <param name="point">coordinate to center at</param>
    /// <returns>rectangle properly centered</returns>
    public static RectangleF CenterAtPoint( this RectangleF rect, PointF point )
    {
        return new RectangleF( point.X - rect.Width / 2f, point.Y - rect.Height / 2f, rect.Width, rect.Height );
    }

    public static Rectangle CenterAtPoint( this Rectangle rect, Point point )
    {
        // Integer division truncates, so an odd size puts the extra pixel right of and below the
        // point. Width 5 at X 10 starts at 8.
        return new Rectangle( point.X - rect.Width / 2, point.Y - rect.Height / 2, rect.Width, rect.Height );
    }

    public static Rectangle UnionWith( this Rectangle thisInstance, Rectangle other )
    {
        // Only exactly Rectangle.Empty is skipped. A zero-sized rectangle at any other position
        // still stretches the union.
        if (thisInstance == Rectangle.Empty)
        {
            return other;
        }
        else if (other == Rectangle.Empty)
        {
            return thisInstance;
        }

        var x1 = Math.Min( thisInstance.X, other.X );
        var x2 = Math.Max( thisInstance.X + thisInstance.Width, other.X + other.Width );
        var y1 = Math.Min( thisInstance.Y, other.Y );
        var y2 = Math.Max( thisInstance.Y + thisInstance.Height, other.Y + other.Height );

        var width = Math.Max( 0, x2 - x1 );
        var height = Math.Max( 0, y2 - y1 );
        return new Rectangle( x1, y1, width, height );
    }


    public static Rectangle IntersectWith( this Rectangle thisInstance, Rectangle other )
    {
        // Rectangle.Empty acts as "no constraint": intersecting with it returns the other
        // rectangle unchanged, unlike Rectangle.Intersect.
        if (thisInstance == Rectangle.Empty)
        {
            return other;
        }
        else if (other == Rectangle.Empty)
        {
            return thisInstance;
        }

        var x1 = Math.Max( thisInstance.X, other.X );
        var x2 = Math.Min( thisInstance.X + thisInstance.Width, other.X + other.Width );
        var y1 = Math.Max( thisInstance.Y, other.Y );
        var y2 = Math.Min( thisInstance.Y + thisInstance.Height, other.Y + other.Height );

        // Disjoint rectangles give a zero size at the inner corner: (0, 0, 10, 10) and (20, 20, 5,
        // 5) give (20, 20, 0, 0).
        var width = Math.Max( 0, x2 - x1 );
        var height = Math.Max( 0, y2 - y1 );
        return new Rectangle( x1, y1, width, height );
    }

    public static Int64 Area( this Rectangle r )
    {
        // Widening before multiplying keeps large images from overflowing Int32: 50000 × 50000 =
        // 2.5e9.
        return (Int64)r.Width * r.Height;
    }


    /// <summary>
    /// Results are computed using a Difference operation of subtrahend from minuend.
    /// Returns an enumerable over covering rectangles.
    /// </summary>
    /// <param name="mesh"></param>
    /// <param name="subtrahend"></param>
    /// <returns></returns>
    public static IEnumerable<Rectangle> SubtractRectangle( this IList<Rectangle> mesh, Rectangle subtrahend )
    {
        // Each mesh element is split on its own. SelectMany is lazy, so every enumeration
        // recomputes the pieces.
        return mesh.SelectMany( rect => rect.SubtractRectangle( subtrahend ) );
    }

    /// <summary>
    /// Results are computed using a Difference operation of subtrahend from minuend.
    /// Returns an enumerable over covering rectangles.
    /// </summary>
    /// <param name="minuend"></param>
    /// <param name="subtrahend"></param>
    /// <returns></returns>
    public static IEnumerable<Rectangle> SubtractRectangle( this Rectangle minuend, Rectangle subtrahend )
    {
        var intersection = Rectangle.Intersect( minuend, subtrahend );

        // The minuend is fully covered, so nothing remains.
        if (minuend == intersection)
        {
            return new List<Rectangle>( 0 );
        }

        // Touching or disjoint rectangles overlap with zero area, so the minuend is returned
        // whole.
        if (intersection.Area() == 0)
        {
            return new Rectangle[] { minuend };
        }

        var newRectangles = new List<Rectangle>( 4 );
        // Left and right strips take the full minuend height, while top and bottom span only the
        // intersection width, so the pieces never overlap. (0, 0, 10, 10) minus (3, 3, 4, 4) gives
        // strips of 30 + 30 + 12 + 12 = 84 = 100 - 16.
        var r = new Rectangle( minuend.X, minuend.Y, intersection.X - minuend.X, minuend.Height );   //left side
        if (r.Area() > 0)
        {
            newRectangles.Add( r );
        }

        r = Rectangle.FromLTRB( intersection.Right, minuend.Y, minuend.Right, minuend.Bottom );   //right side
        if (r.Area() > 0)
        {
            newRectangles.Add( r );
        }

        r = Rectangle.FromLTRB( intersection.Left, minuend.Top, intersection.Right, intersection.Top );  //top side
        if (r.Area() > 0)
        {
            newRectangles.Add( r );
        }

        r = Rectangle.FromLTRB( intersection.Left, intersection.Bottom, intersection.Right, minuend.Bottom );   //bottom side
        if (r.Area() > 0)
        {
            newRectangles.Add( r );
        }

        return newRectangles;
    }
}
