/*
 * Puts a memory gate in front of another image manager. Before pixel memory is allocated, it
 * estimates how many bytes the image needs. If the memory manager reports too little free, it
 * clears the core manager, forces a garbage collection, then spins until enough is free or the
 * wait timeout passes. Allocation itself, image creation, release and clearing are all forwarded
 * to the core manager. A count of allocated images lets allocations through without waiting while
 * it is zero, and one lock serializes the estimate, the wait and the allocation across threads.
 */
#region Using directives

using System;
using System.Threading;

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
	public sealed class MemoryLimitedImageXdManager : IImageXdManager
	{
		#region Static Fields

		private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(MemoryLimitedImageXdManager));

		#endregion

		#region Fields

		[NotNull]
		private readonly IImageXdManager coreManager;

		private readonly Object allocationLock = new Object();

		[NotNull]
		private readonly IMemoryManager memoryManager;

		/// <summary>
		/// Raised by every AllocateMemory call, including targets that already had memory, and
		/// lowered by every Release.
		/// </summary>
		private Int32 instanceCount;

		/// <summary>
		/// Timeout.Infinite is -1 ms, so by default AllocateMemory waits for memory with no limit.
		/// </summary>
		private TimeSpan memoryWaitTimeout = TimeSpan.FromMilliseconds(Timeout.Infinite);

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryLimitedImageXdManager"/> class.
		/// </summary>
		/// <param name="coreManager">The core manager.</param>
		/// <param name="memoryManager">The memory manager.</param>
		/// <exception cref="System.ArgumentNullException">
		/// coreManager
		/// or
		/// memoryManager
		/// </exception>
		public MemoryLimitedImageXdManager(IImageXdManager coreManager, IMemoryManager memoryManager)
		{
			if (coreManager == null)
			{
				throw new ArgumentNullException("coreManager");
			}

			if (memoryManager == null)
			{
				throw new ArgumentNullException("memoryManager");
			}

			this.coreManager = coreManager;
			this.memoryManager = memoryManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryLimitedImageXdManager"/> class.
		/// </summary>
		public MemoryLimitedImageXdManager()
			: this(new SimpleImageXdManager(), DefaultMemoryManager.Instance)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryLimitedImageXdManager"/> class.
		/// </summary>
		/// <param name="coreManager">The core manager.</param>
		public MemoryLimitedImageXdManager(IImageXdManager coreManager)
			: this(coreManager, DefaultMemoryManager.Instance)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Get the core manager.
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
		/// Subject to change.
		/// Return the count of Image2d/Image3d objects that this
		/// manager has created.
		/// </summary>
		public Int32 InstanceCount
		{
			get
			{
				return this.instanceCount;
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
				return this.coreManager.IsRecycling;
			}
		}

		/// <summary>
		/// Gets or sets the memory wait timeout.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">value</exception>
		public TimeSpan MemoryWaitTimeout
		{
			get
			{
				return this.memoryWaitTimeout;
			}

			set
			{
				// Accepts exactly -1 ms for no limit, or 0 to Int32.MaxValue milliseconds, which
				// is the range SpinWait.SpinUntil takes.
				if (value.TotalMilliseconds != Timeout.Infinite && (value.TotalMilliseconds < 0 || value.TotalMilliseconds > Int32.MaxValue))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				this.memoryWaitTimeout = value;
			}
		}

		/// <summary>
		/// Gets the memory manager.
		/// </summary>
		/// <value>The memory manager.</value>
		[NotNull]
		public IMemoryManager MemoryManager
		{
			get
			{
				return this.memoryManager;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Allocates the memory.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="memoryOverhead">The memory overhead.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">memoryOverhead</exception>
		public void AllocateMemory(IImageXd target, Single memoryOverhead)
		{
			// Written with ! and >= so that NaN, which fails every comparison, is rejected along
			// with negative values and infinity.
			if (!(memoryOverhead >= 0f) || Single.IsInfinity(memoryOverhead))
			{
				throw new ArgumentOutOfRangeException("memoryOverhead");
			}

            // An already allocated target is counted, but it is neither checked against free
            // memory nor allocated again.
            if (target.IsMemoryAllocated)
            {
                Interlocked.Increment(ref this.instanceCount);
                return;
            }

            // Serializing allocations keeps two threads from seeing the same free memory and both
            // proceeding.
            lock (this.allocationLock)
			{
				PixelType pt = target.PixelType;
				Int32 w = target.Width + target.Border.TotalWidth;
				Int32 h = target.Height + target.Border.TotalHeight;
				Int32 d = target.Depth + target.Border.TotalDepth;
				// Computed in Double because the product of full sizes can exceed Int32. For
				// example, 2 bytes per pixel, overhead 1 and 1024 by 1024 by 10 with no border
				// gives 20,971,520 bytes.
				Double neededMemory = PixelHelper.GetBytesPerPixel(pt);
				neededMemory *= memoryOverhead;
				neededMemory *= w;
				neededMemory *= h;
				neededMemory *= d;

				// Memory is freed only if the estimate does not fit, and waiting starts only if it
				// still does not fit after that.
				if (!this.IsMemoryAvailableCore(neededMemory))
				{
					this.FreeMemory();
				}

				if (!this.IsMemoryAvailable(neededMemory))
				{
					// SpinUntil returns false when the timeout passes. Allocation then continues
					// anyway after the warning.
					Boolean timedOut = !SpinWait.SpinUntil(() => this.IsMemoryAvailable(neededMemory), this.memoryWaitTimeout);
					if (timedOut)
					{
						Logger.WarnFormat("Memory wait timed out. " + this.memoryWaitTimeout);
					}
				}

				Interlocked.Increment(ref this.instanceCount);
				// The overhead is already part of the estimate, so the core manager gets 1.
				this.coreManager.AllocateMemory(target, 1f);
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.CoreManager.Clear();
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
			return this.CoreManager.GetNewOrRecycledImage3d<TImage3d>(pixelType, width, height, depth, border);
		}

		/// <summary>
		/// Releases the specified image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <exception cref="System.ArgumentNullException">image</exception>
		public void Release(IImageXd image)
		{
			this.coreManager.Release(image);
			Interlocked.Decrement(ref this.instanceCount);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Testing purposes only.
		/// </summary>
		internal void SetInstanceCount(Int32 value)
		{
			this.instanceCount = value;
		}

		#endregion

		#region Private methods

		private void FreeMemory()
		{
			// Clearing the core manager first lets the collection and finalizers reclaim buffers
			// it was holding.
			this.Clear();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		private Boolean IsMemoryAvailable(Double amount)
		{
			Boolean val = this.IsMemoryAvailableCore(amount);
			// With no counted images, the check passes regardless of free memory, so nothing
			// waits.
			if (this.instanceCount == 0)
			{
				return true;
			}

			return val;
		}

		private Boolean IsMemoryAvailableCore(Double amount)
		{
			// Enough means free memory is at least the amount plus the smaller of the amount and
			// the low-memory threshold. With threshold 500 and amount 100, 200 must be free; with
			// amount 1000, 1500 must be free.
			Double minThresh = Math.Min(this.memoryManager.LowMemorySituationThreshold, amount);
			Double avail = this.memoryManager.GetAvailablePhysicalOrVirtualMemory() - minThresh;
			return amount <= avail;
		}

		#endregion
	}
}
