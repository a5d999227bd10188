/*
 * Keeps an ordered list of shape collections and hands them out one at a time through a
 * forward-only walker with an optional filter. Each read of ShapesCollection creates a fresh
 * walker. Its first Advance with a null current returns a typed adapter for the first accepted
 * collection. Later Advance calls either rebind that same adapter or build a new one when the
 * collection type changes. The filter is not serialized, and ApplyAction ignores it, reaching
 * every collection in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>ShapesData</summary>
    [Serializable]
    public class ShapesData : IShapesData
    {
        #region Fields
        /// <summary>shapesList</summary>
        private List<ShapesBase> shapesList;
        /// <summary>the filter condition to apply</summary>
        [NonSerialized]
        private Func<ShapesBase, bool> filterCondition;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="ShapesData" /> class</summary>
        public ShapesData()
        {
            // The list is created here and never replaced by this class.
            shapesList = new List<ShapesBase>();
        }
        #endregion
        #region Properties
        #region Public
        /// <summary>Gets ShapesList</summary>
        public List<ShapesBase> ShapesList
        {
            // Returns the live list. Adding or removing collections during a walk changes what
            // later Advance calls see, because the walker reads the list by index on each call.
            get { return shapesList; }
        }
        /// <summary>Gets or sets the filter callback condition</summary>
        public Func<ShapesBase, bool> Filter
        {
            // The field is marked NonSerialized, so after deserialization the filter is null and
            // every collection passes; a null filter means no filtering at all.
            get { return filterCondition; }
            set { filterCondition = value; }
        }
        #endregion
        #region Implementation of IShapesData
        /// <summary>
        /// Gets the shapes collection satisfying the filter condition defined 
        /// by the set property
        /// </summary>
        public IAccessElements<IShapes> ShapesCollection
        {
            // Each get builds a new walker at index 0, so a walk must begin with Advance(null,
            // ...) on its own walker and cannot be restarted.
            get { return new ShapesAccessElements(this); }
        }
        #endregion
        #endregion
        #region Methods
        #region Public
        /// <summary>AddShapes</summary>
        /// <param name="s">ShapesBase</param>
        public void AddShapes(ShapesBase s)
        {
            // Duplicates are not rejected; a collection added twice is visited twice by walks and
            // by ApplyAction.
            shapesList.Add(s);
        }
        /// <summary>Clear</summary>
        public void Clear()
        {
            // Empties the list itself, so walkers already created see an empty list on their next
            // call.
            shapesList.Clear();
        }
        /// <summary>ApplyAction</summary>
        /// <param name="action">Action<ShapeBase></param>
        internal void ApplyAction(Action<ShapeBase> action)
        {
            // Every collection is visited in list order regardless of Filter, and each
            // collection's own ApplyAction decides how the action reaches its shapes.
            foreach (ShapesBase shapes in ShapesList)
            {
                shapes.ApplyAction(action);
            }
        }
        #endregion
        #endregion
        #region Nested Type: ShapesAccessElements
        /// <summary>
        /// The standart implementation of IAccessElements for IShapes
        /// </summary>
        private sealed class ShapesAccessElements : IAccessElements<IShapes>
        {
            #region Fields
            /// <summary>number</summary>
            private int index;
            /// <summary>
            /// the associated shapesData the ShapesAccessElements
            /// operates on
            /// </summary>
            private readonly ShapesData shapesData;
            #endregion
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="ShapesAccessElements" /> class
            /// </summary>
            /// <param name="shapesData">ShapesData</param>
            public ShapesAccessElements(ShapesData shapesData)
            {
                // The walker keeps a reference, not a snapshot, and re-reads ShapesList and Filter
                // at each step.
                this.shapesData = shapesData;
            }
            #endregion
            #region Implementation of IAccessElements<IShapes>
            /// <summary>Advance</summary>
            /// <param name="current">IShapes</param>
            /// <param name="next">out IShapes</param>
            /// <returns>bool</returns>
            public bool Advance(IShapes current, out IShapes next)
            {
                // Simple case only return first item
                if (current == null)
                {
                    // A null current starts the walk: GetFirst finds the first accepted
                    // collection, and false is returned if there is none. Any non-null current
                    // needs GetFirst to have run; while index is still 0, an
                    // InvalidOperationException is thrown below.
                    next = GetFirst();
                    if (next == null)
                    {
                        return false;
                    }
                    return true;
                }
                // Check wheter GetFirst has been called, because only then it
                // is possible to work with the 'current' element otherwise
                // it would be to 'associate' it with the correct IShapes
                // so that the subsequent calls to 'Advance' will work!
                if (index == 0)
                {
                    // GetFirst needs to be called first
                    throw new InvalidOperationException("GetFirst must be called first");
                }
                if (current == null)
                {
                    throw new ArgumentException("current must not be null");
                }
                // index is one past the last collection handed out, so the search resumes right
                // after it.
                IList<ShapesBase> shapesBaseList = shapesData.ShapesList;
                if (index < shapesBaseList.Count)
                {
                    // Hold on to the current Adapter (current is/must be (if called first)
                    // the adapter the GetFirst-Method creates) or TypeCast it!
                    ShapesAdapter shapesAdapter = current as ShapesAdapter;
                    // Search further that can be caught by the filter
                    ShapesBase s = null;
                    // With a filter, rejected collections are skipped. For example, for [A, B, C]
                    // where only B passes, GetFirst returns B and sets index to 2; the next call
                    // checks C, finds nothing and returns false with index still 2.
                    if (shapesData.Filter != null)
                    {
                        for (int i = index; i < shapesBaseList.Count; ++i)
                        {
                            if (shapesData.Filter(shapesBaseList[i]))
                            {
                                s = shapesBaseList[i];
                                index = i + 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise we jump to the 'next' index as there is no filter
                        s = shapesBaseList[index];
                        // Without a filter, each call takes the next entry. For example, with
                        // three collections index goes 1, 2, 3, and the fourth call fails the
                        // index check and returns false.
                        index = index + 1;
                    }
                    // Create a Adapter, that is the coretype or a new typed ShapesXAdapter
                    // that is the correct typed one for the IShapes.
                    // If the type hasn't changed reuse the adapter
                    if (s == null)
                    {
                        // Reached only when the filter rejected every remaining collection.
                        next = null;
                        return false;
                    }
                    // The passed adapter is reused when its type matches, so the caller gets the
                    // same object rebound to the new collection and must not expect an earlier
                    // reference to keep its old data.
                    if (s.Type == shapesAdapter.Type)
                    {
                        shapesAdapter.SetShapesBase(s);
                        next = current;
                    }
                    else
                    {
                        // A type change needs a differently typed adapter, so a new one is built
                        // and current is left as it was.
                        next = ShapesAdapterForShapes(s);
                    }
                    return true;
                }
                next = null;
                return false;
            }
            #endregion
            #region Methods
            /// <summary>GetFirst</summary>
            /// <returns>IShapes</returns>
            private IShapes GetFirst()
            {
                // A walker allows one successful GetFirst. After an empty result index stays 0, so
                // the call may be repeated.
                if (index != 0)
                {
                    throw new InvalidOperationException(
                        "GetFirst can only be called once");
                }
                IList<ShapesBase> shapesBaseList = shapesData.ShapesList;
                if (shapesBaseList == null || shapesBaseList.Count == 0)
                {
                    return null;
                }
                // Search first thats interesting (that can be caught by the filter)
                if (shapesData.Filter != null)
                {
                    // index is set one past the match so that Advance resumes after it.
                    for (int i = 0; i < shapesBaseList.Count; ++i)
                    {
                        if (shapesData.Filter(shapesBaseList[i]))
                        {
                            index = i + 1;
                            return ShapesAdapterForShapes(shapesBaseList[i]);
                        }
                    }
                    // Nothing found return empty
                    return null;
                }
                index = 1;
                return ShapesAdapterForShapes(shapesBaseList[0]);
            }
            /// <summary>
            /// Create the correct typed ShapesXAdapter for the specified S shapesBase
            /// </summary>
            /// <param name="s">ShapesBase</param>
            /// <returns>IShapes</returns>
            private static IShapes ShapesAdapterForShapes(ShapesBase s)
            {
                // Create the correct typed ShapesXAdapter for the IShapes
                switch (s.Type)
                {
                    // Each case casts with as, so a collection whose Type does not match its class
                    // gives an adapter that wraps null.
                    case ShapeType.Line:
                        return new LineShapesAdapter(s as LineShapes);
                    case ShapeType.Circle:
                        return new CircleShapesAdapter(s as CircleShapes);
                    case ShapeType.Rectangle:
                        return new RectangleShapesAdapter(s as RectangleShapes);
                    case ShapeType.Polygon:
                        return new PolygonShapesAdapter(s as PolygonShapes);
                    case ShapeType.Point:
                        return new PointShapesAdapter(s as PointShapes);
                    case ShapeType.CrackRegion:
                        return new CrackRegionShapesAdapter(s as CrackRegionShapes);
                    case ShapeType.Text:
                        return new TextShapesAdapter(s as TextShapes);
                    // Types without a case give null, so Advance with a null current returns false
                    // when the first accepted collection is of such a type.
                    default:
                        return null;
                }
            }
            #endregion
        }
        #endregion
    }
}
