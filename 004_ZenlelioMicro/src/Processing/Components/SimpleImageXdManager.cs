/*
 * The manager at the bottom of the stack. It creates a fresh image for every request, lets the
 * image allocate its own memory, and disposes images on release. It keeps nothing, so Clear does
 * nothing and IsRecycling is always false.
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
	public sealed class SimpleImageXdManager : IImageXdManager
	{
		#region Explicit Interface Properties

		/// <summary>
		/// Gets a value indicating whether this instance is recycling.
		/// </summary>
		/// <value><c>true</c> if this instance is recycling; otherwise, <c>false</c>.</value>
		Boolean IImageXdManager.IsRecycling
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Public Methods

		public void AllocateMemory(IImageXd target, Single memoryOverhead)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			// NaN and infinity are rejected as in the other managers, but the value plays no part
			// in the allocation that follows.
			if (!(memoryOverhead >= 0f) || Single.IsInfinity(memoryOverhead))
			{
				throw new ArgumentOutOfRangeException("memoryOverhead");
			}

			target.AllocateMemory();
		}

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
		public TImage3d GetNewOrRecycledImage3d<TImage3d>(PixelType pixelType, Int32 width, Int32 height, Int32 depth, Image3dBorder border) where TImage3d : class,
			IImageXd, new()
		{
			// Always a new instance; no earlier image is reused.
			TImage3d result = new TImage3d();
			result.Initialize(width, height, depth, pixelType, border);

			return result;
		}

		/// <summary>
		/// Releases the specified image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <exception cref="System.ArgumentNullException">image</exception>
		public void Release(IImageXd image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			// Disposal is final here; an image released to this manager is not kept.
			image.Dispose();
		}

		void IImageXdManager.Clear()
		{
		}

		#endregion
	}
}
