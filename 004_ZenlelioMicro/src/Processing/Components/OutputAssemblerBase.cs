/*
 * Routes multi-plane tile output to the 2D Add that derived assemblers implement. When a third
 * processing dimension is set, the IImageXd overload calls the 2D Add once per plane, with bounds
 * narrowed to that plane. Otherwise it requires every output to be a single plane and passes plane
 * zero on. ThirdProcessingDimension must be set before outputs arrive, since it decides which path
 * runs.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Serves as base class for implementations of <see cref="IOutputAssembler"/> that
    /// assemble tiles according to an input's <see cref="IImageXd.Depth"/> plane by plane.
    /// </summary>
    public abstract class OutputAssemblerBase : IOutputAssembler
    {
        /// <summary>
        /// Determines whether the passed image has a <see cref="IImageXd.Depth"/> other than one.
        /// </summary>
        [NotNull]
        private static readonly Func<IImageXd, bool> HasDepthGreaterThanOne = image => image.Depth != 1;

        /// <summary>
        /// Selects the first plane of the passed image.
        /// </summary>
        [NotNull]
        private static readonly Func<IImageXd, Image2d> IndexZeroForImage = image3d => image3d[0];

        #region IOutputAssembler Members

        /// <summary>
        /// <see cref="IOutputAssembler.Add(IEnumerable{Image2d}, SubsetBounds)"/>
        /// </summary>
        public abstract void Add(IEnumerable<Image2d> outputs, SubsetBounds outputBounds);

        /// <summary>
        /// <see cref="IOutputAssembler.Close"/>
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// <see cref="IProcessingContext.ThirdProcessingDimension"/>
        /// </summary>
        public ThirdProcessingDimension ThirdProcessingDimension { get; set; }

        /// <summary>
        /// <see cref="IOutputAssembler.Add(IEnumerable{IImageXd}, SubsetBounds)"/>
        /// </summary>
        public virtual void Add(IEnumerable<IImageXd> outputs, SubsetBounds outputBounds)
        {
            if (outputs == null)
            {
                throw new ArgumentNullException("outputs");
            }

            if (outputBounds == null)
            {
                throw new ArgumentNullException("outputBounds");
            }

            // The outputs are materialized once because they are read several times: for the
            // emptiness test, for the first image and again for every plane. An empty sequence
            // adds nothing.
            var arrayOutputs = outputs as IImageXd[] ?? outputs.ToArray();
            if (arrayOutputs.Any())
            {
                if (this.ThirdProcessingDimension != ThirdProcessingDimension.None)
                {
                    // If we have a 3d image, we take the depth of the first input image and use this for
                    // looping: for each Z-position (each "plane"), we select all image planes (identified
                    // by Z-coordinate as well) and pass this to the 2d Add method.
                    var firstImageXd = arrayOutputs.First();
                    // Only the first output's depth drives the loop, so every other output is
                    // indexed up to that same depth.
                    var depth = firstImageXd.Depth;

                    var outputBounds3d = outputBounds.Clone();
                    var thirdDimension = this.ThirdProcessingDimension.ToImageDimension();
                    // A size of one in the third dimension makes each 2D call describe exactly one
                    // plane. Working on the copy keeps the caller's bounds unchanged.
                    outputBounds3d.SetSize(thirdDimension, 1);

                    // The plane start advances together with z, beginning at the tile's own start.
                    // Example: a tile starting at 10 in the third dimension with depth 3 sends
                    // planes with starts 10, 11 and 12.
                    for (int z = 0, depthStart = outputBounds3d.GetStart(thirdDimension); z < depth; z++, depthStart++)
                    {
                        // z is copied because the Select is evaluated lazily inside the 2D Add,
                        // and a lambda capturing the for variable would see its later values. The
                        // same outputBounds3d instance is passed on every iteration and changed
                        // before the next one.
                        var z1 = z;
                        outputBounds3d.SetStart(thirdDimension, depthStart);
                        this.Add(arrayOutputs.Select(image3d => image3d[z1]), outputBounds3d);
                    }
                }
                else
                {
                    // Without a third dimension, any output whose depth is not one, including
                    // zero, throws instead of dropping planes.
                    if (arrayOutputs.Any(HasDepthGreaterThanOne))
                    {
                        throw new InvalidOperationException("Third processing dimension is not set.");
                    }

                    // If we have a true 2d image, we just take all 2d images and pass this to the 2d Add method.
                    Add(arrayOutputs.Select(IndexZeroForImage), outputBounds);
                }
            }
        }

        #endregion
    }
}
