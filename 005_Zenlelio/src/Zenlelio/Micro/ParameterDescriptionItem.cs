namespace Zenlelio.Micro
{
    /// <summary>
    /// Describes a single parameter provided to a catch block
    /// </summary>
    public class ParameterDescriptionItem
    {
        /// <summary>
        /// Initializes the parameter description item with a localized string description of the parameter and its values
        /// </summary>
        public ParameterDescriptionItem(string description1, object value1)
        {
            // Stored without validation; null description or value is kept as given.
            Description = description1;
            Value       = value1;
        }

        /// <summary>
        /// The localized description of the parameter
        /// </summary>
        public string Description
        {
            get { return description; }
            private set { description = value; }
        }
        private string description;


        /// <summary>
        /// The value of the thrown parameter
        /// </summary>
        public object Value
        {
            get { return value; }
            // Private setters keep the item unchanged after construction.
            private set { this.value = value; }
        }
        private object value;
    }
}
