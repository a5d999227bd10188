/*
 * Marks a function property whose value should follow the image size along one dimension.
 * ImagePyramidPreviewProvider multiplies such values by the preview scale when the dimension is X
 * or Y and leaves other dimensions unscaled.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// For function properties that must be scaled with the image in their dimension.  For example, if an image is half the normal scale, smoothing radii
    /// should be half their original size so that the effect appears to be the same
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ScalesWithAttribute : Attribute
    {
        /// <summary>
        /// Fixed at construction; a property carries at most one of these attributes.
        /// </summary>
        private readonly ImageDimension dimension;

        /// <summary>
        /// Specifies the dimension that a function property should scale with
        /// </summary>
        /// <param name="dimension">the dimension the function property should scale with</param>
        public ScalesWithAttribute(ImageDimension dimension)
        {
            this.dimension = dimension;
        }

        /// <summary>
        /// Specifies the dimension that a function property should scale with
        /// </summary>
        /// <value>the dimension the function property should scale with</value>
        public ImageDimension Dimension
        {
            get
            {
                return this.dimension;
            }
        }
    }
}
