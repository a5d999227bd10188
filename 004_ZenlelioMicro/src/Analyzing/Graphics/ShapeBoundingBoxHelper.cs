/*
 * Computes axis-aligned WPF bounding rectangles for the basic shape kinds. Some overloads work
 * from raw geometry; the shape-interface overloads read the shape's properties and pass them on.
 * Text size is measured with GDI+ at a font size converted from points to pixels.
 */
using Zenlelio.Micro.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;


namespace Zenlelio.Micro.Analyzing.Graphics
{
    class ShapeBoundingBoxHelper
    {
        /// <summary>
        /// The square is centred on position: position (10,10) with size 4 gives the rectangle
        /// (8,8,4,4).
        /// </summary>
        public static Rect CalcBoundingBoxPointShape(Point position, double size)
        {
            double semiSize = size / 2.0;
            return new Rect(position.X - semiSize, position.Y - semiSize, size, size);
        }

        public static Rect CalcBoundingBox(IPointShape pointShape)
        {
            return CalcBoundingBoxPointShape(pointShape.Position, pointShape.Size);
        }


        /// <summary>
        /// The square of side 2r is centred on center: centre (5,5) with radius 2 gives (3,3,4,4).
        /// </summary>
        public static Rect CalcBoundingBoxCircle(Point center, double radius)
        {
            return new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2);
        }

        public static Rect CalcBoundingBox(ICircleShape circleShape)
        {
            return CalcBoundingBoxCircle(circleShape.Center,circleShape.Radius);
        }


        public static Rect CalcBoundingBox(IRectangleShape rectangleShape)
        {
            return new Rect(rectangleShape.TopLeft.X, rectangleShape.TopLeft.Y, rectangleShape.Width, rectangleShape.Height);
        }

        public static Rect CalcBoundingBoxLine(Point start, Point end)
        {
            // The corners are normalized, so the line may run in any direction: (5,2) to (1,6)
            // gives (1,2,4,4).
            Rect boundingBox = new Rect(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
            return boundingBox;
        }

        public static Rect CalcBoundingBoxRectangle(Point topLeft, int width, int height)
        {
            return new Rect(topLeft.X, topLeft.Y, width, height);
        }

        public static Rect CalcBoundingBoxPolygon(IEnumerable<Point> points)
        {
            // The extremes start at opposite ends of the double range, so the first point sets all
            // four. With no points, width and height come out negative and the WPF Rect
            // constructor throws ArgumentException, so at least one point is required.
            double right,bottom;
            right = bottom = Double.MinValue;
            double left,top;
            left = top = Double.MaxValue;

            foreach (Point p in points)
            {
                if (p.X > right)
                    right = p.X;
                if (p.X < left)
                    left = p.X;
                if (p.Y > bottom)
                    bottom = p.Y;
                if (p.Y < top)
                    top = p.Y;
            }

            return new Rect(left, top, right - left, bottom - top);
        }


        public static Rect CalcBoundingBoxText(Point topLeft, string text, float pointSize, double dpi)
        {
            // A point is 1/72 inch, so pixels = points / 72 × dpi. For example, 12 pt at 96 dpi
            // gives 16 px.
            const double pointToPixel = 1.0 / 72.0;
            double sizeInPixel = pointSize * pointToPixel * dpi;
            float sizeInPixelF = (float)sizeInPixel;

            SizeF textSize;
            using (Font f = new Font("Arial", sizeInPixelF, GraphicsUnit.Pixel))
            // The 1x1 bitmap only supplies a GDI+ drawing context for MeasureString; nothing is
            // drawn into it.
            using (Bitmap bmp = new Bitmap(1, 1))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                textSize = g.MeasureString(text, f);
            }

            Rect boundingBox;

            // The rectangle is anchored at topLeft and takes its size from the measured string.
            boundingBox = new Rect(topLeft.X, topLeft.Y, textSize.Width, textSize.Height);
            

            return boundingBox;
        }


    }
}
