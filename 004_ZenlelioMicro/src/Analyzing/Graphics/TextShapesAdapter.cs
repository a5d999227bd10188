/*
 * Adapts a stored TextShapes collection to the shared text drawing interfaces. It exposes the
 * collection-wide styling (outline and fill colors and switches, text size and its scaling range)
 * and walks the labels. Every styling value is forwarded to the stored collection on each access.
 * The walk wraps the first label in a TextAdapter and then retargets that wrapper to each
 * following label, so a label's Position and Text must be read before the next Advance.
 */
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    using Graphics = Zenlelio.Micro.Graphics;

    /// <summary>
    /// Unlike the polygon and rectangle adapters, this class derives from ShapesAdapterBase, so it
    /// forwards its colors and fill switches itself.
    /// </summary>
    class TextShapesAdapter : ShapesAdapterBase<TextShapes>, Graphics.ITextShapes
    {
        
        public TextShapesAdapter(TextShapes s)
            : base(s)
        {
        }

        #region ITextShapes Members

        /// <summary>
        /// Each read gives a new accessor. A walk starts with Advance(null).
        /// </summary>
        public IAccessElements<Graphics.ITextShape> ShapeCollection
        {
            get {
                return new ShapeAccessElementsText(Shapes);
            }
        }

        public System.Windows.Media.Color DrawColor
        {
            get { return Shapes.DrawColor; }
        }

        public bool DrawOutline
        {
            get { return Shapes.DrawOutline; }
        }

        public System.Windows.Media.Color FillColor
        {
            get { return Shapes.FillColor; }
        }

        public bool DrawFilled
        {
            get { return Shapes.DrawFilled; }
        }

        /// <summary>
        /// Whether text size follows the view scale comes straight from the stored collection.
        /// Points and GetMinMaxPoints supply the size and its limits.
        /// </summary>
        public bool ScaleTextSize
        {
            get { return Shapes.ScaleTextSize; }
        }

        public float Points
        {
            get { return Shapes.Points; }
        }

        /// <summary>
        /// The result and both bounds are whatever the stored collection reports. This adapter adds
        /// no default of its own.
        /// </summary>
        public bool GetMinMaxPoints(ref float minPoints, ref float maxPoints)
        {
            return Shapes.GetMinMaxPoints(ref minPoints, ref maxPoints);
        }

        #endregion

        #region private nested class members

        private sealed class ShapeAccessElementsText : ShapeAccessElementsBase<TextShapes, TextShape>, IAccessElements<Graphics.ITextShape>
        {
        
            public ShapeAccessElementsText(TextShapes textShapes)
                : base(textShapes)
            {
            }

            #region IAccessElements<ITextShape> Members

            /// <summary>
            /// Null starts the walk and returns false if there are no labels. Otherwise the
            /// previously returned element is moved to the next label.
            /// </summary>
            public bool Advance(Graphics.ITextShape current, out Graphics.ITextShape next)
            {
                // GetFirst
                if (current == null)
                {
                    next = GetFirst();
                    if (next == null)
                        return false;
                    return true;
                }

                TextShape textShape = base.GetNext();
                if (textShape != null)
                {
                    // Retargets the wrapper in place, so earlier references now show the new
                    // label. At the end the wrapper keeps the last one.
                    TextAdapter textAdapter = current as TextAdapter;
                    textAdapter.TextShape = textShape;
                    next = current;
                    
                    return true;
                }

                next = null;
                return false;
            }

            #endregion

            private Graphics.ITextShape GetFirst()
            {
                TextShape res = base.GetFirstBase();
                if (res == null)
                    return null;

                return new TextAdapter(res);
            }

            /// <summary>
            /// Reads Position and Text live from the current TextShape. The TextShape setter is the
            /// only way it changes.
            /// </summary>
            private sealed class TextAdapter : Graphics.ITextShape
            {
                private TextShape textShape;

                public TextAdapter(TextShape ts)
                {
                    this.textShape = ts;
                }

                public TextShape TextShape
                {
                    set { this.textShape = value; }
                }

                #region IShape Members

                public int ShapeID
                {
                    get { return textShape.ShapeID; }
                }

                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return textShape.GetBoundingBox(ref boundingBox);
                }

                #endregion

                #region ITextShape Members

                public System.Windows.Point Position
                {
                    get { return textShape.Position; }
                }

                public string Text
                {
                    get { return textShape.Text; }
                }

                #endregion
            }
        }
        #endregion
		
    }
}
