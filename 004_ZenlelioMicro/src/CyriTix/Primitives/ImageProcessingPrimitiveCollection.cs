/*
 * The ordered steps of a sequence of primitives (Sequence2d, Sequence3d): every step reads what the
 * step before wrote, and the sequence takes a pixel type only when every step takes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Ordered collection of one-input, one-output primitives; TCollection is the derived collection.
    /// </summary>
    public abstract class ImageProcessingPrimitiveCollection<TPrimitive, TCollection> : Collection<TPrimitive>
        where TPrimitive : ImageProcessingPrimitive
        where TCollection : ImageProcessingPrimitiveCollection<TPrimitive, TCollection>, new()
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
        public TCollection Clone()
        {
            var clone = new TCollection();
            foreach (TPrimitive primitive in this)
            {
                clone.Add((TPrimitive)MemberwiseCloneMethod.Invoke(primitive, null));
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

        protected override void InsertItem(int index, TPrimitive item)
        {
            base.InsertItem(index, item);
            this.supportedPixelTypes = null;
        }

        protected override void SetItem(int index, TPrimitive item)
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
