/*
 * Gives interactive measurement its entry point. It passes window requests on to two shared
 * sub-models and turns the measurement layer of the current image into a results table on a
 * background worker. Each sub-model is resolved lazily, first from an ObjectDataProvider
 * registered under a fixed key and otherwise as a new private instance. Creating the table checks
 * the measurement licence and an open document container, then uses the first 2D image view found.
 * If a recording is running, it records the action before starting a worker. The worker gets two
 * callbacks that set CanCreateMeasurementsDocument to false and to true.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [DataContextEntry("InteractiveMeasurementViewModel")]
    public class InteractiveMeasurementViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Starts as true, so creation is allowed before any worker has run.
        /// </summary>
        private bool canCreateMeasurementsDocument = true;
        private FeatureSelectionViewModel featureSelectionViewModel;
        private InteractiveMeasureProgramViewModel interactiveMeasureProgramViewModel;
        private bool measurementsAvailable;
        /// <summary>
        /// Only one worker is referenced at a time. A new run disposes the previous worker, and
        /// stopping drops the reference.
        /// </summary>
        private MeasurementsDocumentWorker documentWorker;

        #endregion Private Members

        #region Public Properties

        public FeatureSelectionViewModel FeatureSelectionViewModel
        {
            get
            {
                // Resolved once. If the registry entry is missing, is not an ObjectDataProvider,
                // or its Data is not a FeatureSelectionViewModel, a new instance is created and
                // kept. The registry is not consulted again afterwards.
                if (featureSelectionViewModel == null)
                {
                    if (ObjectNamespaceDictionary.Instance["FeatureSelectionViewModel"] is System.Windows.Data.ObjectDataProvider featureSelectionViewModelSource)
                    {
                        featureSelectionViewModel = featureSelectionViewModelSource.Data as FeatureSelectionViewModel;
                    }
                    if (featureSelectionViewModel == null)
                    {
                        featureSelectionViewModel = new FeatureSelectionViewModel();
                    }
                }
                return featureSelectionViewModel;
            }
        }

        public InteractiveMeasureProgramViewModel InteractiveMeasureProgramViewModel
        {
            get
            {
                // Same lookup-then-fallback rule as FeatureSelectionViewModel, using its own
                // registry key.
                if (interactiveMeasureProgramViewModel == null)
                {
                    if (ObjectNamespaceDictionary.Instance["InteractiveMeasureProgramViewModel"] is System.Windows.Data.ObjectDataProvider interactiveMeasureProgramViewModelSource)
                    {
                        interactiveMeasureProgramViewModel = interactiveMeasureProgramViewModelSource.Data as InteractiveMeasureProgramViewModel;
                    }
                    if (interactiveMeasureProgramViewModel == null)
                    {
                        interactiveMeasureProgramViewModel = new InteractiveMeasureProgramViewModel();
                    }
                }
                return interactiveMeasureProgramViewModel;
            }
        }

        public bool MeasurementsAvailable
        {
            get
            {
                return measurementsAvailable;
            }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (measurementsAvailable != value)
                {
                    measurementsAvailable = value;
                    OnPropertyChanged("MeasurementsAvailable");
                }
            }
        }

        public bool CanCreateMeasurementsDocument
        {
            get
            {
                return canCreateMeasurementsDocument;
            }
            set
            {
                if (canCreateMeasurementsDocument != value)
                {
                    canCreateMeasurementsDocument = value;
                    OnPropertyChanged("CanCreateMeasurementsDocument");
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        public void ShowFeaturesSelectionWindow()
        {
            FeatureSelectionViewModel.ShowFeaturesSelectionWindow();
        }

        public void ShowFeatureSubsetWindow()
        {
            FeatureSelectionViewModel.ShowFeatureSubsetWindow();
        }

        public void ShowInteractiveMeasureProgramDefinitionWindow()
        {
            InteractiveMeasureProgramViewModel.ShowInteractiveMeasureProgramDefinitionWindow();
        }

        public void ShowInteractiveMeasureProgramExecutionWindow()
        {
            InteractiveMeasureProgramViewModel.ShowInteractiveMeasureProgramExecutionWindow();
        }

        public void CreateMeasurementsDocument()
        {
            // Returns silently when measurement is not licensed, so nothing is recorded and no
            // table is built.
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                return;
            }

            if (Application.DocumentContainerArea.Instance.CurrentDocumentContainer == null)
            {
                return;
            }

            LayersViewModel layerViewModel = null;
            ImageDocument imageDocument = null;
            // Only the first view info whose viewer is an Image2dViewModel is used. Its overlay
            // supplies the layers, and its document is cast to ImageDocument for recording; that
            // cast may give null.
            ViewInfoCollection viewInfoCollection = Application.DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos;
            if (viewInfoCollection != null)
            {
                foreach (ViewInfo viewInfo in viewInfoCollection)
                {
                    if (viewInfo.Viewer is Image2dViewModel compositeView)
                    {
                        layerViewModel = compositeView.Overlay;
                        imageDocument = viewInfo.Document as ImageDocument;
                        break;
                    }
                }
            }

            // When no 2D image view exists, the call does nothing.
            if (layerViewModel != null)
            {
                // Record action
                if (Recorder.Instance.IsRecording && imageDocument != null
                    && layerViewModel.Layers.EnsureLayer(GraphicLayerUsage.Measurement) != null
                    && layerViewModel.Layers.EnsureLayer(GraphicLayerUsage.Measurement).Elements.Count > 0)
                {
                    // Reached only while recording, with an ImageDocument found and at least one
                    // element on the measurement layer, so empty measurement layers are never
                    // recorded.
                    RecordedAction recordedAction = new RecordedAction("CreateMeasurementsDocument", RecordedActionType.LayerAction, imageDocument);
                    Recorder.Instance.TryRecordAction(recordedAction);
                }

                // Create document
                CreateDocumentWithBackgroundWorker(layerViewModel.View);
            }
        }

        /// <summary>
        /// Calling this with no running worker does nothing. Afterwards the next
        /// CreateMeasurementsDocument starts a fresh worker.
        /// </summary>
        public void StopMeasurementsDocumentCreation()
        {
            if (documentWorker != null)
            {
                documentWorker.Stop();
                documentWorker = null;
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void CreateDocumentWithBackgroundWorker(ImageViewModel view)
        {
            // The old worker is disposed before being replaced, so each call leaves exactly one
            // live worker.
            if (documentWorker != null)
            {
                documentWorker.Dispose();
            }
            // DisableCreation and EnableCreation are passed as callbacks that flip
            // CanCreateMeasurementsDocument; the view can bind to it to block repeat requests.
            documentWorker = new MeasurementsDocumentWorker(DisableCreation, EnableCreation);
            // A new MeasurementsTableCreator is supplied for every run, so no table state carries
            // over between runs.
            documentWorker.Run(view, new MeasurementsTableCreator());
        }

        private void EnableCreation()
        {
            CanCreateMeasurementsDocument = true;
        }

        private void DisableCreation()
        {
            CanCreateMeasurementsDocument = false;
        }

        #endregion Private Methods
    }
}
