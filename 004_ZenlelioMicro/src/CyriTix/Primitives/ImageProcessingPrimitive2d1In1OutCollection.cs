/*
 * The ordered steps of a Sequence2d (and of SequenceBase2d, the function that runs it on each
 * tile): every step reads what the step before wrote, so the sequence needs the sum of the steps'
 * borders, and it takes a pixel type only when every step takes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Ordered collection of one-input, one-output 2D primitives.
    /// </summary>
    public class ImageProcessingPrimitive2d1In1OutCollection : Collection<ImageProcessingPrimitive2d1In1Out>
    {
        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Pixel types that every step takes; null until CalculateSupportedPixelTypes runs.
        /// </summary>
        private HashSet<PixelType> supportedPixelTypes;

        /// <summary>
        /// A copy holding a copy of each step, so that a tile's sequence can set the steps'
        /// images without touching the configured ones.
        /// </summary>
        public ImageProcessingPrimitive2d1In1OutCollection Clone()
        {
            var clone = new ImageProcessingPrimitive2d1In1OutCollection();
            foreach (ImageProcessingPrimitive2d1In1Out primitive in this)
            {
                clone.Add((ImageProcessingPrimitive2d1In1Out)MemberwiseCloneMethod.Invoke(primitive, null));
            }
            clone.supportedPixelTypes = this.supportedPixelTypes == null ? null : new HashSet<PixelType>(this.supportedPixelTypes);
            return clone;
        }

        /// <summary>
        /// Call this when the steps change: works out once which pixel types every step takes.
        /// </summary>
        public void CalculateSupportedPixelTypes()
        {
            this.supportedPixelTypes = new HashSet<PixelType>(
                Enum.GetValues(typeof(PixelType)).Cast<PixelType>().Where(this.AllStepsSupport));
        }

        public bool SupportsInputPixelType(PixelType pixelType)
        {
            return this.supportedPixelTypes != null ? this.supportedPixelTypes.Contains(pixelType) : this.AllStepsSupport(pixelType);
        }

        /// <summary>
        /// The border that the whole sequence needs around its input: each step shrinks the
        /// images by its own border, so the borders add up; the first step's mode fills it.
        /// </summary>
        public Image2dBorder GetBorder()
        {
            Image2dBorder border = Image2dBorder.Empty;
            bool first = true;
            foreach (ImageProcessingPrimitive2d1In1Out primitive in this)
            {
                Image2dBorder step = primitive.GetBorder2d();
                if (first)
                {
                    border = new Image2dBorder(0, 0, 0, 0, step.Mode);
                    first = false;
                }
                    border.left += step.left;
                    border.top += step.top;
                    border.right += step.right;
                    border.bottom += step.bottom;
            }
            return border;
        }

        protected override void InsertItem(int index, ImageProcessingPrimitive2d1In1Out item)
        {
            base.InsertItem(index, item);
            this.supportedPixelTypes = null;
        }

        protected override void SetItem(int index, ImageProcessingPrimitive2d1In1Out item)
        {
            base.SetItem(index, item);
            this.supportedPixelTypes = null;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.supportedPixelTypes = null;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.supportedPixelTypes = null;
        }

        private bool AllStepsSupport(PixelType pixelType)
        {
            return this.Count > 0 && this.All(primitive => primitive.SupportsInputPixelType(pixelType));
        }
    }
}
