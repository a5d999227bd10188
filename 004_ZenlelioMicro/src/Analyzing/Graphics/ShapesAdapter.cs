/*
 * Wraps shape collections in typed read-only views for the drawing side. ShapesAdapter gives the
 * walker in ShapesData a type tag and a way to rebind an adapter to another collection.
 * ShapesAdapterBase holds the wrapped collection, and ShapesAdapterDrawFillColor forwards its
 * colors and draw flags. CircleShapesAdapter walks its circles through ShapeAccessElementsBase,
 * which keeps a position index so that GetFirstBase must succeed before GetNext, and it reuses one
 * CircleAdapter rebound to each circle in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>ShapesAdapter</summary>
    internal abstract class ShapesAdapter
    {
        #region Properties
        /// <summary>Type</summary>
        public abstract ShapeType Type { get; }
        #endregion
        #region Methods
        /// <summary>SetShapesBase</summary>
        /// <param name="shapes">ShapesBase</param>
        public abstract void SetShapesBase(ShapesBase shapes);
        #endregion
    }
    /// <summary>ShapesAdapterBase<TShapes></summary>
    /// <typeparam name="TShapes">generic type</typeparam>
    internal abstract class ShapesAdapterBase<TShapes> : ShapesAdapter
        where TShapes : ShapesBase
    {
        #region Fields
        /// <summary>shapes</summary>
        private TShapes shapes;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapesAdapterBase<TShapes>" /> class
        /// </summary>
        /// <param name="s">TShapes</param>
        protected ShapesAdapterBase(TShapes s)
        {
            // The collection is held by reference, so the adapter reflects its current contents
            // and colors.
            shapes = s;
        }
        #endregion
        #region Properties
        #region Override of ShapesAdapter
        /// <summary>Gets Type</summary>
        public override ShapeType Type
        {
            // Reads the wrapped collection's Type, so ShapesData compares types by the collection
            // the adapter holds at that moment.
            get { return shapes.Type; }
        }
        /// <summary>Gets ShapesID</summary>
        public int ShapesID
        {
            // ShapesID also comes from whichever collection is wrapped at the moment, so it
            // changes when the adapter is rebound.
            get { return shapes.ShapesID; }
        }
        #endregion
        /// <summary>Gets Shapes</summary>
        protected TShapes Shapes
        {
            // Exposes the wrapped collection only to derived adapters; outside code reaches it
            // through the typed interfaces.
            get { return shapes; }
        }
        /// <summary>Gets Offset</summary>
        public Point Offset
        {
            // Always a new (0,0) point, so these adapters apply no offset.
            get { return new Point(); }
        }
        #endregion
        #region Methods
        #region Override of ShapesAdapter
        /// <summary>SetShapesBase</summary>
        /// <param name="shapes">ShapesBase</param>
        public override void SetShapesBase(ShapesBase shapes)
        {
            // The as cast gives null for a collection of another class, which is why ShapesData
            // rebinds only after comparing Type; a mismatched call would leave the adapter
            // wrapping null.
            TShapes s = shapes as TShapes;
            SetShapes(s);
        }
        #endregion
        /// <summary>SetShapes</summary>
        /// <param name="s">TShapes</param>
        public void SetShapes(TShapes s)
        {
            // Replaces the wrapped collection. Views taken earlier from this adapter, such as a
            // ShapeCollection walker, keep the collection they were built with.
            shapes = s;
        }
        /// <summary>GetBoundingBox</summary>
        /// <param name="boundingBox">ref Rect</param>
        /// <returns>bool</returns>
        public bool GetBoundingBox(ref Rect boundingBox)
        {
            // Forwards to the collection's own bounding box calculation and returns its result
            // unchanged.
            return shapes.GetBoundingBox(ref boundingBox);
        }
        #endregion
    }
    /// <summary>ShapesAdapterDrawFillColor class</summary>
    /// <typeparam name="TShapes"></typeparam>
    /// <typeparam name="TShape"></typeparam>
    internal abstract class ShapesAdapterDrawFillColor<TShapes, TShape> 
        : ShapesAdapterBase<TShapes>, IFilledOutlineShapes
        where TShapes : DrawColorShapesBase<TShape>
        where TShape : ShapeBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ShapesAdapterDrawFillColor<TShapes,TShape>" />
        /// class
        /// </summary>
        /// <param name="s">TShapes</param>
        protected ShapesAdapterDrawFillColor(TShapes s) : base(s)
        {
        }
        #endregion
        #region Implementation of IFilledOutlineShapes
        /// <summary>Gets DrawColor</summary>
        public System.Windows.Media.Color DrawColor
        {
            // The colors and draw flags are read from the collection on every get, so changes to
            // the collection show up at once.
            get { return Shapes.DrawColor; }
        }
        /// <summary>Gets a value indicating whether DrawOutline</summary>
        public bool DrawOutline
        {
            get { return Shapes.DrawOutline; }
        }
        /// <summary>Gets FillColor</summary>
        public System.Windows.Media.Color FillColor
        {
            get { return Shapes.FillColor; }
        }
        /// <summary>Gets a value indicating whether DrawFilled</summary>
        public bool DrawFilled
        {
            get { return Shapes.DrawFilled; }
        }
        #endregion
    }
    /// <summary>CircleShapesAdapter class</summary>
    internal class CircleShapesAdapter 
        : ShapesAdapterDrawFillColor<CircleShapes, CircleShape>, ICircleShapes
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapesAdapter" /> class
        /// </summary>
        /// <param name="s">CircleShapes</param>
        public CircleShapesAdapter(CircleShapes s) : base(s) { }
        #endregion
        #region Implementation of ICircleShapes
        /// <summary>Gets ShapeCollection</summary>
        public IAccessElements<ICircleShape> ShapeCollection
        {
            get
            {
                // Each get creates a new walker positioned before the first circle, so each walk
                // starts with Advance(null, ...).
                return new ShapeAccessElementsCircle(Shapes);
            }
        }
        #endregion
        #region Nested Type: ShapeAccessElementsCircle
        /// <summary>
        /// Nested class to enumerate all circle shapes and wrap them into a
        /// ICircleShape
        /// </summary>
        private sealed class ShapeAccessElementsCircle
            : ShapeAccessElementsBase<CircleShapes, CircleShape>,
              IAccessElements<ICircleShape>
        {
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="ShapeAccessElementsCircle" /> class
            /// </summary>
            /// <param name="circleShapes">CircleShapes</param>
            public ShapeAccessElementsCircle(CircleShapes circleShapes)
                : base(circleShapes)
            {
            }
            #endregion
            #region Implementation of IAccessElements<ICircleShape>
            /// <summary>Advance</summary>
            /// <param name="current">ICircleShape</param>
            /// <param name="next">out ICircleShape</param>
            /// <returns>bool</returns>
            public bool Advance(ICircleShape current, out ICircleShape next)
            {
                // Simple case only return first item
                if (current == null)
                {
                    // A null current begins the walk and wraps the first circle in a new
                    // CircleAdapter; an empty collection gives false.
                    next = GetFirst();
                    if (next == null)
                    {
                        return false;
                    }
                    return true;
                }
                // GetNext throws InvalidOperationException if the first step has not succeeded on
                // this walker, and it returns null once every circle has been handed out.
                CircleShape circleShape = GetNext();
                if (circleShape != null)
                {
                    // Reuse the adapter, because the data type is the unchanged
                    CircleAdapter circleAdapter = current as CircleAdapter;
                    // current is taken to be the CircleAdapter this walker returned. It is rebound
                    // to the next circle and returned again, so references the caller kept now
                    // show the new circle.
                    circleAdapter.SetCircleShape(circleShape);
                    next = current;
                    return true;
                }
                next = null;
                return false;
            }
            #endregion
            #region Methods
            /// <summary>GetFirst</summary>
            /// <returns>ICircleShape</returns>
            private ICircleShape GetFirst()
            {
                CircleShape circleShape = GetFirstBase();
                if (circleShape == null)
                {
                    return null;
                }
                // One adapter is made per walk, and later steps rebind it instead of allocating
                // another.
                return new CircleAdapter(circleShape);
            }
            #endregion
            #region Nested Type: CircleAdapter
            /// <summary>
            /// Nested class to return a ICircleShape as circle
            /// </summary>
            private sealed class CircleAdapter: ICircleShape
            {
                #region Fields
                /// <summary>circleShape</summary>
                private CircleShape circleShape;
                #endregion
                #region Constructors
                /// <summary>
                /// Initializes a new instance of the <see cref="CircleAdapter" /> class
                /// </summary>
                /// <param name="ls">CircleShape</param>
                public CircleAdapter(CircleShape ls)
                {
                    circleShape = ls;
                }
                #endregion
                #region Implementation of ICircleShape
                /// <summary>Gets ShapeID</summary>
                public int ShapeID
                {
                    // All members read straight from the wrapped CircleShape, so values always
                    // match the circle it currently points at.
                    get { return circleShape.ShapeID; }
                }
                /// <summary>GetBoundingBox</summary>
                /// <param name="boundingBox">ref Rect</param>
                /// <returns>bool</returns>
                public bool GetBoundingBox(ref Rect boundingBox)
                {
                    return circleShape.GetBoundingBox(ref boundingBox);
                }
                /// <summary>Gets Center</summary>
                public Point Center
                {
                    get { return circleShape.Center; }
                }
                /// <summary>Gets Radius</summary>
                public double Radius
                {
                    get { return circleShape.Radius; }
                }
                /// <summary>SetCircleShape</summary>
                /// <param name="ls">CircleShape</param>
                public void SetCircleShape(CircleShape ls)
                {
                    // The walker reuses this adapter for the next element by swapping the wrapped
                    // circle here.
                    circleShape = ls;
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }
    #region ShapeAccessElementsBase
    /// <summary>
    /// Common Base to implement IAccessElements
    /// </summary>
    internal abstract class ShapeAccessElementsBase<TShapes, TShape> 
        where TShapes : Shapes<TShape> where TShape : ShapeBase
    {
        #region Fields
        /// <summary>number</summary>
        private int index;
        /// <summary>shapes</summary>
        private TShapes shapes;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ShapeAccessElementsBase<TShapes,TShape>" /> class
        /// </summary>
        /// <param name="shapes">TShapes</param>
        protected ShapeAccessElementsBase(TShapes shapes)
        {
            // Stored by reference; GetFirstBase and GetNext re-read ShapesList on every call.
            this.shapes = shapes;
        }
        #endregion
        #region Methods
        /// <summary>GetFirstBase</summary>
        /// <returns>TShape</returns>
        protected TShape GetFirstBase()
        {
            // index counts how many shapes have been handed out, so a nonzero value means the
            // first was already returned and a second GetFirstBase throws.
            if (index != 0)
            {
                throw new InvalidOperationException(
                    "GetFirst can only be called once");
            }
            IList<TShape> shapesBaseList = shapes.ShapesList;
            // On an empty or null list, default(TShape), which is null for these reference types,
            // is returned and index stays 0, so GetFirstBase may be called again.
            if (shapesBaseList == null || shapesBaseList.Count == 0)
            {
                return default(TShape);
            }
            // index 1 marks the first shape as taken, so GetNext continues from position 1.
            index = 1;
            return shapesBaseList[0];
        }
        /// <summary>GetNext</summary>
        /// <returns>TShape</returns>
        protected TShape GetNext()
        {
            // Calling GetNext before a successful GetFirstBase is an order error and throws.
            if (index == 0)
            {
                // GetFirst needs to be called first
                throw new InvalidOperationException(
                    "GetFirst must be called first");
            }
            IList<TShape> shapesBaseList = shapes.ShapesList;
            // For example, with three shapes GetFirstBase returns element 0 and GetNext returns
            // elements 1 and 2, moving index to 3; the next call finds 3 not below 3 and returns
            // null.
            if (index < shapesBaseList.Count)
            {
                TShape tShape = shapesBaseList[index];
                index = index + 1;
                return tShape;
            }
            return default(TShape);
        }
        #endregion
    }
    #endregion
}
