/*
 * Joins several shape data sources into one shape stream, each source carrying its own offset. The
 * enumerator walks the sources in the order they were added. It hands out each inner shapes object
 * wrapped in an offset shim that holds its source's offset, and it applies an optional filter to
 * the unwrapped objects. Callers must pass back the object they last received. The enumerator
 * unwraps that object before passing it on, because inner enumerators may reuse the object they
 * returned. Apply runs a function over the sources in order and stops early on false.
 */
using Zenlelio.Micro.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    public class ShapesDataAggregator : IShapesData
    {
        private struct ShapesDataAndOffset
        {
            public IShapesData ShapesData;
            public Point Offset;

            public ShapesDataAndOffset(IShapesData shapesData, Point offset)
            {
                ShapesData = shapesData;
                Offset = offset;
            }

            public bool IsValid
            {
                get
                {
                    if (ShapesData == null)
                        return false;
                    return true;
                }
            }
        }

        private sealed class ShapesEnumerator : IAccessElements<IShapes>
        {
            List<ShapesDataAndOffset> shapesData;

            /// <summary>
            /// Index of the source whose enumerator is in curAccessElements. It also selects the
            /// offset applied to the shapes that are returned.
            /// </summary>
            int curIndex;

            IAccessElements<IShapes> curAccessElements;
            bool firstAccess;

            Func<IShapes, bool> filter;

            /// <summary>
            /// The list is only non-null after an Add, so element 0 exists whenever the list does.
            /// The filter is captured here, so later changes to the aggregator's Filter do not
            /// affect an enumeration already running.
            /// </summary>
            public ShapesEnumerator(List<ShapesDataAndOffset> shapesData, Func<IShapes, bool> filter)
            {
                this.filter = filter;
                this.shapesData = shapesData;
                curIndex = 0;
                if (this.shapesData != null)
                {
                    curAccessElements = this.shapesData[0].ShapesData.ShapesCollection;
                    firstAccess = true;
                }
            }

            /// <summary>
            /// Recovers the inner object from a shim, so the inner enumerator sees the exact object
            /// it handed out. Anything that is not a shim is passed through unchanged.
            /// </summary>
            private static IShapes GetRealCurrent(IShapes shapes)
            {
                if (shapes != null)
                {
                    ShapesOffsetShimBase sh = shapes as ShapesOffsetShimBase;
                    if (sh != null)
                        return sh.Shapes;
                }
                return shapes;
            }

            private static IShapes EmbedIntoOffsetShim(IShapes shapes, Point offset)
            {
                return ShapesOffsetShimBase.CreateOffsetShim(shapes, offset);
            }


            /// <summary>
            ///  The current shapes collection could only be referenced correctly by indexCur as a parameter,
            ///  if the referenced Shapes objects were stable in memory.
            ///  Since this cannot be guaranteed, we have to do the (un)packing of shim shapes
            ///  in a control flow ensuring that the 
            ///  almost-corresponding IShapes object can be assured via a member object (via GetRealCurrent()).
            /// </summary>
            private bool AdvanceCore(IShapes current, out IShapes next)
            {

                // curAccessElements is null when a source's ShapesCollection returns null, as a
                // region decorator without a collection does; such a source is skipped like an
                // empty one.
                if (shapesData == null)
                {
                    next = null;
                    return false;
                }

                bool ret;

                if (curAccessElements == null)
                {
                    ret = false;
                    next = null;
                }
                else if (firstAccess)
                {
                    ret = curAccessElements.Advance(current, out next);
                    firstAccess = false;
                }
                else
                {
                    ret = curAccessElements.Advance(current, out next);
                }
                if (ret == true)
                {
                    return true;
                }
                else
                {
                    while (true)
                    {
                        // move to next shapes element
                        curIndex++;
                        if (curIndex >= shapesData.Count)
                        {
                            // end of work
                            next = null;
                            return false;
                        }

                        // The fresh enumerator for the next source is started with a null current, as
                        // its first call requires. The previous current belonged to the source that
                        // just finished.
                        curAccessElements = shapesData[curIndex].ShapesData.ShapesCollection;

                        if (curAccessElements != null && curAccessElements.Advance(null, out next))
                            return true;
                    }

                }

            }

            /// <summary>
            /// In the filtered path, each rejected object is fed back into AdvanceCore, so rejected
            /// shapes still move the inner enumerators forward. Example: a filter accepts only
            /// polygon shapes, and a source yields point shapes and then polygon shapes. The point
            /// shapes are skipped, and the polygon shapes are returned wrapped with that source's
            /// offset.
            /// </summary>
            public bool Advance(IShapes current, out IShapes next)
            {
                if (filter != null)
                {
                    IShapes realCurrent = GetRealCurrent(current);
                    do
                    {
                        if (!AdvanceCore(realCurrent, out realCurrent))
                        {
                            next = null;
                            return false;
                        }
                    }
                    while (!filter(realCurrent));

                    // curIndex is read after AdvanceCore, so the offset belongs to the source that
                    // produced realCurrent, even when the call moved into a new source.
                    next = EmbedIntoOffsetShim(realCurrent, this.shapesData[this.curIndex].Offset);
                    return true;
                }
                else
                {
                    IShapes realCurrent = GetRealCurrent(current);
                    bool ret = AdvanceCore(realCurrent, out realCurrent);
                    if (ret)
                        next = EmbedIntoOffsetShim(realCurrent, this.shapesData[this.curIndex].Offset);
                    else
                        next = null;

                    return ret;
                }
            }
        }


        List<ShapesDataAndOffset> shapesData;

        
        private Func<IShapes, bool> filter;

        #region Constructors
        public ShapesDataAggregator()
        {
        }
        public ShapesDataAggregator(IShapesData shapesData)
        {
            if (shapesData != null)
                Add(shapesData);
        }

        public ShapesDataAggregator(IShapesData shapesData, Point offset)
        {
            if (shapesData != null)
                Add(shapesData, offset);
        }

        public ShapesDataAggregator(IShapesData shapesDataA, IShapesData shapesDataB)
        {
            if (shapesDataA != null)
                Add(shapesDataA);
            if (shapesDataB != null)
                Add(shapesDataB);
        }

        public ShapesDataAggregator(IShapesData shapesDataA, Point offsetA, IShapesData shapesDataB, Point offsetB)
        {
            if (shapesDataA != null)
                Add(shapesDataA, offsetA);
            if (shapesDataB != null)
                Add(shapesDataB, offsetB);
        }
        #endregion

        /// <summary>
        /// Glocal filter for shapes in the dataset
        /// </summary>
        public Func<IShapes, bool> Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                filter = value;
            }
        }



        #region IShapesData Members

        /// <summary>
        /// Each read starts a new enumeration from the first source and takes the current Filter.
        /// It returns null until something has been added.
        /// </summary>
        public IAccessElements<IShapes> ShapesCollection
        {
            get
            {
                if (shapesData == null)
                {
                    return null;
                }
                return new ShapesEnumerator(shapesData, this.Filter);
            }
        }

        #endregion

        public void Add(IShapesData shapesData)
        {
            this.Add(shapesData, new Point(0, 0));
        }

        /// <summary>
        /// Sources keep insertion order, which is also the enumeration order, and adding the same
        /// source twice enumerates it twice. The constructors add only non-null sources, but this
        /// method stores whatever it is given.
        /// </summary>
        public void Add(IShapesData shapesData, Point point)
        {
            if (this.shapesData == null)
                this.shapesData = new List<ShapesDataAndOffset>();
            this.shapesData.Add(new ShapesDataAndOffset(shapesData, point));
        }

        /// <summary>
        /// Applies function to all shapesData; iterations continue only
        /// if the function returns true.
        /// </summary>
        /// <param name="func"></param>
        public void Apply(Func<IShapesData, bool> func)
        {
            if (shapesData != null)
            {
                foreach (ShapesDataAndOffset sh in shapesData)
                {
                    // Iteration stops at the first false, and func receives only the source, not
                    // its offset.
                    if (func(sh.ShapesData) == false)
                        break;
                }
            }
        }
    }
}
