/*
 * Keeps released images in a bounded pool and hands them out again when a request matches exactly.
 * New images come from a core manager only when nothing in the pool fits. Release puts an image at
 * the front of a linked list and trims from the back, so recently released images are kept longest
 * and found first. One lock guards the list, and trimmed images are released to the core manager
 * after that lock is dropped.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing.Components
{
	/// <summary>
	/// 
	/// </summary>
	public sealed class RecyclingImageXdManager : IImageXdManager
	{
		#region Static Fields

		private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(RecyclingImageXdManager));

		#endregion

		#region Fields

		[NotNull]
		private readonly IImageXdManager coreManager;

		[NotNull]
		private readonly object collectionLock = new object();

		/// <summary>
		/// The newest release is at the head and the oldest at the tail.
		/// </summary>
		private readonly LinkedList<IImageXd> releasedImages = new LinkedList<IImageXd>();

		/// <summary>
		/// Zero turns recycling off: every released image is trimmed straight back out to the core
		/// manager.
		/// </summary>
		private Int32 maximumPoolSize = 10;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RecyclingImageXdManager"/> class.
		/// </summary>
		public RecyclingImageXdManager()
			: this(new SimpleImageXdManager())
		{
		}

		public RecyclingImageXdManager(IImageXdManager coreManager)
		{
			if (coreManager == null)
			{
				throw new ArgumentNullException("coreManager");
			}

			this.coreManager = coreManager;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Get the underlying core manager.
		/// </summary>
		[NotNull]
		public IImageXdManager CoreManager
		{
			get
			{
				return this.coreManager;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is recycling.
		/// </summary>
		/// <value><c>true</c> if this instance is recycling; otherwise, <c>false</c>.</value>
		public Boolean IsRecycling
		{
			get
			{
				return this.MaximumPoolSize > 0;
			}
		}

		/// <summary>
		/// Gets or sets the maximum size of the pool.
		/// Trailing items will be removed.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException"><c>value</c> is negative.</exception>
		public Int32 MaximumPoolSize
		{
			get
			{
				return this.maximumPoolSize;
			}

			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				// A smaller value is not applied at once. The pool is cut down on the next
				// Release.
				this.maximumPoolSize = value;
			}
		}

		internal Int32 CurrentPoolSize
		{
			get
			{
				return this.releasedImages.Count;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Allocation is not pooled and goes straight to the core manager.
		/// </summary>
		public void AllocateMemory(IImageXd target, Single memoryOverhead)
		{
			this.coreManager.AllocateMemory(target, memoryOverhead);
		}

		/// <summary>
		/// Clears/releases all cached buffers.
		/// </summary>
		public void Clear()
		{
			lock (this.collectionLock)
			{
				// Pooled images are handed to the core manager for release before the list is
				// emptied, and the core manager then clears its own state.
				foreach (IImageXd image in this.releasedImages)
				{
					this.coreManager.Release(image);
				}

				this.releasedImages.Clear();
			}

			this.coreManager.Clear();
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
		public TImage3d GetNewOrRecycledImage3d<TImage3d>(PixelType pixelType, Int32 width, Int32 height, Int32 depth, Image3dBorder border)
			where TImage3d : class,
				IImageXd, new()
		{
			TImage3d result;

			lock (this.collectionLock)
			{
				// Type, pixel type, width, height, depth and border must all equal the request.
				// The search runs from the head, so the most recently released match wins.
				result = (from image in this.releasedImages.OfType<TImage3d>()
						  where Matches(image, pixelType, width, height, depth, border)
						  select image).FirstOrDefault();

				if (result != null)
				{
					// Removed from the pool under the lock so it cannot be handed to a second
					// caller.
					this.releasedImages.Remove(result);
					Logger.DebugFormat("Recycled Image3d at Poolsize {0}: {1}", this.CurrentPoolSize, result);
				}
			}

			if (result == null)
			{
				result = this.CoreManager.GetNewOrRecycledImage3d<TImage3d>(pixelType, width, height, depth, border);
				Logger.DebugFormat("Created new image3d at Poolsize {0}: {1}", this.CurrentPoolSize, result);
			}

			return result;
		}

		/// <summary>
		/// Releases the specified image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <exception cref="System.ArgumentNullException">image</exception>
		public void Release(IImageXd image)
		{
			List<IImageXd> unpooled = null;

			lock (this.collectionLock)
			{
				// Releasing an image that is already pooled leaves it where it is and adds no
				// duplicate.
				if (!this.releasedImages.Contains(image))
				{
					this.releasedImages.AddFirst(image);
				}

				// Zap the obsolete overhead
				while (this.CurrentPoolSize > this.MaximumPoolSize)
				{
					if (unpooled == null)
					{
						unpooled = new List<IImageXd>();
					}

					// The tail holds the image that has been pooled longest.
					unpooled.Add(this.releasedImages.Last.Value);
					this.releasedImages.RemoveLast();
				}
			}

			if (unpooled != null)
			{
				// Released outside the lock, so the core manager's disposal does not hold up other
				// threads using the pool.
				unpooled.ForEach(img => this.CoreManager.Release(img));
			}
		}

		#endregion

		#region Private methods

		private static Boolean Matches(IImageXd image, PixelType pt, Int32 width, Int32 height, Int32 depth, Image3dBorder border)
		{
			if (image.PixelType != pt)
			{
				return false;
			}

			if (image.Width != width)
			{
				return false;
			}

			if (image.Height != height)
			{
				return false;
			}

			if (image.Depth != depth)
			{
				return false;
			}

			if (!image.Border.Equals(border))
			{
				return false;
			}

			return true;
		}

		#endregion
	}
}
