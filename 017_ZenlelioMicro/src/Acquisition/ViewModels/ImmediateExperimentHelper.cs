/*
 * Runs snap, continuous and live camera acquisitions through the shared ExperimentManager and
 * keeps an image document in step with each run. Each Start method stores the view model on first
 * use, attaches that mode's PropertyChanged handler and asks the manager to start a camera
 * experiment. The handler reacts to FullImageName by opening or reusing a document and passing it
 * to the one shared ExperimentImageDocumentHelper. It reacts to IsExperimentRunning by mirroring
 * the flag onto the view model and, on stop, detaching itself and finishing that document.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
    using CyriTix;
    using Zenlelio.Micro.Metadata;
    using RecentFile = Zenlelio.Micro.App.RecentFile;

    public class ImmediateExperimentHelper
    {
        #region Private Fields

        /// <summary>
        /// Owner id passed with every document this helper opens through the image document helper;
        /// all three modes use the same id.
        /// </summary>
        private const string DocumentLockOwnerId = "ImmediateExperimentHelper";
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ImmediateExperimentHelper));
        /// <summary>
        /// Created on the first read of Instance; Lazy's default mode makes that one creation
        /// thread safe.
        /// </summary>
        private static readonly Lazy<ImmediateExperimentHelper> LazyInstance =
                                new Lazy<ImmediateExperimentHelper>(() => new ImmediateExperimentHelper());

        /// <summary>
        /// Public as well, so code can build more instances beside the shared one, each with its
        /// own fields.
        /// </summary>
        public ImmediateExperimentHelper()
        {
        }

        /// <summary>
        /// View model whose running flags and LE handling all three modes use; only the first Start
        /// call sets it, and later calls keep it.
        /// </summary>
        private ImmediateExperimentViewModel immediateViewModel;
        #endregion

        #region Singleton

        public static ImmediateExperimentHelper Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        #endregion Singleton

        #region Public Members

        /// <summary>
        /// Starts a single-image acquisition with the given experiment or, when that is null, a
        /// snap request built for the active camera. SnapExperimentManager_PropertyChanged follows
        /// the run. activeCamera must not be null, because its name is logged before anything else.
        /// </summary>
        public void StartSnap(ImmediateExperimentViewModel immediateViewModel, HardwareExperiment experiment, Camera activeCamera)
        {
            Log.DebugFormat("StartSnap(activeCamera:{0})", activeCamera.Name);
            if (this.immediateViewModel == null)
            {
                this.immediateViewModel = immediateViewModel;
            }

            HardwareExperiment snapExperiment = experiment ?? CameraExperimentRequests.GetStartSnapExperiment(activeCamera);
            // Removing before adding leaves exactly one subscription even when StartSnap runs
            // again while the handler is still attached, so each notification is handled once.
            ExperimentManager.Instance.PropertyChanged -= this.SnapExperimentManager_PropertyChanged;
            ExperimentManager.Instance.PropertyChanged += this.SnapExperimentManager_PropertyChanged;
            // When the manager refuses to start and reports a run in progress, that run is
            // stopped, so the next request meets an idle manager; the handler stays attached and
            // sees that stop.
            if (!ExperimentManager.Instance.StartExperiment(snapExperiment))
            {
                if (ExperimentManager.Instance.IsExperimentRunning)
                {
                    // Stop experiment when the experiment has already been started.
                    ExperimentManager.Instance.StopExperiment();
                }
                else
                {
                    ExperimentManager.Instance.PropertyChanged -= this.SnapExperimentManager_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Stops whatever experiment the manager is running, whichever mode started it, and does
        /// nothing when none runs; the attached handler then finishes the document.
        /// </summary>
        public void StopSnap()
        {
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                ExperimentManager.Instance.StopExperiment();
            }
        }

        /// <summary>
        /// Handles the manager's notifications for a snap run: a new FullImageName opens the target
        /// document, and the running flag turning false ends the run.
        /// </summary>
        private void SnapExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
            {
                // Mirrors both the true and the false value onto the view model.
                this.immediateViewModel.IsSnapRunning = ExperimentManager.Instance.IsExperimentRunning;
                if (ExperimentManager.Instance.IsExperimentRunning == false)
                {
                    // Detaching first means runs started later by other modes no longer reach this
                    // handler.
                    ExperimentManager.Instance.PropertyChanged -= this.SnapExperimentManager_PropertyChanged;

                    // Must run before the document field is cleared below, because the finishing
                    // step returns early when that field is null.
                    this.FinishSnapExperimentImageDocument(true);

                    if (currentSnapImageDocument != null)
                    {
                        // Only a document opened during this run is recorded, because the field
                        // stays null when no FullImageName arrived.
                        ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(this.currentSnapImageDocument.FileInfo));

                        if (immediateViewModel.IsLEMode)
                        {
                            // In LE mode the view model adjusts the metadata, and the document
                            // then takes its scaling from the active LiMi scaling.
                            immediateViewModel.ModifyMetadataForLE(this.currentSnapImageDocument);
                            this.currentSnapImageDocument.Metadata.Scaling = LiMiScalingManager.Instance.ActiveScaling.Clone();
                        }
                        // Clearing the field makes the next FullImageName, even the same name,
                        // open a document again.
                        this.currentSnapImageDocument = null;
                    }
                }
            }
            else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
            {
                // Empty names are ignored. A name equal to the current document's FileName means
                // that document is already open, so repeated notifications create nothing.
                if (string.IsNullOrEmpty(ExperimentManager.Instance.FullImageName) == false)
                {
                    if (this.currentSnapImageDocument == null ||
                        this.currentSnapImageDocument.FileName != ExperimentManager.Instance.FullImageName)
                    {
                        ImageDocument snapImageDocument = null;
                        bool canReuseImageDocument = false;
                        // This option decides whether the document in the active container may be
                        // overwritten: AlwaysOverwrite always allows it, AutomaticMode only when
                        // that document is modified, and any other mode never does.
                        var userDefinedOptionsAfterSnap = (UserDefinedOptionsAfterSnapModes)Options.Instance.GetValue("UserDefinedOptionsAfterSnap", 0);
                        var currentDocContainer = DocumentContainerArea.Instance.CurrentDocumentContainer;
                        // Only a plain image document qualifies; a live document, or no active
                        // container, forces a new document.
                        if (currentDocContainer != null && currentDocContainer.Document is ImageDocument && (currentDocContainer.Document is LiveImageDocument) == false)
                        {
                            if (userDefinedOptionsAfterSnap == UserDefinedOptionsAfterSnapModes.AutomaticMode)
                            {
                                // Automatic mode
                                if (currentDocContainer.Document.IsModified)
                                {
                                    // modified
                                    canReuseImageDocument = true;
                                }
                            }
                            else if (userDefinedOptionsAfterSnap == UserDefinedOptionsAfterSnapModes.AlwaysOverwrite)
                            {
                                canReuseImageDocument = true;
                            }
                        }

                        var fileFullName = string.Empty;
                        // Reuse also needs a backing file. Example: AutomaticMode with a modified,
                        // saved image active keeps that document, renames it to the new image and
                        // remembers its old path. An unmodified image, or one never saved, gets a
                        // new document added to the container area.
                        if (canReuseImageDocument && currentDocContainer.Document.FileInfo != null)
                        {
                            fileFullName = currentDocContainer.Document.FileInfo.FullName;
                            snapImageDocument = currentDocContainer.Document as ImageDocument;
                            snapImageDocument.Name = ExperimentManager.Instance.FullImageName;
                        }
                        else
                        {
                            snapImageDocument = new ImageDocument() { Name = ExperimentManager.Instance.FullImageName };
                            snapImageDocument.SetModified();
                            DocumentContainerArea.Instance.Add(snapImageDocument);
                        }

                        // Remembered so the stop branch finishes this same document and the name
                        // check above skips it.
                        this.currentSnapImageDocument = snapImageDocument;
                        this.imageDocumentHelper.OpenExperimentImageDocumentInitially(snapImageDocument, this, DocumentLockOwnerId, false, true);

                        // The old file of a reused document is deleted only after the document has
                        // been reopened on the new image, and its recent-file entry is removed
                        // too; fileFullName stays empty for new documents, so they never reach
                        // this step.
                        if (canReuseImageDocument && string.IsNullOrEmpty(fileFullName) == false && File.Exists(fileFullName))
                        {
                            File.Delete(fileFullName);
                            ConfigurationManager.Instance.RecentFiles.Remove(fileFullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a snap document through TriggerReOpen, whereas continuous and live use
        /// OpenFinally; does nothing when no document was opened in this run.
        /// </summary>
        private void FinishSnapExperimentImageDocument(bool isFinished)
        {
            if (this.currentSnapImageDocument == null)
            {
                return;
            }

            this.imageDocumentHelper.TriggerReOpen();
        }
        #endregion Public Members

        /// <summary>
        /// One helper instance serves all three modes; each mode opens its document through it and
        /// later finishes through it.
        /// </summary>
        private ExperimentImageDocumentHelper imageDocumentHelper = new ExperimentImageDocumentHelper();
        /// <summary>
        /// One current document per mode, set when FullImageName opens it and cleared when the run
        /// stops.
        /// </summary>
        private ImageDocument currentSnapImageDocument;
        private ImageDocument currentContinuousImageDocument;
        private ImageDocument currentLiveImageDocument;

        #region Public Members

        /// <summary>
        /// Starts a continuous acquisition the same way StartSnap does, using a continuous request
        /// for the active camera only when experiment is null.
        /// </summary>
        public void StartContinuous(ImmediateExperimentViewModel immediateViewModel, HardwareExperiment experiment, Camera activeCamera)
        {
            if (this.immediateViewModel == null)
            {
                this.immediateViewModel = immediateViewModel;
            }

            HardwareExperiment cameraExperiment = experiment ?? CameraExperimentRequests.GetStartContinuousExperiment(activeCamera);
            ExperimentManager.Instance.PropertyChanged -= this.ContinuousExperimentManager_PropertyChanged;
            ExperimentManager.Instance.PropertyChanged += this.ContinuousExperimentManager_PropertyChanged;
            if (!ExperimentManager.Instance.StartExperiment(cameraExperiment))
            {
                if (ExperimentManager.Instance.IsExperimentRunning)
                {
                    // Stop experiment when the experiment has already been started.
                    ExperimentManager.Instance.StopExperiment();
                }
                else
                {
                    ExperimentManager.Instance.PropertyChanged -= this.ContinuousExperimentManager_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Same as StopSnap: it stops any running experiment, whichever mode started it.
        /// </summary>
        public void StopContinuous()
        {
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                ExperimentManager.Instance.StopExperiment();
            }
        }

        /// <summary>
        /// Continuous counterpart of the snap handler: it never reuses a document, opens each new
        /// image name in a new one and finishes with OpenFinally.
        /// </summary>
        private void ContinuousExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
            {
                this.immediateViewModel.IsContinuousRunning = ExperimentManager.Instance.IsExperimentRunning;
                if (ExperimentManager.Instance.IsExperimentRunning == false)
                {
                    ExperimentManager.Instance.PropertyChanged -= this.ContinuousExperimentManager_PropertyChanged;
                    // Runs while the document field is still set; otherwise the finishing step
                    // would return early.
                    FinishContinuousExperimentImageDocument();

                    if (currentContinuousImageDocument != null)
                    {
                        // Recent files and LE metadata are handled as in the snap handler.
                        ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(this.currentContinuousImageDocument.FileInfo));

                        if (immediateViewModel.IsLEMode)
                        {
                            immediateViewModel.ModifyMetadataForLE(this.currentContinuousImageDocument);
                            this.currentContinuousImageDocument.Metadata.Scaling = LiMiScalingManager.Instance.ActiveScaling.Clone();

                        }
                        this.currentContinuousImageDocument = null;
                    }
                }
            }
            else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
            {
                if (string.IsNullOrEmpty(ExperimentManager.Instance.FullImageName) == false)
                {
                    if (this.currentContinuousImageDocument == null ||
                        this.currentContinuousImageDocument.FileName != ExperimentManager.Instance.FullImageName)
                    {
                        // Each distinct image name gets a new document which, unlike in snap and
                        // live, is not flagged as modified.
                        var continuousImageDocument = new ImageDocument() { Name = ExperimentManager.Instance.FullImageName };
                        DocumentContainerArea.Instance.Add(continuousImageDocument);

                        this.currentContinuousImageDocument = continuousImageDocument;
                        this.imageDocumentHelper.OpenExperimentImageDocumentInitially(continuousImageDocument, this, DocumentLockOwnerId, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a continuous document through OpenFinally and returns early when none was
        /// opened.
        /// </summary>
        private void FinishContinuousExperimentImageDocument()
        {
            if (this.currentContinuousImageDocument == null)
            {
                return;
            }

            this.imageDocumentHelper.OpenFinally();
        }
        #endregion Public Members

        #region Public Members
        /// <summary>
        /// Starts a live acquisition like StartSnap, using a live request for the active camera
        /// when experiment is null.
        /// </summary>
        public void StartLive(ImmediateExperimentViewModel immediateViewModel, HardwareExperiment experiment, Camera activeCamera)
        {
            if (this.immediateViewModel == null)
            {
                this.immediateViewModel = immediateViewModel;
            }

            HardwareExperiment cameraExperiment = experiment ?? CameraExperimentRequests.GetStartLiveExperiment(activeCamera);
            ExperimentManager.Instance.PropertyChanged -= this.LiveExperimentManager_PropertyChanged;
            ExperimentManager.Instance.PropertyChanged += this.LiveExperimentManager_PropertyChanged;
            if (!ExperimentManager.Instance.StartExperiment(cameraExperiment))
            {
                if (ExperimentManager.Instance.IsExperimentRunning)
                {
                    // Stop experiment when the experiment has already been started.
                    ExperimentManager.Instance.StopExperiment();
                }
                else
                {
                    ExperimentManager.Instance.PropertyChanged -= this.LiveExperimentManager_PropertyChanged;
                }
            }
        }

        public void StopLive()
        {
            if (ExperimentManager.Instance.IsExperimentRunning)
            {
                ExperimentManager.Instance.StopExperiment();
            }
        }

        /// <summary>
        /// Live counterpart of the snap handler: it reuses any open document whose file path equals
        /// the new image name, and it adds no recent-file entry on stop.
        /// </summary>
        private void LiveExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
            {
                this.immediateViewModel.IsLiveRunning = ExperimentManager.Instance.IsExperimentRunning;
                if (ExperimentManager.Instance.IsExperimentRunning == false)
                {
                    ExperimentManager.Instance.PropertyChanged -= this.LiveExperimentManager_PropertyChanged;
                    FinishLiveExperimentImageDocument();

                    if (currentLiveImageDocument != null)
                    {
                        if(immediateViewModel.IsLEMode)
                        {
                            immediateViewModel.ModifyMetadataForLE(this.currentLiveImageDocument);
                            this.currentLiveImageDocument.Metadata.Scaling = LiMiScalingManager.Instance.ActiveScaling.Clone();
                        }

                        this.currentLiveImageDocument = null;
                    }
                }
            }
            else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
            {
                if (string.IsNullOrEmpty(ExperimentManager.Instance.FullImageName) == false)
                {
                    if (this.currentLiveImageDocument == null ||
                        this.currentLiveImageDocument.FileName != ExperimentManager.Instance.FullImageName)
                    {
                        ImageDocument liveImageDocument = null;
                        // Searches every container, not only the active one, and compares the full
                        // path with FullImageName; containers without a document or file are
                        // skipped.
                        var exitsDocContainer = DocumentContainerArea.Instance.AllDocumentContainer.FirstOrDefault(docContainer =>
                            docContainer.Document != null &&
                            docContainer.Document.FileInfo != null &&
                            docContainer.Document.FileInfo.FullName == ExperimentManager.Instance.FullImageName);
                        if (exitsDocContainer != null)
                        {
                            // The match is cast with as and then renamed, so the matching document
                            // is expected to be an ImageDocument.
                            liveImageDocument = exitsDocContainer.Document as ImageDocument;
                            liveImageDocument.Name = ExperimentManager.Instance.FullImageName;
                        }
                        else
                        {
                            liveImageDocument = new ImageDocument() { Name = ExperimentManager.Instance.FullImageName };
                            liveImageDocument.SetModified();
                            DocumentContainerArea.Instance.Add(liveImageDocument);
                        }

                        this.currentLiveImageDocument = liveImageDocument;

                        this.imageDocumentHelper.OpenExperimentImageDocumentInitially(liveImageDocument, this, DocumentLockOwnerId, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a live document through OpenFinally and returns early when none was opened.
        /// </summary>
        private void FinishLiveExperimentImageDocument()
        {
            if (this.currentLiveImageDocument == null)
            {
                return;
            }

            this.imageDocumentHelper.OpenFinally();
        }

        #endregion Public Members
    }
}
