using System.Collections.ObjectModel;

namespace CyriTix.Primitives
{
    #region Image3dCollection

    /// <summary>
    /// A collection of 3d images which are performed slice by slice.
    /// </summary>
    internal class Image3dCollection : ObservableCollection<Image3d>
    {
        #region Properties

        #region ImageWidth

        /// <summary>
        /// Gets the width of the target image.
        /// </summary>
        public int ImageWidth { get; private set; }

        #endregion // ImageWidth

        #region ImageHeight

        /// <summary>
        /// Gets the height of the target image.
        /// </summary>
        public int ImageHeight { get; private set; }

        #endregion // ImageHeight

        #region ImageDepth

        /// <summary>
        /// Gets the depth of the target image.
        /// </summary>
        public int ImageDepth { get; private set; }

        #endregion // ImageDepth

        #region BorderSize

        /// <summary>
        /// Gets the size of the largest border across all images
        /// </summary>
        public int BorderSize { get; private set; }

        #endregion // BorderSize

        #endregion // Properties

        #region Methods

        #region SetImageSize

        /// <summary>
        /// Sets the size of the image.
        /// </summary>
        /// <param name="imageAccessor">The image access.</param>
        public void SetImageSize(ImageAccessor imageAccessor)
        {
            // Only the size values are reset to zero here; the images already in the collection
            // stay, unlike the sized overload, which clears them first.
            if (imageAccessor == null)
            {
                ImageWidth = 0;
                ImageHeight = 0;
                ImageDepth = 0;
                BorderSize = 0;
                return;
            }
            SetImageSize(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.SizeZ);
        }

        /// <summary>
        /// Sets the size of the image.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="depth">The depth.</param>
        public void SetImageSize(int width, int height, int depth)
        {
            // A size change always drops every contained image first, so the collection never
            // holds images sized for an earlier target.
            RemoveImages();
            ImageWidth = width;
            ImageHeight = height;
            ImageDepth = depth;
            BorderSize = 0;
        }

        #endregion // SetImageSize

        #region RemoveImages

        /// <summary>
        /// Removes the images.
        /// </summary>
        public void RemoveImages()
        {
            // ObservableCollection.Clear raises a single Reset notification rather than one Remove
            // per image.
            Clear();
        }

        #endregion // RemoveImages

        #endregion // Methods
    }

    #endregion // Image3dCollection
}
