/*
 * Wraps one two-dimensional plane of an image in an Image2d for pixel access and opens it with
 * BeginAccess during construction. Callers read and edit pixels through the Image2d property. When
 * they are done they call Finish, which copies the pixels back into the underlying accessor so
 * later readers see the edits, and then disposes the Image2d.
 */
using System;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    class Image2dAccessor
    {
        Image2d image2d;
        ImageAccessor imageAccessor;

        #region "Constructor"
        internal Image2dAccessor(ImageDocument imageDoc)
        {
            // Split2d breaks the document into 2D accessors and only the first one is used. If
            // there are none, construction returns early and Image2d stays null.
            ImageAccessor imgAccessor = imageDoc.CreateAccessor();
            ImageAccessorCollection imageAccessorCollection = imgAccessor.Split2d();
            if (imageAccessorCollection.Count < 1)
            {
                return;
            }

            imageAccessor = imageAccessorCollection[0];
            image2d = new Image2d();
            image2d.InitializeFrom(imageAccessor, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.Extent | Image2dInitializeModes.CopyContent, imageDoc.PixelType);

            image2d.BeginAccess();
        }

        internal Image2dAccessor(ImageAccessor imageAccessor)
        {
            this.imageAccessor = imageAccessor;
            image2d = new Image2d();
            // Unlike the document constructor, this one takes the pixel type from the accessor
            // itself.
            image2d.InitializeFrom(this.imageAccessor, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.Extent | Image2dInitializeModes.CopyContent, imageAccessor.PixelType);

            image2d.BeginAccess();
        }
        #endregion


        #region "Properties"
        internal Image2d Image2d
        {
            get { return image2d; }
        }
        #endregion

        #region "Methods"
        internal void Finish()
        {
            //
            // Copy out the pixels so it can properly be used by others that 
            // Will open this data again.
            //
            image2d.CopyPixelsTo(imageAccessor);
            image2d.Dispose();
        }

        /// <summary>
        /// Passing false disposes the Image2d without writing it back, so any edits made through it
        /// are discarded.
        /// </summary>
        internal void Finish(bool touch)
        {
            if (touch)
            {
                //
                // Copy out the pixels so it can properly be used by others that 
                // Will open this data again.
                //
                image2d.CopyPixelsTo(imageAccessor);
            }
            image2d.Dispose();
        }
        #endregion
    }
}
