/*
 * Adapts a stored LineShapes collection to the shared line drawing interfaces. It exposes the
 * collection's draw color and a walk over its lines. The walk wraps the first line in a
 * LineAdapter and then points that same wrapper at each following line. A caller must read an
 * element's Start and End before advancing.
 */
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    class LineShapesAdapter : ShapesAdapterBase<LineShapes>, Graphics.ILineShapes
    {

        public LineShapesAdapter(LineShapes s)
            : base(s)
        {
        }

        #region ILineShapes Members

        /// <summary>
        /// Read live from the stored collection on every access. It is not cached.
        /// </summary>
        public System.Windows.Media.Color DrawColor
        {
            get { return Shapes.DrawColor; }
        }

        /// <summary>
        /// Each read creates a new accessor. Start every walk with Advance(null) on a fresh one.
        /// </summary>
        public IAccessElements<Graphics.ILineShape> ShapeCollection
        {
            get
            {
                return new ShapeAccessElementsLine(Shapes);
            }
        }

        #endregion
        #region private nested class members

        private sealed class ShapeAccessElementsLine : ShapeAccessElementsBase<LineShapes, LineShape>, IAccessElements<Graphics.ILineShape>
        {
        
            public ShapeAccessElementsLine(LineShapes lineShapes)
                : base(lineShapes)
            {
            }

            #region IAccessElements<ILineShape> Members

            /// <summary>
            /// Null starts the walk and returns false when there are no lines. Otherwise the
            /// previously returned element is moved to the next line.
            /// </summary>
            public bool Advance(Graphics.ILineShape current, out Graphics.ILineShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }

                
                LineShape lineShape = this.GetNext();
                if (lineShape != null)
                {
                    LineAdapter lineAdapter = current as LineAdapter;
                    // The returned object is the same instance that was passed in, now showing the
                    // new line. At the end of the walk it keeps showing the last line.
                    lineAdapter.SetLineShape(lineShape);
                    next = current;
                                      
                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            /// <summary>
            /// Null for an empty collection, which Advance turns into a false result.
            /// </summary>
            private Graphics.ILineShape GetFirst()
            {
                LineShape res = base.GetFirstBase();
                if (res == null)
                    return null;

                return new LineAdapter(res);
            }

            /// <summary>
            /// Forwards every property to the LineShape it currently refers to. SetLineShape
            /// retargets it during the walk.
            /// </summary>
            private sealed class LineAdapter : Graphics.ILineShape
            {

                private LineShape lineShape;

                public LineAdapter(LineShape ls)
                {
                    this.lineShape = ls;
                }

                #region IShape Members

                public int ShapeID
                {
                    get { return lineShape.ShapeID; }
                }

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return lineShape.GetBoundingBox(ref boundingBox);
                }

                #endregion

                #region ILineShape Members

                public Point Start
                {
                    get { return lineShape.StartPoint; }
                }

                public Point End
                {
                    get { return lineShape.EndPoint; }
                }

                public void SetLineShape(LineShape ls)
                {
                    this.lineShape = ls;
                }

                #endregion
            }
        }

        #endregion
    }
}
