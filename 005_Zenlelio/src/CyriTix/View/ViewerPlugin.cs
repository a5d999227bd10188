using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro;

namespace CyriTix.View
{
    /// <summary>
    /// Base class for all plugins applied to an image document.
    /// </summary>
    public abstract class ViewerPlugin : BindableObject
	{
		#region Event handling
		/// <summary>
		/// Occurs normally after synchronization with some image view to forward data changes to it.
		/// </summary>
		public event EventHandler NewBitmapAvailable;

		/// <summary>
		/// Raises the NewBitmapAvailable event.
		/// </summary>
		protected void RaiseNewBitmapAvailable()
		{
			// The handler is read twice, so a handler removed on another thread between the check
			// and the call can leave it null.
			if (this.NewBitmapAvailable != null)
			{
				this.NewBitmapAvailable(this, EventArgs.Empty);
			}
		}

        #endregion

		/// <summary>
        /// Gets a value which may indicate that the current plugin can use the view's input ImageAccessor instance to render the image.
		/// </summary>
		/// <remarks>Usually there is no need to implement this method in derived classes.</remarks>
		public virtual bool IsRenderedViewValid
		{
			get
			{
				// The base returns false, so the view does not use its input accessor unless a
				// plugin overrides this.
				return false;
			}
        }

        /// <summary>
        /// Returns the extents for the image view control taking the plugin's own extra extents into account.
        /// </summary>
        /// <param name="originalSize">The extents including all plugins.</param>
        /// <returns>Extents excluding any plugin.</returns>
        public abstract Size ChangeExtent(Size originalSize);

        /// <summary>
        /// Gets an image accessor for rendering the view. This image accessor supports the current repa settings.
        /// </summary>
        /// <param name="imageAccessor">The input image accessor.</param>
        /// <param name="bounds">The pixel bounds.</param>
        /// <param name="asynchronous"></param>
        /// <returns></returns>
        public abstract ImageAccessor GetRenderImageAccessor(ImageAccessor imageAccessor, SubsetBounds bounds, bool asynchronous);

        /// <summary>
        /// Gets an image accessor for rendering the view. This image accessor supports the current repa settings.
        /// </summary>
        /// <param name="imageAccessor">The input image accessor.</param>
        /// <param name="bounds">The pixel bounds.</param>
        /// <returns></returns>
        public ImageAccessor GetRenderImageAccessor(ImageAccessor imageAccessor, SubsetBounds bounds)
        {
            // Rendering is asynchronous by default.
            return this.GetRenderImageAccessor(imageAccessor, bounds, true);
        }

		/// <summary>
        /// Gets the thumbnail image calculated for the specified ImageAccessor.
		/// </summary>
        /// <param name="imageAccessor">The image accesser to use for thumbnail calculation (e.g. document.DocumentImageAccessor).</param>
		/// <param name="size">The size of the thumbnail (width=height).</param>
        /// <param name="displaySetting">The current display setting.</param>
        /// <returns>The thumbnail image.</returns>
        public virtual BitmapSource GetThumbnail(ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
        {
            // plugin should override to support thumbnails
            return null;
        }

        /// <summary>
        /// Gets the render image accessor from the given input image accessor.
        /// </summary>
        /// <param name="imageAccessor">The input image accessor.</param>
        /// <param name="bounds">The pixel bounds.</param>
        /// <param name="displaySetting">The time element relevant (currently selected) display setting.</param>
        /// <param name="scale"></param>
        /// <param name="asynchronous"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Implemented context specific #C3CDA")]
        public BitmapSource GetBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, double scale, bool asynchronous = true)
		{
            // A plugin returning a null accessor makes this return null, not a bitmap.
            ImageAccessor renderImageAccessor = GetRenderImageAccessor(imageAccessor, bounds, asynchronous);
            if (renderImageAccessor != null)
			{
                return renderImageAccessor.GetBitmapSource(bounds, displaySetting, scale);
			}
			else
			{
                return null;
			}
		}

        public virtual ImageAccessor GetRenderImageAccessor(SubsetBounds bounds)
        {
            return null;
        }

        public virtual SubsetBounds GetRenderBounds(ImageDocument referenceImageDocument)
        {
            if (referenceImageDocument != null)
            {
                return referenceImageDocument.Bounds;
            }

            return null;
        }

        public abstract object ReadPixel(ImageAccessor imageAccessor, int positionX, int positionY);

        public virtual void OnChangeViewModel(object viewModel)
        {
            // does nothing on default
        }

        /// <summary>
        /// Determines whether the plugin is suitable to be applied to an image document. If not, the plugin cannot be added to the image documents plugin collection and not become visible on GUI.
        /// </summary>
        /// <param name="imageDocument">The image document to determine suitability for.</param>
        public static bool SupportsDocument(ImageDocument imageDocument)
		{
			// Static, so it cannot be overridden; derived classes can only hide it, and callers
			// get this false unless they call the derived type.
			return false;
		}

        /// <summary>
        /// Displays or hides plugin option pages on GUI and synchronizes the gui after a document change.
        /// </summary>
        /// <param name="imageDocument">The image document to determine suitability for.</param>
        /// <param name="optionsVisibilities">The visibility setting to be updated.</param>
        public static void UpdatePluginOptionPageVisibility(ImageDocument imageDocument, ObjectNamespaceDictionary optionsVisibilities)
        {
        }
	}
}
