/*
 * Adapts a stored PointShapes collection to the shared point drawing interfaces. It exposes the
 * collection's draw color and walks the points. Advance(null) wraps the first point in a
 * PointAdapter, and every later call retargets that one wrapper to the next point. The position,
 * size and style of a point must therefore be read before the next Advance.
 */
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    class PointShapesAdapter : ShapesAdapterBase<PointShapes>, Graphics.IPointShapes
    {
        
        public PointShapesAdapter(PointShapes s)
            : base(s)
        {
        }

        #region IPointShapes Members

        public System.Windows.Media.Color DrawColor
        {
            get { return Shapes.DrawColor; }
        }

        /// <summary>
        /// A new accessor is returned on every read, so a walk begins with a fresh read and
        /// Advance(null).
        /// </summary>
        public IAccessElements<Graphics.IPointShape> ShapeCollection
        {
            get {
                return new ShapeAccessElementsPoint(Shapes);
            }
        }
        
	    #endregion
        #region private nested class members

        private sealed class ShapeAccessElementsPoint : ShapeAccessElementsBase<PointShapes, PointShape>, IAccessElements<Graphics.IPointShape>
        {
        
            public ShapeAccessElementsPoint(PointShapes pointShapes)
                : base(pointShapes)
            {
            }

            #region IAccessElements<IPointShape> Members

            /// <summary>
            /// Null as current means start: the result is false if there are no points. Any other
            /// value is taken as the element from the previous call and is reused for the next
            /// point.
            /// </summary>
            public bool Advance(Graphics.IPointShape current, out Graphics.IPointShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }
                
                PointShape pointShape = GetNext();
                
                if (pointShape != null)
                {
                    
                    // Retargeting in place means no allocation per point. It also means earlier
                    // results change along with it.
                    PointAdapter pointAdapter = current as PointAdapter;
                    pointAdapter.SetPointShape(pointShape);
                    next = current;
                    
                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            /// <summary>
            /// Returns null for an empty collection, which Advance turns into an empty walk.
            /// </summary>
            private Graphics.IPointShape GetFirst()
            {
                PointShape res = base.GetFirstBase();
                if (res == null)
                    return null;

                return new PointAdapter(res);
            }

            /// <summary>
            /// Reads Position, Size and Style live from the current PointShape. SetPointShape is
            /// the only way it moves.
            /// </summary>
            private sealed class PointAdapter : Graphics.IPointShape
            {

                private PointShape pointShape;

                public PointAdapter(PointShape ps)
                {
                    this.pointShape = ps;
                }

                #region IShape Members

                public int ShapeID
                {
                    get { return pointShape.ShapeID; }
                }

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return pointShape.GetBoundingBox(ref boundingBox);
                }

                #endregion

                #region IPointShape Members

                public Point Position
                {
                    get { return pointShape.Point; }
                }

                public double Size
                {
                    get { return pointShape.Size; }
                }

                public Graphics.PointStyle Style
                {
                    get { return pointShape.Style; }
                }

                #endregion

                public void SetPointShape(PointShape ps)
                {
                    this.pointShape = ps;
                }

            }
        }
        #endregion
    }


}
