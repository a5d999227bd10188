/*
 * Base for generator primitives that fill a single output image and take no input.
 * GeneratorExecuter calls Execute(Image2d) once for each image of a tile.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using JetBrains.Annotations;
    using System;
    using CyriTix.Primitives;

#pragma warning disable 672

    /// <summary>
    /// Superseeded by GeneratorPrimitive2d.
    /// </summary>
    [Obsolete("Superseeded by GeneratorPrimitive2d")]
    public abstract class GeneratorPrimitive : ImageProcessingPrimitive
    {
        #region Execute methods

        public abstract Image2d Output
        {
            get;
            set;
        }

        /// <summary>
        /// Executes this instance of <see cref="GeneratorPrimitive"/> to fill the <paramref name="output"/> image.
        /// </summary>
        /// <param name="output">Result image.</param>
        public void Execute([NotNull] Image2d output)
        {
            // Output is assigned before the inherited parameterless Execute runs, so the
            // implementation sees the target image.
            Output = output;
            Execute();
        }
        #endregion
    }
#pragma warning restore 672
}
