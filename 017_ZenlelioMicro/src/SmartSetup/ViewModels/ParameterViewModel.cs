/*
 * Holds one device parameter as plain strings for display: device id, name, value and a
 * context-sensitive flag. Either SetData overload sets all four fields. The first reads name and
 * value from a Parameter once, at the time of the call. SetData raises no change notification, so
 * it should run before the view model is bound.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class ParameterViewModel : ViewModelBase
    {
        /// <summary>
        /// Before SetData runs, the strings are empty rather than null and the flag is false.
        /// </summary>
        private bool isContextSensitive;
        private string device = string.Empty;
        private string name = string.Empty;
        private string value = string.Empty;
        
        //--------------------------------------------------------------------
        public ParameterViewModel()
        {
        }

        //--------------------------------------------------------------------
        public string Device
        {
            get { return (device); }
        }

        //--------------------------------------------------------------------
        public string Name
        {
            get { return (name); }
        }

        //--------------------------------------------------------------------
        public string Value
        {
            get { return (value); }
        }

        //--------------------------------------------------------------------
        public bool IsContextSensitive
        {
            get { return (isContextSensitive); }
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void SetData(string device, Parameter parameter, bool isContextSensitive = false)
        {
            this.device = device;
            // Read once here; later changes on the Parameter object do not reach this view model
            // until SetData is called again.
            this.name = parameter.Name;
            this.value = parameter.Value;
            // Callers that leave out the last argument get false, as both parameter collection
            // view models do.
            this.isContextSensitive = isContextSensitive;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The parameter value.</param>
        public void SetData(string device, string name, string value, bool isContextSensitive = false)
        {
            // Takes the values as given, with no null check; a null name or value is stored and
            // shown as is.
            this.device = device;
            this.name = name;
            this.value = value;
            this.isContextSensitive = isContextSensitive;
        }
    }
}
