/*
 * Wraps a shapes object together with an offset, so a consumer can draw it shifted without the
 * shapes themselves being changed. Each wrapper forwards every read to the wrapped object
 * unchanged, including the shape collection, colors, ID, type and bounding box. The offset is only
 * carried in Offset for the reader to apply. CreateOffsetShim picks the wrapper class from the
 * object's Type, and each wrapper casts the wrapped object back to its specific interface on every
 * access. Shapes exposes the wrapped object so it can be unwrapped again.
 */
using Zenlelio.Micro.Graphics;
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    class ShapesOffsetShimBase
    {
        Point offset;
        IShapes shapes;

        /// <summary>
        /// The shapes and offset are fixed at construction; the private setters keep them unchanged
        /// for the wrapper's lifetime.
        /// </summary>
        public ShapesOffsetShimBase(IShapes shapes, Point offset)
        {
            Offset = offset;
            Shapes = shapes;
        }

        public IShapes Shapes
        {
            get
            {
                return shapes;
            }
            private set
            {
                shapes = value;
            }
        }

        /// <summary>
        /// ID and type come from the wrapped object, so these two members cannot tell a wrapper
        /// apart from the object it wraps.
        /// </summary>
        public int ShapesID
        {
            get
            {
                return Shapes.ShapesID;
            }
        }

        public Zenlelio.Micro.Graphics.ShapeType Type
        {
            get
            {
                return Shapes.Type;
            }
        }
  
        public Point Offset
        {
            get
            {
                return offset;
            }
            private set
            {
                offset = value;
            }
        }

        /// <summary>
        /// This is the wrapped object's box, without the offset added.
        /// </summary>
        public bool GetBoundingBox(ref Rect boundingBox)
        {
            return Shapes.GetBoundingBox(ref boundingBox);
        }


        /// <summary>
        /// Type decides which wrapper is created, and the cast assumes the object implements the
        /// matching interface; a mismatch throws InvalidCastException. A Type not listed here
        /// yields null. Example: shapes reporting PolygonShapes with offset (100,0) become a
        /// PolygonShapesOffsetShim whose Offset is (100,0).
        /// </summary>
        public static IShapes CreateOffsetShim(IShapes shapes, Point offset)
        {
            IShapes retVal = null;
            switch (shapes.Type)
            {
                case Zenlelio.Micro.Graphics.ShapeType.Point:
                    retVal = new PointShapesOffsetShim((IPointShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.Polygon:
                    retVal = new PolygonShapesOffsetShim((IPolygonShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.CrackRegion:
                    retVal = new CrackRegionShapesOffsetShim((ICrackRegionShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.Circle:
                    retVal = new CircleShapesOffsetShim((ICircleShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.Line:
                    retVal = new LineShapesOffsetShim((ILineShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.Rectangle:
                    retVal = new RectangleShapesOffsetShim((IRectangleShapes)shapes, offset);
                    break;
                case Zenlelio.Micro.Graphics.ShapeType.Text:
                    retVal = new TextShapesOffsetShim((ITextShapes)shapes, offset);
                    break;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Exposes polygon shapes together with the filled-outline colors and flags, which come from
    /// the IFilledOutlineShapes members that IPolygonShapes includes.
    /// </summary>
    class PolygonShapesOffsetShim : ShapesOffsetShimBase, IPolygonShapes, IFilledOutlineShapes
    {
        public PolygonShapesOffsetShim(IPolygonShapes polygonShapes, Point offset)
            : base(polygonShapes, offset)
        {

        }

        /// <summary>
        /// The inner collection is returned as is, so its coordinates do not include Offset.
        /// </summary>
        public IAccessElements<IPolygonShape> ShapeCollection
        {
            get
            {
                return PolygonShapes.ShapeCollection;
            }
        }

        public System.Windows.Media.Color DrawColor
        {
            get
            {
                return PolygonShapes.DrawColor;
            }
        }

        public bool DrawOutline
        {
            get { return PolygonShapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return PolygonShapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return PolygonShapes.DrawFilled; }
        }

        /// <summary>
        /// The cast is done on every access. It always succeeds, because the only constructor
        /// accepts an IPolygonShapes.
        /// </summary>
        private IPolygonShapes PolygonShapes
        {
            get
            {
                return (IPolygonShapes)Shapes;
            }
        }
    }

    /// <summary>
    /// Point shapes expose only the draw color here and have no filled-outline members.
    /// </summary>
    class PointShapesOffsetShim : ShapesOffsetShimBase, IPointShapes
    {

        public PointShapesOffsetShim(IPointShapes pointShapes, Point offset)
            : base(pointShapes, offset)
        {

        }

        public IAccessElements<IPointShape> ShapeCollection
        {
            get        
            {
                return PointShapes.ShapeCollection;
            }
        }

        public System.Windows.Media.Color DrawColor
        {
            get { return PointShapes.DrawColor; } 
        }

        private IPointShapes PointShapes
        {
            get
            {
                return (IPointShapes)Shapes;
            }
        }


    }

    /// <summary>
    /// Uses the same forwarding pattern as the polygon wrapper, for crack region shapes.
    /// </summary>
    class CrackRegionShapesOffsetShim : ShapesOffsetShimBase, ICrackRegionShapes, IFilledOutlineShapes
    {
        public CrackRegionShapesOffsetShim(ICrackRegionShapes crackRegionShapes, Point offset)
            : base(crackRegionShapes, offset)
        {

        }

        public IAccessElements<ICrackRegionShape> ShapeCollection
        {
            get 
            {
                return CrackRegionShapes.ShapeCollection;
            }
        }

        public System.Windows.Media.Color DrawColor
        {
            get
            {
                return CrackRegionShapes.DrawColor;
            }
        }

        public bool DrawOutline
        {
            get { return CrackRegionShapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return CrackRegionShapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return CrackRegionShapes.DrawFilled; }
        }

        private ICrackRegionShapes CrackRegionShapes
        {
            get
            {
                return (ICrackRegionShapes)Shapes;
            }
        }

    }

    /// <summary>
    /// Circle shapes are forwarded the same way.
    /// </summary>
    class CircleShapesOffsetShim : ShapesOffsetShimBase, ICircleShapes, IFilledOutlineShapes
    {
        public CircleShapesOffsetShim(ICircleShapes circleShapes, Point offset)
            : base(circleShapes, offset)
        {
        }

        public IAccessElements<ICircleShape> ShapeCollection
        {
            get
            {
                return CircleShapes.ShapeCollection;
            }
        }

        public System.Windows.Media.Color DrawColor
        {
            get
            {
                return CircleShapes.DrawColor;
            }
        }

        public bool DrawOutline
        {
            get { return CircleShapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return CircleShapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return CircleShapes.DrawFilled; }
        }

        private ICircleShapes CircleShapes
        {
            get
            {
                return (ICircleShapes)Shapes;
            }
        }

    }

    /// <summary>
    /// Line shapes forward only their collection and draw color, with no fill or outline members.
    /// </summary>
    class LineShapesOffsetShim : ShapesOffsetShimBase, ILineShapes
    {
        public LineShapesOffsetShim(ILineShapes lineShapes, Point offset)
            : base(lineShapes, offset)
        {

        }

        public IAccessElements<ILineShape> ShapeCollection
        {
            get 
            {
                return LineShapes.ShapeCollection;
            }
        }

        public System.Windows.Media.Color DrawColor
        { 
            get { return LineShapes.DrawColor;  } 
        }

        private ILineShapes LineShapes
        {
            get
            {
                return (ILineShapes)Shapes;
            }
        }
    }
}
