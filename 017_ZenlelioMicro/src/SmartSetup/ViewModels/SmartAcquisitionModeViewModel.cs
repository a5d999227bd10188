/*
 * Wraps a smart acquisition mode with a selection flag for list binding; both setters raise a
 * change notification only when the value actually changes.
 */
using System;
using System.Windows;

using Zenlelio.Micro;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class SmartAcquisitionModeViewModel : ViewModelBase
    {
        private SmartAcquisitionMode acquisitionMode;
        private bool isSelected;
        
        public SmartAcquisitionModeViewModel()
        {
        }
        //--------------------------------------------------------------------
        public SmartAcquisitionMode AcquisitionMode
        {
            get 
            { 
                return (acquisitionMode); 
            }
            set 
            {
                // Skipping equal assignments avoids redundant notifications and update loops
                // between bound controls.
                if (this.acquisitionMode != value)
                {
                    this.acquisitionMode = value;
                    this.OnPropertyChanged("AcquisitionMode");
                }
            }
        }
        
        //--------------------------------------------------------------------
        public String Name
        {
            // Reads through the current mode on each call, so AcquisitionMode must be set before
            // Name is bound; Name has no notification of its own.
            get { return (acquisitionMode.Name); }
        }
        
        //--------------------------------------------------------------------
        public Boolean IsSelected
        {
            get { return (isSelected); }
            set 
            {
                // Selection changes notify only on a real change, so a list can set IsSelected on
                // every item without flooding its bindings.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
