/*
 * Serializable shape data. ShapeBase gives each shape an integer ID and a cached bounding box,
 * which subclasses supply through CoreCalcBoundingBox and CalcBoundingBox stores; CircleShape
 * derives its box from its center and radius. ShapesBase and Shapes<TShape> hold a typed list with
 * a collection ID and a fixed type, and apply actions to every member. DrawColorShapesBase adds
 * outline and fill settings, keeping colours as System.Drawing.Color while exposing them as WPF
 * colours. Default IDs come from two static counters, one for shapes and one for collections.
 */
namespace Zenlelio.Micro.Analyzing.Graphics
{
    using System;
    using System.Windows;
    using Zenlelio.Micro.Graphics;

    /// <summary>
    /// ShapeBase.
    /// </summary>
    [Serializable]
    public abstract class ShapeBase
    {
        #region Static

        /// <summary>
        /// The shape ID counter
        /// </summary>
        private static int shapeIDCounter;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeBase"/> class.
        /// </summary>
        /// <param name="shapeID">The shape ID.</param>
        protected ShapeBase(int shapeID)
        {
            // The ID is stored as given, without checking it against IDs already handed out.
            this.shapeID = shapeID;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="ShapeBase"/> class from being created.
        /// </summary>
        private ShapeBase()
        {
        }

        #endregion

        /// <summary>
        /// The shape ID
        /// </summary>
        private int shapeID;

        /// <summary>
        /// The bounding box
        /// </summary>
        private Rect boundingBox = Rect.Empty;

        /// <summary>
        /// Gets or sets the shape ID.
        /// </summary>
        /// <value>
        /// The shape ID.
        /// </value>
        public int ShapeID
        {
            get
            {
                return shapeID;
            }

            set
            {
                shapeID = value;
            }
        }

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        public Rect BoundingBox
        {
            // Returns the cached box as stored. It stays Rect.Empty until CalcBoundingBox succeeds
            // or a caller sets it, and changing subclass data such as a circle's radius does not
            // refresh it.
            get
            {
                return boundingBox;
            }

            set
            {
                boundingBox = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the bounding box is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if bounding box is valid; otherwise, <c>false</c>.
        /// </value>
        public bool BoundingBoxValid
        {
            get
            {
                // Rect.Empty, the initial value, is rejected first.
                if (boundingBox.IsEmpty)
                {
                    return false;
                }

                // Degenerate boxes also count as invalid; a box with width 0 and height 5 fails
                // here.
                if (boundingBox.Width <= 0 || boundingBox.Height <= 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>
        ///   <c>true</c> if the bounding box is ok, <c>false</c> otherwise
        /// </returns>
        public bool GetBoundingBox(ref Rect boundingBox)
        {
            // The caller's variable is overwritten only when the cached box is valid. Otherwise it
            // keeps whatever the caller put in, and the return value is false.
            if (BoundingBoxValid)
            {
                boundingBox = BoundingBox;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calc bounding box in pix
        /// </summary>
        public void CalcBoundingBox()
        {
            Rect boundingBox = new Rect();
            // On failure the stored box is left as it was, not cleared; with the base
            // CoreCalcBoundingBox this always happens, so a shape without an override keeps its
            // earlier box.
            if (CoreCalcBoundingBox(ref boundingBox))
            {
                BoundingBox = boundingBox;
            }
        }

        /// <summary>
        /// Applies the action.
        /// </summary>
        /// <param name="action">The action.</param>
        public virtual void ApplyAction(Action<ShapeBase> action)
        {
            // The base applies the action to this shape only; the method is virtual so a subclass
            // can extend it.
            action(this);
        }

        /// <summary>
        /// Generates the shape ID.
        /// </summary>
        /// <returns></returns>
        protected static int GenerateShapeID()
        {
            // Pre-increment makes 1 the first generated ID, so the counter never produces 0. One
            // counter serves all ShapeBase subclasses. Being static, it is not stored with
            // serialized shapes and starts from zero in each process.
            return ++shapeIDCounter;
        }

        /// <summary>
        /// Cores the calculate bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>
        ///   <c>true</c> if sucessfull, <c>false</c> otherwise
        /// </returns>
        protected virtual bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // The default reports failure, which makes CalcBoundingBox keep the current box.
            return false;
        }
    }

    /// <summary>
    /// Circle Shape.
    /// </summary>
    [Serializable]
    public class CircleShape : ShapeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShape"/> class.
        /// </summary>
        public CircleShape()
            : this(GenerateShapeID())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShape"/> class.
        /// </summary>
        /// <param name="shapeID">The shape ID.</param>
        public CircleShape(int shapeID)
            : base(shapeID)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShape"/> class.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        public CircleShape(Point center, double radius)
            : this(GenerateShapeID(), center, radius)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShape"/> class.
        /// </summary>
        /// <param name="shapeID">The shape ID.</param>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        public CircleShape(int shapeID, Point center, double radius)
            : base(shapeID)
        {
            // Center and radius are stored without validation, and no bounding box is computed
            // here; CalcBoundingBox must be called to fill it.
            this.center = center;
            this.radius = radius;
        }
        #endregion

        #region Fields

        /// <summary>
        /// The center
        /// </summary>
        private Point center;

        /// <summary>
        /// The radius
        /// </summary>
        private double radius;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public double Radius
        {
            get
            {
                return radius;
            }

            set
            {
                // Setting the radius does not update the cached bounding box.
                radius = value;
            }
        }

        /// <summary>
        /// Gets or sets the center.
        /// </summary>
        /// <value>
        /// The center.
        /// </value>
        public Point Center
        {
            get
            {
                return center;
            }

            set
            {
                // Moving the center does not update the cached bounding box either.
                center = value;
            }
        }
        #endregion

        /// <summary>
        /// Cores the calculate bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>
        ///   <c>true</c> if sucessfull, <c>false</c> otherwise
        /// </returns>
        protected override bool CoreCalcBoundingBox(ref Rect boundingBox)
        {
            // This override always reports success, so CalcBoundingBox on a circle always replaces
            // the cached box with the helper's result for the current center and radius.
            boundingBox = ShapeBoundingBoxHelper.CalcBoundingBoxCircle(Center, Radius);
            return true;
        }
    }

    /// <summary>
    /// Shapes Base.
    /// </summary>
    [Serializable]
    public abstract class ShapesBase
    {
        #region Static

        /// <summary>
        /// The shapes ID counter
        /// </summary>
        private static int shapesIDCounter;
        #endregion

        /// <summary>
        /// The type
        /// </summary>
        private ShapeType type;

        /// <summary>
        /// The shapes ID
        /// </summary>
        private int shapesID;

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Applies the action.
        /// </summary>
        /// <param name="action">The action.</param>
        internal abstract void ApplyAction(Action<ShapeBase> action);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapesBase"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="shapesID">The shape collection ID.</param>
        protected ShapesBase(ShapeType type, int shapesID)
        {
            // The type is fixed here because Type has no setter, while the collection ID can be
            // changed later through ShapesID.
            this.type = type;
            this.shapesID = shapesID;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public ShapeType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Gets or sets the shapes ID.
        /// </summary>
        /// <value>
        /// The shapes ID.
        /// </value>
        public int ShapesID
        {
            get
            {
                return shapesID;
            }

            set
            {
                shapesID = value;
            }
        }

        /// <summary>
        /// Get the shapes bounding box in pix
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>
        ///   <c>true</c> if bounding box is valid, otherwise <c>false</c>
        /// </returns>
        public virtual bool GetBoundingBox(ref Rect boundingBox)
        {
            // The default leaves the caller's rect untouched and returns false; none of the
            // collection classes in this file override it.
            return false;
        }

        /// <summary>
        /// Converts to media color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        protected static System.Windows.Media.Color ToMediaColor(System.Drawing.Color color)
        {
            // The four 8-bit channels are copied one to one, so converting to the other colour
            // type and back keeps A, R, G and B unchanged.
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts a media color to a drawing color
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        protected static System.Drawing.Color ToDrawingColor(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Generates the shapes ID.
        /// </summary>
        /// <returns></returns>
        protected static int GenerateShapesID()
        {
            // This counter is separate from the shape counter, so a collection and a shape can
            // share a number; the first collection ID generated is 1.
            return ++shapesIDCounter;
        }
    }

    /// <summary>
    /// Shapes Base.
    /// </summary>
    /// <typeparam name="TShape">The type of the shape.</typeparam>
    [Serializable]
    internal abstract class Shapes<TShape> : ShapesBase
        where TShape : ShapeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Shapes{TShape}"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="shapesID">The shape collection ID.</param>
        protected Shapes(ShapeType type, int shapesID)
            : base(type, shapesID)
        {
            // The list is created once here and never replaced. ShapesList returns it directly, so
            // callers can add, remove and clear through that reference.
            shapeList = new System.Collections.Generic.List<TShape>();
        }

        #endregion

        /// <summary>
        /// The shape list
        /// </summary>
        private System.Collections.Generic.List<TShape> shapeList;

        /// <summary>
        /// Gets the shapes list.
        /// </summary>
        /// <value>
        /// The shapes list.
        /// </value>
        public System.Collections.Generic.IList<TShape> ShapesList
        {
            get
            {
                return shapeList; 
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            System.Collections.Generic.IList<TShape> x = ShapesList;
            if (x != null)
            {
                x.Clear();
            }
        }

        /// <summary>
        /// Applies the action.
        /// </summary>
        /// <param name="action">The action.</param>
        internal override void ApplyAction(Action<ShapeBase> action)
        {
            // Each member receives the action through its own virtual ApplyAction. Adding or
            // removing list items inside the action makes the List enumerator throw
            // InvalidOperationException.
            foreach(TShape s in ShapesList)
            {
                s.ApplyAction(action);
            }
        }

        /// <summary>
        /// Adds the specified s.
        /// </summary>
        /// <param name="s">The s.</param>
        public void Add(TShape s)
        {
            // Duplicates are kept, so a shape added twice receives every applied action twice.
            ShapesList.Add(s);
        }
    }

    /// <summary>
    /// Draw Color Shapes Base.
    /// </summary>
    /// <typeparam name="TShape">The type of the shape.</typeparam>
    [Serializable]
    internal class DrawColorShapesBase<TShape> : Shapes<TShape>
       where TShape : ShapeBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawColorShapesBase{TShape}"/> class.
        /// </summary>
        /// <param name="shapeType">The type.</param>
        /// <param name="shapesID">The shape collection ID.</param>
        public DrawColorShapesBase(ShapeType shapeType, int shapesID)
            : base(shapeType, shapesID)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawColorShapesBase{TShape}"/> class.
        /// </summary>
        /// <param name="shapeType">The type.</param>
        /// <param name="shapesID">The shape collection ID.</param>
        /// <param name="drawColor">The draw color.</param>
        public DrawColorShapesBase(ShapeType shapeType, int shapesID, System.Windows.Media.Color drawColor)
            : this(shapeType, shapesID)
        {
            // Giving a draw colour also turns the outline on. With only type and ID both flags
            // stay false, and the unset colours read back as all-zero ARGB.
            DrawColor = drawColor;
            DrawOutline = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawColorShapesBase{TShape}"/> class.
        /// </summary>
        /// <param name="shapeType">The type.</param>
        /// <param name="shapesID">The shape collection ID.</param>
        /// <param name="drawColor">Color of the draw.</param>
        /// <param name="fillColor">Color of the fill.</param>
        public DrawColorShapesBase(ShapeType shapeType, int shapesID, System.Windows.Media.Color drawColor, System.Windows.Media.Color fillColor)
            : this(shapeType, shapesID)
        {
            // With both colours given, both outline and fill drawing are enabled.
            DrawColor = drawColor;
            DrawOutline = true;
            FillColor = fillColor;
            DrawFilled = true;
        }

        #endregion

        /// <summary>
        /// The draw color
        /// </summary>
        private System.Drawing.Color drawColor;

        /// <summary>
        /// The draw outline flag
        /// </summary>
        private bool drawOutline;

        /// <summary>
        /// The fill color
        /// </summary>
        private System.Drawing.Color fillColor;

        /// <summary>
        /// The draw filled flag
        /// </summary>
        private bool drawFilled;

        /// <summary>
        /// Gets or sets the color of the draw.
        /// </summary>
        /// <value>
        /// The color of the draw.
        /// </value>
        public System.Windows.Media.Color DrawColor
        {
            get
            {
                // The stored System.Drawing.Color is converted on every read; only the 8-bit A, R,
                // G and B channels survive the round trip through the setter.
                return ToMediaColor(drawColor);
            }

            set
            {
                drawColor = ToDrawingColor(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw filled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [draw filled]; otherwise, <c>false</c>.
        /// </value>
        public bool DrawFilled
        {
            get
            {
                return drawFilled;
            }

            set
            {
                drawFilled = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the fill.
        /// </summary>
        /// <value>
        /// The color of the fill.
        /// </value>
        public System.Windows.Media.Color FillColor
        {
            get
            {
                return ToMediaColor(fillColor);
            }

            set
            {
                fillColor = ToDrawingColor(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw outline].
        /// </summary>
        /// <value>
        /// <c>true</c> if [draw outline]; otherwise, <c>false</c>.
        /// </value>
        public bool DrawOutline
        {
            get
            {
                return drawOutline;
            }

            set
            {
                drawOutline = value;
            }
        }
    }

    /// <summary>
    /// Circle shapes.
    /// </summary>
    [Serializable]
    internal class CircleShapes : DrawColorShapesBase<CircleShape>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        /// <param name="shapesID">The shape collection ID.</param>
        public CircleShapes(int shapesID)
            : base(ShapeType.Circle, shapesID)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        /// <param name="shapesID">The shape collection ID.</param>
        /// <param name="drawColor">The draw color.</param>
        public CircleShapes(int shapesID, System.Windows.Media.Color drawColor)
            : base(ShapeType.Circle, shapesID, drawColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        /// <param name="shapesID">The shape collection ID.</param>
        /// <param name="drawColor">The draw color.</param>
        /// <param name="fillColor">The fill color.</param>
        public CircleShapes(int shapesID, System.Windows.Media.Color drawColor, System.Windows.Media.Color fillColor)
            : base(ShapeType.Circle, shapesID, drawColor, fillColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        public CircleShapes()
            : this(GenerateShapesID())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        /// <param name="drawColor">Color of the draw.</param>
        public CircleShapes(System.Windows.Media.Color drawColor)
            : this(GenerateShapesID(), drawColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleShapes"/> class.
        /// </summary>
        /// <param name="drawColor">Color of the draw.</param>
        /// <param name="fillColor">Color of the fill.</param>
        public CircleShapes(System.Windows.Media.Color drawColor, System.Windows.Media.Color fillColor)
            : this(GenerateShapesID(), drawColor, fillColor)
        {
        }
        #endregion
    }
}
