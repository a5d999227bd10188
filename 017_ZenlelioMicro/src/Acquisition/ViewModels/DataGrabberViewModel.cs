/*
 * Base view model for a data grabber. It holds a DataGrabberSetup and keeps exactly one
 * subscription to that setup's PropertyChanged event, routing every change to the handler each
 * subclass supplies.
 */
using System.ComponentModel;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public abstract class DataGrabberViewModel : ViewModelBase
  {
    private DataGrabberSetup setup = null;
    public DataGrabberSetup Setup 
    { 
      get
      {
        return setup;
      } 
      set 
      {
        if (setup != null)
        {
          setup.PropertyChanged -= Setup_PropertyChanged;
        }
        setup = value;
        if (setup != null)
        {
          // Removing the handler before adding it keeps a single subscription, even if the same
          // setup is assigned twice.
          setup.PropertyChanged -= Setup_PropertyChanged;
          setup.PropertyChanged += Setup_PropertyChanged;
        }
      } 
    }

    protected abstract void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e);
  }
}
