/*
 * Provides an abstract base for frame-grabber setups that keeps all device settings in one
 * parameter collection, plus a camera implementation on top of it. Typed properties read and write
 * named parameters through static helpers that fall back to defaults when the collection or the
 * parameter is missing. Value changes in the collection are filtered by the base handler and
 * passed to DeviceParameters_PropertyChangedCore, which re-raises them under the matching property
 * names. Persistence runs from the explicit IXPersistable members into virtual core methods, and
 * the selected device travels inside the collection's Id. The camera setup's Validate reports
 * channels whose camera is missing, not alive, or uses auto exposure during a fastest-possible
 * time series.
 */
namespace Zenlelio.Micro.Acquisition
{
  using System;
  using System.ComponentModel;
  using System.Text;                     // StringBuilder
  using System.Diagnostics.CodeAnalysis; // AvoidOverloadsInVisibleApi
  using Zenlelio.Micro;
  using Zenlelio.Micro.Acquisition;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// An abstract common base class for DataGrabberSetups defining the commonly used properties
  /// </summary>
  public abstract class DataGrabberSetup : BindableObject, ICloneable, IXPersistable, IDisposable
  {
    /// <summary>
    /// Dispose pattern to dispose resources.
    /// This ensures that the gc calls this once
    /// </summary>
    ~DataGrabberSetup()
    {
      // Finalizer and Dispose share the same cleanup method; Dispose suppresses this call after
      // running it.
      this.Dispose( false );
    }

    #region Fields

    /// <summary>
    /// Single store for all device settings and the selected device id; derived classes assign it
    /// through the DeviceParameters setter so that the change handler gets attached.
    /// </summary>
    private ParameterCollection deviceParameters; // Devices and mode

    /// <summary>
    /// While true, the change handler drops every notification from the collection; they are not
    /// queued or replayed when the flag is reset.
    /// </summary>
    private bool isPropertyChangeBlocked = false;

    /// <summary>
    /// Kept in step with DeviceParameters.Id by the SelectedImagingDevice setter and by loading.
    /// </summary>
    private ComponentId selectedImagingDevice;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the parameter collection.
    /// </summary>
    public ParameterCollection DeviceParameters
    {
      get { return this.deviceParameters; }
    
      // Detaching from the old collection before replacing it stops that collection from driving
      // this setup; removing a freshly created delegate works because delegates compare by target
      // and method. Assigning null only detaches.
      protected set
      {
        if (this.deviceParameters != null)
        {
          this.deviceParameters.PropertyChanged -= new PropertyChangedEventHandler(this.DeviceParameters_PropertyChanged);
        }

        this.deviceParameters = value;

        if ( this.deviceParameters != null)
        {
          this.deviceParameters.PropertyChanged += new PropertyChangedEventHandler(this.DeviceParameters_PropertyChanged);
        }
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="ComponentId"/> of the selected imaging device.
    /// </summary>
    public ComponentId SelectedImagingDevice
    {
      get { return this.selectedImagingDevice; }

      set
      {
        // A new id is also written into the collection's Id, which is what gets persisted;
        // DeviceParameters must already be set or this assignment throws.
        if( value != this.selectedImagingDevice )
        {
          this.selectedImagingDevice = value;
          this.DeviceParameters.Id = this.selectedImagingDevice;
          this.OnRoutedPropertyChanged( "SelectedImagingDevice", this );
        }
      }
    }

    /// <summary>
    /// Gets or sets whether changes of the device parameters are ignored.
    /// </summary>
    public bool IsPropertyChangeBlocked
    {
      get { return this.isPropertyChangeBlocked; }
      set { this.isPropertyChangeBlocked = value; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Validates this setup
    /// </summary>
    /// <param name="parentExperiment">Experimentdesigner</param>
    /// <param name="acquisitionBlock">An acquisition block</param>
    /// <param name="parentChannel">Parent DataGrabberSetup</param>
    /// <returns>Always returns true</returns>
    public virtual ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock, ChannelSetup parentChannel)
    {
      return new ValidationResult();
    }

    /// <summary>
    /// Clone method
    /// </summary>
    /// <returns>A clone of this setup</returns>
    public abstract object Clone();
    #endregion

    /// <summary> 
    /// Notifies derived classes about a changed device parameter 
    /// </summary> 
    /// <param name="deviceParameter">The device parameter that has changed</param> 
    protected abstract void DeviceParameters_PropertyChangedCore( Parameter deviceParameter );
    #region Event handling

    /// <summary>
    /// Handle property-changed events for device parameters.
    /// </summary>
    /// <param name="sender">The device parameter collection</param>
    /// <param name="e">Event args; e.PropertyName indicates the parameter that changed</param>
    private void DeviceParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if( this.isPropertyChangeBlocked ) { return; }

      // Route property changes of classes (GUI & Settings - handling)
      Parameter deviceParameter = null;
      // Only routed arguments carry the parameter that changed, so plain PropertyChanged events
      // leave deviceParameter null and are dropped below.
      RoutedPropertyChangedEventArgs rPCEArgs = e as RoutedPropertyChangedEventArgs;
      if (rPCEArgs != null)
      {
        deviceParameter = rPCEArgs.OriginalSource as Parameter;
      }

      // Only changes of a parameter's Value reach derived classes; a notification with any other
      // property name is ignored.
      if( ( e.PropertyName != "Value" ) ||
                                          ( deviceParameter == null ) )
      {
        return;
      }

      this.DeviceParameters_PropertyChangedCore( deviceParameter );
    }
    #endregion event handling

    #region IXPersistable Members

    /// <summary>
    /// Explicit implementations forward to the virtual core methods, so derived classes extend
    /// persistence while callers go through IXPersistable.
    /// </summary>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      this.LoadFromXmlCore( st );
    }

    void IXPersistable.SaveToXml(IXStorage st)
    {
      this.SaveToXmlCore( st );
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Implementation of IDisposable
    /// </summary>
    public void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Dispose resources
    /// </summary>
    /// <param name="disposing">dispose managed resources</param>
    protected virtual void Dispose(bool disposing)
    {
      // Going through the property setter detaches the handler again, which does nothing since it
      // was already removed; the collection is cleared before being released. A second call finds
      // the property null and does nothing.
      if( this.DeviceParameters != null )
      {
        this.DeviceParameters.PropertyChanged -= new PropertyChangedEventHandler(this.DeviceParameters_PropertyChanged);
        this.DeviceParameters.Clear();
        this.DeviceParameters = null;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Load this setup from XML.
    /// </summary>
    /// <param name="st">XML storage to load from</param>
    protected virtual void LoadFromXmlCore(IXStorage st)
    {
      // Loads into the existing collection instead of replacing it, so the change subscription
      // stays and the collection must already exist. The field is then set directly, skipping the
      // setter that would write the Id back and raise a routed event, and a plain change
      // notification is raised instead.
      st.LoadElementData( this.deviceParameters );
      this.selectedImagingDevice = this.DeviceParameters.Id;
      this.OnPropertyChanged( "SelectedImagingDevice" );
    }

    /// <summary>
    /// Save this setup to XML.
    /// </summary>
    /// <param name="st">XML storage to save to</param>
    protected virtual void SaveToXmlCore(IXStorage st)
    {
      // Only the collection is written; the selected device is saved through the collection's Id,
      // which the setter keeps in step.
      st.SaveElementData( this.deviceParameters );
    }
    #endregion

    /// <summary>
    /// Gets the value of a boolean parameter from a collection of parameters.
    /// If there is no parameter with the given Name, you may return a default value.
    /// </summary>
    /// <param name="collection">The collection of parameters.</param>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The boolean value of the requested parameter.</returns>
    protected static bool GetParameterValue(ParameterCollection collection, string name, bool defaultValue)
    {
      // A null collection and an unknown name both give the default, e.g. reading a missing Adjust
      // parameter with 0.8 returns 0.8; the default is also passed on to the conversion.
      Parameter p = collection == null ? null : collection.Find(name);
      if (null != p)
      {
        return p.ToBooleanValue(defaultValue);
      }

      return defaultValue;
    }

    /// <summary>
    /// Gets the value of a double parameter from a collection of parameters.
    /// If there is no parameter with the given Name, you may return a default value.
    /// </summary>
    /// <param name="collection">The collection of parameters.</param>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The double value of the requested parameter.</returns>
    protected static double GetParameterValue(ParameterCollection collection, string name, double defaultValue)
    {
      // Same lookup as the boolean overload; the two differ only in the conversion used.
      Parameter p = collection == null ? null : collection.Find(name);
      if (null != p)
      {
        return p.ToDoubleValue(defaultValue);
      }

      return defaultValue;
    }

    /// <summary>
    /// Sets the value of a boolean value in a collection of parameters.
    /// If there is no parameter with the given name, a new one is created.
    /// </summary>
    /// <param name="collection">The collection of parameters.</param>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The value of the parameter.</param>
    protected static void SetParameterValue(ParameterCollection collection, string name, bool value)
    {
      // With a null collection the value is dropped silently; otherwise Open returns the named
      // parameter and the value is set on it.
      if (null != collection)
      {
        collection.Open(name).SetValue(value);
      }
    }

    /// <summary>
    /// Sets the value of a double value in a collection of parameters.
    /// If there is no parameter with the given name, a new one is created.
    /// </summary>
    /// <param name="collection">The collection of parameters.</param>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="value">The value of the parameter.</param>
    protected static void SetParameterValue(ParameterCollection collection, string name, double value)
    {
      if (null != collection)
      {
        collection.Open(name).SetValue(value);
      }
    }
  }

  /// <summary>
  /// Acquires a frame from a camera by invoking the plugin's GetNextFrame method.
  /// </summary>
  [PlugIn( typeof( DataGrabberSetup ), "CameraFrameSetup" )]
  public class CameraFrameSetup : DataGrabberSetup
  {
    #region Properties
    /// <summary>
    /// Gets or sets the shading reference flag as true or false
    /// </summary>
    [XmlChildWriterMethod( typeof( System.Boolean ) )]
    [Category( CategoryNames.CameraSettings )]
    [DisplayName( "Shading Reference" )]
    [Description( "Specify whether a reference should be taken with this setting." )]
    public bool IsShadingReferenceUsed
    {
      // Each property reads and writes one named parameter in DeviceParameters; the getter
      // defaults match the initial values the constructor stores.
      get { return GetParameterValue( DeviceParameters, "ShadingReference", false ); }
      set { SetParameterValue( DeviceParameters, "ShadingReference", value ); }
    }

    /// <summary>
    /// Gets or sets the exposure time.
    /// </summary>
    [SettingParameter( "ExposureTime" )]
    [XmlChildWriterMethod( typeof( System.Double ) )]
    [Category( CategoryNames.CameraSettings )]
    [DisplayName( "Exposure Time" )]
    [Description( "Describes the exposure time." )]
    public double ExposureTime
    {
      get { return GetParameterValue( DeviceParameters, "ExposureTime", 0.0 ); }
      set { SetParameterValue( DeviceParameters, "ExposureTime", value ); }
    }

    /// <summary>
    /// Gets or sets the exposure adjust.
    /// </summary>
    [SettingParameterAttribute( "Adjust" )]
    [XmlChildWriterMethod( typeof( System.Double ) )]
    [DisplayName( "Exposure Adjust" )]
    [Description( "Describes the exposure adjust." )]
    public double ExposureAdjust
    {
      // The property ExposureAdjust maps to the parameter named Adjust, with 0.8 as the default
      // here and in the constructor.
      get { return GetParameterValue( DeviceParameters, "Adjust", 0.8 ); }
      set { SetParameterValue( DeviceParameters, "Adjust", value ); }
    }

    /// <summary>
    /// Gets or sets the Auto exposure control.
    /// </summary>
    [SettingParameterAttribute( "AutoExposure" )]
    [XmlChildWriterMethod( typeof( System.Boolean ) )]
    [Category( CategoryNames.CameraSettings )]
    [DisplayName( "Auto exposure" )]
    [Description( "Enable/disable auto exposure." )]
    public bool IsAutoExposureChecked
    {
      // Property and parameter names differ here; DeviceParameters_PropertyChangedCore maps
      // AutoExposure back to IsAutoExposureChecked.
      get { return GetParameterValue( DeviceParameters, "AutoExposure", false ); }
      set { SetParameterValue( DeviceParameters, "AutoExposure", value ); }
    }

    /// <summary>
    /// Gets or sets the Camera EM Gain.
    /// </summary>
    [SettingParameterAttribute( "EMGain" )]
    [XmlChildWriterMethod( typeof( System.Double ) )]
    [Category( CategoryNames.CameraSettings )]
    [DisplayName( "EM gain" )]
    [Description( "Describes the  Camera EM Gain." )]
    public double EMGain
    {
      get { return GetParameterValue (DeviceParameters, "EMGain", 0.0); }
      set { SetParameterValue( DeviceParameters, "EMGain", value ); }
    }
    #endregion
    #region Methods

    /// <summary>
    /// Constructor
    /// </summary>
    public CameraFrameSetup()
    {
      // Init parameters
      this.DeviceParameters = new ParameterCollection(this.SelectedImagingDevice);
      // The collection was created with the still unset selected device, so its Id is null until
      // SelectedImagingDevice is assigned; assigning the collection through the property attached
      // the change handler.
      this.DeviceParameters.Name = "CameraFrameSetup";
      // Each parameter is created by SetParameterValue and then found by name to set IsActivated,
      // so Find cannot return null here; EMGain is the only one created inactive.
      SetParameterValue( DeviceParameters, "ExposureTime", 0.0 );
      DeviceParameters.Find( "ExposureTime" ).IsActivated = true;
      SetParameterValue( DeviceParameters, "Adjust", 0.8 );
      DeviceParameters.Find( "Adjust" ).IsActivated = true;
      SetParameterValue( DeviceParameters, "AutoExposure", false );
      DeviceParameters.Find( "AutoExposure" ).IsActivated = true;
      SetParameterValue( DeviceParameters, "EMGain", 0.0 );
      DeviceParameters.Find( "EMGain" ).IsActivated = false;
      SetParameterValue( DeviceParameters, "ShadingReference", false );
      DeviceParameters.Find( "ShadingReference" ).IsActivated = true;
      // Event routing is switched on only after all five parameters hold their initial values.
      DeviceParameters.IsEventRoutingEnabled = true;
    }

    /// <summary>
    /// Clone method
    /// </summary>
    /// <returns>A clone of this setup</returns>
    public override object Clone()
    {
      CameraFrameSetup setup = new CameraFrameSetup();

      // Replacing the constructor's collection through the setter detaches the handler from it and
      // attaches it to the cloned one.
      setup.DeviceParameters = this.DeviceParameters.Clone();
      // The id goes through the setter, which also writes it into the cloned collection; a null or
      // empty id is skipped, leaving the clone's field unset while its collection keeps the cloned
      // Id.
      if( !ComponentId.IsNullOrEmpty( this.SelectedImagingDevice ) )
      {
        setup.SelectedImagingDevice = this.SelectedImagingDevice.Clone();
      }

      return setup;
    }
    /// <summary>
    /// Performs camera-specific validation checks for this setup.
    /// </summary>
    /// <param name="parentExperiment">The context</param>
    /// <param name="acquisitionBlock">AcquisitionBlock</param>
    /// <param name="parentChannel">Parent GrabberSetup</param>
    /// <returns>A ValidationResult instance</returns>
    public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock, ChannelSetup parentChannel)
    {
      TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup( typeof(TimeSeriesSetup) ) as TimeSeriesSetup;

      bool cameraIsPresent = false;

      StringBuilder missingCameras = new StringBuilder();
      StringBuilder deadCameras    = new StringBuilder();
      StringBuilder autoExpo       = new StringBuilder();

      // Camera and auto-exposure checks need an initialized microscope; without one
      // cameraIsPresent stays false and the channel is reported as missing.
      if (DeviceManager.Instance.IsMicroscopeInitialized && Devices.Microscope.Instance != null )
      {

        // Auto exposure conflicts only with a time series that is activated and runs as fast as
        // possible.
        if ((timeSeriesSetup != null) && (timeSeriesSetup.IsActivated == true) && (timeSeriesSetup.IsFastAsPossible == true) && this.IsAutoExposureChecked)
        {
          if (autoExpo.Length == 0)
          {
            // Every warning quotes the channel name, so parentChannel must not be null whenever a
            // warning is produced.
            autoExpo.Append( "\"" + parentChannel.Name + "\"" );
          }
          else
          {
            autoExpo.Append( ", \"" + parentChannel.Name + "\"" );
          }
        }

        // The first imaging device with the selected id decides the result; a device that is not
        // alive still counts as present, so a channel is reported as dead or as missing but never
        // both.
        foreach (Zenlelio.Micro.Devices.ImagingDevice cam in AcquisitionDeviceManager.Instance.ImagingDevices)
        {
          if (cam.ComponentId == this.SelectedImagingDevice)
          {
            if (cam.IsAlive == false)
            {
              if (deadCameras.Length == 0)
              {
                deadCameras.Append( "\"" + parentChannel.Name + "\"" );
              }
              else
              {
                deadCameras.Append(", \"" + parentChannel.Name + "\"");
              }
            }
            cameraIsPresent = true;
            break;
          }
        }
      }
      // An unset device id is reported as missing even with a live microscope, e.g. an empty id on
      // a channel named Ch1 puts "Ch1" into the missing list.
      if ((ComponentId.IsNullOrEmpty( this.SelectedImagingDevice ) == true) || (cameraIsPresent == false))
      {
        if (missingCameras.Length == 0)
        {
          missingCameras.Append( "\"" + parentChannel.Name + "\"" );
        }
        else
        {
          missingCameras.Append( ", \"" + parentChannel.Name + "\"" );
        }
      }

      { // Scope
        // Up to three messages are joined in the order missing, not alive, auto exposure; any
        // resulting text makes the result a failed one carrying it.
        StringBuilder sb = new StringBuilder();
        if (missingCameras.Length > 0)
        {
          sb.Append( Localizer.Instance.GetStringFormat(   "ExperimentValidationWarnings_MultiTrackCamerasNotAvailable"
                                                               , "The camera of the following channel(s) is missing: {0}"
                                                               , missingCameras.ToString() ) );
        }
        if (deadCameras.Length > 0)
        {
          sb.Append( Localizer.Instance.GetStringFormat(   "ExperimentValidationWarnings_MultiTrackCamerasNotAlive"
                                                               , "The camera of the following channel(s) is not alive: {0}"
                                                               , deadCameras.ToString() ) );
        }
        if (autoExpo.Length > 0)
        {
          sb.Append( Localizer.Instance.GetStringFormat(   "ExperimentValidationWarnings_ChannelAutoExposureWhileCameraStreaming"
                                                               , "The following channel(s) use auto exposure which is not allowed"
                                                               + " when time series uses camera streaming: {0}"
                                                               , autoExpo.ToString() ) );
        }
        // add warnings for further verifications
        ValidationResult validationResult = new ValidationResult();
        if (!String.IsNullOrEmpty( sb.ToString() ))
        {
          validationResult = new ValidationResult( false, sb.ToString() );
        }
        return validationResult;
      } // Scope
    }
    #endregion
    /// <summary> 
    /// Handles change of device parameter. 
    /// Maintains DataGrabberSetup properties
    /// </summary> 
    /// <param name="deviceParameter">The device parameter that has changed</param> 
    protected override void DeviceParameters_PropertyChangedCore( Parameter deviceParameter )
    {
      // Maps parameter names back to property names so that bindings on the properties see the
      // change; a parameter with any other name raises nothing. The base handler only calls this
      // with a non-null parameter.
      if( deviceParameter.Name == "ExposureTime" )
      {
        this.OnRoutedPropertyChanged( "ExposureTime", this );
      }
      else if( deviceParameter.Name == "Adjust" )
      {
        this.OnRoutedPropertyChanged( "ExposureAdjust", this );
      }
      else if( deviceParameter.Name == "AutoExposure" )
      {
        this.OnRoutedPropertyChanged( "IsAutoExposureChecked", this );
      }
      else if( deviceParameter.Name == "EMGain" )
      {
        this.OnRoutedPropertyChanged( "EMGain", this );
      }
      else if( deviceParameter.Name == "ShadingReference" )
      {
        this.OnRoutedPropertyChanged( "IsShadingReferenceUsed", this );
      }
    }
  }
}
