namespace Zenlelio.Micro {
    using System;
    using System.ComponentModel;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// Options represents a composition of three different options data stores.
    /// <para/>
    /// Application data (like a default startup color) are typically all readonly
    /// and are located in shared ProgramData. Therefore a regular user cannot modify
    /// this particular option.
    /// <para/>
    /// Workgroup data are shared within all users of a particular workgroup. These 
    /// are placed into all users shared ProgramData folder and are readonly, too
    /// (but only for default users)
    /// <para/>
    /// The third option stores the user preferred data (like window pinning states).
    /// This data is stored relative to a currently loaded workspace. 
    /// </summary>
    public sealed class Options : ServiceProxy<IOptionsService>, INotifyPropertyChanged {
        /// <summary>
        /// Name of options file
        /// </summary>
        public const string DefaultFileName = "Options.config";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even under concurrent first
        /// access. The lambda runs only on the first read of Instance. By then every static field
        /// of the class, including CreateDefaultService, has been assigned, so the constructor
        /// never sees a null factory.
        /// </summary>
        private static readonly Lazy<Options> lazy = new Lazy<Options>(() => new Options());

        #region Events
        /// <summary>
        /// Triggered when options will change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Options changed event. It is fired after options are loaded (Load triggers it).
        /// </summary>
        public event EventHandler OptionsChanged;
        #endregion // events

        #region Singleton
        /// <summary>
        /// Singleton property
        /// </summary>
        public static Options Instance { get { return lazy.Value; } }
        #endregion // Singleton

        /// <summary>
        /// Initializes a new instance of the <see cref="Options" /> class.
        /// </summary>
        private Options() : base(CreateDefaultService) { }

        #region Create the default service
        /// <summary>
        /// Create the default options service
        /// </summary>
        /// <returns>service</returns>
        private static Func<IService> CreateDefaultService = () => {
            // The factory resolves all three paths when it runs. The user file lies in whichever
            // workspace CurrentWorkspace yields at that moment, so the command line or the default
            // workspace decides where user options are read.
            OptionsService service = new OptionsService();
            // The application layer comes from the program resources folder. Save never takes this
            // path, so this class never writes it back.
            string appOptions = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramResources);
            appOptions = System.IO.Path.Combine(appOptions, DefaultFileName);
            string workgroupOptions = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupData), DefaultFileName);
            // Reading CurrentWorkspace here can create the DefaultWorkspace folder on disk as a
            // side effect.
            string localOptions = System.IO.Path.Combine(System.IO.Path.Combine(Workspace.CurrentWorkspace.Directory, DefaultFileName));
            // This Load raises OptionsChanged while the service is still inside the factory.
            // ServiceRegistered cannot have subscribed to it yet, so Options.OptionsChanged does
            // not see this first load.
            service.Load(appOptions, workgroupOptions, localOptions, true);
            return service;
        };
        #endregion // Create the default service

        #region Get all public interface of OptionsService

        #region Indexer
        /// <summary>
        /// Gets or sets the string with the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>option value</returns>
        public string this[string index] {
            get {
                // Passing null as the default makes a missing key read as null rather than as an
                // empty string.
                return this.GetValue(index, null);
            }
            set {
                // The indexer setter always writes the user layer.
                this.SetValue(index, value);
            }
        }
        #endregion // Indexer

        #region Get Options Item with priority of write (user -> workgroup -> app)

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public int GetValue(string name, int defaultValue) {
            // OptionCategory.All searches user, then workgroup, then application. The default is
            // used only when no layer has the key.
            return this.GetValue(OptionCategory.All, name, defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public int GetValue(OptionCategory optionCategory, string name, int defaultValue) {
            // The default is turned into text because lookups work on strings. When no layer holds
            // the key, that text comes back and is parsed into the number it started as.
            string sDefaultValue = Utilities.PropertyConverter.GetInvariantStringFromInt32(defaultValue);
            return Utilities.PropertyConverter.GetInt32FromString(this.GetValue(optionCategory, name, sDefaultValue), defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public bool GetValue(string name, bool defaultValue) {
            return this.GetValue(OptionCategory.All, name, defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public bool GetValue(OptionCategory optionCategory, string name, bool defaultValue) {
            // Booleans take the same round trip through text as the int overload.
            string sDefaultValue = Utilities.PropertyConverter.GetInvariantStringFromBoolean(defaultValue);
            return Utilities.PropertyConverter.GetBooleanFromString(this.GetValue(optionCategory, name, sDefaultValue), defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public double GetValue(string name, double defaultValue) {
            return this.GetValue(OptionCategory.All, name, defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public double GetValue(OptionCategory optionCategory, string name, double defaultValue) {
            // Reading uses the invariant-string parser to match the invariant formatting that the
            // double SetValue overloads write.
            string sDefaultValue = Utilities.PropertyConverter.GetInvariantStringFromDouble(defaultValue);
            return Utilities.PropertyConverter.GetDoubleFromInvariantString(this.GetValue(optionCategory, name, sDefaultValue), defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public string GetValue(string name, string defaultValue) {
            return this.GetValue(OptionCategory.All, name, defaultValue);
        }

        /// <summary>
        /// Gets the given item value with given default value if key is not found.
        /// It will be returned in the order of write priority (user -> workgroup -> app)
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>value</returns>
        public string GetValue(OptionCategory optionCategory, string name, string defaultValue) {
            // With the default OptionsService, keys match ignoring case, so "Color" and "COLOR"
            // name one option. A null or empty name throws.
            var svc = this.GetService();
            return svc.GetValue(optionCategory, name, defaultValue);
        }
        /// <summary>
        /// Gets the given item value of type int, bool, double or string through the overload of
        /// that type.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue) {
            object value;
            if (typeof(T) == typeof(bool)) {
                value = this.GetValue(name, (bool)(object)defaultValue);
            } else if (typeof(T) == typeof(int)) {
                value = this.GetValue(name, (int)(object)defaultValue);
            } else if (typeof(T) == typeof(double)) {
                value = this.GetValue(name, (double)(object)defaultValue);
            } else if (typeof(T) == typeof(string)) {
                value = this.GetValue(name, (string)(object)defaultValue);
            } else {
                throw new NotSupportedException(typeof(T).FullName);
            }
            return (T)value;
        }

        #endregion // Get Options Item with priority of write (user -> workgroup -> app)

        #region SetValue methods

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(string name, int value) {
            // Overloads without a category always write the user layer.
            this.SetValue(OptionCategory.User, name, Utilities.PropertyConverter.GetInvariantStringFromInt32(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(OptionCategory optionCategory, string name, int value) {
            // The default OptionsService writes only User and Workgroup. Application or All are
            // accepted and ignored without an error.
            this.SetValue(optionCategory, name, Utilities.PropertyConverter.GetInvariantStringFromInt32(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(string name, bool value) {
            this.SetValue(OptionCategory.User, name, Utilities.PropertyConverter.GetInvariantStringFromBoolean(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(OptionCategory optionCategory, string name, bool value) {
            this.SetValue(optionCategory, name, Utilities.PropertyConverter.GetInvariantStringFromBoolean(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(string name, double value) {
            this.SetValue(OptionCategory.User, name, Utilities.PropertyConverter.GetInvariantStringFromDouble(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(OptionCategory optionCategory, string name, double value) {
            this.SetValue(optionCategory, name, Utilities.PropertyConverter.GetInvariantStringFromDouble(value));
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(string name, string value) {
            this.SetValue(OptionCategory.User, name, value);
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(OptionCategory optionCategory, string name, string value) {
            var svc = this.GetService();
            // Setting a value does not persist it. The value stays in memory until Save is called
            // with file paths.
            svc.SetValue(optionCategory, name, value);
        }
        /// <summary>
        /// Sets the given item value of type int, bool, double or string through the overload of
        /// that type.
        /// </summary>
        public void SetValue<T>(string name, T value) {
            object boxed = value;
            if (boxed is bool) {
                this.SetValue(name, (bool)boxed);
            } else if (boxed is int) {
                this.SetValue(name, (int)boxed);
            } else if (boxed is double) {
                this.SetValue(name, (double)boxed);
            } else if (typeof(T) == typeof(string)) {
                this.SetValue(name, (string)boxed);
            } else {
                throw new NotSupportedException(typeof(T).FullName);
            }
        }

        #endregion // SetValue methods

        /// <summary>
        /// Load application and workgroup options
        /// </summary>
        /// <param name="applicationOptions">The application options.</param>
        /// <param name="workgroupOptions">The workgroup options.</param>
        /// <param name="localUserOptions">Local user with preffered setting stored in workspace</param>
        /// <param name="fireChanged">if set to <c>true</c> [fire changed].</param>
        public void Load(string applicationOptions, string workgroupOptions, string localUserOptions, bool fireChanged) {
            var svc = this.GetService();
            // Load replaces each layer from its file. A null or empty path leaves that layer's
            // current content untouched.
            svc.Load(applicationOptions, workgroupOptions, localUserOptions, fireChanged);
        }

        /// <summary>
        /// Save the options stored in the workgroup and user behind.
        /// </summary>
        /// <param name="workgroupOptions">The workgroup options.</param>
        /// <param name="localUserOptions">Local user with preffered setting stored in workspace</param>
        public void Save(string workgroupOptions, string localUserOptions) {
            var svc = this.GetService();
            // Only the workgroup and user layers are written. There is no parameter for the
            // application file.
            svc.Save(workgroupOptions, localUserOptions);
        }

        #endregion // iOptionsService

        #region Service Registered
        /// <summary>
        /// This operation is triggered after the service is changed (set or cleared)
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void ServiceRegistered(IOptionsService oldValue, IOptionsService newValue)
        {
            // The base class handles the change first, then the event handlers are moved.
            base.ServiceRegistered(oldValue, newValue);
            // Detaching from the old service first stops a replaced service from raising events
            // through this instance.
            if (oldValue != null) {
                oldValue.PropertyChanged -= this.OnPropertyChanged;
                oldValue.OptionsChanged -= this.OnOptionsChanged;
            }
            // A cleared service (null) leaves the Options events without a source until a new one
            // is registered.
            if (newValue != null) {
                newValue.PropertyChanged += this.OnPropertyChanged;
                newValue.OptionsChanged += this.OnOptionsChanged;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Service control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The sender passed on is the service, not this Options instance.
            if (this.PropertyChanged != null) {
                this.PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Handles the OptionsChanged event of the Service control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnOptionsChanged(object sender, EventArgs e) {
            // Same forwarding: subscribers see the service as sender.
            if (this.OptionsChanged != null) {
                this.OptionsChanged(sender, e);
            }
        }
        #endregion // Service Registered
    }
}
