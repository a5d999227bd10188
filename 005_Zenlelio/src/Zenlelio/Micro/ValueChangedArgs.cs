namespace Zenlelio.Micro {
    using System;

    /// <summary>
    /// ValueChangedArgs are used to communicate changes in central value
    /// namespaces like Initialization Settings or Options.
    /// </summary>
    public class ValueChangedArgs : EventArgs {
        /// <summary>
        /// Variable to hold value of section
        /// </summary>
        private string section;

        /// <summary>
        /// Variable to hold value of name
        /// </summary>
        private string name;

        #region ValueChangedArgs (constructor)
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChangedArgs" /> class.
        /// ValueChangedArgs are used whenever a central (static) value Set or Service
        /// is changed.
        /// </summary>
        /// <param name="section">section of changed setting</param>
        /// <param name="name">name of changed setting</param>
        public ValueChangedArgs(string section, string name) {
            // Both values are stored as given, and null is accepted for either.
            this.name = name;
            this.section = section;
        }
        #endregion // ValueChangedArgs (constructor)

        #region Section
        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>section of changed setting</value>
        public string Section {
            get {
                return this.section;
            }
            set {
                // Handlers of one event share a single args instance, so a change made here is
                // seen by every later handler.
                this.section = value;
            }
        }
        #endregion // Section

        #region Name
        /// <summary>
        /// Gets or sets the name of option property value.
        /// </summary>
        /// <value>name of changed setting</value>
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        #endregion // Name
    }
}
