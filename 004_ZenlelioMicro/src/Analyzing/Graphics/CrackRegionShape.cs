/*
 * Stores one region outlined by an outer crack contour and any number of inner contours, each kept
 * as a start point, a crack count and a packed ushort array. Callers fill the outer contour with
 * SetOuterCracks and append inner contours with AddInnerCracks, which creates the inner list on
 * first use. GetOuterCracks and GetInnerCracks read the same three values back. ApplyAllPoints
 * moves the region by passing each contour's start point, never its packed data, through a
 * caller's function. Because ContourInfo is a struct, every change must be written into the field
 * or list slot that holds it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>CrackRegionShape</summary>
    [Serializable]
    internal class CrackRegionShape : ShapeBase
    {
        #region Fields
        /// <summary>outer</summary>
        private ContourInfo outer;
        /// <summary>innerContours</summary>
        private IList<ContourInfo> innerContours;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CrackRegionShape" /> class
        /// </summary>
        /// <param name="shapeID">int</param>
        public CrackRegionShape(int shapeID) : base(shapeID) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="CrackRegionShape" /> class
        /// </summary>
        public CrackRegionShape() : this(GenerateShapeID()) { }
        #endregion
        #region Properties
        /// <summary>Gets or sets OuterCrackRegion</summary>
        public ContourInfo OuterCrackRegion
        {
            // The getter returns a copy of the struct, so changing the copy's fields leaves this
            // shape unchanged; use SetOuterCracks or assign a whole value back.
            get { return outer; }
            set { outer = value; }
        }
        /// <summary>Gets or sets InnerCrackRegions</summary>
        public IList<ContourInfo> InnerCrackRegions
        {
            // Null until AddInnerCracks runs or a list is assigned, which is why GetInnerCracks
            // and ApplyInnerPoints check for null first.
            get { return innerContours; }
            set { innerContours = value; }
        }
        #endregion
        #region Methods
        /// <summary>GetOuterCracks</summary>
        /// <param name="start">out Point</param>
        /// <param name="cracksCount">out int</param>
        /// <param name="packedCracks">out ushort[]</param>
        public void GetOuterCracks(out Point start, out int cracksCount, out ushort[] packedCracks)
        {
            // Before SetOuterCracks or an assignment, the outer contour is the default struct, so
            // this yields (0,0), zero cracks and a null array.
            start = outer.Start;
            cracksCount = outer.CracksCount;
            packedCracks = outer.PackedCracks;
        }
        /// <summary>SetOuterCracks</summary>
        /// <param name="start">Point</param>
        /// <param name="cracksCount">int</param>
        /// <param name="packedCracks">ushort[]</param>
        public void SetOuterCracks(Point start, int cracksCount, ushort[] packedCracks)
        {
            // Writes go straight into the field rather than through the property, which would hand
            // back a copy and drop the changes.
            outer.Start = start;
            outer.CracksCount = cracksCount;
            outer.PackedCracks = packedCracks;
        }
        /// <summary>AddInnerCracks</summary>
        /// <param name="start">Point</param>
        /// <param name="cracksCount">int</param>
        /// <param name="packedCracks">ushort[]</param>
        public void AddInnerCracks(Point start, int cracksCount, ushort[] packedCracks)
        {
            // The packed array is stored by reference, not copied, so later edits the caller makes
            // to it show up in this contour.
            ContourInfo newInner = new ContourInfo(start)
            { CracksCount = cracksCount, PackedCracks = packedCracks };
            EnsureInner();
            innerContours.Add(newInner);
        }
        /// <summary>GetInnerCracks</summary>
        /// <param name="index">int</param>
        /// <param name="start">out Point</param>
        /// <param name="cracksCount">out int</param>
        /// <param name="packedCracks">out ushort[]</param>
        /// <returns>bool</returns>
        public bool GetInnerCracks(int index, out Point start, out int cracksCount, out ushort[] packedCracks)
        {
            // Only indices below Count are read. For a null list or an index at or past the end,
            // the out values become (0,0), 0 and null and false is returned; for example, with two
            // inner contours index 2 returns false.
            if (InnerCrackRegions != null && index < InnerCrackRegions.Count)
            {
                start = InnerCrackRegions[index].Start;
                cracksCount = InnerCrackRegions[index].CracksCount;
                packedCracks = InnerCrackRegions[index].PackedCracks;
                return true;
            }
            start = default(Point);
            cracksCount = 0;
            packedCracks = null;
            return false;
        }
        /// <summary>ApplyAllPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        public void ApplyAllPoints(Func<Point, Point> op)
        {
            // Inner contours are passed to op before the outer one, which matters only if op keeps
            // state between calls.
            ApplyInnerPoints(op);
            ApplyOuterPoints(op);
        }
        /// <summary>ApplyOuterPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        private void ApplyOuterPoints(Func<Point, Point> op)
        {
            // An outer contour with zero cracks counts as empty, so its start is left unmoved even
            // when a start point was set.
            if (!outer.IsEmpty)
            {
                outer.Apply(op);
            }
        }
        /// <summary>ApplyInnerPoints</summary>
        /// <param name="op">Func<Point, Point></param>
        private void ApplyInnerPoints(Func<Point, Point> op)
        {
            if (innerContours != null)
            {
                for (int index = 0; index < innerContours.Count; ++index)
                {
                    // The element is a struct copy, so it is transformed and then written back
                    // into the same slot; without the write-back the list would keep the old
                    // start.
                    ContourInfo contourInfo = innerContours[index];
                    contourInfo.Apply(op);
                    innerContours[index] = contourInfo;
                }
            }
        }
        /// <summary>EnsureInner</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Ignore warning")]
        private void EnsureInner()
        {
            if (innerContours == null)
            {
                innerContours = new List<ContourInfo>();
            }
        }
        #endregion
        #region ContourInfo
        /// <summary>
        /// One contour. Only Start holds a coordinate here; CracksCount and PackedCracks are
        /// carried as given and never read or checked inside the struct.
        /// </summary>
        public struct ContourInfo
        {
            /// <summary>Start</summary>
            public Point Start;
            /// <summary>CracksCount</summary>
            public int CracksCount;
            /// <summary>PackedCracks</summary>
            public ushort[] PackedCracks;
            /// <summary>Initializes a new instance of the <see cref="ContourInfo" /> struct</summary>
            /// <param name="startX">float</param>
            /// <param name="startY">float</param>
            public ContourInfo(float startX, float startY)
                : this(new Point(startX, startY))
            {
            }
            /// <summary>Initializes a new instance of the <see cref="ContourInfo" /> struct</summary>
            /// <param name="start">Point</param>
            public ContourInfo(Point start)
            {
                // Both constructors give zero cracks and no array, so a new contour reports
                // IsEmpty until CracksCount is set.
                Start = start;
                PackedCracks = null;
                CracksCount = 0;
            }
            /// <summary>Gets a value indicating whether IsEmpty</summary>
            public bool IsEmpty
            {
                // Only CracksCount decides; a contour with a non-null array but a count of 0 is
                // still empty.
                get { return CracksCount == 0 ? true : false; }
            }
            /// <summary>Apply</summary>
            /// <param name="op">Func<Point, Point></param>
            public void Apply(Func<Point, Point> op)
            {
                // Only the start point is transformed; the packed crack data is left as it is.
                Start = op(Start);
            }
        }
        #endregion
    }
}
