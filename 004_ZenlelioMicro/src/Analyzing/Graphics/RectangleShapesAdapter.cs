/*
 * Adapts a stored RectangleShapes collection to the shared rectangle drawing interfaces. The base
 * class provides the draw and fill colors. The walk wraps the first rectangle in a
 * RectangleAdapter and then retargets that same wrapper to each following rectangle. A caller must
 * read TopLeft, Width and Height before advancing.
 */
using System.Windows;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    class RectangleShapesAdapter : ShapesAdapterDrawFillColor<RectangleShapes, RectangleShape>, Graphics.IRectangleShapes
    {
        
        public RectangleShapesAdapter(RectangleShapes s)
            : base(s)
        {
        }

        #region IRectangleShapes Members

        /// <summary>
        /// Returns a new accessor on each read. A walk starts with Advance(null).
        /// </summary>
        public IAccessElements<Graphics.IRectangleShape> ShapeCollection
        {
            get {
                return new ShapeAccessElementsRectangle(Shapes);
            }
        }

        #endregion
        #region private nested class members

        private sealed class ShapeAccessElementsRectangle : ShapeAccessElementsBase<RectangleShapes, RectangleShape>, IAccessElements<Graphics.IRectangleShape>
        {
        
            public ShapeAccessElementsRectangle(RectangleShapes rectShapes)
                : base(rectShapes)
            {
            }

            #region IAccessElements<IRectangleShape> Members

            /// <summary>
            /// Null means start and yields false on an empty collection. Any other value is treated
            /// as the last returned element and is reused for the next rectangle.
            /// </summary>
            public bool Advance(Graphics.IRectangleShape current, out Graphics.IRectangleShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }

                RectangleShape rectangleShape = GetNext();
                
                if (rectangleShape != null)
                {
                    // No new object is made per rectangle. The previously returned instance now
                    // describes the new one, and after the end it keeps the last.
                    RectangleAdapter rectAdapter = current as RectangleAdapter;
                    rectAdapter.SetRectangleShape(rectangleShape);
                    next = current;

                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            /// <summary>
            /// Returns null when there is no first rectangle, which Advance reports as an empty
            /// walk.
            /// </summary>
            private Graphics.IRectangleShape GetFirst()
            {
                RectangleShape res = base.GetFirstBase();
                if (res == null)
                    return null;
                
                return new RectangleAdapter(res);
            }

 
            /// <summary>
            /// Every property is read live from the current RectangleShape. SetRectangleShape is
            /// how the walk moves it.
            /// </summary>
            private sealed class RectangleAdapter : Graphics.IRectangleShape
            {
                private RectangleShape rectangleShape;

                public RectangleAdapter(RectangleShape rs)
                {
                    this.rectangleShape = rs;
                }

                public void SetRectangleShape(RectangleShape rs)
                {
                    this.rectangleShape = rs;
                }

                #region IRectangleShape Members

                public int ShapeID
                {
                    get { return rectangleShape.ShapeID; }
                }

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return rectangleShape.GetBoundingBox(ref boundingBox);
                }

                public Point TopLeft
                {
                    get { return rectangleShape.TopLeft; }
                }

                public int Width
                {
                    get { return rectangleShape.Width;}
                }
                
                public int Height
                {
                    get { return rectangleShape.Height; }
                }

                #endregion

            }
        }

        #endregion
      
    }
}
