/*
 * Exposes acquisition to scripts: live view, continuous acquisition, single snaps, autofocus, auto
 * exposure and experiment runs on the active camera. Most public methods check their arguments and
 * delegate to a protected Internal method. Those methods either send a named
 * InteractiveScriptingRequest so the user interface performs the action, or drive the camera,
 * autofocus device or ExperimentManager directly. Completion handlers signal the shared
 * finishedEvent and fill resultImage or experimentImageDocuments, while the caller polls in 10 ms
 * steps and calls DispatcherHelper.DoEvents. Because the wait state lives in fields, only one
 * acquisition call may be in progress on an instance at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// ZEN Acquisition object LM. Provides access to ZEN acquisition tasks.
	/// </summary>
	public class ZenAcquisitionLM: System.Runtime.InteropServices.StandardOleMarshalObject
	{
		#region Members

		private ZenAcquisitionOptions options = new ZenAcquisitionOptions();
		/// <summary>
		/// Cached wrapper around the device manager's active camera. ActiveCamera replaces it when
		/// the device changes, and SetLightPathToActiveCamera reads this field directly.
		/// </summary>
		private ZenCamera activeCamera = null;
		private ZenCameraSettings cameraSettings = null;
		/// <summary>
		/// One wait handle shared by every blocking operation. Each one creates it before starting,
		/// a completion handler sets it, and the waiter sets it back to null afterwards, so
		/// overlapping calls would overwrite each other's handle.
		/// </summary>
		private System.Threading.ManualResetEvent finishedEvent = null;
		/// <summary>
		/// Cleared when autofocus starts and set by OnAutofocusCompleted to the error text from the
		/// event, or to a fixed text when the sender is not an Autofocus.
		/// </summary>
		private string lastErrorMessage;

		/// <summary>
		/// Result image of some dlls methods
		/// </summary>
		protected ZenImage resultImage;

		/// <summary>
		/// Counter for the snap image numbering
		/// </summary>
		protected double imageCount;

		/// <summary>
		/// List of images for current experiment
		/// </summary>
		protected ObservableCollection<string> experimentImageDocuments;

		#endregion

		/// <summary>
		/// Gets options.
		/// </summary>
		public ZenAcquisitionOptions Options { get { return this.options; } }

		/// <summary>
		/// Gets the active camera, or null if there is no active camera.
		/// </summary>
		public ZenCamera ActiveCamera 
        { 
            get 
            {
                // When no microscope instance exists, the getter returns null without touching the
                // cached wrapper.
                if (Microscope.Instance != null) 
                {
                    // Release active camera wrapper object if it refers to a disposed instance.
                    Camera activeCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice as Camera;
                    // A new wrapper is built only when there is no wrapper yet or it wraps a
                    // different device from the current ActiveImagingDevice. Repeated reads
                    // therefore return the same ZenCamera object until the active camera changes.
                    if (this.activeCamera == null || this.activeCamera.Camera != activeCamera) 
                    {
                        if (activeCamera != null) 
                        {
                            this.activeCamera = new ZenCamera(activeCamera);
                        }
                        else 
                        {
                            this.activeCamera = null;
                        }
                    }
                    return this.activeCamera;
                }
                return null;
            }
        }

		/// <summary>
		/// Gets the active camera properties.
		/// </summary>
		public ZenCameraSettings CameraSettings
		{
			get 
			{
				// Created lazily on first access and reused afterwards; it is not tied to which
				// camera is active.
				if (this.cameraSettings == null)
				{
					this.cameraSettings = new ZenCameraSettings();
				}
				return cameraSettings;
			}
		}

        /// <summary>
        /// Start live acquisition on the active camera.
        /// </summary>
        public ZenImage StartLive()
        {
            // Always takes the interactive route, so live mode is started through the "StartLive"
            // request rather than on the camera directly.
            return this.StartLiveInternal(true);
        }

        /// <summary>
        /// Start live acquisition using the specified experiment on the active camera.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        public ZenImage StartLive(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

            // Making the experiment active before the request matters because the request names
            // act on the active experiment.
            ZenWrapperLM.Instance.Acquisition.Experiments.ActiveExperiment = experiment;
            this.StartExperimentLiveInternal(experiment.Core, experiment.Core.Name, true);
            // Wraps whatever document is current once the request returns. The 'as' cast gives
            // null when that document is not an ImageDocument.
            return new ZenImage(DocumentContainerArea.Instance.CurrentDocument as ImageDocument);
        }

        /// <summary>
        /// Stop live acquisition of the active camera.
        /// </summary>
        public void StopLive()
        {
            // With interactive set to true, this only sends the "StopLive" request and does not
            // check whether the camera is live.
            this.StopLiveInternal(true);
        }

        /// <summary>
        /// Stop live acquisition for the specified experiment on the active camera.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        public void StopLive(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

            // Only the interactive branch does anything, so this always sends
            // "StopLiveForActiveExperiment".
            this.StopExperimentLiveInternal(experiment.Core, true);
        }

        /// <summary>
        /// Determines if the active is in live mode.
        /// </summary>
        public bool IsLive()
        {
            return this.IsLiveInternal();
        }

        /// <summary>
        /// Start continuous acquisition on the active camera.
        /// </summary>
        /// <returns></returns>
        public ZenImage StartContinuous()
        {
            this.StartContinuousInternal(true);
            // StartContinuousInternal's own return value is ignored here, and the current document
            // is wrapped instead.
            return new ZenImage(DocumentContainerArea.Instance.CurrentDocument as ImageDocument);
        }

        /// <summary>
        /// Start continuous acquisition using the specified experiment on the active camera.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        public ZenImage StartContinuous(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

            ZenWrapperLM.Instance.Acquisition.Experiments.ActiveExperiment = experiment;
            // Unlike StartLive(experiment), this returns the image collected by the experiment
            // manager, or null if the start request failed.
            return this.StartExperimentContinuousInternal(experiment.Core, experiment.Core.Name, true);
        }

        /// <summary>
        /// Stop continuous acquisition of the active camera.
        /// </summary>
        public void StopContinuous()
        {
            this.StopContinuousInternal(true);
        }

        /// <summary>
        /// Stop continuous acquisition for the specified experiment on the active camera.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        public void StopContinuous(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

            this.StopExperimentContinuousInternal(experiment.Core, true);
        }

        /// <summary>
        /// Acquire and add an image with the active camera.
        /// </summary>
        public ZenImage AcquireImage()
        {
            // Passes false for addToDocumentsCollection, so this overload behaves like
            // AcquireImage(false).
            return StartSnapInternal(false, true);
        }

        /// <summary>
        /// Acquire and optionally add an image with the active camera.
        /// </summary>
        public ZenImage AcquireImage(bool addToDocumentsCollection)
        {
            return StartSnapInternal(addToDocumentsCollection, true);
        }

        /// <summary>
        /// Acquire and add an image using the specified experiment.
        /// </summary>
        public ZenImage AcquireImage(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

            ZenWrapperLM.Instance.Acquisition.Experiments.ActiveExperiment = experiment;
            ZenImage image = null;
            // Runs a snap-style clone of the experiment, interactively when possible. Only the
            // first of the returned images is kept, and the result is null when the run fails or
            // records no file names.
            ZenImage[] images = this.ExecuteInternal(experiment.Core, experiment.Core.Name, true, true);
            if ((images != null) && (images.Length > 0))
            {
                image = images[0];
            }

            return image;
        }

        /// <summary>
        /// Finds autofocus with the active camera.
        /// </summary>
        public void FindAutofocus()
        {
            this.FindAutofocusInternal();
        }

        /// <summary>
        /// Calculates the exposure time for the active camera.
        /// </summary>
        public void AutoExposure()
        {
            this.AutoExposureInternal();
        }

        /// <summary>
        /// Calculates the exposure time for the specified experiment.
        /// </summary>
        public void AutoExposure(ZenExperiment experiment)
        {
            // There is no null check here, so a null experiment fails as soon as Core is read.
            this.AutoExposureInternal(experiment.Core);
        }

        /// <summary>
        /// Finds autofocus for the specified experiment.
        /// </summary>
        public void FindAutofocus(ZenExperiment experiment)
        {
            this.FindAutofocusInternal(experiment.Core);
        }

        /// <summary>
        /// Starts a multi dimension experiment.
        /// </summary>
        public ZenImage[] ExecuteMultiImages(ZenExperiment experiment)
        {
            if (experiment == null)
            {
                throw new ApplicationException("No experiment loaded.");
            }

			// Check license for specified experiment
			bool licenseFound = false;
			// An experiment passes if any block has an activated dimension whose feature is
			// licensed. For each block, tiles, panorama, time series and Z-stack are tested in
			// that order, and the first match ends the search.
			foreach (AcquisitionBlock block in experiment.Core.ExperimentBlocks)
			{
				var setup = block.GetDimensionSetup(typeof(TilesSetup));
				if (setup.IsActivated && ZENLicensor.Instance.IsEnabledTiles)
				{
					licenseFound = true;
					break;
				}

				setup = block.GetDimensionSetup(typeof(PanoramaSetup));
				if (setup.IsActivated && ZENLicensor.Instance.IsEnabledPanorama)
				{
					licenseFound = true;
					break;
				}

				setup = block.GetDimensionSetup(typeof(TimeSeriesSetup));
				if (setup.IsActivated && ZENLicensor.Instance.IsEnabledTimeLapse)
				{
					licenseFound = true;
					break;
				}

				setup = block.GetDimensionSetup(typeof(ZStackSetup));
				if (setup.IsActivated && ZENLicensor.Instance.IsEnabledZStack)
				{
					licenseFound = true;
					break;
				}
			}
			// For example, one block with only an activated Z-stack and the Z-stack licence
			// passes. One block with only activated tiles and no tiles licence, or no activated
			// dimension at all, reaches this exception.
			if (!licenseFound)
			{
				throw new System.InvalidOperationException("No licence for specified experiment dimension.");
			}

            ZenWrapperLM.Instance.Acquisition.Experiments.ActiveExperiment = experiment;
            // Passes false for isSnapExperiment, so ExecuteInternal runs the shortened clone of
            // the experiment.
            return this.ExecuteInternal(experiment.Core, experiment.Core.Name, false, true);
        }

		/// <summary>
		/// Starts an experiment. Only the first image will be returned (Z-Dimension is taken).
		/// </summary>
		public ZenImage Execute(ZenExperiment experiment)
		{
			// Goes through the full licence check. The null-experiment exception from
			// ExecuteMultiImages reaches the caller unchanged.
			var result = this.ExecuteMultiImages(experiment);
			if (result != null && result.Length > 0)
			{
				return result[0];
			}
			return null;
		}

        /// <summary>
        /// Gets the experiment interface for working with the ZEN experiment.
        /// </summary>
        public ZenExperiments Experiments { get { return ZenWrapperCore.Instance.Acquisition.Experiments; } }

        /// <summary>
        /// Gets the image name from the given name.
        /// </summary>
        protected string GetImageName(string name)
        {
            string imageName = null;

            // Uses the Pictures folder when it exists and falls back to Documents. The Documents
            // path is not checked for existence.
            imageName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.MyPictures);

            if (!Directory.Exists(imageName))
            {
                imageName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents);
            }

            // For example, name "Sample" becomes "<Pictures>\Sample.czi". The extension is always
            // appended, even if name already has one.
            imageName = Path.Combine(imageName, name + ".czi");
            return imageName;
        }

		/// <summary>
		/// Finds autofocus with the active camera.
		/// </summary>
		protected void FindAutofocusInternal()
		{
			// Both the camera and the autofocus device must exist before anything changes. A
			// missing autofocus device raises an error before the light path is touched.
			this.lastErrorMessage = null;
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			// Find autofocus device
			Autofocus autofocus = null;
			if (Microscope.Instance != null)
			{
				autofocus = Microscope.Instance.GetDeviceById(ComponentIds.Autofocus) as Autofocus;
			}
			if (autofocus == null)
			{
				throw new ApplicationException("No autofocus object found");
			}

			// Start focussing
			autofocus.ActiveCamera = this.ActiveCamera.Camera.ComponentId;
			this.SetLightPathToActiveCamera();

			// Wait for completion
			autofocus.Completed += OnAutofocusCompleted;
			// The handler is attached and the wait handle created before Start, so a completion
			// that arrives immediately still finds a handle to set.
			this.finishedEvent = new ManualResetEvent(false);
			this.finishedEvent.Reset();
			autofocus.Start();
			// The wait also ends when the device reports it is no longer running, so a run that
			// stops without raising Completed does not block forever. Errors stored by the handler
			// are not thrown from here.
			while (autofocus.ActualIsRunning && !this.finishedEvent.WaitOne(10))
			{
				DispatcherHelper.DoEvents();
			}

			// Cleanup
			this.finishedEvent = null;
		}

		/// <summary>
		/// Calculates the exposure time for the active camera.
		/// </summary>
		protected void AutoExposureInternal()
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			Camera camera = this.ActiveCamera.Camera;
			// When the camera cannot adjust or is not alive, the method returns without measuring
			// anything and without raising an error.
			if ((camera != null) && (camera.IsAdjustEnabled) && camera.IsAlive)
			{
				// Prepare environment
				this.SetLightPathToActiveCamera();

				// Start calculation of exposure time
				CameraFunction function = camera.CalculateExposureTimeFunction();
				// Subscribed before ExecuteAsync so the completion event cannot be missed.
				// Device_CalculateExposureTimeCompleted detaches itself when it runs.
				camera.CalculateExposureTimeCompleted += Device_CalculateExposureTimeCompleted;
				function.IsJobmanagerVisible = true;

				// Wait for completion
				this.finishedEvent = new ManualResetEvent(false);
				this.finishedEvent.Reset();
				function.ExecuteAsync();
				// Only the completion handler ends this loop; there is no timeout or device-state
				// check.
				while (!this.finishedEvent.WaitOne(10))
				{
					// Wait for exposure time calculation
					DispatcherHelper.DoEvents();
				}

				// Cleanup
				this.finishedEvent = null;

				// Handle error
				if (function.LastError != null)
				{
					// Cancellation is rethrown as OperationCanceledException so callers can tell
					// it apart. Any other failure is wrapped in a CameraTaskException with
					// category Unknown, keeping the original as the inner exception.
					if (function.LastError is OperationCanceledException)
					{
						throw new OperationCanceledException(function.LastError.Message, function.LastError);
					}
					else
					{
						throw new CameraTaskException(CameraErrorCategories.Unkown, function.LastError.Message, function.LastError);
					}
				}
			}
		}

        /// <summary>
        /// Calculuates auto exposure for the given experiment.
        /// </summary>
        /// <param name="experiment">Experiment.</param>
        protected void AutoExposureInternal(HardwareExperiment experiment)
        {
            if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
            {
                throw new ApplicationException("No active camera found");
            }
            // Delegates entirely to the user interface through a named request, passing the
            // experiment as the only argument. No result or error is read back here.
            InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "CalculateExposureTimeForActiveExperiment", new object[] { experiment }));
        }

        /// <summary>
        /// Calculates the focus for the given experiment.
        /// </summary>
        /// <param name="experiment">Experiment.</param>
        protected void FindAutofocusInternal(HardwareExperiment experiment)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

            InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "FindFocusForActiveExperiment", new object[] { experiment }));
        }

        /// <summary>
        /// Executes the given experiment and gets all images.
        /// </summary>
        /// <param name="specifiedExperiment">Name of the experiment to start from the group.</param>
        /// <param name="name">Name of the images to start.</param>
        /// <param name="isSnapExperiment">Specifies whether this is a snap experiment</param>
        /// <param name="interactive">Specifies, whether this is an interactive operation or not.</param>
        /// <returns></returns>
        protected ZenImage[] ExecuteInternal(HardwareExperiment specifiedExperiment, string name, bool isSnapExperiment, bool interactive)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

            // The interactive path is used only if the caller asks for it and the provider can
            // currently process requests.
            interactive = interactive && InteractiveScriptingProvider.Instance.CanProcessRequests();

			// Clone ActiveExperiment and modify the clone to reduce the experiment duration.
			if (!isSnapExperiment)
			{
                // Both factory methods return a modified copy, and the rest of the method uses
                // that copy, not the caller's experiment.
                specifiedExperiment = HardwareExperimentFactory.GetShortenedExperiment(specifiedExperiment);
            }
			else
			{
                specifiedExperiment = HardwareExperimentFactory.GetSnapExperiment(specifiedExperiment);
			}

			// Reset the experiment image name
			ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
			// Removing before adding keeps exactly one subscription, even if an earlier run left
			// the handler attached.
			ExperimentManager.Instance.PropertyChanged += new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
			// A new list per run, filled by ExperimentManager_PropertyChanged each time
			// FullImageName changes to a non-empty value.
			this.experimentImageDocuments = new ObservableCollection<string>();

			// Event that signals that the experiment is finished
			this.finishedEvent = new ManualResetEvent(false);
			this.finishedEvent.Reset();

			// Start experiment
			if (interactive)
			{
				// If switching to the acquisition tab fails, the method falls back to starting the
				// experiment directly. If the tab switch works but "StartExperiment" returns
				// false, the method gives up and returns null.
				if (InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "SwitchToAcquisitionTab")))
				{
					// Start the given experiment.
					// experiment start is populated to UI easily using InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(experimentGroupName, experimentName))
                    InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "StartExperiment", new object[] {specifiedExperiment});
					InteractiveScriptingProvider.Instance.ProcessRequest(request);
					if (!(bool)request.ReturnValue)
					{
						ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
						this.finishedEvent = null;
						return null;
					}
				}
				else
				{
					// Ignore error and run this method non-interactive
					interactive = false;
				}
			}
			// The non-interactive route drops the last six characters of name before building the
			// file path. A name shorter than six characters makes Substring throw
			// ArgumentOutOfRangeException.
			if (!interactive)
			{
				// Set image name
                specifiedExperiment.ImageName = this.GetImageName(name.Substring(0, name.Length - 6));

				// Start experiment execution.
                if (!ExperimentManager.Instance.StartExperiment(specifiedExperiment))
				{
					// On a failed start, the run is stopped and the handler detached so the next
					// call starts from a clean state, and no images are returned.
					ExperimentManager.Instance.StopExperiment();
					ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
					this.finishedEvent = null;
					return null;
				}
			}

			// Get images and return them.
            try
            {
                // Set only while the images are collected, and reset to null in the finally block
                // even if opening a file throws.
                DocumentContainerArea.PyramidizeLargeImages = ZenWrapperLM.Instance.Acquisition.Options.IsImagePyramidEnabled;

                // Wait for experiment to be finished
                while (!this.finishedEvent.WaitOne(10))
                {
                    // Ends when ExperimentManager_PropertyChanged sees IsExperimentRunning turn
                    // false.
                    DispatcherHelper.DoEvents();
                }
                this.finishedEvent = null;

                // Put all acquired images to list
                var result = new ZenImage[experimentImageDocuments.Count];

                // The array starts with one slot per recorded file. MergeWithSeparateSceneImages
                // replaces it with a larger array when scene files are added, and index always
                // points at the next free slot.
                int index = 0;

                // A file that is already the current document is wrapped as it is; any other file
                // is opened from disk into a new document that is not added to the document list.
                foreach (string imageFileName in experimentImageDocuments)
                {
                    // Check if the image is already in memory as the current document. If not then we need to reload it from disk.
                    if (DocumentContainerArea.Instance.CurrentDocument != null
                        && DocumentContainerArea.Instance.CurrentDocument.FileInfo != null
                        && DocumentContainerArea.Instance.CurrentDocument.FileInfo.FullName.Equals(imageFileName))
                    {
                        ZenImage tempZenImage = new ZenImage(DocumentContainerArea.Instance.CurrentDocument as ImageDocument);
                        result[index] = tempZenImage;

                        // Merge scene images as well if available
                        if (tempZenImage.Bounds.SizeS > 1)
                        {
                            // An image with more than one scene may have separate per-scene files
                            // next to it; these are inserted right after the image that owns them.
                            this.MergeWithSeparateSceneImages(tempZenImage, ref result, ref index);
                        }
                        index += 1;
                    }
                    else
                    {
                        // re-open the image from disk. We don't add it to the data set.
                        ImageDocument image = new ImageDocument();
                        image.Open(imageFileName);
                        ZenImage tempZenImage = new ZenImage(image);
                        result[index] = tempZenImage;

                        // Merge scene images as well if available
                        if (tempZenImage.Bounds.SizeS > 1)
                        {
                            this.MergeWithSeparateSceneImages(tempZenImage, ref result, ref index);
                        }
                        index += 1;
                    }
                }

                return result;
			}
			finally
            {
                // Runs on every exit from the try block, including exceptions from Open.
                DocumentContainerArea.PyramidizeLargeImages = null;
            }
		}

        /// <summary>
        /// Looks for files named "&lt;name&gt;(i)&lt;ext&gt;" for i from 1 to SizeS in the image's
        /// folder. It grows collection to hold the ones found and advances index to the last slot
        /// it filled.
        /// </summary>
        private void MergeWithSeparateSceneImages(ZenImage image, ref ZenImage[] collection, ref int index)
        {
            int newCount = 0;
            ZenImage[] temp = new ZenImage[image.Bounds.SizeS];
            // For example, "Run.czi" with SizeS 2 is checked against "Run(1).czi" and
            // "Run(2).czi". A found file is stored at temp[newCount] and counted in newCount.
            for (int i = 1; i <= image.Bounds.SizeS; i++)
            {
                string currentFilePath = Path.Combine(Path.GetDirectoryName(image.FileName), string.Concat(Path.GetFileNameWithoutExtension(image.FileName), "(", i, ")", Path.GetExtension(image.FileName)));
                if (File.Exists(currentFilePath))
                {
                    ImageDocument imageDocument = new ImageDocument();
                    imageDocument.Open(currentFilePath);
                    ZenImage currentFileImage = new ZenImage(imageDocument);
                    temp[newCount] = currentFileImage;
                    newCount += 1;
                }
            }
            if (newCount > 0)
            {
                ZenImage[] tempCollection = new ZenImage[collection.Length + newCount];
                // Keeps entries 0 to index, including the image that owns the scenes. The scene
                // images then go into the following slots. Example: collection length 1 and index
                // 0 with two scene files gives a length-3 array with the scenes at 1 and 2, and
                // index 2; the caller then moves index to 3.
                for (int i = 0; i <= index; i++)
                {
                    tempCollection[i] = collection[i];
                }
                for (int i = 0; i < newCount; i++)
                {
                    index += 1;
                    tempCollection[index] = temp[i];
                }
                collection = tempCollection;
            }
        }

        /// <summary>
        /// Handles the Completed event of the OnAutofocusCompleted control.
        /// </summary>
        private void OnAutofocusCompleted(object sender, AutofocusFinishedEventArgs e)
		{
			// An event from an unexpected sender records an error but neither detaches the handler
			// nor signals the wait.
			Autofocus autofocus = sender as Autofocus;
			if (autofocus == null)
			{
				this.lastErrorMessage = "Unexpected event";
				return;
			}

			// The error is stored before signalling, so it is already set when the waiting loop in
			// FindAutofocusInternal resumes.
			this.lastErrorMessage = e.Error;

			// De-register event handler
			autofocus.Completed -= OnAutofocusCompleted;

			// Give signal that device was finished
			this.finishedEvent.Set();
		}

        /// <summary>
        /// Sets the light path to the active camera.
        /// </summary>
		private void SetLightPathToActiveCamera()
		{
			// Set light path to active camera
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();
			// Reads the activeCamera field, not the property, so callers must read ActiveCamera
			// first. Every caller in this class does so in its null check.
			LightPathHelper.RecursiveLightPathSetter(this.activeCamera.Camera, String.Empty, parameterGroup);
			// A hardware setting is applied only when the light-path helper produced parameters.
			// Each collection is activated before being added so it is applied.
			if (parameterGroup.Count > 0)
			{
				HardwareSetting newSetting = new HardwareSetting();
				foreach (ParameterCollection parameter in parameterGroup)
				{
					parameter.IsActivated = true;
					newSetting.ApplyParameters(parameter);
				}
                ZenWrapperCore.Instance.Devices.ApplyHardwareSetting(new ZenHardwareSetting(newSetting));
			}
		}

        /// <summary>
        /// The exent handler for experiment manager property changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// In this handler, the end of a run (IsExperimentRunning turning false) detaches the
			// handler and releases the wait in ExecuteInternal.
			if (e.PropertyName == "IsExperimentRunning")
			{
				if (!ExperimentManager.Instance.IsExperimentRunning)
				{
					ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_PropertyChanged);
					this.finishedEvent.Set();
				}
			}
			else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
			{
				// Empty or null names are skipped, so only real output files are collected. A name
				// reported twice would be added twice.
				if (!String.IsNullOrEmpty(ExperimentManager.Instance.FullImageName))
				{
					this.experimentImageDocuments.Add(ExperimentManager.Instance.FullImageName);
				}
			}
		}

        /// <summary>
        /// The experiment manager event handler for continuous mode property changed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void ExperimentManager_ContinuousMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Unlike the run handler, this one releases the wait when IsExperimentPreparing turns
			// false, so the continuous caller resumes once preparation ends rather than when
			// acquisition ends.
			if (e.PropertyName == "IsExperimentPreparing")
			{
				if (!ExperimentManager.Instance.IsExperimentPreparing)
				{
					ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_ContinuousMode_PropertyChanged);
					this.finishedEvent.Set();
				}
			}
			else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
			{
				if (!String.IsNullOrEmpty(ExperimentManager.Instance.FullImageName))
				{
					this.experimentImageDocuments.Add(ExperimentManager.Instance.FullImageName);
				}
			}
		}

        /// <summary>
        /// Handles the Completed event of the active camera.
        /// </summary>
		private void Device_CalculateExposureTimeCompleted(object sender, FunctionCompletedEventArgs e)
		{
			// The wait is signalled only through a non-null active camera. The handler removes
			// itself after signalling.
			if (this.ActiveCamera != null)
			{
				Camera camera = this.ActiveCamera.Camera;
				if (camera != null)
				{
					// Let image be shown
					camera.SetModified();
					this.finishedEvent.Set();

					// De-register event handler
					camera.CalculateExposureTimeCompleted -= new EventHandler<FunctionCompletedEventArgs>(Device_CalculateExposureTimeCompleted);
				}
			}
		}

		#region Internal Methods

		/// <summary>
		/// Starts live acquisition on the active camera.
		/// </summary>
		protected ZenImage StartLiveInternal(bool interactive)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			Camera camera = this.ActiveCamera.Camera;
			if (camera != null)
			{
				// The non-interactive route restarts live mode if it is already running, so the
				// light-path change takes effect before the new live start.
				if (!interactive)
				{
					if (camera.IsLiveRunning)
					{
						camera.StopLive();
					}
					this.SetLightPathToActiveCamera();
					camera.StartLive();
				}
				else
				{
					// EXP200 CO6.3 or later: Try to simulate GUI action "Live" with interactive scripting.
					InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StartLive"));
				}
				// The returned image wraps the camera's live document in both routes. A failed
				// interactive request is not detected here.
				return new ZenImage(camera.LiveImageDocument);
			}
			return null;
		}

        /// <summary>
        /// Starts the live mode for the given experiment.
        /// We enter the live mode by a script and not by the button directly. By this we can get 
        /// a message from interactive scripting provider for errors. Settings porpagation from the 
        /// active experiment is done be UI using interactive scripting provider.
        /// </summary>
        /// <param name="specifiedExperiment">Specified experiment.</param>
        /// <param name="name">Name</param>
        /// <param name="interactive">Interactive</param>
        protected void StartExperimentLiveInternal(HardwareExperiment specifiedExperiment, string name, bool interactive)
        {
            if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
            {
                throw new ApplicationException("No active camera found");
            }

            // With interactive false, this method does nothing after the camera check.
            if (interactive)
            {
                // Start and wait for experiment. experiment start is populated to UI easily using InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(experimentGroupName, experimentName))
                InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "SwitchToAcquisitionTab"));
                InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StartLiveForActiveExperiment", new object[] { specifiedExperiment }));
            }
        }

        /// <summary>
        /// Stops live acquisition of the active camera.
        /// </summary>
        protected void StopLiveInternal(bool interactive)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			// Non-interactively, the camera is stopped only if it is live; otherwise the call has
			// no effect.
			if (!interactive)
			{
				Camera camera = this.ActiveCamera.Camera;
				if ((camera != null) && camera.IsLiveRunning)
				{
					camera.StopLive();
					return;
				} 
			}
			else
			{
				// EXP200 CO6.3 or later: Try to simulate GUI action "Live" with interactive scripting.
				InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StopLive"));
			} 
		}

        /// <summary>
        /// Stops the given experiment live mode.
        /// </summary>
        /// <param name="ex">Experiment.</param>
        /// <param name="interactive">Interactive.</param>
        protected void StopExperimentLiveInternal(HardwareExperiment ex, bool interactive)
        {
            // There is no camera check, and nothing happens when interactive is false.
            if (interactive)
            {
                InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StopLiveForActiveExperiment", new object[] { ex }));
            }
        }

        /// <summary>
        /// Determines if the active is in live mode.
        /// </summary>
        protected bool IsLiveInternal()
        {
            // Reports false, rather than throwing, when there is no camera, unlike the other
            // Internal methods.
            if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
            {
                return false;
            }

            // Get live state from camera device
            return this.ActiveCamera.Camera.IsLiveRunning;
        }

        /// <summary>
        /// Snaps the acquisition on the active camera.
        /// </summary>
        protected ZenImage StartSnapInternal(bool addToDocumentsCollection, bool interactive)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			// Cleared so a result left over from an earlier snap cannot be returned when the new
			// one produces no image.
			ZenImage result = null;
			this.resultImage = null;
			Camera activeCamera = this.ActiveCamera.Camera;
			if (activeCamera != null)
			{
				if (interactive)
				{
					// The current values are saved so they can be restored after the request. Both
					// default to false when not set.
					bool oldIsAutomaticSavingAfterSnap = Zenlelio.Micro.Options.Instance.GetValue<bool>("IsAutomaticSavingAfterSnap", false);
					bool oldIsDontOpenDocumentWindowAfterAutoSave = Zenlelio.Micro.Options.Instance.GetValue<bool>("IsDontOpenDocumentWindowAfterAutoSave", false);
					// When the image should not join the documents collection, the snap is saved
					// automatically without opening a window, for the duration of the request
					// only.
					if (addToDocumentsCollection == false)
					{
						Zenlelio.Micro.Options.Instance.SetValue("IsAutomaticSavingAfterSnap", true);
						Zenlelio.Micro.Options.Instance.SetValue("IsDontOpenDocumentWindowAfterAutoSave", true);
					}

					// Install event handler for snap
                    activeCamera.AcquireSnapImageCompleted += new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);
					// The handler is attached before the request so a fast completion still
					// reaches resultImage and finishedEvent.
					this.finishedEvent = new ManualResetEvent(false);
					this.finishedEvent.Reset();

					InteractiveScriptingRequest snapRequest = new InteractiveScriptingRequest(string.Empty, "StartSnap");
					InteractiveScriptingProvider.Instance.ProcessRequest(snapRequest);
					if (!(bool)snapRequest.ReturnValue)
					{
						activeCamera.AcquireSnapImageCompleted -= new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);
						this.finishedEvent = null;
						if (!addToDocumentsCollection)
						{
							Zenlelio.Micro.Options.Instance.SetValue("IsAutomaticSavingAfterSnap", oldIsAutomaticSavingAfterSnap);
							Zenlelio.Micro.Options.Instance.SetValue("IsDontOpenDocumentWindowAfterAutoSave",
								oldIsDontOpenDocumentWindowAfterAutoSave);
						}
						return null;
					}

					// The options are restored as soon as the request returns, before waiting for
					// the image, so a later cancellation does not leave them changed.
					if (!addToDocumentsCollection)
					{
						Zenlelio.Micro.Options.Instance.SetValue("IsAutomaticSavingAfterSnap", oldIsAutomaticSavingAfterSnap);
						Zenlelio.Micro.Options.Instance.SetValue("IsDontOpenDocumentWindowAfterAutoSave",
							oldIsDontOpenDocumentWindowAfterAutoSave);
					}

					// EXP200 CO6.3 or later: Try to simulate gui action "Snap" with interactive scripting.
					// Wait for snap to be executed
					while (!this.finishedEvent.WaitOne(10))
					{
						DispatcherHelper.DoEvents();
					}
					this.finishedEvent = null;

					// Handle result
					if (this.resultImage != null)
					{
                        // In the interactive route, the image is returned without the "MacroSnap"
                        // renaming or document handling done in the route below.
                        return this.resultImage;
					}
					// else: if there is no result image, run this method non-interactive
				}

				// Prepare environment
				this.SetLightPathToActiveCamera();

				// Install event handler for snap
                activeCamera.AcquireSnapImageCompleted += new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);

				// Start snap
                CameraFunction function = activeCamera.CreateAcquisitionFunction();
				// Also reached when the interactive snap produced no image. The camera is then
				// driven directly with its own acquisition function.
				this.finishedEvent = new ManualResetEvent(false);
				this.finishedEvent.Reset();
				function.ExecuteAsync();

				// Wait for snap to be executed
				while (!this.finishedEvent.WaitOne(10))
				{
					DispatcherHelper.DoEvents();
				}
				this.finishedEvent = null;

				// Handle result
				if ((function.LastError == null) && (this.resultImage != null))
				{
					// The counter lives on the instance and only grows. The first successful
					// direct snap is named "MacroSnap-01", the tenth "MacroSnap-10" and the
					// hundredth "MacroSnap-100".
					this.imageCount += 1;
					this.resultImage.Name = "MacroSnap-" + this.imageCount.ToString("00");
					this.resultImage.Core.SetModified();
					if((addToDocumentsCollection) && (this.resultImage != null))
					{
						ZenWrapperLM.Instance.Application.Documents.Add(this.resultImage);
					}
                    result = this.resultImage;
				}
				else
				{
					if (function.LastError == null)
					{
						throw new ApplicationException("No image acquired");
					}
					// The same error mapping as AutoExposureInternal: cancellation stays an
					// OperationCanceledException, and any other error becomes a
					// CameraTaskException.
					if (function.LastError is OperationCanceledException)
					{
						throw new OperationCanceledException(function.LastError.Message, function.LastError);
					}
					else
					{
						throw new CameraTaskException(CameraErrorCategories.Unkown, function.LastError.Message, function.LastError);
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Start continuous acquisition on the active camera.
        /// </summary>
        /// <returns></returns>
        protected ZenImage StartContinuousInternal(bool interactive)
		{
			if ((this.ActiveCamera == null) || (this.ActiveCamera.Camera == null))
			{
				throw new ApplicationException("No active camera found");
			}

			// Only the interactive route is implemented, so interactive false, or a failed
			// "StartContinuous" request, returns null. The wait relies on the snap-completion
			// handler firing once.
			this.resultImage = null;
			Camera activeCamera = this.ActiveCamera.Camera;
			if (activeCamera != null)
			{
				if (interactive)
				{
					// Install event handler for snap
					activeCamera.AcquireSnapImageCompleted += new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);
					this.finishedEvent = new ManualResetEvent(false);
					this.finishedEvent.Reset();

					// EXP200 CO6.3 or later: Try to simulate gui action "Snap" with interactive scripting.
					var snapRequest = new InteractiveScriptingRequest(string.Empty, "StartContinuous");
					InteractiveScriptingProvider.Instance.ProcessRequest(snapRequest);
					if (!(bool)snapRequest.ReturnValue)
					{
						activeCamera.AcquireSnapImageCompleted -= new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);
						this.finishedEvent = null;
						return null;
					}

					// Wait for snap to be executed
					while (!this.finishedEvent.WaitOne(10))
					{
						DispatcherHelper.DoEvents();
					}
					this.finishedEvent = null;

					// Handle result
					if (this.resultImage != null)
					{
                        return this.resultImage;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Starts the continuous acquisition mode for the given experiment.
        /// We enter the continuous mode by a script and not by the button directly. By this we can get 
        /// a message from interactive scripting provider for errors. Settings porpagation from the 
        /// active experiment is done be UI using interactive scripting provider.
        /// </summary>
        /// <param name="specifiedExperiment">Specified experiment.</param>
        /// <param name="name">Name.</param>
        /// <param name="interactive">Interactive.</param>
        protected ZenImage StartExperimentContinuousInternal(HardwareExperiment specifiedExperiment, string name, bool interactive)
        {
            // Reset the experiment image name
            ExperimentManager.Instance.PropertyChanged += new PropertyChangedEventHandler(ExperimentManager_ContinuousMode_PropertyChanged);
            // The continuous handler is added without removing an earlier one first, unlike the
            // handler setup in ExecuteInternal.
            this.experimentImageDocuments = new ObservableCollection<string>();

            // Event that signals that the experiment is finished
            this.finishedEvent = new ManualResetEvent(false);
            this.finishedEvent.Reset();

            // Same fallback rule as ExecuteInternal: a refused tab switch switches to the direct
            // route, while a refused start request returns null.
            interactive = interactive && InteractiveScriptingProvider.Instance.CanProcessRequests();
            if (interactive)
            {
                // Start and wait for experiment.
                if (InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "SwitchToAcquisitionTab")))
                {
                    InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "StartContinuousForActiveExperiment", new object[] { specifiedExperiment });
                    InteractiveScriptingProvider.Instance.ProcessRequest(request);
                    if (!(bool)request.ReturnValue)
                    {
                        ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_ContinuousMode_PropertyChanged);
                        this.finishedEvent = null;
                        return null;
                    }
                }
                else
                {
                    // Ignore error and run this method non-interactive
                    interactive = false;
                }
            }
            // The direct route starts a continuous-mode copy of the experiment, named with the
            // same six-character trim and folder rule as ExecuteInternal.
            if (!interactive)
            {
                // Clone ActiveExperiment and modify the clone to reduce the experiment duration.
                HardwareExperiment stopOnSnapExperiment = HardwareExperimentFactory.GetContinuousExperiment(specifiedExperiment);

                // Set image name
                stopOnSnapExperiment.ImageName = GetImageName(name.Substring(0, name.Length - 6));

                // Start experiment execution.
                if (!ExperimentManager.Instance.StartExperiment(stopOnSnapExperiment))
                {
                    ExperimentManager.Instance.StopExperiment();
                    ExperimentManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ExperimentManager_ContinuousMode_PropertyChanged);
                    this.finishedEvent = null;
                    return null;
                }
            }

            // Wait for experiment to be finished
            while (!this.finishedEvent.WaitOne(10))
            {
                // Released by ExperimentManager_ContinuousMode_PropertyChanged once preparation
                // ends.
                DispatcherHelper.DoEvents();
            }

            ZenImage result = null;

            this.finishedEvent = null;
            // Only the first recorded file is returned; null when no file name arrived before the
            // wait ended.
            if (this.experimentImageDocuments != null && this.experimentImageDocuments.Count > 0)
            {
                // Check if the image is already in memory as the current document. If not then we need to reload it from disk.
                if (DocumentContainerArea.Instance.CurrentDocument != null
                    && DocumentContainerArea.Instance.CurrentDocument.FileInfo != null
                    && DocumentContainerArea.Instance.CurrentDocument.FileInfo.FullName.Equals(this.experimentImageDocuments[0]))
                {
                    result = new ZenImage(DocumentContainerArea.Instance.CurrentDocument as ImageDocument);
                }
                else
                {
                    // re-open the image from disk. We don't add it to the data set.
                    ImageDocument image = new ImageDocument();
                    image.Open(this.experimentImageDocuments[0]);
                    result = new ZenImage(image);
                }
            }
            return result;
        }

        /// <summary>
        /// Stop continuous acquisition of the active camera.
        /// </summary>
        protected void StopContinuousInternal(bool interactive)
		{
			// Non-interactive calls have no effect.
			if (interactive)
			{
				InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StopContinuous"));
			} 
		}

        /// <summary>
        /// Stop continuous acquisition of the given experiment.
        /// </summary>
        /// <param name="ex">Experiment.</param>
        /// <param name="interactive"/>
        protected void StopExperimentContinuousInternal(HardwareExperiment ex, bool interactive)
        {
            if (interactive)
            {
                InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "StopContinuousForActiveExperiment", new object[] { ex }));
            }
        }

        /// <summary>
        /// Handles the Completed event of the OnActiveCameraAcquireSnapImageCompleted control.
        /// </summary>
		private void OnActiveCameraAcquireSnapImageCompleted(object sender, SingleImageEventArgs e)
		{
			// Reads the ActiveCamera property, so the handler detaches from whichever camera is
			// active now.
			Camera camera = this.ActiveCamera.Camera;
			if (camera != null)
			{
				ImageDocument imageDocument = e.ImageDocument;
				if (imageDocument != null)
				{
					// Bounds are recalculated before wrapping. When the event carries no document,
					// the wait is still released with resultImage left null, so the interactive
					// snap falls back to the direct route.
					imageDocument.RecalculateBounds();
					this.resultImage = new ZenImage();
                    this.resultImage.Core = imageDocument;
				}

				// Give signal that device was finished
				this.finishedEvent.Set();

				// Unregister event handler
				camera.AcquireSnapImageCompleted -= new EventHandler<SingleImageEventArgs>(this.OnActiveCameraAcquireSnapImageCompleted);
			}
		}

		#endregion
	}
}
