/*
 * Groups text labels of ShapeType.Text under one collection ID with draw and fill colors. It adds
 * a label size in points, a lower and an upper size limit, and a flag for whether the size should
 * be scaled. GetMinMaxPoints hands out the two limits when at least one of them is a number.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>TextShapes</summary>
    [Serializable]
    internal class TextShapes : DrawColorShapesBase<TextShape>
    {
        #region Fields
        /// <summary>default text size in points</summary>
        private float sizeInPoints = 8;
        /// <summary>default min size</summary>
        private float sizeInPointsMin = 4;
        /// <summary>default max sizze</summary>
        private float sizeInPointsMax = 15;
        /// <summary>if true, the size should be scaled by the applcation</summary>
        private bool scaleTextSize = true;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TextShapes" /> class
        /// </summary>
        /// <param name="shapesID">int</param>
        public TextShapes(int shapesID) : base(ShapeType.Text, shapesID) { }
        /// <summary>Initializes a new instance of the <see cref="TextShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        public TextShapes(int shapesID, Color drawColor)
            : base(ShapeType.Text, shapesID, drawColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="TextShapes" /> class</summary>
        /// <param name="shapesID">int</param>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public TextShapes(int shapesID, Color drawColor, Color fillColor)
            : base(ShapeType.Text, shapesID, drawColor, fillColor)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="TextShapes" /> class</summary>
        public TextShapes() : this(GenerateShapesID()) { }
        /// <summary>Initializes a new instance of the <see cref="TextShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        public TextShapes(Color drawColor) : this(GenerateShapesID(), drawColor) { }
        /// <summary>Initializes a new instance of the <see cref="TextShapes" /> class</summary>
        /// <param name="drawColor">Color</param>
        /// <param name="fillColor">Color</param>
        public TextShapes(Color drawColor, Color fillColor)
            : this(GenerateShapesID(), drawColor, fillColor) { }
        #endregion
        #region Properties
        /// <summary>Gets or sets the point value</summary>
        public float Points
        {
            // Defaults to 8 points. Nothing ties it to the 4 to 15 limits, so a value outside them
            // is stored as given.
            get { return sizeInPoints; }
            set { sizeInPoints = value; }
        }
        /// <summary>Gets or sets the maximum size in points to display</summary>
        public float SizeInPointsMax
        {
            // No check keeps the maximum above the minimum. NaN is accepted, and it is the value
            // GetMinMaxPoints tests for.
            get { return sizeInPointsMax; }
            set { sizeInPointsMax = value; }
        }
        /// <summary>Gets or sets the minimum size in points to display</summary>
        public float SizeInPointsMin
        {
            get { return sizeInPointsMin; }
            set { sizeInPointsMin = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether if true, the size should be scaled by the applcation
        /// </summary>
        public bool ScaleTextSize
        {
            // Only stored here, and it is true after every constructor.
            get { return scaleTextSize; }
            set { scaleTextSize = value; }
        }
        #endregion
        #region Methods
        /// <summary>GetMinMaxPoints</summary>
        /// <param name="minPoints">ref float</param>
        /// <param name="maxPoints">ref float</param>
        /// <returns>bool</returns>
        public bool GetMinMaxPoints(ref float minPoints, ref float maxPoints)
        {
            // False is returned only when both limits are NaN. If either is a number, both are
            // copied out as they are, NaN included; for example, min 4 with max NaN gives true,
            // minPoints 4 and maxPoints NaN.
            if (!float.IsNaN(sizeInPointsMax) || !float.IsNaN(sizeInPointsMin))
            {
                minPoints = sizeInPointsMin;
                maxPoints = sizeInPointsMax;
                return true;
            }
            // On false, the ref arguments keep the caller's values.
            return false;
        }
        #endregion
    }
}
