using System;
using System.ComponentModel;
using System.Windows.Media;
using CyriTix.View;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// An image placed in the tiles or panorama overlay (snap, preview or live image). It keeps the display
    /// setting its document had when it was taken, can draw itself half transparent while selected, and
    /// tells its owner when the user has moved or sized it.
    /// </summary>
    public class TileImageGraphics : ImageGraphics
    {
        /// <summary>Opacity of a selected image while IsSelectionOpacityEnabled is set.</summary>
        private const double SelectedOpacity = 0.5;

        private bool isSelectionOpacityEnabled;
        private Action editFinishedHandler;

        /// <summary>
        /// Gets or sets the display setting the image document had when it was acquired (channel colors
        /// and visibilities of the overlay image are kept in the view model).
        /// </summary>
        public DisplaySetting OriginalDisplaySetting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is drawn half transparent while selected, so
        /// that what lies beneath it stays visible.
        /// </summary>
        public bool IsSelectionOpacityEnabled
        {
            get
            {
                return this.isSelectionOpacityEnabled;
            }
            set
            {
                if (this.isSelectionOpacityEnabled != value)
                {
                    this.isSelectionOpacityEnabled = value;
                    this.OnVisualPropertyChanged("IsSelectionOpacityEnabled");
                }
            }
        }

        /// <summary>
        /// Sets the handler that runs when the user has changed the position or size of the selected
        /// image (null: none).
        /// </summary>
        public void SetEditFinishedHandler(Action handler)
        {
            this.editFinishedHandler = handler;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only edits of the selected image by the user count; placing an image from code does not.
            if (e.PropertyName == "Geometry" && this.IsSelected && this.editFinishedHandler != null)
            {
                this.editFinishedHandler();
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            bool isTransparent = this.isSelectionOpacityEnabled && this.IsSelected;

            if (isTransparent)
            {
                drawingContext.PushOpacity(SelectedOpacity);
            }

            base.RenderCore(drawingContext, renderContext);

            if (isTransparent)
            {
                drawingContext.Pop();
            }
        }
    }
}
