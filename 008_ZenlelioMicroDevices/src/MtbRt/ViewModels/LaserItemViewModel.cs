/*
 * Wraps one Laser for a list item and passes its enable state through, together with a wavelengths
 * text that callers set. Assigning Laser moves the PropertyChanged subscription from the old laser
 * to the new one and re-raises every property.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.MtbRt.ViewModels
{
  public class LaserItemViewModel : ViewModelBase
  {
    #region Members
    
    private Laser laser;
    private string wavelengths;

    #endregion

    #region Construction

    public LaserItemViewModel()
    {
      
    }

    #endregion

    #region Properties

    public Laser Laser
    {
      get { return laser; }
      set 
      {
        if (laser != value)
        {
          if (laser != null)
            laser.PropertyChanged -= Laser_PropertyChanged;
          
          laser = value;
          
          if (laser != null)
            laser.PropertyChanged += Laser_PropertyChanged;

          RaiseAllPropertiesChanged();
        }
      }
    }

    public string Wavelengths
    {
      get { return wavelengths; }
      set 
      {
        if (wavelengths != value)
        {
          wavelengths = value;
          OnPropertyChanged("Wavelengths");
        }
      }
    }

    /// <summary>
    /// False while no laser is assigned.
    /// </summary>
    public bool HasOnOff
    {
      get { return (laser != null && laser.Configuration.HasOnOff); }
    }

    /// <summary>
    /// The getter reports ActualIsEnabled, while the setter compares and writes the requested
    /// IsEnabled and then applies it to the hardware at once. Laser must be set before either is
    /// used.
    /// </summary>
    public bool IsEnabled
    {
      get { return laser.ActualIsEnabled; }
      set 
      {
        if(laser.IsEnabled != value) 
        {
          laser.IsEnabled = value;
          laser.Apply(); 
        }
      }
    }

    #endregion

    #region Handler

    /// <summary>
    /// Any property whose name contains IsEnabled, such as IsEnabled or ActualIsEnabled, re-raises
    /// IsEnabled.
    /// </summary>
    private void Laser_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName.Contains("IsEnabled")) 
      {
        OnPropertyChanged("IsEnabled");
      }
    }

    #endregion
  }
}
