#region Namespaces

using System;
using CyriTix;
using CyriTix.Primitives;

#endregion Namespaces

namespace Zenlelio.Micro.Processing.Internal
{
    #region IExecute

    /// <summary>
    /// Provides a interface used by an <see cref="IImageProcessingFunction"/> to work.
    /// </summary>
    /// <seealso cref="IImageProcessingFunction"/>
    public interface IExecute
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether cancellation to the processing stage is pending.
        /// </summary>
        /// <value><c>true</c> if cancellation should be continued; otherwise, <c>false</c>.</value>
        bool CancellationPending { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Return <c>true</c> if the input pixel type is supported.
        /// </summary>
        /// <param name="pixelType">The <see cref="PixelType">PixelType</see> to verify.</param>
        /// <returns><c>true</c> if the algorithm supports this <see cref="PixelType"/>; otherwise <c>false</c>.</returns>
        /// <seealso cref="PixelType"/>
        bool SupportsInputPixelType(PixelType pixelType);

        /// <summary>
        /// Set the tile progress state.
        /// </summary>
        /// <param name="index">The zero based index of the tile position.</param>
        /// <param name="count">The total number of tiles to process.</param>
        void SetTileProgress(Int32 index, Int32 count);

        /// <summary>
        /// Reports an exception in the image processing stage which might be transferred to a progress monitor.
        /// </summary>
        /// <param name="exception">The exception which occurs in the image processing stage.</param>
        void HandleError(Exception exception);

        /// <summary>
        /// Cancel the image processing.
        /// </summary>
        void Cancel();

        #endregion Methods
    }
    #endregion IExecute

    /// <summary>
    /// Defines image execution which supports only 2d or 2.5d ( a 2d plane ). Typical execution in this stage is for
    /// instance sorting of the targeted input data for the concrete execution engine. In most cases filtering is a
    /// typical location for this method because many algorithms allows to concatenate 1d operations.
    /// </summary>
    /// <seealso cref="IExecute"/>
    public interface IExecute2d : IExecute
    {
        /// <summary>
        /// Use this overloaded method for execution because it supports faster 2d executing ( 2d plane are more or less
        /// supported by this method).
        /// </summary>
        /// <param name="inputs2d">A one dimensional array of the targeted input <see cref="Image2d">objects</see>, which were set up by an <see cref="IExecute"/> execution engine.</param>
        /// <param name="outputs2d">A one dimensional array of the targeted output <see cref="Image2d">objects</see>, which was set up by an <see cref="IExecute"/> execution engine.</param>
        /// <param name="tileContext">Extended information about the current tile process.</param>
        void Execute2d(
            Image2d[] inputs2d,
            Image2d[] outputs2d,
            TileContext tileContext);

        /// <summary>
        /// Use this overloaded method for execution because it supports faster 2d executing ( 2d plane are more or less
        /// supported by this method).
        /// </summary>
        /// <param name="inputs2d">A one dimensional array of the targeted input <see cref="ImageAccessor">objects</see>, which were set up by an <see cref="IExecute"/> execution engine.</param>
        /// <param name="outputs2d">A one dimensional array of the targeted output <see cref="ImageAccessor">objects</see>, which was set up by an <see cref="IExecute"/> execution engine.</param>
        /// <param name="tileContext">Extended information about the current tile process.</param>
        void Execute2d(
            ImageAccessor[] inputs2d,
            ImageAccessor[] outputs2d,
            TileContext tileContext);

        /// <summary>
        /// Perform a pre-execution to complete all executor caches. This ensures a more or less accurate progress reporting.
        /// </summary>
        /// <param name="tileContext">Extended information about the current tile process.</param>
        void PreExecute2d(TileContext tileContext);
    }
}
