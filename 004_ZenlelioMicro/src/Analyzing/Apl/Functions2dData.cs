/*
 * Hands out reusable temporary 2D images for the analysis functions, keyed by pixel type and sized
 * from a sample image. Each pixel type has one pool, and all its images share a single width,
 * height and border; asking for a different size drops all pools and starts over. Images from
 * GetImage come back with access already begun, and PutImage ends access and disposes them.
 * Disposing the object disposes every pool, while the finalizer only marks it disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class Functions2dData : IDisposable
    {
        /// <summary>
        /// One pool per pixel type: a singly linked free list of prepared images plus the size they
        /// all share.
        /// </summary>
        class ImageItems
        {
            private ImageItem freeList;
            private int width;
            private int height;
            private PixelType pixelType;
            private int borderSize;

            public ImageItems(int width, int height, PixelType pixelType, int borderSize)
            {
                this.Width = width;
                this.Height = height;
                this.pixelType = pixelType;
                this.BorderSize = borderSize;
            }

            public int Width
            {
                set { this.width = value; }
                get { return this.width; }
            }

            public int Height
            {
                set { this.height = value; }
                get { return this.height; }
            }

            public int BorderSize
            {
                set { this.borderSize = value; }
                get { return this.borderSize; }
            }

            /// <summary>
            /// Takes the head of the free list when there is one, otherwise builds a new image of
            /// the pool's size. The lock keeps two threads from taking the same list node.
            /// </summary>
            public Image2d GetItem()
            {
                lock (this)
                {
                    ImageItem item;
                    if (this.freeList == null)
                    {
                        item = new ImageItem(this.width, this.height, this.pixelType, this.borderSize);
                    }
                    else
                    {
                        item = this.freeList;
                        this.freeList = item.Next;
                    }

                    return item.Data;
                }
            }

            /// <summary>
            /// Disposes only images still on the free list; images already handed out are not
            /// reached from here.
            /// </summary>
            public void Dispose()
            {
                lock (this)
                {
                    for (ImageItem item = this.freeList; item != null; item = item.Next)
                    {
                        ((IDisposable)item.Data).Dispose();
                    }
                }
            }
        }

        class ImageItem
        {
            private Image2d data;

            internal ImageItem(int width, int height, PixelType pixelType, int borderSize)
            {
                this.data = new Image2d(width, height, pixelType, new Image2dBorder(borderSize));
            }

            internal ImageItem(Image2d image)
            {
                this.data = image;
            }

            public Image2d Data
            {
                get { return this.data; }
            }

            internal ImageItem Next { get; set; }
        }

        /// <summary>
        /// Pools by pixel type. All pools are dropped together whenever the working size changes,
        /// so they never mix sizes.
        /// </summary>
        private Dictionary<PixelType, ImageItems> images = new Dictionary<PixelType, ImageItems>();

        private int width;
        private int height;
        private int borderSize;
        private bool disposed = false;

        public Functions2dData()
        {
            this.width = 0;
            this.height = 0;
            this.borderSize = 0;
        }

        ~Functions2dData()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Records the working size from the accessor bounds and drops all pools if width, height
        /// or border differ from the last call; repeating the same values keeps the pools. The
        /// other overloads do the same, using border 0 where none is given.
        /// </summary>
        public void SetImageSize(ImageAccessor imageAccessor, int borderSize = 0)
        {
            if ((this.width != imageAccessor.Bounds.SizeX || this.height != imageAccessor.Bounds.SizeY) || this.borderSize != borderSize)
            {
                this.images.Clear();
            }

            this.width = imageAccessor.Bounds.SizeX;
            this.height = imageAccessor.Bounds.SizeY;
            this.borderSize = borderSize;
        }

        public void SetImageSize(int width, int height, int borderSize)
        {
            if ((this.width != width || this.height != height) || this.borderSize != borderSize)
            {
                this.images.Clear();
            }

            this.width = width;
            this.height = height;
            this.borderSize = borderSize;
        }

        public void SetImageSize(int width, int height)
        {
            this.SetImageSize(width, height, 0);
        }

        public void SetImageSize(Int32Rect rect)
        {
            this.SetImageSize(rect.Width, rect.Height, 0);
        }

        /// <summary>
        /// Ignores null; otherwise it ends access and disposes the image, whether or not its
        /// pixel type still has a pool.
        /// </summary>
        public void PutImage(Image2d item)
        {            
            if (item == null)
            {
                return;
            }

            PixelType pt = item.Data.PixelType;

            if(!this.images.ContainsKey(pt))
            {
                item.EndAccess();
                item.Dispose();
                return;
            }

            item.EndAccess();
            item.Dispose();
        }

        public Image2d GetImage(Image2d image)
        {
            return this.GetImage(image, image.PixelType);
        }

        /// <summary>
        /// The requested pixel type may differ from the sample image's own type; only size and
        /// border come from the sample. Example: if a pool exists at 512 by 512 and a 256 by 256
        /// image is requested for that type, every pool is cleared and a new 256 by 256 pool is
        /// made.
        /// </summary>
        public Image2d GetImage(Image2d image, PixelType pixelType)
        {
            if (!this.images.ContainsKey(pixelType))
            {
                this.images.Add(pixelType, new ImageItems(image.Width, image.Height, pixelType, image.BorderSize));
            }
            else
            {
                ImageItems items = this.images[pixelType];

                if(items.Width != image.Width || items.Height != image.Height || items.BorderSize != image.BorderSize)
                {
                    this.images.Clear();
                    this.images.Add(pixelType, new ImageItems(image.Width, image.Height, pixelType, image.BorderSize));
                }
            }

            Image2d img = this.images[pixelType].GetItem();
            img.BeginAccess();

            return img;

        }

        /// <summary>
        /// Gets a pooled image matching the input and copies the input into it. The finally block
        /// ends access on both images even when the copy throws.
        /// </summary>
        public Image2d GetImageCopy(Image2d imageInput1)
        {
            // output image
            Image2d imageOutput1 = this.GetImage(imageInput1);

            imageInput1.BeginAccess();
            imageOutput1.BeginAccess();

            try
            {
                // copy
                Zenlelio.Micro.Processing.Primitives.Copy2d.Execute(imageInput1.Data, imageOutput1.Data);
            }
            finally
            {
                imageInput1.EndAccess();
                imageOutput1.EndAccess();
            }

            return imageOutput1;

        }


        /// <summary>
        /// When input and output are the same image, returns a pooled copy of it, so an operation
        /// can read from the copy while writing the output in place. Otherwise it returns the input
        /// itself and makes no copy.
        /// </summary>
        public Image2d GetImageCopyIfEqual(Image2d imageInput1, Image2d imageOutput1)
        {
            Image2d imageWork1;
            if (imageInput1 == imageOutput1)
            {
                imageWork1 = this.GetImage(imageOutput1);

                // copy
                Zenlelio.Micro.Processing.Primitives.Copy2d.Execute(imageInput1.Data, imageWork1.Data);
            }
            else
            {
                imageWork1 = imageInput1;
            }

            return imageWork1;
        }




        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IDisposable

        internal void SetImageSize(Image2d image2d, int borderSize = 0)
        {
            if ((this.width != image2d.Width || this.height != image2d.Height) || this.borderSize != borderSize)
            {
                this.images.Clear();
            }

            this.width = image2d.Width;
            this.height = image2d.Height;
            this.borderSize = borderSize;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Pools are disposed only on an
        /// explicit Dispose, not from the finalizer, because other managed objects may already have
        /// been finalized by then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (KeyValuePair<PixelType, ImageItems> pair in this.images)
                    {
                        pair.Value.Dispose();
                    }
                }

                this.disposed = true;
            }
        }

        #endregion
    }
}
