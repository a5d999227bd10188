/*
 * Decides, for each loop level of an acquisition run, when to move the focus, run a software or
 * hardware autofocus, or initialize or stabilize the definite focus, and writes every such action
 * as a focus event into the image metadata. InitializeInRootLoop must run first: it resolves the
 * reference channel, the device infos, the loop layout and the starting reference positions.
 * During the run, the SetRequestStateFor* methods only set focusState to Requested and choose an
 * actionEntity. The ExecuteRequestFor* methods then act on that request and usually mark it Done.
 * The fields referencePosition, centerReferencePosition and relativeReferencePosition carry the
 * current focus reference between loops and are the base for per-track offsets. In protocol mode
 * the same decisions add high-level protocol entries, guarded by time-series conditions, instead
 * of moving hardware.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Compounds;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Autofocus = Zenlelio.Micro.Components.Compounds.Autofocus;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The focus helper.
    /// </summary>
    /// <seealso cref="Zenlelio.Micro.AcquisitionEngine.ExperimentContextEntry" />
    internal class FocusHelper : ExperimentContextEntry
    {
        #region Private Types

        /// <summary>
        /// Defines the loop type in which the execution points for performing software autofocus or definite focusings are located.
        /// </summary>
        private enum ExecuteLoopType
        {
            /// <summary>
            /// No loop available.
            /// </summary>
            None = 0,

            /// <summary>
            /// In the multi-track loop.
            /// </summary>
            MultiTrackLoop = 1,

            /// <summary>
            /// In the z-stack loop.
            /// </summary>
            ZStackLoop = 2,
        }

        /// <summary>
        /// Defines the requested interval actions.
        /// </summary>
        private enum IntervalFocusActionType
        {
            /// <summary>
            /// No action requested.
            /// </summary>
            None = 0,

            /// <summary>
            /// Main interval actions.
            /// </summary>
            MainInterval = 1,

            /// <summary>
            /// Sub interval actions.
            /// </summary>
            SubInterval = 2,
        }

        /// <summary>
        /// Defines the states for initiate and stabilize of a definite focus.
        /// </summary>
        private enum DefiniteFocusAction
        {
            /// <summary>
            /// No action needed.
            /// </summary>
            None = 0,

            /// <summary>
            /// Initiate of a definite focus at a specified position
            /// </summary>
            Initialize = 1,

            /// <summary>
            /// Stabilize of a definite focus
            /// </summary>
            Stabilize = 2,
        }

        /// <summary>
        /// Defines the states for focusing.
        /// </summary>
        private enum FocusState
        {
            /// <summary>
            /// No focus needed.
            /// </summary>
            None = 0,

            /// <summary>
            /// A focus was requested.
            /// </summary>
            Requested = 1,

            /// <summary>
            /// A focus has been done.
            /// </summary>
            Done = 2,
        }

        /// <summary>
        /// Defines the hints for tiles loops.
        /// </summary>
        private enum TilesLoopHint
        {
            /// <summary>
            /// No hints.
            /// </summary>
            None = 0,

            /// <summary>
            /// The <see cref="FocusHelper.SetRequestStateForTilesLoop"/> method should request focusing on the first tile.
            /// </summary>
            RequestOnFirstTile = 1,
        }

        /// <summary>
        /// The result of a performed autofocus run.
        /// </summary>
        private sealed class AutofocusResult
        {
            #region Private Fields

            /// <summary>
            /// Immutable after construction; PerformAutofocus builds one from the device response,
            /// and callers must check IsSuccessful before using Position.
            /// </summary>
            private bool isSuccessful;
            private double position;

            #endregion Private Fields

            #region Public Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AutofocusResult"/> class.
            /// </summary>
            /// <param name="isSuccessful">Determines whether the autofocus run was successful.</param>
            /// <param name="position">The determined position (Only relevant if <paramref name="isSuccessful"/> is <c>true</c>).</param>
            public AutofocusResult(bool isSuccessful, double position)
            {
                this.isSuccessful = isSuccessful;
                this.position = position;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether the autofocus run was successful.
            /// </summary>
            public bool IsSuccessful
            {
                get { return this.isSuccessful; }
            }

            /// <summary>
            /// Gets the determined position (Only relevant if <see cref="IsSuccessful"/> is <c>true</c>).
            /// </summary>
            public double Position
            {
                get { return this.position; }
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "IsSuccessful = {0}, Position = {1}", this.isSuccessful, this.position);
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Holds a reference to a loop and its current state value regarding focussing.
        /// </summary>
        private class LoopInfo
        {
            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether the reference loop is available.
            /// </summary>
            public bool IsAvailable
            {
                // Availability depends only on the loop reference. ReinitializeLoops clears all
                // references and sets them again on every root-loop initialization, so a loop from
                // an earlier run never stays available.
                get { return this.Loop != null; }
            }

            /// <summary>
            /// Gets or sets a reference to a resolved loop.
            /// </summary>
            public LoopEntity Loop { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether the loop is checked for a focus request.
            /// </summary>
            public bool CheckFocusRequest { get; set; }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
            public override string ToString()
            {
                return string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "IsAvailable = {0}, Loop Type = {1}, CheckFocusRequest = {2}",
                    this.IsAvailable, this.Loop != null ? this.Loop.GetType().Name : "null", this.CheckFocusRequest);
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Start time and focus position captured by StabilizationStartedHandler for one periodic
        /// stabilization run, so that StabilizationFinishedHandler can compute the duration and
        /// write a single event. An instance exists only between those two callbacks.
        /// </summary>
        private class DefiniteFocusStabilizeRecordingValues
        {
            public DateTime StartTime { get; set; }

            public double StartPosition { get; set; }
        }

        /// <summary>
        /// Common base of the two device infos. IsAvailable is set only by the derived constructors
        /// and stays false when the hardware component is missing.
        /// </summary>
        private abstract class FocusDeviceInfo
        {
            public bool IsAvailable { get; protected set; }

            public override string ToString()
            {
                return string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}: IsAvailable = {1}", GetType().Name, this.IsAvailable);
            }
        }

        /// <summary>
        /// Holds the device information which is needed for the autofocus devices.
        /// </summary>
        /// <seealso cref="Zenlelio.Micro.LM.AcquisitionEngine.FocusHelper.FocusDeviceInfo" />
        private sealed class AutofocusDeviceInfo : FocusDeviceInfo
        {
            #region Private Fields

            private AutofocusParameters autofocusParameters;
            private HardwareAutofocusParameters hardwareAutofocusParameters;
            private SoftwareAutofocusParameters softwareAutofocusParameters;
            private bool isRelativeSearchRange;

            #endregion Private Fields

            #region Public Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AutofocusDeviceInfo"/> class.
            /// </summary>
            /// <param name="context">The <see cref="ExperimentContext"/>.</param>
            /// <param name="referenceChannel">The reference <see cref="ChannelData"/>.</param>
            /// <param name="strategyMode">The strategy mode.</param>
            public AutofocusDeviceInfo([NotNull] ExperimentContext context, [NotNull] ChannelData referenceChannel, FocusStrategyMode strategyMode)
            {
                // Looked up by component id. If no component with that id exists, or it is not an
                // Autofocus, the result is null; IsAvailable then stays false and every other
                // property keeps its default value.
                this.Autofocus = HardwareManager.Instance.HardwareComponentById("Autofocus") as Autofocus;
                if (this.Autofocus != null && this.Autofocus.IsControllable)
                {
                    // Available means present and controllable. Parameters and camera are set up
                    // below only when the block carries focus data, so IsAvailable can be true
                    // while both Has* flags are still false.
                    this.IsAvailable = true;

                    // Borrow the autofocus parameters from the acquisition setup
                    AcquisitionBlockData acquisitionBlock = context.ExperimentBlock as AcquisitionBlockData;
                    if (acquisitionBlock != null)
                    {
                        FocusData focusData = acquisitionBlock.FocusData();
                        this.autofocusParameters = focusData.AutofocusParameters;            // Is needed always
                        this.hardwareAutofocusParameters = focusData.HardwareAutofocusParameters; // Is only needed if the hardware autofocus is executed during the acquisition
                        this.softwareAutofocusParameters = focusData.SoftwareAutofocusParameters; // Is only needed if the software autofocus is executed during the acquisition

                        // A kind of autofocus counts as present only when the experiment supplies
                        // its parameters and the device can control it. A device that has a
                        // hardware autofocus therefore still reports false if the setup has no
                        // hardware parameters.
                        this.HasHardwareAutofocus = this.hardwareAutofocusParameters != null && this.Autofocus.IsHardwareAutofocusControllable;
                        this.HasSoftwareAutofocus = this.softwareAutofocusParameters != null && this.Autofocus.IsSoftwareAutofocusControllable;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("AutofocusDeviceInfo(): this.HasHardwareAutofocus = {0}", this.HasHardwareAutofocus);
                            Log.DebugFormat("AutofocusDeviceInfo(): this.HasSoftwareAutofocus = {0}", this.HasSoftwareAutofocus);
                        }

                        AutofocusStrategyMode autofocusStrategyMode = Zenlelio.Micro.Acquisition.FocusHelper.GetAutofocusStrategyModeFromFocusStrategy(strategyMode, focusData.FocusStrategy.HardwareAutofocusOptions);
                        // FocusActionType is derived from the same autofocus mode, so events
                        // written by PerformAutofocus carry the matching action type unless a
                        // caller passes its own.
                        this.FocusActionType = Zenlelio.Micro.Acquisition.FocusHelper.GetFocusActionType(autofocusStrategyMode);
                        // Assigning through the property writes the mode into autofocusParameters
                        // and, if it changed, already pushes all parameters to the device once.
                        // The SetAutofocusParameters call further down pushes them again with the
                        // reduced hardware parameter set, and that later call is the state the
                        // device keeps.
                        this.StrategyMode = autofocusStrategyMode;
                        Log.DebugFormat("AutofocusDeviceInfo(): Default autofocusStrategyMode = {0}", autofocusStrategyMode);

                        // First set the autofocus data so that the devices validate all needed parameters
                        this.AdaptAutofocusData(strategyMode);
                        Log.DebugFormat("AutofocusDeviceInfo(): Software autofocus SearchRangeType = {0}", softwareAutofocusParameters != null ? softwareAutofocusParameters.SearchRangeType : null);

                        HardwareAutofocusParameters adaptedHardwareAutofocusParameters = null;
                        // When the hardware autofocus is neither used by the strategy nor by the
                        // focus surface determination, null is handed to the device for the
                        // hardware part instead of the stored hardware parameters.
                        if (this.hardwareAutofocusParameters != null && this.HasHardwareAutofocus)
                        {
                            // Pass the hardware autofocus parameter only if the hardware autofocus is used
                            // Check for executed autofocus and not for focus surface determination because the contrast criterion for the hardware autofocus
                            // is used also for the focus surface determination
                            if (Zenlelio.Micro.Acquisition.FocusHelper.IsHardwareAutofocusStrategyMode(autofocusStrategyMode) ||
                                focusData.FocusStrategy.IsFocusSurfaceDeterminedWithHardwareAutofocus())
                            {
                                Log.Debug("AutofocusDeviceInfo(): The hardware autofocus is needed during the experiment -> Setting the hardware autofocus parameters.");
                                adaptedHardwareAutofocusParameters = this.hardwareAutofocusParameters;
                            }
                        }

                        // Pushes the general parameters, the possibly null hardware parameters and
                        // the already adapted software parameters in one call. AdaptAutofocusData
                        // ran just before, so a relative search range forced by the strategy is
                        // part of this call.
                        this.Autofocus.SetAutofocusParameters(this.autofocusParameters, adaptedHardwareAutofocusParameters, this.softwareAutofocusParameters);

                        // The reference channel's camera and validated parameters are only the
                        // default. PerformAutofocus sets the camera again before each run, using
                        // the channel it was asked to focus on.
                        this.Autofocus.SetCamera(referenceChannel.ImagingDeviceName, referenceChannel.ValidatedCameraParameters);
                    }
                }
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// Gets the <see cref="Autofocus"/>.
            /// </summary>
            public Autofocus Autofocus { get; private set; }

            /// <summary>
            /// Gets or sets the <see cref="AutofocusStrategyMode"/>.
            /// </summary>
            public AutofocusStrategyMode StrategyMode
            {
                // Without acquisition focus data the getter reports Software and the setter does
                // nothing. EnsureFocusSurfaceDetermined saves and restores the mode through this
                // property, so in that case the save and restore have no effect.
                get { return this.autofocusParameters != null ? this.autofocusParameters.StrategyMode : AutofocusStrategyMode.SoftwareAutofocus; }
                set
                {
                    // The device is reparameterized only when the mode really changes. This call
                    // pushes the full stored hardware parameter set, not the reduced set chosen in
                    // the constructor.
                    if (this.autofocusParameters != null && this.autofocusParameters.StrategyMode != value)
                    {
                        this.autofocusParameters.StrategyMode = value;
                        this.Autofocus.SetAutofocusParameters(this.autofocusParameters, this.hardwareAutofocusParameters, this.softwareAutofocusParameters);
                    }
                }
            }

            /// <summary>
            /// Gets a value indicating whether the search range is relative.
            /// </summary>
            public bool IsRelativeSearchRange
            {
                get { return this.isRelativeSearchRange; }
            }

            /// <summary>
            /// Gets a value indicating whether the <see cref="Autofocus"/> has a hardware autofocus and the experiment has set it's parameters.
            /// </summary>
            public bool HasHardwareAutofocus { get; private set; }

            /// <summary>
            /// Gets a value indicating whether the <see cref="Autofocus"/> has a software autofocus and the experiment has set it's parameters.
            /// </summary>
            public bool HasSoftwareAutofocus { get; private set; }

            /// <summary>
            /// Gets the focus action type.
            /// </summary>
            public FocusActionEventMetadata.FocusActionType FocusActionType { get; private set; }

            #endregion Public Properties

            #region Private Methods

            /// <summary>
            /// Adapts the autofocus data to the needs of focus strategies.
            /// </summary>
            /// <param name="strategyMode">The focus strategy.</param>
            private void AdaptAutofocusData(FocusStrategyMode strategyMode)
            {
                // Example: a relative software strategy combined with an absolute SearchRangeType
                // switches the type to Relative. A strategy that is not relative leaves whatever
                // type the setup had.
                if (this.softwareAutofocusParameters != null && strategyMode.IsRelativeSoftwareAutofocusStrategy() && this.softwareAutofocusParameters.SearchRangeType != SearchRangeType.Relative)
                {
                    this.softwareAutofocusParameters.SearchRangeType = SearchRangeType.Relative;

                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("AdaptAutofocusData(): Set the software autofocus SearchRangeType to '{1}' which is needed for the focus strategy '{0}'.", strategyMode, this.softwareAutofocusParameters.SearchRangeType);
                    }
                }

                // Cached for DetermineZPositionByAutofocus, which only passes a region's stored z
                // as the search center when this is true.
                this.isRelativeSearchRange = this.softwareAutofocusParameters != null && this.softwareAutofocusParameters.SearchRangeType == SearchRangeType.Relative;
            }

            #endregion Private Methods
        }

        /// <summary>
        /// Holds the device information which is needed for the definite focus devices.
        /// </summary>
        /// <seealso cref="Zenlelio.Micro.LM.AcquisitionEngine.FocusHelper.FocusDeviceInfo" />
        private sealed class DefiniteFocusDeviceInfo : FocusDeviceInfo
        {
            private DefiniteFocusSetup definiteFocusSetup;

            /// <summary>
            /// Initializes a new instance of the <see cref="DefiniteFocusDeviceInfo"/> class.
            /// </summary>
            /// <param name="context">The <see cref="ExperimentContext"/>.</param>
            public DefiniteFocusDeviceInfo([NotNull] ExperimentContext context)
            {
                // The stabilizer is optional. IsAvailable depends only on the component existing,
                // not on whether the focus setup was found.
                this.FocusStabilizer = HardwareManager.Instance.HardwareComponentById("MTBFocusStabilizer") as MtbFocusStabilizer;

                AcquisitionBlockData acquisitionBlock = context.ExperimentBlock as AcquisitionBlockData;
                if (acquisitionBlock != null)
                {
                    this.definiteFocusSetup = acquisitionBlock.FocusData().DefiniteFocus;
                }

                if (this.FocusStabilizer != null)
                {
                    this.IsAvailable = true;
                }
            }

            /// <summary>
            /// Gets the <see cref="MtbFocusStabilizer"/>.
            /// </summary>
            public MtbFocusStabilizer FocusStabilizer { get; private set; }

            /// <summary>
            /// Gets the a value indicating whether the definite focus should be periodically stabilizing.
            /// </summary>
            /// <value>
            ///   <c>true</c> if the definite focus should be periodically stabilizing; otherwise, <c>false</c>.
            /// </value>
            public bool IsPeriodicStabilization
            {
                // These setup values are read on every access, not copied. InitializeDefiniteFocus
                // combines them with the loop layout to decide whether periodic stabilization runs
                // and whether it is paused around acquisitions.
                get { return this.definiteFocusSetup.IsPeriodicStabilization; }
            }

            /// <summary>
            /// Gets a value indicating whether the periodic stabilization should be paused at beginning of the acquisition.
            /// </summary>
            /// <value>
            ///   <c>true</c> if the periodic stabilization should be paused at beginning of the acquisition; otherwise, <c>false</c>.
            /// </value>
            public bool IsPausedDuringAcquisition
            {
                get { return this.definiteFocusSetup.IsPausedDuringAcquisition; }
            }

            /// <summary>
            /// Gets the period we have to use for initialize and periodic stabilization in ms.
            /// </summary>
            /// <value>
            /// The period we have to use for initialize and periodic stabilization in ms.
            /// </value>
            public uint Period
            {
                // Used both when starting periodic stabilization and, through SetPeriod, to
                // configure the stabilizer before its events are registered.
                get { return this.definiteFocusSetup.Period; }
            }

            /// <summary>
            /// Sets the period in <see cref="FocusStabilizer" />.
            /// </summary>
            public void SetPeriod()
            {
                // Copies the configured period to the stabilizer. InitializeDefiniteFocus calls
                // this just before registering the stabilization callbacks and starting periodic
                // stabilization.
                if (this.FocusStabilizer != null)
                {
                    this.FocusStabilizer.Period = this.definiteFocusSetup.Period;
                }
            }

            public override string ToString()
            {
                return string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}, IsPeriodicStabilization = {1}, IsPausedDuringAcquisition = {2}, Period = {3}", base.ToString(),
                    this.IsPeriodicStabilization, this.IsPausedDuringAcquisition, this.Period);
            }
        }

        #endregion Private Types

        #region Private Fields

        /// <summary>
        /// Log is the diagnostic log. UserLog carries the warnings and errors that are meant for
        /// the user, which is why device failures and unsupported strategies are reported there.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FocusHelper));
        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(FocusHelper));

        /// <summary>
        /// Resolved in Initialize. It supplies the current position groups, region index and tile
        /// used for the wait position, for region metadata in focus events and for the tile
        /// recalculation after the surface is determined.
        /// </summary>
        private TilesHelper tilesHelper;

        private AcquisitionBlockData activeAcquisitionBlock;

        /// <summary>
        /// Both are read from the active acquisition block in InitializeInRootLoop. strategyMode
        /// drives nearly every switch in this class, and strategy holds the interval settings, the
        /// fixed z position and the wait position.
        /// </summary>
        private FocusStrategySetup strategy;
        private FocusStrategyMode strategyMode;

        // Inside the iterations we need the current focusState
        private FocusState focusState;
        /// <summary>
        /// Channel used for every autofocus run that is not per track, and whose Track decides
        /// which track triggers focusing in the multi-track loop. It is chosen by
        /// ReinitializeReferenceChannel and is null only when the block has no usable channel, in
        /// which case InitializeInRootLoop fails.
        /// </summary>
        private ChannelData referenceChannel;
        /// <summary>
        /// Which kind of focusing the pending request asks for. In the execute methods MainAction
        /// leads to a software autofocus run and ThirdAction to a definite focus stabilization,
        /// while SecondAction marks the hardware-autofocus strategies, whose execute branches do
        /// not look at it.
        /// </summary>
        private FocusActionEntity actionEntity;

        /// <summary>
        /// One LoopInfo per loop kind. ReinitializeLoops fills the loop references from the loop
        /// tree and sets CheckFocusRequest on the loops where focus requests are decided; every
        /// SetRequestStateFor* method returns at once when its flag is false.
        /// </summary>
        private LoopInfo rootLoopInfo = new LoopInfo();
        private LoopInfo timeSeriesLoopInfo = new LoopInfo();
        private LoopInfo regionsLoopInfo = new LoopInfo();
        private LoopInfo tilesLoopInfo = new LoopInfo();
        private LoopInfo zstackLoopInfo = new LoopInfo();
        private LoopInfo highSpeedRecorderLoopInfo = new LoopInfo();
        /// <summary>
        /// True when the multi-track loop is the direct child of the z-stack loop, and also when
        /// there is no z-stack at all. It decides whether the z-stack center or the per-track
        /// reference is used and whether slice positions become the reference for track offsets.
        /// </summary>
        private bool isZStackAboveTracksLoop = true;
        /// <summary>
        /// True when the time series loop is the child or grandchild of the regions loop. With this
        /// nesting no focus surface update action is chosen, and in protocol mode the support-point
        /// strategy is accepted in the regions and tiles loops.
        /// </summary>
        private bool isRegionsAboveTimeSeriesLoop;

        /// <summary>
        /// referencePosition is the absolute focus position that track offsets and focus moves
        /// refer to. centerReferencePosition is the z-stack center used when the z-stack encloses
        /// the tracks. hasSetReferencePosition records that the first all-tracks autofocus of an
        /// iteration has already set the reference.
        /// </summary>
        private double referencePosition;
        private double centerReferencePosition;
        private bool hasSetReferencePosition;
        /// <summary>
        /// Per-track offsets measured by the all-tracks software autofocus, relative to the
        /// reference position. The dictionary is cleared on each root-loop initialization and read
        /// by GetOffsetForTrack.
        /// </summary>
        private Dictionary<TrackData, double> trackOffsets = new Dictionary<TrackData, double>();

        private AutofocusDeviceInfo autofocusDeviceInfo;
        private DefiniteFocusDeviceInfo definiteFocusDeviceInfo;
        /// <summary>
        /// True in high speed recorder run mode. It disables track offset adaption and keeps
        /// InitializeDefiniteFocus and AdaptAutofocusDevice from stopping a periodically running
        /// stabilizer or hardware autofocus.
        /// </summary>
        private bool isContinuousMode;
        /// <summary>
        /// Whether the before-iteration focus actions run in the z-stack loop or in the multi-track
        /// loop. Each ExecuteRequestFor*BeforeIteration method returns at once unless this matches
        /// its own loop.
        /// </summary>
        private ExecuteLoopType executeLoopType;
        /// <summary>
        /// Set when a definite focus device exists and the strategy is a definite focus strategy.
        /// It gates the definite focus initialization, periodic stabilization and the interpolated
        /// focus surface update.
        /// </summary>
        private bool isDefiniteFocusRequired;

        /// <summary>
        /// Carries a request from the regions loop down to the tiles loop, so the first tile of a
        /// region is focused even when the tiles interval would not request it. It is cleared as
        /// soon as the tiles loop uses it.
        /// </summary>
        private TilesLoopHint tilesLoopHint;

        // only if definite focus is executed
        private bool isPeriodicStabilizationEnabled;
        /// <summary>
        /// Defaults to true. InitializeDefiniteFocus narrows it so that periodic stabilization is
        /// paused around acquisitions only when the setup asks for it or a z-stack or regions loop
        /// exists.
        /// </summary>
        private bool isStabilizingPausingRequired = true;

        /// <summary>
        /// Only for InitialDefiniteFocus with a regions loop and the tiles setup option enabled:
        /// each tile region keeps its own calculated z position instead of a move to the fixed z
        /// position.
        /// </summary>
        private bool useZPositionFromTileRegion;

        /// <summary>
        /// The main focus drive. It may be null, which InitializeInRootLoop accepts only for
        /// strategy Off without track offsets; most execute methods read positions from it without
        /// a further check.
        /// </summary>
        private MtbFocus focus;
        /// <summary>
        /// Non-null only between the start and the finish callback of a periodic stabilization run
        /// that was recorded.
        /// </summary>
        private DefiniteFocusStabilizeRecordingValues stabilizeRecordingValues;

        /// <summary>
        /// Chosen once per root-loop initialization from the strategy and the available devices.
        /// None disables the regions-loop surface device initialization, the wait position and all
        /// time-series surface updates.
        /// </summary>
        private FocusSurfaceUpdateAction focusSurfaceUpdateAction;
        /// <summary>
        /// Set after the first successful surface device initialization in the regions loop. The
        /// time-series update strategies only request focusing after it is set.
        /// </summary>
        private bool wasFocusSurfaceDeviceReinitializedInRegionsLoop;
        /// <summary>
        /// Cached result of GetWaitPositionForRegionsLoop as x, y and z. Its z also takes priority
        /// when periodic stabilization is restarted with a move.
        /// </summary>
        private Tuple<double, double, double> waitPositionForRegionsLoop;
        /// <summary>
        /// Position found by the first autofocus in the regions loop, and the drift measured from
        /// it by later time-series autofocus runs; GetFocusSurfaceAdaptionOffset returns the drift.
        /// </summary>
        private double focusSurfaceDeviceInitialPosition;
        private double focusSurfaceDeviceOffset;

        /// <summary>
        /// In protocol mode the methods add entries to a HighLevelProtocolList instead of moving
        /// hardware. rootLoopConditionIsFullfilled makes the conditional protocol builders add
        /// their bodies without a time-series branch.
        /// </summary>
        private bool isProtocolMode;
        private bool rootLoopConditionIsFullfilled;
        /// <summary>
        /// Current relative z-slice position in protocol mode. It is added to a track's offset
        /// because the focus then runs in reference mode and takes relative positions.
        /// </summary>
        private double relativeReferencePosition;
        /// <summary>
        /// OR-combined conditions on the time index and the sub-interval counter, collected by
        /// SetRequestStateForTimeSeriesLoop in protocol mode. The software autofocus and definite
        /// focus protocol builders wrap their bodies in a branch on these.
        /// </summary>
        private HighLevelProtocolBooleanOperator timeSeriesSWAFCondition = new HighLevelProtocolBooleanOperator(HighLevelProtocolBooleanOperator.Operator.Or);
        private HighLevelProtocolBooleanOperator timeSeriesDFCondition = new HighLevelProtocolBooleanOperator(HighLevelProtocolBooleanOperator.Operator.Or);

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FocusHelper"/> class.
        /// </summary>
        /// <param name="context">The <see cref="ExperimentContext"/>.</param>
        public FocusHelper([NotNull] ExperimentContext context)
            : base(context)
        {
            // Default before the first run. InitializeInRootLoop recomputes it from the run mode
            // and the tracks' configured offsets.
            this.IsOffsetAdaptionEnabled = true;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the periodic stabilization is paused.
        /// </summary>
        public bool IsPeriodicStabilizationPaused { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the offset adaption of the tracks is done.
        /// </summary>
        public bool IsOffsetAdaptionEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the microscope has to move to the wait position in the regions loop.
        /// </summary>
        public bool IsMoveToWaitPositionInRegionsLoopRequired { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the surface is determined by the autofocus device.
        /// </summary>
        public bool IsFocusSurfaceDeterminedWithAutofocus { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Determines whether the specified <paramref name="strategyMode" /> is allowed for the high speed recorder during the acquisition.
        /// </summary>
        /// <param name="strategyMode">The strategy mode.</param>
        /// <returns>
        ///   <c>true</c> if the specified strategy is allowed for the high speed recorder; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsStrategyAllowedForHighSpeedRecorder(FocusStrategyMode strategyMode)
        {
            // Strategies not listed here are refused by
            // CheckAndExecuteRequestForHighSpeedRecorderLoop with a warning, so no focusing action
            // happens for them in camera streaming mode.
            return strategyMode == FocusStrategyMode.None ||
                strategyMode == FocusStrategyMode.InitialDefiniteFocus ||
                strategyMode == FocusStrategyMode.SupportPointsMapDetermination ||
                strategyMode == FocusStrategyMode.SoftwareAutofocusSupportPointsMap ||
                strategyMode == FocusStrategyMode.FocusSurfaceDetermination ||
                strategyMode == FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination ||
                strategyMode == FocusStrategyMode.SoftwareAutofocusSupportPoints;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // Must run before any method that uses tilesHelper, such as
            // GetWaitPositionForRegionsLoop, WriteFocusActionEvent with region values or
            // EnsureFocusSurfaceDetermined.
            this.tilesHelper = this.Context.Get<TilesHelper>();
        }

        /// <summary>
        /// Initializes in the BlocksLoop before executing the next iteration of that loop.
        /// </summary>
        public void InitializeInBlocksLoopBeforeIteration()
        {
            Log.Debug("InitializeInBlocksLoopBeforeIteration()");

            // Stored stabilization data is dropped unless the experiment has exactly one block and
            // runs in high speed recorder mode. InitializeDefiniteFocus then finds no
            // stabilization data and initializes the definite focus again on the current position.
            if (this.Context.Experiment.ExperimentBlocks.Count != 1 || !this.Context.Experiment.RunMode.HasFlag(ExperimentRunMode.HighSpeedRecorderLoop))
            {
                // In a loaded experiment (so without coordinator) with more than one block or in the first iteration of a GeneralBlocksLoopEntity we have to reset the stabilization values
                var definiteFocusStabilizer = HardwareManager.Instance.HardwareComponentById("MTBFocusStabilizer") as MtbFocusStabilizer;
                if (definiteFocusStabilizer != null)
                {
                    Log.Debug("InitializeInBlocksLoopBeforeIteration(): Resetting the definite focus stabilization data.");
                    definiteFocusStabilizer.ResetStabilizationData();
                }
            }
        }

        /// <summary>
        /// Initializes this instance in the root loop.
        /// </summary>
        /// <param name="rootLoop">The <see cref="RootLoopEntity"/>.</param>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        /// <param name="isExperimentUpdate">
        /// Determines whether the experiment is executed on updates during live image.
        /// </param>
        /// <returns>
        /// <c>true</c> if the method could be done successfully; otherwise <c>false</c>.
        /// </returns>
        public bool InitializeInRootLoop(RootLoopEntity rootLoop, HighLevelProtocolList protocol, ActionManager.Mode executionMode, bool isExperimentUpdate)
        {
            Log.DebugFormat("InitializeInRootLoop(): isExperimentUpdate = {0}", isExperimentUpdate);

            // Strategy and mode are read fresh from the active block on every run, so a changed
            // setup takes effect at the next root-loop initialization.
            this.activeAcquisitionBlock = this.Context.ExperimentBlock as AcquisitionBlockData;
            this.strategy = this.activeAcquisitionBlock.FocusData().FocusStrategy;
            this.strategyMode = this.strategy.StrategyMode;
            Log.DebugFormat("InitializeInRootLoop(): strategyMode = {0}", this.strategyMode);
            Log.DebugFormat("InitializeInRootLoop(): ErrorNotificationHints = {0}", this.strategy.ErrorNotificationHints);
            // Clears any request left from a previous run, so no execute method acts before a
            // SetRequestStateFor* call of this run.
            this.focusState = FocusState.None;
            this.actionEntity = FocusActionEntity.None;

            this.isContinuousMode = this.Context.Experiment.RunMode.HasFlag(ExperimentRunMode.HighSpeedRecorderLoop);
            Log.DebugFormat("InitializeInRootLoop(): isContinuousMode = {0}", this.isContinuousMode);
            // Offset adaption starts enabled except in high speed recorder mode, and is turned off
            // further down when all activated tracks have a zero offset.
            this.IsOffsetAdaptionEnabled = !this.isContinuousMode;
            this.tilesLoopHint = TilesLoopHint.None;

            this.IsPeriodicStabilizationPaused = false;
            this.isPeriodicStabilizationEnabled = false;
            this.isStabilizingPausingRequired = true;

            // The order matters: the reference channel is needed to build the autofocus device
            // info, the device infos are needed by ReinitializeLoops for the device availability
            // check, and the loop layout is needed by every step after it.
            this.ReinitializeReferenceChannel();
            this.ReinitializeFocusDeviceInfos();
            this.ReinitializeLoops(rootLoop);

            // Must be set before GetFocusSurfaceUpdateAction and InitializeDefiniteFocus, which
            // both read it.
            this.isDefiniteFocusRequired = this.definiteFocusDeviceInfo.IsAvailable && this.strategyMode.IsDefiniteFocusStrategy();
            Log.DebugFormat("InitializeInRootLoop(): isDefiniteFocusRequired = {0}", this.isDefiniteFocusRequired);

            // Depends on isRegionsAboveTimeSeriesLoop from ReinitializeLoops and on the device
            // infos, and on isDefiniteFocusRequired set just above.
            this.focusSurfaceUpdateAction = this.GetFocusSurfaceUpdateAction();
            Log.DebugFormat("InitializeInRootLoop(): focusSurfaceUpdateAction = {0}", this.focusSurfaceUpdateAction);

            this.IsMoveToWaitPositionInRegionsLoopRequired = GetIsMoveToWaitPositionInRegionsLoopRequired(this.strategyMode);
            Log.DebugFormat("InitializeInRootLoop(): IsMoveToWaitPositionInRegionsLoopRequired = {0}", this.IsMoveToWaitPositionInRegionsLoopRequired);

            this.IsFocusSurfaceDeterminedWithAutofocus = this.strategy.IsFocusSurfaceDeterminedWithAutofocus();
            Log.DebugFormat("InitializeInRootLoop(): IsFocusSurfaceDeterminedWithAutofocus = {0}", this.IsFocusSurfaceDeterminedWithAutofocus);

            // Reads regionsLoopInfo.CheckFocusRequest, so it depends on ReinitializeLoops having
            // run. It is false whenever no regions loop exists or the device check cleared the
            // request flags.
            this.useZPositionFromTileRegion = this.strategyMode == FocusStrategyMode.InitialDefiniteFocus &&
                                              this.strategy.UseZPositionFromTilesSetup &&
                                              this.regionsLoopInfo.CheckFocusRequest;
            Log.DebugFormat("InitializeInRootLoop(): useZPositionFromTileRegion = {0}", this.useZPositionFromTileRegion);

            bool hasNonZeroTrackOffset = FocusHelper.HasNonZeroTrackOffset(this.activeAcquisitionBlock);
            Log.DebugFormat("InitializeInRootLoop(): hasNonZeroTrackOffset = {0}", hasNonZeroTrackOffset);
            // Example: tracks with offsets 0 and 0.000001 count as all zero, so offset adaption is
            // disabled and ExecuteTrackAdaptionForMultiTrackLoop makes no per-track focus moves.
            if (this.IsOffsetAdaptionEnabled && !hasNonZeroTrackOffset)
            {
                this.IsOffsetAdaptionEnabled = false;
            }

            Log.DebugFormat("InitializeInRootLoop(): IsOffsetAdaptionEnabled = {0}", this.IsOffsetAdaptionEnabled);

            // Looked up only here; every step before this line works without the focus drive.
            this.focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            // A missing focus drive is accepted only for strategy Off without track offsets. In
            // both failure cases all request flags are cleared first, so no loop will request
            // focusing if the caller continues.
            if (this.focus == null)
            {
                if (this.strategyMode != FocusStrategyMode.None)
                {
                    UserLog.ErrorFormat("The focus component is not available but it would be needed for the focus strategy '{0}'.", this.strategyMode);
                    this.ResetFocusRequestFlags();
                    return false;
                }

                if (this.IsOffsetAdaptionEnabled)
                {
                    UserLog.Error("The focus component is not available but it would be needed for the offset adaption of the tracks/channels.");
                    this.ResetFocusRequestFlags();
                    return false;
                }
            }

            // Checked after the focus drive. Without any channel no autofocus can be
            // parameterized, so the run is refused.
            if (this.referenceChannel == null)
            {
                UserLog.Error("The reference channel is not available.");
                this.ResetFocusRequestFlags();
                return false;
            }

            // During live-image experiment updates the previous reference positions are kept
            // unless the strategy is Off, so a reference found earlier is not overwritten by the
            // current drive position.
            if (!isExperimentUpdate || this.strategyMode == FocusStrategyMode.None)
            {
                // With a z-stack both references start at the stack center, or at the current
                // position for Off with 'starting from current position'. Without one, the current
                // focus position is used, or 0.0 when no focus drive exists.
                if (this.zstackLoopInfo.IsAvailable)
                {
                    // This is needed for the calculation if the strategy needs an initial reference position.
                    // Or for the usage in calculation of relative z-positions and restarting the periodic stabilization after the z-stack loop
                    this.centerReferencePosition = this.GetInitialReferencePositionForZStackExperiment();
                    this.referencePosition = this.centerReferencePosition;
                }
                else if (this.focus != null)
                {
                    this.referencePosition = this.focus.GetPosition();
                    Log.DebugFormat("InitializeInRootLoop(): Initial reference position set at current position: {0}", this.referencePosition);
                }
                else
                {
                    this.referencePosition = 0.0;

                    Log.Debug("InitializeInRootLoop(): Initial reference position set to 0.0 because no focus component is available.");
                }
            }

            // Offsets measured in a previous run must not leak into this one.
            // hasSetReferencePosition is reset so the first all-tracks autofocus of this run sets
            // the reference again.
            this.trackOffsets.Clear();
            this.hasSetReferencePosition = false;

            // Runs after the reference positions because, in protocol mode without a z-stack, it
            // overwrites referencePosition with the current focus position and switches the focus
            // to reference mode.
            this.ReinitializeProtocol();

            // The definite focus setup may move to centerReferencePosition, so it comes after the
            // positions are known. A failure to stop or start stabilization aborts the run with
            // false.
            if (!this.InitializeDefiniteFocus(executionMode))
            {
                return false;
            }

            // Last step. It only stops a periodically running hardware autofocus and cannot make
            // the initialization fail.
            this.AdaptAutofocusDevice();
            return true;
        }

        /// <summary>
        /// Determines whether the focus surface needs to be adapted.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the focus surface needs to be adapted; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFocusSurfaceAdaptionRequired()
        {
            // True for Autofocus, AutofocusOffsetOnly and InterpolateAutofocusRegionPositions.
            // GetFocusSurfaceUpdateAction picks these only outside protocol mode and when the time
            // series is not nested in the regions loop.
            return this.focusSurfaceUpdateAction != FocusSurfaceUpdateAction.None;
        }

        /// <summary>
        /// Checks whether the wait position needs to be reinitialized in the regions loop.
        /// </summary>
        /// <returns><c>true</c>, if the wait position needs to be reinitialized; otherwise, <c>false</c>.</returns>
        public bool NeedsWaitPositionReinitializationInRegionsLoop()
        {
            // Becomes false once the surface device was initialized, so the regions loop keeps
            // moving to the wait position only until one initialization succeeds.
            return !this.wasFocusSurfaceDeviceReinitializedInRegionsLoop && this.IsFocusSurfaceAdaptionRequired();
        }

        /// <summary>
        /// Ensures that the focus surface device is initialized in the regions loop.
        /// </summary>
        public void EnsureFocusSurfaceDeviceInitializedInRegionsLoop()
        {
            Log.Debug("EnsureFocusSurfaceDeviceInitializedInRegionsLoop()");

            // After the first success the method does nothing. A failed autofocus or definite
            // focus initialization leaves the flag false, so the next regions iteration tries
            // again.
            if (!this.wasFocusSurfaceDeviceReinitializedInRegionsLoop)
            {
                switch (this.focusSurfaceUpdateAction)
                {
                    case FocusSurfaceUpdateAction.None:
                        return;

                    case FocusSurfaceUpdateAction.Autofocus:
                    case FocusSurfaceUpdateAction.AutofocusOffsetOnly:
                    {
                        // The Autofocus action runs with the track's before and after settings,
                        // which restore stage and focus after the run, while AutofocusOffsetOnly
                        // skips them. In both cases the event is written without region values and
                        // the found position becomes the base for later drift.
                        bool determineZPositionAbsolute = this.focusSurfaceUpdateAction == FocusSurfaceUpdateAction.Autofocus;
                        HighLevelProtocolList protocol;
                        AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, ActionManager.Mode.Now, this.referenceChannel, determineZPositionAbsolute, false, null, null);
                        if (!autofocusResult.IsSuccessful)
                        {
                            return;
                        }

                        // Example: this autofocus finds 1000.0; a later time-series autofocus at
                        // 1002.5 yields a surface offset of 2.5. A failure returned above, leaving
                        // the previous base and offset untouched.
                        this.focusSurfaceDeviceInitialPosition = autofocusResult.Position;
                        this.focusSurfaceDeviceOffset = 0;
                        this.wasFocusSurfaceDeviceReinitializedInRegionsLoop = true;

                        Log.DebugFormat("EnsureFocusSurfaceDeviceInitializedInRegionsLoop(): focusSurfaceDeviceInitialPosition = {0}", this.focusSurfaceDeviceInitialPosition);
                        break;
                    }
                    case FocusSurfaceUpdateAction.InterpolateAutofocusRegionPositions:
                    {
                        // For the interpolated surface the definite focus is initialized on the
                        // current position instead, so later deviations can be read from the
                        // stabilizer; the event is written without region values.
                        if (!this.InitializeDefiniteFocusOnCurrentPosition("EnsureFocusSurfaceDeviceInitializedInRegionsLoop()", false))
                        {
                            return;
                        }

                        this.wasFocusSurfaceDeviceReinitializedInRegionsLoop = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the wait position for the regions loop.
        /// </summary>
        /// <returns>The position if the focus surface has to be adapted; otherwise, <c>null</c>.</returns>
        public Tuple<double, double, double> GetWaitPositionForRegionsLoop()
        {
            // Computed once and cached. When no surface adaption is required the cached value is
            // returned, which then stays null.
            if (this.waitPositionForRegionsLoop == null && this.IsFocusSurfaceAdaptionRequired())
            {
                Log.DebugFormat("GetWaitPositionForRegionsLoop(): Determining the wait position for WaitPositionMode = {0}", this.strategy.WaitPositionMode);

                switch (this.strategy.WaitPositionMode)
                {
                    case FocusWaitPositionMode.CenterOfFirstRegion:
                    {
                        // The first position group stands for the first region. With a single tile
                        // that tile is the wait position; with several the center tile is used
                        // when it can be computed, else the first tile.
                        IList<TilePositionCollection> positionGroups = this.tilesHelper.CurrentPositionGroups.PositionGroups;
                        if (positionGroups.Count > 0)
                        {
                            TilePositionCollection currentPositionGroup = positionGroups[0];
                            if (currentPositionGroup.Count > 0)
                            {
                                TilePosition waitTilePosition = currentPositionGroup[0];
                                if (currentPositionGroup.Count > 1)
                                {
                                    // Only if regions are available it is possible to calculate the center tile position
                                    TilePosition centerTilePosition = Zenlelio.Micro.Acquisition.TilesHelper.GetCenterTilePosition(currentPositionGroup);
                                    if (centerTilePosition != null)
                                    {
                                        waitTilePosition = centerTilePosition;
                                    }
                                }

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("GetWaitPositionForRegionsLoop(): Determined the wait position from the center tile of the first region: {0}", waitTilePosition);
                                }

                                this.waitPositionForRegionsLoop = new Tuple<double, double, double>(waitTilePosition.X, waitTilePosition.Y, waitTilePosition.Z);
                            }
                        }

                        break;
                    }
                    case FocusWaitPositionMode.SpecifiedWaitPosition:
                    {
                        double x = this.strategy.WaitPositionX;
                        double y = this.strategy.WaitPositionY;
                        double z = this.strategy.WaitPositionZ;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("GetWaitPositionForRegionsLoop(): Determined the wait position from the specified wait position: {0}, {1}, {2}", x, y, z);
                        }

                        this.waitPositionForRegionsLoop = new Tuple<double, double, double>(x, y, z);
                        break;
                    }
                }

                // Null here means the mode matched neither case or the first region had no tiles.
                // Nothing is cached then, so every later call computes again and logs the warning
                // again.
                if (this.waitPositionForRegionsLoop == null)
                {
                    Log.Warn("GetWaitPositionForRegionsLoop(): Could not retrieve the wait position for the regions loop.");
                }
            }

            return this.waitPositionForRegionsLoop;
        }

        /// <summary>
        /// Ensures that the definite focus stabilizing is temporarily paused.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        public void EnsurePeriodicStabilizationPaused(HighLevelProtocolList protocol)
        {
            // Acts once per pause: it needs periodic stabilization enabled, a pausing requirement
            // from InitializeDefiniteFocus, and no pause in effect. IsPeriodicStabilizationPaused
            // is set even when stopping the stabilizer failed.
            if (this.isPeriodicStabilizationEnabled && this.isStabilizingPausingRequired && !this.IsPeriodicStabilizationPaused)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("EnsurePeriodicStabilizationPaused()");
                }

                // In protocol mode the stop becomes a protocol entry that runs later, but the flag
                // is set now, so a following restart call adds the matching start entry.
                if (this.isProtocolMode)
                {
                    protocol.Entries.Add(this.CreatePausePeriodicStabilizationProtocol());
                }
                else
                {
                    Log.Debug("EnsurePeriodicStabilizationPaused(): Pausing the periodic stabilization.");
                    if (!this.definiteFocusDeviceInfo.FocusStabilizer.StopPeriodicStabilization())
                    {
                        UserLog.Warn("The periodic stabilization could not be stopped.");
                    }
                }

                this.IsPeriodicStabilizationPaused = true;
            }
        }

        /// <summary>
        /// Ensures that the definite focus stabilizing is restarted if it was paused before.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="moveToStabilizingZPosition">if set to <c>true</c> moves the microscope to the stabilizing z-position before restarting periodic stabilization.</param>
        public void EnsurePeriodicStabilizationRestarted(HighLevelProtocolList protocol, bool moveToStabilizingZPosition)
        {
            // Only restarts what this class paused. In protocol mode only the start entry is added
            // and the method returns there, before the flag is cleared.
            if (this.isPeriodicStabilizationEnabled && this.IsPeriodicStabilizationPaused)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("EnsurePeriodicStabilizationRestarted(): moveToStabilizingZPosition = {0}", moveToStabilizingZPosition);
                }

                if (this.isProtocolMode)
                {
                    protocol.Entries.Add(this.CreateRestartPeriodicStabilizationProtocol(moveToStabilizingZPosition));
                    return;
                }

                // The z to restore is chosen by priority: the wait position's z if one was
                // determined, else the z-stack center when focusing runs in the z-stack loop, else
                // the current reference position.
                if (moveToStabilizingZPosition)
                {
                    double position = this.referencePosition;
                    if (this.waitPositionForRegionsLoop != null)
                    {
                        position = this.waitPositionForRegionsLoop.Item3;
                    }
                    else if (this.executeLoopType == ExecuteLoopType.ZStackLoop)
                    {
                        position = this.centerReferencePosition;
                    }

                    // Moves immediately regardless of the caller's execution mode, so the
                    // stabilizer is started after the focus has reached the chosen z.
                    this.MoveToZPosition(ActionManager.Mode.Now, position);
                }

                Log.Debug("EnsurePeriodicStabilizationRestarted(): Restarting the periodic stabilization.");
                if (!this.definiteFocusDeviceInfo.FocusStabilizer.StartPeriodicStabilization())
                {
                    UserLog.Warn("The periodic stabilization could not be started.");
                }

                // Cleared even when starting failed; the failure only produces a user warning.
                this.IsPeriodicStabilizationPaused = false;
            }
        }

        /// <summary>
        /// Finalizes this instance in the root loop.
        /// </summary>
        public void FinalizeInRootLoop()
        {
            // ReinitializeProtocol switched reference mode on in protocol mode, so it is switched
            // off here when the root loop ends.
            if (this.isProtocolMode && this.focus != null)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("FinalizeInRootLoop(): Disabling the reference mode of the focus device.");
                }

                this.focus.IsReferenceMode = false;
            }
        }

        /// <summary>
        /// Sets the focus request state for the root loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        public void SetRequestStateForRootLoop([NotNull] HighLevelProtocolList protocol)
        {
            // Only set when no time series, regions or high speed recorder loop exists, so the
            // root loop is then the single place where focusing is requested.
            if (!this.rootLoopInfo.CheckFocusRequest)
            {
                return;
            }

            // Strategies that the protocol builders cannot express add an error entry and return
            // with focusState unchanged.
            if (this.isProtocolMode)
            {
                // Check for strategies that are not supported in protocol mode
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                        if (this.strategy.IsFocussingOnAllTracks)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' with focussing on all tracks is not supported.", this.strategyMode)));
                            return;
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                        protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported.", this.strategyMode)));
                        return;
                }
            }

            Log.Debug("SetRequestStateForRootLoop()");

            switch (this.strategyMode)
            {
                // InitialDefiniteFocus requests without an action entity; the z-stack or
                // multi-track execute method then moves to the fixed z position.
                case FocusStrategyMode.InitialDefiniteFocus:
                    if (this.isProtocolMode)
                    {
                        // In protocol mode the root-loop request is unconditional, so
                        // rootLoopConditionIsFullfilled makes the builders add their bodies
                        // without a time-series branch. actionEntity is not set on this path and
                        // keeps its previous value.
                        this.rootLoopConditionIsFullfilled = true;
                        this.focusState = FocusState.Requested;
                    }
                    else
                    {
                        this.focusState = FocusState.Requested;

                        Log.DebugFormat("SetRequestStateForRootLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                    if (this.isProtocolMode)
                    {
                        this.rootLoopConditionIsFullfilled = true;
                        this.focusState = FocusState.Requested;
                    }
                    else
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;

                        Log.DebugFormat("SetRequestStateForRootLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    // Not rejected in immediate mode. SecondAction marks the hardware-autofocus
                    // strategy, and its execute branches run regardless of the action entity.
                    this.focusState = FocusState.Requested;
                    this.actionEntity = FocusActionEntity.SecondAction;

                    Log.DebugFormat("SetRequestStateForRootLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    break;
                case FocusStrategyMode.DefiniteFocusStabilizing:
                    if (this.isProtocolMode)
                    {
                        this.rootLoopConditionIsFullfilled = true;
                        this.focusState = FocusState.Requested;
                    }
                    else
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForRootLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the focus request state for the time series loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="counter">The loop counter.</param>
        public void SetRequestStateForTimeSeriesLoop(HighLevelProtocolList protocol, int counter)
        {
            // Set only when a time series loop exists, the strategy is not Off and the required
            // devices were found.
            if (!this.timeSeriesLoopInfo.CheckFocusRequest)
            {
                return;
            }

            if (this.isProtocolMode)
            {
                // Check for strategies that are not supported in protocol mode
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                        if (this.strategy.IsFocussingOnAllTracks)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' with focussing on all tracks is not supported.", this.strategyMode)));
                            return;
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                        protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported.", this.strategyMode)));
                        return;
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): counter = {0}", counter);
            }

            switch (this.strategyMode)
            {
                case FocusStrategyMode.InitialDefiniteFocus:
                    // InitialDefiniteFocus acts once, on the first time point only.
                    if (counter == 0)
                    {
                        this.focusState = FocusState.Requested;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    // In protocol mode the counter argument is not used. Each enabled option adds
                    // an operand to the OR condition instead; IndexT corresponds to counter + 1,
                    // so IsEqual 1 matches the first time point and IsMultiple MainInterval
                    // matches the same points as the immediate-mode rule.
                    if (this.isProtocolMode)
                    {
                        if (this.strategy.TimeSeriesIntervalInfo.IsStartWithEnabled)
                        {
                            this.timeSeriesSWAFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsEqual, "IndexT", "1"));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }

                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled)
                        {
                            this.timeSeriesSWAFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "IndexT", this.strategy.TimeSeriesIntervalInfo.MainInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }
                    }
                    else
                    {
                        // Immediate mode decides per counter; see GetRequiredIntervalAction for
                        // how the counter and the interval settings map to a request.
                        // Sub-intervals are not checked for these strategies.
                        IntervalFocusActionType mainOrSubIntervalAction = FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false);
                        if (mainOrSubIntervalAction == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    // Hardware-autofocus strategies use only the main interval. Protocol mode
                    // rejected all three above, so this branch only runs in immediate mode.
                    if (FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;

                        Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.DefiniteFocusStabilizing:
                    if (this.isProtocolMode)
                    {
                        if (this.strategy.TimeSeriesIntervalInfo.IsStartWithEnabled)
                        {
                            this.timeSeriesDFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsEqual, "IndexT", "1"));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;
                        }

                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled)
                        {
                            this.timeSeriesDFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "IndexT", this.strategy.TimeSeriesIntervalInfo.MainInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;
                        }
                    }
                    else
                    {
                        if (FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'.", this.strategyMode);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    // The update strategies request focusing only after the regions loop has
                    // initialized the surface device and only with the matching update action, so
                    // an unavailable device never triggers a run here.
                    if (this.focusSurfaceUpdateAction == FocusSurfaceUpdateAction.Autofocus &&
                        this.wasFocusSurfaceDeviceReinitializedInRegionsLoop &&
                        FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;

                        Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'.", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    if (this.focusSurfaceUpdateAction == FocusSurfaceUpdateAction.AutofocusOffsetOnly &&
                        this.wasFocusSurfaceDeviceReinitializedInRegionsLoop &&
                        FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;

                        Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'.", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                    if (this.focusSurfaceUpdateAction == FocusSurfaceUpdateAction.InterpolateAutofocusRegionPositions &&
                        this.wasFocusSurfaceDeviceReinitializedInRegionsLoop &&
                        FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}'.", this.strategyMode);
                    }

                    break;
                // OffsetAdaption puts start and main interval on the software autofocus condition
                // and the sub-interval counter on the definite focus condition.
                // SoftwareAutofocusWithDefiniteFocusStabilizing further down swaps the two
                // conditions.
                case FocusStrategyMode.OffsetAdaption:
                    if (this.isProtocolMode)
                    {
                        if (this.strategy.TimeSeriesIntervalInfo.IsStartWithEnabled)
                        {
                            this.timeSeriesSWAFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsEqual, "IndexT", "1"));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }

                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled)
                        {
                            this.timeSeriesSWAFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "IndexT", this.strategy.TimeSeriesIntervalInfo.MainInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }

                        // Sub-intervals only count inside main intervals, so they are added only
                        // when both are enabled.
                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled && this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled)
                        {
                            this.timeSeriesDFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "SubIntervalCounter", this.strategy.TimeSeriesIntervalInfo.SubInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;
                        }
                    }
                    else
                    {
                        // Example with start enabled, MainInterval 4 and SubInterval 2: counters
                        // 0, 3 and 7 give MainAction (software autofocus), counters 1 and 5 give
                        // ThirdAction (definite focus stabilization), and counters 2, 4 and 6
                        // request nothing.
                        IntervalFocusActionType mainOrSubIntervalAction = FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, true);
                        if (mainOrSubIntervalAction == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}' in main interval", this.strategyMode);
                        }
                        else if (mainOrSubIntervalAction == IntervalFocusActionType.SubInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}' in sub interval", this.strategyMode);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    if (this.isProtocolMode)
                    {
                        if (this.strategy.TimeSeriesIntervalInfo.IsStartWithEnabled)
                        {
                            this.timeSeriesDFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsEqual, "IndexT", "1"));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }

                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled)
                        {
                            this.timeSeriesDFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "IndexT", this.strategy.TimeSeriesIntervalInfo.MainInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;
                        }

                        if (this.strategy.TimeSeriesIntervalInfo.IsMainIntervalEnabled && this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled)
                        {
                            this.timeSeriesSWAFCondition.Operands.Add(new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsMultiple, "SubIntervalCounter", this.strategy.TimeSeriesIntervalInfo.SubInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;
                        }
                    }
                    else
                    {
                        // Here the roles are swapped: the main interval stabilizes with the
                        // definite focus (ThirdAction) and the sub-interval runs the software
                        // autofocus (MainAction).
                        IntervalFocusActionType mainOrSubIntervalAction = FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TimeSeriesIntervalInfo, true);
                        if (mainOrSubIntervalAction == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.ThirdAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}' in main interval", this.strategyMode);
                        }
                        else if (mainOrSubIntervalAction == IntervalFocusActionType.SubInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;

                            Log.DebugFormat("SetRequestStateForTimeSeriesLoop(): Focussing was requested for '{0}' in sub interval", this.strategyMode);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the focus request state for the regions loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="counter">The loop counter.</param>
        public void SetRequestStateForRegionsLoop(HighLevelProtocolList protocol, int counter)
        {
            // Set together with the tiles loop flag whenever a regions loop exists.
            if (!this.regionsLoopInfo.CheckFocusRequest)
            {
                return;
            }

            if (this.isProtocolMode)
            {
                // Check for strategies that are not supported in protocol mode
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                        // The support-point strategy is rejected in protocol mode when the time
                        // series is not nested inside the regions loop, and when a regions
                        // interval is configured.
                        if (!this.isRegionsAboveTimeSeriesLoop && this.timeSeriesLoopInfo.IsAvailable)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported with the acquisition sequence 'All Tile Regions per Time Point'.", this.strategyMode)));
                            return;
                        }

                        if (this.strategy.RegionsIntervalInfo.IsStartWithEnabled || this.strategy.RegionsIntervalInfo.IsMainIntervalEnabled)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported with a regions loop.", this.strategyMode)));
                            return;
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    case FocusStrategyMode.DefiniteFocusStabilizing:
                    case FocusStrategyMode.OffsetAdaption:
                    case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                        protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported.", this.strategyMode)));
                        return;
                }
            }

            Log.DebugFormat("SetRequestStateForRegionsLoop(): counter = {0}", counter);

            switch (this.strategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                case FocusStrategyMode.OffsetAdaption:
                    // In protocol mode these two strategies are requested only by the time series
                    // loop, so nothing is set here.
                    if (!this.isProtocolMode)
                    {
                        // In protocol mode we have to handle the OffsetAdaption and calibration in the timeseries protocol
                        if (GetRequiredIntervalAction(counter, this.strategy.RegionsIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;

                            Log.DebugFormat("SetRequestStateForRegionsLoop(): Focussing was requested for '{0}'", this.strategyMode);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    if (GetRequiredIntervalAction(counter, this.strategy.RegionsIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;
                        // The hint makes SetRequestStateForTilesLoop request focusing on the
                        // region's first tile, where the run starts from the calculated surface z
                        // position.
                        this.tilesLoopHint = TilesLoopHint.RequestOnFirstTile;

                        Log.DebugFormat("SetRequestStateForRegionsLoop(): Focussing was requested for '{0}'. Setting the 'RequestOnFirstTile' hint.", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    if (GetRequiredIntervalAction(counter, this.strategy.RegionsIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;

                        Log.DebugFormat("SetRequestStateForRegionsLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    if (GetRequiredIntervalAction(counter, this.strategy.RegionsIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;
                        this.tilesLoopHint = TilesLoopHint.RequestOnFirstTile;

                        Log.DebugFormat("SetRequestStateForRegionsLoop(): Focussing was requested for '{0}'. Setting the 'RequestOnFirstTile' hint.", this.strategyMode);
                    }

                    break;
                case FocusStrategyMode.DefiniteFocusStabilizing:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    // Both definite focus strategies stabilize at the regions interval.
                    // Sub-intervals are not checked here, unlike in the time series and tiles
                    // loops.
                    if (GetRequiredIntervalAction(counter, this.strategy.RegionsIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForRegionsLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the focus request state for the tiles loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="counter">The loop counter.</param>
        /// <returns>An <see cref="FocusExecuteHint"/> if a focus request was detected; <see cref="FocusExecuteHint.None"/> otherwise.</returns>
        public FocusExecuteHint SetRequestStateForTilesLoop(HighLevelProtocolList protocol, int counter)
        {
            // Set together with the regions loop flag, so tiles focus requests exist only when a
            // regions loop exists.
            if (!this.tilesLoopInfo.CheckFocusRequest)
            {
                return FocusExecuteHint.None;
            }

            if (this.isProtocolMode)
            {
                // Check for strategies that are not supported in protocol mode
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                        if (!this.isRegionsAboveTimeSeriesLoop && this.timeSeriesLoopInfo.IsAvailable)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported with acquisition sequence 'All Tile Regions per Time Point'.", this.strategyMode)));
                            return FocusExecuteHint.None;
                        }

                        if (this.strategy.TilesIntervalInfo.IsStartWithEnabled || this.strategy.TilesIntervalInfo.IsMainIntervalEnabled)
                        {
                            protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported with a tiles loop.", this.strategyMode)));
                            return FocusExecuteHint.None;
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    case FocusStrategyMode.DefiniteFocusStabilizing:
                    case FocusStrategyMode.OffsetAdaption:
                    case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                    case FocusStrategyMode.SupportPointsMapDetermination:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                        protocol.Entries.Add(new HighLevelProtocolError(this.Context, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The focus strategy '{0}' is not supported.", this.strategyMode)));
                        return FocusExecuteHint.None;
                }
            }

            Log.DebugFormat("SetRequestStateForTilesLoop(): counter = {0}", counter);
            // Stays None unless a case below requests focusing with a z hint for the caller.
            var result = FocusExecuteHint.None;
            switch (this.strategyMode)
            {
                case FocusStrategyMode.InitialDefiniteFocus:
                {
                    // Only the first tile of a region is considered. With
                    // useZPositionFromTileRegion every region requests and keeps its calculated z;
                    // otherwise only the first region requests, with the fixed z position.
                    if (counter == 0)
                    {
                        bool startDetected = false;
                        if (this.useZPositionFromTileRegion)
                        {
                            // use the z position of the region in tiles loop
                            startDetected = true;
                            result = FocusExecuteHint.UseCalculatedZPosition;
                        }
                        else if (this.tilesHelper.CurrentRegionIndex == 0)
                        {
                            // The first tile always has a valid z position from the tile setup dialog (enabled activation of tile and well) -> use as
                            // start position for autofocus search range
                            startDetected = true;
                            result = FocusExecuteHint.UseFixedZPosition;
                        }

                        if (startDetected)
                        {
                            this.focusState = FocusState.Requested;

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'. Returning '{1}' flag to the caller.", this.strategyMode, result);
                            }
                        }
                    }

                    break;
                }
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                {
                    if (!this.isProtocolMode)
                    {
                        // In protocol mode we have to handle the OffsetAdaption and calibration in the timeseries protocol
                        if (GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                        {
                            this.focusState = FocusState.Requested;
                            this.actionEntity = FocusActionEntity.MainAction;

                            Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                        }
                    }

                    break;
                }
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                {
                    if (GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                }
                case FocusStrategyMode.DefiniteFocusStabilizing:
                {
                    if (GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, false) == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'", this.strategyMode);
                    }

                    break;
                }
                case FocusStrategyMode.OffsetAdaption:
                {
                    // Same main and sub interval mapping as in the time series loop, but on the
                    // tiles interval settings.
                    IntervalFocusActionType mainOrSubIntervalAction = FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, true);
                    if (mainOrSubIntervalAction == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}' in main interval", this.strategyMode);
                    }
                    else if (mainOrSubIntervalAction == IntervalFocusActionType.SubInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}' in sub interval", this.strategyMode);
                    }

                    break;
                }
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                {
                    IntervalFocusActionType mainOrSubIntervalAction = FocusHelper.GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, true);
                    if (mainOrSubIntervalAction == IntervalFocusActionType.MainInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.ThirdAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}' in main interval", this.strategyMode);
                    }
                    else if (mainOrSubIntervalAction == IntervalFocusActionType.SubInterval)
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}' in sub interval", this.strategyMode);
                    }

                    break;
                }
                // Surface-based strategies request on every tile and return
                // UseCalculatedZPosition; the execute methods then take the current focus position
                // as the new reference.
                case FocusStrategyMode.FocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.SupportPointsMapDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                {
                    this.focusState = FocusState.Requested;
                    result = FocusExecuteHint.UseCalculatedZPosition;

                    Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'. Returning '{1}' flag to the caller.", this.strategyMode, result);
                    break;
                }
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                {
                    // Requested at the tiles interval, or on a region's first tile after the
                    // regions loop set the hint. The hint is consumed here, so later tiles follow
                    // the interval only.
                    if (GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, false) == IntervalFocusActionType.MainInterval ||
                        (this.tilesLoopHint == TilesLoopHint.RequestOnFirstTile && counter == 0))
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.MainAction;
                        this.tilesLoopHint = TilesLoopHint.None;

                        result = FocusExecuteHint.UseCalculatedZPosition;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'. Returning '{1}' flag to the caller.", this.strategyMode, result);
                    }

                    break;
                }
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                {
                    if (GetRequiredIntervalAction(counter, this.strategy.TilesIntervalInfo, false) == IntervalFocusActionType.MainInterval ||
                        (this.tilesLoopHint == TilesLoopHint.RequestOnFirstTile && counter == 0))
                    {
                        this.focusState = FocusState.Requested;
                        this.actionEntity = FocusActionEntity.SecondAction;
                        this.tilesLoopHint = TilesLoopHint.None;

                        result = FocusExecuteHint.UseCalculatedZPosition;

                        Log.DebugFormat("SetRequestStateForTilesLoop(): Focussing was requested for '{0}'. Returning '{1}' flag to the caller.", this.strategyMode, result);
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Executes the focus request for the time series loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        /// <param name="counter">The loop counter.</param>
        public void ExecuteRequestForTimeSeriesLoop(HighLevelProtocolList protocol, ActionManager.Mode executionMode, int counter)
        {
            // Only the focus surface update strategies act in the time series loop. focusState
            // stays Requested here, so the lower loops' execute methods also see the request.
            if (this.focusState != FocusState.Requested)
            {
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("ExecuteRequestForTimeSeriesLoop(): counter = {0}", counter);
            }

            switch (this.strategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                {
                    // Example: initial surface position 1000.0 and a new autofocus result of
                    // 1002.5 give focusSurfaceDeviceOffset 2.5, which
                    // GetFocusSurfaceAdaptionOffset returns. On failure both the reference and the
                    // offset keep their previous values.
                    bool determineZPositionAbsolute = this.focusSurfaceUpdateAction == FocusSurfaceUpdateAction.Autofocus;
                    AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, determineZPositionAbsolute, true, null, null);
                    if (autofocusResult.IsSuccessful)
                    {
                        this.referencePosition = autofocusResult.Position;
                        this.focusSurfaceDeviceOffset = this.referencePosition - this.focusSurfaceDeviceInitialPosition;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("ExecuteRequestForTimeSeriesLoop(): Executed focus request for '{0}'. New reference position: {1}", this.strategyMode, this.referencePosition);
                            Log.DebugFormat("ExecuteRequestForTimeSeriesLoop(): Determined new focus surface device offset: focusSurfaceDeviceOffset = {0}", this.focusSurfaceDeviceOffset);
                        }
                    }

                    break;
                }
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                {
                    // For the definite focus surface strategies only the reference position is
                    // refreshed; the drift itself is read later from the stabilizer's deviation.
                    if (this.RunDefiniteFocusStabilizeNow("ExecuteRequestForTimeSeriesLoop()", false))
                    {
                        this.referencePosition = this.focus.GetPosition();
                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("ExecuteRequestForTimeSeriesLoop(): Executed focus request for '{0}'. New reference position: {1}", this.strategyMode, this.referencePosition);
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Executes the focus request for the z-stack loop before iteration.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        public void ExecuteRequestForZStackLoopBeforeIteration(HighLevelProtocolList protocol, ActionManager.Mode executionMode)
        {
            // Runs only when the z-stack encloses the tracks. Most branches mark the request Done,
            // so the multi-track methods do not repeat it in this iteration.
            if (this.executeLoopType != ExecuteLoopType.ZStackLoop || this.focusState != FocusState.Requested)
            {
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: ExperimentState = {1}", "ExecuteRequestForZStackLoopBeforeIteration()", this.Context.ExperimentState.ToString());
            }

            switch (this.strategyMode)
            {
                case FocusStrategyMode.InitialDefiniteFocus:
                    if (this.isProtocolMode)
                    {
                        if (!this.useZPositionFromTileRegion)
                        {
                            protocol.Entries.Add(this.CreateAbsoluteFocusPositionProtocol());
                        }
                    }
                    else
                    {
                        if (!this.useZPositionFromTileRegion)
                        {
                            // Moves to the configured fixed z unless the tile region already
                            // supplied its z; either way the position read back becomes the
                            // z-stack center.
                            this.MoveToZPosition(executionMode, this.strategy.FixedZPosition);
                        }

                        this.centerReferencePosition = this.focus.GetPosition();

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}'. New center reference position: {2}", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode, this.centerReferencePosition);
                        }
                    }

                    // Marked Done in both modes, so the fixed-position move happens once per
                    // request.
                    this.focusState = FocusState.Done;
                    break;
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                    if (this.isProtocolMode)
                    {
                        protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before z-stack iteration", true, false, false));
                    }
                    else
                    {
                        // The search starts from the current z-stack center. Only the all-tracks
                        // case stores a new center; the single-channel run restores stage and
                        // focus and discards its result.
                        this.MoveToZPosition(executionMode, this.centerReferencePosition);

                        this.PerformSoftwareAutofocusForZStackLoopBeforeIteration(executionMode, this.strategy.IsFocussingOnAllTracks);
                    }

                    this.focusState = FocusState.Done;

                    Log.DebugFormat("{0}: Executed focus request for '{1}'.", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode);

                    break;
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    // Unlike the support-point case there is no move to the z-stack center; the
                    // run starts from the current focus position.
                    this.PerformSoftwareAutofocusForZStackLoopBeforeIteration(executionMode, false);

                    this.focusState = FocusState.Done;

                    Log.DebugFormat("{0}: Executed focus request for '{1}'.", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode);
                    break;
                // This run skips the before and after settings, and its result is not stored in
                // centerReferencePosition.
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    this.MoveToZPosition(executionMode, this.centerReferencePosition);

                    this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                    this.focusState = FocusState.Done;

                    Log.DebugFormat("{0}: Executed focus request for '{1}'.", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode);
                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                    this.focusState = FocusState.Done;

                    Log.DebugFormat("{0}: Executed focus request for '{1}'.", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode);
                    break;
                case FocusStrategyMode.DefiniteFocusStabilizing:
                    if (this.isProtocolMode)
                    {
                        // Only the protocol entry is added; the request is not marked Done on this
                        // path.
                        protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before z-stack iteration", false));
                        break;
                    }

                    // Stabilization starts from the z-stack center. On success the stabilized
                    // position becomes the new center; on failure the old center is kept and
                    // RunDefiniteFocusStabilizeNow has logged a warning.
                    this.MoveToZPosition(executionMode, this.centerReferencePosition);
                    if (this.RunDefiniteFocusStabilizeNow("ExecuteRequestForZStackLoopBeforeIteration()", true))
                    {
                        this.centerReferencePosition = this.focus.GetPosition();

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}'. New center reference position: {2}", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode, this.centerReferencePosition);
                        }
                    }

                    this.focusState = FocusState.Done;
                    break;
                case FocusStrategyMode.OffsetAdaption:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    // Both the software autofocus and the definite focus entries are added, each
                    // guarded by its own time-series condition, followed by the sub-interval
                    // counter increment; the entry order differs between the two strategies.
                    if (this.isProtocolMode)
                    {
                        if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                        {
                            protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before z-stack iteration", true, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                            protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before z-stack iteration", false));
                            protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before z-stack iteration"));
                        }
                        else
                        {
                            protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before z-track iteration", this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                            protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before z-track iteration", true, false, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                            protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before z-track iteration"));
                        }

                        this.focusState = FocusState.Done;
                    }
                    else
                    {
                        // A "time series" like handling for OffsetAdaption and calibrations which are determined with autofocus data
                        if (this.actionEntity == FocusActionEntity.MainAction)
                        {
                            // MainAction runs the software autofocus from the z-stack center;
                            // OffsetAdaption then also reinitializes the definite focus on the
                            // position reached.
                            this.MoveToZPosition(executionMode, this.centerReferencePosition);

                            this.PerformSoftwareAutofocusForZStackLoopBeforeIteration(executionMode, false);

                            if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                            {
                                // In addition, perform definite focus initialize for OAS mode
                                this.InitializeDefiniteFocusOnCurrentPosition("ExecuteRequestForZStackLoopBeforeIteration()", true);
                            }

                            this.focusState = FocusState.Done;

                            Log.DebugFormat("{0}: Executed focus request for '{1}' (action '{2}').", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode, this.actionEntity);
                        }
                        else if (this.actionEntity == FocusActionEntity.ThirdAction)
                        {
                            // ThirdAction stabilizes from the z-stack center. Any other action
                            // entity leaves the request Requested.
                            this.MoveToZPosition(executionMode, this.centerReferencePosition);

                            if (this.RunDefiniteFocusStabilizeNow("ExecuteRequestForZStackLoopBeforeIteration()", true))
                            {
                                this.centerReferencePosition = this.focus.GetPosition();

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("{0}: Executed focus request for '{1}'. New center reference position: {2}", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode, this.centerReferencePosition);
                                }
                            }

                            this.focusState = FocusState.Done;
                        }
                    }

                    break;
                case FocusStrategyMode.FocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.SupportPointsMapDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                    // Surface strategies only take the current focus position as the new z-stack
                    // center.
                    this.centerReferencePosition = this.focus.GetPosition();
                    this.focusState = FocusState.Done;

                    Log.DebugFormat("{0}: Executed focus request for '{1}'. New center reference position: {2}", "ExecuteRequestForZStackLoopBeforeIteration()", this.strategyMode, this.centerReferencePosition);
                    break;
            }
        }

        /// <summary>
        /// Executes the focus request for the multi track loop before iteration.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        public void ExecuteRequestForMultiTrackLoopBeforeIteration(HighLevelProtocolList protocol, ActionManager.Mode executionMode)
        {
            // Counterpart of the z-stack method for layouts where the tracks are not inside a
            // z-stack.
            if (this.executeLoopType != ExecuteLoopType.MultiTrackLoop || this.focusState != FocusState.Requested)
            {
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: ExperimentState = {1}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.Context.ExperimentState.ToString());
            }

            switch (this.strategyMode)
            {
                case FocusStrategyMode.InitialDefiniteFocus:
                    if (this.isProtocolMode)
                    {
                        if (!this.useZPositionFromTileRegion)
                        {
                            protocol.Entries.Add(this.CreateAbsoluteFocusPositionProtocol());
                        }
                    }
                    else
                    {
                        if (!this.useZPositionFromTileRegion)
                        {
                            this.MoveToZPosition(executionMode, this.strategy.FixedZPosition);
                        }

                        // Here referencePosition, not the z-stack center, is updated because the
                        // tracks are not inside a z-stack.
                        this.referencePosition = this.focus.GetPosition();

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}'. New reference position: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, this.referencePosition);
                        }
                    }

                    this.focusState = FocusState.Done;
                    break;
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                    // For all-tracks focusing nothing runs before the tracks. Only the flag is
                    // reset, so the first track's autofocus in ExecuteRequestForMultiTrackLoop
                    // sets the reference, and the request stays Requested for every track.
                    if (this.strategy.IsFocussingOnAllTracks)
                    {
                        this.hasSetReferencePosition = false;
                    }
                    else
                    {
                        // Without all-tracks focusing, a separate run before the tracks happens
                        // only when IsSoftwareAutofocusBeforeTracksRequired is true; otherwise the
                        // run is left to the reference channel's track inside the loop and the
                        // request stays Requested.
                        if (this.IsSoftwareAutofocusBeforeTracksRequired())
                        {
                            if (this.isProtocolMode)
                            {
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before multi-track iteration", true, false, false));
                            }
                            else
                            {
                                this.MoveToZPosition(executionMode, this.referencePosition);

                                var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
                                if (autofocusResult.IsSuccessful)
                                {
                                    this.referencePosition = autofocusResult.Position;
                                }

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, autofocusResult);
                                }
                            }

                            this.focusState = FocusState.Done;
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    if (this.IsSoftwareAutofocusBeforeTracksRequired())
                    {
                        var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        this.focusState = FocusState.Done;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, autofocusResult);
                        }
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                    {
                        // Searches from the last reference position; a failed run keeps the old
                        // reference, and the request is Done either way.
                        this.MoveToZPosition(executionMode, this.referencePosition);

                        var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, autofocusResult);
                        }

                        this.focusState = FocusState.Done;
                        break;
                    }
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                    {
                        var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        this.focusState = FocusState.Done;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, autofocusResult);
                        }

                        break;
                    }
                // Marked Done in both modes; in immediate mode a failed stabilization keeps the
                // old reference.
                case FocusStrategyMode.DefiniteFocusStabilizing:
                    if (this.isProtocolMode)
                    {
                        protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before multi-track iteration", false));
                    }
                    else
                    {
                        this.MoveToZPosition(executionMode, this.referencePosition);
                        if (this.RunDefiniteFocusStabilizeNow("ExecuteRequestForMultiTrackLoopBeforeIteration()", false))
                        {
                            this.referencePosition = this.focus.GetPosition();

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("{0}: Executed focus request for '{1}'. New reference position: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, this.referencePosition);
                            }
                        }
                    }

                    this.focusState = FocusState.Done;
                    break;
                case FocusStrategyMode.OffsetAdaption:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    // Protocol mode always adds the definite focus and counter entries. The
                    // software autofocus entry is added only when a run before the tracks is
                    // required, and only then is the request marked Done here.
                    if (this.isProtocolMode)
                    {
                        if (this.IsSoftwareAutofocusBeforeTracksRequired())
                        {
                            if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                            {
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before multi-track iteration", true, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                                protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before multi-track iteration", false));
                                protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before multi-track iteration"));
                            }
                            else
                            {
                                protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before multi-track iteration", this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "before multi-track iteration", true, false, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                                protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before multi-track iteration"));
                            }

                            this.focusState = FocusState.Done;
                        }
                        else
                        {
                            // In protocol mode without 'IsFocussingBeforeAcquisition' we have to handle only the definite focus in the timeseries loop
                            if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                            {
                                protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before multi-track iteration", false));
                                protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before multi-track iteration"));
                            }
                            else
                            {
                                protocol.Entries.Add(this.CreateConditionalDefiniteFocusProtocol("before multi-track iteration", this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                                protocol.Entries.Add(this.CreateSubIntervalCounterProtocol("before multi-track iteration"));
                            }
                        }
                    }
                    else
                    {
                        // A "time series" like handling for OffsetAdaption and calibrations which are determined with autofocus data
                        if (this.actionEntity == FocusActionEntity.MainAction)
                        {
                            // If no run before the tracks is required, a MainAction request stays
                            // Requested and is handled on the reference channel's track by
                            // ExecuteRequestForMultiTrackLoop.
                            if (this.IsSoftwareAutofocusBeforeTracksRequired())
                            {
                                this.MoveToZPosition(executionMode, this.referencePosition);

                                AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
                                if (autofocusResult.IsSuccessful)
                                {
                                    this.referencePosition = autofocusResult.Position;
                                }

                                if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                                {
                                    // In addition, perform definite focus initialize for OAS mode
                                    this.InitializeDefiniteFocusOnCurrentPosition("ExecuteRequestForMultiTrackLoopBeforeIteration()", true);
                                }

                                this.focusState = FocusState.Done;

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("{0}: Executed focus request for '{1}' (action '{2}') with result: {3}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, this.actionEntity, autofocusResult);
                                }
                            }
                        }
                        else if (this.actionEntity == FocusActionEntity.ThirdAction)
                        {
                            // Stabilizes from the reference position.
                            // SoftwareAutofocusWithDefiniteFocusStabilizing additionally refines
                            // the stabilized position with a software autofocus run; the request
                            // is Done even if stabilization failed.
                            this.MoveToZPosition(executionMode, this.referencePosition);
                            if (this.RunDefiniteFocusStabilizeNow("ExecuteRequestForMultiTrackLoopBeforeIteration()", false))
                            {
                                this.referencePosition = this.focus.GetPosition();

                                // In addition, perform the software autofocus after stabilizing
                                if (this.strategyMode == FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing)
                                {
                                    var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
                                    if (autofocusResult.IsSuccessful)
                                    {
                                        this.referencePosition = autofocusResult.Position;
                                    }
                                }

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("{0}: Executed focus request for '{1}' (action '{2}'). New reference position: {3}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, this.actionEntity, this.referencePosition);
                                }
                            }

                            this.focusState = FocusState.Done;
                        }
                    }

                    break;
                case FocusStrategyMode.FocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.SupportPointsMapDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                    // In protocol mode the reference position is not read; only the request state
                    // changes.
                    if (!this.isProtocolMode)
                    {
                        this.referencePosition = this.focus.GetPosition();
                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}'. New reference position: {2}", "ExecuteRequestForMultiTrackLoopBeforeIteration()", this.strategyMode, this.referencePosition);
                        }
                    }

                    this.focusState = FocusState.Done;
                    break;
            }
        }

        /// <summary>
        /// Executes the focus request for the multi track loop after iteration.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        public void ExecuteRequestForMultiTrackLoopAfterIteration(HighLevelProtocolList protocol)
        {
            // After the tracks, a request that no branch completed is dropped back to None so it
            // cannot carry over into the next iteration. Done is left unchanged.
            if (this.executeLoopType != ExecuteLoopType.MultiTrackLoop)
            {
                return;
            }

            if (this.focusState == FocusState.Requested)
            {
                this.focusState = FocusState.None;

                Log.Debug("ExecuteRequestForMultiTrackLoopAfterIteration(): Reset focus state to 'None'");
            }
        }

        /// <summary>
        /// Executes the focus request which depends on the current track.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        /// <param name="counter">The loop counter.</param>
        /// <param name="track">The current track.</param>
        public void ExecuteRequestForMultiTrackLoop(HighLevelProtocolList protocol, ActionManager.Mode executionMode, int counter, TrackData track)
        {
            // Called per track. Branches compare the track with the reference channel's track by
            // reference, so only that one track triggers the run.
            if (this.focusState != FocusState.Requested)
            {
                return;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: counter = {1}, ExperimentState = {2}", "ExecuteRequestForMultiTrackLoop()", counter, this.Context.ExperimentState.ToString());
            }

            switch (this.strategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                    AutofocusResult autofocusResult1 = null;
                    if (this.strategy.IsFocussingOnAllTracks)
                    {
                        // Perform software autofocus on all tracks
                        this.MoveToZPosition(executionMode, this.referencePosition);
                        // Each track uses its activated channel with the shortest exposure time,
                        // and every track starts its search from the same reference position.
                        ChannelData channelForTrack = GetOptimalSoftwareAutofocusChannel(track, counter);
                        if (channelForTrack != null)
                        {
                            autofocusResult1 = this.PerformAutofocus(out protocol, executionMode, channelForTrack, false, true, null, null);

                            // The first track processed in this iteration fixes the reference on
                            // success, so its offset is 0 and the others are measured from it.
                            // Example: first track 1000.0, second 1001.2 give offsets 0 and 1.2.
                            // The request stays Requested, so every track is focused.
                            if (!this.hasSetReferencePosition)
                            {
                                if (autofocusResult1.IsSuccessful)
                                {
                                    // Use the determined position as reference position
                                    this.referencePosition = autofocusResult1.Position;

                                    Log.DebugFormat("{0}: New reference position {1}", "ExecuteRequestForMultiTrackLoop()", this.referencePosition);
                                }

                                this.hasSetReferencePosition = true;
                            }

                            double trackOffset = autofocusResult1.IsSuccessful ? autofocusResult1.Position - this.referencePosition : 0.0;
                            this.trackOffsets[track] = trackOffset;

                            Log.DebugFormat("{0}: Track offset set to {1}", "ExecuteRequestForMultiTrackLoop()", trackOffset);
                        }
                        else
                        {
                            UserLog.Warn("A software autofocus channel could not be found for the current track.");
                        }
                    }
                    else
                    {
                        // Use the reference channel
                        if (ReferenceEquals(track, this.referenceChannel.Track))
                        {
                            // Only the reference channel's track runs the autofocus and marks the
                            // request Done; other tracks pass through without action.
                            if (this.isProtocolMode)
                            {
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "within multi-track iteration", false, false, false));
                            }
                            else
                            {
                                this.MoveToZPosition(executionMode, this.referencePosition);
                                autofocusResult1 = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                                if (autofocusResult1.IsSuccessful)
                                {
                                    this.referencePosition = autofocusResult1.Position;
                                }
                            }

                            this.focusState = FocusState.Done;
                        }
                    }

                    if (Log.IsDebugEnabled && autofocusResult1 != null)
                    {
                        Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoop()", this.strategyMode, autofocusResult1);
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                    // No move before the run; the search starts from the current focus position,
                    // and a failure keeps the old reference.
                    if (ReferenceEquals(track, this.referenceChannel.Track))
                    {
                        AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        this.focusState = FocusState.Done;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoop()", this.strategyMode, autofocusResult);
                        }
                    }
                    break;
                case FocusStrategyMode.OffsetAdaption:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    if (ReferenceEquals(track, this.referenceChannel.Track))
                    {
                        if (this.isProtocolMode)
                        {
                            if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                            {
                                // OffsetAdaption resets the definite focus and the sub-interval
                                // counter after the run only when sub-intervals are enabled; the
                                // other strategy adds neither.
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "within multi-track iteration", false, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled, this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled));
                            }
                            else
                            {
                                protocol.Entries.Add(this.CreateConditionalSoftwareAutofocusProtocol(executionMode, "within multi-track iteration", false, false, false));
                            }

                            this.focusState = FocusState.Done;
                        }
                        else
                        {
                            this.MoveToZPosition(executionMode, this.referencePosition);
                            AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, false, true, null, null);
                            if (autofocusResult.IsSuccessful)
                            {
                                this.referencePosition = autofocusResult.Position;
                            }

                            // For OffsetAdaption the definite focus is reinitialized on the
                            // position the autofocus left, with region values in its event.
                            if (this.strategyMode == FocusStrategyMode.OffsetAdaption)
                            {
                                // In addition, perform definite focus initialize for OAS mode
                                this.InitializeDefiniteFocusOnCurrentPosition("ExecuteRequestForMultiTrackLoop()", true);
                            }

                            this.focusState = FocusState.Done;

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "ExecuteRequestForMultiTrackLoop()", this.strategyMode, autofocusResult);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Checks and executes the focus request for the high speed recorder loop (loaded 'CameraStreaming' experiment).
        /// </summary>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        public void CheckAndExecuteRequestForHighSpeedRecorderLoop(ActionManager.Mode executionMode)
        {
            // Set only when a high speed recorder loop exists, the strategy is not Off and its
            // devices were found.
            if (!this.highSpeedRecorderLoopInfo.CheckFocusRequest)
            {
                return;
            }

            Log.Debug("CheckAndExecuteRequestForHighSpeedRecorderLoop()");

            if (!IsStrategyAllowedForHighSpeedRecorder(this.strategyMode))
            {
                var warnString = string.Format("The strategy '{0}' is not supported for the high speed recorder loop ('Camera Streaming' mode). No focussing action will be performed.", this.strategyMode);
                Log.WarnFormat("{0}: {1}", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", warnString);
                UserLog.Warn(warnString);
                return;
            }

            // isInitialDefiniteFocus is true whenever a higher loop already requested focusing. No
            // new request is derived then, and for InitialDefiniteFocus the move to the fixed z is
            // skipped below.
            bool isInitialDefiniteFocus = this.focusState == FocusState.Requested;
            if (isInitialDefiniteFocus)
            {
                Log.DebugFormat("{0}: Focussing was already requested in a higher loop.", "CheckAndExecuteRequestForHighSpeedRecorderLoop()");
            }
            else
            {
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.InitialDefiniteFocus:
                        if (!this.regionsLoopInfo.IsAvailable)
                        {
                            // InitialDefiniteFocus requests here only when no regions loop exists.
                            this.focusState = FocusState.Requested;
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                        var info = this.strategy.TimeSeriesIntervalInfo;
                        // Software autofocus strategies can act only on the first time point here:
                        // they request only when start-with is enabled without a main interval,
                        // and a positive main interval produces a user warning instead.
                        if (info.IsStartWithEnabled && !info.IsMainIntervalEnabled)
                        {
                            this.focusState = FocusState.Requested;
                        }

                        if (info.IsMainIntervalEnabled && info.MainInterval > 0)
                        {
                            var warnString = string.Format("A focussing action for the strategy '{0}' will not be performed because it is not requested for the first time point. For the camera streaming mode, the action can only be done for the first time point.", this.strategyMode);
                            Log.WarnFormat("{0}: {1}", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", warnString);
                            UserLog.Warn(warnString);
                        }

                        break;
                }

                if (this.focusState == FocusState.Requested && Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}: Focussing is requested for the high speed recorder loop for strategy '{1}'.", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.strategyMode);
                }
            }

            // Executes immediately, whichever loop requested, and every case ends in Done below.
            if (this.focusState == FocusState.Requested)
            {
                Log.DebugFormat("{0}: Immediately executing the focus request in the high speed recorder loop for strategy '{1}'.", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.strategyMode);
                switch (this.strategyMode)
                {
                    case FocusStrategyMode.InitialDefiniteFocus:
                        if (!isInitialDefiniteFocus)
                        {
                            // Move to the fixed focus position
                            this.MoveToZPosition(executionMode, this.strategy.FixedZPosition);

                            // The position actually reached, read back from the drive, becomes the
                            // reference.
                            this.referencePosition = this.focus.GetPosition();
                            Log.DebugFormat("{0}: Executed focus request for '{1}'. New reference position: {2}", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.strategyMode, this.referencePosition);
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                        this.MoveToZPosition(executionMode, this.referencePosition);

                        // The out protocol stays null because this path only runs hardware
                        // directly.
                        HighLevelProtocolList protocol = null;
                        AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.strategyMode, autofocusResult);
                        }

                        break;
                    case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                    case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                        HighLevelProtocolList protocol2 = null;
                        autofocusResult = this.PerformAutofocus(out protocol2, executionMode, this.referenceChannel, true, true, null, null);
                        if (autofocusResult.IsSuccessful)
                        {
                            this.referencePosition = autofocusResult.Position;
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("{0}: Executed focus request for '{1}' with result: {2}", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.strategyMode, autofocusResult);
                        }

                        break;
                    // Surface strategies only take the current focus position as the reference.
                    case FocusStrategyMode.FocusSurfaceDetermination:
                    case FocusStrategyMode.SupportPointsMapDetermination:
                        this.referencePosition = this.focus.GetPosition();
                        Log.DebugFormat("{0}: Set new reference position: {1} for strategy '{2}'", "CheckAndExecuteRequestForHighSpeedRecorderLoop()", this.referencePosition, this.strategyMode);
                        break;
                }

                this.focusState = FocusState.Done;
            }
        }

        /// <summary>
        /// Checks whether the focus request needs to be executed within the multi-track loop.
        /// </summary>
        /// <param name="track">The current track.</param>
        /// <returns><c>true</c> if the request should be executed; otherwise <c>false</c>.</returns>
        public bool CheckExecuteRequestForMultiTrackLoop(TrackData track)
        {
            // Mirrors the conditions under which ExecuteRequestForMultiTrackLoop does work, so the
            // caller can skip it for other tracks. Strategies that are not software autofocus
            // strategies always return false.
            if (this.focusState != FocusState.Requested)
            {
                return false;
            }

            if (this.strategyMode.IsSoftwareAutofocusStrategy())
            {
                if ((this.strategyMode == FocusStrategyMode.SoftwareAutofocusSupportPoints && this.strategy.IsFocussingOnAllTracks) ||
                    ReferenceEquals(track, this.referenceChannel.Track))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the adaption which depends on the current track in the multi-track loop.
        /// </summary>
        /// <param name="protocol">The <see cref="HighLevelProtocolList" />.</param>
        /// <param name="executionMode">The <see cref="ActionManager.Mode" />.</param>
        /// <param name="track">The current track.</param>
        public void ExecuteTrackAdaptionForMultiTrackLoop(HighLevelProtocolList protocol, ActionManager.Mode executionMode, TrackData track)
        {
            if (this.IsOffsetAdaptionEnabled)
            {
                // Offsets are applied here when there is no z-stack or the z-stack encloses the
                // tracks. When the tracks enclose the z-stack, GetCenterPositionForZStackLoop adds
                // the offset to the stack center instead.
                if (!this.zstackLoopInfo.IsAvailable || this.isZStackAboveTracksLoop)
                {
                    if (this.isProtocolMode)
                    {
                        // In protocol mode we only have to apply the offset of the track
                        double offset = this.GetOffsetForTrack(track);
                        // In protocol mode the focus runs in reference mode, so the target is
                        // relative: track offset plus the current relative slice position.
                        // Example: slice -1.5 and track offset 0.8 give -0.7.
                        protocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", offset + this.relativeReferencePosition)), true, executionMode).Second);
                    }
                    else
                    {
                        // Apply the tracks focus offset
                        double position = this.referencePosition + this.GetOffsetForTrack(track);
                        // Example: reference 1500.0 and track offset -2.0 give 1498.0. With a
                        // z-stack enclosing the tracks, referencePosition is the current slice set
                        // through SetCurrentAbsoluteZSlicePosition.
                        this.MoveToZPosition(executionMode, position);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 before the first InitializeInRootLoop, when no strategy has been read yet.
        /// </summary>
        public double GetFixedZPosition()
        {
            if (this.strategy == null)
            {
                return 0;
            }

            return this.strategy.FixedZPosition;
        }

        /// <summary>
        /// Relative z positions are measured from referencePosition. Example: relative 2.0 with
        /// reference 1000.0 gives 1002.0.
        /// </summary>
        public double GetAbsoluteZPosition(double relativeZPosition)
        {
            return relativeZPosition + this.referencePosition;
        }

        /// <summary>
        /// Only when the tracks run inside each z slice does the slice become the reference, so
        /// track offsets are then applied around the current slice.
        /// </summary>
        public void SetCurrentAbsoluteZSlicePosition(double slicePosition)
        {
            if (this.zstackLoopInfo.IsAvailable && this.isZStackAboveTracksLoop)
            {
                this.referencePosition = slicePosition;
            }
        }

        public void SetCurrentRelativeZSlicePosition(double relativeSlicePosition)
        {
            // Protocol-mode counterpart: the relative slice position is what
            // ExecuteTrackAdaptionForMultiTrackLoop adds to the track offset.
            if (this.zstackLoopInfo.IsAvailable && this.isZStackAboveTracksLoop)
            {
                this.relativeReferencePosition = relativeSlicePosition;
            }
        }

        /// <summary>
        /// With the z-stack enclosing the tracks the stack is centered on the shared center
        /// reference. Otherwise the z-stack runs per track and is centered on the reference plus
        /// that track's offset.
        /// </summary>
        public double GetCenterPositionForZStackLoop(TrackData track)
        {
            if (this.isZStackAboveTracksLoop)
            {
                return this.centerReferencePosition;
            }

            return this.referencePosition + this.GetOffsetForTrack(track);
        }

        /// <summary>
        /// Only the all-tracks software autofocus strategy uses measured offsets, falling back to
        /// the configured offset for a track not yet measured. All other strategies use the
        /// configured FocusOffset.
        /// </summary>
        public double GetOffsetForTrack(TrackData track)
        {
            double trackOffset = 0;
            if (this.strategyMode == FocusStrategyMode.SoftwareAutofocusSupportPoints && this.strategy.IsFocussingOnAllTracks)
            {
                // Use the determined track offsets
                if (!this.trackOffsets.TryGetValue(track, out trackOffset))
                {
                    trackOffset = track.FocusOffset;
                    Log.DebugFormat("GetOffsetForTrack(): The specified track is not yet available in the track offsets dictionary. Returning the offset from the track {0}.", trackOffset);
                }
            }
            else
            {
                trackOffset = track.FocusOffset;
            }

            return trackOffset;
        }

        /// <summary>
        /// Does nothing for strategy Off. In protocol mode relative position 0 is the reference
        /// because the focus is in reference mode; immediate mode moves to the absolute
        /// referencePosition.
        /// </summary>
        public void EnsureCurrentReferencePosition(HighLevelProtocolList protocol, ActionManager.Mode executionMode)
        {
            if (this.strategyMode == FocusStrategyMode.None)
            {
                return;
            }

            if (this.activeAcquisitionBlock == null)
            {
                // Cannot occur after InitializeInRootLoop has run, which sets the block first.
                UserLog.Error("The active acquisition block is not yet set.");
                return;
            }

            Log.DebugFormat("EnsureCurrentReferencePosition(): Moving to the current reference position {0}", this.referencePosition);

            if (this.isProtocolMode)
            {
                protocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", 0.0)), true, executionMode).Second);
            }
            else
            {
                this.MoveToZPosition(executionMode, this.referencePosition);
            }
        }

        /// <summary>
        /// The amount by which callers shift the focus surface: the drift measured by the last
        /// time-series autofocus, or the stabilizer's current deviation read in µm for the definite
        /// focus variant. It is 0 before the surface device was initialized.
        /// </summary>
        public double GetFocusSurfaceAdaptionOffset()
        {
            if (this.wasFocusSurfaceDeviceReinitializedInRegionsLoop)
            {
                switch (this.focusSurfaceUpdateAction)
                {
                    case FocusSurfaceUpdateAction.Autofocus:
                    case FocusSurfaceUpdateAction.AutofocusOffsetOnly:
                        return this.focusSurfaceDeviceOffset;

                    case FocusSurfaceUpdateAction.InterpolateAutofocusRegionPositions:
                        return this.definiteFocusDeviceInfo.FocusStabilizer.Component.GetDeviation("µm");
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds one FocusAction element and hands it to MetadataHelper as a focus event marker.
        /// Optional values are written only when present: positions and deviation with precision
        /// argument 3, and a trimmed, non-empty hint. X and Y come from the arguments only when
        /// both are given, else from the stage axes when both exist. Region id and non-empty name
        /// are added only when requested and the block's regions are activated, using the region
        /// argument or else the current tile's region.
        /// </summary>
        public void WriteFocusActionEvent(FocusActionEventMetadata.FocusActionType actionType, FocusActionEventMetadata.FocusActionResult result, double? startPosition, double? resultPosition, double? deviation, double duration, DateTime time, string hint, bool includeRegionValues, TileRegionInfo tileRegionInfo = null, double? positionX = null, double? positionY = null)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("WriteFocusActionEvent()");
            }

            IXStorage storage = new XStorage("FocusAction");
            storage.AddElementValue("Action", actionType);
            storage.AddElementValue("Result", result);
            if (startPosition.HasValue)
            {
                storage.SetFormattedElementValue("StartPosition", startPosition.Value, 3);
            }

            if (resultPosition.HasValue)
            {
                storage.SetFormattedElementValue("ResultPosition", resultPosition.Value, 3);
            }

            if (deviation.HasValue)
            {
                storage.SetFormattedElementValue("Deviation", deviation.Value, 3);
            }

            if (hint != null)
            {
                hint = hint.Trim();
                if (hint.Length > 0)
                {
                    storage.AddElementValue("Hint", hint);
                }
            }

            if (positionX.HasValue && positionY.HasValue)
            {
                storage.SetFormattedElementValue("X", positionX.Value, 3);
                storage.SetFormattedElementValue("Y", positionY.Value, 3);
            }
            else
            {
                // Add the x and y position of the stage
                var stageAxisX = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
                var stageAxisY = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;
                if (stageAxisX != null && stageAxisY != null)
                {
                    storage.SetFormattedElementValue("X", stageAxisX.GetPosition(), 3);
                    storage.SetFormattedElementValue("Y", stageAxisY.GetPosition(), 3);
                }
            }

            // Region values are skipped when the block has no activated regions, even if the
            // caller asked for them.
            if (includeRegionValues && this.activeAcquisitionBlock.RegionsData().IsActivated)
            {
                TileRegionInfo regionInfo = tileRegionInfo;
                if (regionInfo == null)
                {
                    TilePosition currentTile = this.tilesHelper.CurrentTilePosition;
                    if (currentTile != null)
                    {
                        regionInfo = currentTile.RegionInfo;
                    }
                }

                if (regionInfo != null)
                {
                    storage.AddElementValue("RegionId", regionInfo.Id);

                    // The name could be empty
                    if (!string.IsNullOrEmpty(regionInfo.Name))
                    {
                        storage.AddElementValue("RegionName", regionInfo.Name);
                    }
                }
            }

            // The marker type and label are fixed; all callers in this class pass the duration in
            // seconds.
            this.Context.Get<MetadataHelper>().AddEventMarker(Zenlelio.Micro.Devices.MarkerInformationData.MarkerType.FocusActions, storage, duration, time, "Focus Action");
        }

        /// <summary>
        /// Detaches the stabilizer callbacks after the base teardown, so no periodic stabilization
        /// events are written afterwards.
        /// </summary>
        public override void Uninitialize()
        {
            base.Uninitialize();

            this.UnregisterFocusStabilizerEvents();
        }

        /// <summary>
        /// Ensures that the focus surface is determined, if needed.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="executionMode">The execution mode.</param>
        /// <param name="wasStopped">Returns if the execution was stopped.</param>
        /// <returns><c>true</c> if the focus surface could be determined, if required, or the determination was stopped; otherwise, <c>false</c>.</returns>
        public bool EnsureFocusSurfaceDetermined(HighLevelProtocolList protocol, ActionManager.Mode executionMode, out bool wasStopped)
        {
            Log.Debug("EnsureFocusSurfaceDetermined()");

            wasStopped = false;

            // Only strategies whose surface is determined with autofocus do work. Every other
            // strategy returns true at once, without the tile recalculation below.
            if (!this.IsFocusSurfaceDeterminedWithAutofocus)
            {
                return true;
            }

            // The surface mode chooses which support points the sample holder calculates and which
            // are removed when their autofocus fails.
            var surfaceMode = this.strategyMode.GetFocusSurfaceMode();
            Log.DebugFormat("{0}: Determine a sorted positioned regions list for surface mode '{1}'.", "EnsureFocusSurfaceDetermined()", surfaceMode);
            var supportProvider = this.activeAcquisitionBlock.RegionsData().SampleHolder;
            IList<IPositionedRegion> sortedPositionedRegions = supportProvider.CalculateSortedSupportPoints(surfaceMode);

            Log.DebugFormat("{0}: Calculated and sorted {1} positioned regions.", "EnsureFocusSurfaceDetermined()", sortedPositionedRegions.Count);
            // With no positioned regions no hardware is touched, but the tiles are still marked
            // for recalculation below.
            if (sortedPositionedRegions.Count > 0)
            {
                // Periodic stabilization is paused so it cannot move the focus during the support
                // point runs, and it is restarted after the loop without a move.
                this.EnsurePeriodicStabilizationPaused(protocol);

                // Store the reference position
                var oldReferencePosition = this.focus.GetPosition();

                // Temporarily disable the reference mode and protocol mode because during focus surface determination this handling would not be needed, and it would confuse, because the determined z-positions are absolute
                var oldIsProtocolMode = this.isProtocolMode;
                // Protocol mode and reference mode are suspended only when protocol mode was on;
                // then every autofocus runs directly and reports absolute z positions, and the old
                // reference mode is restored afterwards.
                var oldReferenceMode = false;
                if (oldIsProtocolMode)
                {
                    this.isProtocolMode = false;
                    oldReferenceMode = this.focus.IsReferenceMode;
                    this.focus.IsReferenceMode = false;
                }

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}: Positioned regions update: IsUpdatePositionedRegionsToClientEnabled = {1}, PositionedRegionsUpdateMode = {2}", "EnsureFocusSurfaceDetermined()", this.strategy.IsUpdatePositionedRegionsToClientEnabled, this.strategy.PositionedRegionsUpdateMode);
                }

                // With cumulate-at-end the successful regions are collected and sent in one
                // response after the loop. With send-during-experiment a start hint with progress
                // 0 of n is sent first and then one response per region.
                UpdatedPositionedRegions cumulatedUpdatedPositionedRegions = null;
                if (this.strategy.IsUpdatePositionedRegionsToClientEnabled)
                {
                    if (this.strategy.PositionedRegionsUpdateMode.HasFlag(PositionedRegionsUpdateMode.CumulatedPositions))
                    {
                        Log.DebugFormat("{0}: Filling the cumulated updated positioned regions.", "EnsureFocusSurfaceDetermined()");
                        cumulatedUpdatedPositionedRegions = new UpdatedPositionedRegions { UpdateHint = PositionedRegionsUpdateHint.NotSet };
                    }

                    if (this.strategy.PositionedRegionsUpdateMode.HasFlag(PositionedRegionsUpdateMode.SinglePositions))
                    {
                        // Send the update hint "StartedDetermineZPositions" for the positioned regions run
                        var addHintUpdatedPositionedRegions = new UpdatedPositionedRegions { UpdateHint = PositionedRegionsUpdateHint.StartDetermineZPositions };
                        addHintUpdatedPositionedRegions.ProgressCurrent = 0;
                        addHintUpdatedPositionedRegions.ProgressCount = sortedPositionedRegions.Count;
                        this.SendServiceResponseForUpdatedPositionedRegions(addHintUpdatedPositionedRegions, false);
                    }
                }

                int processedCount = 0;

                // Use an adapted set of used autofocus components for the determination of the positioned regions z-position
                var oldAutofocusStrategyMode = this.autofocusDeviceInfo.StrategyMode;
                // The autofocus mode is switched to the support-points mode for the loop. The
                // finally block restores it on every exit, including the early return when the
                // experiment stops.
                var autofocusStrategyMode = Zenlelio.Micro.Acquisition.FocusHelper.GetAutofocusStrategyModeFromSupportPointsMode(this.strategy.SupportPointsMode, this.strategy.HardwareAutofocusSupportPointsModeOptions);
                Log.DebugFormat("{0}: Determined autofocusStrategyMode = {1}", "EnsureFocusSurfaceDetermined()", autofocusStrategyMode);
                this.autofocusDeviceInfo.StrategyMode = autofocusStrategyMode;
                try
                {
                    foreach (IPositionedRegion positionedRegion in sortedPositionedRegions)
                    {
                        ++processedCount;

                        // Checked before each region; a stop returns true with wasStopped set,
                        // leaving the regions measured so far updated.
                        if (this.Context.Controller.IsExperimentStopping)
                        {
                            Log.DebugFormat("{0}: Breaking the z position determination because the experiment was stopped.", "EnsureFocusSurfaceDetermined()");
                            wasStopped = true;
                            return true;
                        }

                        bool determineResult = this.DetermineZPositionByAutofocus(protocol, executionMode, positionedRegion, autofocusStrategyMode);

                        // If required, fill the updated positioned region
                        // [IPositionedRegion is not serializable, therefore we have to create a PositionedRegionInfo and fill with content from the positioned region"]
                        PositionedRegionInfo updatedPositionedRegionInfo = null;
                        // The region info is built after the autofocus, so it carries the new z
                        // when the run succeeded.
                        if (this.strategy.IsUpdatePositionedRegionsToClientEnabled)
                        {
                            updatedPositionedRegionInfo = Zenlelio.Micro.Acquisition.TilesHelper.GeneratePositionedRegionInfo(positionedRegion);
                            if (updatedPositionedRegionInfo != null && Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("{0}: Determined positioned region info: {1}", "EnsureFocusSurfaceDetermined()", updatedPositionedRegionInfo);
                            }
                        }

                        if (determineResult)
                        {
                            // Add the updated positioned region to the cumulated updated positioned regions
                            if (updatedPositionedRegionInfo != null && cumulatedUpdatedPositionedRegions != null)
                            {
                                cumulatedUpdatedPositionedRegions.PositionedRegionInfos.Add(updatedPositionedRegionInfo);
                            }
                        }
                        else
                        {
                            // A support point whose autofocus failed is removed from the provider
                            // for this surface mode. Other positioned region types keep their
                            // previous z.
                            var supportPoint = positionedRegion as SupportPoint;
                            if (supportPoint != null)
                            {
                                bool isRemoved = Zenlelio.Micro.Acquisition.TilesHelper.RemoveSupportPointMatchingToFocusSurfaceMode(supportPoint, supportProvider, surfaceMode);
                                Log.WarnFormat("{0}: Removed support point because the autofocus was not sucessful: isRemoved = {1}, positionedRegion = {2}", "EnsureFocusSurfaceDetermined()", isRemoved, positionedRegion);
                            }
                        }

                        // Sent for failed regions too, with progress processedCount of the total,
                        // e.g. 3 of 10 for the third region.
                        if (updatedPositionedRegionInfo != null && this.strategy.PositionedRegionsUpdateMode.HasFlag(PositionedRegionsUpdateMode.SinglePositions))
                        {
                            // Send the info for the positioned region
                            var singleUpdatedPositionedRegions = new UpdatedPositionedRegions { UpdateHint = PositionedRegionsUpdateHint.StartDetermineZPositions };
                            singleUpdatedPositionedRegions.PositionedRegionInfos.Add(updatedPositionedRegionInfo);
                            singleUpdatedPositionedRegions.ProgressCurrent = processedCount;
                            singleUpdatedPositionedRegions.ProgressCount = sortedPositionedRegions.Count;
                            this.SendServiceResponseForUpdatedPositionedRegions(singleUpdatedPositionedRegions, true);
                        }
                    }
                }
                finally
                {
                    this.autofocusDeviceInfo.StrategyMode = oldAutofocusStrategyMode;
                }

                // Sent only when at least one region succeeded, because empty responses are
                // suppressed when the count is checked.
                if (cumulatedUpdatedPositionedRegions != null)
                {
                    this.SendServiceResponseForUpdatedPositionedRegions(cumulatedUpdatedPositionedRegions, true);
                }

                // Restore the former reference position and reference mode
                this.MoveToZPosition(executionMode, oldReferencePosition);
                // The focus was already moved back to the position stored before the loop;
                // protocol and reference modes are restored only now, so that move ran in
                // immediate mode.
                if (oldIsProtocolMode)
                {
                    this.isProtocolMode = true;
                    this.focus.IsReferenceMode = oldReferenceMode;
                }

                this.EnsurePeriodicStabilizationRestarted(protocol, false);
            }

            // Set on every path past the early exits, so the tiles are recalculated with the
            // updated surface.
            this.tilesHelper.ForceTilesRecalculation = true;

            // This option reports a stop through wasStopped while the method still returns true;
            // the shown code returns true on every path.
            if (this.strategy.BreakAfterSupportPointsDetermination)
            {
                Log.DebugFormat("{0}: Breaking experiment execution because the 'BreakAfterSupportPointsDetermination' flag is set to 'true'", "EnsureFocusSurfaceDetermined()");
                wasStopped = true;
            }

            return true;
        }

        public void ResumeExperiment()
        {
            // Only strategy Off determines the reference positions again on resume; other
            // strategies keep the positions found before.
            if (this.strategyMode == FocusStrategyMode.None)
            {
                Log.Debug("ResumeExperiment(): Determine the reference position(s) again.");

                if (this.zstackLoopInfo.IsAvailable)
                {
                    this.centerReferencePosition = this.GetInitialReferencePositionForZStackExperiment();
                    this.referencePosition = this.centerReferencePosition;
                }
                else if (this.focus != null)
                {
                    this.referencePosition = this.focus.GetPosition();
                    Log.DebugFormat("ResumeExperiment(): Reference position set at current position: {0}", this.referencePosition);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Maps a zero-based loop counter to a request. Counter 0 requests only when start-with is
        /// enabled. For later counters the main interval fires when counter + 1 is a multiple of
        /// MainInterval, e.g. MainInterval 3 fires at counters 2, 5 and 8. With checkSubInterval
        /// the remainder (counter + 1) mod MainInterval must be a multiple of SubInterval, e.g.
        /// MainInterval 3 and SubInterval 2 give a sub action at counters 1, 4 and 7. A
        /// non-positive interval disables its check, and counter 0 never gets a sub action.
        /// </summary>
        private static IntervalFocusActionType GetRequiredIntervalAction(int counter, FocusIntervalInfo intervalInfo, bool checkSubInterval)
        {
            if (counter == 0)
            {
                if (intervalInfo.IsStartWithEnabled)
                {
                    return IntervalFocusActionType.MainInterval;
                }
            }
            else if (counter > 0 && intervalInfo.IsMainIntervalEnabled && intervalInfo.MainInterval > 0)
            {
                if ((counter + 1) % intervalInfo.MainInterval == 0)
                {
                    return IntervalFocusActionType.MainInterval;
                }

                if (checkSubInterval && intervalInfo.IsSubIntervalEnabled && intervalInfo.SubInterval > 0)
                {
                    int counterInMainInterval = (counter + 1) % intervalInfo.MainInterval;
                    if (counterInMainInterval % intervalInfo.SubInterval == 0)
                    {
                        return IntervalFocusActionType.SubInterval;
                    }
                }
            }

            return IntervalFocusActionType.None;
        }

        /// <summary>
        /// Picks the activated channel with the shortest exposure time; ties go to the later
        /// channel because of the &lt;= comparison. A value that cannot be converted counts as
        /// double.MaxValue. Without a candidate the first channel is used even when it is not
        /// activated, and null is returned only for a track without channels. trackIndex is used
        /// only in the log.
        /// </summary>
        private static ChannelData GetOptimalSoftwareAutofocusChannel(TrackData track, int trackIndex)
        {
            ChannelData optimalChannel = null;
            double minimalExposureTime = double.MaxValue;
            int optimalChannelIndex = 0;
            for (int channelIndex = 0; channelIndex < track.Channels.Count; channelIndex++)
            {
                ChannelData channel = track.Channels[channelIndex];
                if (channel.IsActivated)
                {
                    Parameter exposureTimeParameter = channel.ValidatedCameraParameters.Find("ExposureTime");
                    if (exposureTimeParameter != null)
                    {
                        double exposureTime = exposureTimeParameter.ToDoubleValue(double.MaxValue);
                        if (exposureTime <= minimalExposureTime)
                        {
                            minimalExposureTime = exposureTime;
                            optimalChannel = channel;
                            optimalChannelIndex = channelIndex;
                        }
                    }
                }
            }

            if (optimalChannel == null && track.Channels.Count > 0)
            {
                optimalChannel = track.Channels[0];
                optimalChannelIndex = 0;
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("GetOptimalSoftwareAutofocusChannel(): Returning channel index {0} with name '{1}' as the optimal autofocus channel for track index {2}.", optimalChannelIndex, optimalChannel != null ? optimalChannel.SelectedChannelContrastObject.Name : "null", trackIndex);
            }

            return optimalChannel;
        }

        /// <summary>
        /// Offsets with a magnitude up to 1e-05 count as zero, and inactive tracks are ignored.
        /// </summary>
        private static bool HasNonZeroTrackOffset(AcquisitionBlockData acquisitionBlock)
        {
            foreach (TrackData track in acquisitionBlock.MultiTrackData().Tracks)
            {
                if (track.IsActivated && Math.Abs(track.FocusOffset) > 1e-05)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves stage X and Y and, only when a z is given, the focus in one parameter group; the
        /// protocol flag is always false here.
        /// </summary>
        private static void MoveToPosition(ActionManager.Mode executionMode, double xPosition, double yPosition, double? zPosition)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("MoveToPosition(): Moving to position {0}, {1}, {2}", xPosition, yPosition, zPosition.HasValue ? zPosition.ToString() : "null");
            }

            var positionParams = new ParameterCollectionGroup();
            positionParams.Add(ComponentIds.StageAxisX, new Parameter("Position", xPosition));
            positionParams.Add(ComponentIds.StageAxisY, new Parameter("Position", yPosition));
            if (zPosition.HasValue)
            {
                positionParams.Add(ComponentIds.Focus, new Parameter("Position", zPosition.Value));
            }

            ActionManager.Instance.PerformExperimentAction(positionParams, false, executionMode);
        }

        /// <summary>
        /// Collects the component ids a software autofocus run touches: those of the track's before
        /// and after settings when requested, plus the software autofocus and the channel's camera.
        /// CreateConditionalSoftwareAutofocusProtocol pauses and resumes these around the run.
        /// </summary>
        private static HashSet<string> GetInvolvedComponentIdsForSoftwareAutofocus(ChannelData autofocusChannel, bool useBeforeAfterSettings)
        {
            var componentIds = new HashSet<string>();
            if (useBeforeAfterSettings)
            {
                componentIds.UnionWith(autofocusChannel.Track.BeforeSetting.GetComponentIds());
            }

            componentIds.Add("SoftwareAutofocus");
            componentIds.Add(autofocusChannel.ImagingDeviceName);

            if (useBeforeAfterSettings)
            {
                componentIds.UnionWith(autofocusChannel.Track.AfterSetting.GetComponentIds());
            }

            return componentIds;
        }

        /// <summary>
        /// Strategies that stabilize or update the surface during acquisition require the regions
        /// loop to move to the wait position.
        /// </summary>
        private static bool GetIsMoveToWaitPositionInRegionsLoopRequired(FocusStrategyMode strategyMode)
        {
            switch (strategyMode)
            {
                case FocusStrategyMode.DefiniteFocusStabilizing:
                case FocusStrategyMode.OffsetAdaption:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                    return true;
                default:
                    return false;
            }
        }

        private void ReinitializeLoops(RootLoopEntity rootLoop)
        {
            Log.Debug("ReinitializeLoops()");

            // All references are cleared first so loops from a previous run cannot remain; the
            // root loop is always kept.
            this.rootLoopInfo.Loop = rootLoop;
            this.timeSeriesLoopInfo.Loop = null;
            this.regionsLoopInfo.Loop = null;
            this.tilesLoopInfo.Loop = null;
            this.zstackLoopInfo.Loop = null;
            this.highSpeedRecorderLoopInfo.Loop = null;

            // Determine if any of the needed loops are present and store the loop reference
            var loop = rootLoop.Child as LoopEntity;
            // Walks the single child chain below the root loop. A child that is not a loop ends
            // the walk, and loop types not listed are passed over.
            while (loop != null)
            {
                if (loop is HighSpeedRecorderLoopEntity)
                {
                    this.highSpeedRecorderLoopInfo.Loop = loop;

                    Log.DebugFormat("{0}: High Speed Recorder loop available", "ReinitializeLoops()");
                }
                else if (loop is TimeSeriesLoopEntity)
                {
                    this.timeSeriesLoopInfo.Loop = loop;

                    Log.DebugFormat("{0}: Time Series loop available", "ReinitializeLoops()");
                }
                else if (loop is RegionsLoopEntity)
                {
                    this.regionsLoopInfo.Loop = loop;

                    Log.DebugFormat("{0}: Regions loop available", "ReinitializeLoops()");
                }
                else if (loop is TilesLoopEntity)
                {
                    this.tilesLoopInfo.Loop = loop;

                    Log.DebugFormat("{0}: Tiles loop available", "ReinitializeLoops()");
                }
                else if (loop is ZStackLoopEntity)
                {
                    this.zstackLoopInfo.Loop = loop;

                    Log.DebugFormat("{0}: Z-Stack loop available", "ReinitializeLoops()");
                }

                loop = loop.Child as LoopEntity;
            }

            // By default focusing happens before the track loop. Only when the multi-track loop is
            // the direct child of the z-stack loop does it move to the z-stack loop.
            this.executeLoopType = ExecuteLoopType.MultiTrackLoop;
            this.isZStackAboveTracksLoop = true;

            // Check whether the multi-track loop or the z-stack is performed first
            if (this.zstackLoopInfo.IsAvailable)
            {
                this.isZStackAboveTracksLoop = this.zstackLoopInfo.Loop.Child is MultiTrackLoopEntity;
                if (this.isZStackAboveTracksLoop)
                {
                    this.executeLoopType = ExecuteLoopType.ZStackLoop;
                }
            }

            // Check whether regions loop is positioned above time series loop
            this.isRegionsAboveTimeSeriesLoop = false;
            // Example: regions above time series, or regions above tiles above time series, both
            // count as regions above time series; deeper nesting does not.
            if (this.timeSeriesLoopInfo.IsAvailable && this.regionsLoopInfo.IsAvailable)
            {
                this.isRegionsAboveTimeSeriesLoop = this.regionsLoopInfo.Loop.Child == this.timeSeriesLoopInfo.Loop ||
                                                    (this.regionsLoopInfo.Loop.Child != null && (this.regionsLoopInfo.Loop.Child as LoopEntity).Child == this.timeSeriesLoopInfo.Loop);
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: isZStackAboveTracksLoop = {1}", "ReinitializeLoops()", this.isZStackAboveTracksLoop);
                Log.DebugFormat("{0}: isRegionsAboveTimeSeriesLoop = {1}", "ReinitializeLoops()", this.isRegionsAboveTimeSeriesLoop);
                Log.DebugFormat("{0}: executeLoopType = {1}", "ReinitializeLoops()", this.executeLoopType);
            }

            // Flags are set from scratch each time. With strategy Off or missing devices none is
            // set, which turns every SetRequestStateFor* call and the high speed recorder check
            // into no-ops.
            this.ResetFocusRequestFlags();
            if (this.strategyMode != FocusStrategyMode.None)
            {
                if (!this.CheckDeviceAvailabilityForFocusStrategy())
                {
                    UserLog.Error("The required focus devices are not available. No focussing actions will be performed.");
                    return;
                }

                // Regions, time series and high speed recorder loops take the decision, and a
                // regions loop always brings the tiles loop along. Only when none of them exists
                // is the root loop used.
                if (this.regionsLoopInfo.IsAvailable || this.timeSeriesLoopInfo.IsAvailable || this.highSpeedRecorderLoopInfo.IsAvailable)
                {
                    if (this.regionsLoopInfo.IsAvailable)
                    {
                        this.regionsLoopInfo.CheckFocusRequest = true;
                        this.tilesLoopInfo.CheckFocusRequest = true;
                        Log.DebugFormat("{0}: CheckFocusRequest flag was set on the regions and tiles loop.", "ReinitializeLoops()");
                    }

                    if (this.timeSeriesLoopInfo.IsAvailable)
                    {
                        this.timeSeriesLoopInfo.CheckFocusRequest = true;
                        Log.DebugFormat("{0}: CheckFocusRequest flag was set on the time series loop.", "ReinitializeLoops()");
                    }

                    if (this.highSpeedRecorderLoopInfo.IsAvailable)
                    {
                        this.highSpeedRecorderLoopInfo.CheckFocusRequest = true;
                        Log.DebugFormat("{0}: CheckFocusRequest flag was set on the high speed recorder loop.", "ReinitializeLoops()");
                    }
                }
                else
                {
                    // No loops available for time series or regions loop -> take the root loop in which we have to request focussing
                    this.rootLoopInfo.CheckFocusRequest = true;

                    Log.DebugFormat("{0}: CheckFocusRequest flag was set on the root loop.", "ReinitializeLoops()");
                }
            }
        }

        private void ResetFocusRequestFlags()
        {
            this.rootLoopInfo.CheckFocusRequest = false;
            this.timeSeriesLoopInfo.CheckFocusRequest = false;
            this.regionsLoopInfo.CheckFocusRequest = false;
            this.tilesLoopInfo.CheckFocusRequest = false;
            this.zstackLoopInfo.CheckFocusRequest = false;
            this.highSpeedRecorderLoopInfo.CheckFocusRequest = false;
        }

        private void ReinitializeFocusDeviceInfos()
        {
            // The autofocus info is rebuilt only when a reference channel exists; otherwise the
            // field keeps its earlier value.
            if (this.referenceChannel != null)
            {
                this.autofocusDeviceInfo = new AutofocusDeviceInfo(this.Context, this.referenceChannel, this.strategyMode);
            }

            // Optional, can be used within most focus strategies
            this.definiteFocusDeviceInfo = new DefiniteFocusDeviceInfo(this.Context);

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("ReinitializeFocusDeviceInfos(): {0}", this.autofocusDeviceInfo);
                Log.DebugFormat("ReinitializeFocusDeviceInfos(): {0}", this.definiteFocusDeviceInfo);
            }
        }

        /// <summary>
        /// Searches the reference channel in three steps: the channel whose setup id matches the
        /// strategy's reference channel id, even if inactive; else the first activated channel of
        /// an activated track; else the first channel of the first track. It is null when no tracks
        /// exist or the first track has no channels.
        /// </summary>
        private void ReinitializeReferenceChannel()
        {
            Log.Debug("ReinitializeReferenceChannel()");

            // Look for the channel which should be used for the software autofocus = reference channel
            foreach (TrackData trackData in this.activeAcquisitionBlock.MultiTrackData().Tracks)
            {
                foreach (ChannelData channel in trackData.Channels)
                {
                    if (channel.ChannelSetupId == this.strategy.ReferenceChannelId)
                    {
                        this.referenceChannel = channel;

                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("ReinitializeReferenceChannel(): The reference channel was found from the marked one: Name = {0}, IsActivated = {1}", this.referenceChannel.Name, this.referenceChannel.IsActivated);
                        }

                        return;
                    }
                }
            }

            // Look for the first activated channel
            foreach (TrackData trackData in this.activeAcquisitionBlock.MultiTrackData().Tracks)
            {
                if (trackData.IsActivated)
                {
                    foreach (ChannelData channel in trackData.Channels)
                    {
                        if (channel.IsActivated)
                        {
                            this.referenceChannel = channel;

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("ReinitializeReferenceChannel(): The reference channel was found from the first active one: Name = {0}", this.referenceChannel.Name);
                            }

                            return;
                        }
                    }
                }
            }

            // Look for the very first channel...
            if (this.activeAcquisitionBlock.MultiTrackData().Tracks.Count > 0 && this.activeAcquisitionBlock.MultiTrackData().Tracks[0].Channels.Count > 0)
            {
                this.referenceChannel = this.activeAcquisitionBlock.MultiTrackData().Tracks[0].Channels[0];

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("ReinitializeReferenceChannel(): The reference channel is set to the very first one: Name = {0}, IsActivated = {1}", this.referenceChannel.Name, this.referenceChannel.IsActivated);
                }

                return;
            }

            this.referenceChannel = null;
        }

        private void ReinitializeProtocol()
        {
            // Protocol mode is a property of the block and is decided anew on every run.
            this.isProtocolMode = this.activeAcquisitionBlock.IsProtocolMode();
            Log.DebugFormat("ReinitializeProtocol(): isProtocolMode = {0}", this.isProtocolMode);

            // The conditions and the root flag are rebuilt by the SetRequestStateFor* methods of
            // this run, so leftovers from a previous run are removed first.
            this.timeSeriesSWAFCondition.Operands.Clear();
            this.timeSeriesDFCondition.Operands.Clear();

            this.rootLoopConditionIsFullfilled = false;
            // The relative slice starts at 0, so track offsets start out around the reference
            // itself.
            this.relativeReferencePosition = 0.0;

            // Set the reference position mode, if required (this is used to exclude the "IsReferenceMode" parameter settings from time-lapse iterations to start them at zero)
            if (this.isProtocolMode && this.focus != null)
            {
                // With a z-stack the focus reference becomes the z-stack's initial reference
                // position. Without one, referencePosition is taken from the current focus before
                // reference mode is switched on.
                if (this.zstackLoopInfo.IsAvailable)
                {
                    // We have to take the reference position which is needed for calculation of the z positions column as "ReferencePosition"
                    this.focus.IsReferenceMode = true;
                    var references = this.GetInitialReferencePositionForZStackExperiment();
                    this.focus.ReferencePosition = references;

                    // Reset the current focus if the 'MTBPiezoFocus' is available (to start a offset (SWAF) to start always at 0)
                    if (HardwareManager.Instance.ContainsHardwareComponent("MTBPiezoFocus") && this.activeAcquisitionBlock.IsReallyExecuted)
                    {
                        // Only for a really executed block and when the 'MTBPiezoFocus' component
                        // exists is the focus set to relative position 0.
                        this.focus.SetPosition(0);
                    }
                }
                else
                {
                    this.referencePosition = this.focus.GetPosition();
                    this.focus.IsReferenceMode = true;
                }
            }
        }

        private void PerformSoftwareAutofocusForZStackLoopBeforeIteration(ActionManager.Mode executionMode, bool isFocussingOnAllTracks)
        {
            // Focuses every activated track that has an activated channel, using its
            // shortest-exposure channel. The first processed track sets centerReferencePosition,
            // or keeps the old one if its run failed, and other tracks are stored as offsets from
            // it; a failed run stores offset 0. Example: first track 1000.4 and second 1001.0 give
            // center 1000.4 and offsets 0 and 0.6.
            if (isFocussingOnAllTracks)
            {
                // Perform software autofocus on all tracks
                double referencePosition = 0.0;
                var isReferencePositionSet = false;
                var trackIndex = 0;
                foreach (TrackData track in this.activeAcquisitionBlock.MultiTrackData().Tracks)
                {
                    if (track.IsActivated && MultiTrackLoopEntity.IsAnyChannelActivated(track))
                    {
                        ChannelData channelForTrack = GetOptimalSoftwareAutofocusChannel(track, trackIndex);
                        if (channelForTrack != null)
                        {
                            HighLevelProtocolList protocol = null;
                            AutofocusResult autofocusResult = this.PerformAutofocus(out protocol, executionMode, channelForTrack, true, true, null, null);

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("PerformSoftwareAutofocusForZStackLoopBeforeIteration(): Performed software autofocus with result: {0}. Track index {1}", autofocusResult, trackIndex);
                            }

                            if (!isReferencePositionSet)
                            {
                                if (autofocusResult.IsSuccessful)
                                {
                                    // Use the determined position as reference position
                                    referencePosition = autofocusResult.Position;
                                    this.centerReferencePosition = referencePosition;

                                    Log.DebugFormat("PerformSoftwareAutofocusForZStackLoopBeforeIteration(): New center reference position {0}", this.centerReferencePosition);
                                }
                                else
                                {
                                    // Use the old reference position
                                    referencePosition = this.centerReferencePosition;

                                    Log.DebugFormat("PerformSoftwareAutofocusForZStackLoopBeforeIteration(): Using old center reference position {0}", this.centerReferencePosition);
                                }

                                isReferencePositionSet = true;
                            }

                            double trackOffset = autofocusResult.IsSuccessful
                                                     ? autofocusResult.Position - referencePosition
                                                     : 0.0;
                            this.trackOffsets[track] = trackOffset;

                            Log.DebugFormat("PerformSoftwareAutofocusForZStackLoopBeforeIteration(): Track offset set to {0}", trackOffset);
                        }
                        else
                        {
                            UserLog.Warn("A software autofocus channel could not be found for the current track.");
                        }
                    }

                    // Counted for every track, active or not, so the logged index matches the
                    // track's place in the list.
                    ++trackIndex;
                }
            }
            else
            {
                // Use the reference channel
                HighLevelProtocolList protocol = null;
                // Single-channel mode runs with before and after settings, which restore stage and
                // focus, and the result is not stored.
                this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, true, true, null, null);
            }
        }

        /// <summary>
        /// Routes the move through ActionManager with the current protocol flag and the caller's
        /// execution mode; the returned value is not used.
        /// </summary>
        private void MoveToZPosition(ActionManager.Mode executionMode, double position)
        {
            Log.DebugFormat("MoveToZPosition(): Moving to z-position {0}", position);

            var focusParams = new ParameterCollectionGroup();
            focusParams.Add(ComponentIds.Focus, new Parameter("Position", position));

            ActionManager.Instance.PerformExperimentAction(focusParams, this.isProtocolMode, executionMode);
        }

        /// <summary>
        /// A separate run before the tracks is needed only when focusing before acquisition is
        /// enabled and either the reference channel is not in the first track or that track is
        /// inactive. Otherwise the reference track is the first one processed and focuses within
        /// the track loop.
        /// </summary>
        private bool IsSoftwareAutofocusBeforeTracksRequired()
        {
            if (this.strategy.IsFocussingBeforeAcquisition)
            {
                var tracks = this.activeAcquisitionBlock.MultiTrackData().Tracks;
                if (!ReferenceEquals(this.referenceChannel.Track, tracks[0]) || !tracks[0].IsActivated)
                {
                    return true;
                }
            }

            return false;
        }

        private AutofocusResult PerformAutofocus(out HighLevelProtocolList protocol, ActionManager.Mode executionMode, ChannelData autofocusChannel, bool useBeforeAfterSettings, bool includeRegionValues, TileRegionInfo tileRegionInfo, FocusActionEventMetadata.FocusActionType? focusActionType)
        {
            // In protocol mode nothing runs now. A serial protocol is built that saves the
            // hardware state and applies the before settings if requested, applies tile setup
            // settings, runs the autofocus with the channel's camera parameters retargeted to the
            // software autofocus component and tagged with the camera name, then applies the after
            // settings and restores the state. The method then reports success with position 0.0.
            if (this.isProtocolMode)
            {
                protocol = new HighLevelProtocolSerial(this.Context);

                if (useBeforeAfterSettings)
                {
                    protocol.Entries.Add(new HighLevelProtocolRetrieveHardwareState(this.Context, true));

                    // Before
                    protocol.Add(ActionManager.Instance.PerformExperimentAction(autofocusChannel.Track.BeforeSetting, this.isProtocolMode, executionMode).Second);
                }

                // Apply possible setting from tile setup widgets
                protocol.Add(ActionManager.Instance.PerformExperimentAction(null, this.isProtocolMode).Second);

                // Prepare the parameter collection for the NativeImagingCameraName parameter because the autofocus acquisition could be done with a group of cameras and not the camera of the reference channel...
                var dedicatedFocusParameterCollection = autofocusChannel.ValidatedCameraParameters.Clone();
                // The Id and the camera name are set on the result of Clone() before it is handed
                // to the run entry, so the channel's own parameter collection is not addressed.
                dedicatedFocusParameterCollection.Id = ComponentIds.SoftwareAutofocus;
                dedicatedFocusParameterCollection.Add(new Parameter("AutofocusCameraName", autofocusChannel.ImagingDeviceName));

                // Run autofocus
                protocol.Entries.Add(new HighLevelProtocolRunAutofocus(this.Context, this.autofocusDeviceInfo.Autofocus, dedicatedFocusParameterCollection));

                // After
                // (before go to Home position in Afterscan because of hardware autofocus)
                if (useBeforeAfterSettings)
                {
                    protocol.Add(ActionManager.Instance.PerformExperimentAction(autofocusChannel.Track.AfterSetting, this.isProtocolMode, executionMode).Second);
                    protocol.Entries.Add(new HighLevelProtocolRestoreHardwareState(this.Context));
                }

                return new AutofocusResult(true, 0.0);
            }

            // -----------
            // Plausibilize all devices and other stuff
            // -----------
            ParameterCollectionGroup hardwareState = null;
            if (useBeforeAfterSettings)
            {
                // Stage X, Y and the focus are saved before the before settings so they can be
                // restored after the run; the found position is reported rather than left applied.
                hardwareState = HardwareManager.Instance.GetFullParameterCollectionGroup(component => component.ComponentId == CoreComponentDefinitions.StageAxisXId.Id || component.ComponentId == CoreComponentDefinitions.StageAxisYId.Id || component.ComponentId == CoreComponentDefinitions.FocusId.Id);

                // -- Before  --
                ActionManager.Instance.PerformExperimentAction(autofocusChannel.Track.BeforeSetting, this.isProtocolMode, ActionManager.Mode.Now);
            }

            // Prepare autofocus
            this.autofocusDeviceInfo.Autofocus.SetCamera(autofocusChannel.ImagingDeviceName, autofocusChannel.ValidatedCameraParameters);

            // -----------
            // Start detection of hardware events for GeneralSession
            // -----------
            DateTime startUtcTime = DateTime.UtcNow;
            // Start time, start position and a stopwatch bracket the run for the focus event
            // written below.
            double positionBefore = this.focus.GetPosition();
            var stopwatch = Stopwatch.StartNew();

            // -----------
            // Call the autofocus
            // -----------
            var response = this.autofocusDeviceInfo.Autofocus.Start();

            if (Log.IsDebugEnabled)
            {
                double currentPosition = this.focus.GetPosition();
                Log.DebugFormat("PerformAutofocus(): Response: FocusFound = {0}, FocusPosition = {1}, FocusScore = {2}, ErrorMessage = '{3}', currentPosition = {4}, startPosition = {5}.", response.FocusFound, response.FocusPosition, response.FocusQuality, !String.IsNullOrEmpty(response.FocusResultMessage) ? response.FocusResultMessage.Trim() : String.Empty, currentPosition, positionBefore);
            }

            // Stopped after the debug read-out, so with debug logging the measured duration also
            // includes that extra position read.
            stopwatch.Stop();

            // -----------
            // Evaluation and time measurement; would also be used for GeneralSession
            // -----------
            FocusActionEventMetadata.FocusActionResult eventResult = FocusActionEventMetadata.FocusActionResult.Failure;
            double? newPosition = null;
            // Only a found focus gives the event a result position; a failed run is recorded as
            // Failed without one.
            if (response.FocusFound)
            {
                eventResult = FocusActionEventMetadata.FocusActionResult.Success;
                newPosition = response.FocusPosition;
            }

            // Write/Transfer the hardware events
            FocusActionEventMetadata.FocusActionType actionType = this.autofocusDeviceInfo.FocusActionType;
            // The action type defaults to the one derived from the strategy and can be overridden,
            // as DetermineZPositionByAutofocus does for support points.
            if (focusActionType.HasValue)
            {
                actionType = focusActionType.Value;
            }

            this.WriteFocusActionEvent(actionType, eventResult, positionBefore, newPosition, null, stopwatch.Elapsed.TotalSeconds, startUtcTime, response.FocusResultMessage, includeRegionValues, tileRegionInfo, null, null);

            // -------------
            // Plausibilize all devices - When failed here, there is not much we can do
            // -------------
            if (useBeforeAfterSettings)
            {
                // The after settings run in the caller's mode, while the restore of stage and
                // focus always runs immediately.
                ActionManager.Instance.PerformExperimentAction(autofocusChannel.Track.AfterSetting, this.isProtocolMode, executionMode);
                if (hardwareState != null)
                {
                    ActionManager.Instance.PerformExperimentAction(hardwareState, this.isProtocolMode, ActionManager.Mode.Now); // Operate in synchronized mode -> Wait until position is reached
                }
            }

            // A failure message is always logged; the user sees it unless the strategy's error
            // hints contain Hide.
            if (!response.FocusFound && !string.IsNullOrEmpty(response.FocusResultMessage))
            {
                var warnString = string.Format("The autofocus run failed: {0}", response.FocusResultMessage);
                Log.WarnFormat("PerformAutofocus(): {0}", warnString);
                if (!this.strategy.ErrorNotificationHints.HasFlag(FocusErrorNotificationHints.PreventAllNotifications))
                {
                    UserLog.Warn(warnString);
                }
            }

            protocol = null;
            // Callers must check IsSuccessful; the position is taken from the response as it is.
            return new AutofocusResult(response.FocusFound, response.FocusPosition);
        }

        private bool CheckDeviceAvailabilityForFocusStrategy()
        {
            Log.Debug("CheckDeviceAvailabilityForFocusStrategy()");

            var result = true;
            // Checks every device the strategy needs and reports each missing one before returning
            // false. Strategies not listed, such as Off and InitialDefiniteFocus, need no device
            // check here.
            switch (this.strategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocusSupportPoints:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMap:
                case FocusStrategyMode.SoftwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    if (!this.autofocusDeviceInfo.IsAvailable || !this.autofocusDeviceInfo.HasSoftwareAutofocus)
                    {
                        UserLog.WarnFormat("The software autofocus device is not available. It is needed for the focus strategy '{0}'.", this.strategyMode);
                        result = false;
                    }

                    break;
                case FocusStrategyMode.DefiniteFocusStabilizing:
                case FocusStrategyMode.DefiniteFocusStabilizingFocusSurfaceDetermination:
                case FocusStrategyMode.DefiniteFocusStabilizingSupportPointsMap:
                    if (!this.definiteFocusDeviceInfo.IsAvailable)
                    {
                        UserLog.WarnFormat("The definite focus device is not available. It is needed for the focus strategy '{0}'.", this.strategyMode);
                        result = false;
                    }

                    break;
                case FocusStrategyMode.OffsetAdaption:
                case FocusStrategyMode.SoftwareAutofocusWithDefiniteFocusStabilizing:
                    if (!this.autofocusDeviceInfo.IsAvailable || !this.autofocusDeviceInfo.HasSoftwareAutofocus)
                    {
                        UserLog.WarnFormat("The software autofocus device is not available. It is needed for the focus strategy '{0}'.", this.strategyMode);
                        result = false;
                    }

                    if (!this.definiteFocusDeviceInfo.IsAvailable)
                    {
                        UserLog.WarnFormat("The definite focus device is not available. It is needed for the focus strategy '{0}'.", this.strategyMode);
                        result = false;
                    }

                    break;
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocus:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDetermination:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusFocusSurfaceDeterminationWithUpdateDuringAcquisition:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMap:
                case FocusStrategyMode.SoftwareAutofocusHardwareAutofocusSupportPointsMapWithUpdateDuringAcquisition:
                    if (!this.autofocusDeviceInfo.IsAvailable || !this.autofocusDeviceInfo.HasHardwareAutofocus)
                    {
                        UserLog.WarnFormat("The hardware autofocus device is not available. It is needed for the focus strategy '{0}'.", this.strategyMode);
                        result = false;
                    }

                    break;
            }

            return result;
        }

        private bool InitializeDefiniteFocus(ActionManager.Mode executionMode)
        {
            // Without a stabilizer nothing is configured and periodic stabilization stays
            // disabled, which is not an error.
            if (!this.definiteFocusDeviceInfo.IsAvailable)
            {
                // There is no DefiniteFocus -> Do nothing
                return true;
            }

            Log.Debug("InitializeDefiniteFocus()");

            // Unregister the events from the former initialization in montage mode
            this.UnregisterFocusStabilizerEvents();
            // Any half-recorded periodic run from a previous initialization is dropped. The
            // handlers were detached just above because adding the same delegate twice would run
            // each callback twice.
            this.stabilizeRecordingValues = null;

            // Should the initializing action always be done before the acquisition?
            if (this.isDefiniteFocusRequired)
            {
                if (this.definiteFocusDeviceInfo.IsPeriodicStabilization)
                {
                    // Periodic stabilization is only enabled with a time series loop. Pausing is
                    // required when the setup pauses during acquisition or when a z-stack or
                    // regions loop exists.
                    if (this.timeSeriesLoopInfo.IsAvailable)
                    {
                        // Should the periodic stabilizing run in the acquisition?
                        this.isPeriodicStabilizationEnabled = true;
                        this.isStabilizingPausingRequired = this.definiteFocusDeviceInfo.IsPausedDuringAcquisition || this.zstackLoopInfo.IsAvailable || this.regionsLoopInfo.IsAvailable;
                    }
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: isPeriodicStabilizationEnabled = {1}", "InitializeDefiniteFocus()", this.isPeriodicStabilizationEnabled);
                Log.DebugFormat("{0}: isStabilizingPausingRequired = {1}", "InitializeDefiniteFocus()", this.isStabilizingPausingRequired);
            }

            // Don't do anything in live mode, e.g. process view
            if (this.activeAcquisitionBlock.IsReallyExecuted)
            {
                if (this.isDefiniteFocusRequired)
                {
                    // Initialize the defined stabilizing with the current focus position
                    bool initializeDefiniteFocusNow = !this.definiteFocusDeviceInfo.FocusStabilizer.HasStabilizationData;
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("{0}: FocusStabilizer.HasStabilizationData = {1}", "InitializeDefiniteFocus()", this.definiteFocusDeviceInfo.FocusStabilizer.HasStabilizationData);
                        Log.DebugFormat("{0}: initializeDefiniteFocusNow = {1}", "InitializeDefiniteFocus()", initializeDefiniteFocusNow);
                    }

                    // Existing stabilization data, kept between blocks unless
                    // InitializeInBlocksLoopBeforeIteration reset it, means no new initialization.
                    // Only a fresh initialization moves to the z-stack center first.
                    if (this.zstackLoopInfo.IsAvailable)
                    {
                        // Move to the center position of the z-stack to determine where the definite focus should be initialized
                        if (initializeDefiniteFocusNow)
                        {
                            Log.DebugFormat("{0}: Moving to the z-stack center reference position {1}.", "InitializeDefiniteFocus()", this.centerReferencePosition);
                            this.MoveToZPosition(executionMode, this.centerReferencePosition);
                        }
                    }

                    // On montage the stabilizing task has already be running for some milliseconds so better stop the periodic stabilization
                    if (!this.definiteFocusDeviceInfo.FocusStabilizer.StopPeriodicStabilization())
                    {
                        UserLog.Error("The periodic stabilization could not be stopped.");
                        return false;
                    }

                    // From here on the class treats stabilization as paused; it is unpaused below
                    // only if periodic stabilization is started now.
                    this.IsPeriodicStabilizationPaused = true;

                    // Initialize only needed if stabilizing has to be done
                    if (initializeDefiniteFocusNow)
                    {
                        // The initialization event is written without region values because it
                        // happens before the acquisition.
                        if (!this.InitializeDefiniteFocusOnCurrentPosition("InitializeDefiniteFocus()", false))
                        {
                            return false;
                        }
                    }

                    // Is this stabilizing period time fixed and should be executed timely?
                    if (this.isPeriodicStabilizationEnabled)
                    {
                        // Register focus stabilizer
                        Log.DebugFormat("{0}: Setting the stabilizing period to {1}.", "InitializeDefiniteFocus()", this.definiteFocusDeviceInfo.Period);

                        // Set the stabilizer's period from the setup
                        this.definiteFocusDeviceInfo.SetPeriod();

                        // Registered only when periodic stabilization is enabled, so the callbacks
                        // are not attached otherwise.
                        this.RegisterFocusStabilizerEvents();

                        // Stabilizing has not been done yet (needed for restarting experiment)
                        if (initializeDefiniteFocusNow)
                        {
                            // Start the periodic stabilizing finally
                            Log.DebugFormat("{0}: Starting the periodic stabilization now with period = {1}.", "InitializeDefiniteFocus()", this.definiteFocusDeviceInfo.Period);
                            // With existing stabilization data periodic stabilization is not
                            // started here and stays paused until
                            // EnsurePeriodicStabilizationRestarted. A failed start detaches the
                            // handlers and aborts the run.
                            if (this.definiteFocusDeviceInfo.FocusStabilizer.StartPeriodicStabilization(this.definiteFocusDeviceInfo.Period))
                            {
                                this.IsPeriodicStabilizationPaused = false;
                            }
                            else
                            {
                                UserLog.Error("The periodic stabilization could not be started.");
                                this.UnregisterFocusStabilizerEvents();
                                return false;
                            }
                        }
                    }

                    Log.DebugFormat("{0}: IsPeriodicStabilizationPaused = {1}", "InitializeDefiniteFocus()", this.IsPeriodicStabilizationPaused);
                }
                else if (!this.isContinuousMode)
                {
                    // Manually stop the periodic stabilization of the focus stabilizer at the beginning of the experiment
                    Log.DebugFormat("{0}: The definite focus is not required. Stopping the periodic stabilization.", "InitializeDefiniteFocus()");
                    // Without a definite focus strategy a periodically running stabilizer is
                    // stopped, except in high speed recorder mode where it is left as it is.
                    if (!this.definiteFocusDeviceInfo.FocusStabilizer.StopPeriodicStabilization())
                    {
                        UserLog.Error("The periodic stabilization could not be stopped.");
                        return false;
                    }
                }
            }

            return true;
        }

        private void AdaptAutofocusDevice()
        {
            // Nothing happens for live-mode blocks or when no autofocus device is available.
            if (this.autofocusDeviceInfo == null || !this.autofocusDeviceInfo.IsAvailable || !this.activeAcquisitionBlock.IsReallyExecuted)
            {
                return;
            }

            if (this.autofocusDeviceInfo.HasHardwareAutofocus && !this.isContinuousMode)
            {
                // Manually stop the periodic stabilization of the hardware autofocus at the beginning of the experiment (don't do it in montage mode)
                Log.Debug("AdaptAutofocusDevice(): Stopping the periodic stabilization of the hardware autofocus.");
                var hardwareAutofocus = HardwareManager.Instance.HardwareComponentById("MTBAutoFocus") as MtbAutoFocus;
                if (hardwareAutofocus != null)
                {
                    hardwareAutofocus.StopPeriodically();
                }
                else
                {
                    Log.Warn("AdaptAutofocusDevice(): The hardware autofocus (MtbAutoFocus) is not available.");
                }
            }
        }

        /// <summary>
        /// Determines the z position by autofocus and returns a value indicating whether the z position determination was successful.
        /// </summary>
        /// <param name="protocol">The high level protocol.</param>
        /// <param name="executionMode">The execution mode.</param>
        /// <param name="positionedRegion">The positioned region.</param>
        /// <param name="autofocusStrategyMode">The autofocus strategy mode.</param>
        /// <returns><c>true</c> if the determination of the positioned region's z position was successful; otherwise, <c>false</c>.</returns>
        private bool DetermineZPositionByAutofocus(HighLevelProtocolList protocol, ActionManager.Mode executionMode, IPositionedRegion positionedRegion, [NotNull] AutofocusStrategyMode autofocusStrategyMode)
        {
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("{0}: Positioned region: Type '{1}', {2}", "DetermineZPositionByAutofocus()", positionedRegion.GetType().Name, positionedRegion);
            }

            Point position = positionedRegion.CenterPosition;

            double? searchCenterZ = null;
            // The region's stored z is sent only for a relative search range, where it is the
            // search center. With an absolute range only X and Y move and the focus stays where it
            // is.
            if (this.autofocusDeviceInfo.IsRelativeSearchRange)
            {
                searchCenterZ = positionedRegion.Z;
            }

            // Move to the positioned region, the z-position is only used as search center for a relative search range
            MoveToPosition(executionMode, position.X, position.Y, searchCenterZ);

            // The surface determination is always done on the reference. For a multitrack approach this means that the autofocus is taking the reference track's configuration setup and some activation patterns for the reference track while excluding the other tracks. All other parameters are taken from the master track.
            var positionedRegionInfoInfo = Zenlelio.Micro.Acquisition.TilesHelper.GetTileRegionInfo(positionedRegion);

            // Passed as useBeforeAfterSettings: in pure software mode the before and after
            // settings are applied and stage and focus are restored after the run, while hardware
            // modes skip this. The action type is derived from the same mode so the event is
            // labeled accordingly.
            bool determineZPositionAbsolute = autofocusStrategyMode == AutofocusStrategyMode.SoftwareAutofocus;
            var type = Zenlelio.Micro.Acquisition.FocusHelper.GetFocusActionType(autofocusStrategyMode);
            // Region values are requested and this region's info is passed, so the event names the
            // region being measured rather than the current tile.
            var autofocusResult = this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, determineZPositionAbsolute, true, positionedRegionInfoInfo, type);
            if (autofocusResult.IsSuccessful)
            {
                // Handle the result
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}: Setting the new z-position {1} for the positioned region.", "DetermineZPositionByAutofocus()", autofocusResult.Position);
                }

                // Set the determined z-position value for the positioned region
                positionedRegion.Z = autofocusResult.Position;
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("{0}: The software autofocus run was not successful. Leaving the existing z-position {1} for the positioned region.", "DetermineZPositionByAutofocus()", positionedRegion.Z);
                }
            }

            return autofocusResult.IsSuccessful;
        }

        /// <summary>
        /// Initializes the definite focus on the current focus position and inserts a <see cref="FocusActionEventMetadata"/> into the <see cref="MetadataHelper"/>.
        /// </summary>
        /// <param name="originalMethodName">The original calling method for the log output.</param>
        /// <param name="isExecutedDuringAcquisition">Determine whether the initialization is executed during an acquisition.</param>
        /// <returns><c>true</c> if the operation was successful; otherwise, <c>false</c>.</returns>
        private bool InitializeDefiniteFocusOnCurrentPosition(string originalMethodName, bool isExecutedDuringAcquisition)
        {
            Log.DebugFormat("InitializeDefiniteFocusOnCurrentPosition(): Executed during acquisition: {0}", isExecutedDuringAcquisition);

            // Start time, start and result positions and the duration go into an Initialize event,
            // written for success and failure alike; region values are included only during
            // acquisition.
            DateTime startUtcTime = DateTime.UtcNow;
            double startPosition = this.focus.GetPosition();
            var stopwatch = Stopwatch.StartNew();
            bool result = this.definiteFocusDeviceInfo.FocusStabilizer.InitializeOnCurrentFocusPosition();
            stopwatch.Stop();

            FocusActionEventMetadata.FocusActionResult eventResult = result
                                                                         ? FocusActionEventMetadata.FocusActionResult.Success
                                                                         : FocusActionEventMetadata.FocusActionResult.Failure;

            double resultPosition = this.focus.GetPosition();

            // Write/Transfer the hardware events
            this.WriteFocusActionEvent(FocusActionEventMetadata.FocusActionType.DefiniteFocusInitialize, eventResult, startPosition, resultPosition, null, stopwatch.Elapsed.TotalSeconds, startUtcTime, null, isExecutedDuringAcquisition, null, null, null);

            if (!result)
            {
                string warnString = "Initializing the definite focus on the current position failed.";
                Log.WarnFormat("InitializeDefiniteFocusOnCurrentPosition() [Original: {0}]: {1}", originalMethodName, warnString);
                UserLog.Warn(warnString);
            }

            return result;
        }

        /// <summary>
        /// Runs the definite focus stabilizing now and inserts a <see cref="FocusActionEventMetadata"/> into the <see cref="MetadataHelper"/>.
        /// </summary>
        /// <param name="originalMethodName">The original calling method for the log output.</param>
        /// <param name="useCenterReferencePosition">Determine whether the center reference position is used (only relevant for the log output).</param>
        /// <returns><c>true</c> if the operation was successful; otherwise, <c>false</c>.</returns>
        private bool RunDefiniteFocusStabilizeNow(string originalMethodName, bool useCenterReferencePosition)
        {
            Log.Debug("RunDefiniteFocusStabilizeNow()");

            // Start detection of hardware events for GeneralSession
            DateTime startUtcTime = DateTime.UtcNow;
            // Stabilization is measured the same way; the event also records the stabilizer's
            // deviation in µm and always includes region values.
            double positionBefore = this.focus.GetPosition();
            var stopwatch = Stopwatch.StartNew();

            // Execute the stabilizing
            bool result = this.definiteFocusDeviceInfo.FocusStabilizer.StabilizeNow();
            stopwatch.Stop();

            FocusActionEventMetadata.FocusActionResult eventResult = result
                                                                         ? FocusActionEventMetadata.FocusActionResult.Success
                                                                         : FocusActionEventMetadata.FocusActionResult.Failure;

            double newPosition = this.focus.GetPosition();

            double deviation = this.definiteFocusDeviceInfo.FocusStabilizer.Component.GetDeviation("µm");

            // Write/Transfer the hardware events
            this.WriteFocusActionEvent(FocusActionEventMetadata.FocusActionType.DefiniteFocusStabilize, eventResult, positionBefore, newPosition, deviation, stopwatch.Elapsed.TotalSeconds, startUtcTime, null, true, null, null, null);

            if (!result)
            {
                string warnString;
                // useCenterReferencePosition only selects which reference the warning reports.
                // Nothing is changed on failure, so callers keep their old reference.
                if (useCenterReferencePosition)
                {
                    warnString = string.Format("The focus stabilizing failed. Leaving current center reference position {0:F3}", this.centerReferencePosition);
                }
                else
                {
                    warnString = string.Format("The focus stabilizing failed. Leaving current reference position {0:F3}", this.referencePosition);
                }

                Log.WarnFormat("RunDefiniteFocusStabilizeNow() [Original: {0}]: {1}", originalMethodName, warnString);
                UserLog.Warn(warnString);
            }

            return result;
        }

        private void UnregisterFocusStabilizerEvents()
        {
            if (this.definiteFocusDeviceInfo != null && this.definiteFocusDeviceInfo.FocusStabilizer != null)
            {
                // Removing a delegate that was never added has no effect, so this is also safe to
                // call before the first registration.
                this.definiteFocusDeviceInfo.FocusStabilizer.StabilizationStarted -= this.StabilizationStartedHandler;
                this.definiteFocusDeviceInfo.FocusStabilizer.StabilizationFinished -= this.StabilizationFinishedHandler;
            }
        }

        private void RegisterFocusStabilizerEvents()
        {
            if (this.definiteFocusDeviceInfo != null && this.definiteFocusDeviceInfo.FocusStabilizer != null)
            {
                this.definiteFocusDeviceInfo.FocusStabilizer.StabilizationStarted += this.StabilizationStartedHandler;
                this.definiteFocusDeviceInfo.FocusStabilizer.StabilizationFinished += this.StabilizationFinishedHandler;
            }
        }

        private void StabilizationStartedHandler(bool isPeriodicStabilization)
        {
            // Only periodic runs while stabilization is not paused are recorded; other runs are
            // ignored.
            if (isPeriodicStabilization && !this.IsPeriodicStabilizationPaused)
            {
                // Save the values from the current acquisition and calculate the real metadata values later
                Log.Debug("StabilizationStartedHandler(): Saving stabilize recording values for the periodic stabilization run.");
                this.stabilizeRecordingValues = new DefiniteFocusStabilizeRecordingValues();
                this.stabilizeRecordingValues.StartTime = DateTime.UtcNow;
                this.stabilizeRecordingValues.StartPosition = this.focus.GetPosition();
            }
        }

        private void StabilizationFinishedHandler(bool isPeriodicStabilization)
        {
            // Writes a PeriodicStabilization event with result None from the saved start to now.
            // Without a saved start record nothing is written, and the record is cleared after
            // use.
            if (isPeriodicStabilization && !this.IsPeriodicStabilizationPaused)
            {
                if (this.stabilizeRecordingValues != null)
                {
                    // Write a focus event meta data object for the stabilizing
                    Log.Debug("StabilizationFinishedHandler(): Evaluating stabilize recording values for the periodic stabilization run.");
                    DateTime endUtcTime = DateTime.UtcNow;
                    double endPosition = this.focus.GetPosition();
                    double deviation = this.definiteFocusDeviceInfo.FocusStabilizer.Component.GetDeviation("µm");
                    double duration = endUtcTime.Subtract(this.stabilizeRecordingValues.StartTime).TotalSeconds;

                    this.WriteFocusActionEvent(FocusActionEventMetadata.FocusActionType.DefiniteFocusStabilizePeriodically, FocusActionEventMetadata.FocusActionResult.Unknown, this.stabilizeRecordingValues.StartPosition, endPosition, deviation, duration, this.stabilizeRecordingValues.StartTime, null, true, null, null, null);

                    this.stabilizeRecordingValues = null;
                }
            }
        }

        private double GetInitialReferencePositionForZStackExperiment()
        {
            double referencePosition = 0;
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("GetInitialReferencePositionForZStackExperiment(): Determining initial (center) reference position for a z-stack experiment with FocusZStackMode = {0}", this.strategy.FocusZStackMode);
            }

            // Only strategy Off with 'starting from current position' uses the current focus, or 0
            // without a focus drive. Every other case uses the configured z-stack center, e.g.
            // Center 1200.0 makes both reference positions 1200.0.
            if (this.strategyMode == FocusStrategyMode.None && this.strategy.FocusZStackMode == FocusZStackMode.CurrentZ)
            {
                if (this.focus != null)
                {
                    referencePosition = this.focus.GetPosition();
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("GetInitialReferencePositionForZStackExperiment(): Determined initial reference position at current position: {0}", referencePosition);
                    }
                }
                else
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("GetInitialReferencePositionForZStackExperiment(): Determined initial reference position at 0.0 because no focus component is available");
                    }
                }
            }
            else
            {
                referencePosition = this.activeAcquisitionBlock.ZStackData().Center;
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("GetInitialReferencePositionForZStackExperiment(): Determined initial reference position at fixed z-position ZStackData.Center: {0}", referencePosition);
                }
            }

            return referencePosition;
        }

        private FocusSurfaceUpdateAction GetFocusSurfaceUpdateAction()
        {
            var action = FocusSurfaceUpdateAction.None;

            // No handling in time series loop in protocol mode because the surface initialization is only possible in the regions loop
            if (!this.isRegionsAboveTimeSeriesLoop && !this.activeAcquisitionBlock.IsProtocolMode())
            {
                // The strategy's update action is kept only when its device is usable: autofocus
                // actions need an available autofocus device, and the interpolated variant needs a
                // required definite focus; otherwise the result is None.
                FocusSurfaceUpdateAction determinedAction = this.strategyMode.GetFocusSurfaceUpdateAction();

                switch (determinedAction)
                {
                    case FocusSurfaceUpdateAction.Autofocus:
                        if (this.autofocusDeviceInfo.IsAvailable)
                        {
                            action = FocusSurfaceUpdateAction.Autofocus;
                        }

                        break;
                    case FocusSurfaceUpdateAction.AutofocusOffsetOnly:
                        if (this.autofocusDeviceInfo.IsAvailable)
                        {
                            action = FocusSurfaceUpdateAction.AutofocusOffsetOnly;
                        }

                        break;
                    case FocusSurfaceUpdateAction.InterpolateAutofocusRegionPositions:
                        if (this.isDefiniteFocusRequired)
                        {
                            action = FocusSurfaceUpdateAction.InterpolateAutofocusRegionPositions;
                        }

                        break;
                }
            }

            return action;
        }

        private void SendServiceResponseForUpdatedPositionedRegions(UpdatedPositionedRegions updatedPositionedRegions, bool checkCount)
        {
            // With checkCount a response without region infos is not sent; the start hint passes
            // false so it is sent while empty. Responses are tagged with the block reference and
            // handed over asynchronously.
            if (!checkCount || updatedPositionedRegions.PositionedRegionInfos.Count > 0)
            {
                updatedPositionedRegions.BlockReference = this.activeAcquisitionBlock.BlockReference;
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat(
                        "SendServiceResponseForUpdatedPositionedRegions(): Count= {0}, UpdateHint = {1}, BlockReference = {2}, PositionedRegionCurrent = {3}, PositionedRegionCount = {4}",
                        updatedPositionedRegions.PositionedRegionInfos.Count,
                        updatedPositionedRegions.UpdateHint,
                        updatedPositionedRegions.BlockReference,
                        updatedPositionedRegions.ProgressCurrent,
                        updatedPositionedRegions.ProgressCount);
                }

                ServiceManager.Instance.TakeResponseAsync(new ResponseTask(this.Context.ExperimentRequest, "UpdatedPositionedRegions", updatedPositionedRegions));
            }
        }

        private HighLevelProtocolBase CreateConditionalSoftwareAutofocusProtocol(ActionManager.Mode executionMode, string description, bool useBeforeAfterSettings, bool resetDefiniteFocus, bool resetSubIntervalCounter)
        {
            // Builds the tile setup settings, then, unconditionally for a root-loop request or
            // else in a branch on the software autofocus time-series condition: pause of the
            // involved components, move to relative 0, reference mode off, the autofocus protocol,
            // reference mode on, resume, tile setup settings, and optionally a sub-interval
            // counter reset and a definite focus reinitialization. Without either condition only
            // the tile setup part is returned.
            HighLevelProtocolSerial overAllProtocol = new HighLevelProtocolSerial(this.Context);
            HighLevelProtocolSerial autofocusProtocol = new HighLevelProtocolSerial(this.Context);
            HighLevelProtocolParallel pauseProtocol = new HighLevelProtocolParallel(this.Context);
            HighLevelProtocolParallel resumeProtocol = new HighLevelProtocolParallel(this.Context);

            HashSet<string> involvedComponentIds = new HashSet<string>();

            // Apply possible setting from tile setup widgets (without trigger)
            overAllProtocol.Add(ActionManager.Instance.PerformExperimentAction(null, this.isProtocolMode).Second);

            // The focus is calibrated in absolute coordinates -> Disable the reference mode for the focus
            ActionManager.Instance.IsApplyParameterWithoutTrigger = true;

            // The trigger flag set above is a shared ActionManager setting; it stays on while the
            // focus actions here are created and is switched off again before the method returns.
            HighLevelProtocolSerial backupReferenceFocus = new HighLevelProtocolSerial(this.Context);
            backupReferenceFocus.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", 0.0)), this.isProtocolMode, ActionManager.Mode.Now).Second);

            HighLevelProtocolSerial backupReferenceModeFocus = new HighLevelProtocolSerial(this.Context);
            backupReferenceModeFocus.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("IsReferenceMode", false)), this.isProtocolMode, ActionManager.Mode.Now).Second);

            involvedComponentIds.Add("MTBFocus");
            involvedComponentIds.UnionWith(GetInvolvedComponentIdsForSoftwareAutofocus(this.referenceChannel, useBeforeAfterSettings));
            HighLevelProtocolList protocol = null;
            // With protocol mode on, this only builds a protocol; the out variable receives it for
            // insertion into the sequence below.
            this.PerformAutofocus(out protocol, executionMode, this.referenceChannel, useBeforeAfterSettings, true, null, null);

            // Restore "IsReferenceMode = true" for focus
            HighLevelProtocolSerial restoreReferenceModeFocus = new HighLevelProtocolSerial(this.Context);
            restoreReferenceModeFocus.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("IsReferenceMode", true)), this.isProtocolMode, executionMode).Second);

            // Only ids that resolve to existing components get pause and resume entries; the pause
            // runs first and the resume last, around the whole focus sequence.
            foreach (string componentId in involvedComponentIds)
            {
                IHardwareComponent component = HardwareManager.Instance.HardwareComponentById(componentId);
                if (component != null)
                {
                    pauseProtocol.Entries.Add(new HighLevelProtocolPauseRingbufferMode(this.Context, component));
                    resumeProtocol.Entries.Add(new HighLevelProtocolResumeRingbufferMode(this.Context, component));
                }
            }

            autofocusProtocol.Entries.Add(pauseProtocol);
            autofocusProtocol.Entries.Add(backupReferenceFocus);
            autofocusProtocol.Entries.Add(backupReferenceModeFocus);
            autofocusProtocol.Entries.Add(protocol);
            autofocusProtocol.Entries.Add(restoreReferenceModeFocus);
            autofocusProtocol.Entries.Add(resumeProtocol);

            // Apply possible setting from tile setup widgets
            autofocusProtocol.Add(ActionManager.Instance.PerformExperimentAction(null, true).Second);

            ActionManager.Instance.IsApplyParameterWithoutTrigger = false;

            if (resetSubIntervalCounter)
            {
                autofocusProtocol.Entries.Add(new HighLevelProtocolModifyVariable(this.Context, HighLevelProtocolModifyVariable.OperatorType.Set, "SubIntervalCounter", 0.0));
            }

            if (resetDefiniteFocus)
            {
                autofocusProtocol.Entries.Add(new HighLevelProtocolInitDefiniteFocus(this.Context, this.definiteFocusDeviceInfo.FocusStabilizer));
            }

            if (this.rootLoopConditionIsFullfilled)
            {
                overAllProtocol.Entries.Add(autofocusProtocol);
            }
            else if (this.timeSeriesSWAFCondition.Operands.Count > 0)
            {
                overAllProtocol.Entries.Add(new HighLevelProtocolBranch(this.Context, this.timeSeriesSWAFCondition, "Request software autofocus (by timeseries, " + description + ")", autofocusProtocol, null));
            }

            return overAllProtocol;
        }

        private HighLevelProtocolBase CreateConditionalDefiniteFocusProtocol(string description, bool resetAutofocusCounter)
        {
            // Builds a pause of the focus component, a move to relative 0, the definite focus run,
            // reference mode on, the resume, and optionally a sub-interval counter reset. The
            // sequence is added unconditionally for a root-loop request, else in a branch on the
            // definite focus time-series condition, else not at all.
            HighLevelProtocolSerial overAllProtocol = new HighLevelProtocolSerial(this.Context);
            HighLevelProtocolSerial definiteFocusProtocol = new HighLevelProtocolSerial(this.Context);
            HighLevelProtocolParallel pauseProtocol = new HighLevelProtocolParallel(this.Context);
            HighLevelProtocolParallel resumeProtocol = new HighLevelProtocolParallel(this.Context);

            ActionManager.Instance.IsApplyParameterWithoutTrigger = true;
            IHardwareComponent component = HardwareManager.Instance.HardwareComponentById("MTBFocus");
            if (component != null)
            {
                pauseProtocol.Entries.Add(new HighLevelProtocolPauseRingbufferMode(this.Context, component));
                resumeProtocol.Entries.Add(new HighLevelProtocolResumeRingbufferMode(this.Context, component));
            }

            definiteFocusProtocol.Entries.Add(pauseProtocol);
            definiteFocusProtocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", 0)), this.isProtocolMode, ActionManager.Mode.Now).Second);
            definiteFocusProtocol.Entries.Add(new HighLevelProtocolRunDefiniteFocus(this.Context, this.definiteFocusDeviceInfo.FocusStabilizer));
            definiteFocusProtocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("IsReferenceMode", true)), this.isProtocolMode, ActionManager.Mode.Now).Second);
            definiteFocusProtocol.Entries.Add(resumeProtocol);
            // Switched off before the counter reset and the branch are added, so the shared flag
            // does not stay set after this method.
            ActionManager.Instance.IsApplyParameterWithoutTrigger = false;

            if (resetAutofocusCounter)
            {
                definiteFocusProtocol.Entries.Add(new HighLevelProtocolModifyVariable(this.Context, HighLevelProtocolModifyVariable.OperatorType.Set, "SubIntervalCounter", 0.0));
            }

            if (this.rootLoopConditionIsFullfilled)
            {
                overAllProtocol.Entries.Add(definiteFocusProtocol);
            }
            else if (this.timeSeriesDFCondition.Operands.Count > 0)
            {
                overAllProtocol.Entries.Add(new HighLevelProtocolBranch(this.Context, this.timeSeriesDFCondition, "Request definite focus (by timeseries, " + description + ")", definiteFocusProtocol, null));
            }

            return overAllProtocol;
        }

        private HighLevelProtocolBase CreateSubIntervalCounterProtocol(string description)
        {
            // Returns an increment of SubIntervalCounter: on every iteration when start-with is
            // enabled, otherwise only once IndexT has reached MainInterval, e.g. from IndexT 4 on
            // with MainInterval 4. Without sub-intervals it returns null.
            if (this.strategy.TimeSeriesIntervalInfo.IsSubIntervalEnabled)
            {
                if (this.strategy.TimeSeriesIntervalInfo.IsStartWithEnabled)
                {
                    return new HighLevelProtocolModifyVariable(this.Context, HighLevelProtocolModifyVariable.OperatorType.Add, "SubIntervalCounter", 1.0);
                }

                return new HighLevelProtocolBranch(this.Context, new HighLevelProtocolOperator(HighLevelProtocolOperator.OperatorType.IsGreaterEqual, "IndexT", this.strategy.TimeSeriesIntervalInfo.MainInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)), "Increment SubIntervalCounter (by " + description + ")", new HighLevelProtocolModifyVariable(this.Context, HighLevelProtocolModifyVariable.OperatorType.Add, "SubIntervalCounter", 1.0), null);
            }

            return null;
        }

        private HighLevelProtocolBase CreateAbsoluteFocusPositionProtocol()
        {
            // Moves the focus to the fixed z position in absolute coordinates by switching
            // reference mode off around the move and on again, all while the focus's ring buffer
            // mode is paused.
            return new HighLevelProtocolSerial(this.Context)
                   {
                       Entries = {
                                  new HighLevelProtocolPauseRingbufferMode(this.Context, this.focus),
                                  new HighLevelProtocolApplyParameters(this.Context, this.focus, new ParameterCollection(ComponentId.FromString(this.focus.ComponentId), new Parameter("IsReferenceMode", false)), false, true),
                                  new HighLevelProtocolApplyParameters(this.Context, this.focus, new ParameterCollection(ComponentId.FromString(this.focus.ComponentId), new Parameter("Position", this.strategy.FixedZPosition)), false, true),
                                  new HighLevelProtocolApplyParameters(this.Context, this.focus, new ParameterCollection(ComponentId.FromString(this.focus.ComponentId), new Parameter("IsReferenceMode", true)), false, true),
                                  new HighLevelProtocolResumeRingbufferMode(this.Context, this.focus),
                              }
                   };
        }

        private HighLevelProtocolBase CreatePausePeriodicStabilizationProtocol()
        {
            // Added by EnsurePeriodicStabilizationPaused in protocol mode as a single stop entry
            // for the stabilizer.
            return new HighLevelProtocolSerial(this.Context)
                   {
                       Entries = { new HighLevelProtocolStopPeriodicStabilizationDefiniteFocus(this.Context, this.definiteFocusDeviceInfo.FocusStabilizer) }
                   };
        }

        private HighLevelProtocolBase CreateRestartPeriodicStabilizationProtocol(bool moveToReferencePosition)
        {
            // With moveToReferencePosition the focus first goes to relative position 0 and
            // reference mode is switched on after the start entry; the shared trigger flag is only
            // set and cleared on that path.
            HighLevelProtocolSerial protocol = new HighLevelProtocolSerial(this.Context);
            if (moveToReferencePosition)
            {
                ActionManager.Instance.IsApplyParameterWithoutTrigger = true;
                protocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("Position", 0)), this.isProtocolMode, ActionManager.Mode.Now).Second);
            }

            protocol.Entries.Add(new HighLevelProtocolStartPeriodicStabilizationDefiniteFocus(this.Context, this.definiteFocusDeviceInfo.FocusStabilizer));

            if (moveToReferencePosition)
            {
                protocol.Add(ActionManager.Instance.PerformExperimentAction(new ParameterCollection(ComponentIds.Focus, new Parameter("IsReferenceMode", true)), this.isProtocolMode, ActionManager.Mode.Now).Second);
                ActionManager.Instance.IsApplyParameterWithoutTrigger = false;
            }

            return protocol;
        }

        #endregion Private Methods
    }
}
