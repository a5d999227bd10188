/*
 * Draws image content inside the element's rectangle from one of three kinds of Data: an
 * Image2dViewModel that renders itself and is watched for changes, a WPF ImageSource stretched to
 * the rectangle, or an ImageAccessor or ImageDocument fitted uniformly through a VisualBrush. When
 * viewport tracking is on, each new container viewport arrives through
 * QueryNewRenderOnViewportChangeCore or ForceContainerViewportUpdate. It is clipped to the
 * element's bounds and shifted into element-local coordinates. RenderCore then maps that local
 * rectangle onto image document coordinates before the view model draws. The adorner layer shows
 * eight half-transparent handles when interaction is allowed, and otherwise a thickened outline.
 * Loading from XML can open an image document named by a "file" entry in DataSource.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Image information in the Graphic object (navigator, video).
    /// </summary>
    [GraphicElementAttribute("ImageGraphics", "Overlay")]
    public class ImageGraphics : RectangleGraphics
    {
        #region Private Fields

        /// <summary>
        /// Holds whichever source was assigned; its type is tested again on every render to choose
        /// the drawing path.
        /// </summary>
        private object data;

        private bool allowInteraction;
        private PictureAlignment pictureAlignment;

        /// <summary>
        /// Non-null only while Data is an Image2dViewModel; the Data setter keeps the
        /// PropertyChanged subscription tied to exactly this instance.
        /// </summary>
        private Image2dViewModel image2dView;

        private bool isRectangleRenderingEnabled;
        private bool isSelectionHighlighted = true;
        #endregion

        #region Public Methods

        /// <summary>
        ///  Initializes a new instance of the<see cref="ImageGraphics"/> class.
        /// </summary>
        public ImageGraphics()
            : this("ImageGraphics")
        {
            // Only the parameterless constructor turns rotation off; subclasses that call the
            // protected constructor keep whatever rotation setting they get.
            this.IsRotationEnable = false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageGraphics" /> class.
        /// </summary>
        /// <param name="category">The element category.</param>
        protected ImageGraphics(string category)
            : base(category)
        {
            // Every instance starts with an empty text collection, whichever constructor runs.
            this.TextCollection.Clear();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the data of the ImageGraphics.
        /// </summary>
        /// <value>The data.</value>
        public object Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;

                if (this.image2dView != null)
                {
                    // Detaching from the previous view model stops it from marking this element
                    // modified, and stops its event from keeping this element alive, after it has
                    // been replaced.
                    this.image2dView.PropertyChanged -= this.Image2dView_PropertyChanged;
                }

                // Any value that is not an Image2dViewModel leaves this null, so RenderCore falls
                // back to the ImageSource, ImageAccessor or ImageDocument path.
                this.image2dView = value as Image2dViewModel;

                if (this.image2dView != null)
                {
                    this.image2dView.PropertyChanged += this.Image2dView_PropertyChanged;
                }

                this.OnVisualPropertyChanged("Data"); // *** Raise viewmodel event
                // IsInterpolationEnabled is read from the view model, so replacing the source can
                // change it even though no field of this class changed.
                this.OnPropertyChanged("IsInterpolationEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the picture alignment.
        /// </summary>
        /// <value>The picture alignment value.</value>
        public PictureAlignment PictureAlignment
        {
            get
            {
                return this.pictureAlignment;
            }
            set
            {
                if (this.pictureAlignment != value)
                {
                    this.pictureAlignment = value;
                    this.OnVisualPropertyChanged("PictureAlignment");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow the ImageGraphics to be interacted with.
        /// If this flag is true the selection handles will be shown, otherwise not.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if interaction is allowed; otherwise, <c>false</c>.
        /// </value>
        public bool AllowInteraction
        {
            get
            {
                return this.allowInteraction;
            }
            set
            {
                if (this.allowInteraction != value)
                {
                    this.allowInteraction = value;
                    this.OnPropertyChanged("AllowInteraction");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the selected itemw shall be highlighted when
        /// AllowInteraction is set to false. Default is true.
        /// </summary>
        public bool IsSelectionHighlighted
        {
            get
            {
                return this.isSelectionHighlighted;
            }

            set
            {
                if (this.isSelectionHighlighted != value)
                {
                    this.isSelectionHighlighted = value;
                    this.OnPropertyChanged("IsSelectionHighlighted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rectangle backround is rendered.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if rectangle is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRectangleRenderingEnabled
        {
            get
            {
                return this.isRectangleRenderingEnabled;
            }
            set
            {
                if (this.isRectangleRenderingEnabled != value)
                {
                    this.isRectangleRenderingEnabled = value;
                    this.OnVisualPropertyChanged("IsRectangleRenderingEnabled");
                }
            }
        }

        /// <summary>
        /// Stays Rect.Empty until the first viewport update while tracking is enabled.
        /// </summary>
        private Rect containerViewport = Rect.Empty;

        /// <summary>
        /// Represents the viewport of the grapich element received by the OnViewportChanged method.
        /// </summary>
        public Rect ContainerViewport
        {
            get
            {
                return this.containerViewport;
            }
            set
            {
                if (this.containerViewport != value)
                {
                    this.containerViewport = value;
                    this.OnVisualPropertyChanged("ContainerViewport");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether rendering shall be done on the current viewport.
        /// </summary>
        public bool IsRenderingOnViewportChangeEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// The container viewport clipped to Bounds and expressed relative to the element's
        /// top-left corner. It stays Rect.Empty until the first recalculation, which also keeps
        /// RenderCore off the viewport path until then.
        /// </summary>
        private Rect localViewport = Rect.Empty;

        /// <summary>
        /// Gets a value indicating whether interpolation shall be enabled.
        /// </summary>
        public bool IsInterpolationEnabled
        {
            get
            {
                // Without a view model there is nothing to interpolate, so this reports false.
                if (this.image2dView == null)
                {
                    return false;
                }

                return this.image2dView.IsInterpolationEnabled;
            }
        }

        /// <summary>
        /// This method is called from the viewmodel to force an update of the zoom factors
        /// </summary>
        /// <param name="containerViewport">The viewport.</param>
        public void ForceContainerViewportUpdate(Rect containerViewport)
        {
            // Does nothing at all while tracking is off, not even storing the viewport.
            if (this.IsRenderingOnViewportChangeEnabled)
            {
                this.ContainerViewport = containerViewport;

                // The local viewport is only recomputed when a view model exists, since only that
                // path reads it.
                if (this.image2dView != null)
                {
                    this.RecalculateLocalViewport(containerViewport);
                }

                // Marks the element modified even when the viewport equals the stored one, unlike
                // the query path, which only acts on a change.
                this.SetModified();
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Loads the ImageGraphics.
        /// </summary>
        /// <param name="st">The IXStorage object.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            if (this.DataSource != null)
            {
                char[] delimiterChars = { ',' };

                // Splitting on commas turns "file,images/a.tif" into two chunks. Any chunks after
                // the second are ignored.
                string[] dataSourceChunks = this.DataSource.Split(delimiterChars);

                // The prefix must be exactly "file" (case-sensitive), and the file must exist when
                // loading runs, or Data is left untouched.
                if (dataSourceChunks.Length >= 2 &&
                    dataSourceChunks[0].Equals("file") &&
                    File.Exists(dataSourceChunks[1]))
                {
                    try
                    {
                        var imageDocument = new ImageDocument();
                        imageDocument.Open(dataSourceChunks[1], true);

                        // Assigning through the property runs the subscription logic. An
                        // ImageDocument is not a view model, so rendering uses the accessor path.
                        this.Data = imageDocument;
                    }
                    catch (Exception ex)
                    {
                        // An open failure is logged and swallowed, so the element still loads,
                        // without Data.
                        LocalEventLog.Instance.Add(LocalEventType.Error, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the ImageGraphics.
        /// </summary>
        /// <param name="st">The IXStorage object.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Only base state is written; Data is rebuilt on load solely from DataSource.
            base.SaveToXmlCore(st);
        }

        /// <summary>
        /// Renders the adorner layer.
        /// </summary>
        /// <param name="drawingContext">The drawing context used to draw into.</param>
        /// <param name="renderContext">The rendering context.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Eight handles sit on the corners and edge midpoints. PushOpacity must stay paired
            // with the Pop below, or later drawing would inherit half opacity.
            if (this.allowInteraction)
            {
                var handleBrush = SharedResources.HandleBrush;
                var handlePen = this.GetHandlePen(renderContext);

                drawingContext.PushOpacity(0.5);

                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left, this.Top), this.HandleSize, this.HandleSize);
                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left + this.Width / 2, this.Top), this.HandleSize, this.HandleSize);
                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left + this.Width, this.Top), this.HandleSize, this.HandleSize);

                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left, this.Top + this.Height / 2), this.HandleSize, this.HandleSize);
                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left + this.Width, this.Top + this.Height / 2), this.HandleSize, this.HandleSize);

                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left, this.Top + this.Height), this.HandleSize, this.HandleSize);
                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left + this.Width / 2, this.Top + this.Height), this.HandleSize, this.HandleSize);
                drawingContext.DrawEllipse(handleBrush, handlePen, new Point(this.Left + this.Width, this.Top + this.Height), this.HandleSize, this.HandleSize);

                drawingContext.Pop();
            }
            else if (this.isSelectionHighlighted)
            {
                // The outline is one unit wider than the element's own stroke. With
                // StrokeThickness 2 the pen is 3. With a zero stroke, HairlineThickness 1 and
                // Scale 2, it is (1+1)/2 = 1 world unit, which shows as 2 device pixels.
                double thicknessAdd;

                if (this.StrokeThickness > 0)
                {
                    thicknessAdd = this.StrokeThickness + 1;
                }
                else
                {
                    thicknessAdd = (this.HairlineThickness + 1) / renderContext.Scale;
                }

                var pen = new Pen(this.Stroke, thicknessAdd);
                pen.Freeze();

                drawingContext.DrawRectangle(null, pen, this.Bounds);
            }
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context used to draw into.</param>
        /// <param name="renderContext">The rendering context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Scale starts at 1 and can only be lowered: first to the render scale capped at 1,
            // then to the fit ratio.
            double scale = 1;
            var rect = new Rect(this.Left, this.Top, this.Width, this.Height);

            if (this.image2dView != null)
            {
                // The render context is changed here (Viewport, ContainerExtent, PictureAlignment
                // and possibly the two flags) and these values are not restored afterwards.
                renderContext.Viewport = Rect.Empty;

                bool offsetApplied = false;

                // The view model draws with its origin at the element's top-left corner. The
                // translation is pushed only for a non-zero offset, and offsetApplied ensures the
                // matching Pop happens only then.
                if (this.Left != 0 || this.Top != 0)
                {
                    offsetApplied = true;
                    drawingContext.PushTransform(new TranslateTransform(this.Left, this.Top));
                }

                // The viewport path needs tracking on, Uniform alignment and a non-empty local
                // viewport. Its extent is the size of the visible part, not the whole element.
                if (this.IsRenderingOnViewportChangeEnabled && this.PictureAlignment == PictureAlignment.Fit && !this.localViewport.IsEmpty)
                {
                    renderContext.ForceViewportRendering = true;
                    renderContext.ContainerExtent = new Size(this.localViewport.Width, this.localViewport.Height);

                    // This must run before Render so that the view model draws the visible part of
                    // the document.
                    this.ScaleImage2dViewFromLocalViewport();
                }
                else
                {
                    renderContext.ContainerExtent = new Size(this.Width, this.Height);
                }

                renderContext.PictureAlignment = this.PictureAlignment;

                if (this.StrokeThickness == 0)
                {
                    // This flag is only ever set here, never cleared, so a context that arrives
                    // with it already true keeps it.
                    renderContext.DisableFullSizeRendering = true;
                }

                this.image2dView.Render(drawingContext, renderContext);

                if (offsetApplied)
                {
                    drawingContext.Pop();
                }
            }
            else
            {
                // An ImageSource fills the whole rectangle without keeping its aspect ratio. The
                // other two sources are fitted uniformly below.
                var imageSource = this.Data as ImageSource;

                if (imageSource != null)
                {
                    drawingContext.DrawImage(imageSource, rect);
                }
                else
                {
                    ImageAccessor imageAccessor = this.Data as ImageAccessor;

                    if (imageAccessor == null)
                    {
                        ImageDocument document = this.Data as ImageDocument;

                        if (document != null)
                        {
                            // A new accessor is created from the document on every render.
                            imageAccessor = document.CreateAccessor();
                        }
                    }

                    if (imageAccessor != null)
                    {
                        // The render scale is capped at 1, so zooming in never requests a visual
                        // larger than 1:1.
                        if (renderContext != null)
                        {
                            scale = renderContext.Scale;
                            scale = Math.Min(scale, 1);
                        }

                        var width = imageAccessor.Bounds.SizeX;
                        var height = imageAccessor.Bounds.SizeY;

                        // The smaller ratio fits the image inside the element and centres it. For
                        // example, an element of 200×100 and an image of 400×100 give ratios 0.5
                        // and 1. The image is drawn 200×50 at offset (0, 25).
                        var ratioX = this.Width / width;
                        var ratioY = this.Height / height;
                        var ratioMin = Math.Min(ratioX, ratioY);

                        var newWidth = width * ratioMin;
                        var newHeight = height * ratioMin;

                        var offsetX = (this.Width - newWidth) / 2;
                        var offsetY = (this.Height - newHeight) / 2;

                        var imageRect = new Rect(this.Left + offsetX, this.Top + offsetY, newWidth, newHeight);

                        // The visual is requested at the lower of zoom and fit. For example, scale
                        // 0.8 with ratioMin 0.5 requests 0.5.
                        scale = Math.Min(scale, ratioMin);

                        var visual = imageAccessor.GetVisual(null, null, scale);

                        if (visual != null)
                        {
                            // A VisualBrush stretches by default, so the visual fills imageRect
                            // exactly.
                            var brush = new VisualBrush(visual);

                            drawingContext.DrawRectangle(brush, null, imageRect);
                        }
                    }
                }
            }

            // The base rectangle is drawn after the image, so it lies on top of the image and only
            // when enabled.
            if (this.IsRectangleRenderingEnabled)
            {
                base.RenderCore(drawingContext, renderContext);
            }
        }

        /// <summary>
        /// Returns the selection handles.
        /// </summary>
        /// <returns>The selection handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            var handles = new HandleCollection();

            // A single handle covers the whole rectangle, with the move cursor; none of the eight
            // drawn positions has its own handle.
            handles.Add(new Handle(this, 0, new RectangleGeometry(new Rect(this.Left, this.Top, this.Width, this.Height)), System.Windows.Input.Cursors.ScrollAll));

            return handles;
        }

        /// <summary>
        /// Must be overridden for ViewModel to define, if object must be recalculated for new viewport.
        /// </summary>
        /// <param name="oldViewport">Old viewport.</param>
        /// <param name="newViewport">New viewport.</param>
        /// <returns>True - if must be called OnViewportChanged method, else - false.</returns>
        protected override bool QueryNewRenderOnViewportChangeCore(Rect oldViewport, Rect newViewport)
        {
            // While tracking is off no viewport change ever asks for a new render.
            if (!this.IsRenderingOnViewportChangeEnabled)
            {
                return false;
            }

            if (oldViewport != newViewport)
            {
                // Besides answering, this query stores the new container viewport and recomputes
                // the local one, so state is current before any re-render it triggers.
                this.ContainerViewport = newViewport;

                if (this.image2dView != null)
                {
                    this.RecalculateLocalViewport(newViewport);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the interpolation mode is supported.
        /// </summary>
        /// <returns>
        /// True, if supported, else false.
        /// </returns>
        protected override bool SupportInterpolationModeCore()
        {
            return true;
        }

        /// <summary>
        /// Scales the image2D view using the local viewport.
        /// </summary>
        private void ScaleImage2dViewFromLocalViewport()
        {
            // These ratios convert from element units to document units. For example, a document
            // of 2000×1000 in an element of 200×100 gives ratios of 10. A local viewport of
            // (50,20,100,40) then becomes (500,200,1000,400) in the view model.
            var ratioX = this.image2dView.ImageDocumentBounds.SizeX / this.Width;
            var ratioY = this.image2dView.ImageDocumentBounds.SizeY / this.Height;

            this.image2dView.Viewport = new Rect(
                ratioX * this.localViewport.X,
                ratioY * this.localViewport.Y,
                ratioX * this.localViewport.Width,
                ratioY * this.localViewport.Height);
        }

        /// <summary>
        /// Recalculates the new local viewport based on the container viewport (usually video viewpoint)
        /// and the current position of the graphic element (usually navigator).
        /// </summary>
        /// <param name="containerViewport">The container viewport.</param>
        private void RecalculateLocalViewport(Rect containerViewport)
        {
            // Example: with Bounds (100,100,200,100) and a container viewport of
            // (150,120,300,300), the intersection is (150,120,150,80). Shifting by (-100,-100)
            // gives the local viewport (50,20,150,80).
            Rect newViewport = Rect.Empty;

            var transform = new TranslateTransform(-this.Left, -this.Top);

            newViewport = containerViewport;
            newViewport.Intersect(this.Bounds);

            newViewport = transform.TransformBounds(newViewport);

            // When there is no overlap, the empty result is replaced by a zero-sized rectangle at
            // the origin. That rectangle is not Rect.Empty, so RenderCore still takes the viewport
            // path, with a zero extent.
            this.localViewport = newViewport.IsEmpty ? new Rect(0, 0, 0, 0) : newViewport;
        }

        /// <summary>
        /// Image2d view property changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Image2dView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Content changes redraw the element every time. Activation redraws only when the
            // model becomes active, not when it is deactivated. Interpolation changes are
            // forwarded under the same property name.
            if (e.PropertyName == "ModificationId")
            {
                this.SetModified();
            }
            else if (e.PropertyName == "IsActive")
            {
                var image2dViewModel = sender as Image2dViewModel;

                if (image2dViewModel != null && image2dViewModel.IsActive)
                {
                    this.SetModified();
                }
            }
            else if (e.PropertyName == "IsInterpolationEnabled")
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }

        #endregion
    }
}
