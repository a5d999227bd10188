/*
 * Flattens a group of per-device parameter collections into two bindable lists: the device ids in
 * group order, and every parameter of every device as its own view model tagged with that device's
 * id.
 */
using System;
using System.Collections.ObjectModel;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class ParameterCollectionGroupViewModel : ViewModelBase
    {
        //--------------------------------------------------------------------
        private ObservableCollection<String> devices = new ObservableCollection<String>();
        private ObservableCollection<ParameterViewModel> parameters = new ObservableCollection<ParameterViewModel>();
        
        //--------------------------------------------------------------------
        public ParameterCollectionGroupViewModel()
        {
        }

        //--------------------------------------------------------------------
        public ObservableCollection<String> Devices
        {
            get { return (devices); }
        }

        //--------------------------------------------------------------------
        public ObservableCollection<ParameterViewModel> Parameters
        {
            get { return (parameters); }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="parameterCollectionGroup">The parameter collection group.</param>
        public void SetData(ParameterCollectionGroup parameterCollectionGroup)
        {
            // Nothing is cleared first, so a second call appends to the lists already filled; the
            // group must not be null, since foreach over null throws.
            foreach (ParameterCollection parameterCollection in parameterCollectionGroup)
            {
                String device = parameterCollection.Id.Id;
                
                // One entry per collection, so two collections with the same id give that id
                // twice.
                devices.Add(device);

                foreach (Parameter parameter in parameterCollection)
                {
                    ParameterViewModel parameterViewModel = new ParameterViewModel();

                    // Uses the overload's default, so every parameter created here has
                    // IsContextSensitive false.
                    parameterViewModel.SetData(device, parameter);

                    parameters.Add(parameterViewModel);
                }
            }
        }
    }
}
