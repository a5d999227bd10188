/*
 * Base view model for one laser line, passing switch state and intensity between the UI and the
 * LaserLine device it wraps. Each setter writes the requested value to the device and calls
 * ApplyDevice only when the value changes. The Actual properties are read-only pass-throughs from
 * the device. It also sets up the light path button as an on/off button that opens the laser line
 * control, and the subclasses add only a DeviceViewModel attribute naming their device.
 */
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
  /// <summary>
  /// The LaserLineViewModel serves as a view model of laser line
  /// <br />It mainly serves the communication between laser line control and laser line driver.
  /// <br />In this case,it mainly supports user operation event :<br /> 
  /// 1 switching laser line
  /// 2 changing laser line inensity
  /// </summary>
  public abstract class LaserLineViewModel : LightPathDeviceViewModel
  {
    #region Construction & Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="LaserLineViewModel"/> class.
    /// </summary>
    protected LaserLineViewModel()
    {
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the laser line device.
    /// </summary>
    ///  <value>The device.</value>
    public new LaserLine Device
    {
      // Reads the base Device with an as-cast, so it is null when the assigned device is not a
      // LaserLine. Every other property here dereferences it and needs a LaserLine to be assigned.
      get
      {
        return base.Device as LaserLine;
      }
      set
      {
        base.Device = value;
      }
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    ///  /// <value>The configuration.</value>
    public LaserLineConfiguration Configuration
    {
      get
      {
        return Device.Configuration;
      }
    }

    /// <summary>
    /// Gets flag if laser line is active.
    /// </summary>
    ///  /// <value>The flag indicating whether laser line is active</value>
    public bool IsEnabled
    {
      get
      {
        return Device.IsEnabled;
      }
      set
      {
        // Skips both the device write and ApplyDevice when the value is unchanged, so binding the
        // same value again sends nothing.
        if (Device.IsEnabled != value)
        {
          Device.IsEnabled = value;
          // Switching passes false to ApplyDevice while intensity changes pass true; the two
          // setters differ only in this argument.
          ApplyDevice(false);
        }
      }
    }

    /// <summary>
    /// Gets the actual flag if laser line is active.
    /// </summary>
    ///  /// <value>The actual value of laser line</value>
    public bool ActualIsEnabled
    {
      // Read straight from Device.ActualIsEnabled; setting IsEnabled does not write this value
      // here.
      get
      {
        return Device.ActualIsEnabled;
      }
    }

    /// <summary>
    /// Gets flag if laser line intensity.
    /// </summary>
    ///  /// <value>The intensity of laser line</value>
    public double Intensity
    {
      get
      {
        return Device.Intensity;
      }
      set
      {
        // The comparison is exact, so any difference in the double, however small, causes a write
        // and an ApplyDevice call.
        if (Device.Intensity != value)
        {
          Device.Intensity = value;
          ApplyDevice(true);
        }
      }
    }

    /// <summary>
    /// Gets flag if laser line intensity actual.
    /// </summary>
    ///  /// <value>The laser line intensity actual.</value>
    public double ActualIntensity
    {
      get
      {
        return Device.ActualIntensity;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [actual can switch on].
    /// </summary>
    ///  /// <value>
    /// 	<c>true</c> if [actual can switch on]; otherwise, <c>false</c>.
    /// </value>
    public bool ActualCanSwitchOn
    {
      get
      {
        return Device.ActualCanSwitchOn;
      }
    }

    #endregion
    #region Methods

    #region Laser Line Methods

    #region Initialize Information

    /// <summary>
    /// Initializes the light path button information.
    /// </summary>
    protected override void InitializeLightPathButtonInformation()
    {
      //LightPathButtonBehaviour
      LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OnOff;

      //ControlSource for LightPathButton
            LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LaserLineControl";

      // The icon source uses the same "assembly;type" form as the control source above.
      LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightLED");

      // The headline is a fixed English string, not taken from the localizer.
      LightPathButtonInformation.PopupHeadline = "Laser Line";
    }

    #endregion

    #endregion

    #endregion
  }
}
