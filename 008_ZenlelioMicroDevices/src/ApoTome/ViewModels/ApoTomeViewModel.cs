/*
 * Exposes an optical-sectioning grid device to a WPF view as bindable text, flags and collections,
 * and forwards the user's grid and automatic-grid choices back to the device through ApplyDevice.
 * Device notifications arrive in Device_PropertyChanged, which runs the matching update and raises
 * the properties that depend on it; a device or configuration change runs UpdateAll, which refills
 * the status, grid and tooltip tables in place and recomputes everything else. A second path
 * follows a zoom device and an objective changer found on the microscope. Their ActualPosition
 * events choose a click-stop entry from the configuration by objective magnification and fill four
 * parallel arrays of stop zoom, rounded magnification, calibrated flag and active flag. The
 * numbered ClickStop properties read those arrays.
 */
namespace Zenlelio.Micro.Devices.ApoTome.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;

	using Zenlelio.Micro.Devices.Compounds.ViewModels;
	using Zenlelio.Micro.Devices.ViewModels;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Devices.Mtb;

	/// <summary>
	/// the DeviceViewModel for the ApoTome device.
	/// </summary>
	[DeviceViewModel("ApoTome")]
	public class ApoTomeViewModel : LightPathDeviceViewModel
	{
        #region Properties: Configurable Click Stop
        //-------------

        public const int ClickStopCount = 4;
        /// <summary>
        /// True only once InitializeClickStopDevices has found and connected a zoom device; until
        /// then MoveToClickStop does nothing and every click-stop value stays at 0 or false.
        /// </summary>
        public bool WegaZoomAvailable { get { return zoomDevice != null; } }
        /// <summary>
        /// Derived in ZoomHasChanged as zoom position times objective magnification times 10, and 0
        /// whenever either value is unknown.
        /// </summary>
        public double CurrentWegaMagnification { get { return currentWegaMagnification; } }
        public double ClickStop0Zoom { get { return clickStopZoom[0]; } }
        public double ClickStop1Zoom { get { return clickStopZoom[1]; } }
        public double ClickStop2Zoom { get { return clickStopZoom[2]; } }
        public double ClickStop3Zoom { get { return clickStopZoom[3]; } }
        public int ClickStop0Magnification { get { return clickStopMagnification[0]; } }
        public int ClickStop1Magnification { get { return clickStopMagnification[1]; } }
        public int ClickStop2Magnification { get { return clickStopMagnification[2]; } }
        public int ClickStop3Magnification { get { return clickStopMagnification[3]; } }
        public bool ClickStop0Calibrated { get { return clickStopCalibrated[0]; } }
        public bool ClickStop1Calibrated { get { return clickStopCalibrated[1]; } }
        public bool ClickStop2Calibrated { get { return clickStopCalibrated[2]; } }
        public bool ClickStop3Calibrated { get { return clickStopCalibrated[3]; } }
        public bool ClickStop0Active { get { return clickStopActive[0]; } }
        public bool ClickStop1Active { get { return clickStopActive[1]; } }
        public bool ClickStop2Active { get { return clickStopActive[2]; } }
        public bool ClickStop3Active { get { return clickStopActive[3]; } }
        /// <summary>
        /// Created at most once by InitializeClickStopDevices; its ActualPosition notifications
        /// drive the active flags.
        /// </summary>
        private Zoom zoomDevice = null;
        /// <summary>
        /// The four arrays are parallel, indexed 0..ClickStopCount-1, and filled together in
        /// UpdateClickStopInfoElementFromObjective, except for the calibrated and active flags,
        /// which have their own update methods.
        /// </summary>
        private int[] clickStopMagnification = new int[ClickStopCount];
        private double[] clickStopZoom = new double[ClickStopCount];
        private bool[] clickStopCalibrated = new bool[ClickStopCount];
        private bool[] clickStopActive = new bool[ClickStopCount];
        /// <summary>
        /// Last zoom position read from the device, or 0 when the zoom device or the objective
        /// magnification is unknown.
        /// </summary>
        private double currentWegaZoom = 0.0;
        private double currentWegaMagnification = 0.0;
        /// <summary>
        /// -1 marks no mounted objective or no objective changer; any value above 0 is a real
        /// magnification used for matching click-stop entries.
        /// </summary>
        private double currentObjectiveMagnification = -1.0;
        /// <summary>
        /// Click-stop table taken from the configuration; null whenever the device or a usable
        /// configuration is missing.
        /// </summary>
        private ApoTomeClickStopInfo currentClickStopInfo = null;
        /// <summary>
        /// The table entry whose magnification equals the current objective's; null means the
        /// objective has no defined click stops.
        /// </summary>
        private ApoTomeClickStopInfoElement currentClickStopInfoElement = null;
        /// <summary>
        /// Calibrated zoom positions parsed from the device's ActualZoomCalibration string, or null
        /// when parsing failed or the device is absent.
        /// </summary>
        private double[] currentCalibratedClickStopPositions = null;
        /// <summary>
        /// Created at most once by InitializeClickStopDevices; its position changes re-select the
        /// click-stop entry.
        /// </summary>
        private ObjectiveChanger objectiveChangerDevice = null;
        #endregion

		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomeViewModel));

        /// <summary>
        /// The Active notifications are raised before the move; the real active flags change only
        /// later, when the zoom device reports a new ActualPosition and
        /// UpdateClickStopPositionFromZoom runs. Indexes outside 0..3, a missing zoom device or a
        /// stop zoom of 0 (no entry for the current objective) leave the zoom where it is.
        /// </summary>
        public void MoveToClickStop(int index) // index [0..3]
        {
            OnPropertyChanged("ClickStop0Active");
            OnPropertyChanged("ClickStop1Active");
            OnPropertyChanged("ClickStop2Active");
            OnPropertyChanged("ClickStop3Active");

            if (zoomDevice != null)
            {
                if (index >= 0 && index < ClickStopCount)
                {
                    double clickStopPosition = clickStopZoom[index];
                    if (clickStopPosition > 0.0)
                    {
                        // Position is set first and then applied, so the device receives the stop
                        // value in a single Apply call.
                        zoomDevice.Position = clickStopPosition;
                        zoomDevice.Apply();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the zoom and objective changer devices only after the device manager reports
        /// the microscope as initialized. If that isn't so yet, the fields stay null and the next
        /// UpdateAll tries again. The null checks keep each device created, connected and
        /// subscribed only once, so its handler is never attached twice.
        /// </summary>
        private void InitializeClickStopDevices()
        {
            if (DeviceManager.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                if (Microscope.Instance != null)
                {
                    // The device key passed to HasDevice decides whether a zoom device exists;
                    // without it WegaZoomAvailable stays false.
                    if (zoomDevice == null)
                    {
                        if (Microscope.Instance.HasDevice("MTBZoom"))
                        {
                            zoomDevice = new Zoom();
                            zoomDevice.ConnectComplete();
                            // Subscribed only after ConnectComplete, so notifications reach this
                            // handler only from a connected device.
                            zoomDevice.PropertyChanged += ZoomDevice_PropertyChanged;

                        }
                    }

                    if (objectiveChangerDevice == null)
                    {
                        if (Microscope.Instance.HasDevice("MTBObjectiveChanger"))
                        {
                            objectiveChangerDevice = new ObjectiveChanger();
                            objectiveChangerDevice.ConnectComplete();
                            objectiveChangerDevice.PropertyChanged += ObjectiveChangerDevice_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-parses the calibration string into the list of calibrated zoom positions. Any
        /// failure, including an absent device, leaves the list null, so the stops get no check
        /// marks instead of an exception reaching the caller. Callers must run
        /// UpdateClickStopCheckMarksFromZoomCalibration afterwards to refresh the flags.
        /// </summary>
        private void ZoomCalibrationHasChanged()
        {
            try
            {
                currentCalibratedClickStopPositions = PropertyConverter.GetDoubleArrayFromInvariantString(this.Device.ActualZoomCalibration);
            }
            catch
            {
                currentCalibratedClickStopPositions = null;
            }
        }

        /// <summary>
        /// Order matters: ZoomHasChanged must update currentWegaZoom before the active flags are
        /// recomputed from it.
        /// </summary>
        private void ZoomDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                ZoomHasChanged();
                OnPropertyChanged("CurrentWegaMagnification");
                UpdateClickStopPositionFromZoom();
            }
        }

        /// <summary>
        /// Example: zoom position 1.5 with a 20x objective gives 1.5 * 20 * 10 = 300. If no
        /// objective magnification is known (still -1), both values drop to 0, and
        /// UpdateClickStopPositionFromZoom then clears every active flag.
        /// </summary>
        private void ZoomHasChanged()
        {
            if (zoomDevice != null && currentObjectiveMagnification > 0.0)
            {
                currentWegaZoom = zoomDevice.ActualPosition;
                currentWegaMagnification = currentWegaZoom * currentObjectiveMagnification * 10.0;
            }
            else
            {
                currentWegaZoom = 0.0;
                currentWegaMagnification = 0.0;
            }
        }

        /// <summary>
        /// The objective magnification must be refreshed before the click-stop entry is chosen,
        /// because the choice matches on that magnification.
        /// </summary>
        private void ObjectiveChangerDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                ObjectiveHasChanged();
                UpdateClickStopInfoElementFromObjective();
            }
        }

        /// <summary>
        /// Reads the magnification of the objective at the changer's current position. Positions
        /// are 1-based, so position 3 reads ChangerElements[2]. An out-of-range position, a
        /// non-objective element or an unmounted objective leaves the value at -1. The zoom-derived
        /// magnification isn't recomputed here and follows only on the next zoom change or
        /// UpdateAll.
        /// </summary>
        private void ObjectiveHasChanged()
        {
            double magnification = -1.0;
            int position = -1;
            if (objectiveChangerDevice != null)
            {
                position = objectiveChangerDevice.ActualPosition;
                ChangerConfiguration conf = objectiveChangerDevice.Configuration;
                if (conf != null)
                {
                    if (conf.ChangerElements != null)
                    {
                        if (position >= 1 && position <= conf.ChangerElements.Count)
                        {
                            ObjectiveConfiguration currentElement = conf.ChangerElements[position - 1] as ObjectiveConfiguration;
                            if (currentElement != null)
                            {
                                if (currentElement.IsMounted)
                                {
                                    magnification = currentElement.Magnification;
                                }
                            }
                        }
                    }
                }
            }

            if (magnification != currentObjectiveMagnification)
            {
                currentObjectiveMagnification = magnification;
            }
        }

        /// <summary>
        /// Resets the click-stop table first, so any early return leaves no table. Then the entry,
        /// the stop arrays and the check marks are rebuilt through
        /// UpdateClickStopInfoElementFromObjective. Without a table, that path is not taken and the
        /// arrays keep their previous values.
        /// </summary>
        private void UpdateClickStopInfoFromConfiguration()
        {
            currentClickStopInfo = null;

            if ((this.Device == null) || (this.Configuration == null))
            {
                return;
            }
            if (!this.Configuration.IsAvailable)
            {
                return;
            }

            ApoTomeConfiguration configuration = this.Configuration;
            if (configuration == null)
            {
                return;
            }

            currentClickStopInfo = configuration.ClickStopInfo;
            if (currentClickStopInfo == null)
            {
                return;
            }

            UpdateClickStopInfoElementFromObjective();
        }

        /// <summary>
        /// Picks the first table entry whose magnification equals the current objective
        /// magnification exactly and that has exactly four magnification positions. No match, or a
        /// missing device or objective, clears all four stops to 0. Each stop's magnification is
        /// rounded to the nearest integer, so 49.6 becomes (int)50.1 = 50. Notifications are raised
        /// for every stop, changed or not, and the calibrated check marks are recomputed from the
        /// new zoom values.
        /// </summary>
        private void UpdateClickStopInfoElementFromObjective()
        {
            ApoTomeClickStopInfoElement element = null;
            if (zoomDevice != null && objectiveChangerDevice != null)
            {
                if (currentObjectiveMagnification > 0.0)
                {
                    if (currentClickStopInfo != null)
                    {
                        foreach (ApoTomeClickStopInfoElement it in currentClickStopInfo)
                        {
                            if (it.Magnification == currentObjectiveMagnification)
                            {
                                if (it.MagPositions.Length == ClickStopCount)
                                {
                                    element = it;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            currentClickStopInfoElement = element;

            int index;
            for (index = 0; index < ClickStopCount; index++)
            {
                if (currentClickStopInfoElement == null)
                {
                    // undefined objective
                    clickStopMagnification[index] = 0;
                    clickStopZoom[index] = 0.0;
                }
                else
                {
                    clickStopMagnification[index] = (int)(currentClickStopInfoElement.MagPositions[index] + 0.5);
                    clickStopZoom[index] = currentClickStopInfoElement.ZoomPositions[index];
                }
                OnPropertyChanged("ClickStop"+index+"Magnification");
                OnPropertyChanged("ClickStop"+index+"Zoom");
            }

            UpdateClickStopCheckMarksFromZoomCalibration();
        }

        /// <summary>
        /// A stop counts as calibrated when any calibrated zoom position lies within ±1 % of the
        /// stop's zoom. Example: a stop at zoom 2.0 accepts 1.98 to 2.02. A stop with zoom 0 has
        /// the window 0..0. Only flags that actually changed raise a notification.
        /// </summary>
        private void UpdateClickStopCheckMarksFromZoomCalibration()
        {
            bool[] checkMarks = new bool[ClickStopCount];
            int index;
            for (index = 0; index < ClickStopCount; index++)
            {
                checkMarks[index] = false;
            }

            if (currentClickStopInfo != null)
            {
                if (currentClickStopInfoElement != null)
                {
                    if (currentCalibratedClickStopPositions != null)
                    {
                        int row;
                        for (row = 0; row < ClickStopCount; row++)
                        {
                            double lowerLimit = clickStopZoom[row] * 0.99;
                            double upperLimit = clickStopZoom[row] * 1.01;
                            for (index = 0; index < currentCalibratedClickStopPositions.Length; index++)
                            {
                                if (lowerLimit <= currentCalibratedClickStopPositions[index] && upperLimit >= currentCalibratedClickStopPositions[index])
                                {
                                    checkMarks[row] = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            for (index = 0; index < ClickStopCount; index++)
            {
                if (checkMarks[index] != clickStopCalibrated[index])
                {
                    clickStopCalibrated[index] = checkMarks[index];
                    OnPropertyChanged("ClickStop" + index + "Calibrated");
                }
            }

            OnPropertyChanged("DebugInfo");
        }

        /// <summary>
        /// A stop is active when the current zoom lies within the entry's own relative tolerance of
        /// the stop zoom. Example: tolerance 0.05 and a stop at 2.0 accept zoom values from 1.9 to
        /// 2.1. More than one stop can be active if their windows overlap. With no entry, no zoom
        /// or no known magnification, all stops are inactive. Unlike the calibrated flags, every
        /// active flag raises a notification on each call.
        /// </summary>
        private void UpdateClickStopPositionFromZoom()
        {
            bool[] checkMarks = new bool[ClickStopCount];

            if (currentClickStopInfo == null || currentClickStopInfoElement == null || currentWegaZoom <= 0.0 || currentWegaMagnification <= 0.0)
            {
                int index;
                for (index = 0; index < ClickStopCount; index++)
                {
                    checkMarks[index] = false;
                }
            }
            else
            {
                double tolerance = currentClickStopInfoElement.Tolerance;
                double tolFactorMin = 1.0 - tolerance;
                double tolFactorMax = 1.0 + tolerance;
                int index;
                for (index = 0; index < ClickStopCount; index++)
                {
                    checkMarks[index] = (currentWegaZoom >= (clickStopZoom[index] * tolFactorMin)) && (currentWegaZoom <= (clickStopZoom[index] * tolFactorMax));
                }
            }

            int row;
            for (row = 0; row < ClickStopCount; row++)
            {
                clickStopActive[row] = checkMarks[row];
                OnPropertyChanged("ClickStop" + row + "Active");
            }

            OnPropertyChanged("DebugInfo");
        }

		#region Properties: Base
        //----------
		/// <summary>
		/// Backing field of <see cref="Statuses"/> property.
		/// </summary>
		private Dictionary<ApoTomeStatus, GenericMetaDataModeHelper<ApoTomeStatus>> statuses = new Dictionary<ApoTomeStatus, GenericMetaDataModeHelper<ApoTomeStatus>>();

		/// <summary>
		/// Backing field of <see cref="Grids"/> property.
		/// </summary>
		private ObservableCollection<GenericMetaDataModeHelper<ApoTomeGrid>> grids = new ObservableCollection<GenericMetaDataModeHelper<ApoTomeGrid>>();

		/// <summary>
		/// Tooltip messages by message kind.
		/// </summary>
		private Dictionary<TooltipMessage, GenericMetaDataModeHelper<TooltipMessage>> tooltipMessages = new Dictionary<TooltipMessage, GenericMetaDataModeHelper<TooltipMessage>>();

		/// <summary>
		/// Observable copy of the device's depth information, cleared and refilled in place so
		/// bindings keep the same instance.
		/// </summary>
		private ObservableCollection<ApoTomeDepthInfoElement> actualDepthInfo = new ObservableCollection<ApoTomeDepthInfoElement>();

		#endregion

        #region Constructor
        //-------------
        /// <summary>
        /// Creates a ApoTomeViewModel.
        /// </summary>
        public ApoTomeViewModel ()
		{
			// The localized device name is read once here and reused by ToolTip; it isn't
			// refreshed later.
			log.DebugFormat("[Apot] ApoTomeViewModel {0}) Constructor", this);
			localizedDeviceName = Localizer.Instance.GetString("ApoTomeControl_DeviceName", "ApoTome");
		}
		#endregion

        #region Techniques
        //----------
		private enum TooltipMessage
		{
            /// <summary>
            /// Because the enum has no explicit values, the first member is 0 and so is the default
            /// of tooltipSuffix. A fresh view model therefore shows no suffix until
            /// UpdateWarningStateAndTooltip runs.
            /// </summary>
            Empty, // must be first item
			Calibrated,
			CalibratedCheckGrid,
			NotCalibrated,
			CheckCamera,
			CameraNotSelected,
			UnspecifiedProblem
		}
		#endregion


        #region Properties: Clear Implementation
        //-------------

        /// <summary>
		/// Gets or sets the Device.
		/// </summary>
		public new ApoTomeHardware Device
		{
			// The cast assumes the base device is an ApoTomeHardware; another device type makes
			// the getter throw.
			get { return (ApoTomeHardware) base.Device; }
			set { base.Device = value; }
		}

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		public ApoTomeConfiguration Configuration
		{
			get
			{
				if (this.Device == null)
				{
					return null;
				}
				return this.Device.Configuration;
			}
		}
		/// <summary>
		/// Shows "Grid" plus the short localized grid name only while the status is Calibrated or
		/// NotCalibrated; every other status shows the device name instead. The short name's
		/// resource key is built from the grid enum name, with "?" as its fallback.
		/// </summary>
		public override string Header
		{
			get
			{
				if (this.Device == null)
				{
					return string.Empty;
				}
				if ((this.Device.ActualStatus == ApoTomeStatus.Calibrated)
					|| (this.Device.ActualStatus == ApoTomeStatus.NotCalibrated))
				{
					string grid = Localizer.Instance.GetString("ApoTomeControl_Grid", "Grid");
					string mode = Localizer.Instance.GetString("ApoTomeGridShort_" + (this.Device.ActualGrid).ToString(), "?");

					return grid + " " + mode;
				}
				string name = Localizer.Instance.GetString("ApoTomeControl_DeviceName", "ApoTome");

				return name;
			}
		}


		string localizedDeviceName;
		TooltipMessage tooltipSuffix;


		/// <summary>
		/// A suffix is appended only outside the settings editor and only when the tooltip table
		/// holds the current suffix. Empty has empty text, so it yields the bare device name.
		/// Example: suffix NotCalibrated gives "&lt;device name&gt; - &lt;NotCalibrated text&gt;".
		/// </summary>
		public override string ToolTip
		{
			get
			{
				string suffixString = this.tooltipMessages.ContainsKey(this.tooltipSuffix) && !this.IsConnectedToHardwareSetting
										? tooltipMessages[tooltipSuffix].MetaData.Text
										: string.Empty;

				string retVal = string.IsNullOrEmpty(suffixString)
									? localizedDeviceName
									: string.Format("{0} - {1}", localizedDeviceName, suffixString);
				return retVal;
			}
		}

		public bool NotRunningInSettingsEditor { get { return !this.IsConnectedToHardwareSetting; } }

		/// <summary>
		/// Gets the is calibrated indication.
		/// </summary>
		/// <value>The is calibrated.</value>
		public bool IsCalibrated
		{
			get
			{
				if (this.Device == null)
				{
					return false;
				}
				return this.Device.ActualIsCalibrated;
			}
		}
		/// <summary>
		/// Hidden in the settings editor and when the depth list is empty, so a cleared list also
		/// hides the depth display.
		/// </summary>
		public bool DepthInfoAvailable { get { return (actualDepthInfo.Count > 0) && !this.IsConnectedToHardwareSetting; } }
		public ObservableCollection<ApoTomeDepthInfoElement> ActualDepthInfo { get { return actualDepthInfo; } }
		/// <summary>
		/// Gets the text of the recommended grid.
		/// </summary>
		public string RecommendedGridText
		{
			// Falls back to the localized "undefined" text when there is no device or when the
			// recommended grid isn't in the configured grid list.
			get
			{
				if (this.Device != null)
				{
					ApoTomeGrid recommendedGrid = this.Device.ActualRecommendedGrid;
					GenericMetaDataModeHelper<ApoTomeGrid> gridMetaData = GetMetaDataByMode(grids, recommendedGrid);
					if (gridMetaData != null)
					{
						return gridMetaData.MetaData.Text;
					}
				}
				return Localizer.Instance.GetString("ApoTomeGrid_Undefined", "-");
			}
		}

		/// <summary>
		/// Gets the text of the current status.
		/// </summary>
		/// <value>The current status text.</value>
		public string ActualStatus
		{
			// A calibrated device whose grid differs from the recommended one shows the
			// CalibratedCheckGrid tooltip text instead of the plain status text. Statuses missing
			// from the table, which is empty when no device was present at the last UpdateAll,
			// produce the literal fallback.
			get
			{
				ApoTomeStatus status = ApoTomeStatus.UnknownDeviceError;
				if (this.Device != null)
				{
					status = this.Device.ActualStatus;
				}
				if ((status == ApoTomeStatus.Calibrated) && (this.Device.ActualGrid != this.Device.ActualRecommendedGrid)
					&& tooltipMessages.ContainsKey(TooltipMessage.CalibratedCheckGrid))
				{
					// show different message if the grid differs from the recommended one in case of calibrated
					return tooltipMessages[TooltipMessage.CalibratedCheckGrid].MetaData.Text;
				}

				string retVal = statuses.ContainsKey(status) ? statuses[status].MetaData.Text : "Status unknown";

				return retVal;

			}
		}

		/// <summary>
		/// Gets or sets the selected grid.
		/// </summary>
		/// <value>The selected grid.</value>
		public GenericMetaDataModeHelper<ApoTomeGrid> SelectedGrid
		{
			// Returns the list entry matching the grid the device reports, or null when that grid
			// isn't in the configured list. The view's selection therefore follows the device, not
			// the last value written.
			get
			{
				if (this.Device == null)
				{
					return GetMetaDataByMode(grids, ApoTomeGrid.Undefined);
				}

				return GetMetaDataByMode(grids, this.Device.ActualGrid);
			}
			// A null selection is ignored. A real one is written to the device and applied, and
			// the displayed value changes only when ActualGrid is reported back.
			set
			{
				if (value != null)
				{
					if (this.Device != null)
					{
						this.Device.Grid = value.Value;
						this.ApplyDevice(false);
					}
				}
			}

		}

		/// <summary>
		/// Gets a value indicating whether automatic grid control is disabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if automatic grid control is disabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsAutomaticGridControlDisabled
		{
			get
			{
				if (this.Device == null)
				{
					return true;
				}
				return !this.Device.ActualAutomaticGridControl;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether automatic grid control is active.
		/// </summary>
		/// <value>The automatic grid control state.</value>
		public bool AutomaticGridControlActive
		{
			get
			{
				if (this.Device == null)
				{
					return false;
				}
				return this.Device.ActualAutomaticGridControl;
			}
			// Grids is raised even without a device, so bound grid lists re-query their items
			// after every toggle.
			set
			{
				if (this.Device != null)
				{
					this.Device.AutomaticGridControl = value;
					this.ApplyDevice(false);
				}
				OnPropertyChanged("Grids");
			}
		}

		public bool AutomaticGridControlVisible
		{
			get
			{
				if (this.Device == null)
				{
					return false;
				}
				// Automatic grid control is offered only for the ApoTome1 hardware version.
				return this.Device.ActualHardwareVersion == ApoTomeHardwareVersion.AT1;
			}
		}

		/// <summary>
		/// Gets available status messages
		/// </summary>
		public Dictionary<ApoTomeStatus, GenericMetaDataModeHelper<ApoTomeStatus>> Statuses
		{
			get
			{
				return statuses;
			}
		}

		/// <summary>
		/// Gets available grids
		/// </summary>
		public ObservableCollection<GenericMetaDataModeHelper<ApoTomeGrid>> Grids
		{
			get
			{
				return grids;
			}
		}
		#endregion


		#region Methodes

		/// <summary>
		/// Updates the view model when a device property has changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			log.DebugFormat("[Apot] ApoTomeViewModel - Property Changed: {0}", e.PropertyName);
			base.Device_PropertyChanged(sender, e);

			if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
			{
				UpdateAll();
				this.RaiseAllPropertiesChanged();
			}
			else if (e.PropertyName.Equals("ActualStatus", StringComparison.Ordinal))
			{
				UpdateWarningStateAndTooltip();
				OnPropertyChanged("ActualStatus");
				OnPropertyChanged("AutomaticGridControlActive");
				OnPropertyChanged("IsAutomaticGridControlDisabled");
				OnPropertyChanged("Header");
			}
			else if (e.PropertyName.Equals("ActualIsCalibrated", StringComparison.Ordinal))
			{
				OnPropertyChanged("IsCalibrated");
			}
			else if (e.PropertyName.Equals("ActualGrid", StringComparison.Ordinal))
			{
				UpdateWarningStateAndTooltip();
				base.OnPropertyChanged("SelectedGrid");
                base.OnPropertyChanged("ActualStatus");
                base.OnPropertyChanged("Header");
			}
			else if (e.PropertyName.Equals("ActualAutomaticGridControl", StringComparison.Ordinal))
			{
				OnPropertyChanged("AutomaticGridControlActive");
				OnPropertyChanged("IsAutomaticGridControlDisabled");
                OnPropertyChanged("Header");
			}
			else if (e.PropertyName.Equals("ActualHardwareVersion", StringComparison.Ordinal))
			{
				OnPropertyChanged("AutomaticGridControlVisible");
            }
            else if (e.PropertyName.Equals("ActualRecommendedGrid", StringComparison.Ordinal))
            {
                UpdateWarningStateAndTooltip();
                OnPropertyChanged("RecommendedGridText");
                OnPropertyChanged("Header");
            }
            else if (e.PropertyName.Equals("ActualRecommendedGridActive", StringComparison.Ordinal))
			{
				OnPropertyChanged("RecommendedGridText");
				UpdateWarningStateAndTooltip();
				OnPropertyChanged("ActualStatus");
			}
			else if (e.PropertyName.Equals("ActualDepthInfo", StringComparison.Ordinal))
			{
				UpdateDepthInfo();
				OnPropertyChanged("ActualDepthInfo");
				OnPropertyChanged("DepthInfoAvailable");
			}
			else if (e.PropertyName.Equals("ActualZoomCalibration", StringComparison.Ordinal))
			{
                // The calibration list must be re-parsed before the check marks are compared
                // against it.
                ZoomCalibrationHasChanged();
                UpdateClickStopCheckMarksFromZoomCalibration();
			}
		}

		/// <summary>
		/// Sets up a two-state light-path button and names the control, icon and popup headline it
		/// uses, each given as an assembly and resource or type path.
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.TwoState;
			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeControl";
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightApoTome");
			LightPathButtonInformation.PopupHeadline = "ApoTome";
		}

		/// <summary>
		/// Called when [device changed].
		/// </summary>
		protected override void OnDeviceChanged()
		{
			log.DebugFormat("[Apot] ApoTomeViewModel {0}) OnDeviceChanged", this);
			base.OnDeviceChanged();
			UpdateAll();
		}

		/// <summary>
		/// Gets the meta data by mode.
		/// </summary>
		/// <typeparam name="T">Enum Type.</typeparam>
		/// <param name="metaDataCollection">The meta data collection.</param>
		/// <param name="targetValue">The target mode.</param>
		/// <returns>
		/// the <see cref="GenericMetaDataModeHelper&lt;T&gt;"/>.
		/// </returns>
		private static GenericMetaDataModeHelper<T> GetMetaDataByMode<T>(ObservableCollection<GenericMetaDataModeHelper<T>> metaDataCollection, T targetValue)
		{
			if (metaDataCollection == null)
			{
				return null;
			}

			foreach (GenericMetaDataModeHelper<T> metaData in metaDataCollection)
			{
				if (metaData.Value.Equals(targetValue))
				{
					return metaData;
				}
			}

			return null;
		}

		/// <summary>
		/// Updates the depth information.
		/// </summary>
		private void UpdateDepthInfo()
		{
			ApoTomeDepthInfo info = this.Device != null ? this.Device.ActualDepthInfo : null;
			actualDepthInfo.Clear();
			if (info != null && info.Count > 0)
			{
				foreach (ApoTomeDepthInfoElement element in info)
				{
					actualDepthInfo.Add(element);
				}
			}
		}

		/// <summary>
		/// Shows a warning when the status isn't Calibrated or the grid differs from the
		/// recommended one, but never in the settings editor. With no device, the status counts as
		/// UnknownError and gives the UnspecifiedProblem suffix. ObjectiveNotSupported shares the
		/// NotCalibrated message. Example: Calibrated with a mismatched grid shows a warning with
		/// the CalibratedCheckGrid suffix.
		/// </summary>
		private void UpdateWarningStateAndTooltip()
		{
			ApoTomeStatus status = ApoTomeStatus.UnknownDeviceError;
			bool isValidGridSelection = true;
			if (this.Device != null)
			{
				status = this.Device.ActualStatus;
				isValidGridSelection = (this.Device.ActualGrid == this.Device.ActualRecommendedGrid);
			}
			this.IsWarningShown = ((status != ApoTomeStatus.Calibrated) || (!isValidGridSelection)) && !this.IsConnectedToHardwareSetting;

			switch (status)
			{
				case ApoTomeStatus.Calibrated:
					if (isValidGridSelection)
					{
						tooltipSuffix = TooltipMessage.Calibrated;
					}
					else
					{
						tooltipSuffix = TooltipMessage.CalibratedCheckGrid;
					}
					break;
				case ApoTomeStatus.NotCalibrated:
				case ApoTomeStatus.ObjectiveUnsupported:
					tooltipSuffix = TooltipMessage.NotCalibrated;
					break;

				case ApoTomeStatus.CameraMissig:
					tooltipSuffix = TooltipMessage.CheckCamera;
					break;

				case ApoTomeStatus.CameraNotSelected:
					tooltipSuffix = TooltipMessage.CameraNotSelected;
					break;

				default:
					tooltipSuffix = TooltipMessage.UnspecifiedProblem;
					break;
			}
			OnPropertyChanged("ToolTip");
		}

		/// <summary>
		/// Updates the status messages.
		/// </summary>
		private void UpdateStatusMessages()
		{
			// status messages
			Dictionary<ApoTomeStatus, GenericMetaDataModeHelper<ApoTomeStatus>> tempStatuses = statuses;
			// The dictionary is cleared and refilled in place, so the instance exposed through
			// Statuses stays the same. When there is no device it stays empty.
			tempStatuses.Clear();

			string text = "*~";
			if (this.Device != null)
			{
				// Every enum value gets an entry, including ones without a case: those use the
				// enum name as their text. Each entry carries a fallback text and a resource key
				// made from "ApoTomeControl_Status" plus the value name.
				ApoTomeStatus[] values = (ApoTomeStatus[])Enum.GetValues(typeof(ApoTomeStatus));

				foreach (ApoTomeStatus value in values)
				{
					switch (value)
					{
						case ApoTomeStatus.Busy:
							text = "*~Device busy";
							break;

						case ApoTomeStatus.Calibrated:
							text = "*~Calibrated";
							break;

						case ApoTomeStatus.CameraMissig:
							text = "*~No camera found";
							break;

						case ApoTomeStatus.CameraNotSelected:
							text = "*~No camera selected";
							break;

						case ApoTomeStatus.FocusDeviceMissing:
							text = "*~No focus subdevice found";
							break;

						case ApoTomeStatus.GridChangerDeviceMissing:
							text = "*~No grid changer subdevice found";
							break;

						case ApoTomeStatus.MicroscopeDeviceMissing:
							text = "*~No microscope found";
							break;

						case ApoTomeStatus.MicroscopeWrong:
							text = "*~Microscope not supported";
							break;

						case ApoTomeStatus.NotCalibrated:
							text = "*~Not calibrated";
							break;

						case ApoTomeStatus.ObjectiveDeviceMissing:
							text = "*~No objectives found";
							break;

						case ApoTomeStatus.ObjectiveUnsupported:
							text = "*~Objective not supported";
							break;

						case ApoTomeStatus.PhaseDeviceMissing:
							text = "*~No phase subdevice found";
							break;

						case ApoTomeStatus.ReflectorDeviceMissing:
							text = "*~No reflectors found";
							break;

						case ApoTomeStatus.SliderDeviceMissing:
							text = "*~No ApoTome device found";
							break;

						case ApoTomeStatus.SliderNotLocked:
							text = "*~Slider not in grid position";
							break;

						case ApoTomeStatus.Undefined:
							text = "*~Undefined error";
							break;

						case ApoTomeStatus.UnknownDeviceError:
							text = "*~Unknown error";
							break;

                        case ApoTomeStatus.UnsupportedOptovar:
                            text = "*~Optovar magnification not supported (use 1.0x)";
                            break;

                        case ApoTomeStatus.UnsupportedCameraAdapter:
                            text = "*~Camera adapter magnification not supported (use 1.0x)";
                            break;

                        default:
							text = "*~" + value.ToString();
							break;
					}

					tempStatuses.Add(value, new GenericMetaDataModeHelper<ApoTomeStatus>(new MetadataListItem(value, text, string.Format("ApoTomeControl_Status{0}", value)), value));
				}
			}
			this.OnPropertyChanged("Statuses");
		}

		/// <summary>
		/// Fills Grid items
		/// </summary>
		private void FillGridListItems()
		{
			ObservableCollection<GenericMetaDataModeHelper<ApoTomeGrid>> gridModes = grids;
			gridModes.Clear();

			if (this.Device != null)
			{
				int length = 0;
				if (this.Device != null)
				{
					// Reads the configuration directly, so a device without a configuration makes
					// this line throw.
					ApoTomeGrid[] availableGrids = this.Device.Configuration.Grids;
					if (availableGrids != null)
					{
						length = availableGrids.Length;

						for (int index = 0; index < length; index++)
						{
							string text = "*~";
							switch (availableGrids[index])
							{
								case ApoTomeGrid.Undefined:
									text = "*~UNDEFINED";
									break;
								case ApoTomeGrid.VL:
									text = "*~Axio Vert 200 M (1) low";
									break;
								case ApoTomeGrid.VH:
									text = "*~Axio Vert 200 M (1) high";
									break;
								case ApoTomeGrid.VD:
									text = "*~Axio Vert 200 M (1) 100x";
									break;
								case ApoTomeGrid.EL:
									text = "*~Axio Vert 200 M (2) low";
									break;
								case ApoTomeGrid.EH:
									text = "*~Axio Vert 200 M (2) high";
									break;
								case ApoTomeGrid.ED:
									text = "*~Axio Vert 200 M (2) 100x";
									break;
								case ApoTomeGrid.AL:
									text = "*~Axio Observer (1) low";
									break;
								case ApoTomeGrid.AH:
									text = "*~Axio Observer (1) high";
									break;
								case ApoTomeGrid.AD:
									text = "*~Axio Observer (1) 100x";
									break;
								case ApoTomeGrid.OL:
									text = "*~Axio Observer (2) low";
									break;
								case ApoTomeGrid.OH:
									text = "*~Axio Observer (2) high";
									break;
								case ApoTomeGrid.OD:
									text = "*~Axio Observer (2) 100x";
									break;
								case ApoTomeGrid.L1:
									text = "*~Axio Imager (1) low";
									break;
								case ApoTomeGrid.M:
									text = "*~Axio Imager (1) medium";
									break;
								case ApoTomeGrid.H1:
									text = "*~Axio Imager (1) high";
									break;
								case ApoTomeGrid.IL:
									text = "*~Axio Imager (2) low";
									break;
								case ApoTomeGrid.IM:
									text = "*~Axio Imager (2) medium";
									break;
								case ApoTomeGrid.IH:
									text = "*~Axio Imager (2) high";
									break;
								case ApoTomeGrid.WL:
									text = "*~Axio Zoom (2) low";
									break;
								case ApoTomeGrid.WM:
									text = "*~Axio Zoom (2) medium";
									break;
								case ApoTomeGrid.WH:
									text = "*~Axio Zoom (2) high";
									break;
								default:
									text = availableGrids[index].ToString();
									break;
							}

							MetadataListItem item = new MetadataListItem(availableGrids[index], text, "ApoTomeGrid_" + availableGrids[index].ToString());
							gridModes.Add(new GenericMetaDataModeHelper<ApoTomeGrid>(item, availableGrids[index]));
						}
					}
				}
			}
			OnPropertyChanged("Grids");
		}

		/// <summary>
		/// Updates the tooltip messages.
		/// </summary>
		private void UpdateTooltipMessages()
		{
			Dictionary<TooltipMessage, GenericMetaDataModeHelper<TooltipMessage>> tempStatuses = tooltipMessages;
			tempStatuses.Clear();

			foreach (TooltipMessage value in Enum.GetValues(typeof(TooltipMessage)))
			{
				if (value == TooltipMessage.Empty)
				{
					tempStatuses.Add(value, new GenericMetaDataModeHelper<TooltipMessage>(new MetadataListItem(value, string.Empty), value));
				}
				else
				{
					tempStatuses.Add(value, new GenericMetaDataModeHelper<TooltipMessage>(new MetadataListItem(value, "*~" + value.ToString(), string.Format("ApoTomeControl_ToolTip{0}", value.ToString())), value));
				}
			}
		}

		/// <summary>
		/// Order matters. The lookup tables are filled first, because the warning and tooltip step
		/// and the status and grid properties read them. The devices are found before their
		/// positions are read. The objective is read before the zoom, since the zoom magnification
		/// multiplies by it. The calibration list is parsed before the click-stop table ends in the
		/// check-mark update. Active flags follow the chosen entry, and a final broadcast refreshes
		/// every binding.
		/// </summary>
		private void UpdateAll()
		{
			log.DebugFormat("[Apot] ApoTomeViewModel {0}) OnFinalInitialize", this);
			this.UpdateStatusMessages();
			this.FillGridListItems();
            this.InitializeClickStopDevices();
            this.UpdateTooltipMessages();
			this.UpdateDepthInfo();
			this.UpdateWarningStateAndTooltip();
            this.ObjectiveHasChanged();
            this.ZoomHasChanged();
            this.ZoomCalibrationHasChanged();
            this.UpdateClickStopInfoFromConfiguration();
            this.UpdateClickStopPositionFromZoom();
            this.UpdateClickStopCheckMarksFromZoomCalibration();
            this.RaiseAllPropertiesChanged();
		}
		#endregion
	}
}
