/*
 * A part of a device's target parameters that the user switches on or off as a whole (a channel
 * of an incubation unit, the grid or filter of a structured illumination unit). It is active when
 * any of its parameter collections is; switching it sets every parameter of every collection. The
 * collections' IsActivated changes are passed on as its own, so that the subsettable view model
 * recomputes the device's activation state.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// A subset of a device's parameters with one activation switch.
    /// </summary>
    public class ParametersSubset : INotifyPropertyChanged
    {
        private readonly List<ParameterCollection> parameterCollections = new List<ParameterCollection>();

        public ParametersSubset(params ParameterCollection[] parameterCollections)
        {
            foreach (ParameterCollection parameterCollection in parameterCollections)
            {
                if (parameterCollection != null)
                {
                    this.parameterCollections.Add(parameterCollection);
                    parameterCollection.PropertyChanged += this.ParameterCollection_PropertyChanged;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<ParameterCollection> ParameterCollections
        {
            get { return this.parameterCollections; }
        }

        /// <summary>
        /// True when any parameter of the subset is activated; setting it (de)activates them all.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                foreach (ParameterCollection parameterCollection in this.parameterCollections)
                {
                    if (parameterCollection.IsActivated)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                foreach (ParameterCollection parameterCollection in this.parameterCollections)
                {
                    parameterCollection.IsActivated = value;
                }
            }
        }

        /// <summary>
        /// Detaches the subset from its collections and drops its own listeners.
        /// </summary>
        public void ClearAllEventHooks()
        {
            foreach (ParameterCollection parameterCollection in this.parameterCollections)
            {
                parameterCollection.PropertyChanged -= this.ParameterCollection_PropertyChanged;
            }

            this.PropertyChanged = null;
        }

        private void ParameterCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActivated")
            {
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsActivated"));
                }
            }
        }
    }
}
