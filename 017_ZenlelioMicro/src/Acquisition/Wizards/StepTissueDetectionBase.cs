/*
 * Base for the scan profile wizard steps that lay a grid of tissue detection elements over a
 * preview image. The grid settings live in pixels in the shared ScanProfileCommonData. Each
 * setting has a Gui twin that shows and accepts millimetres through the x or y scale, and a
 * derived step has to set that scale before the millimetre values mean anything. CreateElement
 * turns the settings into green circles or rectangles, drops those that leave the preview image,
 * and puts the rest on the image's annotation layer. StartTdTimer debounces setting changes, so
 * tissue detection is requested from the parent wizard once, 500 ms after the last change, and
 * only if the scanner is idle.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.View;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Metadata;

    using Zenlelio.Micro.Processing;

    /// <summary>
    /// Base for image acquisition and data view with image, histogram.
    /// </summary>
    public class StepTissueDetectionBase : WizardStepBase
    {
        /// <summary>
        /// Fix name of image document metadata annotation graphics layer.
        /// </summary>
        protected const string AnnotationLayerUsage = "Annotation";

        /// <summary>
        /// Fix name of image document metadata border graphics layer.
        /// </summary>
        protected const string BorderLayerUsage = "Border";

        /// <summary>
        /// Elements placed by the last CreateElement call, remembered so the next call can take
        /// them out of the caller's collection before building new ones.
        /// </summary>
        private GraphicElementCollection currentGraphicElements = null;

        #region Member fields
        /// <summary>
        /// Shared tissue detection settings.
        /// </summary>
        private ScanProfileCommonData scanProfileCommonData;

        #region Members for "pixel to mm" scale
        /// <summary>
        /// Scale for "pixel to mm" in X direction.
        /// </summary>
        private double xScaleMm = 0;

        /// <summary>
        /// Scale for "pixel to mm" in Y direction.
        /// </summary>
        private double yScaleMm = 0;
        #endregion

        /// <summary>
        /// Enable slide navigation.
        /// </summary>
        private bool isSlideNavigationEnabled;

        #region Members for preserving
        /// <summary>
        /// Flag if adjustment configuration is available.
        /// </summary>
        private bool lastAdjustmentsAvailable;

        /// <summary>
        /// DisplaySetting to preserve from wizard invocation to invocation.
        /// </summary>
        private DisplaySetting displaySetting;

        /// <summary>
        /// Whether ShapeSelection is kept or switched back to creation of
        /// <see cref="ActiveShape"/>.
        /// Only valid if <see cref="lastAdjustmentsAvailable"/> is true.
        /// </summary>
        private bool keepTool = true;
        #endregion

        /// <summary>
        /// Type name of preferred shape to use after switching back from
        /// shape selection.
        /// Only valid if <see cref="lastAdjustmentsAvailable"/> and
        /// <see cref="keepTool"/> are true.
        /// </summary>
        private string activeShape = null;

        /// <summary>
        /// Timer to avoid preview update during triggering tissue detection.
        /// </summary>
        private DispatcherTimer updateTdTimer = null;

        /// <summary>
        /// Flag to avoid invocation of tissue detection during change of settings.
        /// </summary>
        protected bool isTissueDetectionSettingsChangePending = false;

        /// <summary>
        /// Rectangle which defines the dimension of the virtual slide.
        /// </summary>
        private Rect previewImageSize;

        #region Member for current border display
        /// <summary>
        /// Border layer and rectangle kept for derived steps; no member here sets or reads them.
        /// </summary>
        protected GraphicLayer borderLayer;
        protected RectangleGraphics graphicBorder;
        #endregion

        /// <summary>
        /// Hold the histogram view model for this wizard.
        /// </summary>
        protected ScanProfileTissueHistogramViewModel scanProfileTissueHistogramViewModel = null;
        #endregion
        #region Member properties
        #region Contents for Scan Profile Wizard
        /// <summary>
        /// Selects whether CreateElement draws circles or rectangles; writes go straight to the
        /// shared settings and raise a notice.
        /// </summary>
        public TissueDetectionElementType ElementType
        {
            get { return scanProfileCommonData.ElementType; }
            set
            {
                scanProfileCommonData.ElementType = value;
                OnPropertyChanged("ElementType");
            }
        }

        /// <summary>
        /// Radius of tissue detection inside an element in pixel.
        /// </summary>
        public int Radius
        {
            get
            {
                return scanProfileCommonData.Radius;
            }
        }

        /// <summary>
        /// Radius in millimetres: the stored pixel radius times the x scale. Example with xScaleMm
        /// 0.002: a radius of 50 pixels reads as 0.1, and setting 0.1 stores (int)(0.1 / 0.002 +
        /// 0.5) = 50, so values are rounded to the nearest pixel.
        /// </summary>
        public double RadiusGui
        {
            get
            {
                return this.scanProfileCommonData.Radius * this.xScaleMm;
            }

            set
            {
                this.scanProfileCommonData.Radius = (int)(value / this.xScaleMm + 0.5);
                // Keeps the element pitch at least one diameter in both directions, so
                // neighbouring circles do not overlap.
                if (this.DistanceElementsXGui < 2 * value)
                {
                    this.DistanceElementsXGui = 2 * value;
                    this.OnPropertyChanged("DistanceElementsXGui");
                }

                if (this.DistanceElementsYGui < 2 * value)
                {
                    this.DistanceElementsYGui = 2 * value;
                    this.OnPropertyChanged("DistanceElementsYGui");
                }
            }
        }

        /// <summary>
        /// Width of tissue detection inside an element in pixel.
        /// </summary>
        public int Width
        {
            get
            {
                return scanProfileCommonData.Width;
            }
        }

        public double WidthGui
        {
            get
            {
                return this.scanProfileCommonData.Width * this.xScaleMm;
            }

            set
            {
                this.scanProfileCommonData.Width = (int)(value / this.xScaleMm + 0.5);
                // Widening the rectangle past the x pitch moves the pitch out to the width, so
                // rectangles in a row do not overlap.
                if (this.DistanceElementsXGui < value)
                {
                    this.DistanceElementsXGui = value;
                    this.OnPropertyChanged("DistanceElementsXGui");
                }
            }
        }

        /// <summary>
        /// Height of tissue detection inside an element in pixel.
        /// </summary>
        public int Height
        {
            get
            {
                return scanProfileCommonData.Height;
            }
        }

        public double HeightGui
        {
            get
            {
                return this.scanProfileCommonData.Height * this.yScaleMm;
            }

            set
            {
                this.scanProfileCommonData.Height = (int)(value / this.yScaleMm + 0.5);
                // Same rule as WidthGui, applied to the height and the y pitch.
                if (this.DistanceElementsYGui < value)
                {
                    this.DistanceElementsYGui = value;
                    this.OnPropertyChanged("DistanceElementsYGui");
                }
            }
        }

        /// <summary>
        /// X coordinate in pixels of top left border for tissue detection.
        /// </summary>
        public int DistanceOriginX
        {
            get
            {
                return scanProfileCommonData.DistanceOriginX;
            }
        }

        /// <summary>
        /// Grid origin in millimetres; the setter rounds to the nearest pixel, as RadiusGui does.
        /// </summary>
        public double DistanceOriginXGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceOriginX * this.xScaleMm;
            }

            set
            {
                this.scanProfileCommonData.DistanceOriginX = (int)(value / this.xScaleMm + 0.5);
            }
        }

        /// <summary>
        /// Y coordinate in pixels of top left border tissue detection.
        /// </summary>
        public int DistanceOriginY
        {
            get
            {
                return scanProfileCommonData.DistanceOriginY;
            }
        }

        /// <summary>
        /// Same as DistanceOriginXGui, converted with the y scale.
        /// </summary>
        public double DistanceOriginYGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceOriginY * this.yScaleMm;
            }

            set
            {
                this.scanProfileCommonData.DistanceOriginY = (int)(value / this.yScaleMm + 0.5);
            }
        }

        /// <summary>
        /// X distance between top left border of detection element in pixels.
        /// </summary>
        public int DistanceElementsX
        {
            get
            {
                return scanProfileCommonData.DistanceElementsX;
            }
        }

        /// <summary>
        /// Column pitch in millimetres; setting it directly does not check it against the width or
        /// the radius.
        /// </summary>
        public double DistanceElementsXGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceElementsX * this.xScaleMm;
            }

            set
            {
                this.scanProfileCommonData.DistanceElementsX = (int)(value / this.xScaleMm + 0.5);
            }
        }

        /// <summary>
        /// Y distance between top left border of detection elements in pixels.
        /// </summary>
        public int DistanceElementsY
        {
            get
            {
                return scanProfileCommonData.DistanceElementsY;
            }
        }

        /// <summary>
        /// Row pitch in millimetres, converted with the y scale.
        /// </summary>
        public double DistanceElementsYGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceElementsY * this.yScaleMm;
            }

            set
            {
                this.scanProfileCommonData.DistanceElementsY = (int)(value / this.yScaleMm + 0.5);
            }
        }

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int RowCount
        {
            // Row and column counts pass straight through without a notice; CreateElement reads
            // them on its next run.
            get
            {
                return scanProfileCommonData.RowCount;
            }

            set
            {
                scanProfileCommonData.RowCount = value;
            }
        }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return scanProfileCommonData.ColumnCount;
            }

            set
            {
                scanProfileCommonData.ColumnCount = value;
            }
        }
        #endregion

        #region tissue detection application related settings.
        /// <summary>
        /// Gets Reference to scan profile common settings
        /// (needed for tissue detection settings..
        /// </summary>
        public ScanProfileCommonData ScanProfileCommonData
        {
            // Has to be set before any grid property is used, because all of them read or write
            // through it.
            get
            {
                return scanProfileCommonData;
            }
            set
            {
                scanProfileCommonData = value;
            }
        }
        #endregion

        #region Scale pixel to mm
        /// <summary>
        /// Gets or sets scale of pixel to mm in x direction.
        /// </summary>
        protected double XScaleMm
        {
            // Write-only: the scale is read only by the Gui properties, and while it is 0 they
            // read as 0.
            set
            {
                this.xScaleMm = value;
            }
        }

        /// <summary>
        /// Gets or sets scale of pixel to mm in y direction.
        /// </summary>
        protected double YScaleMm
        {
            set
            {
                this.yScaleMm = value;
            }
        }
        #endregion

        #region Slide and scan area navigation.
        /// <summary>
        /// Gets or sets a value indicating whether slide navigation is
        /// enabled.
        /// </summary>
        public bool IsSlideNavigationEnabled
        {
            get
            {
                return this.isSlideNavigationEnabled;
            }

            set
            {
                this.isSlideNavigationEnabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether configuration available.
        /// </summary>
        protected bool LastAdjustmentsAvailable
        {
            get
            {
                return this.lastAdjustmentsAvailable;
            }
        }

        /// <summary>
        /// Gets DisplaySetting.
        /// </summary>
        protected DisplaySetting DisplaySetting
        {
            get
            {
                return this.displaySetting;
            }
        }

        /// <summary>
        /// Gets a value indicating whether shape selection is kept.
        /// <seealso cref="DisplayImageViewModelBase.KeepTool"/>
        /// </summary>
        protected bool KeepTool
        {
            get
            {
                return this.keepTool;
            }
        }

        /// <summary>
        /// Gets the type name of preferred shape to use after switching back
        /// from shape selection.
        /// </summary>
        protected string ActiveShape
        {
            get
            {
                return this.activeShape;
            }
        }

        /// <summary>
        /// Gets or sets dimension of the virtual slide.
        /// </summary>
        protected Rect PreviewImageSize
        {
            // Stored for derived steps; nothing here reads it.
            get
            {
                return this.previewImageSize;
            }

            set
            {
                this.previewImageSize = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="StepTissueDetectionBase"/> class.
        /// </summary>
        /// <param name="parentWizard">Parent wizard.</param>
        /// <param name="control">Control type associated with the wizard
        /// step.</param>
        /// <param name="title">Title for the wizard step.</param>
        public StepTissueDetectionBase(WizardBase parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // Switch the beginning of a wizard step so that it can be regarded as
            // always completed.
            this.ParentWizard.IsFinishEnabled = true;
            this.CanMoveToNextStep = true;
        }

        #region Graphics related functions.
        /// <summary>
        /// Create all detection elements graphic objects and add them to the wizard element collection.
        /// </summary>
        public void CreateElement(GraphicElementCollection workElementCollection, ImageDocument previewImage)
        {
            // The first call creates the list; later calls take the previous elements out of the
            // caller's collection and empty the list, so repeated calls do not pile up grids.
            if (this.currentGraphicElements == null)
            {
                this.currentGraphicElements = new GraphicElementCollection();
            }
            else
            {
                // remove old graphic elements from the actual graphic layer
                if (workElementCollection != null)
                {
                    foreach (GraphicElement g in this.currentGraphicElements)
                    {
                        workElementCollection.Remove(g);
                    }
                }

                this.currentGraphicElements.Clear();
            }

            switch (ElementType)
            {
                case TissueDetectionElementType.Circle:
                    {
                        // Centres start one radius in from the origin, so the first circle's edge
                        // touches it; e.g. origin 100 and radius 40 put the first centre at 140,
                        // and with pitch 120, column 2 is centred at 380.
                        int startX = DistanceOriginX + Radius;
                        int startY = DistanceOriginY + Radius;
                        for (int i = 0; i < RowCount; i++)
                        {
                            for (int j = 0; j < ColumnCount; j++)
                            {
                                // creation of new circle
                                var circle = new CircleGraphics();
                                circle.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                circle.CenterX = startX + (this.DistanceElementsX * j);
                                circle.CenterY = startY + (this.DistanceElementsY * i);
                                // Integer division caps the radius at half the smaller pitch, e.g.
                                // pitches 121 and 100 give 50, so a circle never reaches past its
                                // cell, even when Radius is larger.
                                int radius = Math.Min(this.DistanceElementsX / 2, DistanceElementsY / 2);
                                circle.Radius = Math.Min(this.Radius, radius);
                                circle.StrokeThickness = 2;
                                // Only circles wholly inside the preview image are kept, so a grid
                                // larger than the image is cut off at its edges.
                                if (circle.Bounds.Left >= 0
                                    && circle.Bounds.Top >= 0
                                    && circle.Bounds.Right <= previewImage.Bounds.SizeX
                                    && circle.Bounds.Bottom <= previewImage.Bounds.SizeY)
                                {
                                    this.currentGraphicElements.Add(circle);
                                }
                            }
                        }
                    }

                    break;
                case TissueDetectionElementType.Rectangle:
                    {
                        // Rectangle centres start half a size in from the origin, so the first
                        // rectangle's top left corner sits on the origin.
                        int startX = DistanceOriginX + (Width / 2);
                        int startY = DistanceOriginY + (Height / 2);
                        for (int i = 0; i < RowCount; i++)
                        {
                            for (int j = 0; j < ColumnCount; j++)
                            {
                                // creation of new rectangle
                                var rectangle = new RectangleGraphics();
                                rectangle.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                                // Each side is capped at the pitch in that direction, so
                                // rectangles never overlap their neighbours.
                                rectangle.Height = Math.Min(Height, DistanceElementsY);
                                rectangle.Width = Math.Min(Width, DistanceElementsX);
                                rectangle.CenterX = startX + (this.DistanceElementsX * j);
                                rectangle.CenterY = startY + (this.DistanceElementsY * i);
                                rectangle.StrokeThickness = 2;
                                // Same rule as for circles: rectangles that leave the preview
                                // image are dropped.
                                if (rectangle.Bounds.Left >= 0
                                    && rectangle.Bounds.Top >= 0
                                    && rectangle.Bounds.Right <= previewImage.Bounds.SizeX
                                    && rectangle.Bounds.Bottom <= previewImage.Bounds.SizeY)
                                {
                                    this.currentGraphicElements.Add(rectangle);
                                }
                            }
                        }
                    }

                    break;
            }

            // handle wizard related graphic element collection
            if (workElementCollection != null)
            {
                // The caller's collection is emptied and refilled with only the new grid; when
                // null is passed, a collection is made for this call alone and the caller does not
                // see it.
                workElementCollection.Clear();
            }
            else
            {
                workElementCollection = new GraphicElementCollection();
            }

            foreach (GraphicElement element in this.currentGraphicElements)
            {
                workElementCollection.Add(element);
            }

            // update image view
            GraphicLayer layer = previewImage.Metadata.Layers.EnsureLayer(StepTissueDetectionBase.AnnotationLayerUsage);
            layer.Elements.Clear();
            foreach (GraphicElement element in workElementCollection)
            {
                // Stroke thickness and hidden measurements are set again on every element before
                // it goes on the layer.
                element.StrokeThickness = 2;
                element.IsMeasurementVisible = false;
                layer.Elements.Add(element);
            }

            layer.Visibility = Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Verify whether it is possible to update the preview image with a previous slide.
        /// </summary>
        public void StepToPreviousSlide()
        {
        }

        /// <summary>
        /// Verify whether it is possible to update the preview image with a next slide.
        /// </summary>
        public void StepToNextSlide()
        {
        }

        #region wizard wide functions 
        /// <summary>
        /// Store ImageViewModel settings between wizard invocations.
        /// </summary>
        /// <param name="image2dView">View with configuration.</param>
        public void StoreControlSettings(Image2dViewModel image2dView)
        {
            // A null view leaves the preserved settings as they were; otherwise the display
            // setting, the kept-tool flag and the next shape are remembered and marked available.
            if (image2dView != null)
            {
                this.lastAdjustmentsAvailable = true;

                this.displaySetting = image2dView.DisplaySetting;
                this.keepTool = image2dView.Overlay.IsShapeSelectionKept;
                this.activeShape = image2dView.Overlay.NextNewShapeCategory;
            }
        }
        #endregion

        /// <summary>
        /// Start timer for performing tissue detection.
        /// </summary>
        public void StartTdTimer()
        {
            // The timer is created once; stopping and restarting it on every call pushes the tick
            // back, so a burst of changes leads to one detection request 500 ms after the last
            // change.
            if (this.updateTdTimer == null)
            {
                this.updateTdTimer = new DispatcherTimer();
                this.updateTdTimer.Tick += new EventHandler(this.UpdateTdTimer_Tick);
                this.updateTdTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }

            this.updateTdTimer.Stop();
            this.updateTdTimer.Start();
        }

        /// <summary>
        /// Avoids preview update while triggering tissue detection.
        /// </summary>
        /// <param name="sender">Object which is sender</param>
        /// <param name="e">related arguments</param>
        private void UpdateTdTimer_Tick(Object sender, EventArgs e)
        {
            // Detection starts only when the scanner is idle and the parent wizard is an
            // IScanProfileWizard; otherwise this tick does nothing, and no retry follows because
            // the timer is stopped below either way.
            lock (this.lockUpdateTdResults)
            {
                if (ScanManager.Instance.IsIdle)
                {
                    IScanProfileWizard scanProfileWizard = this.ParentWizard as IScanProfileWizard;
                    if (scanProfileWizard != null)
                    {
                        scanProfileWizard.StartTissueDetection("Tissue detection running");
                    }
                }
            }

            // Stopping makes the timer fire once per StartTdTimer call.
            this.updateTdTimer.Stop();
        }

        /// <summary>
        /// object used to avoid partial updates of tissue border results.
        /// </summary>
        private object lockUpdateTdResults = new object();
    }
}
