/*
 * Provides the binding sources that the camera extra-parameter form attaches to its controls.
 * BasicAccessor records the dispatcher of the creating thread and raises PropertyChanged there,
 * posting it when the change comes from another thread. ParameterAccessor exposes one camera
 * parameter as a string Value: it reads the writable target parameter, or the actual parameter
 * when the target is missing or read-only, and it writes to the target and applies it on a
 * connected camera. ParameterViewModel watches the key's ".Enabled" parameter and republishes the
 * camera's enabled state as IsLabelEnabled and IsControlEnabled.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    class BasicAccessor : INotifyPropertyChanged
    {
        private Dispatcher creatingDispatcher;

        public BasicAccessor()
        {
            this.creatingDispatcher = Dispatcher.CurrentDispatcher;
        }

        protected Dispatcher CreatingDispatcher
        {
            get
            {
                return this.creatingDispatcher;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                // Notifications raised on another thread are posted asynchronously to the creating
                // thread. On the creating thread they are raised at once.
                if (Dispatcher.CurrentDispatcher != this.creatingDispatcher)
                {
                    this.creatingDispatcher.BeginInvoke(new ThreadStart (()=> 
                        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName))));
                }
                else
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }

    class ParameterAccessor : BasicAccessor
    {
        protected Camera device;
        protected string key;
        protected Parameter targetParameter, actualParameter;
        protected Parameter valueGetterParameter;

        public ParameterAccessor(Camera device, string key)
        {
            this.device = device;
            this.key = key;
            // The same key is looked up twice, with false and with true. The false result is the
            // write target, and the true result is the read source used when the target is missing
            // or read-only.
            this.targetParameter = this.device.FindParameter(this.device.ComponentId, this.key, false);
            this.actualParameter = this.device.FindParameter(this.device.ComponentId, this.key, true);
            this.SetValueGetterParameter();
            if (this.valueGetterParameter != null)
            {
                // Removing the handler before adding it leaves at most one subscription of this
                // handler.
                this.valueGetterParameter.PropertyChanged -= Parameter_PropertyChanged;
                this.valueGetterParameter.PropertyChanged += Parameter_PropertyChanged;
            }
        }

        public string Value
        {
            get
            {
                return this.valueGetterParameter.Value;
            }
            set
            {
                if (this.targetParameter != null)
                {
                    if (!this.targetParameter.IsReadOnly)
                    {
                        // Writing back an unchanged value is ignored, so the camera does not run a
                        // redundant Apply when a binding echoes the current value.
                        if (value != this.targetParameter.Value)
                        {
                            this.targetParameter.SetValue(value);
                            // While disconnected, the new value is only stored on the parameter.
                            if (this.device.IsConnected)
                            {
                                this.device.Apply();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called once from the constructor, before the change handler is attached, so an override
        /// decides which parameter is both read and watched.
        /// </summary>
        protected virtual void SetValueGetterParameter()
        {
            if (this.targetParameter == null || this.targetParameter.IsReadOnly)
            {
                this.valueGetterParameter = this.actualParameter;
            }
            else
            {
                this.valueGetterParameter = this.targetParameter;
            }
        }

        /// <summary>
        /// Only Value changes are forwarded, which makes bindings on Value re-read the parameter.
        /// </summary>
        protected virtual void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                this.OnPropertyChanged("Value");
            }
        }
    }

    class ParameterViewModel:BasicAccessor
    {
        Camera device;
        string key;

        public ParameterViewModel(Camera device, string key)
        {
            this.device = device;
            this.key = key;

            // Labels start enabled. The constructor then seeds both flags from the camera only
            // when an ".Enabled" parameter exists for the key.
            IsLabelEnabled = true;

            Parameter p = this.device.FindParameter(this.device.ComponentId, key + ".Enabled", true);

            if (p != null)
            {
                p.PropertyChanged += parameter_PropertyChanged;
                // Events are not raised here because no binding is attached yet. Bindings read the
                // seeded values when they are set.
                this.DoUpdate(false);
            }
        }

        public bool IsLabelEnabled
        {
            get;
            set;
        }

        public bool IsControlEnabled
        {
            get;
            set;
        }

        void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                this.DoUpdate(true);
            }
        }

        /// <summary>
        /// Both flags take the same value, from IsExtraParameterEnabled. Each one raises a
        /// notification only when it actually changes and raiseEvents is true.
        /// </summary>
        void DoUpdate(bool raiseEvents)
        {
            bool lastValue = this.device.IsExtraParameterEnabled(this.key);

            bool valueControl = lastValue;

            if (lastValue != IsLabelEnabled)
            {
                IsLabelEnabled = lastValue;
                if (raiseEvents)
                {
                    OnPropertyChanged("IsLabelEnabled");
                }
            }

            if (valueControl != IsControlEnabled)
            {
                IsControlEnabled = valueControl;
                if (raiseEvents)
                {
                    OnPropertyChanged("IsControlEnabled");
                }
            }

        }
    }

}
