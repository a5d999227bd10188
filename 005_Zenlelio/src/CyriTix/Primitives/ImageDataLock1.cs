using System.Linq;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Primitives
{
    public sealed class ImageDataLock1 : DataLock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDataLock1"/> class.
        /// </summary>
        /// <param name="owners">The owners.</param>
        public ImageDataLock1(params ISupportsUnsafeAccess[] owners)
            : base(owners)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDataLock1"/> class.
        /// </summary>
        /// <param name="owners">The owners.</param>
        public ImageDataLock1(params Image2d[] owners)
            : base(owners == null ? null : owners.Cast<ISupportsUnsafeAccess>().ToArray())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDataLock1"/> class.
        /// </summary>
        /// <param name="owners">The owners.</param>
        public ImageDataLock1(params Image3d[] owners)
            : base(owners == null ? null : owners.Cast<ISupportsUnsafeAccess>().ToArray())
        { }
    }
}
