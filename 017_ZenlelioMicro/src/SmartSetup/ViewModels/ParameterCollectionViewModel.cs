/*
 * Exposes one device's parameters for binding: the device id taken from the collection's id, and
 * one view model per parameter in collection order.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class ParameterCollectionViewModel : ViewModelBase
    {
        //--------------------------------------------------------------------
        private string device = string.Empty;
        private ObservableCollection<ParameterViewModel> parameters = new ObservableCollection<ParameterViewModel>();

        //--------------------------------------------------------------------
        public ParameterCollectionViewModel()
        {
        }

        //--------------------------------------------------------------------
        public string Device
        {
            get { return (device); }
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
        /// <param name="parameterCollection">The parameter collection.</param>
        public void SetData(ParameterCollection parameterCollection)
        {
            // Each call overwrites the device id, but the parameter list is not cleared, so
            // repeated calls append parameters while Device shows only the latest id.
            device = parameterCollection.Id.Id;

            foreach (Parameter parameter in parameterCollection)
            {
                ParameterViewModel parameterViewModel = new ParameterViewModel();

                // Each parameter view model carries the device id and keeps IsContextSensitive at
                // its default of false.
                parameterViewModel.SetData(device, parameter);

                parameters.Add(parameterViewModel);
            }
        }
    }
}
