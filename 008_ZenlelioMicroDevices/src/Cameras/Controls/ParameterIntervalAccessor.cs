/*
 * Exposes the step size of one camera parameter as text and as a number. It is read from the
 * device and refreshed when the ".Increment" parameter reports a new Value. Both properties are
 * announced together, and only when the text changes. If no ".Increment" parameter exists, the
 * text stays null.
 */
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    internal class ParameterIntervalAccessor : BasicAccessor
    {
        protected Camera device;
        protected string key;
        protected string interval;

        public ParameterIntervalAccessor(Camera device, string key)
        {
            this.device = device;
            this.key = key;

            Parameter incrementParameter = device.FindParameter(this.device.ComponentId, key + ".Increment", true);
            if (incrementParameter != null)
            {
                incrementParameter.PropertyChanged += new PropertyChangedEventHandler(parameter_PropertyChanged);
                Update();
            }
        }

        private void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                string newIncrement = device.GetExtraParameterInterval(key);

                // Comparing the text first avoids raising notifications when the step is reported
                // again unchanged.
                if (interval != newIncrement)
                {
                    interval = newIncrement;
                    OnPropertyChanged("Interval");
                    OnPropertyChanged("IntervalDouble");
                }
            }
        }

        public string Interval
        {
            get
            {
                return interval;
            }
        }

        public double IntervalDouble
        {
            get
            {
                // The default argument is 1, where the minimum and maximum accessors pass 0, so a
                // fallback step does not have zero size.
                return PropertyConverter.GetDoubleFromInvariantString(interval, 1);
            }
        }

        private void Update()
        {
            interval = device.GetExtraParameterInterval(key);
        }
    }
}
