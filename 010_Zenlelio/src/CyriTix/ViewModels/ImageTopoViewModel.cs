/*
 * Presents an image document's topography as a rotatable 3D view by forwarding angles, Z scale and
 * zoom to an owned TopoViewModel, which holds that state. Choosing a measure mode passes it to the
 * TopoViewModel. For profile, distance, volume and angle modes it also asks the TopoViewModel to
 * create a measurement at fixed starting coordinates and makes that the edit tool. The document is
 * handed to the TopoViewModel and rendered only on activation, not in RecalcVisualCore. Only image
 * documents of the Topography subtype that have sub-blocks qualify.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Document;
using CyriTix.Controls;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// ViewModel for the topography visual.
    /// </summary>
    [DataContextEntry("ImageTopoViewModel")]
    public class ImageTopoViewModel : ImageViewModel
    {
        #region Fields

        /// <summary>
        /// Backing field; the TopoViewModel gets the same value in SelectedMeasureMode, and the
        /// getter reads this copy.
        /// </summary>
        private TopoMeasureMode selectedMeasureMode;
        private TopoMeasurementTool selectedEditTool;
        private TopoMeasurementTool selectedSummaryTool;

        #endregion

        #region Constructors

        /// <summary>
        /// TopoViewModel must exist before the mode is set, because the SelectedMeasureMode setter
        /// writes to it; starting in Rotate adds no measurement.
        /// </summary>
        public ImageTopoViewModel() : base(true)
        {
            this.TopoViewModel = new TopoViewModel();
            this.SelectedMeasureMode = TopoMeasureMode.Rotate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the view state that the angle, scale and zoom properties read and write; it is
        /// assigned only in the constructor.
        /// </summary>
        public TopoViewModel TopoViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Passes through the TopoViewModel's profile tool collection; this class keeps no list of
        /// its own.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProfileMeasurementTool> MeasurementTools
        {
            get { return this.TopoViewModel.ProfileMeasurementTools; }
        }

        /// <summary>
        /// Gets or sets the x axis angle.
        /// </summary>
        public double AngleX
        {
            get { return this.TopoViewModel.AngleX; }
            // No equality check: every set writes through to the TopoViewModel and raises a
            // notification, even for the same angle.
            set
            {
                this.TopoViewModel.AngleX = value;
                OnPropertyChanged("AngleX");
            }
        }

        /// <summary>
        /// Gets or sets the z axis angle.
        /// </summary>
        public double AngleZ
        {
            get { return this.TopoViewModel.AngleZ; }
            set
            {
                this.TopoViewModel.AngleZ = value;
                OnPropertyChanged("AngleZ");
            }
        }

        /// <summary>
        /// Gets or sets the total zScale for the topo image.
        /// Max value = zScale * maxenhanceZ
        /// </summary>
        public double TotalZScale
        {
            get { return this.TopoViewModel.TotalZScale; }
            // The value lives only in the TopoViewModel, so the getter returns whatever it holds
            // after the set.
            set
            {
                this.TopoViewModel.TotalZScale = value;
                this.OnPropertyChanged("TotalZScale");
            }
        }

        /// <summary>
        /// Gets/Sets the selected measure mode.
        /// </summary>
        public TopoMeasureMode SelectedMeasureMode
        {
            get { return this.selectedMeasureMode; }
            // Nothing stops re-selecting the current mode, so setting Profile twice calls
            // AddProfileMeasurement twice, and the second measurement becomes the edit tool.
            set
            {
                this.selectedMeasureMode = value;
                this.TopoViewModel.SelectedMeasureMode = value;
                switch (value)
                {
                    // Rotate and any unlisted mode add no measurement and leave SelectedEditTool
                    // as it was.
                    default:
                        break;

                    case TopoMeasureMode.Profile:
                        this.SelectedEditTool = this.TopoViewModel.AddProfileMeasurement(
                            new Point3D(-0.4, 0.0, 0.5),
                            new Point3D(0.4, 0.0, 0.5));
                        break;
                    case TopoMeasureMode.Distance:
                        this.SelectedEditTool = this.TopoViewModel.AddDistanceMeasurement(
                            new Point3D(0.1, -0.2, 0.5),
                            new Point3D(0.1, 0.2, 0.5));
                        break;
                    case TopoMeasureMode.Volume:
                        // Unlike the other modes, the volume tool is created from three numbers
                        // and one point rather than end points.
                        this.SelectedEditTool = this.TopoViewModel.AddVolumeMeasurement(
                            0.4, 0.2, 0.4,
                            new Point3D(0, 0.2, 0.2));
                        break;
                    case TopoMeasureMode.Angle:
                        // The angle tool takes four points, all passed straight to
                        // AddAngleMeasurement.
                        this.SelectedEditTool = this.TopoViewModel.AddAngleMeasurement(
                            new Point3D(0.1, -0.2, 0.5),
                            new Point3D(0.1, 0.2, 0.5),
                            new Point3D(0.1, -0.3, 0.5),
                            new Point3D(0.1, 0.3, 0.5));
                        break;
                }

                // Raised last, after the new tool has been selected, so listeners see the mode
                // together with its tool.
                this.OnPropertyChanged("SelectedMeasureMode");
            }
        }

        /// <summary>
        /// Gets/Sets the selected edit tool.
        /// </summary>
        public TopoMeasurementTool SelectedEditTool
        {
            get { return this.selectedEditTool; }
            set
            {
                // Reference comparison, so re-assigning the same tool raises no notification.
                if (this.selectedEditTool != value)
                {
                    this.selectedEditTool = value;
                    this.OnPropertyChanged("SelectedEditTool");
                }
            }
        }

        /// <summary>
        /// Gets/Sets the selected summary tool.
        /// </summary>
        public TopoMeasurementTool SelectedSummaryTool
        {
            get { return this.selectedSummaryTool; }
            set
            {
                if (this.selectedSummaryTool != value)
                {
                    this.selectedSummaryTool = value;
                    this.OnPropertyChanged("SelectedSummaryTool");
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Called when zoom changed.
        /// </summary>
        /// <param name="oldZoom">The old zoom.</param>
        protected override void OnZoomChanged(double oldZoom)
        {
            // Keeps the TopoViewModel's zoom in step with this view model's Zoom once the base
            // handling has run.
            base.OnZoomChanged(oldZoom);
            this.TopoViewModel.Zoom = this.Zoom;
        }

        /// <summary>
        /// Determines whether this view model supports the specified document.
        /// </summary>
        /// <param name="document">The document to check.</param>
        /// <returns>True if the document is a valid Topography document.</returns>
        public new static bool SupportsDocument(DocumentBase document)
        {
            // The 'new static' hides the base check rather than overriding it, so this rule
            // applies only when called through ImageTopoViewModel. For example, a Topography
            // ImageDocument with zero sub-blocks returns false.
            var imageDocument = document as ImageDocument;
            if (imageDocument == null)
                return false;

            if (imageDocument.SubBlocks.Count < 1 || imageDocument.SuppressUpdateForTiles)
                return false;

            // Exact, case-sensitive match, so a subtype of "topography" is rejected.
            if (imageDocument.DocumentSubType != "Topography")
                return false;

            return true;
        }

        /// <summary>
        /// Perform the actual visual recalculation.
        /// </summary>
        protected override void RecalcVisualCore()
        {
            //no try/catch or busy indicator here
        }

        /// <summary>
        /// Called when a view model is activated.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // If Data is not an ImageDocument, the TopoViewModel keeps its previous data and is
            // not re-rendered.
            var document = Data as ImageDocument;
            if (document == null)
                return;

            this.TopoViewModel.Data = document;
            // Data is assigned before Render so the render uses this document, and this repeats on
            // every activation.
            this.TopoViewModel.Render();
        }

        #endregion
    }
}
