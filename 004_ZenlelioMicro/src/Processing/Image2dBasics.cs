/*
 * Lets callers run work while one or more 2D images are locked. Each image gets BeginAccess before
 * the work and EndAccess afterwards, in nested try/finally blocks, so locks are released in
 * reverse order even when the work throws. The pixel and line walkers lock through DoUnsafe or
 * DoImagePair, then use the array of line pointers to step through memory. They step by the
 * image's bytes per pixel, either in a plain loop or row by row with the Task Parallel Library.
 * Pair walkers work only on the common width and height of both images.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Extension functions for Image2d instances.
    /// </summary>
    public static partial class Image2dBasics
    {
        /// <summary>
        /// Holds a float value together with the x and y position it belongs to.
        /// </summary>
        public struct PointValuePair
        {
            public float Value { get; set; }
            public int PointX { get; set; }
            public int PointY { get; set; }
        }



        #region general image rect-action

        /// <summary>
        /// Does an operation with an image locked in memory.
        /// </summary>
        /// <param name="action">The operation to do while the image is locked.</param>
        /// <param name="images">The image to lock while executing the action!</param>
        public static void DoUnsafe(Action<Image2d[]> action, params Image2d[] images)
        {
            // Only the array itself is checked here; null elements are found while locking, after
            // earlier images are already locked.
            if (images == null)
                throw new ArgumentNullException("images");
            // An empty array runs the action once with nothing locked.
            DoUnsafe(action, images, 0);
        }

    	/// <summary>
    	/// Does an operation with an image locked in memory.
    	/// </summary>
    	/// <param name="action">The operation to do while the image is locked.</param>
    	/// <param name="images">The image to lock while executing the action!</param>
    	public static void DoUnsafe(Action action, params Image2d[] images)
		{
			if (images == null)
				throw new ArgumentNullException("images");
			DoUnsafe(action, images, 0);
		}

		/// <summary>
        /// Does an operation with an image locked in memory.
        /// </summary>
        /// <param name="action">The operation to do while the image is locked.</param>
        /// <param name="image">The image to lock while executing the action!</param>
        public static void DoUnsafe(Action<Image2d> action, Image2d image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            // BeginAccess is outside the try block, so if it throws, EndAccess is not called for
            // this image.
            image.BeginAccess();
            try
            {
                action(image);
            }
            finally
            {
                image.EndAccess();
            }
        }

        /// <summary>
        /// Does an operation with two images locked in memory.
        /// </summary>
        /// <param name="action">The operation to do while the images are locked.</param>
        /// <param name="image1">The first image to lock while executing the action!</param>
        /// <param name="image2">The second image to lock while executing the action!</param>
        public static void DoUnsafe(Action<Image2d, Image2d> action, Image2d image1, Image2d image2)
        {
            if (image1 == null)
                throw new ArgumentNullException("image1");
            if (image2 == null)
                throw new ArgumentNullException("image2");

            // Locks are taken in order 1, 2 and released in order 2, 1. If image2 fails to lock,
            // the outer finally still releases image1.
            image1.BeginAccess();
            try
            {
                image2.BeginAccess();
                try
                {
                    action(image1, image2);
                }
                finally
                {
                    image2.EndAccess();
                }
            }
            finally
            {
                image1.EndAccess();
            }
        }

        /// <summary>
        /// Does an operation with three images locked in memory.
        /// </summary>
        /// <param name="action">The operation to do while the images are locked.</param>
        /// <param name="image1">The first image to lock while executing the action!</param>
        /// <param name="image2">The second image to lock while executing the action!</param>
        /// <param name="image3">The third image to lock while executing the action!</param>
        public static void DoUnsafe(Action<Image2d, Image2d, Image2d> action, Image2d image1, Image2d image2, Image2d image3)
        {
            if (image1 == null)
                throw new ArgumentNullException("image1");
            if (image2 == null)
                throw new ArgumentNullException("image2");
            if (image3 == null)
                throw new ArgumentNullException("image3");

            // Same nesting as the two-image form: locks are taken 1, 2, 3 and released 3, 2, 1,
            // and a failure at any step releases only the images already locked.
            image1.BeginAccess();
            try
            {
                image2.BeginAccess();
                try
                {
                    image3.BeginAccess();
                    try
                    {
                        action(image1, image2, image3);
                    }
                    finally
                    {
                        image3.EndAccess();
                    }
                }
                finally
                {
                    image2.EndAccess();
                }
            }
            finally
            {
                image1.EndAccess();
            }
        }

        /// <summary>
        /// Does an images locking loop in a recursive dive.
        /// </summary>
        /// <param name="action">The operation to do while the images are locked.</param>
        /// <param name="images">The images to lock while executing the action!</param>
        /// <param name="i">The images index to lock next!</param>
        static void DoUnsafe(Action<Image2d[]> action, Image2d[] images, int i)
        {
            // One recursion level per image. When the index reaches the length, every image is
            // locked and the action runs. For three images this gives lock 0, lock 1, lock 2,
            // action, then release 2, 1, 0 as the calls unwind. Stack depth grows with the array
            // length.
            if (i == images.Length)
            {
                action(images);
                return;
            }

            Image2d image = images[i];
            if (image == null)
            {
                // Images before this index are already locked; their finally blocks release them
                // as this exception propagates.
                throw new ArgumentException("images must not be null", "images");
            }

            image.BeginAccess();
            try
            {
                // The pre-increment only changes this frame's copy of the index, so the finally
                // block below still releases the image locked in this frame.
                DoUnsafe(action, images, ++i);
            }
            finally
            {
                image.EndAccess();
            }
        }

		/// <summary>
		/// Does an images locking loop in a recursive dive.
		/// </summary>
		/// <param name="action">The operation to do while the images are locked.</param>
		/// <param name="images">The images to lock while executing the action!</param>
		/// <param name="i">The images index to lock next!</param>
		static void DoUnsafe(Action action, Image2d[] images, int i)
		{
			// Same recursive locking as the array-action form, but the action receives no images,
			// so it must capture what it needs itself.
			if (i == images.Length)
			{
				action();
				return;
			}

			Image2d image = images[i];
			if (image == null)
			{
				throw new ArgumentException("images must not be null", "images");
			}

			image.BeginAccess();
			try
			{
				DoUnsafe(action, images, ++i);
			}
			finally
			{
				image.EndAccess();
			}
		}
        #endregion general image rect-action

		#region average

		[Obsolete("Use FloatImageUtils.ParallelMean instead.")]
		public static double ParallelMean(Image2d image)
		{
			// Forwards unchanged; the result comes entirely from FloatImageUtils.ParallelMean.
			return Primitives.FloatImageUtils.ParallelMean(image);
		}

		/// <summary>
		/// The sum of all pixel values of a Gray32Float image (its mean times its pixel count).
		/// </summary>
		public static double Sum(Image2d image)
		{
			return Primitives.FloatImageUtils.ParallelMean(image) * image.Width * image.Height;
		}

	    #endregion

        #region single image line/pixel actions

        /// <summary>
        /// Does a pixel crawling loop using the nested data in memory.
        /// Warning: Only use memory known to be locked during this call!
        /// </summary>
        /// <param name="image">The image to loop through pixelwise.</param>
        /// <param name="pixelAction">The actions to use to process every pixel.
        /// The IntPtr points to the current pixel's start in the nested data!</param>
        public static void ForEachPixel(Image2d image, Action<IntPtr> pixelAction)
        {
	        // A null image is rejected by DoUnsafe, which throws ArgumentNullException before
	        // anything is locked.
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        // The pointer handed to pixelAction is only valid while the lambda runs, because the
	        // lock ends when DoUnsafe returns.
	        DoUnsafe(
		        img => SequentialIteration.ForEachPixelImpl(img, pixelAction),
		        image);
		}

        /// <summary>
        /// Does a pixel crawling loop using the nested data in memory.
        /// Warning: Only use memory known to be locked during this call!
        /// </summary>
        /// <param name="image">The image to loop through pixelwise.</param>
        /// <param name="pixelAction">The actions to use to process every pixel.
        /// The IntPtr points to the current pixel's start in the nested data!</param>
		public static void ForEachPixel(Image2d image, Action<int, int, IntPtr> pixelAction)
		{
			if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
			DoUnsafe(
				img => SequentialIteration.ForEachPixelImpl(img, pixelAction),
				image);
		}

        /// <summary>
        /// Does a parallel pixel crawling loop using the nested data in memory.
        /// Warning: Only use memory known to be locked during this call!
        /// </summary>
        /// <param name="image">The image to loop through pixelwise.</param>
        /// <param name="pixelAction">The actions to use to process every pixel.
        /// The IntPtr points to the current pixel's start in the nested data!</param>
		public static void ParallelForEachPixel(Image2d image, Action<IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        // pixelAction is called from several threads at once for different rows, so any shared
	        // state it touches needs its own synchronisation.
	        DoUnsafe(
		        img => ParallelIteration.ForEachPixelImpl(img, pixelAction),
		        image);
        }

        /// <summary>
        /// Does a parallel pixel crawling loop using the nested data in memory.
        /// Warning: Only use memory known to be locked during this call!
        /// </summary>
        /// <param name="image">The image to loop through pixelwise.</param>
        /// <param name="pixelAction">The actions to use to process every pixel.
        /// The IntPtr points to the current pixel's start in the nested data!</param>
        public static void ParallelForEachPixel(Image2d image, Action<int, int, IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        // Rows run concurrently but the pixels within one row are visited in order, with x and
	        // y giving each pixel's position.
	        DoUnsafe(
		        img => ParallelIteration.ForEachPixelImpl(img, pixelAction),
		        image);
        }

		/// <summary>
		/// Does a pixel line crawling loop using the nested data in memory.
		/// Warning: Only use memory known to be locked during this call!
		/// </summary>
		/// <param name="image1">The image to loop through linewise.</param>
		/// <param name="lineAction">The actions to use to process every line.
		/// The IntPtr points to the nested line data.</param>
		public static void ForEachLine(this Image2d image1, Action<int, IntPtr> lineAction)
        {
	        if (lineAction == null)
				throw new ArgumentNullException("lineAction");
	        // Lines are visited in order from 0 upward, each as a line index and a pointer to the
	        // start of that line.
	        DoUnsafe(
		        image => SequentialIteration.ForEachLineImpl(image, lineAction),
		        image1);
        }

        /// <summary>
        /// Does a pixel line crawling loop using the nested data in parallel.
        /// Warning: Only use memory known to be locked during this call!
        /// </summary>
        /// <param name="image1">The image to loop through linewise.</param>
        /// <param name="lineAction">The actions to use to process every line.
        /// The IntPtr points to the nested line data.</param>
        public static void ParallelForEachLine(this Image2d image1, Action<int, IntPtr> lineAction)
        {
	        if (lineAction == null)
				throw new ArgumentNullException("lineAction");
	        // Lines run concurrently in no fixed order, so lineAction must not depend on earlier
	        // lines being finished.
	        DoUnsafe(
		        image => ParallelIteration.ForEachLineImpl(image, lineAction),
		        image1);
        }

        #endregion single image line/pixel actions

        #region dual image pair actions

        /// <summary>
        /// Iterates sequentially over two image's common pixel array ranges and their common pixel positions.
        /// Warning: Only use pixel pointers known to be to still locked memory!
        /// </summary>
        /// <param name="image1">The first image to iterate over.</param>
        /// <param name="image2">The second image to iterate over.</param>
        /// <param name="pixelAction">The process method to apply on each pair of common pixels.
        /// The IntPtr is pointing to the respective image's respective pixel. </param>
        public static void ForEachPixelPair(Image2d image1, Image2d image2, Action<IntPtr, IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        // Only the overlapping region is visited. Pixels of the larger image outside the
	        // common width and height are never passed to pixelAction.
	        DoImagePair(image1, image2,
		        (w, h, img1, img2) => SequentialIteration.ForEachPixelPairImpl(w, h, img1, img2, pixelAction));
        }

		/// <summary>
		/// Iterates sequentially over two image's common pixel array ranges and their common pixel positions.
		/// Warning: Only use pixel pointers known to be to still locked memory!
		/// </summary>
		/// <param name="image1">The first image to iterate over.</param>
		/// <param name="image2">The second image to iterate over.</param>
		/// <param name="pixelAction">The process method to apply on each pair of common pixels.
		/// The IntPtr is pointing to the respective image's respective pixel. </param>
		public static void ForEachPixelPair(Image2d image1, Image2d image2, Action<int, int, IntPtr, IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        DoImagePair(image1, image2,
		        (w, h, img1, img2) => SequentialIteration.ForEachPixelPairImpl(w, h, img1, img2, pixelAction));
        }

		/// <summary>
		/// Iterates parallel over two image's common image pixel array ranges and their common pixel positions.
		/// Warning: Only use pixel pointers known to be to still locked memory!
		/// </summary>
		/// <param name="image1">The first image to iterate over.</param>
		/// <param name="image2">The second image to iterate over.</param>
		/// <param name="pixelAction">The process method to apply on each pair of common pixels.
		/// The IntPtr is pointing to the respective image's respective pixel. </param>
		public static void ParallelForEachPixelPair(Image2d image1, Image2d image2, Action<int, int, IntPtr, IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        // Rows of the common region are processed concurrently, with both pointers for the
	        // same x and y passed together.
	        DoImagePair(image1, image2,
		        (w, h, img1, img2) => ParallelIteration.ForEachPixelPairImpl(w, h, img1, img2, pixelAction));
        }

        /// <summary>
        /// Iterates parallel over two image's common image pixel array ranges and their common pixel positions.
        /// Warning: Only use pixel pointers known to be to still locked memory!
        /// </summary>
        /// <param name="image1">The first image to iterate over.</param>
        /// <param name="image2">The second image to iterate over.</param>
        /// <param name="pixelAction">The process method to apply on each pair of common pixels.
        /// The IntPtr is pointing to the respective image's respective pixel. </param>
        public static void ParallelForEachPixelPair(Image2d image1, Image2d image2, Action<IntPtr, IntPtr> pixelAction)
        {
	        if (pixelAction == null)
				throw new ArgumentNullException("pixelAction");
	        DoImagePair(image1, image2,
		        (w, h, img1, img2) => ParallelIteration.ForEachPixelPairImpl(w, h, img1, img2, pixelAction));
        }

        /// <summary>
        /// Does the actual iteration locking of two images.
        /// </summary>
        /// <param name="image1">The first image to iterate over.</param>
        /// <param name="image2">The second image to iterate over.</param>
        /// <param name="pairAction">The actual action to execute using the two locked and to-common-sized images.</param>
        static void DoImagePair(Image2d image1, Image2d image2, Action<int, int, Image2d, Image2d> pairAction)
        {
            if (image1 == null)
                throw new ArgumentNullException("image1");
            if (image2 == null)
                throw new ArgumentNullException("image2");

			// Sizes are read before either image is locked. For example, a 100x50 image paired
			// with an 80x60 image is walked as 80x50.
			int width = Math.Min(image1.Width, image2.Width);
			int height = Math.Min(image1.Height, image2.Height);

	        // Nested like the two-image DoUnsafe: if image2 fails to lock, image1 is still
	        // released, and release runs in order 2, 1.
	        image1.BeginAccess();
	        try
	        {
		        image2.BeginAccess();
		        try
		        {
			        pairAction(width, height, image1, image2);
		        }
		        finally
		        {
					image2.EndAccess();
		        }
	        }
	        finally
	        {
		        image1.EndAccess();
	        }
        }
        #endregion dual image pair actions

        #region private classes

        /// <summary>
        /// This wraps all methods that loop over image's data, defining sequential semantics.
        /// </summary>
        static partial class SequentialIteration
        {
            public static void ForEachLineImpl(Image2d image, Action<int, IntPtr> lineAction)
            {
				// GetDataLinesArray supplies one start pointer per image line, and the number of
				// lines is taken from that array rather than from a height property.
				IntPtr[] lines = image.GetDataLinesArray();
                int lineCount = lines.Length;
                for (int iLine = 0; iLine < lineCount; ++iLine)
                {
                    lineAction(iLine, lines[iLine]);
                }
            }

            public static void ForEachPixelImpl(Image2d image, Action<int, int, IntPtr> pixelAction)
            {
                IntPtr[] lines = image.GetDataLinesArray();
                int bytesPerPixel = image.GetBytesPerPixel();
                for (int y = 0; y < lines.Length; ++y)
                {
                    IntPtr ptr = lines[y];
                    for (int x = 0; x < image.Width; ++x)
                    {
                        pixelAction(x, y, ptr);
                        ptr += bytesPerPixel;
                    }
                }
            }

            public static void ForEachPixelImpl(Image2d image, Action<IntPtr> pixelAction)
            {
                ForEachPixelImpl(image, (x, y, ptr) => pixelAction(ptr));
            }

            public static void ForEachPixelPairImpl(int w, int h, Image2d image1, Image2d image2,
                                                    Action<int, int, IntPtr, IntPtr> pixelAction)
            {
                IntPtr[] lines1 = image1.GetDataLinesArray();
                IntPtr[] lines2 = image2.GetDataLinesArray();
                int bytesPerPixel1 = image1.GetBytesPerPixel();
                int bytesPerPixel2 = image2.GetBytesPerPixel();
                for (int y = 0; y < h; ++y)
                {
                    IntPtr ptr1 = lines1[y];
                    IntPtr ptr2 = lines2[y];
                    for (int x = 0; x < w; ++x)
                    {
                        pixelAction(x, y, ptr1, ptr2);
                        ptr1 += bytesPerPixel1;
                        ptr2 += bytesPerPixel2;
                    }
                }
            }

            public static void ForEachPixelPairImpl(int w, int h, Image2d image1, Image2d image2,
                                                    Action<IntPtr, IntPtr> pixelAction)
            {
                ForEachPixelPairImpl(w, h, image1, image2, (x, y, ptr1, ptr2) => pixelAction(ptr1, ptr2));
            }
        }

        /// <summary>
        /// This wraps all methods that loop over image's data, defining parallel semantics.
        /// </summary>
        static class ParallelIteration
        {
            public static void ForEachLineImpl(Image2d image, Action<int, IntPtr> lineAction)
            {
				IntPtr[] lines = image.GetDataLinesArray();
                // Parallel.For hands out line indices to worker threads in no fixed order and
                // returns only after every line is done.
                Parallel.For(0, lines.Length, y =>
                {
                    lineAction(y, lines[y]);
                });
            }

	        public static void ForEachPixelImpl(Image2d image, Action<int, int, IntPtr> pixelAction)
		    {
			    IntPtr[] lines = image.GetDataLinesArray();
			    // Bytes per pixel is read once, outside the parallel loop, and shared by all rows.
			    int bytesPerPixel = image.GetBytesPerPixel();
			    Parallel.For(0, lines.Length, y =>
			    {
				    IntPtr ptr = lines[y];
				    // Each row steps its own local pointer across the full image width. For
				    // example, with 4 bytes per pixel, x = 3 lies 12 bytes after the line start.
				    for (int x = 0; x < image.Width; ++x)
				    {
					    pixelAction(x, y, ptr);
					    ptr += bytesPerPixel;
				    }
			    });
		    }

		    public static void ForEachPixelImpl(Image2d image, Action<IntPtr> pixelAction)
		    {
			    IntPtr[] lines = image.GetDataLinesArray();
			    int bytesPerPixel = image.GetBytesPerPixel();
			    // Iterates the line pointers directly, so the action gets no row or column index,
			    // only the pixel address.
			    Parallel.ForEach(lines, lineStart =>
					    {
						    IntPtr ptr = lineStart;
						    for (int x = 0; x < image.Width; ++x)
						    {
							    pixelAction(ptr);
							    ptr += bytesPerPixel;
						    }
					    }
			    );
		    }

            public static void ForEachPixelPairImpl(int w, int h, Image2d image1, Image2d image2,
                                                    Action<int, int, IntPtr, IntPtr> pixelAction)
            {
                IntPtr[] lines1 = image1.GetDataLinesArray();
                IntPtr[] lines2 = image2.GetDataLinesArray();
            	// Each image keeps its own step size, so images of different pixel types advance
            	// correctly side by side. For example, with 4 and 8 bytes per pixel, x = 2 sits at
            	// offsets 8 and 16.
            	int bytesPerPixel1 = image1.GetBytesPerPixel();
				int bytesPerPixel2 = image2.GetBytesPerPixel();
                // Loops only over the first h lines and w pixels, which DoImagePair has clamped to
                // the smaller of the two images, so neither pointer passes the end of its line.
                Parallel.For(0, h, y =>
                {
                    IntPtr ptr1 = lines1[y];
                    IntPtr ptr2 = lines2[y];
                    for (int x = 0; x < w; ++x)
                    {
                        pixelAction(x, y, ptr1, ptr2);
                        ptr1 += bytesPerPixel1;
                        ptr2 += bytesPerPixel2;
                    }
                });
            }

            public static void ForEachPixelPairImpl(int w, int h, Image2d image1, Image2d image2,
                                                    Action<IntPtr, IntPtr> pixelAction)
            {
                IntPtr[] lines1 = image1.GetDataLinesArray();
                IntPtr[] lines2 = image2.GetDataLinesArray();
				int bytesPerPixel1 = image1.GetBytesPerPixel();
				int bytesPerPixel2 = image2.GetBytesPerPixel();
                // Same row-parallel walk as the indexed overload, but only the two pixel addresses
                // are passed on.
                Parallel.For(0, h, y =>
                {
                    IntPtr ptr1 = lines1[y];
                    IntPtr ptr2 = lines2[y];
                    for (int x = 0; x < w; ++x)
                    {
                        pixelAction(ptr1, ptr2);
                        ptr1 += bytesPerPixel1;
                        ptr2 += bytesPerPixel2;
                    }
                });
            }
        }
        #endregion private classes
    }
}
