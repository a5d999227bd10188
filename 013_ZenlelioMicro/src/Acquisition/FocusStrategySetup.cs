/*
 * Holds the user-configured description of how a focus surface is built and used, together with
 * five nested option objects: three interval infos and two hardware autofocus option sets. Scalar
 * settings live in fields behind setters that raise a routed property change only when the value
 * really changes. The nested objects are created lazily by their getters, which also start
 * listening to them. A ModificationId change inside any of them therefore marks this setup as
 * modified through OnObservedObjectPropertyChanged. Clone, LoadFromXmlCore and SaveToXmlCore all
 * walk the same set of fields and have to be kept in step when a setting is added or renamed.
 */
namespace Zenlelio.Micro.Acquisition
{
  #region Using Directives

  using System.ComponentModel;
  using Zenlelio.Micro;
  using Zenlelio.Micro.LM;

  #endregion

  /// <summary>
  /// Uses a focus strategy to build a z-surface.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The setup is the abstract description of a focus strategy. It usually is configured by the user and
  /// describes how e.g. a z-surface is built and used during a z-navigation.
  /// </para>
  /// <para>
  /// If the user decides to build a z-surface during the acquisition process, and other appropriate
  /// properties are set, the acquisition processor will create a real instance of the appropriate class
  /// implementing the <see cref="ILogicalAcquisitionAction"/> interface, e.g. a <see cref="BuildFocusSurfaceAction"/>.
  /// Once started the logical action uses the setup to create a concrete <see cref="IFocusStrategy" />. The concrete
  /// strategy uses specific functionality that is available on the device side to determine the x,y,z positions of a
  /// surface.
  /// </para>
  /// </remarks>
  public sealed class FocusStrategySetup : SetupBase
  {
    /// <summary>
    /// Defines the type of focus strategy.
    /// </summary>
    private FocusStrategyMode strategyMode;

    /// <summary>
    /// Gets or sets the fixed z-position and the <see cref="FocusSurfaceSupportPointsMode.FixedZPosition"/> to determine z-values.
    /// </summary>
    private double fixedZPosition;

    /// <summary>
    /// Indicates whether the first z-position of a tiles region is used as fixed z position.
    /// </summary>
    private bool useZPositionFromTilesSetup;

    /// <summary>
    /// Reference channel ID.
    /// </summary>
    private long referenceChannelId;

    /// <summary>
    /// Indicates whether focussing is done on all tracks.
    /// </summary>
    private bool isFocussingOnAllTracks;

    /// <summary>
    /// Time series specific interval info.
    /// </summary>
    private FocusIntervalInfo timeSeriesIntervalInfo;

    /// <summary>
    /// Positioned regions specific interval info.
    /// </summary>
    private FocusIntervalInfo regionsIntervalInfo;

    /// <summary>
    /// Z-stack specific interval info.
    /// </summary>
    private FocusIntervalInfo tilesIntervalInfo;

    /// <summary>
    /// Specific setup for <see cref="FocusStrategyMode.HardwareAutofocus"/>.
    /// </summary>
    private HardwareAutofocusStrategyOptions hardwareAutofocusOptions;

    /// <summary>
    /// Defines what points are taken as surface support points.
    /// </summary>
    private FocusSurfaceSupportPointsMode supportPointsMode;

    /// <summary>
    /// Specific setup for <see cref="FocusSurfaceSupportPointsMode.HardwareAutofocus"/>.
    /// </summary>
    private HardwareAutofocusStrategyOptions hardwareAutofocusSupportPointsModeOptions;

    /// <summary>
    /// Defines what combination of positions shall be used as support points.
    /// </summary>
    private FocusZStackMode focusZStackMode;

    /// <summary>
    /// Defines how the waiting position is created.
    /// </summary>
    private FocusWaitPositionMode waitPositionMode;

    /// <summary>
    /// Relative or absolute x-value of waiting position.
    /// </summary>
    private double waitPositionX;

    /// <summary>
    /// Relative or absolute y-value of waiting position.
    /// </summary>
    private double waitPositionY;

    /// <summary>
    /// Relative or absolute z-value of waiting position.
    /// </summary>
    private double waitPositionZ;

    /// <summary>
    /// Indicates whether the positioned regions of a document will be updated to client after surface determination is finished.
    /// </summary>
    private bool isUpdatePositionedRegionsToClientEnabled;

    /// <summary>
    /// Indicates whether the surface will be rebuilt before acquisition start.
    /// 
    /// Note: The property is here, because almost all sub-dialogs are placed here.
    /// </summary>
    private bool isFocussingBeforeAcquisition = true;

    /// <summary>
    /// Defines how positions will be processed before the surface positions will be updated to the client.
    /// </summary>
    private PositionedRegionsUpdateMode positionedRegionsUpdateMode = PositionedRegionsUpdateMode.CumulatedPositions;

    /// <summary>
    /// Indicates that the surface creation will only determine the support points and break.
    /// </summary>
    private bool breakAfterSupportPointsDetermination;

    /// <summary>
    /// Defines the option flags for hints that should be displayed as a message box when the surface creation finishes with error or success.
    /// </summary>
    private FocusErrorNotificationHints errorNotificationHints;

    /// <summary>
    /// Gets or sets the type of focus acquisition.
    /// </summary>
    public FocusStrategyMode StrategyMode
    {
      get
      {
        return this.strategyMode;
      }

      set
      {
        // An equal value is ignored, so listeners see a routed change only on a real change; e.g.
        // assigning the same StrategyMode twice raises one notification, not two. The setters
        // below follow the same compare, assign, notify order, and the field is assigned before
        // notifying so handlers read the new value.
        if (this.strategyMode != value)
        {
          // The strategy mode is independent of HardwareAutofocusOptions, which keep their values
          // even when another mode is chosen.
          this.strategyMode = value;

          this.OnRoutedPropertyChanged("StrategyMode", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the reference channel ID.
    /// </summary>
    public long ReferenceChannelId
    {
      get
      {
        return this.referenceChannelId;
      }

      set
      {
        // ReferenceChannelId is a plain long; nothing here checks that the ID refers to an
        // existing channel, and 0 is the value a missing XML element loads as.
        if (this.referenceChannelId != value)
        {
          this.referenceChannelId = value;

          this.OnRoutedPropertyChanged("ReferenceChannelId", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether focussing is done on all tracks.
    /// </summary>
    public bool IsFocussingOnAllTracks
    {
      get
      {
        return this.isFocussingOnAllTracks;
      }

      set
      {
        if (this.isFocussingOnAllTracks != value)
        {
          this.isFocussingOnAllTracks = value;

          this.OnRoutedPropertyChanged("IsFocussingOnAllTracks", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the surface will be rebuilt before acquisition start.
    /// 
    /// Note: The property is here, because almost all sub-dialogs are placed here.
    /// </summary>
    public bool IsFocussingBeforeAcquisition
    {
      get
      {
        return this.isFocussingBeforeAcquisition;
      }

      set
      {
        // The field starts as true, so a new setup rebuilds the surface before acquisition unless
        // this is turned off; LoadFromXmlCore uses the same true default for a missing element.
        if (this.isFocussingBeforeAcquisition != value)
        {
          this.isFocussingBeforeAcquisition = value;

          this.OnRoutedPropertyChanged("IsFocussingBeforeAcquisition", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the fixed z-position and the <see cref="FocusSurfaceSupportPointsMode.FixedZPosition"/> to determine z-values.
    /// </summary>
    public double FixedZPosition
    {
      get
      {
        return this.fixedZPosition;
      }

      set
      {
        // Doubles are compared exactly, so even a tiny difference such as 10.0 against 10.0000001
        // counts as a change and raises a notification.
        if (this.fixedZPosition != value)
        {
          this.fixedZPosition = value;

          this.OnRoutedPropertyChanged("FixedZPosition", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the first z-position of a tiles region that's flagged
    /// with "Use channels from default acquisition" is used as fixed z position.
    /// </summary>
    public bool UseZPositionFromTilesSetup
    {
      get
      {
        return this.useZPositionFromTilesSetup;
      }

      set
      {
        if (this.useZPositionFromTilesSetup != value)
        {
          // Independent of FixedZPosition; both are stored, cloned and saved side by side, and
          // nothing in this class makes one override the other.
          this.useZPositionFromTilesSetup = value;

          this.OnRoutedPropertyChanged("UseZPositionFromTilesSetup", this);
        }
      }
    }

    /// <summary>
    /// Gets the timeseries specific interval.
    /// </summary>
    /// <value>The timeseries specific interval.</value>
    public FocusIntervalInfo TimeSeriesIntervalInfo
    {
      get
      {
        // Created on first read rather than in the constructor; a setup whose interval info was
        // never read keeps this field null, which Clone and SaveToXmlCore rely on to skip it.
        if (this.timeSeriesIntervalInfo == null)
        {
          // The time-series interval starts with its main interval enabled and everything else at
          // the FocusIntervalInfo defaults.
          this.timeSeriesIntervalInfo = new FocusIntervalInfo
                                        {
                                          IsMainIntervalEnabled = true
                                        };

          // Listening makes property changes on the nested object reach
          // OnObservedObjectPropertyChanged, which turns a ModificationId change into a modified
          // state of this setup.
          this.StartListening(this.timeSeriesIntervalInfo);
        }

        return this.timeSeriesIntervalInfo;
      }
    }

    /// <summary>
    /// Gets the positioned regions specific interval.
    /// </summary>
    /// <value>The positioned regions specific interval.</value>
    public FocusIntervalInfo RegionsIntervalInfo
    {
      get
      {
        if (this.regionsIntervalInfo == null)
        {
          // Unlike the time-series and tiles intervals, the regions interval keeps every
          // FocusIntervalInfo default.
          this.regionsIntervalInfo = new FocusIntervalInfo();

          this.StartListening(this.regionsIntervalInfo);
        }

        return this.regionsIntervalInfo;
      }
    }

    /// <summary>
    /// Gets the z-stack specific interval.
    /// </summary>
    /// <value>The z-stack specific interval.</value>
    public FocusIntervalInfo TilesIntervalInfo
    {
      get
      {
        if (this.tilesIntervalInfo == null)
        {
          // Tiles intervals start with both the start-with and the main interval enabled.
          this.tilesIntervalInfo = new FocusIntervalInfo
                                   {
                                     IsStartWithEnabled = true, 
                                     IsMainIntervalEnabled = true
                                   };

          this.StartListening(this.tilesIntervalInfo);
        }

        return this.tilesIntervalInfo;
      }
    }

    /// <summary>
    /// Gets the hardware specific settings.
    /// </summary>
    /// <value>The hardware specific settings.</value>
    public HardwareAutofocusStrategyOptions HardwareAutofocusOptions
    {
      get
      {
        if (this.hardwareAutofocusOptions == null)
        {
          // Same lazy create-and-listen pattern as the interval objects; the strategy-mode options
          // and the support-points options are two separate instances, so changing one never
          // affects the other.
          this.hardwareAutofocusOptions = new HardwareAutofocusStrategyOptions();

          this.StartListening(this.hardwareAutofocusOptions);
        }

        return this.hardwareAutofocusOptions;
      }
    }

    /// <summary>
    /// Gets or sets the support points mode.
    /// </summary>
    public FocusSurfaceSupportPointsMode SupportPointsMode
    {
      get
      {
        return this.supportPointsMode;
      }

      set
      {
        if (this.supportPointsMode != value)
        {
          // Selecting a support points mode neither creates nor resets
          // HardwareAutofocusSupportPointsModeOptions; those options keep their values across mode
          // switches.
          this.supportPointsMode = value;

          this.OnRoutedPropertyChanged("SupportPointsMode", this);
        }
      }
    }

    /// <summary>
    /// Gets the hardware specific settings for the support points.
    /// </summary>
    public HardwareAutofocusStrategyOptions HardwareAutofocusSupportPointsModeOptions
    {
      get
      {
        if (this.hardwareAutofocusSupportPointsModeOptions == null)
        {
          // Separate from HardwareAutofocusOptions; this is the instance documented for the
          // hardware autofocus support points mode.
          this.hardwareAutofocusSupportPointsModeOptions = new HardwareAutofocusStrategyOptions();

          this.StartListening(this.hardwareAutofocusSupportPointsModeOptions);
        }

        return this.hardwareAutofocusSupportPointsModeOptions;
      }
    }

    /// <summary>
    /// Gets or sets the z-stack mode.
    /// </summary>
    public FocusZStackMode FocusZStackMode
    {
      get
      {
        return this.focusZStackMode;
      }

      set
      {
        if (this.focusZStackMode != value)
        {
          this.focusZStackMode = value;

          this.OnRoutedPropertyChanged("FocusZStackMode", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the wait position mode.
    /// </summary>
    public FocusWaitPositionMode WaitPositionMode
    {
      get
      {
        return this.waitPositionMode;
      }

      set
      {
        if (this.waitPositionMode != value)
        {
          this.waitPositionMode = value;

          this.OnRoutedPropertyChanged("WaitPositionMode", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the wait position x.
    /// </summary>
    public double WaitPositionX
    {
      get
      {
        return this.waitPositionX;
      }

      set
      {
        // The x, y and z values are stored and notified without looking at WaitPositionMode, so
        // whether they are relative or absolute is left to whoever reads them together with that
        // mode.
        if (this.waitPositionX != value)
        {
          this.waitPositionX = value;

          this.OnRoutedPropertyChanged("WaitPositionX", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the wait position y.
    /// </summary>
    public double WaitPositionY
    {
      get
      {
        return this.waitPositionY;
      }

      set
      {
        if (this.waitPositionY != value)
        {
          this.waitPositionY = value;

          this.OnRoutedPropertyChanged("WaitPositionY", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the wait position z.
    /// </summary>
    public double WaitPositionZ
    {
      get
      {
        return this.waitPositionZ;
      }

      set
      {
        if (this.waitPositionZ != value)
        {
          this.waitPositionZ = value;

          this.OnRoutedPropertyChanged("WaitPositionZ", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the positioned regions of a document will be updated to client after surface determination is finished.
    /// </summary>
    public bool IsUpdatePositionedRegionsToClientEnabled
    {
      get
      {
        return this.isUpdatePositionedRegionsToClientEnabled;
      }

      set
      {
        if (this.isUpdatePositionedRegionsToClientEnabled != value)
        {
          // Only stored and notified here; how positions are processed before the update is chosen
          // separately through PositionedRegionsUpdateMode.
          this.isUpdatePositionedRegionsToClientEnabled = value;

          this.OnRoutedPropertyChanged("IsUpdatePositionedRegionsToClientEnabled", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating how positions will be processed before the surface positions will be updated to the client.
    /// </summary>
    public PositionedRegionsUpdateMode PositionedRegionsUpdateMode
    {
      get
      {
        return this.positionedRegionsUpdateMode;
      }

      set
      {
        // Defaults to CumulatedPositions both in the field initializer and in LoadFromXmlCore.
        if (this.positionedRegionsUpdateMode != value)
        {
          this.positionedRegionsUpdateMode = value;

          this.OnRoutedPropertyChanged("PositionedRegionsUpdateMode", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the surface creation should break after the support points of the surface has
    /// been determined, e.g. to test if the determined support points are useful.
    /// </summary>
    public bool BreakAfterSupportPointsDetermination
    {
      get
      {
        return this.breakAfterSupportPointsDetermination;
      }

      set
      {
        if (this.breakAfterSupportPointsDetermination != value)
        {
          // Stored, cloned and saved like the other flags; nothing in this class acts on it.
          this.breakAfterSupportPointsDetermination = value;

          this.OnRoutedPropertyChanged("BreakAfterSupportPointsDetermination", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the option flags for hints that should be displayed as a message box when the surface creation finishes with error or success.
    /// </summary>
    public FocusErrorNotificationHints ErrorNotificationHints
    {
      get
      {
        return this.errorNotificationHints;
      }

      set
      {
        // Unlike the other setters, this one neither compares with the old value nor raises a
        // routed property change, so no change notification is sent for this property.
        this.errorNotificationHints = value;
      }
    }
    #region Cloneable

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public override object Clone()
    {
      // Fields are copied directly rather than through the setters, so building the clone raises
      // no property change notifications.
      FocusStrategySetup setup = new FocusStrategySetup();

      // SetClone receives the new and the source instance before this class copies its own fields.
      this.SetClone(setup, this);

      // Scalar and enum fields are value types, so plain assignment gives the clone its own
      // copies.
      setup.strategyMode = strategyMode;
      setup.referenceChannelId = this.referenceChannelId;
      setup.isFocussingOnAllTracks = this.isFocussingOnAllTracks;
      setup.isFocussingBeforeAcquisition = this.isFocussingBeforeAcquisition;
      setup.fixedZPosition = this.fixedZPosition;
      setup.useZPositionFromTilesSetup = this.useZPositionFromTilesSetup;

      setup.supportPointsMode = this.supportPointsMode;
      setup.focusZStackMode = this.focusZStackMode;
      setup.waitPositionMode = this.waitPositionMode;
      setup.waitPositionX = this.waitPositionX;
      setup.waitPositionY = this.waitPositionY;
      setup.waitPositionZ = this.waitPositionZ;
      setup.isUpdatePositionedRegionsToClientEnabled = this.isUpdatePositionedRegionsToClientEnabled;
      setup.positionedRegionsUpdateMode = this.positionedRegionsUpdateMode;
      setup.breakAfterSupportPointsDetermination = this.breakAfterSupportPointsDetermination;
      setup.errorNotificationHints = this.errorNotificationHints;

      // Nested objects are deep-copied through their own Clone only when they exist; a null field
      // stays null in the copy, where the lazy getter creates a fresh default instance on first
      // read.
      if (this.timeSeriesIntervalInfo != null)
      {
        // Clone returns object, hence the cast back to FocusIntervalInfo.
        setup.timeSeriesIntervalInfo = (FocusIntervalInfo)this.timeSeriesIntervalInfo.Clone();
        setup.StartListening(setup.timeSeriesIntervalInfo);
      }

      if (this.regionsIntervalInfo != null)
      {
        setup.regionsIntervalInfo = (FocusIntervalInfo)this.regionsIntervalInfo.Clone();
        setup.StartListening(setup.regionsIntervalInfo);
      }

      if (this.tilesIntervalInfo != null)
      {
        setup.tilesIntervalInfo = (FocusIntervalInfo)this.tilesIntervalInfo.Clone();
        setup.StartListening(setup.tilesIntervalInfo);
      }

      if (this.hardwareAutofocusOptions != null)
      {
        setup.hardwareAutofocusOptions = (HardwareAutofocusStrategyOptions)this.hardwareAutofocusOptions.Clone();
        setup.StartListening(setup.hardwareAutofocusOptions);
      }

      if (this.hardwareAutofocusSupportPointsModeOptions != null)
      {
        setup.hardwareAutofocusSupportPointsModeOptions = (HardwareAutofocusStrategyOptions)this.hardwareAutofocusSupportPointsModeOptions.Clone();
        setup.StartListening(setup.hardwareAutofocusSupportPointsModeOptions);
      }

      // Every nested object that existed is now a separate instance, so editing the clone's
      // interval or autofocus options never changes this setup.
      return setup;
    }

    #endregion

    #region Serializable

    /// <summary>
    /// Load values from XML storage.
    /// </summary>
    /// <param name="st">
    /// The XML storage to read from.
    /// </param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // Base state is loaded first, then each setting through its public setter, so every value
      // that differs from the current one raises a routed property change.
      base.LoadFromXmlCore(st);

      // Each read supplies a default for a missing element; two of them,
      // IsFocussingBeforeAcquisition true and PositionedRegionsUpdateMode CumulatedPositions,
      // repeat the field initializers and must stay equal to them.
      this.StrategyMode = st.GetConvertedElementValue<FocusStrategyMode>("StrategyMode", FocusStrategyMode.None);
      this.ReferenceChannelId = st.GetElementValue("ReferenceChannelId", 0L);
      this.IsFocussingOnAllTracks = st.GetElementValue("IsFocussingOnAllTracks", false);
      this.IsFocussingBeforeAcquisition = st.GetElementValue("IsFocussingBeforeAcquisition", true);
      this.FixedZPosition = st.GetElementValue("FixedZPosition", 0.0);
      this.UseZPositionFromTilesSetup = st.GetElementValue("UseZPositionFromTilesSetup", false);
      this.SupportPointsMode = st.GetConvertedElementValue<FocusSurfaceSupportPointsMode>("SupportPointsMode", FocusSurfaceSupportPointsMode.FixedZPosition);
      this.FocusZStackMode = st.GetConvertedElementValue<FocusZStackMode>("FocusZStackMode", FocusZStackMode.FixedZ);
      this.WaitPositionMode = st.GetConvertedElementValue<FocusWaitPositionMode>("WaitPositionMode", FocusWaitPositionMode.CenterOfFirstRegion);
      this.WaitPositionX = st.GetElementValue("WaitPositionX", 0.0);
      this.WaitPositionY = st.GetElementValue("WaitPositionY", 0.0);
      this.WaitPositionZ = st.GetElementValue("WaitPositionZ", 0.0);
      this.IsUpdatePositionedRegionsToClientEnabled = st.GetElementValue("IsUpdatePositionedRegionsToClientEnabled", false);
      this.PositionedRegionsUpdateMode = st.GetConvertedElementValue<PositionedRegionsUpdateMode>("PositionedRegionsUpdateMode", PositionedRegionsUpdateMode.CumulatedPositions);
      this.BreakAfterSupportPointsDetermination = st.GetElementValue("BreakAfterSupportPointsDetermination", false);
      // ErrorNotificationHints goes through its setter too, but that setter raises no
      // notification, so a loaded change to it is silent.
      this.ErrorNotificationHints = st.GetConvertedElementValue<FocusErrorNotificationHints>("ErrorNotificationHints", FocusErrorNotificationHints.None);

      // Reading the properties instead of the fields forces the lazy getters to create each nested
      // object and start listening to it, so LoadElementData always receives a non-null target and
      // all five objects exist after loading.
      st.LoadElementData("TimeSeriesIntervalInfo", this.TimeSeriesIntervalInfo);
      st.LoadElementData("RegionsIntervalInfo", this.RegionsIntervalInfo);
      st.LoadElementData("TilesIntervalInfo", this.TilesIntervalInfo);

      st.LoadElementData("HardwareAutofocusOptions", this.HardwareAutofocusOptions);
      // The two hardware autofocus sets use distinct element names, matching SaveToXmlCore, so
      // each is stored in and read back into its own instance.
      st.LoadElementData("HardwareAutofocusSupportPointsModeOptions", this.HardwareAutofocusSupportPointsModeOptions);
    }

    /// <summary>
    /// Writes the state to XML storage.
    /// </summary>
    /// <param name="st">
    /// The XML storage to write to.
    /// </param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Values are read from the fields, not the properties, so saving never creates a nested
      // object that was not already in use.
      base.SaveToXmlCore(st);

      st.SetConvertedElementValue("StrategyMode", this.strategyMode);
      // Element names written here must equal those read in LoadFromXmlCore, otherwise the stored
      // value is not found on reload and the default is used.
      st.SetElementValue("ReferenceChannelId", this.referenceChannelId);
      st.SetElementValue("IsFocussingOnAllTracks", this.isFocussingOnAllTracks);
      st.SetElementValue("IsFocussingBeforeAcquisition", this.isFocussingBeforeAcquisition);
      // FixedZPosition and the wait position coordinates are written through the formatted setter
      // with 3 as its argument, unlike the other values.
      st.SetFormattedElementValue("FixedZPosition", this.fixedZPosition, 3);
      st.SetElementValue("UseZPositionFromTilesSetup", this.useZPositionFromTilesSetup);


      st.SetConvertedElementValue("SupportPointsMode", this.supportPointsMode);
      st.SetConvertedElementValue("FocusZStackMode", this.focusZStackMode);
      st.SetConvertedElementValue("WaitPositionMode", this.waitPositionMode);
      st.SetFormattedElementValue("WaitPositionX", this.waitPositionX, 3);
      st.SetFormattedElementValue("WaitPositionY", this.waitPositionY, 3);
      st.SetFormattedElementValue("WaitPositionZ", this.waitPositionZ, 3);
      st.SetElementValue("IsUpdatePositionedRegionsToClientEnabled", this.isUpdatePositionedRegionsToClientEnabled);
      st.SetElementValue("PositionedRegionsUpdateMode", this.positionedRegionsUpdateMode);
      st.SetElementValue("BreakAfterSupportPointsDetermination", this.breakAfterSupportPointsDetermination);
      st.SetElementValue("ErrorNotificationHints", this.errorNotificationHints);

      // A nested object that was never created is not written; LoadFromXmlCore still calls the
      // getter for it, which creates a default instance.
      if (this.timeSeriesIntervalInfo != null)
      {
        st.SaveAddElementData("TimeSeriesIntervalInfo", this.timeSeriesIntervalInfo);
      }

      if (this.regionsIntervalInfo != null)
      {
        st.SaveAddElementData("RegionsIntervalInfo", this.regionsIntervalInfo);
      }

      if (this.tilesIntervalInfo != null)
      {
        st.SaveAddElementData("TilesIntervalInfo", this.tilesIntervalInfo);
      }

      if (this.hardwareAutofocusOptions != null)
      {
        st.SaveAddElementData("HardwareAutofocusOptions", this.hardwareAutofocusOptions);
      }

      if (this.hardwareAutofocusSupportPointsModeOptions != null)
      {
        st.SaveAddElementData("HardwareAutofocusSupportPointsModeOptions", this.hardwareAutofocusSupportPointsModeOptions);
      }
    }
    #endregion

    #region Members

    /// <inheritdoc />
    /// <summary>
    /// Called when property of observed object changes.
    /// </summary>
    /// <param name="sender">
    /// The observed object that triggered an event with changed property.
    /// </param>
    /// <param name="e">
    /// The property changed event arguments.
    /// </param>
    protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The base handler runs first; afterwards a ModificationId change from any object registered
      // through StartListening marks this setup modified, and the sender is not checked.
      base.OnObservedObjectPropertyChanged(sender, e);

      // Only ModificationId is turned into SetModified; other property names from nested objects
      // are left to the base handler.
      if (e.PropertyName == "ModificationId")
      {
        this.SetModified();
      }
    }

    #endregion
  }

}
