/*
 * Holds the settings of a bleaching step in an acquisition block: pattern start point, repetition
 * count, pulse duration, the component id of the bleaching device and a lazily created hardware
 * setting for it. Each pattern property raises a routed change notification only when its value
 * really changes. Changes inside the hardware setting are re-raised through the same channel with
 * a prefixed name. Validate looks up the block's regions and z-stack setups and collects localized
 * warnings when bleaching meets used tile regions, a dimension order other than RTPC, or an active
 * z-stack. LoadFromXmlCore and SaveToXmlCore run the base persistence first and then handle this
 * class's elements, preferring older element names when present.
 */
namespace Zenlelio.Micro.Acquisition
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;           // PropertyChangedEventArgs
  using System.Diagnostics.CodeAnalysis; // AvoidOverloadsInVisibleApi
  using System.Text;                     // StringBuilder
  using System.Xml.Linq;                 // XElement

  using Zenlelio.Micro;
  using Zenlelio.Micro.Acquisition;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  [HelperSetup("BleachingSetup", ExperimentBlockAttribute.ContextMode.All)]

  /// <summary>
  /// Bleaching setup class
  /// </summary>
  public class BleachingSetup : HelperSetup
  {
    #region Fields

    /// <summary>
    /// Default device id; the same id is the fallback when loading finds no id value and when
    /// saving with a null id.
    /// </summary>
    private ComponentId bleachingComponentId = ComponentIds.AOTF2;

    // Corresponding AOTF setting
    private HardwareSetting bleachingSetting;

    // Pattern section
    private bool hasStartIndex = false;
    /// <summary>
    /// Initial values double as load fallbacks, since each XML read passes the current field value
    /// as its default.
    /// </summary>
    private int  startIndex = 0;
    private bool hasRepetition = false;
    /// <summary>
    /// Starts at 1 because the Repetition setter ignores values of zero or less, and every write in
    /// this class goes through that setter, so the field never holds a non-positive count.
    /// </summary>
    private int  repetition = 1;
    private double pulseDuration = 0.0;

    #endregion

    #region Properties

    /// <summary>
    /// Returns the <see cref="HardwareSetting"/> corresponding to the valid
    /// <see cref="ComponentId"/>.
    /// </summary>
    public HardwareSetting BleachingSetting
    {
      // Created on first read, so a setup that never touches its hardware setting carries none;
      // the handler is attached once, at creation, to forward the setting's own changes.
      get {
        if( bleachingSetting == null )
        {
          bleachingSetting = new HardwareSetting();
          bleachingSetting.Name = "BleachingSetting";
          bleachingSetting.PropertyChanged += new PropertyChangedEventHandler( AOTFSetting_PropertyChanged );
        }
        return bleachingSetting;
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="ComponentId"/> of bleaching device.
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Good style" )]
    [ExcludeFromRobustnessTests( "Static analysis issue" )]
    public ComponentId BleachingComponentId
    {
      get { return bleachingComponentId; }

      // Unlike the pattern properties, assigning a new id raises no change notification; the
      // comparison uses the != operator of ComponentId.
      set
      {
        if( value != bleachingComponentId )
        {
          bleachingComponentId = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets if the device uses pattern start point.
    /// </summary>
    [XmlConstructor]
    [XmlChildWriterMethod( typeof( System.Boolean ) )]
    [Bindable( true, BindingDirection.OneWay )]
    [Category( CategoryNames.Bleaching )]
    [DisplayName( "Has start point" )]
    [Description( "Describes if the device uses pattern start point." )]
    public bool HasStartIndex
    {
      get { return hasStartIndex; }

      set
      {
        if( value != hasStartIndex )
        {
          hasStartIndex = value;
          this.OnRoutedPropertyChanged( "HasStartIndex", this );
        }
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="Int32"/> value that represents the pattern start index.
    /// </summary>
    [XmlConstructor]
    [ExcludeFromRobustnessTests( "Integer parameter with no range" )]
    [XmlChildWriterMethod( typeof( System.Int32 ) )]
    [Category( CategoryNames.Bleaching )]
    [DisplayName( "Start point" )]
    [Description( "Describes the pattern start index." )]
    public int StartIndex
    {
      get { return startIndex; }

      set
      {
        if( value != startIndex )
        {
          startIndex = value;
          this.OnRoutedPropertyChanged( "StartIndex", this );
        }
      }
    }

    /// <summary>
    /// Gets or sets if the device uses repetition.
    /// </summary>
    [XmlConstructor]
    [XmlChildWriterMethod( typeof( System.Boolean ) )]
    [Category( CategoryNames.Bleaching )]
    [DisplayName( "Has repetition" )]
    [Description( "Describes if the device uses repetition." )]
    public bool HasRepetition
    {
      get { return hasRepetition; }

      set
      {
        if( value != hasRepetition )
        {
          hasRepetition = value;
          this.OnRoutedPropertyChanged( "HasRepetition", this );
        }
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="Int32"/> value that represents the number of faem per pixel (repetition).
    /// </summary>
    [XmlConstructor]    
    [XmlChildWriterMethod( typeof( System.Int32 ) )]
    [Category( CategoryNames.Bleaching )]
    [DisplayName( "Repetition" )]
    [Description( "Describes the number of faem per pixel (repetition)." )]
    public int Repetition
    {
      get { return repetition; }

      set
      {
        // Values of zero or less are silently ignored and the old count kept, e.g. setting 0 while
        // the count is 3 leaves 3 and raises no event.
        if( ( value != repetition ) &&
                                      ( value > 0 ) )
        {
          repetition = value;
          this.OnRoutedPropertyChanged( "Repetition", this );
        }
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="Double"/> value that represents the pulse duration.
    /// </summary>
    [XmlConstructor]
    [XmlChildWriterMethod( typeof( System.Double ) )]
    [Category( CategoryNames.Bleaching )]
    [DisplayName( "Pulse duration" )]
    [Description( "Describes the pattern pulse duration." )]
    public double PulseDuration
    {
      get { return pulseDuration; }

      set
      {
        if( value != pulseDuration )
        {
          pulseDuration = value;
          this.OnRoutedPropertyChanged( "PulseDuration", this );
        }
      }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Clones the current bleaching setup
    /// </summary>
    /// <returns>A cloned bleaching setup object</returns>
    public override object Clone()
    {
      // Values are copied through the public setters, so the new instance raises a change
      // notification for each value that differs from its initial one; the repetition value is
      // always accepted because this instance only holds positive counts.
      BleachingSetup bleachingSetup = new BleachingSetup();

      // Base-class state is copied by SetClone before the bleaching-specific values.
      this.SetClone( bleachingSetup, this );

      bleachingSetup.HasStartIndex = this.hasStartIndex;
      bleachingSetup.StartIndex    = StartIndex;
      bleachingSetup.HasRepetition = this.hasRepetition;
      bleachingSetup.Repetition    = this.repetition;
      bleachingSetup.PulseDuration = this.pulseDuration;

      // Component id and hardware setting are cloned so the copies can change without touching
      // this setup; a null setting stays null in the clone and is created on its first read there.
      if( this.bleachingComponentId != null )
      {
        bleachingSetup.BleachingComponentId = this.bleachingComponentId.Clone();
      }

      if( this.bleachingSetting != null )
      {
        bleachingSetup.bleachingSetting = this.bleachingSetting.Clone() as HardwareSetting;
        bleachingSetup.bleachingSetting.PropertyChanged += new PropertyChangedEventHandler( bleachingSetup.AOTFSetting_PropertyChanged );
      }

      return bleachingSetup;
    }

    /// <summary>
    /// Performs bleaching-specific validation checks for this setup.
    /// </summary>
    /// <param name="parentExperiment">The context</param>
    /// <param name="acquisitionBlock">AcquisitionBlock</param>
    /// <returns>A ValidationResult instance</returns>
    public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
    {
      ValidationResult validationResult = new ValidationResult();

      // Either lookup may yield null when the block has no such dimension; every check below tests
      // for null before use.
      RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
      ZStackSetup  zStackSetup  = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;

      StringBuilder validationWarnings = new StringBuilder();

      // Tile and order checks run only when both this setup and the regions setup are activated.
      if (this.IsActivated && regionsSetup != null && regionsSetup.IsActivated)
      {
        // sample holder tile regions. Warning
        bool areTileRegionsDefined = false; // no tile regions defined
        bool isDimensionOrderWrong = false; // no dimension order wrong

        // Any dimension order other than RTPC counts as wrong for bleaching.
        if (AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(acquisitionBlock) != AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPC)
        {
          isDimensionOrderWrong = true;
        }

        // Only tile regions marked as used for acquisition count; the loop stops at the first one
        // found.
        if (regionsSetup.SampleHolder.TileRegions.Count > 0)
        {
          foreach (TileRegion regionTiled in regionsSetup.SampleHolder.TileRegions)
          {
            if( regionTiled.IsUsedForAcquisition )
            {
              areTileRegionsDefined = true;
              break;
            }
          }
        }

        // In case there are tiles and the acquisition sequence is wrong.
        if ((areTileRegionsDefined) && (isDimensionOrderWrong != false))
        {
          // At most one of these three warnings is added: used tiles with a wrong order give the
          // combined message, used tiles with the RTPC order give the tile message, and a wrong
          // order without used tiles gives the order message.
          validationWarnings.AppendLine(
            Localizer.Instance.GetStringFormat( "ExperimentValidationWarnings_BleachingBadDimensionOrderAndTileOrder",
                                                "The combination of Bleaching and Tiles is only possible with positions and requires an acquisition sequence of '{0}'.",
                                                Localizer.Instance.GetString("AcquisitionTab_dimensionorderRTPC") ));
        }

        // In case the acquisition sequence is OK but a wrong order of the tiles... 
        else if (areTileRegionsDefined)
        {
          validationWarnings.AppendLine(
                            Localizer.Instance.GetString( "ExperimentValidationWarnings_BleachingBadTileRegion",
                                                          "The combination of Bleaching and Tiles is only possible with positions.") );
        }

        // In case the acquisition sequence is wrong but not a tile order.
        else if (isDimensionOrderWrong)
        {
          validationWarnings.AppendLine(
            Localizer.Instance.GetStringFormat( "ExperimentValidationWarnings_BleachingBadDimensionOrder",
                                                "The combination of Bleaching and Tiles requires an acquisition sequence of '{0}'.",
                                                Localizer.Instance.GetString("AcquisitionTab_dimensionorderRTPC") ));
        }
      }

      // z-Stack-setup activated: Error
      if( this.IsActivated && (zStackSetup != null) && zStackSetup.IsActivated )
      {
        // The z-stack check is independent of the regions check, so its message can follow one of
        // those above; the empty AppendLine ends it with a line break like the others.
        validationWarnings.Append(
          Localizer.Instance.GetStringFormat( "ExperimentValidationWarnings_MDANoZStackWithBleaching",
                                              "It is not allowed to use the Z-Stack dimension and Bleaching in the same acquisition block." ) );
        validationWarnings.AppendLine( string.Empty );
      }

      // Any collected text turns the result into a failed one carrying all messages; otherwise the
      // default-constructed result is returned.
      if( validationWarnings.Length > 0 )
      {
        validationResult = new ValidationResult( false, validationWarnings.ToString() );
      }

      return validationResult;
    }

    /// <summary>
    /// Loads the bleaching settings from the Xml storage.
    /// </summary>
    /// <param name="st">A reference to IXStorage in xml format.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // Base data is loaded first; each value below passes the current field as its default, so a
      // missing element leaves that property unchanged.
      base.LoadFromXmlCore( st );

      this.HasStartIndex = st.GetElementValue("HasStartIndex", hasStartIndex);
      this.StartIndex    = st.GetElementValue("StartIndex", startIndex);
      this.HasRepetition = st.GetElementValue("HasRepetition", hasRepetition);
      // Clamped so a stored zero or negative count loads as 1, e.g. a stored -2 gives Math.Max(1,
      // -2) = 1.
      this.Repetition    = Math.Max(1, st.GetElementValue("Repetition", repetition));
      this.PulseDuration = st.GetElementValue("PulseDuration", pulseDuration);

      // UsedAOTF instead of BleachingComponentId in xml needed due to upward compatibility
      if( st.HasElement( "UsedAOTF" ) )
      {
        // The older element name wins when both are present; the AOTF2 id is the default if the
        // chosen element yields no value.
        this.BleachingComponentId = new ComponentId( st.GetElementValue( "UsedAOTF", ComponentIds.AOTF2.Id ) );
      }
      else
      {
        this.BleachingComponentId = new ComponentId( st.GetElementValue( "BleachingComponentId", ComponentIds.AOTF2.Id ) );
      }

      // Key "AOTF" instead of "BleachingSetting" needed due to upward compatibility
      IXStorage engS;
      // As with the id, the older element name takes precedence over the current one.
      if( st.HasElement( "AOTF" ) )
      {
        engS = st.GetElement( "AOTF" );
      }
      else
      {
        engS = st.GetElement( "BleachingSetting" );
      }

      // When no element is returned, the hardware setting keeps its current parameters and, if not
      // yet created, is not created here.
      if( engS != null )
      {
        engS.LoadElementData( this.BleachingSetting );
      }
    }

    /// <summary>
    /// Save the current bleaching setting to the Xml storage.
    /// </summary>
    /// <param name="st">A reference to IXStorage in xml format</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Only the current element names are written, so a setup loaded from the older names is
      // saved under the new ones.
      base.SaveToXmlCore( st );

      st.SetElementValue( "HasStartIndex", hasStartIndex );
      st.SetElementValue( "StartIndex", startIndex );
      st.SetElementValue( "HasRepetition", hasRepetition );
      st.SetElementValue( "Repetition", repetition );
      st.SetElementValue( "PulseDuration", pulseDuration );
      // A null component id is written as the AOTF2 id, matching the load fallback.
      st.SetElementValue( "BleachingComponentId", ( bleachingComponentId != null ) ? bleachingComponentId.Id : ComponentIds.AOTF2.Id);
      
      // The BleachingSetting element is always added, but it is filled only when a setting exists
      // with at least one parameter collection; reading the field instead of the property keeps
      // saving from creating one.
      IXStorage engS = st.AddElement( "BleachingSetting" );
      if( ( this.bleachingSetting != null ) &&
                                              ( this.bleachingSetting.ParameterCollections.Count > 0 ) )
      {
        engS.SaveElementData( this.bleachingSetting );
      }
    }
    #endregion

    #region Event handling Methods

    /// <summary>
    /// Route property change of settings to GUI via OriginalSource
    /// </summary>
    /// <param name="sender">Originates the event</param>
    /// <param name="e">RoutedEventArgs containing info about PropertyName and parent settings element</param>
    private void AOTFSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Routed arguments keep their original source and user state so the receiver can find the
      // element that changed; plain arguments report this setup as the source. Either way the name
      // gets the BleachingSetupDevice_ prefix, e.g. a change of a property named Value is raised
      // as BleachingSetupDevice_Value.
      RoutedPropertyChangedEventArgs rPCEArgs = e as RoutedPropertyChangedEventArgs;

      if (rPCEArgs != null)
      {
        OnRoutedPropertyChanged("BleachingSetupDevice_" + rPCEArgs.PropertyName, rPCEArgs.OriginalSource, rPCEArgs.UserState);
      }
      else
      {
        OnRoutedPropertyChanged("BleachingSetupDevice_" + e.PropertyName, this);
      }
    }

    #endregion
  }
}
