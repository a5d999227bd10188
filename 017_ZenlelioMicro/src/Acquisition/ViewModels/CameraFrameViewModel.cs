/*
 * Concrete data grabber view model for camera frames. It ignores all setup property changes
 * because its handler is empty.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public class CameraFrameViewModel : DataGrabberViewModel
  {
    protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }
  }
}
