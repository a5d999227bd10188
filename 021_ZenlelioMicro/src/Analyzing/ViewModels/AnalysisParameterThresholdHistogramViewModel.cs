/*
 * Connects a threshold-histogram parameter to the image viewer, so thresholds can be set from the
 * image itself. A parameter change of AnalysisThresholdMode rewires the input. Manual mode listens
 * for clicks, and the pixel or square around the click sets the min/max thresholds. Interactive
 * mode puts the overlay into shape drawing and measures the first drawn shape. Auto mode just
 * raises Segment. Every other parameter change raises Segment. Thresholds are measured on the
 * images handed to SetHistogramImages, and clicks are shifted by the ROI from SetRoi. The
 * remaining public methods forward to the attached view model when it is a
 * ThresholdInteractiveViewModel.
 */
using System;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Parameters;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Contains view model data for a threshold histogram parameter.
    /// </summary>
    public class AnalysisParameterThresholdHistogramViewModel : AnalysisParameterViewModel
    {
        /// <summary>
        /// This class keeps its own viewer and parameter fields. The images are measured for
        /// thresholds and are null until SetHistogramImages is called.
        /// </summary>
        private ImageAnalysis2dView viewer;
        private System.Windows.Int32Rect roi;
        private Imaging.Primitives.Image2d[] images;
        /// <summary>
        /// Expected to be a ThresholdInteractiveViewModel for the forwarding methods to do
        /// anything.
        /// </summary>
        private object viewModel;
        /// <summary>
        /// ctor
        /// </summary>
        public AnalysisParameterThresholdHistogramViewModel()
        {
        }
        private Zenlelio.Micro.Analyzing.Parameters.AnalysisParameterBase analysisParameter;

        /// <summary>
        /// Represents a AnalysisParameterBase object,
        /// which is the model of the view model. When intializing,
        /// the view model(s) have to be set, too.
        /// </summary>
        public override Zenlelio.Micro.Analyzing.Parameters.AnalysisParameterBase AnalysisParameter
        {
            get
            {
                return analysisParameter;
            }
            set
            {
                // As in the base class, the PropertyChanged handler follows the current parameter.
                // Here Viewer_PropertyChanged is this class's version, which also handles
                // threshold-mode changes.
                if (analysisParameter != null)
                {
                    analysisParameter.PropertyChanged -=
                        new System.ComponentModel.PropertyChangedEventHandler(
                            Viewer_PropertyChanged);
                }
                analysisParameter = value;
                if (analysisParameter != null)
                {
                    analysisParameter.PropertyChanged +=
                        new System.ComponentModel.PropertyChangedEventHandler(
                            Viewer_PropertyChanged);
                }
            }
        }

        public LayersViewModel Overlay
        {
            get
            {
                return Viewer.Overlay;
            }
        }

        /// <summary>
        /// Conversion of analysis parameter to Analysis Threshold Parameter.
        /// Conversion is done at first time, when found.
        /// </summary>
        public AnalysisParameterThresholdHistogram AnalysisParameterThresholdHistogram
        {
            // Returns null when the parameter is missing or of another type. Callers therefore
            // check the result before using it.
            get
            {
                AnalysisParameterThresholdHistogram analysisParameterThresholdHistogram =
                    this.AnalysisParameter as AnalysisParameterThresholdHistogram;
                return analysisParameterThresholdHistogram;
            }
        }

        public object ViewModel 
        {
            get
            {
                return this.viewModel;
            }
            set
            {
                this.viewModel = value;
            }
        }

        /// <summary>
        /// Reference to viewer
        /// </summary>
        public ImageAnalysis2dView Viewer
        {
            get
            {
                return viewer;
            }
            set
            {
                // The click handler is moved from the old viewer to the new one. It is attached
                // only when a parameter is already set, so AnalysisParameter must be assigned
                // before Viewer for clicks to work. Disconnect clears the parameter first, so
                // assigning a null viewer there skips the attach.
                if (viewer != null)
                {
                    Viewer.MouseDown -=
                        Viewer_MouseDown;
                }

                viewer = value;

                if (AnalysisParameter != null)
                {
                    Viewer.MouseDown +=
                        Viewer_MouseDown;
                }
            }
        }

        /// <summary>
        /// Disconnects ViewModel from AnalysisParameter and Viewer
        /// </summary>
        public override void Disconnect()
        {
            // The base call removes the overlay listener of the base viewer. This class then drops
            // its own click and overlay handlers and references.
            base.Disconnect();

            if (Viewer != null)
            {
                Viewer.MouseDown -=
                    Viewer_MouseDown;
                Overlay.PropertyChanged -=
                    Overlay_PropertyChangedSegmentation;
            }
            images = null;

            AnalysisParameter = null;
            Viewer = null;
            ViewModel = null;
        }

        /// <summary>
        /// Sets images for histogram calculation. These images will be
        /// used to calculate the histograms.
        /// </summary>
        /// <param name="images"></param>
        public void SetHistogramImages(CyriTix.Primitives.Image2d[] images)
        {
            // For colour images three images are read, one per channel, so the array needs at
            // least three entries. For grey images only the first is used.
            this.images = images;
        }

        public void SetRoi(System.Windows.Int32Rect roi)
        {
            this.roi = roi;
        }

        /// <summary>
        /// Called, when threshold is set in image. Image has to be connected to view model.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="e"></param>
        private void Viewer_MouseDown(
            System.Windows.Point p,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only left presses pick thresholds.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            switch (Viewer.OperationMode)
            {
                // Navigate
                case Imaging.View.ViewOperationModes.Navigate:
                case Imaging.View.ViewOperationModes.Select:
                case Imaging.View.ViewOperationModes.None:

                    AnalysisParameterThresholdHistogram analysisParameterThresholdHistogram =
                        AnalysisParameterThresholdHistogram;

                    if (analysisParameterThresholdHistogram != null)
                    {
                        AnalysisThresholdMode mode =
                            analysisParameterThresholdHistogram.AnalysisThresholdMode;

                        // update thresholds
                        if (mode == AnalysisThresholdMode.Click)
                        {
                            UpdateThresholds(
                                p.X,
                                p.Y,
                                analysisParameterThresholdHistogram.PickSize);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts on analysis threshold shape mode and
        /// on analysis threshold mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Viewer_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AnalysisThresholdMode")
            {
                UpdateAnalysisThresholdMode();
            }
            else
            {
                // default
                RaiseSegment(SegmentEventType.Segment);
            }
        }


        /// <summary>
        /// Converts a click from viewer coordinates into the coordinates of the histogram images,
        /// measures there, and then tells the parameter that a pixel was picked.
        /// </summary>
        private void UpdateThresholds(
            double x, double y, int size)
        {
            AnalysisParameterThresholdHistogram apth = AnalysisParameterThresholdHistogram;

            if (apth == null)
                return;

            // ROI in absolute positions
            int ro_x = roi.X;
            int ro_y = roi.Y;

            if (Viewer.CurrentImageAccessor == null)
                return;

            // ImageAccessow offsets
            int ia_x = Viewer.CurrentImageAccessor.Bounds.StartX;
            int ia_y = Viewer.CurrentImageAccessor.Bounds.StartY;

            // The ROI origin is made relative to the image accessor's start. For example, an ROI
            // at x 100 with an accessor starting at x 40 gives 60, so a click at x 75 is measured
            // at 15.
            ro_x -= ia_x;
            ro_y -= ia_y;

            x -= ro_x;
            y -= ro_y;

            UpdateThresholds(
                Viewer.CurrentImageAccessor,
                x,
                y,
                size);

            x += ro_x;
            y += ro_y;

            // The pixel type is set before PixelClicked and the range notification, so listeners
            // see the type of the measured image.
            apth.PixelType = Viewer.CurrentImageAccessor.PixelType;

            apth.PixelClicked();

            apth.RaiseThresholdRangeChanged();
        }

        private void UpdateThresholds(
            Zenlelio.Micro.Analyzing.Regions.Region2d reg)
        {
            if (reg == null) return;

            // The viewport's left and top are rounded half up. For example, Left 12.6 gives 13.
            System.Windows.Rect rect = Viewer.Viewport;

            int offX = (int)(rect.Left + 0.5);
            int offY = (int)(Viewer.Viewport.Top + 0.5);

            // The region is shifted into image coordinates only for the measurement. The shift is
            // reversed afterwards, so the caller's region, taken from the drawn shape, keeps its
            // position.
            reg.Translate(-offX, -offY);

            UpdateThresholds(
                Viewer.CurrentImageAccessor,
                reg);

            reg.Translate(offX, offY);

            AnalysisParameterThresholdHistogram apth =
                AnalysisParameter as AnalysisParameterThresholdHistogram;

            if (apth != null)
            {
                apth.PixelType = Viewer.CurrentImageAccessor.PixelType;

                apth.PixelClicked();

                apth.RaiseThresholdRangeChanged();
            }

        }



        private void UpdateThresholds(
            CyriTix.ImageAccessor imageAccessor,
            double x,
            double y,
            int size)
        {
            Zenlelio.Micro.Analyzing.Regions.Region2d region =
                new Zenlelio.Micro.Analyzing.Regions.Region2d();

            // A size of 0 measures the single clicked pixel. Otherwise a square centred on the
            // click is used: size 2 at (10,10) gives a 5x5 square starting at (8,8).
            if (size == 0)
            {
                region.SetPoint(x, y);
            }
            else
            {
                region.SetRectangle(
                    x - size,
                    y - size,
                    2 * size + 1,
                    2 * size + 1);
            }

            UpdateThresholds(imageAccessor, region);
        }

        /// <summary>
        /// Updates threshold parameters according to given region.
        /// </summary>
        /// <param name="imageAccessor"></param>
        /// <param name="reg"></param>
        private void UpdateThresholds(
            CyriTix.ImageAccessor imageAccessor,
            Zenlelio.Micro.Analyzing.Regions.Region2d reg)
        {
            // Without histogram images or an accessor, nothing is measured and the thresholds stay
            // as they were.
            if (images == null)
                return;

            if (imageAccessor == null)
                return;

            // Colour is decided from the accessor's pixel type, not from the number of histogram
            // images.
            bool isColored = (CyriTix.PixelHelper.GetIsColor(
                imageAccessor.PixelType));

            AnalysisParameterThresholdHistogram apth =
                AnalysisParameter as AnalysisParameterThresholdHistogram;

            if (apth != null)
            {
                // use first histogram by default
                if (isColored)
                {
                    Image2d image2d0 = images[0];
                    Image2d image2d1 = images[1];
                    Image2d image2d2 = images[2];

                    // Each channel image is measured over the same region. The channel's minimum
                    // becomes its lower threshold and its maximum its upper threshold.
                    Measure2dIntensity m0 =
                        new Measure2dIntensity(
                            image2d0);
                    Measure2dIntensity m1 =
                        new Measure2dIntensity(
                            image2d1);
                    Measure2dIntensity m2 =
                        new Measure2dIntensity(
                            image2d2);

                    m0.Region = reg;
                    m1.Region = reg;
                    m2.Region = reg;

                    double v00 = m0.IntensityMinimum();
                    double v01 = m0.IntensityMaximum();
                    double v10 = m1.IntensityMinimum();
                    double v11 = m1.IntensityMaximum();
                    double v20 = m2.IntensityMinimum();
                    double v21 = m2.IntensityMaximum();


                    // Casting truncates the measured intensities. For example, 17.9 becomes 17.
                    apth.SelectedValueLower1 = (int)v00;
                    apth.SelectedValueLower2 = (int)v10;
                    apth.SelectedValueLower3 = (int)v20;

                    apth.SelectedValueUpper1 = (int)v01;
                    apth.SelectedValueUpper2 = (int)v11;
                    apth.SelectedValueUpper3 = (int)v21;
                }
                else
                {
                    Image2d image2d0 = images[0];

                    Measure2dIntensity m0 =
                        new Measure2dIntensity(
                            image2d0);

                    m0.Region = reg;

                    double v0 = m0.IntensityMinimum();
                    double v1 = m0.IntensityMaximum();

                    // Grey images set only the first pair of thresholds; the second and third
                    // pairs keep their values.
                    apth.SelectedValueLower1 = (int)v0;

                    apth.SelectedValueUpper1 = (int)v1;
                }
            }
        }

        /// <summary>
        /// Reacts on analysis threshold shape mode and
        /// on analysis threshold mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnalysisParameterThreshold_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AnalysisThresholdShapeMode")
            {
                AnalysisParameterThresholdHistogram apth =
                    AnalysisParameterThresholdHistogram;
                if (apth == null)
                    return;
                switch (apth.AnalysisThresholdShapeMode)
                {
                    case AnalysisThresholdShapeMode.Ellipse:

                        Overlay.Command.SetModeDrawOverlayEllipse();
                        break;
                    case AnalysisThresholdShapeMode.Polygon:

                        Overlay.Command.SetModeDrawOverlayOutline();
                        break;
                    case AnalysisThresholdShapeMode.Rect:

                        Overlay.Command.SetModeDrawOverlayAlignedRectangle();
                        break;
                }
            }
        }

        private void UpdateAnalysisThresholdMode()
        {
            AnalysisParameterThresholdHistogram apth =
                AnalysisParameter as AnalysisParameterThresholdHistogram;

            if (apth != null)
            {
                // Both input handlers are removed and the overlay returns to select mode before
                // the new mode is applied. Switching modes therefore never leaves stale or
                // duplicated handlers.
                Viewer.MouseDown -=
                    Viewer_MouseDown;
                Overlay.PropertyChanged -=
                    Overlay_PropertyChangedSegmentation;

                // Disable (reset) any others
                Overlay.Command.SetModeDrawOverlaySelect();

                AnalysisThresholdMode m = apth.AnalysisThresholdMode;

                switch (m)
                {
                    // Manual mode picks thresholds by clicking and selects the first element of
                    // the "Regions" layer.
                    case AnalysisThresholdMode.Click:

                        Viewer.MouseDown +=
                            Viewer_MouseDown;
                        DeselectCursor();
                        break;
                    case AnalysisThresholdMode.Outline:

                        // Interactive mode puts the overlay into drawing the configured shape. For
                        // any other shape mode the method returns before shape selection is kept
                        // and before the drawing listener is attached.
                        switch (apth.AnalysisThresholdShapeMode)
                        {
                            case AnalysisThresholdShapeMode.Ellipse:

                                Overlay.Command.SetModeDrawOverlayEllipse();
                                break;
                            case AnalysisThresholdShapeMode.Polygon:

                                Overlay.Command.SetModeDrawOverlayOutline();
                                break;
                            case AnalysisThresholdShapeMode.Rect:

                                Overlay.Command.SetModeDrawOverlayAlignedRectangle();
                                break;
                            default:
                                return;
                        }

                        // Keep selected shape for next iteration
                        Overlay.IsShapeSelectionKept = true;

                        // This listener measures each finished shape.
                        Overlay.PropertyChanged +=
                            Overlay_PropertyChangedSegmentation;

                        break;

                    case AnalysisThresholdMode.Automatic:

                        // Auto mode has no input of its own; it only asks for segmentation.
                        RaiseSegment(SegmentEventType.Segment);

                        break;
                }
            }
        }

        /// <summary>
        /// Called, when drawing has ended and coordinates are available
        /// Called, when new graphic element was drawn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Overlay_PropertyChangedSegmentation(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NewGraphicElementDrawn")
            {
                LayersViewModel layers = sender as LayersViewModel;

                if (layers == null) return;
                // Only the transition to a newly drawn element counts, and only while the
                // parameter is still in Interactive mode.
                if (!layers.NewGraphicElementDrawn) return;

                AnalysisParameterThresholdHistogram apth =
                    AnalysisParameterThresholdHistogram;

                if (apth == null)
                    return;

                if (apth.AnalysisThresholdMode != AnalysisThresholdMode.Outline)
                    return;

                // All elements of the active layer are turned into regions, but only the first one
                // sets the thresholds.
                Regions.Regions2d regions = Regions.Regions2dOperations.CreateRegionsFromGraphics(
                    Overlay.ActiveLayer.Elements);

                if (regions.Count < 1)
                    return;

                UpdateThresholds(regions[0]);

                // The active layer is cleared after measuring, so the next drawn shape is the only
                // element when the following measurement runs.
                Overlay.RemoveElements(Overlay.ActiveLayer.Elements);
            }
        }

        private void DeselectCursor()
        {
            // Despite the name, this replaces the overlay selection with the first element of the
            // layer named "Regions". A missing layer or an empty layer leaves the selection
            // untouched.
            Zenlelio.Micro.Graphics.GraphicLayer gl = Viewer.Overlay.Layers.FindFirstLayer("Regions");
            if (gl != null)
            {
                if (gl.Elements.Count > 0)
                {
                    // An element that is not ShapeGraphics is added to the selection as null.
                    Zenlelio.Micro.Graphics.ShapeGraphics sg0 = gl.Elements[0] as Zenlelio.Micro.Graphics.ShapeGraphics;
                    Viewer.Overlay.SelectedElements.Clear();
                    Viewer.Overlay.SelectedElements.Add(sg0);
                }
            }
        }

        public void ResetThreshold()
        {
            // Each of these methods forwards to the attached view model. When ViewModel is not a
            // ThresholdInteractiveViewModel, the call does nothing.
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.ResetThreshold(); }
        }
        public void ResetAllThreshold()
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.ResetAllThreshold(); }
        }

        public void ApplyAutoThreshold()
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.ApplyAutoThreshold(); }
        }

        public void Convert2HLS()
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.Convert2HLS(); }
        }

        public void Undo()
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.Undo(); }
        }

        public void Redo()
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.Redo(); }

        }

        public void InvertThresholds(string param)
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.InvertThresholds(param); }

        }

        public void FullRange(string param)
        {
            ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
            if (thvm != null)
            { thvm.FullRange(param); }
        }

        public bool IsHueMode
        {
            get
            {
                // Reports false whenever no ThresholdInteractiveViewModel is attached.
                ThresholdInteractiveViewModel thvm = ViewModel as ThresholdInteractiveViewModel;
                if (thvm != null)
                { return thvm.IsHueMode; }

                else
                { return false; }
            }
        }
    }
}
