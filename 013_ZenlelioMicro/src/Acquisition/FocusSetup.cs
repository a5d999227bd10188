/*
 * Holds the focus strategy and the autofocus, hardware autofocus, software autofocus and definite
 * focus settings of an acquisition, stores them as XML and checks them against the acquisition
 * block. Each settings object is created lazily by its getter and observed through StartListening,
 * and each setter swaps which object is observed. OnObservedObjectPropertyChanged re-raises every
 * change of an observed object as a routed event of this setup. Validate gathers all rule
 * violations into one message and fails if there is any, otherwise it returns the base result.
 * Clone and LoadFromXmlCore go through the properties, so copies and loaded setups observe their
 * objects the same way.
 */
using System.ComponentModel;
using System.Text;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// Setup class for 'FocusSetup'.
	/// </summary>
	[HelperSetup("FocusSetup", HelperSetupAttribute.ContextMode.AcquisitionModeEditor)]
    public class FocusSetup : HelperSetup
    {
        #region fields

        /// <summary> focus strategy. </summary>
        private FocusStrategySetup focusStrategy;

        /// <summary> The auto focus parameters. </summary>
        private AutofocusParameters autofocusParameters;

        /// <summary> The hardware auto focus parameters. </summary>
        private HardwareAutofocusParameters hardwareAutofocusParameters;		

		/// <summary> The software auto focus parameters. </summary>
		private SoftwareAutofocusParameters softwareAutofocusParameters;

		/// <summary> The settings of the definite focus. </summary>
		private DefiniteFocusSetup definiteFocus;

		#endregion fields

		#region properties

		/// <summary> Gets or sets the focus strategy. </summary>
		public FocusStrategySetup FocusStrategy
        {
            get
			{
				if (focusStrategy == null)
				{
					// Make sure, that a Strategy is 'always' initialized
					focusStrategy = new FocusStrategySetup();
					// Listening starts here because a lazily created object never passes through
					// the setter; without this, changes to the default strategy would not be
					// forwarded.
					StartListening(focusStrategy);
				}
				return focusStrategy;
			}
            set
            {
                // The previous object stops being observed before the new one is, so a replaced
                // object no longer raises events on this setup.
                StopListening(focusStrategy);
                focusStrategy = value;
                StartListening(focusStrategy);
                OnRoutedPropertyChanged("FocusStrategy", this);
            }
        }

        /// <summary> Gets or sets the auto focus parameters. </summary>
        public AutofocusParameters AutofocusParameters
        {
            get
			{
				if (autofocusParameters == null)
				{
					// Make sure, that AutofocusParameters are 'always' initialized
					autofocusParameters = new AutofocusParameters();
					StartListening(autofocusParameters);
				}
				return autofocusParameters;
			}
            set
            {
                StopListening(autofocusParameters);
                autofocusParameters = value;
                StartListening(autofocusParameters);
                OnRoutedPropertyChanged("AutofocusParameters", this);
            }
        }

		/// <summary> Gets or sets the hardware auto focus parameters. </summary>
		public HardwareAutofocusParameters HardwareAutofocusParameters
		{
			get
			{
				if (hardwareAutofocusParameters == null)
				{
					// Make sure, that HardwareAutofocusParameters are 'always' initialized
					hardwareAutofocusParameters = new HardwareAutofocusParameters();
					StartListening(hardwareAutofocusParameters);
				}
				return hardwareAutofocusParameters;
			}
			set
			{
				StopListening(hardwareAutofocusParameters);
				hardwareAutofocusParameters = value;
				StartListening(hardwareAutofocusParameters);
				// Setting the hardware parameters raises both the general "AutofocusParameters"
				// event and the event of its own name, so listeners of either hear the change; the
				// software setter does the same.
				OnRoutedPropertyChanged("AutofocusParameters", this);
                OnRoutedPropertyChanged("HardwareAutofocusParameters", this);
            }
		}

		/// <summary> Gets or sets the software autofocus parameters. </summary>
		public SoftwareAutofocusParameters SoftwareAutofocusParameters
		{
			get
			{
				if (softwareAutofocusParameters == null)
				{
					// Make sure, that SoftwareAutofocusParameters are 'always' initialized
					softwareAutofocusParameters = new SoftwareAutofocusParameters();
					StartListening(softwareAutofocusParameters);
				}
				return softwareAutofocusParameters;
			}
			set
			{
				StopListening(softwareAutofocusParameters);
				softwareAutofocusParameters = value;
				StartListening(softwareAutofocusParameters);
				OnRoutedPropertyChanged("AutofocusParameters", this);
                OnRoutedPropertyChanged("SoftwareAutofocusParameters", this);
            }
		}

		/// <summary> Gets or sets the settings for the definite focus setup. </summary>
		public DefiniteFocusSetup DefiniteFocus
		{
			get
			{
				if (definiteFocus == null)
				{
					// Make sure, that DefiniteFocus is 'always' initialized
					definiteFocus = new DefiniteFocusSetup();
					StartListening(definiteFocus);
				}
				return definiteFocus;
			}
			set
			{
				StopListening(definiteFocus);
				definiteFocus = value;
				StartListening(definiteFocus);
				OnRoutedPropertyChanged("DefiniteFocus", this);
			}
		}

		#endregion properties

		#region methods

        /// <summary>
		/// Validates this instance.
		/// </summary>
		/// <param name="parentExperiment">The parent experiment.</param>
		/// <param name="acquisitionBlock">The acquisition block.</param>
		/// <returns>
		/// A <see cref="ValidationResult"/> object.
		/// </returns>
		public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
		{
			// Every failing rule appends one line, so a single call reports all problems together.
			var messageBuilder = new StringBuilder();
			
			// Reading SoftwareAutofocusParameters creates the default object when none exists, so
			// an unset setup is checked against the default search range type.
			if ((focusStrategy != null) && FocusHelper.IsRelativeSoftwareAutofocusStrategy(this.focusStrategy.StrategyMode) && (SoftwareAutofocusParameters.SearchRangeType != SearchRangeType.Relative))
			{
				messageBuilder.AppendLine(Localizer.Instance.GetString("FocusSetup_ValidateMessageSoftwareAutofocusRelative", "For the selected focus strategy, the software autofocus search range has to be relative. Please set the Autofocus Search Range to 'Relative'."));
			}

			// The reference channel check runs only when the block has a multi-track setup and the
			// strategy is a software autofocus strategy.
			var multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof (MultiTrackSetup)) as MultiTrackSetup;
			if ((multiTrackSetup != null) && (focusStrategy != null) && FocusHelper.IsSoftwareAutofocusStrategy(this.focusStrategy.StrategyMode))
			{
				foreach (TrackSetup track in multiTrackSetup.Tracks)
				{
					foreach (ChannelSetup channelSetup in track.Channels)
					{
						var imagingSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
						// A message is appended for each channel that has the reference channel
						// id, uses a CameraFrameSetup and whose imaging device fails
						// FocusHelper.CheckAutoFocusPossibility; channels with other grabber
						// setups are skipped.
						if (this.focusStrategy.ReferenceChannelId == channelSetup.ChannelSetupId && null != imagingSetup && !FocusHelper.CheckAutoFocusPossibility(imagingSetup.SelectedImagingDevice, false))
						{
							messageBuilder.AppendLine(Localizer.Instance.GetString("FocusSetup_ReferenceChannelUsesApoTomeCamera", "The selected reference channel uses the ApoTome camera. Autofocus is not possible with ApoTome camera."));
						}
					}
				}
			}

			var timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof (TimeSeriesSetup)) as TimeSeriesSetup;
			var tilesSetup = acquisitionBlock.GetDimensionSetup(typeof (RegionsSetup)) as RegionsSetup;

			// Focus action strategies are checked only when a time series or tiles are active;
			// with neither active, no focus action is required.
			if (focusStrategy != null && FocusHelper.IsFocusActionStrategy(focusStrategy.StrategyMode))
			{
				if (((timeSeriesSetup != null) && (timeSeriesSetup.IsActivated))
					|| ((tilesSetup != null) && (tilesSetup.IsActivated)))
				{
					// Because && binds tighter than ||, this means: an active time series with a
					// time series focus action, or active tiles with a tile or a region focus
					// action. Active tiles with only a time series action and no active time
					// series give false.
					bool hasAtleastOneFocusAction = (timeSeriesSetup != null) && timeSeriesSetup.IsActivated && (focusStrategy.TimeSeriesIntervalInfo.HasEnabledFocusAction)
						|| (tilesSetup != null) && tilesSetup.IsActivated && ((focusStrategy.TilesIntervalInfo.HasEnabledFocusAction)
						|| (focusStrategy.RegionsIntervalInfo.HasEnabledFocusAction));

					var definiteFocusMessage = string.Empty;
					if (!hasAtleastOneFocusAction)
					{
						if (FocusHelper.IsDefiniteFocusStrategy(focusStrategy.StrategyMode))
						{
							// only warn if periodic is turned off
							if (!DefiniteFocus.IsPeriodicStabilization)
							{
								// A definite focus strategy without any focus action is accepted
								// while periodic stabilization is on; this message is added only
								// when it is off.
								messageBuilder.AppendLine(Localizer.Instance.GetString("FocusSetup_ValidateMessageDefiniteFocusNoPeriodic", "For a definite focus strategy, either the periodic stabilization has to be enabled or at least one loop has to define a focussing action. Please select a suitable focussing action on at least one loop."));
							}
						}
						else
						{
							// Every other focus action strategy needs at least one focus action,
							// with no exception.
							messageBuilder.AppendLine(Localizer.Instance.GetString("FocusSetup_ValidateMessageNoFocusAction", "For the selected focus strategy, at least one loop has to define a focussing action. Please select a suitable focussing action on at least one loop."));
						}
					}
				}
			}

			// Focus surface update strategies => warn for dimension order, if "Time > Tile" is used instead of required "Tile > Time" order
			if (focusStrategy != null && FocusHelper.GetFocusSurfaceUpdateAction(this.focusStrategy.StrategyMode) != FocusSurfaceUpdateAction.None && timeSeriesSetup != null && timeSeriesSetup.IsActivated)
			{
				// The tiles setup must lie somewhere in the chain of first sub-dimensions below
				// the time series; nothing is reported when tiles are inactive.
				if (tilesSetup != null && tilesSetup.IsActivated && !IsChildSetupOf(tilesSetup, timeSeriesSetup))
				{
					messageBuilder.AppendLine(Localizer.Instance.GetString("FocusSetup_ValidateMessageInvalidDimensionOrderForFocusSurfaceUpdateStrategy", "For the selected focus strategy, the dimension order has to be \"All Tile Regions per Time Point\" and not the selected one. Please change the dimension order or select a different focus strategy."));
				}
			}

			if (!string.IsNullOrEmpty(messageBuilder.ToString()))
			{
				// Any collected text makes the result invalid and carries all messages; base
				// validation does not run in that case.
				return new ValidationResult(false, messageBuilder.ToString());
			}
			return base.Validate(parentExperiment, acquisitionBlock);
		}
        /// <summary>  Creates a clone. </summary>
		/// <returns>A new instance with cloned content.</returns>
		public override object Clone()
        {
            var result = new FocusSetup();

            // Base state is copied first; then each settings object that exists on the source is
            // cloned.
            SetClone(result, this);

			// clone additional properties of this type
			if (focusStrategy != null)
			{
				// Assigning through the setter makes the copy observe its cloned object and raises
				// a change event on the copy. Objects never created on the source stay null on the
				// copy until first accessed.
				result.FocusStrategy = (FocusStrategySetup)focusStrategy.Clone();
			}
			
			if (autofocusParameters != null)
			{
				result.AutofocusParameters = this.autofocusParameters.Clone();
			}
			
			if (hardwareAutofocusParameters != null)
			{
				result.HardwareAutofocusParameters = this.hardwareAutofocusParameters.Clone();
			}
			
			if (softwareAutofocusParameters != null)
			{
				result.SoftwareAutofocusParameters = this.softwareAutofocusParameters.Clone();
			}

			if (definiteFocus != null)
			{
				result.DefiniteFocus = (DefiniteFocusSetup)definiteFocus.Clone();
			}
			
			return result;
        }

		/// <summary>
		/// Called when [observed object property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The PropertyChangedEventArgs instance containing the event data.</param>
		protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The observed object's own property name is passed on unchanged, with the observed
			// object as source.
			OnRoutedPropertyChanged(e.PropertyName, sender);
		}

		/// <summary> Loads the type specific parameters from XML. </summary>
		/// <param name="st"> The storage to load from. </param>
		protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

			// Loading goes through the getters, so each object exists and is observed before its
			// element's data is read into it.
			st.LoadElementData("FocusStrategy", FocusStrategy);
			st.LoadElementData("Autofocus", AutofocusParameters);
            st.LoadElementData("HardwareAutofocus", HardwareAutofocusParameters);
            st.LoadElementData("SoftwareAutofocus", SoftwareAutofocusParameters);
			st.LoadElementData("DefiniteFocus", DefiniteFocus);
		}

		/// <summary> Saves the type specific parameters to XML. </summary>
		/// <param name="st"> The storage to save to. </param>
		protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

			// write properties ouf of 'Focus Strategy'
			st.SaveAddElementData("FocusStrategy", focusStrategy);

			// write properties ouf of 'Autofocus'
			st.SaveAddElementData("Autofocus", autofocusParameters);

			// write properties ouf of 'HardwareAutofocus'
			st.SaveAddElementData("HardwareAutofocus", hardwareAutofocusParameters);

            // write properties ouf of 'SoftwareAutofocus'
            st.SaveAddElementData("SoftwareAutofocus", softwareAutofocusParameters);

			// write 'DefiniteFocus'
			st.SaveAddElementData("DefiniteFocus", this.definiteFocus);
        }

        /// <summary>
        /// Checks if childToFind is child of parent.
        /// </summary>
        /// <param name="childToFind"></param>
        /// <param name="parent"></param>
        /// <returns>Is childToFind child of parent.</returns>
        private static bool IsChildSetupOf(DimensionSetup childToFind, DimensionSetup parent)
        {
            // Only the first sub-dimension of each level is followed, walking down the chain
            // recursively. For a time series whose first sub-dimension is the tiles setup, asking
            // for (tiles, time series) returns true; with the order reversed it returns false,
            // because the time series sits above the tiles.
            if (null != parent.SubDimensionSetups && parent.SubDimensionSetups.Count > 0)
            {
                DimensionSetup subDimensionSetup = parent.SubDimensionSetups[0];
                if (subDimensionSetup == childToFind)
                {
                    return true;
                }
                return IsChildSetupOf(childToFind, subDimensionSetup);
            }
            // A setup without sub-dimensions ends the walk with false.
            return false;
        }
        #endregion methods
    }
}
