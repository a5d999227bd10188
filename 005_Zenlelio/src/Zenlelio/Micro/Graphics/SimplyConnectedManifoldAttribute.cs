using System;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Marks a graphic element whose shape is a simply connected manifold of the given dimension:
    /// 1 for open curves (lines, polylines, arrows, profiles), which profile functions can sample
    /// along.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class SimplyConnectedManifoldAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimplyConnectedManifoldAttribute"/> class.
        /// </summary>
        /// <param name="dimension">The dimension of the manifold.</param>
        public SimplyConnectedManifoldAttribute(int dimension)
        {
            this.Dimension = dimension;
        }

        /// <summary>
        /// Gets the dimension of the manifold.
        /// </summary>
        public int Dimension { get; private set; }
    }
}
