/*
 * Drives one camera at a time through three modes: live view in per-camera live documents, a
 * continuous loop that re-acquires into a single image document, and one-shot snaps. Manual EDF
 * adds two more modes: it fuses each new frame with the previous result, or appends each frame as
 * a new Z slice of a display document. Camera functions run asynchronously and all end in
 * Camera_AcquireSnapImageCompleted, where running flags and the document decide what each finished
 * frame belongs to. Around every programmatic add or close of a document, the document-area
 * handlers are removed and then re-added, and UpdateActiveDocuments rebuilds the bookkeeping.
 * Those handlers are attached only while SetActivity(true) is in force and the hardware context Id
 * is "Immediate".
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using DocumentContainerCollection = Zenlelio.Micro.Application.DocumentContainerCollection;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Process-wide singleton that owns the acquisition state for immediate mode and raises
    /// PropertyChanged for its enabled and running flags so bound UI can follow them.
    /// </summary>
    public class ImmediateCameraHelper : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot turn the invocation into a null call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; with the default mode creates the instance once, even under concurrent
        /// first access; the constructor runs Initialize at that moment.
        /// </summary>
        private static readonly Lazy<ImmediateCameraHelper> lazy = new Lazy<ImmediateCameraHelper>(() => new ImmediateCameraHelper());

        public static ImmediateCameraHelper Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Private so Instance is the only way to obtain the helper.
        /// </summary>
        private ImmediateCameraHelper()
        {
            this.Initialize();
        }

        #endregion

        #region Members

        /// <summary>
        /// Camera whose snap-completed and frame-rate events this helper currently listens to. Only
        /// InitializeActiveCamera replaces it, and it moves both subscriptions when it does.
        /// </summary>
        private Camera activeCamera;

        /// <summary>
        /// Status-bar value looked up once by name in Initialize; it receives frames per second
        /// from live or continuous acquisition, or "-" when no live document is active.
        /// </summary>
        private IDataSource statusBarFrameRate;

        /// <summary>
        /// Set by SetActivity; RegisterToDocumentsChangedEvents does nothing while it is false.
        /// </summary>
        private bool isActive = false;

        #endregion

        #region Properties

        /// <summary>
        /// Removing each handler before adding it means repeated calls with true never subscribe
        /// twice. With false, the camera-change and document handlers are removed. In both cases
        /// UpdateLiveStatus then recomputes IsLiveEnabled and IsLiveRunning.
        /// </summary>
        public void SetActivity(bool newActivity)
        {
            this.isActive = newActivity;
            if (newActivity)
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged -= this.Microscope_ActiveCameraChanged;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += this.Microscope_ActiveCameraChanged;

                this.UnregisterToDocumentsChangedEvents();
                this.RegisterToDocumentsChangedEvents();
            }
            else
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged -= this.Microscope_ActiveCameraChanged;

                this.UnregisterToDocumentsChangedEvents();
            }

            this.UpdateLiveStatus();
        }

        #endregion Activity

        #region Camera

        /// <summary>
        /// Basis for IsLiveEnabled and CanSnapExecute: false when there is no Microscope instance
        /// or no active imaging device.
        /// </summary>
        private static bool HasActiveCamera()
        {
            if (Microscope.Instance == null)
            {
                return false;
            }

            return AcquisitionDeviceManager.Instance.ActiveImagingDevice != null;
        }

        /// <summary>
        /// Returns true if the document is visible for the user, i.e. has a view in one of the three display windows.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private static bool IsDocumentVisible(ImageDocument document)
        {
            // Only the current container of each of the three collections counts, so a document in
            // a tab behind another one is treated as not visible.
            DocumentContainer[] documents = new DocumentContainer[] { DocumentContainerArea.Instance.DocumentContainerCollection1.CurrentDocumentContainer, DocumentContainerArea.Instance.DocumentContainerCollection2.CurrentDocumentContainer, DocumentContainerArea.Instance.DocumentContainerCollection3.CurrentDocumentContainer };
            foreach (DocumentContainer container in documents)
            {
                if (container != null && container.Document == document)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Update the active camera to the current one. Normally the camera shouldn't change, but if TurnedOff is
        /// active there will be one IP camera for each microscope stand. To ensure to have always the right camera
        /// associated with this class we need to check each time if the active camera is correct.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "activeCamera")]
        private bool InitializeActiveCamera()
        {
            // Without a microscope no camera can be resolved; activeCamera and its subscriptions
            // stay as they are.
            if (Microscope.Instance == null)
            {
                return false;
            }

            // Is the camera still the same?
            if (this.activeCamera != null && AcquisitionDeviceManager.Instance.ActiveImagingDevice != null && this.activeCamera.ComponentId == AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId)
            {
                return true;
            }

            if (this.activeCamera != null)
            {
                // Deregister events from old camera
                this.activeCamera.AcquireSnapImageCompleted -= this.Camera_AcquireSnapImageCompleted;

                this.activeCamera.ContinuousFramesPerSecondCalculator.PropertyChanged -= this.OnContinuousFramesPerSecondChanged;
                // Pending functions of the old camera are cancelled after its events are detached,
                // so their completion no longer reaches this helper.
                this.activeCamera.CancelRunningFunctions();
            }

            // When no device is active, the method returns false and activeCamera still refers to
            // the old, now detached camera; callers act on the return value.
            if (AcquisitionDeviceManager.Instance.ActiveImagingDevice == null)
            {
                return false;
            }

            // The instance is taken from CameraOnly, while the comparison above uses the
            // ComponentId of ActiveImagingDevice.
            this.activeCamera = AcquisitionDeviceManager.Instance.CameraOnly;

            // Register events for new camera
            this.activeCamera.AcquireSnapImageCompleted += this.Camera_AcquireSnapImageCompleted;

            // From here on, frame-rate changes of this camera go to the status bar through
            // OnContinuousFramesPerSecondChanged.
            this.activeCamera.ContinuousFramesPerSecondCalculator.PropertyChanged += this.OnContinuousFramesPerSecondChanged;

            // Success
            return true;
        }

        #endregion Camera

        #region Initialization

        /// <summary>
        /// Runs once from the constructor. SetActivity(true) repeats the remove-then-add
        /// subscription, so this early subscription is not duplicated.
        /// </summary>
        private void Initialize()
        {
            if (Microscope.Instance != null)
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged -= this.Microscope_ActiveCameraChanged;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += this.Microscope_ActiveCameraChanged;
            }

            // The as-cast leaves the field null if the entry is missing or is not an IDataSource.
            this.statusBarFrameRate = ObjectNamespaceDictionary.Instance["StatusBar.FrameRate"] as IDataSource;
        }

        #endregion Initialization

        #region Event Handling

        /// <summary>
        /// Callback of the camera, when a snap has been finished.
        /// </summary>
        private void Camera_AcquireSnapImageCompleted(object sender, SingleImageEventArgs e)
        {
            this.CheckThread();

            // The four mode blocks below are tested one after another, not as else-if, so a single
            // completion finalizes every mode whose flag is set; the snap and continuous blocks
            // also need the completion to carry their own document, or none.
            // A frame of the continuous loop leaves the snap running; a failed snap (no document)
            // still ends it.
            if (this.IsSnapRunning && (e.ImageDocument == null || e.ImageDocument == this.activeSnapDocument.Document))
            {
                var options = Options.Instance;
                // The option is read at completion time, so a change made while the snap was
                // running still applies.
                bool isAutomaticSaving = options.GetValue("IsAutomaticSavingAfterSnap", false);

                // Existing image will be modified by camera thus no copying required
                if (isAutomaticSaving && e.ImageDocument != null)
                {
                    // The document saved is the descriptor's snap document; e.ImageDocument only
                    // has to be non-null.
                    AutoSaveSnapImage(this.activeSnapDocument.Document);
                }

                // Clearing the flag before the delegate runs lets StartSnap accept the next snap
                // even if the delegate starts one.
                this.IsSnapRunning = false;

                this.CallModifyImageDocumentForLEDelegate(this.activeSnapDocument.Document);
            }

            // Fusion step. tempMEDFImageDocument holds the result from before this frame, and the
            // camera has just written the new frame into the active MEDF document.
            if (this.IsMEDFSnapRunning)
            {
                // The branch is skipped when the copy holds no data. After the first snap the copy
                // was taken from a document that had no sub-block yet, so the raw first frame is
                // kept as the result.
                if (this.tempMEDFImageDocument != null && this.tempMEDFImageDocument.DataSize > 0)
                {
                    // Example: the previous result is one image and the new frame is one image;
                    // they are concatenated into a two-slice Z stack, which is fused back into the
                    // active document. The assignment keeps the same object, because
                    // AddImageDocument returns its second argument.
                    this.activeMEDFSnapDocument.Document = this.AddImageDocument(this.tempMEDFImageDocument, this.activeMEDFSnapDocument.Document);

                    this.activeMEDFSnapDocument.Document.SetModified();
                    this.activeMEDFSnapDocument.Document.RaiseDataChanged();

                    ((IDisposable)this.tempMEDFImageDocument).Dispose();
                }

                // After this, StartManualEDFSnap accepts the next frame, which will be fused with
                // the result just produced.
                this.IsMEDFSnapRunning = false;

                this.CallModifyImageDocumentForLEDelegate(this.activeMEDFSnapDocument.Document);
            }

            // Z-stack mode. The camera always writes into the acquisition document, and each
            // finished frame is copied into showMEDFZStackImageDocument as the next Z slice.
            if (this.IsMEDFZStackSnapRunning)
            {
                // Prevents the first frame from also being appended as a second slice by the block
                // below in the same call.
                bool isNewImageDocument = false;

                // First frame of a run: a display document is created from a copy of the
                // acquisition document. SetManualEDFZStackRunning reset zStackZindex to 0, so this
                // slice starts at Z 0 and the index moves to 1.
                if (!this.isShowMEDFZStackImageDocumentInitialized && this.activeMEDFZStackSnapDocument.Document != null && this.activeMEDFZStackSnapDocument.Document.Size > 0)
                {
                    this.showMEDFZStackImageDocument = new ImageDocument();
                    InitializeMEDFZStackSnapShowDocument(ref this.showMEDFZStackImageDocument, "MEDFZStack");

                    CopyImage copy = new CopyImage();
                    copy.Input = this.activeMEDFZStackSnapDocument.Document;
                    copy.Output = this.showMEDFZStackImageDocument;
                    copy.Execute();

                    // Only sub-block 0 is relabelled, because PrepareMEDFSnapDocument leaves
                    // exactly one sub-block in the acquisition document.
                    this.showMEDFZStackImageDocument.SubBlocks[0].Bounds.StartZ = this.zStackZindex;
                    ++this.zStackZindex;
                    isNewImageDocument = true;

                    // Handlers are removed during the Add so the area change does not trigger
                    // UpdateActiveDocuments halfway. Re-registering afterwards also hooks Closing
                    // and BeforeClosing on the new display container, since
                    // showMEDFZStackImageDocument is no longer null.
                    this.UnregisterToDocumentsChangedEvents();
                    this.showMEDFZStackImageDocument.SetModified();
                    this.showMEDFZStackImageDocument.RecalculateBounds();
                    this.showMEDFZStackImageDocument.RaiseDataChanged();

                    DocumentContainerArea.Instance.Add(this.showMEDFZStackImageDocument, false);
                    this.RegisterToDocumentsChangedEvents();

                    this.isShowMEDFZStackImageDocumentInitialized = true;
                }

                // Later frames: a new sub-block is built from the frame just acquired and given
                // the next Z index. Example: the second frame gets StartZ 1 and the index moves to
                // 2; the third gets 2.
                if (this.isShowMEDFZStackImageDocumentInitialized && !isNewImageDocument && this.showMEDFZStackImageDocument != null && this.showMEDFZStackImageDocument.DataSize > 0 && this.activeMEDFZStackSnapDocument.Document.DataSize > 0)
                {
                    ImageSubBlock snapImageSubBlock = new ImageSubBlock();
                    snapImageSubBlock.InitializeFrom(this.activeMEDFZStackSnapDocument.Document.SubBlocks[0], ImageSubBlockInitializeModes.All);
                    snapImageSubBlock.Bounds.StartZ = this.zStackZindex;
                    ++this.zStackZindex;

                    this.showMEDFZStackImageDocument.SubBlocks.Add(snapImageSubBlock);
                    this.showMEDFZStackImageDocument.SetModified();
                    this.showMEDFZStackImageDocument.RecalculateBounds();
                    // The change hint is limited to the bounds of the new slice instead of the
                    // whole document.
                    this.showMEDFZStackImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Bounds, snapImageSubBlock.Bounds));
                }

                this.IsMEDFZStackSnapRunning = false;

                // The delegate receives the display document that collects the slices, not the
                // acquisition document.
                this.CallModifyImageDocumentForLEDelegate(this.showMEDFZStackImageDocument);
            }

            // Continuous acquisition is a loop: every completed frame starts the next function on
            // the same document, unless StopContinuousAcquisition has already cleared the flag.
            // A snap's completion leaves the loop alone, so it does not start a second loop.
            if (this.IsContinuousAcquisitionRunning && (e.ImageDocument == null || e.ImageDocument == this.activeContinuousSnapDocument.Document))
            {
                var snapDocument = this.activeContinuousSnapDocument.Document;
                // Cleared first, so the field only refers to a function when the loop was actually
                // restarted below.
                this.activeCameraContinuousAcquisitionFunction = null;

                this.CallModifyImageDocumentForLEDelegate(this.activeContinuousSnapDocument.Document);

                // The loop continues only while the document is the current one in one of the
                // three collections and the camera can be resolved.
                if (snapDocument != null && IsDocumentVisible(snapDocument))
                {
                    if (this.InitializeActiveCamera())
                    {
                        // Ensure that we use the correct scaling!
                        if (snapDocument.Metadata.Scaling != ScalingManager.Instance.ActiveScaling)
                        {
                            // Each new frame gets the currently active scaling, because it may
                            // have changed while the loop was running.
                            snapDocument.Metadata.Scaling = ScalingManager.Instance.ActiveScaling;
                        }

                        // A new function is needed for every frame; the finished one is not
                        // reused.
                        this.activeCameraContinuousAcquisitionFunction = this.activeCamera.CreateAcquisitionFunction(this.activeContinuousSnapDocument.Document);
                        this.activeCameraContinuousAcquisitionFunction.ExecuteAsync();
                    }
                }
                else
                {
                    // Handle the situation if the live document image is displayed for a captured image.
                    // If the camera is acquiring the live image, but the snap document is not displayed,
                    // then the snap will not be updated. Only the live document container is updated.
                    // This means, the image document is not shown at all
                    this.activeContinuousSnapDocumentNeedsRestart = true;

                    // Pausing the container marks the stalled loop.
                    // UpdateActiveContinuousAcquisitionDocument restarts it when this document
                    // becomes current again, because the restart flag is set.
                    DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeContinuousSnapDocument.Document);
                    if (container != null)
                    {
                        container.ActiveState = DocumentContainer.DocumentActiveState.IsPaused;
                    }
                }
            }
        }

        private void CheckThread()
        {
        }

        #region Methods

        /// <summary>
        /// Per-document close handlers are attached only to containers that currently hold one of
        /// the helper's documents. Each is removed before it is added, so repeated calls attach
        /// each handler once.
        /// </summary>
        private void RegisterToDocumentsChangedEvents()
        {
            // Outside the "Immediate" hardware context, or while inactive, nothing is attached, so
            // area changes there are ignored.
            if (this.isActive == false || HardwareAllocator.Instance.ActiveContext == null || HardwareAllocator.Instance.ActiveContext.Id != "Immediate")
            {
                return;
            }

            // DocumentContainerArea
            DocumentContainerArea.Instance.CollectionChanged -= this.OpenDocuments_CollectionChanged;
            // Any open, close or move of a container triggers OpenDocuments_CollectionChanged,
            // which rebuilds the live and continuous bookkeeping.
            DocumentContainerArea.Instance.CollectionChanged += this.OpenDocuments_CollectionChanged;

            DocumentContainerArea.Instance.CurrentDocumentContainerChanged -= this.DocumentDisplay_CurrentDocumentContainerChanged;
            DocumentContainerArea.Instance.CurrentDocumentContainerChanged += this.DocumentDisplay_CurrentDocumentContainerChanged;

            // Live image document container
            if (this.activeContinuousSnapDocument != null && this.activeContinuousSnapDocument.IsSet)
            {
                // Closing the continuous document's container stops continuous acquisition.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeContinuousSnapDocument.Document);
                if (container != null)
                {
                    container.Closing -= this.ActiveContinuousSnapDocumentContainer_Closing;
                    container.Closing += this.ActiveContinuousSnapDocumentContainer_Closing;
                }
            }

            // Snap image document container
            if (this.activeSnapDocument != null && this.activeSnapDocument.IsSet)
            {
                // Closing the snap document's container cancels a snap that is still running.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeSnapDocument.Document);
                if (container != null)
                {
                    container.Closing -= this.ActiveSnapDocumentContainer_Closing;
                    container.Closing += this.ActiveSnapDocumentContainer_Closing;
                }
            }

            // Snap image document container
            if (this.activeMEDFSnapDocument != null && this.activeMEDFSnapDocument.IsSet)
            {
                // The MEDF result container gets both a BeforeClosing and a Closing handler; each
                // raises the "IsMDEFDocumentChlosed" notification.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeMEDFSnapDocument.Document);
                if (container != null)
                {
                    container.Closing -= this.ActiveMEDFSnapDocumentContainer_Closing;
                    container.Closing += this.ActiveMEDFSnapDocumentContainer_Closing;

                    container.BeforeClosing -= this.ActiveMEDFSnapDocumentContainer_BeforeClosing;
                    container.BeforeClosing += this.ActiveMEDFSnapDocumentContainer_BeforeClosing;
                }
            }

            // Snap image document container
            if (this.activeMEDFZStackSnapDocument != null && this.activeMEDFZStackSnapDocument.IsSet && this.showMEDFZStackImageDocument != null)
            {
                // Z-stack handlers are keyed on the display document, because the acquisition
                // document is never shown.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.showMEDFZStackImageDocument);
                if (container != null)
                {
                    container.Closing -= this.ShowMEDFZStackSnapDocumentContainer_Closing;
                    container.Closing += this.ShowMEDFZStackSnapDocumentContainer_Closing;

                    container.BeforeClosing -= this.ShowMEDFZStackSnapDocumentContainer_BeforeClosing;
                    container.BeforeClosing += this.ShowMEDFZStackSnapDocumentContainer_BeforeClosing;
                }
            }
        }

        /// <summary>
        /// Removes the two area handlers, plus the continuous Closing handler and the MEDF
        /// BeforeClosing handler, from every container in every collection. Removing a handler that
        /// was never attached does nothing.
        /// </summary>
        private void UnregisterToDocumentsChangedEvents()
        {
            DocumentContainerArea.Instance.CollectionChanged -= this.OpenDocuments_CollectionChanged;
            DocumentContainerArea.Instance.CurrentDocumentContainerChanged -= this.DocumentDisplay_CurrentDocumentContainerChanged;

            // Covers all collections, not only the three current containers, so a document that
            // has moved to another tab is still reached.
            foreach (DocumentContainerCollection collection in DocumentContainerArea.Instance.Collections)
            {
                foreach (DocumentContainer container in collection.Items)
                {
                    container.Closing -= this.ActiveContinuousSnapDocumentContainer_Closing;
                    container.BeforeClosing -= this.ActiveMEDFSnapDocumentContainer_BeforeClosing;
                }
            }
        }

        /// <summary>
        /// Handlers are removed while the bookkeeping is updated, because the updates themselves
        /// can change the current container and raise these events again.
        /// </summary>
        private void OpenDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CheckThread();

            this.UnregisterToDocumentsChangedEvents();
            this.UpdateActiveDocuments();
            this.RegisterToDocumentsChangedEvents();
        }

        /// <summary>
        /// Same sequence as the collection handler, so switching tabs pauses or resumes live
        /// documents and can restart a stalled continuous loop.
        /// </summary>
        private void DocumentDisplay_CurrentDocumentContainerChanged(object sender, EventArgs e)
        {
            this.CheckThread();

            this.UnregisterToDocumentsChangedEvents();
            this.UpdateActiveDocuments();
            this.RegisterToDocumentsChangedEvents();
        }

        /// <summary>
        /// Continuous state is handled first, then live state. UpdateActiveLiveDocument reads
        /// openLiveDocuments before UpdateOpenLiveDocuments rebuilds it, so it sees the list from
        /// the previous pass. UpdateLiveStatus runs last, on the rebuilt list.
        /// </summary>
        private void UpdateActiveDocuments()
        {
            this.CheckThread();

            this.UpdateActiveContinuousAcquisitionDocument();
            this.UpdateOpenContinuousAcquisitionDocument();
            this.UpdateActiveLiveDocument();
            this.UpdateOpenLiveDocuments();
            this.UpdateLiveStatus();
        }

        #endregion

        #endregion

        #region Live acquisition

        #region Members

        /// <summary>
        /// One descriptor per live document found in any container. IsLiveInterrupted marks a
        /// document that the helper paused because it left the foreground, so it resumes when it
        /// becomes current again.
        /// </summary>
        private List<LiveDocumentDescriptor> openLiveDocuments = new List<LiveDocumentDescriptor>();

        #endregion

        #region Properties

        public LiveImageDocument ActiveLiveDocument
        {
            get
            {
                return this.activeLiveDocument;
            }
        }

        /// <summary>
        /// False whenever HasActiveCamera is false; UpdateLiveStatus maintains it.
        /// </summary>
        public bool IsLiveEnabled
        {
            get
            {
                return this.isLiveEnabled;
            }

            private set
            {
                if (this.isLiveEnabled != value)
                {
                    this.isLiveEnabled = value;
                    this.OnPropertyChanged("IsLiveEnabled");
                }
            }
        }

        /// <summary>
        /// StopLive is recorded only on a true-to-false transition while recording. StartLive
        /// records its own start, so the true transition is not recorded here.
        /// </summary>
        public bool IsLiveRunning
        {
            get
            {
                return this.isLiveRunning;
            }

            private set
            {
                if (this.isLiveRunning != value)
                {
                    if (Recorder.Instance.IsRecording && this.isLiveRunning && !value)
                    {
                        RecordedAction action = new RecordedAction(@"StopLive", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                        Recorder.Instance.TryRecordAction(action);
                    }

                    this.isLiveRunning = value;
                    this.OnPropertyChanged("IsLiveRunning");
                }
            }
        }

        /// <summary>
        /// True when at least one live document is tracked, whether paused or not.
        /// </summary>
        private bool HasLiveDocument
        {
            get { return this.openLiveDocuments.Count > 0; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Continuous acquisition and live view are exclusive, so live view begins by stopping the
        /// continuous loop.
        /// </summary>
        public void StartLive()
        {
            this.CheckThread();

            // If recording is done the recorder has to be set to ignornumber, so an other thread could not open ignorenumber actions
            bool isLocked = false;
            // The recorder's lock state is saved and forced on around the nested stop, and the
            // finally block restores it even if the stop throws.
            if (Recorder.Instance.IsRecording)
            {
                isLocked = Recorder.Instance.IsLocked;
                Recorder.Instance.IsLocked = true;
            }

            try
            {
                this.StopContinuousAcquisition();
            }
            finally
            {
                if (Recorder.Instance.IsRecording)
                {
                    Recorder.Instance.IsLocked = isLocked;
                }
            }

            // Only proceeds when a camera is active and no live document is running or
            // interrupted; otherwise the call only stops continuous acquisition.
            if (this.CanLiveExecute())
            {
                // Three cases: an active live document is unpaused; with no tracked live document,
                // a new running one is opened; otherwise the first tracked one is brought forward.
                if (this.activeLiveDocument != null)
                {
                    this.activeLiveDocument.Pause = false;
                }
                else if (this.HasLiveDocument == false)
                {
                    this.OpenNewLiveDocument(true);
                }
                else
                {
                    // Marking the document as interrupted and making its container current lets
                    // UpdateActiveLiveDocument, reached through the container-changed handler,
                    // unpause it.
                    LiveDocumentDescriptor document = this.openLiveDocuments[0];
                    DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(document.Document);
                    if (container != null)
                    {
                        document.IsLiveInterrupted = true;
                        DocumentContainerArea.Instance.CurrentDocumentContainer = container;
                    }
                }

                // StartLive is recorded only when one of the three cases above ran.
                if (Recorder.Instance.IsRecording)
                {
                    RecordedAction action = new RecordedAction(@"StartLive", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                    Recorder.Instance.TryRecordAction(action);
                }
            }
        }

        /// <summary>
        /// Pausing every live document and clearing its interrupted mark first means none of them
        /// resumes while the containers are closed.
        /// </summary>
        public void StopLive()
        {
            this.CheckThread();

            // Pause all live documents
            foreach (LiveDocumentDescriptor document in this.openLiveDocuments)
            {
                document.Document.Pause = true;
                document.IsLiveInterrupted = false;
            }

            // Remove all live documents
            this.CloseAllLiveDocuments();

            // The live documents are closed by now, so IsLiveRunning becomes false; IsLiveEnabled
            // follows HasActiveCamera.
            this.UpdateLiveStatus();
        }
        #endregion Methods

        #region Event handling

        /// <summary>
        /// This method is called every time a new camera is activated in the microscope. It registers to the events
        /// triggered by the camera.
        /// </summary>
        /// <param name="camera">Camera device</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public void SetActiveCamera(Camera camera)
        {
            // Status is recomputed before any switch, so the IsLiveRunning passed to
            // OpenNewLiveDocument below describes the state before the old live document is
            // closed.
            this.CheckThread();
            this.UpdateLiveStatus();

            // Without an active live document, a camera change only updates the status.
            if (this.activeLiveDocument != null)
            {
                LiveImageDocument liveDocument = this.activeLiveDocument;

                // if live document matches to new active camera, no further processing is needed
                if (liveDocument.OwnerCameraId != camera.ComponentId)
                {
                    // Try to switch actual active live document or create a new one
                    DocumentContainerCollection[] collections = new DocumentContainerCollection[] { DocumentContainerArea.Instance.DocumentContainerCollection1, DocumentContainerArea.Instance.DocumentContainerCollection2, DocumentContainerArea.Instance.DocumentContainerCollection3 };

                    // A live document already owned by the new camera is made current in its
                    // collection, and the method returns without opening anything.
                    foreach (DocumentContainerCollection collection in collections)
                    {
                        foreach (DocumentContainer container in collection.Items)
                        {
                            // Example: live view of camera A is active and camera B becomes
                            // active. If a container holds B's live document, it becomes current;
                            // otherwise A's document is closed and a document for B is opened,
                            // running only if live was running.
                            if (container.Document is LiveImageDocument && ((LiveImageDocument)container.Document).OwnerCameraId == camera.ComponentId)
                            {
                                collection.CurrentDocumentContainer = container;

                                return;
                            }
                        }
                    }

                    // No live image document was found, so we have to close all image documents and open a new live image document
                    this.UnregisterToDocumentsChangedEvents();
                    // Handlers stay removed across the close and open, and UpdateActiveDocuments
                    // then rebuilds the state once.
                    DocumentContainerArea.Instance.CloseItem(liveDocument);

                    this.OpenNewLiveDocument(this.IsLiveRunning);

                    this.UpdateActiveDocuments();
                    this.RegisterToDocumentsChangedEvents();
                }
            }
        }

        private void Microscope_ActiveCameraChanged(object sender, EventArgs e)
        {
            // Camera changes that leave CameraOnly null are ignored, and the current live
            // documents are kept.
            if (AcquisitionDeviceManager.Instance.CameraOnly != null)
            {
                this.SetActiveCamera(AcquisitionDeviceManager.Instance.CameraOnly);
            }
        }
        #endregion Event handling

        #region Private methods

        private void OpenNewLiveDocument(bool initiallyRunning)
        {
            // Without a microscope or an active camera the user is told so and nothing is opened.
            Camera camera = null;
            if (Microscope.Instance != null)
            {
                camera = AcquisitionDeviceManager.Instance.CameraOnly;
            }

            if (camera == null)
            {
                ExtendedMessageBox.Show("No active camera available");
                return;
            }

            // The live document belongs to the per-camera instance, so reopening live view for the
            // same camera shows the same document object again.
            LiveImageDocument document = CameraInstance.GetCameraInstance(camera.ComponentId).LiveImageDocument;

            // The live document takes a clone of the active scaling, when there is one.
            if (ScalingManager.Instance.ActiveScaling != null)
            {
                document.Metadata.Scaling = ScalingManager.Instance.ActiveScaling.Clone();
            }

            // The container's image type and updating flag are set before Add, so it enters the
            // area already marked as a live view.
            DocumentContainer container = new DocumentContainer(document);
            container.ContainedImageType = ImageDocumentType.Live;
            container.IsContainedImageUpdating = initiallyRunning;

            DocumentContainerArea.Instance.Add(container);

            // The pause state is set after the container is added; a document that is not running
            // starts paused.
            document.Pause = !initiallyRunning;

            // Tracked with IsLiveInterrupted false, so it is not resumed automatically when it
            // becomes current.
            LiveDocumentDescriptor descriptor = new LiveDocumentDescriptor();
            descriptor.Document = document;
            descriptor.IsLiveInterrupted = false;
            this.openLiveDocuments.Add(descriptor);

            // While a manual EDF mode is on, the area shows two collections and the second is made
            // current.
            if (this.isManualEDFRunning || this.isManualEDFZStackRunning)
            {
                DocumentContainerArea.Instance.DocumentContainerCollectionCount = 2;
                DocumentContainerArea.Instance.DocumentContainerCollection2.IsCurrentCollection = true;
            }
        }

        private void ActiveLiveDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CheckThread();
            // Frame rate is forwarded only while a live document is active;
            // UpdateActiveLiveDocument resets the display to "-" when none is.
            if (e.PropertyName == "FramesPerSecond")
            {
                if (this.activeLiveDocument != null)
                {
                    this.statusBarFrameRate.Value = this.activeLiveDocument.FramesPerSecond;
                }
            }
            else if (e.PropertyName == "Pause")
            {
                // The container's updating indicator mirrors the live document's pause state.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeLiveDocument);
                if (container != null)
                {
                    container.IsContainedImageUpdating = !this.activeLiveDocument.Pause;
                }

                // Stop the continuous acquisition as the live document has started
                if (this.activeLiveDocument != null)
                {
                    // Runs on every pause change, in either direction; StopContinuousAcquisition
                    // returns at once when no loop is running.
                    this.StopContinuousAcquisition();
                }

                // Any pause change can alter IsLiveRunning, so the status is recomputed.
                this.UpdateLiveStatus();
            }
        }

        private void CloseAllLiveDocuments()
        {
            // Handlers are removed for the whole close loop, so closing each container does not
            // trigger its own update.
            this.UnregisterToDocumentsChangedEvents();

            foreach (DocumentContainerCollection collection in DocumentContainerArea.Instance.Collections)
            {
                // The loop walks backwards because CloseItem removes entries, and the items not
                // yet visited keep their indices.
                for (int documentContainerIndex = collection.Items.Count - 1; documentContainerIndex >= 0; documentContainerIndex--)
                {
                    if (collection.Items[documentContainerIndex].Document != null && collection.Items[documentContainerIndex].Document is LiveImageDocument)
                    {
                        collection.CloseItem(collection.Items[documentContainerIndex], false);
                    }
                }
            }

            // The live documents have been closed, so the rebuild drops their descriptors and
            // clears activeLiveDocument.
            this.UpdateActiveDocuments();
            this.RegisterToDocumentsChangedEvents();
        }

        private void UpdateActiveLiveDocument()
        {
            // Check if the current document is still open
            DocumentContainer[] documents = new DocumentContainer[] { DocumentContainerArea.Instance.DocumentContainerCollection1.CurrentDocumentContainer, DocumentContainerArea.Instance.DocumentContainerCollection2.CurrentDocumentContainer, DocumentContainerArea.Instance.DocumentContainerCollection3.CurrentDocumentContainer };
            // Nothing changes while the active live document is still the current document in one
            // of the three collections.
            bool found = false;
            foreach (DocumentContainer container in documents)
            {
                // Check current document
                if (container != null && container.Document == this.activeLiveDocument)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // A live document that has left the foreground is detached. If it was running, it
                // is paused and marked interrupted so that coming back to it resumes it.
                if (this.activeLiveDocument != null)
                {
                    this.activeLiveDocument.PropertyChanged -= this.ActiveLiveDocument_PropertyChanged;

                    // If the camera is still running interrupt it if the camera is still controlled by this document
                    if (this.activeLiveDocument.Pause == false)
                    {
                        // Only a document that is tracked gets paused and marked; an untracked
                        // active document keeps running.
                        foreach (LiveDocumentDescriptor descriptor in this.openLiveDocuments)
                        {
                            if (descriptor.Document == this.activeLiveDocument)
                            {
                                this.activeLiveDocument.Pause = true;
                                descriptor.IsLiveInterrupted = true;
                            }
                        }
                    }
                }

                // The display shows "-" until another live document becomes active and reports a
                // rate.
                this.statusBarFrameRate.Value = "-";

                LiveImageDocument liveDocument = null;

                // Only the area's overall current container is checked here, not the current
                // container of each collection.
                DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;

                if (container != null)
                {
                    foreach (LiveDocumentDescriptor descriptor in this.openLiveDocuments)
                    {
                        if (descriptor.Document == container.Document)
                        {
                            liveDocument = descriptor.Document;
                            break;
                        }
                    }
                }

                // Stays null when the current container holds anything other than a tracked live
                // document.
                this.activeLiveDocument = liveDocument;

                if (this.activeLiveDocument != null)
                {
                    // The active imaging device follows the camera that owns the document. If this
                    // raises a device-change event, SetActiveCamera finds that the active live
                    // document already belongs to that camera and does nothing.
                    if (!ComponentId.IsNullOrEmpty(this.activeLiveDocument.OwnerCameraId) && Microscope.Instance != null)
                    {
                        AcquisitionDeviceManager.Instance.UpdateActiveImagingDevice(this.activeLiveDocument.OwnerCameraId);
                    }

                    // Start camera if it was interrupted
                    foreach (LiveDocumentDescriptor descriptor in this.openLiveDocuments)
                    {
                        // Example: the user moves from a running live tab to a snap tab, so that
                        // document is paused and marked interrupted. Moving back selects it again,
                        // unpauses it and clears the mark.
                        if (descriptor.Document == this.activeLiveDocument)
                        {
                            if (descriptor.IsLiveInterrupted)
                            {
                                this.activeLiveDocument.Pause = false;
                                descriptor.IsLiveInterrupted = false;
                            }
                        }
                    }

                    // Subscribed only while active, so pause and frame-rate changes of background
                    // live documents are ignored.
                    this.activeLiveDocument.PropertyChanged += this.ActiveLiveDocument_PropertyChanged;
                }
            }
        }

        private void UpdateOpenLiveDocuments()
        {
            // Descriptors of live documents that are no longer in any container drop out.
            List<LiveDocumentDescriptor> newDocuments = new List<LiveDocumentDescriptor>();
            foreach (DocumentContainer container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                if (container.Document != null && container.Document is LiveImageDocument)
                {
                    // Not in modality
                    LiveDocumentDescriptor descriptor = null;
                    // An existing descriptor is kept, so its interrupted mark survives the
                    // rebuild.
                    foreach (LiveDocumentDescriptor testDescriptor in this.openLiveDocuments)
                    {
                        if (testDescriptor.Document == container.Document)
                        {
                            descriptor = testDescriptor;
                            break;
                        }
                    }

                    // Update open documents list
                    if (descriptor == null)
                    {
                        // A live document seen for the first time inherits
                        // lastIsLiveInterruptedState, the mark of the last existing descriptor met
                        // during a rebuild.
                        LiveDocumentDescriptor newDescriptor = new LiveDocumentDescriptor
                        {
                            Document = container.Document as LiveImageDocument,
                            IsLiveInterrupted = this.lastIsLiveInterruptedState
                        };
                        newDocuments.Add(newDescriptor);
                    }
                    else
                    {
                        newDocuments.Add(descriptor);
                        this.lastIsLiveInterruptedState = descriptor.IsLiveInterrupted;
                    }
                }
            }

            // The list is replaced as a whole instead of being edited while the old one is still
            // in use.
            this.openLiveDocuments = newDocuments;
        }

        /// <summary>
        /// Live counts as running when any tracked document is unpaused or interrupted. Example: a
        /// live document paused because its tab went to the background still keeps IsLiveRunning
        /// true.
        /// </summary>
        private void UpdateLiveStatus()
        {
            if (!HasActiveCamera())
            {
                this.IsLiveEnabled = false;
                this.IsLiveRunning = false;
                return;
            }

            bool isLiveRunning = false;
            foreach (LiveDocumentDescriptor descriptor in this.openLiveDocuments)
            {
                if (descriptor.Document.Pause == false || descriptor.IsLiveInterrupted == true)
                {
                    isLiveRunning = true;
                }
            }

            this.IsLiveEnabled = true;
            this.IsLiveRunning = isLiveRunning;
        }

        private bool CanLiveExecute()
        {
            // StartLive acts only when live is possible and nothing is running or waiting to
            // resume.
            if (this.IsLiveEnabled && !this.IsLiveRunning)
            {
                return true;
            }

            return false;
        }

        #endregion Private methods
        #region Members

        private LiveImageDocument activeLiveDocument;

        private bool isLiveEnabled;

        private bool isLiveRunning;

        /// <summary>
        /// Carried from one rebuild to the next in UpdateOpenLiveDocuments; it seeds descriptors
        /// for live documents seen for the first time.
        /// </summary>
        private bool lastIsLiveInterruptedState = false;

        #endregion Members

        #endregion Live acquisition

        #region Continuous acquisition

        #region Members

        /// <summary>
        /// Documents created by continuous acquisition that are still open. The property returns
        /// the list itself, so callers see later changes.
        /// </summary>
        private List<ImageDocument> openContinuousAcquisitionDocuments = new List<ImageDocument>();

        /// <summary>
        /// The document the continuous loop writes into. StopContinuousAcquisition clears it when
        /// it cancels a function, so the next start prepares a document again.
        /// </summary>
        private SnapImageDocumentDescriptor activeContinuousSnapDocument = new SnapImageDocumentDescriptor();

        /// <summary>
        /// Set when a frame completes while the document is not visible, which stalls the loop
        /// until the document becomes current.
        /// </summary>
        private bool activeContinuousSnapDocumentNeedsRestart = false;

        /// <summary>
        /// The function currently acquiring into the continuous document, or null between frames
        /// and after a stop.
        /// </summary>
        private CameraFunction activeCameraContinuousAcquisitionFunction = null;

        /// <summary>
        /// Also the condition on which the completion handler restarts the loop.
        /// </summary>
        private bool isContinuousAcquisitionRunning;

        #endregion

        #region Properties

        public List<ImageDocument> OpenContinuousAcquisitionDocuments
        {
            get
            {
                return this.openContinuousAcquisitionDocuments;
            }
        }

        public ImageDocument ActiveContinuousDocument
        {
            get
            {
                return this.activeContinuousSnapDocument != null ? this.activeContinuousSnapDocument.Document : null;
            }
        }

        public bool IsContinuousAcquisitionRunning
        {
            get
            {
                return this.isContinuousAcquisitionRunning;
            }

            private set
            {
                if (this.isContinuousAcquisitionRunning != value)
                {
                    this.isContinuousAcquisitionRunning = value;
                    this.OnPropertyChanged("IsContinuousAcquisitionRunning");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The scaling is taken from activeCamera, not from ScalingManager, and the named
        /// notification lets views pick it up.
        /// </summary>
        public void UpdateScalingForContinuousSnapDocument()
        {
            if (this.activeContinuousSnapDocument.Document != null)
            {
                this.activeContinuousSnapDocument.Document.Metadata.Scaling = LiMiScalingManager.GetScalingForLiveFromCamera(this.activeCamera);
                this.ActiveContinuousDocument.RaisePropertyChanged("Scaling");
            }
        }

        /// <summary>
        /// The mirror of StartLive: live view is stopped first, with the recorder lock saved,
        /// forced on and then restored.
        /// </summary>
        public void StartContinuousAcquisition(bool addDocumentToDocumentContainer = true)
        {
            this.CheckThread();

            // If recording is done the recorder has to be set to ignorenumber, so an other thread could not open ignorenumber actions
            bool isLocked = false;
            if (Recorder.Instance.IsRecording)
            {
                isLocked = Recorder.Instance.IsLocked;
                Recorder.Instance.IsLocked = true;
            }

            try
            {
                this.StopLive();
            }
            finally
            {
                if (Recorder.Instance.IsRecording)
                {
                    Recorder.Instance.IsLocked = isLocked;
                }
            }

            // Needs an active camera, no loop already running and a resolvable camera.
            if (this.CanSnapExecute() && !this.IsContinuousAcquisitionRunning && this.InitializeActiveCamera())
            {
                // A new run starts with no stalled-loop mark left over from the previous one.
                this.activeContinuousSnapDocumentNeedsRestart = false;

                // PrepareSnapDocument returns false for a freshly created document; only such a
                // document is added to the area (when requested) and tracked as a continuous
                // document.
                if (!PrepareSnapDocument(ref this.activeContinuousSnapDocument, this.activeCamera, true))
                {
                    this.UnregisterToDocumentsChangedEvents();

                    // With addDocumentToDocumentContainer false, the new document is tracked but
                    // not shown, so the completion handler finds it not visible and stalls the
                    // loop.
                    if (addDocumentToDocumentContainer)
                    {
                        DocumentContainerArea.Instance.Add(this.activeContinuousSnapDocument.Document);
                    }

                    this.RegisterToDocumentsChangedEvents();

                    this.openContinuousAcquisitionDocuments.Add(this.activeContinuousSnapDocument.Document);
                }

                // The first function of the loop; each later one is created by the completion
                // handler.
                this.activeCameraContinuousAcquisitionFunction = this.activeCamera.CreateAcquisitionFunction(this.activeContinuousSnapDocument.Document);

                // The flag is set before ExecuteAsync, so the completion handler sees it and
                // restarts the loop.
                this.IsContinuousAcquisitionRunning = true;

                // Starts the camera's own frame-rate calculator, whose changes reach the status
                // bar through OnContinuousFramesPerSecondChanged.
                this.activeCamera.StartContinuousFrameCalculator();
                this.activeCameraContinuousAcquisitionFunction.ExecuteAsync();

                // The container is marked as a continuous view that is updating and active.
                DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeContinuousSnapDocument.Document);
                if (container != null)
                {
                    container.ContainedImageType = ImageDocumentType.HelperContinuous;
                    container.IsContainedImageUpdating = true;
                    container.ActiveState = DocumentContainer.DocumentActiveState.IsActive;
                    if (container.ViewInfos != null && container.ViewInfos.Count > 0)
                    {
                        ImageViewModel viewer = container.ViewInfos[0].Viewer as ImageViewModel;
                        if (viewer != null)
                        {
                            // The first view's overlay switches scaling changes to DryRun while
                            // continuous acquisition runs.
                            viewer.Overlay.ScalingChangeMode = ScalingChangeMode.DryRun;
                        }
                    }
                }

                if (Recorder.Instance.IsRecording)
                {
                    RecordedAction action = new RecordedAction(@"StartContinuous", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                    Recorder.Instance.TryRecordAction(action);
                }
            }
            else
            {
                // Reached when the conditions above are not met; the flag is cleared and the frame
                // calculator stopped.
                this.IsContinuousAcquisitionRunning = false;
                if (this.activeCamera != null)
                {
                    this.activeCamera.StopContinuousFrameCalculator();
                }
            }

            this.UpdateLiveStatus();
        }

        public void StopContinuousAcquisition()
        {
            this.CheckThread();
            // Calling stop when no loop is running does nothing and records nothing.
            if (!this.isContinuousAcquisitionRunning)
            {
                return;
            }

            // Cleared first, so a frame that completes after this point no longer restarts the
            // loop.
            this.IsContinuousAcquisitionRunning = false;
            this.activeCamera.StopContinuousFrameCalculator();

            // The delegate gets the last continuous frame before the descriptor may be cleared
            // below.
            this.CallModifyImageDocumentForLEDelegate(this.activeContinuousSnapDocument.Document);

            // The container goes back to a non-updating, idle state.
            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeContinuousSnapDocument.Document);
            if (container != null)
            {
                container.IsContainedImageUpdating = false;
                container.ActiveState = DocumentContainer.DocumentActiveState.IsIdle;
            }

            // When a frame is in flight, it is cancelled, the document is marked modified and
            // released from the descriptor, and it stays open as an ordinary image document.
            if (this.activeCamera != null && this.activeCameraContinuousAcquisitionFunction != null)
            {
                this.activeCameraContinuousAcquisitionFunction.Cancel();

                // Clearing the descriptor changes what RegisterToDocumentsChangedEvents hooks, so
                // the handlers are removed and re-added around it.
                this.UnregisterToDocumentsChangedEvents();
                this.activeContinuousSnapDocument.Document.IsDataModified = true;

                this.activeContinuousSnapDocument.Document = null;
                this.RegisterToDocumentsChangedEvents();
            }

            // StopContinuous is recorded only while recording and when a camera has been set.
            if (Recorder.Instance.IsRecording && this.activeCamera != null)
            {
                RecordedAction action = new RecordedAction(@"StopContinuous", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                Recorder.Instance.TryRecordAction(action);
            }
        }

        private void OnContinuousFramesPerSecondChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FramesPerSecond")
            {
                // The status bar shows the camera calculator's rate, which is independent of any
                // live document's rate.
                this.statusBarFrameRate.Value = this.activeCamera.ContinuousFramesPerSecondCalculator.FramesPerSecond;
            }
        }

        private void ActiveContinuousSnapDocumentContainer_Closing(object sender, EventArgs e)
        {
            (sender as DocumentContainer).Closing -= this.ActiveContinuousSnapDocumentContainer_Closing;

            // Closing the continuous document's window ends the loop, which also releases the
            // document from the descriptor.
            this.StopContinuousAcquisition();
        }

        private void UpdateActiveContinuousAcquisitionDocument()
        {
            // Only the area's overall current container is checked.
            DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
            if (container != null)
            {
                ImageDocument imageDocument = container.Document as ImageDocument;
                if (imageDocument != null)
                {
                    // Restart happens only when the stalled continuous document becomes current
                    // again while the loop is still flagged as running.
                    if (this.activeContinuousSnapDocument.Document == imageDocument && this.activeContinuousSnapDocumentNeedsRestart && this.isContinuousAcquisitionRunning == true)
                    {
                        if (this.InitializeActiveCamera())
                        {
                            this.activeContinuousSnapDocumentNeedsRestart = false;

                            // Mirrors the restart in the completion handler, including setting the
                            // container back to active.
                            this.activeCameraContinuousAcquisitionFunction = this.activeCamera.CreateAcquisitionFunction(this.activeContinuousSnapDocument.Document);
                            container.ActiveState = DocumentContainer.DocumentActiveState.IsActive;
                            this.activeCameraContinuousAcquisitionFunction.ExecuteAsync();
                        }
                    }
                }
            }
        }

        private void UpdateOpenContinuousAcquisitionDocument()
        {
            // Create list containing all open documents
            List<ImageDocument> oldOpenDocuments = new List<ImageDocument>();
            // The old list is copied so it can be cleared and refilled from the containers that
            // still exist.
            foreach (ImageDocument document in this.openContinuousAcquisitionDocuments)
            {
                oldOpenDocuments.Add(document);
            }

            // Refresh list
            this.openContinuousAcquisitionDocuments.Clear();

            // Only documents still held by some container are kept, in container order, so closed
            // continuous documents drop out.
            foreach (var container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                foreach (ImageDocument document in oldOpenDocuments)
                {
                    if (document == container.Document)
                    {
                        this.openContinuousAcquisitionDocuments.Add(document);
                    }
                }
            }
        }

        #endregion

        #endregion Continuous acquisition

        #region LE or non LE

        #region Members

        /// <summary>
        /// Optional post-processing for every finished or stopped acquisition;
        /// CallModifyImageDocumentForLEDelegate decides whether it runs.
        /// </summary>
        private Action<ImageDocument> modifyImageDocumentForLEDelegate = null;

        #endregion
        #region Properties

        /// <summary>
        /// Setting null turns the post-processing off.
        /// </summary>
        public Action<ImageDocument> ModifyImageDocumentForLEDelegate
        {
            get
            {
                return this.modifyImageDocumentForLEDelegate;
            }

            set
            {
                this.modifyImageDocumentForLEDelegate = value;
            }
        }

        #endregion Properties

        #endregion LE or non LE

        #region Snap acquisition

        #region Members

        /// <summary>
        /// The document the current snap writes into, either new or an overwritten current
        /// document.
        /// </summary>
        private SnapImageDocumentDescriptor activeSnapDocument = new SnapImageDocumentDescriptor();

        private bool isSnapRunning;

        /// <summary>
        /// The last snap function created; StopSnap and the container Closing handler cancel
        /// through it.
        /// </summary>
        private CameraFunction activeCameraSnapFunction = null;

        #endregion

        #region Properties

        public bool IsSnapRunning
        {
            get
            {
                return this.isSnapRunning;
            }

            private set
            {
                if (this.isSnapRunning != value)
                {
                    this.isSnapRunning = value;
                    this.OnPropertyChanged("IsSnapRunning");
                }
            }
        }

        #endregion

        #region Methods

        public void StartSnap()
        {
            this.CheckThread();

            // A second snap is refused while one is still running.
            if (!CanSnapExecute() || this.IsSnapRunning)
            {
                return;
            }

            if (!this.InitializeActiveCamera())
            {
                return;
            }

            var options = Options.Instance;
            // A new window is opened by default. Auto-save together with "don't open window"
            // suppresses it, and so does reusing the current document.
            bool openNewDocumentAfterSnap = true;
            bool isAutomaticSaving = options.GetValue("IsAutomaticSavingAfterSnap", false);
            if (isAutomaticSaving)
            {
                openNewDocumentAfterSnap = !options.GetValue("IsDontOpenDocumentWindowAfterAutoSave", false);
            }

            // Ensure to use the correct image document
            if (PrepareSnapDocument(ref this.activeSnapDocument, this.activeCamera, false))
            {
                // A reused document is already in a container, so it is not added again.
                openNewDocumentAfterSnap = false;
            }

            // Example: with auto-save and "don't open window" both on, a new document is prepared
            // but never shown; the camera still fills it and the completion handler saves it.
            if (openNewDocumentAfterSnap)
            {
                bool addToImmediateGroup = false;
                // While live view runs in the current collection, the snap is added with the group
                // flag, and the previously current container is made current again afterwards.
                if (ActiveLiveDocument != null && !ActiveLiveDocument.Pause && DocumentContainerArea.Instance.CollectionFromDocument(this.activeLiveDocument) == DocumentContainerArea.Instance.CurrentDocumentContainerCollection)
                {
                    addToImmediateGroup = true;
                }

                DocumentContainer oldCurrentDocumentContainer = DocumentContainerArea.Instance.CurrentDocumentContainer;

                this.UnregisterToDocumentsChangedEvents();
                DocumentContainerArea.Instance.Add(this.activeSnapDocument.Document, addToImmediateGroup);
                this.RegisterToDocumentsChangedEvents();

                if (oldCurrentDocumentContainer != null)
                {
                    if (addToImmediateGroup)
                    {
                        DocumentContainerArea.Instance.CurrentDocumentContainer = oldCurrentDocumentContainer;
                    }
                }
            }
            else
            {
                // When the document being overwritten is the continuous document, the loop is
                // stopped so it does not restart on the document the snap now writes to.
                if (this.activeSnapDocument.Document == this.activeContinuousSnapDocument.Document)
                {
                    this.StopContinuousAcquisition();
                }
            }

            this.activeCameraSnapFunction = this.activeCamera.CreateAcquisitionFunction(this.activeSnapDocument.Document);

            // Marked as modified before acquisition starts, so the new content counts as unsaved.
            this.activeSnapDocument.Document.IsDataModified = true;

            bool wasActiveLiveDocumentClosed = false;
            bool recorderWasLocked = false;

            // The recorder lock is forced on while live documents are closed and the snap starts,
            // then restored in the finally block.
            if (Recorder.Instance.IsRecording)
            {
                recorderWasLocked = Recorder.Instance.IsLocked;
                Recorder.Instance.IsLocked = true;
            }

            try
            {
                // With the option's default of true, every live document is closed and the snap
                // document's container becomes current.
                if (this.ActiveLiveDocument != null && options.GetValue("CloseLiveAfterSnap", true))
                {
                    wasActiveLiveDocumentClosed = true;
                    this.CloseAllLiveDocuments();

                    Zenlelio.Micro.Application.DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(this.activeSnapDocument.Document);

                    if (container != null)
                    {
                        DocumentContainerArea.Instance.CurrentDocumentContainer = container;
                    }
                }

                // Set just before ExecuteAsync, so the completion handler treats the next
                // completion as this snap.
                this.IsSnapRunning = true;

                this.activeCameraSnapFunction.ExecuteAsync();
            }
            finally
            {
                // StartSnap is recorded in the finally block, so it is recorded even if starting
                // threw. It carries the snap document and whether live view was closed, and the
                // lock is restored before recording.
                if (Recorder.Instance.IsRecording)
                {
                    RecordedAction action = new RecordedAction(@"StartSnap", RecordedActionType.DeviceAction, AcquisitionDeviceManager.Instance.ActiveImagingDevice);
                    action.Parameters.Add(new Pair<string, object>("SnapDocument", this.activeSnapDocument.Document));
                    action.Parameters.Add(new Pair<string, object>("CloseLiveAfterSnap", wasActiveLiveDocumentClosed));

                    Recorder.Instance.IsLocked = recorderWasLocked;
                    Recorder.Instance.TryRecordAction(action);
                }
            }
        }

        public void StopSnap()
        {
            this.CheckThread();
            // Does nothing unless a camera and a snap function exist.
            if (this.activeCamera != null && this.activeCameraSnapFunction != null)
            {
                this.activeCameraSnapFunction.Cancel();
                this.IsSnapRunning = false;
                // With the flag cleared, the snap block of the completion handler is skipped for
                // the cancelled function.
                this.activeSnapDocument.Reset();
            }
        }

        /// <summary>
        /// Returns true when the current document was reused and false when a new one was created.
        /// In either case the document ends up with a single zero-filled sub-block sized to the
        /// camera, with one channel.
        /// </summary>
        private static bool PrepareSnapDocument(ref SnapImageDocumentDescriptor snapDocumentDescriptor, Camera camera, bool forContinuous)
        {
            PixelType pixType = camera.ImagePixelType;
            int width = (int)camera.ImageRectangle.Width;
            int height = (int)camera.ImageRectangle.Height;
            int validBits = camera.ValidBits;

            var options = Options.Instance;
            // The option is stored as an int, default 0, and cast to the enum.
            UserDefinedOptionsAfterSnapModes userDefinedOptionsAfterSnap = (UserDefinedOptionsAfterSnapModes)options.GetValue("UserDefinedOptionsAfterSnap", 0);

            bool canOverwrite = false;
            DocumentContainer currentDocumentContainer = DocumentContainerArea.Instance.CurrentDocumentContainer;
            // Only a plain image document in the current container can be overwritten; live
            // documents and non-image documents always lead to a new document.
            if (currentDocumentContainer != null && currentDocumentContainer.Document is ImageDocument && !(currentDocumentContainer.Document is LiveImageDocument))
            {
                // AutomaticMode overwrites only when the current document reports IsModified;
                // AlwaysOverwrite overwrites regardless; any other mode creates a new document.
                if (userDefinedOptionsAfterSnap == UserDefinedOptionsAfterSnapModes.AutomaticMode)
                {
                    if ((currentDocumentContainer.Document as ImageDocument).IsModified)
                    {
                        canOverwrite = true;
                    }
                }
                else if (userDefinedOptionsAfterSnap == UserDefinedOptionsAfterSnapModes.AlwaysOverwrite)
                {
                    canOverwrite = true;
                }
            }

            ImageDocument snapImageDocument = null;
            bool oldSnapImageDocument = false;
            if (canOverwrite)
            {
                // The reused document keeps its name and display settings; SetExistingDocument
                // marks those settings as already initialized.
                snapDocumentDescriptor.SetExistingDocument(currentDocumentContainer.Document as ImageDocument);
                snapImageDocument = snapDocumentDescriptor.Document;
                oldSnapImageDocument = true;
            }
            else
            {
                snapImageDocument = new ImageDocument();
                InitializeSnapDocument(ref snapDocumentDescriptor, snapImageDocument, camera, forContinuous);
                oldSnapImageDocument = false;
            }

            ImageSubBlock subBlock = new ImageSubBlock(ImageSubBlock.UniqueName);
            // Each side is at least 1, so a camera reporting a 0 by 0 image rectangle gives a 1 by
            // 1 block.
            subBlock.Initialize(pixType, Math.Max(width, 1), Math.Max(height, 1), true);
            subBlock.Fill(0f);
            subBlock.Bounds.StartC = 0;
            subBlock.Bounds.SizeC = 1;

            // All previous sub-blocks are discarded, so an overwritten document loses its earlier
            // content and dimensions.
            snapImageDocument.SubBlocks.Clear();
            snapImageDocument.SubBlocks.Add(subBlock);

            // Pixel type and valid bit count come from the camera, so the metadata describes what
            // the camera delivers.
            InformationImageMetadata meta = snapImageDocument.Metadata.Information.Image;
            meta.PixelType = pixType;
            meta.ComponentBitCount = validBits;

            // Display settings are cut down to one channel to match the single sub-block.
            snapImageDocument.Metadata.DisplaySetting.Channels.SetSize(1);

            // For pixel types that are not integer, channel 0 is replaced with a new default
            // ChannelSetting.
            if (!PixelHelper.GetIsInteger(pixType))
            {
                snapImageDocument.Metadata.DisplaySetting.Channels[0] = new ChannelSetting();
            }

            // The channel's low and high limits are adjusted to the camera's valid bits and pixel
            // type, in range indicator colour mode.
            var channel = snapImageDocument.Metadata.DisplaySetting.Channels[0];
            channel.ColorMode = ChannelColorModes.RangeIndicator;
            channel.AdjustLowAndHigh(validBits, pixType);

            // The dimension channel list is rebuilt with one entry keyed by the display channel's
            // Id, which keeps the two in step.
            meta.Dimensions.Channels.Clear();
            meta.Dimensions.Channels.OpenAndInitialize(channel.Id, validBits, pixType);

            // Marked modified and bounds recalculated before change listeners are notified.
            snapImageDocument.SetModified();
            snapImageDocument.RecalculateBounds();
            snapImageDocument.RaiseDataChanged();

            return oldSnapImageDocument;
        }

        /// <summary>
        /// Gives a new snap document its name, scaling, display settings and overlay graphics; it
        /// does not allocate pixel data.
        /// </summary>
        private static void InitializeSnapDocument(ref SnapImageDocumentDescriptor descriptor, ImageDocument snap, Camera camera, bool forContinuous)
        {
            descriptor.Document = snap;
            descriptor.IsDisplaySettingsInitialized = false;

            // The folder passed to the name generator depends on whether the standard image folder
            // option is set.
            string savingPath = null;
            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", false))
            {
                savingPath = Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                savingPath = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            // A new indexed name under the "Continuous" or "Snap" key is generated; only the
            // file-name part is kept as the document name.
            string documentNameWithPath = ApplicationInfo.Instance.IndexedNames[forContinuous ? "Continuous" : "Snap"].CreateNewFileName(null, string.Empty, savingPath, null);
            string documentName = Path.GetFileName(documentNameWithPath);

            snap.Name = documentName;

            if (ScalingManager.Instance.ActiveScaling != null)
            {
                snap.Metadata.Scaling = ScalingManager.Instance.ActiveScaling.Clone();
            }

            // Use LiveImagePixelType for snap image for use with Hex-Cameras
            LiveImageDocument liveImageDocument = camera.LiveImageDocument;
            // When the camera has a live document, its display settings are cloned into the snap
            // document and the descriptor records that they are initialized.
            if (liveImageDocument != null)
            {
                snap.Metadata.DisplaySetting = liveImageDocument.Metadata.DisplaySetting.Clone();
                descriptor.IsDisplaySettingsInitialized = true;

                // Re-Model snap graphic for use with Hex-Cameras
                GraphicLayerCollection newGraphicLayer = new GraphicLayerCollection();
                // The Sample layer is taken from the live document's own layers and marked
                // ElementsNoAction there as well, so this changes the live document too.
                GraphicLayer layer = liveImageDocument.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Sample);
                GraphicLayer snapLayer = newGraphicLayer.EnsureLayer(GraphicLayerUsage.Acquisition);
                snapLayer.Name = GraphicLayerUsage.Acquisition.ToString();

                // The copy in the snap document is placed on an Acquisition layer that can neither
                // be selected nor edited.
                layer.LayerFlags |= GraphicLayerFlags.ElementsNoAction;
                snapLayer.LayerFlags |= GraphicLayerFlags.ElementsNoSelect | GraphicLayerFlags.ElementsNoAction;

                // Each element is cloned and protected, so editing the snap's graphics does not
                // change the live document's.
                foreach (GraphicElement element in layer.Elements)
                {
                    GraphicElement snapElement = element.Clone();
                    snapElement.IsProtected = true;
                    snapLayer.Elements.Add(snapElement);
                }

                // The snap document's layers are replaced with a collection holding only the
                // Acquisition layer.
                snap.Metadata.Layers = newGraphicLayer;
            }
        }

        private static void AutoSaveSnapImage(ImageDocument snap)
        {
            var options = Options.Instance;

            // The file extension comes from the options and defaults to "zvi".
            string fileExtension = options.GetValue("AutoSaveFileType", "zvi");

            string path = ApplicationOptions.GetAutoSavePath();

            string fileName = Path.GetFileNameWithoutExtension(snap.Name);

            // Example: a snap named "Image 3.abc" with the default extension is saved as "Image
            // 3.zvi" in the auto-save folder.
            string fileNameWithExtension = Path.Combine(path, fileName + "." + fileExtension);

            int compression = options.GetValue("CompressionForAutoSave", 0);

            bool to8BitOnSave = options.GetValue("IsConvertingTo8BitOnAutoSave", false);

            bool overlayOnSave = options.GetValue("IsBurningInAnnotationsOnAutoSave", true);

            bool transformOnSave = options.GetValue("IsApplyDisplayMappingsOnAutoSave", true);

            // Saved under the combined path; the document's extension is replaced by the
            // configured one.
            snap.SaveAs(fileNameWithExtension);
        }

        private bool CanSnapExecute()
        {
            return HasActiveCamera();
        }

        private void ActiveSnapDocumentContainer_Closing(object sender, EventArgs e)
        {
            this.CheckThread();

            // The field is cleared only when the running snap is cancelled here, so StopSnap can
            // still cancel it otherwise.
            CameraFunction snapFunction = this.activeCameraSnapFunction;

            if (this.IsSnapRunning && snapFunction != null)
            {
                if (this.activeSnapDocument.IsSet)
                {
                    // A cancel happens only when the closing container holds the snap document and
                    // a snap is still running.
                    if (sender == DocumentContainerArea.Instance.ContainerFromDocument(this.activeSnapDocument.Document))
                    {
                        snapFunction.Cancel();
                        this.activeCameraSnapFunction = null;

                        (sender as DocumentContainer).Closing -= this.ActiveSnapDocumentContainer_Closing;

                        // The snap document is released, so the next snap prepares a document
                        // again.
                        this.activeSnapDocument.Reset();
                    }
                }
            }
        }
        #endregion

        #region Wrapper

        private void CallModifyImageDocumentForLEDelegate(ImageDocument imageDocument)
        {
            if (modifyImageDocumentForLEDelegate != null)
            {
                // The delegate runs only when it is set and IsEnabledCamerasOnly is exactly true.
                if (ZENLicensor.Instance.IsEnabledCamerasOnly == true)
                {
                    modifyImageDocumentForLEDelegate(imageDocument);
                }
            }
        }

        #endregion

        #endregion Snap acquisition

        #region Manual Extended Depth of Field

        #region Members

        /// <summary>
        /// Document holding the fused MEDF result. The camera writes each new frame into it, and
        /// the completion handler replaces that frame with the fused result.
        /// </summary>
        private SnapImageDocumentDescriptor activeMEDFSnapDocument = new SnapImageDocumentDescriptor();

        /// <summary>
        /// Acquisition document for Z-stack mode; it is never added to the area, and each frame is
        /// copied out into showMEDFZStackImageDocument.
        /// </summary>
        private SnapImageDocumentDescriptor activeMEDFZStackSnapDocument = new SnapImageDocumentDescriptor();

        private CameraFunction activeCameraMEDFSnapFunction = null;

        /// <summary>
        /// Copy of the fused result taken before each MEDF snap. It is used to fuse with the new
        /// frame, or to restore the result when the snap is stopped.
        /// </summary>
        private ImageDocument tempMEDFImageDocument = null;

        /// <summary>
        /// Token returned by BeginUpdate on whichever MEDF document was created last; StopMEDFSnap
        /// and StopMEDFZStackSnap dispose it.
        /// </summary>
        private System.IDisposable manualEDFdocLock = null;

        private bool isMEDFSnapRunning;

        /// <summary>
        /// Set and cleared through the internal Set methods; OpenNewLiveDocument reads it to choose
        /// the two-collection layout.
        /// </summary>
        private bool isManualEDFRunning = false;

        private bool isManualEDFZStackRunning = false;

        private bool isMEDFZStackSnapRunning;

        /// <summary>
        /// Display document that collects one sub-block per Z-stack frame; the first completion of
        /// a run creates it.
        /// </summary>
        private ImageDocument showMEDFZStackImageDocument = null;

        private bool isShowMEDFZStackImageDocumentInitialized = false;

        /// <summary>
        /// Z index given to the next slice; SetManualEDFZStackRunning resets it to 0.
        /// </summary>
        private int zStackZindex = 0;
        #endregion

        #region Properties

        public bool IsMEDFSnapRunning
        {
            get
            {
                return this.isMEDFSnapRunning;
            }

            private set
            {
                if (this.isMEDFSnapRunning != value)
                {
                    this.isMEDFSnapRunning = value;
                    this.OnPropertyChanged("IsMEDFSnapRunning");
                }
            }
        }

        public bool IsMEDFZStackSnapRunning
        {
            get
            {
                return this.isMEDFZStackSnapRunning;
            }

            private set
            {
                if (this.isMEDFZStackSnapRunning != value)
                {
                    this.isMEDFZStackSnapRunning = value;
                    this.OnPropertyChanged("IsMEDFZStackSnapRunning");
                }
            }
        }

        #endregion

        #region Methods

        public void StartManualEDFSnap()
        {
            this.CheckThread();

            // One MEDF snap at a time; a new one is refused until the completion handler clears
            // the flag.
            if (!CanSnapExecute() || this.IsMEDFSnapRunning)
            {
                return;
            }

            if (!this.InitializeActiveCamera())
            {
                return;
            }

            bool initialSnap = false;
            // The first snap of a run creates the result document, starts an update on it and
            // later adds it to the area.
            if (this.activeMEDFSnapDocument.Document == null)
            {
                ImageDocument imageDocument = new ImageDocument();
                InitializeMEDFSnapDocument(ref this.activeMEDFSnapDocument, imageDocument, this.activeCamera, "MEDFSnap");
                this.manualEDFdocLock = this.activeMEDFSnapDocument.Document.BeginUpdate(this, this.ToString(), string.Empty);
                initialSnap = true;
            }

            // The current result must be copied before PrepareMEDFSnapDocument blanks the
            // document; otherwise the previous result would be lost before fusion.
            this.tempMEDFImageDocument = new ImageDocument();
            CopyImage copy = new CopyImage();
            copy.Input = this.activeMEDFSnapDocument.Document;
            copy.Output = this.tempMEDFImageDocument;
            copy.Execute();

            // Set before the camera starts, so the completion handler runs the fusion block.
            this.IsMEDFSnapRunning = true;

            // The result document now has one zero-filled sub-block for the camera to fill with
            // the new frame.
            PrepareMEDFSnapDocument(ref this.activeMEDFSnapDocument, this.activeCamera);

            // Only the first snap adds the document to the area; later snaps update it in place.
            if (initialSnap)
            {
                this.UnregisterToDocumentsChangedEvents();
                DocumentContainerArea.Instance.Add(this.activeMEDFSnapDocument.Document, false);
                this.RegisterToDocumentsChangedEvents();
            }

            this.activeCameraMEDFSnapFunction = this.activeCamera.CreateAcquisitionFunction(this.activeMEDFSnapDocument.Document);

            // Example for the second snap: the temp copy holds frame 1, the camera writes frame 2
            // here, and the completion handler fuses the two into this document.
            this.activeMEDFSnapDocument.Document.IsDataModified = true;
            this.activeCameraMEDFSnapFunction.ExecuteAsync();
        }

        public void StartManualEDFZStackSnap()
        {
            this.CheckThread();

            if (!CanSnapExecute() || this.IsMEDFZStackSnapRunning)
            {
                return;
            }

            if (!this.InitializeActiveCamera())
            {
                return;
            }

            // Created once per run, like the MEDF result document, but never shown directly.
            if (this.activeMEDFZStackSnapDocument.Document == null)
            {
                ImageDocument imageDocument = new ImageDocument();
                InitializeMEDFSnapDocument(ref this.activeMEDFZStackSnapDocument, imageDocument, this.activeCamera, "MEDFZStack");

                this.manualEDFdocLock = this.activeMEDFZStackSnapDocument.Document.BeginUpdate(this, this.ToString(), string.Empty);
            }

            // Set before the camera starts, so the completion handler runs the Z-stack block.
            this.IsMEDFZStackSnapRunning = true;

            // Each Z-stack snap blanks the acquisition document to one sub-block; earlier slices
            // exist only in the display document.
            PrepareMEDFSnapDocument(ref this.activeMEDFZStackSnapDocument, this.activeCamera);

            this.activeCameraMEDFSnapFunction = this.activeCamera.CreateAcquisitionFunction(this.activeMEDFZStackSnapDocument.Document);

            this.activeMEDFZStackSnapDocument.Document.IsDataModified = true;
            this.activeCameraMEDFSnapFunction.ExecuteAsync();
        }

        public void StopMEDFSnap()
        {
            this.CheckThread();

            // Cancels whatever MEDF or Z-stack function was started last.
            if (this.activeCamera != null && this.activeCameraMEDFSnapFunction != null)
            {
                this.activeCameraMEDFSnapFunction.Cancel();
            }

            // A snap that was in flight has left a blank or partial frame in the result, so the
            // result from before that snap is copied back.
            if (this.IsMEDFSnapRunning)
            {
                this.RestoreManualEDFDocument();

                this.IsMEDFSnapRunning = false;
            }

            // The update token is disposed when the result document still exists.
            if (this.activeMEDFSnapDocument.Document != null)
            {
                if (this.manualEDFdocLock != null)
                {
                    this.manualEDFdocLock.Dispose();
                }
            }

            // Released, so the next StartManualEDFSnap begins a new run with a new document.
            this.activeMEDFSnapDocument.Reset();

            this.SetManualEDFNotRunning();
        }

        public void StopMEDFZStackSnap()
        {
            this.CheckThread();

            if (this.activeCamera != null && this.activeCameraMEDFSnapFunction != null)
            {
                this.activeCameraMEDFSnapFunction.Cancel();
            }

            if (this.IsMEDFZStackSnapRunning)
            {
                this.IsMEDFZStackSnapRunning = false;
            }

            // Uses the same token field as the MEDF mode.
            if (this.activeMEDFZStackSnapDocument.Document != null)
            {
                if (this.manualEDFdocLock != null)
                {
                    this.manualEDFdocLock.Dispose();
                }
            }

            // Released, so the next Z-stack snap creates a new acquisition document.
            this.activeMEDFZStackSnapDocument.Reset();

            // The display document stays open in the area if shown; only this reference is
            // dropped.
            if (this.showMEDFZStackImageDocument != null)
            {
                this.showMEDFZStackImageDocument = null;
            }

            // With the initialized flag cleared, the next run's first frame creates a new display
            // document.
            this.SetManualEDFZStackNotRunning();
            this.isShowMEDFZStackImageDocumentInitialized = false;
        }

        public void ManualEDFZStackExtendedFocus()
        {
            if (DocumentContainerArea.Instance.CurrentDocumentContainer != null)
            {
                if (DocumentContainerArea.Instance.CurrentDocumentContainer.Document != null)
                {
                    ImageDocument inDocument = DocumentContainerArea.Instance.CurrentDocumentContainer.Document as ImageDocument;

                    if (inDocument != null)
                    {
                        // A document with a single sub-block is left alone; fusion needs at least
                        // two Z slices.
                        if (inDocument.SubBlocks.Count <= 1)
                        {
                            // no need to run extended focus on one z slice
                            return;
                        }

                        ImageDocument outDocument = new ImageDocument();

                        // Fusion runs over the current document and writes into a new output
                        // document.
                        GeneralizedFunction gf = this.GetExtendedFocus(inDocument, outDocument);

                        // Started asynchronously; the output document is prepared and added to the
                        // area right away while the function writes into it.
                        gf.ExecuteAsync();

                        outDocument.SetModified();
                        outDocument.RecalculateBounds();
                        outDocument.RaiseDataChanged();

                        // Handlers are removed around the Add so the new container does not
                        // trigger a live or continuous update.
                        this.UnregisterToDocumentsChangedEvents();

                        DocumentContainerArea.Instance.Add(outDocument, false);

                        this.RegisterToDocumentsChangedEvents();
                    }
                }
            }
        }

        internal void SetManualEDFRunning()
        {
            this.isManualEDFRunning = true;
        }

        /// <summary>
        /// Resetting the index makes the first slice of a new run start at Z 0.
        /// </summary>
        internal void SetManualEDFZStackRunning()
        {
            this.isManualEDFZStackRunning = true;

            this.zStackZindex = 0;
        }

        internal void SetManualEDFNotRunning()
        {
            this.isManualEDFRunning = false;
        }

        internal void SetManualEDFZStackNotRunning()
        {
            this.isManualEDFZStackRunning = false;
        }

        /// <summary>
        /// Same blanking as PrepareSnapDocument but always on the descriptor's existing document,
        /// with no overwrite decision and no ChannelSetting replacement. The descriptor's Document
        /// must be set, which both callers ensure first.
        /// </summary>
        private static void PrepareMEDFSnapDocument(ref SnapImageDocumentDescriptor descriptor, Camera camera)
        {
            PixelType pixType = camera.ImagePixelType;
            int width = (int)camera.ImageRectangle.Width;
            int height = (int)camera.ImageRectangle.Height;
            int validBits = camera.ValidBits;

            ImageDocument snapImageDocument = null;

            snapImageDocument = descriptor.Document;

            ImageSubBlock subBlock = new ImageSubBlock(ImageSubBlock.UniqueName);
            // Each side is at least 1, as in PrepareSnapDocument.
            subBlock.Initialize(pixType, Math.Max(width, 1), Math.Max(height, 1));
            subBlock.Fill(0f);
            subBlock.Bounds.StartC = 0;
            subBlock.Bounds.SizeC = 1;

            snapImageDocument.SubBlocks.Clear();
            snapImageDocument.SubBlocks.Add(subBlock);

            InformationImageMetadata meta = snapImageDocument.Metadata.Information.Image;
            meta.PixelType = pixType;
            meta.ComponentBitCount = validBits;

            // Trimmed to one display channel to match the single sub-block.
            snapImageDocument.Metadata.DisplaySetting.Channels.SetSize(1);

            ChannelSetting channel = snapImageDocument.Metadata.DisplaySetting.Channels[0];
            channel.ColorMode = ChannelColorModes.RangeIndicator;
            channel.AdjustLowAndHigh(validBits, pixType);

            meta.Dimensions.Channels.Clear();
            meta.Dimensions.Channels.OpenAndInitialize(channel.Id, validBits, pixType);

            snapImageDocument.SetModified();
            snapImageDocument.RecalculateBounds();
            snapImageDocument.RaiseDataChanged();
        }

        /// <summary>
        /// Same naming, scaling, display-setting and graphics setup as InitializeSnapDocument, but
        /// with the indexed-name key given by the caller ("MEDFSnap" or "MEDFZStack"); the document
        /// is also marked modified.
        /// </summary>
        private static void InitializeMEDFSnapDocument(ref SnapImageDocumentDescriptor descriptor, ImageDocument snap, Camera camera, string fileName)
        {
            descriptor.Document = snap;
            descriptor.IsDisplaySettingsInitialized = false;

            string savingPath = null;
            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", false))
            {
                savingPath = Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                savingPath = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            // The key selects which indexed-name sequence the new file name is drawn from.
            string documentNameWithPath = ApplicationInfo.Instance.IndexedNames[fileName].CreateNewFileName(null, string.Empty, savingPath, null);
            string documentName = Path.GetFileName(documentNameWithPath);

            snap.Name = documentName;

            if (ScalingManager.Instance.ActiveScaling != null)
            {
                snap.Metadata.Scaling = ScalingManager.Instance.ActiveScaling.Clone();
            }

            // Use LiveImagePixelType for snap image for use with Hex-Cameras
            LiveImageDocument liveImageDocument = camera.LiveImageDocument;
            if (liveImageDocument != null)
            {
                snap.Metadata.DisplaySetting = liveImageDocument.Metadata.DisplaySetting.Clone();
                descriptor.IsDisplaySettingsInitialized = true;

                // Re-Model snap graphic for use with Hex-Cameras
                GraphicLayerCollection newGraphicLayer = new GraphicLayerCollection();
                GraphicLayer layer = liveImageDocument.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Sample);
                GraphicLayer snapLayer = newGraphicLayer.EnsureLayer(GraphicLayerUsage.Acquisition);
                snapLayer.Name = GraphicLayerUsage.Acquisition.ToString();

                layer.LayerFlags |= GraphicLayerFlags.ElementsNoAction;
                snapLayer.LayerFlags |= GraphicLayerFlags.ElementsNoSelect | GraphicLayerFlags.ElementsNoAction;

                foreach (GraphicElement element in layer.Elements)
                {
                    GraphicElement snapElement = element.Clone();
                    snapElement.IsProtected = true;
                    snapLayer.Elements.Add(snapElement);
                }

                snap.Metadata.Layers = newGraphicLayer;
            }

            // Marked modified so the new document counts as unsaved before it holds data.
            snap.SetModified();
        }

        /// <summary>
        /// Gives the Z-stack display document an indexed name; all other setup happens through the
        /// CopyImage in the completion handler.
        /// </summary>
        private static void InitializeMEDFZStackSnapShowDocument(ref CyriTix.ImageDocument document, string fileName)
        {
            string savingPath = null;
            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", false))
            {
                savingPath = Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                savingPath = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            // Uses the same saving-path choice as the other name generators.
            string documentNameWithPath = ApplicationInfo.Instance.IndexedNames[fileName].CreateNewFileName(null, string.Empty, savingPath, null);
            string documentName = Path.GetFileName(documentNameWithPath);

            document.Name = documentName;
        }

        /// <summary>
        /// Builds the fusion function used both synchronously in AddImageDocument and
        /// asynchronously in ManualEDFZStackExtendedFocus.
        /// </summary>
        private GeneralizedFunction GetExtendedFocus(ImageDocument input, ImageDocument output)
        {
            ContentFusion ContentFusion = new ContentFusion();
            ContentFusion.Input = input;

            // Fusion uses precise stack alignment and the default (wavelets) topography-map method.
            ContentFusion.StackAlignment = Zenlelio.Micro.Processing.AlignmentQuality.Precise;
            ContentFusion.FusionMethod = Zenlelio.Micro.Processing.Primitives.TopoMapAlgorithm.Wavelets;

            ContentFusion.Output = output;
            // The Z-stack dimension is the one collapsed into a single image.
            ContentFusion.Dimension3rd = ThirdProcessingDimension.Z;
            GeneralizedFunction gf = new EdfFunction(ContentFusion, output, this);

            // The builder adds job-manager display, application metadata, a local event log and
            // the default error handler around the function.
            var builder = new GeneralizedFunctionBuilder(gf)
                             .WithShowInJobManager()
                             .WithApplicationMetadata()
                             .WithLocalEventLog()
                             .WithDefaultErrorHandler();

            return builder.GetFunction();
        }

        private void RestoreManualEDFDocument()
        {
            if (this.activeMEDFSnapDocument.Document != null)
            {
                // Restores only when the copy holds data, so stopping after the first snap leaves
                // the document as the camera left it.
                if (this.tempMEDFImageDocument != null && this.tempMEDFImageDocument.Size > 0)
                {
                    CopyImage copy = new CopyImage();
                    copy.Input = this.tempMEDFImageDocument;
                    copy.Output = this.activeMEDFSnapDocument.Document;
                    copy.Execute();

                    this.activeMEDFSnapDocument.Document.IsDataModified = true;
                    this.activeMEDFSnapDocument.Document.SetModified();
                    this.activeMEDFSnapDocument.Document.RaiseDataChanged();
                }
            }
        }

        private sealed class EdfFunction : GeneralizedFunction
        {
            private readonly ImageDocument newImageDocument;

            private readonly ImmediateCameraHelper owner;

            /// <summary>
            /// Stores the output document and the owning helper alongside the wrapped function.
            /// </summary>
            public EdfFunction(FunctionBase function, ImageDocument newImageDocument, ImmediateCameraHelper owner) : base(function)
            {
                this.newImageDocument = newImageDocument;
                this.owner = owner;
            }
        }
        #endregion Private methods

        #region Event handling

        private void ShowMEDFZStackSnapDocumentContainer_Closing(object sender, EventArgs e)
        {
            this.CheckThread();

            // The field is cleared whenever this handler runs, even if the checks below fail.
            CameraFunction snapFunction = this.activeCameraMEDFSnapFunction;
            this.activeCameraMEDFSnapFunction = null;

            if (snapFunction != null)
            {
                if (this.activeMEDFZStackSnapDocument.IsSet)
                {
                    // Only the container of the display document triggers the cancel and handler
                    // removal.
                    if (sender == DocumentContainerArea.Instance.ContainerFromDocument(this.showMEDFZStackImageDocument))
                    {
                        (sender as DocumentContainer).Closing -= this.ShowMEDFZStackSnapDocumentContainer_Closing;

                        (sender as DocumentContainer).BeforeClosing -= this.ShowMEDFZStackSnapDocumentContainer_BeforeClosing;

                        snapFunction.Cancel();

                        // Listeners match this notification by its exact string, which is not a
                        // property of this class.
                        this.OnPropertyChanged("IsMDEFZStackDocumentChlosed");
                    }
                }
            }
        }

        /// <summary>
        /// Raises the same notification earlier in closing; when a function is active, listeners
        /// receive it twice.
        /// </summary>
        private void ShowMEDFZStackSnapDocumentContainer_BeforeClosing(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsMDEFZStackDocumentChlosed");
        }

        private void ActiveMEDFSnapDocumentContainer_Closing(object sender, EventArgs e)
        {
            this.CheckThread();

            // Same pattern as the Z-stack closing handler: the field is cleared first, and the
            // function is cancelled only for the container of the result document.
            CameraFunction snapFunction = this.activeCameraMEDFSnapFunction;
            this.activeCameraMEDFSnapFunction = null;

            if (snapFunction != null)
            {
                if (this.activeMEDFSnapDocument.IsSet)
                {
                    if (sender == DocumentContainerArea.Instance.ContainerFromDocument(this.activeMEDFSnapDocument.Document))
                    {
                        (sender as DocumentContainer).Closing -= this.ActiveMEDFSnapDocumentContainer_Closing;

                        (sender as DocumentContainer).BeforeClosing -= this.ActiveMEDFSnapDocumentContainer_BeforeClosing;

                        snapFunction.Cancel();

                        // Listeners match this notification by its exact string, separate from the
                        // Z-stack one.
                        this.OnPropertyChanged("IsMDEFDocumentChlosed");
                    }
                }
            }
        }

        /// <summary>
        /// Sent before the container closes, whether or not a snap is running.
        /// </summary>
        private void ActiveMEDFSnapDocumentContainer_BeforeClosing(object sender, EventArgs e)
        {
            this.OnPropertyChanged("IsMDEFDocumentChlosed");
        }

        private ImageDocument AddImageDocument(ImageDocument oldImageDocument, ImageDocument newImageDocument)
        {
            Concat concat = new Concat();
            // Example: the previous result and the new frame, one slice each, become a two-slice Z
            // stack in a separate document.
            concat.ConcatenationDimension = ImageDimension.Z;
            concat.Input = oldImageDocument;
            concat.Input2 = newImageDocument;
            ImageDocument resultImageDocument = new ImageDocument();
            concat.Output = resultImageDocument;

            // Concatenation runs synchronously, so the stack is complete before fusion starts.
            concat.Execute();

            // Fusion runs synchronously and its output overwrites the document that held the new
            // frame.
            GeneralizedFunction gf = this.GetExtendedFocus(resultImageDocument, newImageDocument);
            gf.Execute();

            // The same document object is returned, so the caller's assignment leaves the
            // descriptor pointing at it.
            return newImageDocument;
        }
        #endregion Event handling

        #endregion Manual Extended Depth of Field

        #region Nested types

        /// <summary>
        /// Pairs a live document with the mark saying it was paused only because it left the
        /// foreground.
        /// </summary>
        private sealed class LiveDocumentDescriptor
        {
            public LiveDocumentDescriptor()
            {
                this.Document = null;
                this.IsLiveInterrupted = false;
            }

            public LiveImageDocument Document { get; set; }

            /// <summary>
            /// True while the document is paused so that it resumes when it becomes current again.
            /// </summary>
            public bool IsLiveInterrupted { get; set; }
        }

        /// <summary>
        /// Holds the document a snap, continuous or MEDF acquisition writes into, plus whether its
        /// display settings are already set up.
        /// </summary>
        private sealed class SnapImageDocumentDescriptor
        {
            public ImageDocument Document { get; set; }

            public bool IsDisplaySettingsInitialized { get; set; }

            /// <summary>
            /// The descriptor counts as set whenever it holds a document.
            /// </summary>
            public bool IsSet
            {
                get { return this.Document != null; }
            }

            /// <summary>
            /// Copies an acquired image into the held document, which keeps its identity; it does
            /// nothing when no document is held.
            /// </summary>
            public void CopyFrom(ImageDocument snap)
            {
                if (!this.IsSet)
                {
                    return;
                }

                // The layout matches only when sub-block count, pixel type and bounds all agree.
                bool isSameLayout = true;
                if (this.Document.SubBlocks.Count != snap.SubBlocks.Count)
                {
                    isSameLayout = false;
                }
                else if (this.Document.PixelType != snap.PixelType)
                {
                    isSameLayout = false;
                }
                else if (!this.Document.Bounds.Matches(snap.Bounds))
                {
                    isSameLayout = false;
                }

                // The held document is initialized from the given image with the default mode.
                this.Document.InitializeFrom(snap, ImageInitializeModes.All);

                // With the same layout, metadata and data changes are signalled separately and
                // bounds are left as they are.
                if (isSameLayout)
                {
                    this.Document.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Metadata));
                    this.Document.InvalidateThumbnail();
                    this.Document.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Data));
                }
                else
                {
                    // With a different layout, bounds are recalculated and one change with all
                    // hints is raised.
                    this.Document.RecalculateBounds();
                    this.Document.InvalidateThumbnail();
                    this.Document.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.All));
                }

                // Either way the document ends up marked modified.
                this.Document.SetModified();
            }

            /// <summary>
            /// An existing document keeps its own display settings, so they count as already
            /// initialized.
            /// </summary>
            public void SetExistingDocument(ImageDocument snap)
            {
                this.Document = snap;
                this.IsDisplaySettingsInitialized = true;
            }

            /// <summary>
            /// Only the document is cleared; IsDisplaySettingsInitialized keeps its value until a
            /// document is assigned again.
            /// </summary>
            public void Reset()
            {
                this.Document = null;
            }
        }

        #endregion Nested types
    }
}
