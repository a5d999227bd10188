/*
 * Defines how processing steps obtain and give back image buffers. GetNewOrRecycledImage3d
 * supplies a new or pooled image, AllocateMemory gives it pixel memory, and Release returns it.
 * Clear drops whatever an implementation keeps. The implementations in this code stack on one
 * another: memory-limited and recycling managers forward to a core manager, with the simple
 * manager at the bottom.
 */
#region Using directives

using System;

using CyriTix;
using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// 
	/// </summary>
	public interface IImageXdManager
	{
		#region Public Properties

		/// <summary>
		/// True when the implementation keeps released images for reuse, as RecyclingImageXdManager
		/// does while its pool size is above zero.
		/// </summary>
		Boolean IsRecycling { get; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Allocates the memory.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="memoryOverhead">
		/// This parameter gives you the ability to influence the memory allocation strategy.
		/// In one trivial case you're processing step produces an output image which is 50% the size of the input one, so you might
		/// want to decrease the value to <c>0.5</c>. However, this parameter is normally being closer to <c>1.0</c>.
		/// </param>
		/// <exception cref="System.ArgumentNullException">target</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">memoryOverhead</exception>
		/// <exception cref="System.InvalidOperationException">Target has already allocated memory.</exception>
		void AllocateMemory(IImageXd target, Single memoryOverhead);

		/// <summary>
		/// Clears all possible resources used by this instance.
		/// </summary>
		void Clear();

		/// <summary>
		/// Gets a fresh or possibly recycled Image3d.
		/// </summary>
		/// <typeparam name="TImage3d">The type of the image3d.</typeparam>
		/// <param name="pixelType">Type of the pixel.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="depth">The depth.</param>
		/// <param name="border">The image border.</param>
		/// <returns>TImage3d.</returns>
		TImage3d GetNewOrRecycledImage3d<TImage3d>(PixelType pixelType, Int32 width, Int32 height, Int32 depth, Image3dBorder border)
			where TImage3d : class, IImageXd, new();

		/// <summary>
		/// Release the specified image in the sense of "dispose".
		/// </summary>
		/// <param name="image">The image.</param>
		/// <exception cref="System.ArgumentNullException">image</exception>
		void Release(IImageXd image);

		#endregion
	}
}
