/*
 * Lets the user define regions of interest for a time-lapse experiment and keeps them in the
 * experiment's setup. A snapped image is wrapped in a definition document; when that document
 * closes, the ROI and background layers drawn on it are copied back into Setup. View, chart and
 * measurement choices made in the document are mirrored into the setup's physiology metadata as
 * they change, and background-correction choices are pushed into the owner's ratio settings. The
 * feature is available only with the license, an active time series and no Z-stack, regions, tiles
 * or panorama dimension; toggling these dimensions saves and restores IsActivated. A background
 * image comes from a short live run whose frames are averaged and saved, camera changes prompt the
 * user to discard stale reference images, and binning changes rescale the stored ROIs.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainerCollection = Zenlelio.Micro.Application.DocumentContainerCollection;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
#endregion

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	[DataContextEntry("PhysiologyROIViewModel")]
	public class PhysiologyROIViewModel : SetupViewModelBase
	{
		#region Private members

		/// <summary>
		/// Lower and upper bounds exposed to the count control; the BackgroundImageCount setter
		/// itself does not clamp to them.
		/// </summary>
		private const int DefaultMinBackgroundImageCount = 1;
		private const int DefaultMaxBackgroundImageCount = 10;
		/// <summary>
		/// IsActivated as it was when the time series was switched off, restored when it is
		/// switched on again; null means there is nothing to restore and is reset whenever the
		/// block or experiment changes.
		/// </summary>
		private bool? isActivatedBuffer;
		/// <summary>
		/// IsActivated saved when another dimension forced it off; it is recorded only when
		/// IsActivated was true, and it is restored once no other dimension is active.
		/// </summary>
		private bool? lastSetupState;
		/// <summary>
		/// Holds the answer to the "reuse ROIs from a previous session" prompt in AddNewSnapImage.
		/// </summary>
		private bool isSetupROIUsed = true;
		private bool isTimeSeriesActivated;
		private bool isAnyOtherDimensionActivated;
		private TransactedExperimentViewModel transactedExperimentViewModel;
		private bool isROIDefinitionValidated;
		private bool isPhysiologyROIDefinitionOpen;
		/// <summary>
		/// Document built from the snapped image, on which ROI and background layers are drawn;
		/// null whenever no definition is open.
		/// </summary>
		private PhysiologyDefinitionDocument physiologyDefinitionDocument;
		private DocumentContainer physiologyDefinitionDocumentContainer;
		/// <summary>
		/// Backing field written directly by OpenRoiDefinitionDocument, which clears it without
		/// raising the SnapImage notification.
		/// </summary>
		private ImageDocument snapImage;
		/// <summary>
		/// Viewer of the definition document's first view; it is refreshed when a document opens
		/// and on every metadata save, and it stays set after the document closes.
		/// </summary>
		private ImagePhysiologyViewModel viewModel;
		private bool isBackgroundImageDefined;
		private bool isBackgroundImageUsed;
		/// <summary>
		/// Number of time points for the background live run, 5 until the user changes it.
		/// </summary>
		private int backgroundImageCount = 5;
		/// <summary>
		/// Set by SetBackgroundImage, it sends the next open to the live run instead of a snap,
		/// keeps experiment XML out of the document, and marks the next reopened experiment image
		/// as the background series. OnBackgroundImageReopened and the Closing handler clear it.
		/// </summary>
		private bool isDocumentOpenedForBackgroundImageDefinition;
		/// <summary>
		/// Set by ClosePhysiologyROIDefinition just before it closes the container, so the Closing
		/// handler that this triggers does not harvest the layers a second time.
		/// </summary>
		private bool isPhysiologyDefinitionClosed;
		/// <summary>
		/// Ensures the stored display setting is merged into a running experiment's image only once
		/// per run; it is cleared when a run starts.
		/// </summary>
		private bool isChannelSettingMerged;
		/// <summary>
		/// True while a deferred camera-change prompt is queued, so a burst of camera property
		/// changes yields a single prompt.
		/// </summary>
		private bool isSuspending;
		private bool isDynamicsViewActivated;
		#endregion

		#region Constructors

		/// <summary>
		/// Setup may still be null here, in which case InitBackgroundImage returns early. The
		/// licensor subscription is never removed, so a later license change can still register or
		/// unregister the other handlers.
		/// </summary>
		public PhysiologyROIViewModel(TransactedExperimentViewModel owner)
		{
			OwnerViewModel = owner;

			transactedExperimentViewModel = owner;

			InitBackgroundImage();

			ZENLicensor.Instance.PropertyChanged += OnLicensorPropertyChanged;
			if (IsLicenseAvailable)
			{
				RegisterPropertyChangedEvents();
			}
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Background flags are re-read only when a different setup instance is assigned; assigning
		/// the same instance does nothing.
		/// </summary>
		public new PhysiologyROISetup Setup
		{
			get
			{
				return (PhysiologyROISetup)base.Setup;
			}
			set
			{
				if (base.Setup != value)
				{
					base.Setup = value;
					InitBackgroundImage();
				}
			}
		}

		public override string Information
		{
			get
			{
				return string.Empty;
			}
		}

		public override bool IsLicenseAvailable
		{
			get
			{
				return ZENLicensor.Instance.IsEnabledPhysiology;
			}
		}

		/// <summary>
		/// All three conditions must hold. For example, with the license present, a time series
		/// active and a Z-stack also active, the result is false.
		/// </summary>
		public bool IsFeatureAvailable
		{
			get
			{
				return IsLicenseAvailable && isTimeSeriesActivated && !isAnyOtherDimensionActivated;
			}
		}

		public bool IsToolWindowAvailable
		{
			get
			{
				return IsFeatureAvailable;
			}
		}

		/// <summary>
		/// The Closed and Closing handlers assign the backing field directly, so no change
		/// notification comes from those paths.
		/// </summary>
		public bool IsPhysiologyROIDefinitionOpen
		{
			get
			{
				return isPhysiologyROIDefinitionOpen;
			}
			private set
			{
				if (isPhysiologyROIDefinitionOpen != value)
				{
					isPhysiologyROIDefinitionOpen = value;
					OnPropertyChanged("IsPhysiologyROIDefinitionOpen");
				}
			}
		}

		/// <summary>
		/// Raises a notification on every assignment, even an unchanged one; this class assigns
		/// false whenever a harvested ROI layer is missing or has no elements.
		/// </summary>
		public bool IsROIDefinitionValidated
		{
			get
			{
				return isROIDefinitionValidated;
			}
			set
			{
				isROIDefinitionValidated = value;
				OnPropertyChanged("IsROIDefinitionValidated");
			}
		}

		public bool ShowPhysiologyROIDefinitionInfoTitle
		{
			get
			{
				return AcquisitionOptions.ShowPhysiologyROIDefinitionInfoTitle;
			}
			set
			{
				AcquisitionOptions.ShowPhysiologyROIDefinitionInfoTitle = value;
			}
		}

		public bool IsExperimentRunning
		{
			get
			{
				return transactedExperimentViewModel.IsExperimentRunning;
			}
		}

		public bool IsBackgroundImageDefined
		{
			get
			{
				return isBackgroundImageDefined;
			}
			set
			{
				if (isBackgroundImageDefined != value)
				{
					isBackgroundImageDefined = value;
					OnPropertyChanged("IsBackgroundImageDefined");
				}
			}
		}

		/// <summary>
		/// A change is written straight into the setup's measurement settings, so Setup must be
		/// non-null whenever the value actually changes.
		/// </summary>
		public bool IsBackgroundImageUsed
		{
			get
			{
				return isBackgroundImageUsed;
			}
			set
			{
				if (isBackgroundImageUsed != value)
				{
					isBackgroundImageUsed = value;
					Setup.PhysiologyMetadata.MeasurementSettings.IsBackgroundImageUsed = value;
					OnPropertyChanged("IsBackgroundImageUsed");
				}
			}
		}

		public string BackgroundImageCountToolTip
		{
			get
			{
				return Localizer.Instance.GetString("PhysiologyROIControl_BackgroundImageCount", "Background Image Count");
			}
		}

		/// <summary>
		/// Becomes the Duration of the time series in the live background run built by
		/// GetNewLiveImage.
		/// </summary>
		public int BackgroundImageCount
		{
			get
			{
				return backgroundImageCount;
			}
			set
			{
				if (backgroundImageCount != value)
				{
					backgroundImageCount = value;
					OnPropertyChanged("BackgroundImageCount");
				}
			}
		}

		public int MinBackgroundImageCount
		{
			get
			{
				return DefaultMinBackgroundImageCount;
			}
		}

		public int MaxBackgroundImageCount
		{
			get
			{
				return DefaultMaxBackgroundImageCount;
			}
		}

		/// <summary>
		/// The image is always stored, but listeners are notified only when its display setting has
		/// exactly two channels; a null or differently channelled image is stored without notice.
		/// </summary>
		internal ImageDocument SnapImage
		{
			get
			{
				return snapImage;
			}
			set
			{
				snapImage = value;
				if (snapImage != null && snapImage.Metadata.DisplaySetting.Channels.Count == 2)
				{
					OnPropertyChanged("SnapImage");
				}
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Copies the drawn layers into Setup, saves the view settings and closes the definition
		/// container. Without a document, the ROI definition is marked not validated. The method
		/// always returns true.
		/// </summary>
		public bool ClosePhysiologyROIDefinition()
		{
			if (physiologyDefinitionDocument != null)
			{
				// CreateLayer returns null when the document has no layers, so a missing layer and
				// an empty layer both count as no ROI defined.
				GraphicLayer roiLayer = CreateLayer(GraphicLayerUsage.Interaction);
				if (roiLayer != null && roiLayer.Elements.Count != 0)
				{
					SetElementUniqueName(roiLayer);
				}
				else
				{
					IsROIDefinitionValidated = false;
				}

				// The background layer is stored even when it is null or empty, which replaces any
				// earlier background layer in Setup.
				GraphicLayer backgroundLayer = CreateLayer(GraphicLayerUsage.MarkedPixel);
				SetElementUniqueName(backgroundLayer);

				Setup.PhysiologyROILayer = roiLayer;
				Setup.PhysiologyBackgroundLayer = backgroundLayer;

				// Runs before the container closes because it reads the current viewer's chart and
				// view state.
				SaveAppliancesPhysiologyMetadata();

				// In case we snap in a the binning, we have to scale the ROI to the current graphic scale (with 1 by default)
				// In case of a snap live setup, we save the graphic scale and perform the scaling of the ROIs during the live image acquisition
				Setup.GraphicScale = GetGraphicScaleFromCameraBinning();

				// The container is closed through the area only while it still belongs to a
				// collection. The flag is set first so that the Closing handler this triggers
				// skips a second call back into this method.
				DocumentContainerCollection containerCollection = DocumentContainerArea.Instance.CollectionFromContainer(physiologyDefinitionDocumentContainer);
				if (containerCollection != null)
				{
					isPhysiologyDefinitionClosed = true;
					DocumentContainerArea.Instance.CloseItem(physiologyDefinitionDocumentContainer);
				}
			}
			else
			{
				IsROIDefinitionValidated = false;
			}
			// Both branches end here, so the open state is cleared even when no document existed.
			IsPhysiologyROIDefinitionOpen = false;

			return true;
		}

		/// <summary>
		/// The flag must be set before the open call because OpenNewPhysiologyDefinitionDocument
		/// branches on it. Ratio calculation stays off during the background run until
		/// OnBackgroundImageReopened switches it back on.
		/// </summary>
		public void SetBackgroundImage()
		{
			isDocumentOpenedForBackgroundImageDefinition = true;
			EnableRatioCalculation(false);
			OpenNewPhysiologyDefinitionDocument();
		}

		/// <summary>
		/// Nothing happens without a hardware experiment; an invalid experiment is reported through
		/// the event log instead of opening a definition.
		/// </summary>
		public void ShowPhysiologyDefinition()
		{
			if (transactedExperimentViewModel.ExperimentViewModel.HardwareExperiment != null)
			{
				string validationMessage = transactedExperimentViewModel.ExperimentViewModel.HardwareExperiment.Validate();
				if (string.IsNullOrEmpty(validationMessage))
				{
					OpenNewPhysiologyDefinitionDocument();
				}
				else
				{
					ShowValidationMessage(validationMessage);
				}
			}
		}

		public bool IsPhysiologyDefinitionActive()
		{
			return isPhysiologyROIDefinitionOpen;
		}

		/// <summary>
		/// The option is changed only when the user confirms the question dialog.
		/// </summary>
		public void HidePhysiologyROIDefinitionInfoTitle()
		{
			if (AskToHideInfoTitle())
			{
				ShowPhysiologyROIDefinitionInfoTitle = false;
			}
		}

		public void AddNewSnapImage(ImageDocument snapImageDocument)
		{
			AddNewSnapImage(snapImageDocument, string.Empty);
		}

		/// <summary>
		/// First harvests layers from any previous definition document into Setup, then replaces
		/// that document with one wrapping the new snap. It offers to reuse stored ROIs, attaches
		/// metadata and close handlers, and starts listening to the new viewer's sub-models.
		/// </summary>
		public void AddNewSnapImage(ImageDocument snapImageDocument, string experimentImageFileName)
		{
			// The layers of the outgoing document are saved before it is replaced; otherwise ROIs
			// drawn since the last save would be lost.
			if (physiologyDefinitionDocument != null)
			{
				GraphicLayer roiLayer = CreateLayer(GraphicLayerUsage.Interaction);
				if (roiLayer == null || roiLayer.Elements.Count == 0)
				{
					IsROIDefinitionValidated = false;
				}

				GraphicLayer backgroundLayer = CreateLayer(GraphicLayerUsage.MarkedPixel);

				Setup.PhysiologyROILayer = roiLayer;
				Setup.PhysiologyBackgroundLayer = backgroundLayer;

				SaveAppliancesPhysiologyMetadata();
			}

			// The old container is closed while its handlers are still attached, so its own
			// Closing logic runs before the new document takes its place.
			if (IsPhysiologyROIDefinitionOpen && physiologyDefinitionDocumentContainer != null)
			{
				DocumentContainerArea.Instance.CloseItem(physiologyDefinitionDocumentContainer);
				IsPhysiologyROIDefinitionOpen = false;
			}

			physiologyDefinitionDocument = new PhysiologyDefinitionDocument(snapImageDocument);

			// The user is asked only when Setup holds at least one non-empty ROI or background
			// layer from earlier.
			if ((Setup.PhysiologyROILayer != null && !Setup.PhysiologyROILayer.IsEmpty) ||
				(Setup.PhysiologyBackgroundLayer != null && !Setup.PhysiologyBackgroundLayer.IsEmpty))
			{
				MessageBoxResult result = ExtendedMessageBox.Show(
					System.Windows.Application.Current.MainWindow,
					string.Format("The experiment {0} contains a set of ROIs from a previous session. Would you like to reuse these ROIs in the current session?", HardwareExperiment.Name),
					ApplicationInfo.Instance.Title,
					MessageBoxButton.YesNo,
					MessageBoxImage.Question);

				if (result == MessageBoxResult.Yes)
				{
					isSetupROIUsed = true;

					if (Setup.PhysiologyROILayer != null && !Setup.PhysiologyROILayer.IsEmpty)
					{
						// Stored elements are copied into the new document's layer. When the
						// document has no layers at all, CreateLayer returns null and the setup's
						// own layer object is added instead.
						GraphicLayer roiLayer = CreateLayer(GraphicLayerUsage.Interaction);
						if (roiLayer != null)
						{
							foreach (GraphicElement ge in Setup.PhysiologyROILayer.Elements)
							{
								roiLayer.Elements.Add(ge);
							}
						}
						else
						{
							// Physiology definition document metadata doesn't has a layer. In this case we add the layer to the document.
							physiologyDefinitionDocument.Metadata.Layers.Add(Setup.PhysiologyROILayer);
						}
					}

					if (Setup.PhysiologyBackgroundLayer != null && !Setup.PhysiologyBackgroundLayer.IsEmpty)
					{
						GraphicLayer backgroundLayer = CreateLayer(GraphicLayerUsage.MarkedPixel);
						if (backgroundLayer != null)
						{
							foreach (GraphicElement ge in Setup.PhysiologyBackgroundLayer.Elements)
							{
								backgroundLayer.Elements.Add(ge);
							}
						}
						else
						{
							// Physiology definition document metadata doesn't has a layer. In this case we add the layer to the document.
							physiologyDefinitionDocument.Metadata.Layers.Add(Setup.PhysiologyBackgroundLayer);
						}
					}
				}
				else
				{
					// On No, stored elements are not copied. The background ROI flag is cleared
					// and any ROI-based ratio correction falls back to None, because no background
					// ROI exists any more.
					isSetupROIUsed = false;
					transactedExperimentViewModel.RatioViewModel.IsBackgroundROIDefined = false;
					if (!transactedExperimentViewModel.RatioViewModel.IsBackgroundROIDefined
						&& transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi)
					{
						transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.None;
					}
				}
			}

			// The document's "Physiology:1" appliance receives a clone of the setup's physiology
			// metadata; SaveAppliancesPhysiologyMetadata later copies the viewer's state back into
			// Setup.
			Appliance appliancesPhysiologyMetadata = physiologyDefinitionDocument.Metadata.Appliances.Open("Physiology:1");
			appliancesPhysiologyMetadata.Data.PhysiologyMetadata = Setup.PhysiologyMetadata.Clone();

			MetadataStore metadataStore = physiologyDefinitionDocument.Metadata;
			IXStorage experimentStorage = metadataStore.Storage.GetElement("Experiment");
			// The active experiment is embedded as XML only when a ratio reference image is
			// defined, the document is not for a background run, and no Experiment element is
			// present yet.
			if (transactedExperimentViewModel.RatioViewModel.Setup.IsRatioReferenceImageDefined && !isDocumentOpenedForBackgroundImageDefinition)
			{
				IXPersistable experiment = ExperimentManager.Instance.ActiveExperiment;
				if (experimentStorage == null && experiment != null)
				{
					IXStorage childStorage = metadataStore.Storage.AddElement("Experiment");
					experiment.SaveToXml(childStorage);
				}
			}
			// Closing is subscribed before the document is added to the area so that every close
			// path reaches the teardown handlers.
			physiologyDefinitionDocument.Closing += PhysiologyDefinitionDocument_Closing;
			physiologyDefinitionDocumentContainer = DocumentContainerArea.Instance.Add(physiologyDefinitionDocument);
			physiologyDefinitionDocumentContainer.Closed += PhysiologyDefinitionDocumentContainer_Closed;
			IsPhysiologyROIDefinitionOpen = true;

			// The first view's viewer is used only if it is an ImagePhysiologyViewModel; the table
			// display is turned off and the ratio view is aligned with the current ratio
			// activation.
			if (physiologyDefinitionDocumentContainer != null)
			{
				if (physiologyDefinitionDocumentContainer.ViewInfos[0].Viewer is ImagePhysiologyViewModel)
				{
					viewModel = physiologyDefinitionDocumentContainer.ViewInfos[0].Viewer as ImagePhysiologyViewModel;
					viewModel.DataSplitDisplayViewModel.IsTableDisplayEnabled = false;
					OnRatioSetupActivated(transactedExperimentViewModel.RatioViewModel.Setup.IsActivated);
				}
			}

			// These five objects feed OnObservedObjectPropertyChanged; both close handlers stop
			// listening to the same five.
			StartListening(viewModel);
			StartListening(viewModel.DataSplitDisplayViewModel);
			StartListening(viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel);
			StartListening(viewModel.PhysiologyMeasurementViewModel);
			StartListening(viewModel.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator);
		}

		/// <summary>
		/// Dispatches on the sender's type: view, display and chart changes are persisted into
		/// Setup, measurement changes are also mirrored into the owner's ratio settings, and
		/// overlay or background-image changes save the corresponding layer at once.
		/// </summary>
		protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnObservedObjectPropertyChanged(sender, e);

			if (sender is ImagePhysiologyViewModel)
			{
				switch (e.PropertyName)
				{
					case "ViewMode":
						SaveAppliancesPhysiologyMetadata();
						break;
				}
			}
			else if (sender is DataSplitDisplayViewModel)
			{
				switch (e.PropertyName)
				{
					case "FollowAcquisition":
					case "IsTimeLineViewVisible":
					case "IsRatioViewVisible":
					case "IsMarkerSwitchVisible":
						SaveAppliancesPhysiologyMetadata();
						break;
				}
			}
			else if (sender is PhysiologyMeasurementViewModel)
			{
				PhysiologyMeasurementViewModel physiologyMeasurementViewModel = sender as PhysiologyMeasurementViewModel;
				switch (e.PropertyName)
				{
					case "SelectedFeatureName":
						SaveAppliancesPhysiologyMetadata();
						break;

					// Maps NoCorrection to None, Constant to Constant and RoiBased to ROI. Any
					// other mode, such as ImageBased, leaves the ratio correction as it was, but
					// the metadata is still saved.
					case "BackgroundCorrectionMode":
						switch (physiologyMeasurementViewModel.BackgroundCorrectionMode)
						{
							case PhysiologyCorrectionMode.NoCorrection:
								transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.None;
								break;

							case PhysiologyCorrectionMode.Constant:
								transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.ConstantIntegerValue;
								break;

							case PhysiologyCorrectionMode.RoiBased:
								transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.Roi;
								break;
						}
						SaveAppliancesPhysiologyMetadata();
						break;

					// The constant background is passed on only while the ratio correction is
					// Constant. The cast drops any fraction, so 102.7 becomes 102 for both
					// channels.
					case "BackgroundValue":
						if (transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.ConstantIntegerValue)
						{
							int backgroundValue = (int)physiologyMeasurementViewModel.BackgroundValue;

							transactedExperimentViewModel.RatioViewModel.BackgroundCorrectionChannel1 = backgroundValue;
							transactedExperimentViewModel.RatioViewModel.BackgroundCorrectionChannel2 = backgroundValue;
						}
						SaveAppliancesPhysiologyMetadata();
						break;

					// Any overlay edit stores the ROI layer in Setup immediately instead of
					// waiting for the document to close.
					case "PhysiologyOverlay":
						SaveRoiLayer();
						break;

					// When the background ROI disappears, ROI-based ratio correction cannot apply
					// and falls back to None.
					case "IsBackgroundRoiDefined":
						transactedExperimentViewModel.RatioViewModel.IsBackgroundROIDefined = physiologyMeasurementViewModel.IsBackgroundRoiDefined;
						if (!transactedExperimentViewModel.RatioViewModel.IsBackgroundROIDefined
							&& transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi)
						{
							transactedExperimentViewModel.RatioViewModel.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.None;
						}
						break;
				}
			}
			else if (sender is PhysiologyMeasurementOperator)
			{
				switch (e.PropertyName)
				{
					case "BackgroundImage":
						SaveBackroundLayer();
						break;
				}
			}
			else if (sender is ChartSettingsViewModel)
			{
				// Every listed axis, unit or tick property change persists the whole chart state
				// into Setup.
				switch (e.PropertyName)
				{
					case "XAxisScalingType":
					case "YAxisLeftScalingType":
					case "XAxisMaxValue":
					case "XAxisMinValue":
					case "MinXAxisMaxValue":
					case "MaxXAxisMinValue":
					case "YAxisLeftMinValue":
					case "YAxisLeftMaxValue":
					case "YAxisMaxValue":
					case "MaxYAxisMinValue":
					case "XAxisUnitType":
					case "XAxisUnitItem":
					case "TickSettingType":
					case "TickSettingMinimum":
					case "TickSettingMinimumMin":
					case "TickSettingMinimumMax":
					case "TickSettingMajor":
					case "TickSettingMajorMin":
					case "TickSettingMajorMax":
						SaveAppliancesPhysiologyMetadata();
						break;
				}
			}
		}

		/// <summary>
		/// Takes the new experiment's physiology setup and re-evaluates availability. The buffers
		/// are nulled first so that states saved for the previous experiment are never restored
		/// into this one.
		/// </summary>
		protected override void OnHardwareExperimentChanged()
		{
			if (this.HardwareExperiment != null)
			{
				AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
					Setup = (PhysiologyROISetup)acquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup));
					TimeSeriesSetup timeSeriesSetup = (TimeSeriesSetup)acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
					// The buffer is reset before the call, so a time series that is off now
					// records the present IsActivated, while one that is on restores nothing.
					isActivatedBuffer = null;
					SetTimeSeriesDependencies(timeSeriesSetup != null ? timeSeriesSetup.IsActivated : false);
					lastSetupState = null;
					SetAnyOtherDimensionDependencies(acquisitionBlock);
				}
			}
		}

		/// <summary>
		/// Block or setup changes repeat the setup re-evaluation. IsActivated events are routed by
		/// the setup that raised them, camera exposure, frame or device changes queue a prompt
		/// about stale images, and binning changes rescale ROIs.
		/// </summary>
		protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) || e.PropertyName.Equals("PhysiologyROISetup", StringComparison.Ordinal))
			{
				AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
					Setup = (PhysiologyROISetup)acquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup));
					TimeSeriesSetup timeSeriesSetup = (TimeSeriesSetup)acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
					isActivatedBuffer = null;
					SetTimeSeriesDependencies(timeSeriesSetup != null ? timeSeriesSetup.IsActivated : false);
					lastSetupState = null;
					SetAnyOtherDimensionDependencies(acquisitionBlock);
				}
			}

			else if (e.PropertyName.Equals("IsActivated", StringComparison.Ordinal))
			{
				// Only routed events carry OriginalSource, which tells which setup toggled; plain
				// property-change events are ignored here.
				RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;
				if (args != null)
				{
					if (args.OriginalSource is TimeSeriesSetup)
					{
						SetTimeSeriesDependencies(((TimeSeriesSetup)args.OriginalSource).IsActivated);
					}
					else if (args.OriginalSource is RatioSetup)
					{
						bool isRatioSetupActivated = ((RatioSetup)args.OriginalSource).IsActivated;
						OnRatioSetupActivated(isRatioSetupActivated);
						if (isRatioSetupActivated)
						{
							// Turning ratio on re-validates the experiment, and any problem is
							// reported through the event log.
							string validationMessage = (sender as HardwareExperiment).Validate();
							if (!string.IsNullOrEmpty(validationMessage))
							{
								ShowValidationMessage(validationMessage);
								return;
							}
						}
					}
					else if (args.OriginalSource is ZStackSetup ||
						args.OriginalSource is RegionsSetup ||
						args.OriginalSource is TilesSetup ||
						args.OriginalSource is PanoramaSetup)
					{
						// Any toggle of Z-stack, regions, tiles or panorama re-evaluates whether
						// this feature must be switched off.
						AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
						if (acquisitionBlock != null)
						{
							SetAnyOtherDimensionDependencies(acquisitionBlock);
						}
					}
				}
			}
			else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
			{
				// do nothing
			}
			else if (e.PropertyName.Equals("Track_Channel_ExposureTime", StringComparison.Ordinal) ||
				e.PropertyName.Equals("AcquisitionModeCamera_Frame", StringComparison.Ordinal) ||
				e.PropertyName.Equals("Track_Channel_SelectedImagingDevice", StringComparison.Ordinal))
			{
				OnCameraPropertyChanged();
			}
			else if (e.PropertyName.Equals("AcquisitionModeCamera_Binning", StringComparison.Ordinal))
			{
				OnCameraBinningChanged();
			}
		}

		/// <summary>
		/// When activation changes, availability is re-announced and, if the tool window may show,
		/// the Dynamics view is brought forward.
		/// </summary>
		protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Setup_PropertyChanged(sender, e);

			if (e.PropertyName == "IsActivated")
			{
				OnPropertyChanged("IsToolWindowAvailable");
				if (IsToolWindowAvailable)
				{
					ActivateDynamicsView();
				}
			}
		}

		private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ShowPhysiologyROIDefinitionInfoTitle":
					OnPropertyChanged(e.PropertyName);
					break;
			}
		}

		/// <summary>
		/// Ignored while the feature is inactive. A run start clears the merge flag so the next
		/// run's image receives the stored display setting again.
		/// </summary>
		private void ExperimentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!IsActivated)
			{
				return;
			}

			if (e.PropertyName.Equals("IsExperimentRunning", StringComparison.Ordinal))
			{
				OnPropertyChanged("IsExperimentRunning");

				if ((sender as ExperimentManager).IsExperimentRunning)
				{
					isChannelSettingMerged = false;
				}

				// A run start also brings the Dynamics view forward.
				if (IsActivated && transactedExperimentViewModel.IsExperimentRunning)
				{
					ActivateDynamicsView();
				}
			}
			else if (e.PropertyName.Equals("FullImageName", StringComparison.Ordinal))
			{
				ActivateDynamicsView();
			}
			else if (e.PropertyName.Equals("ChannelCount", StringComparison.Ordinal) && transactedExperimentViewModel.IsExperimentRunning && (sender as ExperimentManager).ChannelCount > 0)
			{
				ActivateDynamicsView();
			}
		}

		/// <summary>
		/// Builds a two-paragraph question and returns true only when the user answers Yes.
		/// </summary>
		private bool AskToHideInfoTitle()
		{
			StringBuilder messageBuilder = new StringBuilder(Localizer.Instance.GetString("PhysiologyROIViewModel_HideInfoTitleQuestion", "Are you sure you want to hide the information title?"));
			messageBuilder.AppendLine();
			messageBuilder.AppendLine();
			messageBuilder.AppendLine(Localizer.Instance.GetString("PhysiologyROIViewModel_HideInfoTitleMessage", "The information title can be reactivated in the acquisition options at any time."));

			MessageBoxResult result = ExtendedMessageBox.Show(messageBuilder.ToString(), Localizer.Instance.GetString("PhysiologyROIViewModel_HideInfoTitleMessageTitle", "Hide Information Title"), MessageBoxButton.YesNo);
			return (result == MessageBoxResult.Yes);
		}

		/// <summary>
		/// Releases the definition document and container after the container closes. Afterwards
		/// CreateLayer returns null and SaveAppliancesPhysiologyMetadata does nothing until a new
		/// document opens.
		/// </summary>
		private void PhysiologyDefinitionDocumentContainer_Closed(object sender, EventArgs e)
		{
			if (physiologyDefinitionDocument != null)
			{
				physiologyDefinitionDocument.Closing -= PhysiologyDefinitionDocument_Closing;
				physiologyDefinitionDocument.Dispose();
				physiologyDefinitionDocument = null;
			}

			if (physiologyDefinitionDocumentContainer != null)
			{
				physiologyDefinitionDocumentContainer.Closed -= PhysiologyDefinitionDocumentContainer_Closed;
				physiologyDefinitionDocumentContainer.Dispose();
				physiologyDefinitionDocumentContainer = null;
			}

			isPhysiologyROIDefinitionOpen = false;

			StopListening(viewModel);
			StopListening(viewModel.DataSplitDisplayViewModel);
			StopListening(viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel);
			StopListening(viewModel.PhysiologyMeasurementViewModel);
			StopListening(viewModel.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator);
		}

		/// <summary>
		/// When the user closes the document directly, the flag is false, so
		/// ClosePhysiologyROIDefinition harvests the layers first. When the close started there,
		/// the flag is true and harvesting is skipped. The container is detached here but not
		/// disposed, and all open-state flags are reset.
		/// </summary>
		private void PhysiologyDefinitionDocument_Closing(object sender, DocumentCloseEventArgs e)
		{
			if (!isPhysiologyDefinitionClosed)
			{
				ClosePhysiologyROIDefinition();
			}

			if (physiologyDefinitionDocument != null)
			{
				physiologyDefinitionDocument.Closing -= PhysiologyDefinitionDocument_Closing;
				physiologyDefinitionDocument.Dispose();
				physiologyDefinitionDocument = null;
			}

			if (physiologyDefinitionDocumentContainer != null)
			{
				physiologyDefinitionDocumentContainer.Closed -= PhysiologyDefinitionDocumentContainer_Closed;
				physiologyDefinitionDocumentContainer = null;
			}

			isPhysiologyROIDefinitionOpen = false;
			isDocumentOpenedForBackgroundImageDefinition = false;
			isPhysiologyDefinitionClosed = false;

			StopListening(viewModel);
			StopListening(viewModel.DataSplitDisplayViewModel);
			StopListening(viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel);
			StopListening(viewModel.PhysiologyMeasurementViewModel);
			StopListening(viewModel.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator);
		}

		/// <summary>
		/// The parameter shadows the field, hence the explicit this. Trace: with IsActivated true,
		/// switching the time series off stores true and deactivates; switching it back on restores
		/// true.
		/// </summary>
		private void SetTimeSeriesDependencies(bool isTimeSeriesActivated)
		{
			this.isTimeSeriesActivated = isTimeSeriesActivated;
			OnPropertyChanged("IsFeatureAvailable");
			OnPropertyChanged("IsToolWindowAvailable");

			if (this.isTimeSeriesActivated)
			{
				if (isActivatedBuffer.HasValue)
				{
					IsActivated = isActivatedBuffer.Value;
				}
			}
			else
			{
				isActivatedBuffer = IsActivated;
				IsActivated = false;
			}
		}

		/// <summary>
		/// Trace: IsActivated true and tiles turned on gives lastSetupState true and IsActivated
		/// false; tiles off again with no other dimension active restores IsActivated to true.
		/// </summary>
		private void SetAnyOtherDimensionDependencies(AcquisitionBlock acquisitionBlock)
		{
			ZStackSetup zStackSetup = (ZStackSetup)acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup));
			RegionsSetup regionsSetup = (RegionsSetup)acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup));
			TilesSetup tilesSetup = (TilesSetup)acquisitionBlock.GetDimensionSetup(typeof(TilesSetup));
			PanoramaSetup panoramaSetup = (PanoramaSetup)acquisitionBlock.GetDimensionSetup(typeof(PanoramaSetup));

			// A setup that is absent from the block counts as inactive.
			isAnyOtherDimensionActivated = (zStackSetup != null && zStackSetup.IsActivated ||
				regionsSetup != null && regionsSetup.IsActivated ||
				tilesSetup != null && tilesSetup.IsActivated ||
				panoramaSetup != null && panoramaSetup.IsActivated);

			OnPropertyChanged("IsFeatureAvailable");
			OnPropertyChanged("IsToolWindowAvailable");

			if (isAnyOtherDimensionActivated)
			{
				if (IsActivated)
				{
					lastSetupState = IsActivated;
					IsActivated = false;
				}
			}
			else
			{
				if (lastSetupState.HasValue)
				{
					IsActivated = (bool)lastSetupState;
					lastSetupState = null;
				}
			}
		}

		/// <summary>
		/// Does nothing while no definition viewer exists. Activation builds and initialises the
		/// ratio image view and hands the ratio setup to the measurement model; in either case the
		/// ratio view and chart visibility follow the flag and are stored in Setup.
		/// </summary>
		private void OnRatioSetupActivated(bool isRatioSetupActivated)
		{
			if (viewModel != null)
			{
				if (isRatioSetupActivated)
				{
					viewModel.ImageSplitChannelViewModel.CreateRatioImageView();
					viewModel.RaisePropertyChanged("ViewMode");
					viewModel.ImageSplitChannelViewModel.RatioSetup = transactedExperimentViewModel.RatioViewModel.Setup;
					viewModel.ImageSplitChannelViewModel.InitializeRatioImage();

					viewModel.PhysiologyMeasurementViewModel.IsBackgroundRoiDefined = transactedExperimentViewModel.RatioViewModel.Setup.IsBackgroundROIDefined;
					viewModel.PhysiologyMeasurementViewModel.RatioSetup = transactedExperimentViewModel.RatioViewModel.Setup;
				}
				viewModel.DataSplitDisplayViewModel.IsRatioViewVisible = isRatioSetupActivated;
				viewModel.DataSplitDisplayViewModel.IsRatioChartVisible = isRatioSetupActivated;
				Setup.PhysiologyMetadata.ViewMode.ShowRatioView = isRatioSetupActivated;
			}
		}

		/// <summary>
		/// Closes any open definition, then detaches the old handlers so that disposing or
		/// replacing the old document cannot fire teardown into the new session. It then either
		/// snaps, for an ROI definition, or starts the live background run.
		/// </summary>
		private void OpenNewPhysiologyDefinitionDocument()
		{
			if (IsPhysiologyROIDefinitionOpen)
			{
				if (physiologyDefinitionDocument != null)
				{
					// The close runs while the handlers are still attached, so the Closing handler
					// harvests layers and clears the document before the detach below.
					DocumentContainerArea.Instance.CloseItem(physiologyDefinitionDocument);
				}
				IsPhysiologyROIDefinitionOpen = false;
			}

			if (physiologyDefinitionDocument != null)
			{
				physiologyDefinitionDocument.Closing -= PhysiologyDefinitionDocument_Closing;
			}

			if (physiologyDefinitionDocumentContainer != null)
			{
				physiologyDefinitionDocumentContainer.Closed -= PhysiologyDefinitionDocumentContainer_Closed;
			}
			ImageDocument currentDoc = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
			if (!isDocumentOpenedForBackgroundImageDefinition)
			{
				OpenRoiDefinitionDocument(currentDoc);
			}
			else
			{
				OpenBackgrundDefinitionDocument(currentDoc);
			}
		}

		/// <summary>
		/// Only requests a snap through the owner; the definition document itself is built by
		/// AddNewSnapImage from a snapped image. The open flag is raised before any document
		/// exists.
		/// </summary>
		private void OpenRoiDefinitionDocument(ImageDocument currentDoc)
		{
			snapImage = null;

			IsPhysiologyROIDefinitionOpen = true;
			GetNewSnapImage();
		}

		/// <summary>
		/// Marks the definition as open and starts the live run whose frames are averaged into the
		/// background image.
		/// </summary>
		private void OpenBackgrundDefinitionDocument(ImageDocument currentDoc)
		{
			IsPhysiologyROIDefinitionOpen = true;
			GetNewLiveImage();
		}

		/// <summary>
		/// Brings the current container's Dynamics view to the front, but only for a real
		/// experiment image: the saved background image and the ratio reference image are excluded
		/// by name, and the image must have valid X and Y bounds. The stored ROI metadata is
		/// attached before switching.
		/// </summary>
		private void ActivateDynamicsView()
		{
			DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
			if (container != null && container.ViewInfos.Contains("Dynamics"))
			{
				ViewInfo viewInfo = container.ViewInfos["Dynamics"];
				if (viewInfo != null && container.ViewInfos.CurrentItem != viewInfo)
				{
					ImageDocument imageDocument = viewInfo.Document as ImageDocument;
					if (imageDocument != null && imageDocument.Name != Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName
						&& imageDocument.Name != transactedExperimentViewModel.RatioViewModel.Setup.RatioReferenceImageName
						&& imageDocument.Bounds.ValidX && imageDocument.Bounds.ValidY)
					{
						AddMetadata(imageDocument);

						container.ViewInfos.CurrentItem = viewInfo;
					}
				}
			}
		}

		/// <summary>
		/// Attaches a clone of the setup's layers only where the image has none of that usage yet,
		/// and creates the "Physiology:1" appliance only if it is missing, so earlier document
		/// content is never overwritten. It then merges channel display settings and embeds or
		/// removes experiment XML.
		/// </summary>
		private void AddMetadata(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}

			PhysiologyROISetup physiologyROISetup = Setup.Clone() as PhysiologyROISetup;
			GraphicLayerCollection roiLayer = imageDocument.Metadata.Layers.FindLayers(GraphicLayerUsage.Interaction.ToString());
			GraphicLayerCollection backgroundLayer = imageDocument.Metadata.Layers.FindLayers(GraphicLayerUsage.MarkedPixel.ToString());
			if (roiLayer == null || roiLayer.Count == 0)
			{
				imageDocument.Metadata.Layers.Add(physiologyROISetup.PhysiologyROILayer);
			}
			if (backgroundLayer == null || backgroundLayer.Count == 0)
			{
				imageDocument.Metadata.Layers.Add(physiologyROISetup.PhysiologyBackgroundLayer);
			}

			ApplianceCollection appliancesMetadata = imageDocument.Metadata.Appliances;
			string instanceName = "Physiology:1";
			Appliance appliancesPhysiologyMetadata = appliancesMetadata.Find(instanceName);
			if (appliancesPhysiologyMetadata == null)
			{
				appliancesPhysiologyMetadata = appliancesMetadata.Open(instanceName);
				appliancesPhysiologyMetadata.Data.PhysiologyMetadata = physiologyROISetup.PhysiologyMetadata;
			}

			MergeChannelSettings(imageDocument.Metadata.DisplaySetting);

			IXStorage experimentStorage = imageDocument.Metadata.Storage.GetElement("Experiment");
			// Same rule as in AddNewSnapImage: experiment XML goes in only with a defined ratio
			// reference image outside a background run. Otherwise any existing XML is removed and
			// the appliance's background image name is cleared.
			if (transactedExperimentViewModel.RatioViewModel.Setup.IsRatioReferenceImageDefined && !isDocumentOpenedForBackgroundImageDefinition)
			{
				IXPersistable experiment = ExperimentManager.Instance.ActiveExperiment;
				if (experimentStorage == null && experiment != null)
				{
					IXStorage childStorage = imageDocument.Metadata.Storage.AddElement("Experiment");
					experiment.SaveToXml(childStorage);
				}
			}
			else
			{
				if (experimentStorage != null)
				{
					imageDocument.Metadata.Storage.RemoveElement("Experiment");
				}
				appliancesPhysiologyMetadata.Data.PhysiologyMetadata.MeasurementSettings.BackgroundImageName = string.Empty;
			}
		}

		/// <summary>
		/// Returns the document behind the current container's Dynamics view, or null when there is
		/// no container, no such view or the document is not an image.
		/// </summary>
		private ImageDocument GetCurrentImageFromDynamicsView()
		{
			DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
			if (container != null && container.ViewInfos.Contains("Dynamics"))
			{
				ViewInfo viewInfo = container.ViewInfos["Dynamics"];
				if (viewInfo != null)
				{
					return viewInfo.Document as ImageDocument;
				}
			}

			return null;
		}

		/// <summary>
		/// Merges only once per run, and only when the Dynamics image already has as many channels
		/// as the experiment. For example, a two-channel experiment whose image still reports one
		/// channel is skipped and retried on the next reopen.
		/// </summary>
		private void MergeChannelSettings()
		{
			if (isChannelSettingMerged || Setup == null || Setup.PhysiologyMetadata == null || !Setup.PhysiologyMetadata.HasDisplaySetting)
			{
				return;
			}

			ImageDocument documentImageFromDynamicsView = GetCurrentImageFromDynamicsView();
			if (documentImageFromDynamicsView != null && documentImageFromDynamicsView.Metadata.HasDisplaySetting && documentImageFromDynamicsView.Metadata.DisplaySetting.Channels.Count == ExperimentManager.Instance.ChannelCount)
			{
				isChannelSettingMerged = MergeChannelSettings(documentImageFromDynamicsView.Metadata.DisplaySetting);
			}
		}

		/// <summary>
		/// Returns true only when a merge was performed. AddMetadata ignores the result, so the
		/// per-run flag changes only through the parameterless overload.
		/// </summary>
		private bool MergeChannelSettings(DisplaySetting displaySetting)
		{
			if (isChannelSettingMerged || displaySetting == null || Setup == null || Setup.PhysiologyMetadata == null || !Setup.PhysiologyMetadata.HasDisplaySetting)
			{
				return false;
			}
			displaySetting.MergeByName(Setup.PhysiologyMetadata.DisplaySetting, false);

			return true;
		}
		private void GetNewSnapImage()
		{
			transactedExperimentViewModel.StartSnap();
		}

		/// <summary>
		/// Runs a modified clone of the experiment, leaving the user's own settings untouched: it
		/// is not segmented, each hardware setting passes through the two HardwareSettingHelper
		/// adaptations, and the time series is reshaped. The cast and the missing null check rely
		/// on the current block being an AcquisitionBlock with a time series setup.
		/// </summary>
		private void GetNewLiveImage()
		{
			HardwareExperiment hardwareExperimentSnap = (HardwareExperiment)this.HardwareExperiment.Clone();
			hardwareExperimentSnap.IsSegmented = false;

			foreach (HardwareSetting hardwareSetting in hardwareExperimentSnap.HardwareSettingsPool)
			{
				HardwareSettingHelper.AdaptSettingToPreventLight(hardwareSetting);
				HardwareSettingHelper.AdaptSettingToPreventIncubation(hardwareSetting);
			}

			AcquisitionBlock acquisitionBlock = (AcquisitionBlock)hardwareExperimentSnap.CurrentExperimentBlock;
			TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
			// Duration becomes BackgroundImageCount in TimeUnitExtended.Ticks, fixed rather than
			// as long as possible, at the minimum interval in seconds; with the default count that
			// is 5 Ticks.
			timeSeriesSetup.DurationUnit = TimeUnitExtended.Ticks;
			timeSeriesSetup.Duration = BackgroundImageCount;
			timeSeriesSetup.IsLongAsPossible = false;
			timeSeriesSetup.Interval = timeSeriesSetup.MinInterval;
			timeSeriesSetup.IntervalUnit = TimeUnit.s;
			transactedExperimentViewModel.StartExperiment(hardwareExperimentSnap);
		}

		/// <summary>
		/// Stores the definition document's ROI layer in Setup, giving unnamed elements unique
		/// names; a missing or empty layer marks the definition as not validated.
		/// </summary>
		private void SaveRoiLayer()
		{
			GraphicLayer roiLayer = CreateLayer(GraphicLayerUsage.Interaction);
			if (roiLayer != null && roiLayer.Elements.Count != 0)
			{
				SetElementUniqueName(roiLayer);
			}
			else
			{
				IsROIDefinitionValidated = false;
			}

			Setup.PhysiologyROILayer = roiLayer;
		}

		/// <summary>
		/// Stores the marked-pixel layer in Setup; it may be null when the document has no layers.
		/// </summary>
		private void SaveBackroundLayer()
		{
			GraphicLayer backgroundLayer = CreateLayer(GraphicLayerUsage.MarkedPixel);
			SetElementUniqueName(backgroundLayer);
			Setup.PhysiologyBackgroundLayer = backgroundLayer;
		}

		/// <summary>
		/// Copies the viewer's view mode, chart axes and ticks, measurement feature, correction
		/// mode, constant background and a clone of the image's display setting into Setup's
		/// physiology metadata. Enum values are stored as strings. Without a definition container
		/// this does nothing.
		/// </summary>
		private void SaveAppliancesPhysiologyMetadata()
		{
			if (physiologyDefinitionDocumentContainer != null)
			{
				if (physiologyDefinitionDocumentContainer.ViewInfos[0].Viewer is ImagePhysiologyViewModel)
				{
					viewModel = physiologyDefinitionDocumentContainer.ViewInfos[0].Viewer as ImagePhysiologyViewModel;
				}

				AppliancesPhysiologyMetadata appliancesPhysiologyMetadata = Setup.PhysiologyMetadata;
				appliancesPhysiologyMetadata.ViewMode.Mode = viewModel.ViewMode.ToString();
				appliancesPhysiologyMetadata.ViewMode.FollowAcquisition = viewModel.DataSplitDisplayViewModel.FollowAcquisition;
				appliancesPhysiologyMetadata.ViewMode.ShowTimeLineView = viewModel.DataSplitDisplayViewModel.IsTimeLineViewVisible;
				appliancesPhysiologyMetadata.ViewMode.ShowRatioView = viewModel.DataSplitDisplayViewModel.IsRatioViewVisible;
				appliancesPhysiologyMetadata.ViewMode.ShowMarkerSwitch = viewModel.DataSplitDisplayViewModel.IsMarkerSwitchVisible;

				appliancesPhysiologyMetadata.ChartSettings.XAxisUnitType = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnitType.ToString();
				appliancesPhysiologyMetadata.ChartSettings.XAxisUnit = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnitItem.Text;
				appliancesPhysiologyMetadata.ChartSettings.XAxisScalingType = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisScalingType.ToString();
				appliancesPhysiologyMetadata.ChartSettings.YAxisScalingType = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftScalingType.ToString();
				appliancesPhysiologyMetadata.ChartSettings.XAxisMaxValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMaxValue;
				appliancesPhysiologyMetadata.ChartSettings.XAxisMinValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMinValue;
				appliancesPhysiologyMetadata.ChartSettings.MaxXAxisMinValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.MaxXAxisMinValue;
				appliancesPhysiologyMetadata.ChartSettings.YAxisMaxValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMaxValue;
				appliancesPhysiologyMetadata.ChartSettings.YAxisMinValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMinValue;
				appliancesPhysiologyMetadata.ChartSettings.MaxYAxisMinValue = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.MaxYAxisMinValue;
				appliancesPhysiologyMetadata.ChartSettings.TickSettingType = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingType.ToString();
				appliancesPhysiologyMetadata.ChartSettings.TickSettingMajor = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMajor;
				appliancesPhysiologyMetadata.ChartSettings.TickSettingMajorMin = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMajorMin;
				appliancesPhysiologyMetadata.ChartSettings.TickSettingMinimum = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMinimum;
				appliancesPhysiologyMetadata.ChartSettings.TickSettingMinimumMin = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMinimumMin;
				appliancesPhysiologyMetadata.ChartSettings.TickSettingMinimumMax = viewModel.DataSplitDisplayViewModel.ChartSettingsViewModel.TickSettingMinimumMax;

				appliancesPhysiologyMetadata.MeasurementSettings.FeatureMode = viewModel.PhysiologyMeasurementViewModel.SelectedFeatureName.ToString();
				appliancesPhysiologyMetadata.MeasurementSettings.CorrectionMode = viewModel.PhysiologyMeasurementViewModel.BackgroundCorrectionMode.ToString();
				appliancesPhysiologyMetadata.MeasurementSettings.ConstantBackgroundValue = viewModel.PhysiologyMeasurementViewModel.BackgroundValue;

				appliancesPhysiologyMetadata.DisplaySetting = (viewModel.Data as ImageDocument).Metadata.DisplaySetting.Clone();
			}
		}

		/// <summary>
		/// Only empty names are filled, so names survive repeated saves and one element keeps one
		/// GUID string across sessions.
		/// </summary>
		private void SetElementUniqueName(GraphicLayer layer)
		{
			if (layer == null)
			{
				return;
			}

			foreach (GraphicElement ge in layer.Elements)
			{
				if (string.IsNullOrEmpty(ge.UniqueName))
				{
					ge.UniqueName = Guid.NewGuid().ToString();
				}
			}
		}

		/// <summary>
		/// A setup element counts as already present if any current element shares its non-empty
		/// unique name, shares its Id or has an unchanged render geometry. Only elements matched by
		/// none of these are appended, each at most once.
		/// </summary>
		private void MergeElementsFromSetupLayer(GraphicLayer currentLayer, GraphicLayer setupLayer)
		{
			if (currentLayer == null || setupLayer == null)
			{
				return;
			}

			GraphicElementCollection newGraphicElementCollection = new GraphicElementCollection();
			foreach (GraphicElement setupGe in setupLayer.Elements)
			{
				bool isGeContainedInCurrentLayer = false;
				foreach (GraphicElement currentGe in currentLayer.Elements)
				{
					Geometry currentRenderGeometry = InteractiveMeasurementHelper.GetRenderGeometry(currentGe);
					Geometry setupRenderGeometry = InteractiveMeasurementHelper.GetRenderGeometry(setupGe);

					if (currentGe.UniqueName == setupGe.UniqueName && setupGe.UniqueName != String.Empty)
					{
						isGeContainedInCurrentLayer = true;
					}
					if (currentGe.Id == setupGe.Id)
					{
						isGeContainedInCurrentLayer = true;
					}
					if (!InteractiveMeasurementHelper.IsGeometryChanged(currentRenderGeometry, setupRenderGeometry))
					{
						isGeContainedInCurrentLayer = true;
					}
				}
				if (!isGeContainedInCurrentLayer && !newGraphicElementCollection.Contains(setupGe))
				{
					newGraphicElementCollection.Add(setupGe);
				}
			}

			foreach (GraphicElement ge in newGraphicElementCollection)
			{
				currentLayer.Elements.Add(ge);
			}
		}

		/// <summary>
		/// Returns null when there is no definition document or it has no layers; otherwise it gets
		/// the layer of that usage and names it after the usage on every call.
		/// </summary>
		private GraphicLayer CreateLayer(GraphicLayerUsage layerUsage)
		{
			if (physiologyDefinitionDocument == null || !physiologyDefinitionDocument.Metadata.HasLayers)
			{
				return null;
			}

			GraphicLayer roiLayer = physiologyDefinitionDocument.Metadata.Layers.EnsureLayer(layerUsage);
			roiLayer.Name = layerUsage.ToString();
			return roiLayer;
		}

		/// <summary>
		/// Coalesces a burst of camera changes: the first change queues one prompt at
		/// application-idle priority on the current thread's dispatcher, and later changes return
		/// until the prompt has run and cleared the flag.
		/// </summary>
		private void OnCameraPropertyChanged()
		{
			if (isSuspending)
			{
				return;
			}
			isSuspending = true;
			Dispatcher.CurrentDispatcher.BeginInvoke((ThreadStart)delegate
			{
				HandleCameraPropertyChanges();
				isSuspending = false;
			}, DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// Returns silently unless a background image or ratio reference image name is set, then
		/// asks whether to keep it. Yes keeps everything; No clears the names and background-image
		/// use and turns ImageBased correction into RoiBased.
		/// </summary>
		private void HandleCameraPropertyChanges()
		{
			bool isBackgroundImageNameDefined = !string.IsNullOrEmpty(Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName);
			bool isRatioReferenceImageNameDefined = (transactedExperimentViewModel.RatioViewModel.Setup != null) && !string.IsNullOrEmpty(transactedExperimentViewModel.RatioViewModel.Setup.RatioReferenceImageName);
			if (!isBackgroundImageNameDefined && !isRatioReferenceImageNameDefined)
			{
				return;
			}

			string messageKey = string.Empty;
			string messageDefaultValue = string.Empty;

			if (isBackgroundImageNameDefined && isRatioReferenceImageNameDefined)
			{
				messageKey = "PhysiologyROIViewModel_InvalidBackgroundImageAndRatioReferenceImage";
				messageDefaultValue = "The current background image and ratio reference image will be invalid due to camera setting changes! \n Would you like to use them yet ?";
			}
			else if (isBackgroundImageNameDefined)
			{
				messageKey = "PhysiologyROIViewModel_InvalidBackgroundImage";
				messageDefaultValue = "The current background image will be invalid due to camera setting changes! \n Would you like to use it yet ?";
			}
			else if (isRatioReferenceImageNameDefined)
			{
				messageKey = "PhysiologyROIViewModel_InvalidRatioReferenceImage";
				messageDefaultValue = "The current ratio reference image will be invalid due to camera setting changes! \n Would you like to use it yet ?";
			}

			MessageBoxResult result = ExtendedMessageBox.Show(
					Localizer.Instance.GetStringFormat(messageKey, messageDefaultValue),
					Localizer.Instance.GetString("PhysiologyROIViewModel_WarningTitle", "Warning"),
					MessageBoxButton.YesNo,
					MessageBoxImage.Question);

			if (result == MessageBoxResult.No)
			{
				// Cleared on No even when only the ratio reference image was defined.
				IsBackgroundImageDefined = false;

				if (isBackgroundImageNameDefined)
				{
					Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName = string.Empty;

					Setup.PhysiologyMetadata.MeasurementSettings.IsBackgroundImageUsed = false;

					if (Setup.PhysiologyMetadata.MeasurementSettings.CorrectionMode == PhysiologyCorrectionMode.ImageBased.ToString())
					{
						Setup.PhysiologyMetadata.MeasurementSettings.CorrectionMode = PhysiologyCorrectionMode.RoiBased.ToString();
					}
				}

				if (isRatioReferenceImageNameDefined)
				{
					transactedExperimentViewModel.RatioViewModel.Setup.RatioReferenceImageName = string.Empty;
				}
			}
		}

		/// <summary>
		/// Rescales stored ROIs by the ratio of the new to the old graphic scale. For example, a
		/// scale of 1 (1x1 binning) going to 2x2 gives 0.5 and a factor of 0.5, halving ROI
		/// coordinates; going back gives a factor of 2.
		/// </summary>
		private void OnCameraBinningChanged()
		{
			if (Setup == null)
			{
				return;
			}

			double scale = GetGraphicScaleFromCameraBinning();
			// Skips rescaling when the scale is unchanged, which avoids an identity transform on
			// every binning event.
			if (Math.Abs(scale - Setup.GraphicScale) < double.Epsilon)
			{
				return;
			}

			ScaleTransform transform = new ScaleTransform(scale / Setup.GraphicScale, scale / Setup.GraphicScale);
			AdjustRoisSize(Setup.PhysiologyROILayer, transform);
			AdjustRoisSize(Setup.PhysiologyBackgroundLayer, transform);
			Setup.GraphicScale = scale;
		}

		/// <summary>
		/// Reacts only to events from the owner that have at least one experiment image. During a
		/// run it only merges channel settings; after a run the newest image may be a finished
		/// background series.
		/// </summary>
		private void OnExperimentImageDocumentReopened(object sender, EventArgs e)
		{
			if (transactedExperimentViewModel != sender || transactedExperimentViewModel == null || transactedExperimentViewModel.ExperimentImageDocuments.Count == 0)
			{
				return;
			}

			if (transactedExperimentViewModel.IsExperimentRunning)
			{
				if (!isChannelSettingMerged)
				{
					MergeChannelSettings();
				}
				return;
			}

			OnBackgroundImageReopened();
		}

		/// <summary>
		/// Runs only after a background run started by SetBackgroundImage. The newest experiment
		/// image is averaged over time and saved; the mean is then shown under the saved name and
		/// the raw series is closed without a keep prompt.
		/// </summary>
		private void OnBackgroundImageReopened()
		{
			if (!isDocumentOpenedForBackgroundImageDefinition)
			{
				return;
			}
			isDocumentOpenedForBackgroundImageDefinition = false;
			EnableRatioCalculation(true);

			ImageDocument toBecalculatedImage = transactedExperimentViewModel.ExperimentImageDocuments[transactedExperimentViewModel.ExperimentImageDocuments.Count - 1];
			ImageDocument meanImageDocument = CalculateMeanBackgroundImage(toBecalculatedImage);
			if (meanImageDocument != null)
			{
				IsBackgroundImageDefined = true;

				SaveBackgroundImage(meanImageDocument);
				if (!string.IsNullOrEmpty(Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName))
				{
					meanImageDocument.Name = Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName;
				}

				toBecalculatedImage.IsConfirmKeepOnCloseRequired = false;

				if (meanImageDocument != toBecalculatedImage)
				{
					DocumentContainerArea.Instance.Add(meanImageDocument);
					DocumentContainerArea.Instance.CloseItem(toBecalculatedImage);
				}
			}
		}

		private void CalculateMeanBackgroundImage()
		{
			if (!isDocumentOpenedForBackgroundImageDefinition || physiologyDefinitionDocument == null)
			{
				return;
			}

			ImageDocument meanImageDocument = CalculateMeanBackgroundImage(physiologyDefinitionDocument);
			SaveBackgroundImage(meanImageDocument);
		}

		/// <summary>
		/// Returns null for null input and the same document, not a copy, when it has fewer than
		/// two time points; a single-frame run thus saves its only frame. Otherwise all SizeT
		/// frames are averaged into a new document of the same pixel type and bounds.
		/// </summary>
		private ImageDocument CalculateMeanBackgroundImage(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return null;
			}

			if (imageDocument.Bounds.SizeT < 2)
			{
				return imageDocument;
			}

			ImageDocument meanImageDocument = new ImageDocument(imageDocument.PixelType, imageDocument.Bounds);

			int timeSeriesCount = imageDocument.Bounds.SizeT;
			float percent = 1f;
			TimeAverage.Execute(imageDocument, meanImageDocument, timeSeriesCount, percent);

			return meanImageDocument;
		}

		/// <summary>
		/// The stored name is updated only when Save returns a non-empty name, so a failed save
		/// leaves the earlier name; InitBackgroundImage later checks this name with File.Exists.
		/// </summary>
		private void SaveBackgroundImage(ImageDocument imageDocument)
		{
			PhysiologyImageImportExport physiologyImageExport = new PhysiologyImageImportExport();

			string backroundImageName = physiologyImageExport.Save(imageDocument, "Background");
			if (!string.IsNullOrEmpty(backroundImageName))
			{
				Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName = backroundImageName;
			}
		}

		/// <summary>
		/// Does nothing when the owner's ratio view model has no setup.
		/// </summary>
		private void EnableRatioCalculation(bool enabled)
		{
			var ratioSetup = transactedExperimentViewModel.RatioViewModel.Setup;
			if (ratioSetup != null)
			{
				ratioSetup.IsRatioCalculationEnabled = enabled;
			}
		}

		/// <summary>
		/// A license change registers or unregisters the other subscriptions and re-announces every
		/// availability property.
		/// </summary>
		private void OnLicensorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsEnabledPhysiology")
			{
				OnIsEnabledPhysiologyChanged(ZENLicensor.Instance.IsEnabledPhysiology);
				OnPropertyChanged("IsLicenseAvailable");
				OnPropertyChanged("IsFeatureAvailable");
				OnPropertyChanged("IsToolWindowAvailable");
			}
		}

		private void OnIsEnabledPhysiologyChanged(bool enabled)
		{
			if (enabled)
			{
				RegisterPropertyChangedEvents();
			}
			else
			{
				UnregisterPropertyChangedEvents();
			}
			OnPropertyChanged("IsFeatureAvailable");
		}

		/// <summary>
		/// Removing each handler before adding it means repeated calls, from the constructor and
		/// from license re-enabling, never subscribe twice.
		/// </summary>
		private void RegisterPropertyChangedEvents()
		{
			if (transactedExperimentViewModel != null)
			{
				transactedExperimentViewModel.ExperimentImageDocumentReopened -= OnExperimentImageDocumentReopened;
				transactedExperimentViewModel.ExperimentImageDocumentReopened += OnExperimentImageDocumentReopened;
			}

			Options.Instance.PropertyChanged -= Options_PropertyChanged;
			Options.Instance.PropertyChanged += Options_PropertyChanged;

			ExperimentManager.Instance.PropertyChanged -= ExperimentManager_PropertyChanged;
			ExperimentManager.Instance.PropertyChanged += ExperimentManager_PropertyChanged;
		}

		private void UnregisterPropertyChangedEvents()
		{
			if (transactedExperimentViewModel != null)
			{
				transactedExperimentViewModel.ExperimentImageDocumentReopened -= OnExperimentImageDocumentReopened;
			}

			Options.Instance.PropertyChanged -= Options_PropertyChanged;

			ExperimentManager.Instance.PropertyChanged -= ExperimentManager_PropertyChanged;
		}

		/// <summary>
		/// Returns one over the larger binning dimension: 2x2 gives 0.5 and 4x2 gives 0.25. A
		/// missing camera, empty binning or a zero size gives 1.
		/// </summary>
		private double GetGraphicScaleFromCameraBinning()
		{
			if (transactedExperimentViewModel == null || transactedExperimentViewModel.AcquisitionModeViewModel == null || transactedExperimentViewModel.AcquisitionModeViewModel.SelectedCameraViewModel == null ||
				transactedExperimentViewModel.AcquisitionModeViewModel.SelectedCameraViewModel.BinningSize.IsEmpty)
			{
				return 1.0;
			}
			Size size = transactedExperimentViewModel.AcquisitionModeViewModel.SelectedCameraViewModel.BinningSize;
			double newValue = Math.Max(size.Width, size.Height);
			if (newValue < double.Epsilon)
			{
				return 1.0;
			}

			return 1.0 / newValue;
		}

		private void AdjustRoisSize(GraphicLayer layer, Transform transform)
		{
			if (layer == null || layer.Elements == null || transform == null)
			{
				return;
			}

			// When transforming an element, we have to reset this variable
			// So we memorize IsProtected an reset it afterwards
			bool isProtected;
			foreach (GraphicElement ge in layer.Elements)
			{
				isProtected = ge.IsProtected;
				ge.Transform(transform);
				ge.IsProtected = isProtected;
			}
		}

		/// <summary>
		/// A background image counts as defined only when its name is set and the file exists on
		/// disk, so a deleted file yields false. The use flag is copied from the metadata, and a
		/// changed value is written straight back.
		/// </summary>
		private void InitBackgroundImage()
		{
			if (Setup == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName) &&
				System.IO.File.Exists(Setup.PhysiologyMetadata.MeasurementSettings.BackgroundImageName))
			{
				IsBackgroundImageDefined = true;
			}
			else
			{
				IsBackgroundImageDefined = false;
			}

			IsBackgroundImageUsed = Setup.PhysiologyMetadata.MeasurementSettings.IsBackgroundImageUsed;
		}

		/// <summary>
		/// The validation text follows a localized header and goes to the local event log as an
		/// error entry.
		/// </summary>
		private void ShowValidationMessage(string validationMessage)
		{
			StringBuilder builder = new StringBuilder(Localizer.Instance.GetString("ExperimentValidationWarnings_ExperimentManagerValidationMessage", "The experiment to execute is not valid. Please check your settings. The following invalidities were found:"));
			builder.AppendLine();
			builder.AppendLine();
			builder.Append(validationMessage);
			LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("ExperimentValidationWarnings_ExperimentManagerValidationMessageTitle", "Invalid Experiment Settings"), builder.ToString()));
		}
		#endregion
	}
}
