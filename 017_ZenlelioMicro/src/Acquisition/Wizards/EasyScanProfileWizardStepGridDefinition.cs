/*
 * Builds a regular grid of circular or rectangular tissue regions over the slide preview and keeps
 * it on the preview's annotation layer. The ...Gui properties expose the shared
 * ScanProfileCommonData grid parameters, stored as integers in image-pixel units, by multiplying
 * them by xScaleMm or yScaleMm, and round back to pixels when set. BeginStepCore sets up the
 * preview view, restores the tool settings saved on the previous visit and derives the scale
 * factors, so it must run before any ...Gui property is used. CreateTissueDetectionElement
 * rebuilds the grid from the current parameters and replaces both the wizard's
 * WorkElementCollection and the layer contents. EndStepCore rebuilds the work collection from the
 * layer and saves the view state for the next visit.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class EasyScanProfileWizardStepGridDefinition : WizardStepBase
    {
        /// <summary>
        /// Usage key passed to EnsureLayer both when the grid is generated and when it is read back
        /// in EndStepCore, so both steps work on the same layer.
        /// </summary>
        private const string AnnotationLayerUsage = "Annotation";

        private EasyScanProfileWizard wizard;

        /// <summary>
        /// Starts true so the first visit keeps the selected drawing tool; after that it holds the
        /// value saved by StoreControlSettings.
        /// </summary>
        private bool keepTool = true;
        private ScanProfileCommonData scanProfileCommonData;
        /// <summary>
        /// Elements produced by the latest CreateTissueDetectionElement call; null until the first
        /// call.
        /// </summary>
        private GraphicElementCollection currentGraphicElements;
        /// <summary>
        /// Set once StoreControlSettings has found a view; only then does BeginStepCore restore
        /// displaySetting.
        /// </summary>
        private bool lastAdjustmentsAvailable;
        private DisplaySetting displaySetting;
        private string activeShape;

        /// <summary>
        /// Factors from stored pixel values to GUI values, set at the end of BeginStepCore; they
        /// are 0 until then, so the ...Gui properties must not be used before the step has begun.
        /// </summary>
        private double xScaleMm;
        private double yScaleMm;

        public EasyScanProfileWizardStepGridDefinition(WizardBase parentWizard, Type control, String title)
          : base(parentWizard, control, title)
        {
            // The next line reads through Wizard, so the parent must be an EasyScanProfileWizard.
            this.wizard = ParentWizard as EasyScanProfileWizard;
            // The properties below read and write this common data directly, so every edit goes
            // straight into the work profile.
            this.scanProfileCommonData = Wizard.WorkScanProfile.ScanProfileCommonData;
        }

        public EasyScanProfileWizard Wizard
        {
            get
            {
                return this.wizard;
            }
        }

        public TissueDetectionElementType ElementType
        {
            get
            {
                return scanProfileCommonData.ElementType;
            }
            set
            {
                scanProfileCommonData.ElementType = value;
                OnPropertyChanged("ElementType");
            }
        }

        public int Radius
        {
            get
            {
                return scanProfileCommonData.Radius;
            }
        }

        public double RadiusGui
        {
            get
            {
                return this.scanProfileCommonData.Radius * this.xScaleMm;
            }
            set
            {
                // Divides by the scale and rounds half up by adding 0.5 before truncation: with
                // xScaleMm 0.01, 0.504 gives 50.4 + 0.5 = 50.9, stored as 50.
                this.scanProfileCommonData.Radius = (int)((value/this.xScaleMm) + 0.5);
                // Keeps the pitch on both axes at least one diameter so neighbouring circles
                // cannot overlap; a radius of 0.6 raises a spacing of 1.0 to 1.2. Only the
                // spacings raise change notifications here, not RadiusGui itself.
                if (this.DistanceElementsXGui < 2.0*value)
                {
                    this.DistanceElementsXGui = 2.0 * value;
                    this.OnPropertyChanged("DistanceElementsXGui");
                }
                if (this.DistanceElementsYGui < 2.0*value)
                {
                    this.DistanceElementsYGui = 2.0 * value;
                    this.OnPropertyChanged("DistanceElementsYGui");
                }
            }
        }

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
                this.scanProfileCommonData.Width = (int)((value / this.xScaleMm) + 0.5);
                // A rectangle needs a horizontal pitch of at least its width, so a smaller spacing
                // is raised to match.
                if (this.DistanceElementsXGui < value)
                {
                    this.DistanceElementsXGui = value;
                    this.OnPropertyChanged("DistanceElementsXGui");
                }
            }
        }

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
                this.scanProfileCommonData.Height = (int)((value / this.yScaleMm) + 0.5);
                // Same rule vertically: the row pitch is raised to at least the rectangle height.
                if (this.DistanceElementsYGui < value)
                {
                    this.DistanceElementsYGui = value;
                    this.OnPropertyChanged("DistanceElementsYGui");
                }
            }
        }

        public int DistanceOriginX
        {
            get
            {
                return scanProfileCommonData.DistanceOriginX;
            }
        }

        public double DistanceOriginXGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceOriginX * this.xScaleMm;
            }
            set
            {
                // The origin is the offset of the first element's bounding box from the image's
                // top-left corner; CreateTissueDetectionElement adds the radius or half the size
                // to reach the first centre.
                this.scanProfileCommonData.DistanceOriginX = (int)((value / this.xScaleMm) + 0.5);
            }
        }

        public int DistanceOriginY
        {
            get
            {
                return scanProfileCommonData.DistanceOriginY;
            }
        }

        public double DistanceOriginYGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceOriginY * this.yScaleMm;
            }
            set
            {
                this.scanProfileCommonData.DistanceOriginY = (int)((value / this.yScaleMm) + 0.5);
            }
        }

        public int DistanceElementsX
        {
            get
            {
                return scanProfileCommonData.DistanceElementsX;
            }
        }


        public double DistanceElementsXGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceElementsX * this.xScaleMm;
            }
            set
            {
                this.scanProfileCommonData.DistanceElementsX = (int)((value / this.xScaleMm) + 0.5);
            }
        }

        public int DistanceElementsY
        {
            get
            {
                return scanProfileCommonData.DistanceElementsY;
            }
        }

        public double DistanceElementsYGui
        {
            get
            {
                return this.scanProfileCommonData.DistanceElementsY * this.yScaleMm;
            }
            set
            {
                this.scanProfileCommonData.DistanceElementsY = (int)((value / this.yScaleMm) + 0.5);
            }
        }

        /// <summary>
        /// Counts are used unscaled; a count of zero or less produces no elements.
        /// </summary>
        public int RowCount
        {
            get
            {
                return scanProfileCommonData.RowCount;
            }
            set
            {
                scanProfileCommonData.RowCount = value;
            }
        }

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
    
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);

            Wizard.DocumentContainer = null;
            UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizardTissueDetection"];
            Wizard.DocumentContainer = new DocumentContainer(Wizard.PreviewImage, documentTemplate);
            
            // Limits the preview view to drawing annotations: measuring and custom buttons are
            // off, new shapes are green with stroke 2, and only the four shape tools are enabled
            // and shown.
            var view = Wizard.GetImage2dView();
            view.DisableMeasure();
            view.Overlay.IsMeasureEnabled = false;
            view.Overlay.IsCustomButtonBarVisible = false;
            view.Overlay.IsCustomizeButtonVisible = false;
            view.Overlay.ScalingChangeMode = Zenlelio.Micro.ViewModels.ScalingChangeMode.PixelSize;
            view.Overlay.IsAutoColor = false;
            view.Overlay.NewElementColor = new SolidColorBrush(Colors.Green);
            view.Overlay.StrokeThickness = 2;
            view.EnabledTools = "|RectangleGraphics|CircleGraphics|PolygonGraphics|BezierGraphics|";
            view.VisibleTools = view.EnabledTools;

            // Restores the display setting saved when this step was last left; on the first visit
            // the view keeps its own.
            if (lastAdjustmentsAvailable)
            {
                view.DisplaySetting = displaySetting;
            }

            // Reapplies the saved keep-tool choice and, if it is on, the shape that was active; on
            // the first visit activeShape is still null.
            view.Overlay.IsShapeSelectionKept = keepTool;
            if (keepTool)
            {
                view.Overlay.NextNewShapeCategory = activeShape;
            }

            // Moving on is allowed at once only if elements already exist from an earlier visit.
            CanMoveToNextStep = Wizard.WorkElementCollection.Count > 0;

            // Dirty Hack (but actually "initial value") - transform the image to the correct size
            var transform = ScanManager.Instance.PreviewCalibrationData.GetTransformationMatrix(SlideScannerTrayTypes.Slides25X75);
            // A non-identity calibration transform maps a unit rectangle to the bounding box of
            // one preview pixel, and its width and height replace the image's X and Y scaling
            // before the factors below are read.
            if (transform.IsIdentity == false)
            {
                Rect originalRect = new Rect(0.0, 0.0, 1.0, 1.0); // dummy size - we need only relations anyhow
                originalRect.Transform(transform);
                var heightInMicron = DistanceUnitItem.FromMicrometers((originalRect.Height));
                var widthInMicron = DistanceUnitItem.FromMicrometers((originalRect.Width));

                Wizard.PreviewImage.Metadata.Scaling["X"] = widthInMicron;
                Wizard.PreviewImage.Metadata.Scaling["Y"] = heightInMicron;
            }
            // With an identity transform the image's existing scaling is used unchanged.
            xScaleMm = Wizard.PreviewImage.Metadata.Scaling["X"].Value * 1000.0;
            yScaleMm = Wizard.PreviewImage.Metadata.Scaling["Y"].Value * 1000.0;
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The work collection is rebuilt from whatever the layer holds, whether generated here
            // or drawn by hand with the enabled tools.
            var layer = Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);

            //create a working copy of the layer:
            Wizard.WorkElementCollection = new GraphicElementCollection();
            foreach (GraphicElement ge in layer.Elements)
            {
                Wizard.WorkElementCollection.Add(ge);
            }

            // Saves the view state so BeginStepCore can restore it when the user comes back to
            // this step.
            StoreControlSettings();
        }

        public void CreateTissueDetectionElement()
        {
            //delete current element(s):
            if (currentGraphicElements == null)
            {
                currentGraphicElements = new GraphicElementCollection();
            }
            else
            {
                //remove graphic element from current working graphic collection:
                foreach (var ge in currentGraphicElements)
                {
                    Wizard.WorkElementCollection.Remove(ge);
                }
                currentGraphicElements.Clear();
            }

            ImageDocument image = Wizard.PreviewImage;

            // Element types other than these two leave currentGraphicElements empty, which clears
            // the layer and blocks the next step.
            switch (ElementType)
            {
                case TissueDetectionElementType.Circle:
                    // DistanceOrigin marks the top-left of the first circle's box, so the first
                    // centre lies one radius further in.
                    int originX = DistanceOriginX + Radius;
                    int originY = DistanceOriginY + Radius;
                    for (int y = 0; y < RowCount; y++)
                    {
                        for (int x = 0; x < ColumnCount; x++)
                        {
                            CircleGraphics currentElipsoid = new CircleGraphics();
                            currentElipsoid.Stroke = new SolidColorBrush(Colors.Green);
                            currentElipsoid.CenterX = originX + DistanceElementsX * x;
                            currentElipsoid.CenterY = originY + DistanceElementsY * y;
                            // The radius is capped at half the smaller pitch so circles never
                            // overlap: Radius 60 with spacings 100 and 150 gives min(50, 75) = 50;
                            // integer division means a spacing of 101 also gives 50.
                            int minRadius = Math.Min(DistanceElementsX / 2, DistanceElementsY / 2);
                            currentElipsoid.Radius = Math.Min(Radius, minRadius);
                            currentElipsoid.StrokeThickness = 2;
                            // Only circles lying wholly inside the preview image are kept; the
                            // rest are dropped without notice, so there can be fewer elements than
                            // RowCount times ColumnCount.
                            if ((currentElipsoid.Bounds.Left >= 0) &&
                                (currentElipsoid.Bounds.Top >= 0) &&
                                (currentElipsoid.Bounds.Right <= image.Bounds.SizeX) &&
                                (currentElipsoid.Bounds.Bottom <= image.Bounds.SizeY))
                            {
                                currentGraphicElements.Add(currentElipsoid);
                            }
                        }
                    }
                    break;
                case TissueDetectionElementType.Rectangle:
                    // The origin is the top-left corner, so the first centre lies half the width
                    // and height further in; Width 81 gives an offset of 40.
                    int originRecX = DistanceOriginX + Width / 2;
                    int originRecY = DistanceOriginY + Height / 2;
                    for (int y = 0; y < RowCount; y++)
                    {
                        for (int x = 0; x < ColumnCount; x++)
                        {
                            RectangleGraphics currentRect = new RectangleGraphics();
                            currentRect.Stroke = new SolidColorBrush(Colors.Green);
                            // Size is capped at the pitch so neighbours can touch but not overlap:
                            // Width 80 with DistanceElementsX 60 gives rectangles 60 pixels wide.
                            currentRect.Height = Math.Min(Height, DistanceElementsY);
                            currentRect.Width = Math.Min(Width, DistanceElementsX);
                            currentRect.CenterX = originRecX + DistanceElementsX * x;
                            currentRect.CenterY = originRecY + DistanceElementsY * y;
                            currentRect.StrokeThickness = 2;
                            // Same containment filter as for circles.
                            if ((currentRect.Bounds.Left >= 0) &&
                                (currentRect.Bounds.Top >= 0) &&
                                (currentRect.Bounds.Right <= image.Bounds.SizeX) &&
                                (currentRect.Bounds.Bottom <= image.Bounds.SizeY))
                            {
                                currentGraphicElements.Add(currentRect);
                            }
                        }
                    }
                    break;
            }

            // add elements to the working collection and layer
            Wizard.WorkElementCollection.Clear();
            foreach (var ge in currentGraphicElements)
            {
                Wizard.WorkElementCollection.Add(ge);
            }

            // The layer is refilled from the work collection, so afterwards both hold the same
            // elements.
            var layer = Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);

            layer.Elements.Clear();
            foreach (var ge in Wizard.WorkElementCollection)
            {
                ge.StrokeThickness = 2.0;
                ge.IsMeasurementVisible = false;
                layer.Elements.Add(ge);
            }
            layer.Visibility = Visibility.Visible;
            // The next step is allowed only if at least one element fitted inside the image.
            CanMoveToNextStep = Wizard.WorkElementCollection.Count > 0;
        }

        /// <summary>
        /// Captures the display setting, keep-tool flag and active shape from the current view;
        /// when there is no view, nothing changes and any earlier snapshot stays in force.
        /// </summary>
        public void StoreControlSettings()
        {
            var view = Wizard.GetImage2dView();
            if (view != null)
            {
                lastAdjustmentsAvailable = true;
                displaySetting = view.DisplaySetting;
                keepTool = view.Overlay.IsShapeSelectionKept;
                activeShape = view.Overlay.NextNewShapeCategory;
            }
        }
    }
}
