/*
 * Stores a camera's settings as string values in a ParameterSlim-based collection. Each setting's
 * extra details (type, default, limits, step, label, tooltip, read-only and enabled flags, mode,
 * GUI hint, display order and choice list) are kept as sibling entries whose keys are the base key
 * plus a fixed extension. The static factories write the base value first and then its detail
 * entries through the Set... methods. Those methods add a detail entry quietly when the base
 * exists and otherwise go through SetValue. The getters read detail entries back with fixed
 * fallbacks when they are missing. Merge methods, dirty-flag tracking and XML serialization move
 * whole sets of entries between collections, and the typed properties at the end wrap single
 * well-known keys.
 */
namespace Zenlelio.Micro.Cameras
{
    using Zenlelio.Micro;
    using Devices;
    using Utilities;
    using Diagnostics;

    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Camera parameter collection
    /// </summary>
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {
        #region Public Methods

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, double value)
        {
            // Uses value as both the current value and the default, with no limits or step.
            // Example: key "Gain" with 2.5 gives a value entry "2.5", a type entry Double and a
            // default entry "2.5".
            CreateStandardParameter(parameters, key, value, value, null, null, null);
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value and default
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, double value, double? defaultValue)
        {
            // A null defaultValue skips the default entry entirely, so DefaultValue(key) later
            // returns an empty string and HasDefaultValue(key) returns false.
            CreateStandardParameter(parameters, key, value, defaultValue, null, null, null);
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value, min/max, increment
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters,
            string key, double value, double? min, double? max, double? increment)
        {
            // Passes value again as the default, so unlike the two-argument overload above, this
            // form always creates a default entry alongside the limits.
            CreateStandardParameter(parameters, key, value, value, min, max, increment);
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value, default, min/max, increment
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters,
            string key, double value, double? defaultValue, double? min, double? max, double? increment)
        {
            // The base entry must be written before any detail setter runs. Each Set... method
            // takes the quiet AddParameter path only when HasParameter(key) is already true.
            // Otherwise it falls through to SetValue, which logs a "did not exist" warning.
            // Invariant formatting keeps the stored text independent of the current culture.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromDouble(value));
            parameters.SetType(key, ParameterType.Double);
            // Each null argument simply leaves its entry out. Minimum, Maximum and Increment then
            // return an empty string, and typed properties such as MinAdjust read that with 0 as
            // their fallback.
            if (defaultValue != null)
            {
                parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromDouble(defaultValue.Value));
            }
            if (min != null)
            {
                parameters.SetMinimum(key, PropertyConverter.GetInvariantStringFromDouble(min.Value));
            }
            if (max != null)
            {
                parameters.SetMaximum(key, PropertyConverter.GetInvariantStringFromDouble(max.Value));
            }
            if (increment != null)
            {
                parameters.SetIncrement(key, PropertyConverter.GetInvariantStringFromDouble(increment.Value));
            }
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, Boolean value)
        {
            // For booleans create a default value as well
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromBoolean(value));
            parameters.SetType(key, ParameterType.Boolean);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromBoolean(value));
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, String value)
        {
            // The string is stored unconverted as both value and default. Because the base is
            // added first, SetDefaultValue takes its AddParameter path, which does no null check
            // on the value.
            parameters.AddParameter(key, value);
            parameters.SetType(key, ParameterType.String);
            parameters.SetDefaultValue(key, value);
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, Size value)
        {
            // Size, Rect and Point values are flattened to invariant text. The type entry written
            // next is what Type(key) later returns, so readers know which conversion to apply.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromSize(value));
            parameters.SetType(key, ParameterType.Size);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromSize(value));
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, Rect value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromRect(value));
            parameters.SetType(key, ParameterType.Rect);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromRect(value));
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, Point value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromPoint(value));
            parameters.SetType(key, ParameterType.Point);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromPoint(value));
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, int value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromInt32(value));
            parameters.SetType(key, ParameterType.Integer);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromInt32(value));
        }

        /// <summary>
        /// Create Parameter entry for standard parameter with value
        /// </summary>
        public static void CreateStandardParameter(CameraParameterCollection parameters, string key, int index,
            CameraItemCollection listItems)
        {
            // Stores the selected item's own Index property, not the position passed in. Example:
            // index 1 picking an item whose Index is 4 stores "4" as both the value and the
            // default. An index outside the list fails here, before any entry is written, because
            // the argument is evaluated first.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromInt32(listItems[index].Index));
            parameters.SetType(key, ParameterType.Integer);
            // The list is kept as the text from CameraItemCollection.ToString; ListItems turns it
            // back into a collection through FromString.
            parameters.SetListItems(key, listItems);
            parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromInt32(listItems[index].Index));
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, double value)
        {
            // Information parameters get a value, a type and a read-only entry set to true, but no
            // default, limits or list. HasDefaultValue(key) is therefore false for them, and
            // IsReadonly(key) is true.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromDouble(value));
            parameters.SetType(key, ParameterType.Double);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, Boolean value)
        {
            // Same shape as the double form: value, Boolean type, read-only flag, no default.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromBoolean(value));
            parameters.SetType(key, ParameterType.Boolean);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, String value)
        {
            // The string is stored unconverted; only the type and the read-only flag are added.
            parameters.AddParameter(key, value);
            parameters.SetType(key, ParameterType.String);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, Size value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromSize(value));
            parameters.SetType(key, ParameterType.Size);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, Rect value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromRect(value));
            parameters.SetType(key, ParameterType.Rect);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, Point value)
        {
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromPoint(value));
            parameters.SetType(key, ParameterType.Point);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Create Parameter entry for information parameter with value
        /// </summary>
        public static void CreateInformationParameter(CameraParameterCollection parameters, string key, int value)
        {
            // Integer form of the information parameter; no limits are written, so Minimum and
            // Maximum return empty strings for it.
            parameters.AddParameter(key, PropertyConverter.GetInvariantStringFromInt32(value));
            parameters.SetType(key, ParameterType.Integer);
            parameters.SetReadonly(key, true);
        }

        /// <summary>
        /// Generate the parameter key for the minimum value of property
        /// </summary>
        public static string GetMinKey(string key)
        {
            // A plain concatenation through GetGenericKey. A null or empty key yields an empty
            // string, which makes HasParameter throw ArgumentException in every getter and setter
            // that uses these derived keys.
            return GetGenericKey(key, MinKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the maximum value of property
        /// </summary>
        public static string GetMaxKey(string key)
        {
            return GetGenericKey(key, MaxKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the readonly value of property
        /// </summary>
        public static string GetReadonlyKey(string key)
        {
            return GetGenericKey(key, ReadonlyKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the mode value of property
        /// </summary>
        public static string GetModeKey(string key)
        {
            return GetGenericKey(key, ModeKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the tool tip value of property
        /// </summary>
        public static string GetToolTipKey(string key)
        {
            return GetGenericKey(key, ToolTipKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the type value of property
        /// </summary>
        public static string GetTypeKey(string key)
        {
            return GetGenericKey(key, TypeKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the GUI hint value of property
        /// </summary>
        public static string GetGuiHintKey(string key)
        {
            return GetGenericKey(key, GuiHintKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the Label value of property
        /// </summary>
        public static string GetLabelKey(string key)
        {
            return GetGenericKey(key, LabelKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the Increment value of property
        /// </summary>
        public static string GetIncrementKey(string key)
        {
            return GetGenericKey(key, IncrementKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the Enabled value of property
        /// </summary>
        public static string GetEnabledKey(string key)
        {
            return GetGenericKey(key, EnabledKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the Default value of property
        /// </summary>
        public static string GetDefaultKey(string key)
        {
            return GetGenericKey(key, DefaultKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the Display order of property
        /// </summary>
        public static string GetDisplayOrderKey(string key)
        {
            return GetGenericKey(key, DisplayOrderKeyExtension);
        }

        /// <summary>
        /// Generate the parameter key for the List items of property
        /// </summary>
        public static string GetListItemsKey(string key)
        {
            return GetGenericKey(key, ListItemsKeyExtension);
        }

        /// <summary>
        /// Get the base key from a meta key (e.g. "Binning" for "Binning.Min")
        /// </summary>
        public static string GetBaseKey(string key)
        {
            // Everything before the first dot is returned. Example: "A.B.C" gives "A", and a key
            // starting with a dot gives an empty string. A null key throws NullReferenceException
            // at Contains.
            if (key.Contains("."))
            {
                return key.Split('.')[0];
            }
            return key;
        }

        /// <summary>
        /// Parameter key for minimum property
        /// </summary>
        public static bool IsMinKey(string key)
        {
            // A plain suffix test: it is true for any key ending with the extension, whether or
            // not the base part exists in the collection. EndsWith(string) without a comparison
            // argument compares using the current culture.
            return key.EndsWith(MinKeyExtension);
        }

        /// <summary>
        /// Parameter key for maximum property
        /// </summary>
        public static bool IsMaxKey(string key)
        {
            return key.EndsWith(MaxKeyExtension);
        }

        /// <summary>
        /// Parameter key for readonly property
        /// </summary>
        public static bool IsReadonlyKey(string key)
        {
            // Same suffix rule as IsMinKey, applied to the read-only extension.
            return key.EndsWith(ReadonlyKeyExtension);
        }

        /// <summary>
        /// Parameter key for mode property
        /// </summary>
        public static bool IsModeKey(string key)
        {
            return key.EndsWith(ModeKeyExtension);
        }

        /// <summary>
        /// Parameter key for tooltip property
        /// </summary>
        public static bool IsToolTipKey(string key)
        {
            return key.EndsWith(ToolTipKeyExtension);
        }

        /// <summary>
        /// Parameter key for type property
        /// </summary>
        public static bool IsTypeKey(string key)
        {
            return key.EndsWith(TypeKeyExtension);
        }

        /// <summary>
        /// Parameter key for GUI hint property
        /// </summary>
        public static bool IsGuiHintKey(string key)
        {
            return key.EndsWith(GuiHintKeyExtension);
        }

        /// <summary>
        /// Parameter key for Label property
        /// </summary>
        public static bool IsLabelKey(string key)
        {
            return key.EndsWith(LabelKeyExtension);
        }

        /// <summary>
        /// Parameter key for Increment property
        /// </summary>
        public static bool IsIncrementKey(string key)
        {
            return key.EndsWith(IncrementKeyExtension);
        }

        /// <summary>
        /// Parameter key for Enabled property
        /// </summary>
        public static bool IsEnabledKey(string key)
        {
            return key.EndsWith(EnabledKeyExtension);
        }

        /// <summary>
        /// Parameter key for Default property
        /// </summary>
        public static bool IsDefaultKey(string key)
        {
            // Same suffix rule; it does not check that a matching base entry exists.
            return key.EndsWith(DefaultKeyExtension);
        }

        /// <summary>
        /// Parameter key for List items property
        /// </summary>
        public static bool IsListItemsKey(string key)
        {
            return key.EndsWith(ListItemsKeyExtension);
        }

        /// <summary>
        /// Parameter key for meta parameter
        /// </summary>
        public static bool IsMetaParameter(string key)
        {
            // Any dot marks a key as meta. A base key that itself contains a dot is therefore
            // treated as meta here, in IsReadonly's default and in GetBaseParameters.
            return key.Contains(".");
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets the value indicating whether the collection is frozen for write operations. When frozen, notifications are suppressed. Parameters can always be changed, no readonly error will occur.
        /// </summary>
        public new bool IsFrozen
        {
            get
            {
                return base.IsFrozen;
            }

            set
            {
                // Acts only on a real change, so assigning the current value again does nothing
                // and raises nothing.
                if (value != base.IsFrozen)
                {
                    base.IsFrozen = value;
                    // Freezing while any parameter is dirty clears every dirty flag and raises one
                    // Reset notification for the whole collection. Unfreezing, value false, does
                    // neither.
                    if (value && IsCollectionDirty)
                    {
                        ResetDirty();
                        this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the event routing is defined.
        /// - true: a change in a sub-item will result into an event of the aggregate collection
        /// - false: no change in a sub-item will result into an event of the aggregate collection
        /// Default parameter already implement the change event and pass it to the collection's OnChange.
        /// </summary>
        public new bool IsEventRoutingEnabled
        {
            get
            {
                return base.IsEventRoutingEnabled;
            }

            set
            {
                // There is no change check here. Every assignment of true while any parameter is
                // dirty clears all dirty flags and raises a Reset, even if routing was already on.
                base.IsEventRoutingEnabled = value;
                if (value && IsCollectionDirty)
                {
                    ResetDirty();
                    this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the collection contains one or more parameters which are dirty
        /// </summary>
        public bool IsCollectionDirty
        {
            get
            {
                // Scans the parameters in order and stops at the first dirty one, so the cost is
                // linear in the worst case. An empty collection reports false.
                foreach (var parameter in this)
                {
                    if (parameter.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determines whether the collection contains parameter with name key which is dirty.
        /// </summary>
        public bool IsDirty(string key)
        {
            // An unknown key reports false instead of throwing, so callers can probe any name.
            if (!Contains(key))
            {
                return false;
            }
            else
            {
                return this[key].IsDirty;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public CameraParameterCollection Clone()
        {
            // A new empty collection receives every parameter of this one through MergeParameters,
            // so the copy has the same base and meta entries.
            CameraParameterCollection cameraParameters = new CameraParameterCollection();
            cameraParameters.MergeParameters(this);
            return cameraParameters;
        }

        /// <summary>
        /// Copy parameters from another collection
        /// </summary>
        public void CopyFrom(CameraParameterCollection other)
        {
            // all existing parameters are removed...
            Clear();

            // A null source leaves this collection empty, because Clear has already run. Unlike
            // MergeParameters, no warning is logged for null.
            if (other != null)
            {
                foreach (var item in other)
                {
                    Merge(item);
                }
            }
        }

        /// <summary>
        /// Determines whether the collection contains a parameter with name key.
        /// </summary>
        /// <param name="name">the key of the parameter in parameter collection.</param>
        public bool HasParameter(string name)
        {
            // Null, empty or whitespace names throw ArgumentException rather than returning false.
            // Every getter and setter built on HasParameter, including IsAvailable, inherits this.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name");
            }
            return Find(name) != null;
        }

        /// <summary>
        /// Set parameter value in collection
        /// </summary>
        public void SetValue(string name, string value)
        {
            // The blank name is checked first, then the null value. An empty string value is
            // accepted.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name");
            }
            if (value == null)
            {
                throw new ArgumentException("value");
            }
            // A missing parameter is not an error here. A warning is logged, and the write below
            // still goes through Open, the same call AddParameter uses for new entries.
            if (!Contains(name))
            {
                log.WarnFormat("SetValue - parameter {0} did not exist, now defined with new value {1}", name, value);
            }

            // The base class's WritePreamble runs before every write made through SetValue.
            // AddParameter skips this step.
            WritePreamble();
            ParameterSlim parameter = Open(name);
            parameter.Value = value;
        }

        /// <summary>
        /// Set parameter value in collection even if the value is set as dirty
        /// </summary>
        public void SetValue(string name, string value, bool forceEvent)
        {
            SetValue(name, value);
            // With forceEvent true, the change notification is raised explicitly through
            // ForceParameterValueChanged after the assignment, whatever the assignment itself
            // raised. Find returns the parameter SetValue just wrote.
            if (forceEvent)
            {
                ParameterSlim parameter = Find(name);
                ForceParameterValueChanged(parameter);
            }
        }

        /// <summary>
        /// Serialize all parameters to an XML string.
        /// </summary>
        public string Serialize()
        {
            // The root element name "CameraParameterCollection" is what Deserialize checks to pick
            // the matching format.
            XStorage storage = new XStorage("CameraParameterCollection");
            SaveToXml(storage);
            return storage.ToString();
        }

        /// <summary>
        /// Deserialize parameters from an XML string.
        /// </summary>
        public void Deserialize(string xml)
        {
            // WritePreamble runs before the argument check, so it also runs for a blank string
            // that then throws.
            WritePreamble();

            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentException("XML string");
            }

            // Only two root names are handled. Any other root element leaves the collection
            // untouched, without an error or a log entry.
            XStorage storage = (XStorage)XStorage.Parse(xml);
            if (storage.Name == "CameraParameterCollection")
            {
                // The collection's own format is read by LoadFromXml. Unlike the branch below,
                // this branch does not call Clear first.
                LoadFromXml(storage);
            }
            else if (storage.Name == "Parameters")
            {
                // clear the current collection of parameters
                Clear();
                // the data is saved in a format as configManager does from 3.10
                IXStorage parameters = storage.GetElement("parameters");
                // Each parameter element under the parameters element supplies key and value
                // attributes. Only plain values are read, so types, limits and other details come
                // in only if they were saved as their own keyed entries.
                IXStorage[] parms = parameters.GetElements("parameter");
                string k, v;
                foreach (var item in parms)
                {
                    // A missing attribute becomes an empty string. The key is passed to
                    // AddParameter, which does no name check, unlike SetValue.
                    k = item.GetAttributeValue("key", String.Empty);
                    v = item.GetAttributeValue("value", string.Empty);
                    // AddParameter is used instead of SetValue, so no per-entry warning is logged
                    // and WritePreamble is not repeated for each entry.
                    AddParameter(k, v);
                }
            }
        }

        /// <summary>
        /// Add a parameter to the collection.
        /// </summary>
        public void AddParameter(string name, string value)
        {
            // No name or value checks and no WritePreamble, unlike SetValue. Open returns the
            // entry for the name, which SetValue also relies on for existing names, and the value
            // is then assigned. Adding an existing name therefore overwrites its value.
            ParameterSlim parameter = Open(name);
            parameter.Value = value;
        }

        /// <summary>
        /// Remove a parameter to the collection.
        /// </summary>
        public void RemoveParameter(string name)
        {
            // Only the named entry is removed; its meta entries stay unless they are removed
            // separately, as SetAvailable does. A blank name throws, with "key" as the message.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("key");
            }

            Remove(name);
        }

        /// <summary>
        /// Sets the IsDirty flag to false for all parameters.
        /// </summary>
        public void ResetDirty()
        {
            // Only clears each parameter's flag. This method raises no Reset itself; the IsFrozen
            // and IsEventRoutingEnabled setters raise one after calling it.
            foreach (var parameter in this)
            {
                parameter.IsDirty = false;
            }
        }

        /// <summary>
        /// Sets the IsDirty flag to false for parameter.
        /// </summary>
        public void ResetDirty(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("key");
            }

            // Unknown names are ignored silently, so Open below only ever reaches an existing
            // entry. A blank name still throws first.
            if (!Contains(name))
            {
                return;
            }

            ParameterSlim parameter = Open(name);
            parameter.IsDirty = false;
        }

        /// <summary>
        /// Merges the parameters of the collection provided into this collection.
        /// </summary>
        public void MergeParameters(CameraParameterCollection other)
        {
            // A null source logs a warning and returns with no change. Each item is passed to the
            // base Merge, new names included.
            if (other == null)
            {
                log.Warn("MergeParameters - argument is null");
                return;
            }

            foreach (var item in other)
            {
                this.Merge(item);
            }
        }

        /// <summary>
        /// merge existing parameters
        /// </summary>
        /// <param name="other"></param>
        public void MergeExistingParameters(CameraParameterCollection other)
        {
            if (other == null)
            {
                log.Warn("MergeExistingParameters - argument is null");
                return;
            }

            foreach (var item in other)
            {
                // Only names already present here are merged. Each unknown name logs a warning and
                // is skipped, so this method never adds entries.
                IParameter parameter = Find(item.Name);
                if (parameter != null)
                {
                    Merge(item);
                }
                else
                {
                    log.Warn("MergeExistingParameters - Parameter not existing:" + item.Name);
                }
            }
        }

        /// <summary>
        /// Merges the parameters of the collection provided into this collection.
        /// </summary>
        public void MergeDirtyParameters(CameraParameterCollection other)
        {
            if (other == null)
            {
                log.Warn("MergeDirtyParameters - argument is null");
                return;
            }

            foreach (var item in other)
            {
                // Clean parameters are skipped, so only values marked changed in the source flow
                // into this collection.
                if (item.IsDirty)
                {
                    Merge(item);
                }
            }
        }

        /// <summary>
        /// Merges the parameters of the collection provided into this collection.
        /// </summary>
        public void MergeParametersForceDirty(CameraParameterCollection other)
        {
            if (other == null)
            {
                log.Warn("MergeParametersForceDirty - argument is null");
                return;
            }

            foreach (var item in other)
            {
                // Only name and value are copied. Existing names go through SetValue with
                // forceEvent set to the source's dirty flag, so a dirty source parameter always
                // raises a change event here. New names are added quietly through AddParameter,
                // without a forced event. Example: a dirty "Gain"="3" in the source that already
                // exists here sets "3" and calls ForceParameterValueChanged.
                if (this.Contains(item.Name))
                {
                    SetValue(item.Name, item.Value, item.IsDirty);
                }
                else
                {
                    AddParameter(item.Name, item.Value);
                }
            }
        }

        /// <summary>
        /// Determines whether a specific GUI element is available or must not be added to the GUI.
        /// </summary>
        public bool IsAvailable(string key)
        {
            // Availability means only that the base entry exists. A blank key throws
            // ArgumentException through HasParameter.
            return HasParameter(key);
        }

        /// <summary>
        /// Determines whether a specific GUI element is available or must not be added to the GUI.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        /// <param name="available">True if its available; otherwise false (default: true).</param>
        public void SetAvailable(string key, bool available)
        {
            // Acts only when the requested state differs from the current one, so repeated calls
            // are no-ops.
            if (HasParameter(key) != available)
            {
                // Making a key available creates its base entry through the
                // CreateStandardParameter(this, key) form.
                if (available)
                {
                    // create corresponding entry
                    CreateStandardParameter(this, key);
                }
                else
                {
                    // remove all entries of this key
                    RemoveParameter(key);
                    // The base and each listed meta entry are removed by their derived keys.
                    // Afterwards IsAvailable returns false, and the meta getters return their
                    // fallbacks for this key.
                    RemoveParameter(GetMinKey(key));
                    RemoveParameter(GetMaxKey(key));
                    RemoveParameter(GetReadonlyKey(key));
                    RemoveParameter(GetModeKey(key));
                    RemoveParameter(GetToolTipKey(key));
                    RemoveParameter(GetTypeKey(key));
                    RemoveParameter(GetGuiHintKey(key));
                    RemoveParameter(GetLabelKey(key));
                    RemoveParameter(GetIncrementKey(key));
                    RemoveParameter(GetEnabledKey(key));
                    RemoveParameter(GetDefaultKey(key));
                    RemoveParameter(GetListItemsKey(key));
                    RemoveParameter(GetDisplayOrderKey(key));
                }
            }
        }

        /// <summary>
        /// Determines whether a specific GUI element has a default value defined
        /// </summary>
        public bool HasDefaultValue(string key)
        {
            // A blank key gives an empty default key, and HasParameter throws for it.
            return HasParameter(GetDefaultKey(key));
        }

        /// <summary>
        /// Remove the default value of a parameter
        /// </summary>
        public void RemoveDefaultValue(string key)
        {
            RemoveParameter(GetDefaultKey(key));
        }

        /// <summary>
        /// Gets the default value (empty if not available).
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public string DefaultValue(string key)
        {
            // A missing default gives an empty string, so callers cannot tell an absent default
            // from an empty one without HasDefaultValue.
            if (!HasParameter(GetDefaultKey(key)))
            {
                return string.Empty;
            }
            else
            {
                return Value(GetDefaultKey(key));
            }
        }

        /// <summary>
        /// Sets the default value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        /// <param name="defaultValue">The default value.</param>
        public void SetDefaultValue(string key, string defaultValue)
        {
            // The pattern is shared by every setter below. When the base exists and the meta entry
            // does not, the entry is added quietly. Otherwise SetValue runs: it updates an
            // existing meta entry, or, when the base is missing too, logs a warning and still
            // writes the meta entry. A null value throws only on the SetValue path.
            if (HasParameter(key) && !HasParameter(GetDefaultKey(key)))
            {
                AddParameter(GetDefaultKey(key), defaultValue);
            }
            else
            {
                SetValue(GetDefaultKey(key), defaultValue);
            }
        }

        /// <summary>
        /// Defines the display order (relative or absolute) for GUI elements in ascending order.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public int DisplayOrder(string key)
        {
            // A missing entry and unparsable text both return 0, so they cannot be told apart from
            // an explicit order of 0.
            string k = GetDisplayOrderKey(key);
            if (!HasParameter(k))
            {
                return 0;
            }
            else
            {
                return PropertyConverter.GetInt32FromString(Value(k), 0);
            }
        }

        /// <summary>
        /// Define the display order.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="order"></param>
        public void SetDisplayOrder(string key, int order)
        {
            string k = GetDisplayOrderKey(key);
            // Stored as invariant text, e.g. -3 becomes "-3", then written with the same
            // add-or-SetValue choice as the other setters.
            string v = PropertyConverter.GetInvariantStringFromInt32(order);
            if (HasParameter(key) && !HasParameter(k))
            {
                AddParameter(k, v);
            }
            else
            {
                SetValue(k, v);
            }
        }

        /// <summary>
        /// // Determines whether a specific GUI element is enabled and can be modified or else is disabled (greyed out) - since only the look of the GUI element is
        /// affected, its value can be read and programmatically modified, wether in enabled or disabled state.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public bool IsEnabled(string key)
        {
            // A parameter is enabled unless an entry says otherwise: a missing entry gives true,
            // and text that cannot be parsed also gives true through the fallback. Only a
            // parseable false disables it.
            return (!HasParameter(GetEnabledKey(key)) || PropertyConverter.GetBooleanFromString(Value(GetEnabledKey(key)), true));
        }

        /// <summary>
        /// Writes the enabled flag as invariant boolean text with the add-or-SetValue choice used
        /// by SetDefaultValue. The entry stays in place even when it is set back to true.
        /// </summary>
        public void SetEnabled(string key, bool enabled)
        {
            if (HasParameter(key) && !HasParameter(GetEnabledKey(key)))
            {
                AddParameter(GetEnabledKey(key), PropertyConverter.GetInvariantStringFromBoolean(enabled));
            }
            else
            {
                SetValue(GetEnabledKey(key), PropertyConverter.GetInvariantStringFromBoolean(enabled));
            }
        }

        /// <summary>
        /// Gets the GUI element to use to represent the parameter (UI hint).
        /// </summary>
        public GuiHintType GuiHint(string key)
        {
            // A missing or unparsable hint returns GuiHintType.Default.
            if (!HasParameter(GetGuiHintKey(key)))
            {
                return GuiHintType.Default;
            }
            else
            {
                return PropertyConverter.GetEnumFromString<GuiHintType>(Value(GetGuiHintKey(key)), GuiHintType.Default);
            }
        }

        /// <summary>
        /// Sets the GUI element to use to represent the parameter (UI hint).
        /// </summary>
        public void SetGuiHint(string key, GuiHintType guiHint)
        {
            if (HasParameter(key) && !HasParameter(GetGuiHintKey(key)))
            {
                AddParameter(GetGuiHintKey(key), PropertyConverter.GetInvariantStringFromEnum(guiHint));
            }
            else
            {
                SetValue(GetGuiHintKey(key), PropertyConverter.GetInvariantStringFromEnum(guiHint));
            }
        }

        /// <summary>
        /// Gets the increment use to change the parameter.
        /// </summary>
        public string Increment(string key)
        {
            // Returns an empty string when no step is stored; AdjustIncrement reads that with 0 as
            // its fallback.
            if (HasParameter(GetIncrementKey(key)))
            {
                return Value(GetIncrementKey(key));
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the increment use to change the parameter.
        /// </summary>
        public void SetIncrement(string key, string value)
        {
            if (HasParameter(key) && !HasParameter(GetIncrementKey(key)))
            {
                AddParameter(GetIncrementKey(key), value);
            }
            else
            {
                SetValue(GetIncrementKey(key), value);
            }
        }

        /// <summary>
        /// Gets the optional label (akin to 'Caption' in Microsoft world), use to represent the parameter in its GUI element.
        /// </summary>
        /// <summary>
        /// Gets the label for a parameter. In the case where a custom GUI is generated for the collection is will be used as (readonly) label
        /// for the parameter. If no label is found for the parameter the name will be used as fallback.
        /// </summary>
        public string Label(string key)
        {
            // Falls back to the key itself, so an unlabelled parameter is shown by its key. A
            // label entry holding an empty string returns that empty string, not the key.
            if (!HasParameter(GetLabelKey(key)))
            {
                return key;
            }
            else
            {
                return Value(GetLabelKey(key));
            }
        }

        /// <summary>
        /// Sets the optional label, use to represent the parameter in its GUI element.
        /// </summary>
        /// <param name="label"></param>
        public void SetLabel(string key, string label)
        {
            if (HasParameter(key) && !HasParameter(GetLabelKey(key)))
            {
                AddParameter(GetLabelKey(key), label);
            }
            else
            {
                SetValue(GetLabelKey(key), label);
            }
        }

        /// <summary>
        /// Sets the optional label, use to represent the parameter in its GUI element.
        /// </summary>
        public void SetLabelInSection(string key, string section, string label)
        {
            // Stores section and label joined by '|', e.g. "Exposure|Time". It uses the same meta
            // key as SetLabel, so each overwrites the other, and Label returns the joined text
            // unchanged.
            if (HasParameter(key) && !HasParameter(GetLabelKey(key)))
            {
                AddParameter(GetLabelKey(key), section + "|" + label);
            }
            else
            {
                SetValue(GetLabelKey(key), section + "|" + label);
            }
        }

        /// <summary>
        /// Gets the list items.
        /// </summary>
        public CameraItemCollection ListItems(string key)
        {
            // A missing list returns a fresh empty collection rather than null, so ListItemCount
            // gives 0.
            if (!HasParameter(GetListItemsKey(key)))
            {
                return new CameraItemCollection();
            }
            else
            {
                return CameraItemCollection.FromString(Value(GetListItemsKey(key)));
            }
        }

        /// <summary>
        /// Gets the number of the items in the item list of the key.
        /// </summary>
        public int ListItemCount(string key)
        {
            // Each call parses the stored text again. The three accessors below also parse on
            // every call, so a loop over the items should fetch ListItems once.
            return ListItems(key).Count;
        }

        /// <summary>
        /// Gets the item text of the list parameter controls from the display list items.
        /// </summary>
        public string ListItemDisplayText(string key, int listItemIndex)
        {
            // listItemIndex is a position in the parsed list, not the stored value.
            return ListItems(key)[listItemIndex].DisplayText;
        }

        /// <summary>
        /// Gets the item identifier of the list parameter controls from the display list items.
        /// </summary>
        public string ListItemIdentifier(string key, int listItemIndex)
        {
            return ListItems(key)[listItemIndex].Identifier;
        }

        /// <summary>
        /// Gets the item index of the list parameter controls from the display list items.
        /// </summary>
        public int ListItemIndex(string key, int listItemIndex)
        {
            // Returns the item's own Index, the number CreateStandardParameter stores as the
            // value. Example: the item at position 0 with Index 7 gives 7 here.
            return ListItems(key)[listItemIndex].Index;
        }

        /// <summary>
        /// Sets the list items.
        /// </summary>
        public void SetListItems(string key, CameraItemCollection items)
        {
            // The list is stored through items.ToString(), so a null items argument throws
            // NullReferenceException here before anything is written.
            if (HasParameter(key) && !HasParameter(GetListItemsKey(key)))
            {
                AddParameter(GetListItemsKey(key), items.ToString());
            }
            else
            {
                SetValue(GetListItemsKey(key), items.ToString());
            }
        }

        /// <summary>
        /// Gets the maximum value (empty if not available) either as integer value or enumeration value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public string Maximum(string key)
        {
            // Returns an empty string when no maximum is stored; MaxAdjust reads that with 0 as
            // its fallback.
            if (!HasParameter(GetMaxKey(key)))
            {
                return string.Empty;
            }
            else
            {
                return Value(GetMaxKey(key));
            }
        }

        /// <summary>
        /// Sets the maximum value either as integer value or enumeration value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        /// <param name="value">The value.</param>
        public void SetMaximum(string key, string value)
        {
            // Limits are stored as free text. Nothing checks that the minimum is below the maximum
            // or that the text matches the parameter's type.
            if (HasParameter(key) && !HasParameter(GetMaxKey(key)))
            {
                AddParameter(GetMaxKey(key), value);
            }
            else
            {
                SetValue(GetMaxKey(key), value);
            }
        }

        /// <summary>
        /// Gets the minimum value (empty if not available) either as integer value or enumeration value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public string Minimum(string key)
        {
            // Returns an empty string when no minimum is stored.
            if (!HasParameter(GetMinKey(key)))
            {
                return string.Empty;
            }
            else
            {
                return Value(GetMinKey(key));
            }
        }

        /// <summary>
        /// Sets the minimum value either as integer value or enumeration value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        /// <param name="value">The value.</param>
        public void SetMinimum(string key, string value)
        {
            if (HasParameter(key) && !HasParameter(GetMinKey(key)))
            {
                AddParameter(GetMinKey(key), value);
            }
            else
            {
                SetValue(GetMinKey(key), value);
            }
        }

        /// <summary>
        /// Gets the parameter mode (useful to separate between standard and advanced setting parameters) 
        /// to enable simpler filtering in consumer applications GUI.
        /// </summary>
        public ParameterMode Mode(string key)
        {
            // A missing or unparsable entry returns ParameterMode.Normal.
            if (!HasParameter(GetModeKey(key)))
            {
                return ParameterMode.Normal;
            }
            else
            {
                return PropertyConverter.GetEnumFromString<ParameterMode>(Value(GetModeKey(key)), ParameterMode.Normal);
            }
        }

        /// <summary>
        /// Sets the parameter mode (useful to separate between standard and advanced setting parameters) 
        /// to enable simpler filtering in consumer applications GUI.
        /// </summary>
        public void SetMode(string key, ParameterMode mode)
        {
            if (HasParameter(key) && !HasParameter(GetModeKey(key)))
            {
                AddParameter(GetModeKey(key), PropertyConverter.GetInvariantStringFromEnum<ParameterMode>(mode));
            }
            else
            {
                SetValue(GetModeKey(key), PropertyConverter.GetInvariantStringFromEnum(mode));
            }
        }

        /// <summary>
        /// Determines whether a specific GUI element is readonly and cannot be modified but its value can be read (showing
        /// the value wether in readonly or editable mode). A readonly element can not be modified, but the value can 
        /// programmatically be changed and is only affected by readonly mode in the UI.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        public bool IsReadonly(string key)
        {
            // The default readonly value depends on whether the parameter has a meta identifier or not (meta parameters are read-only by default, "normal" parameters are changeable).
            bool defaultValue = key.Contains(".");
            // Without an entry, the result comes from the dot test above. Example: "Gain" gives
            // false, and a key containing a dot gives true.
            if (!HasParameter(GetReadonlyKey(key)))
            {
                return defaultValue;
            }
            // Text that cannot be parsed falls back to the same dot-based default.
            return PropertyConverter.GetBooleanFromString(Value(GetReadonlyKey(key)), defaultValue);
        }

        /// <summary>
        /// Sets the readonly value.
        /// </summary>
        /// <param name="key">The parameters key; since this is a GUI parameter, often times its the parameter id in the collection.</param>
        /// <param name="value">The readonly value.</param>
        public void SetReadonly(string key, bool value)
        {
            // Besides direct callers, CreateInformationParameter uses this to set the flag to true
            // right after adding the base entry.
            if (HasParameter(key) && !HasParameter(GetReadonlyKey(key)))
            {
                AddParameter(GetReadonlyKey(key), PropertyConverter.GetInvariantStringFromBoolean(value));
            }
            else
            {
                SetValue(GetReadonlyKey(key), PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public string ToolTip(string key)
        {
            // Returns an empty string when no tooltip is stored.
            if (!HasParameter(GetToolTipKey(key)))
            {
                return string.Empty;
            }
            else
            {
                return Value(GetToolTipKey(key));
            }
        }

        /// <summary>
        /// Sets the tool tip.
        /// </summary>
        public void SetToolTip(string key, string tooltip)
        {
            if (HasParameter(key) && !HasParameter(GetToolTipKey(key)))
            {
                AddParameter(GetToolTipKey(key), tooltip);
            }
            else
            {
                SetValue(GetToolTipKey(key), tooltip);
            }
        }

        /// <summary>
        /// Gets the type of the parameter ("long", "double", "bool", "string").
        /// </summary>
        public ParameterType Type(string key)
        {
            // A missing or unparsable type entry means String. Parameters added by AddParameter
            // alone, such as those read from the Parameters XML format, therefore read as strings.
            if (!HasParameter(GetTypeKey(key)))
            {
                return ParameterType.String;
            }
            else
            {
                return PropertyConverter.GetEnumFromString<ParameterType>(Value(GetTypeKey(key)), ParameterType.String);
            }
        }

        /// <summary>
        /// Sets the type of the parameter ("long", "double", "bool", "string").
        /// </summary>
        public void SetType(string key, ParameterType type)
        {
            if (HasParameter(key) && !HasParameter(GetTypeKey(key)))
            {
                // The enum is stored as invariant text through GetInvariantStringFromEnum and
                // parsed back by Type with String as its fallback.
                AddParameter(GetTypeKey(key), PropertyConverter.GetInvariantStringFromEnum(type));
            }
            else
            {
                SetValue(GetTypeKey(key), PropertyConverter.GetInvariantStringFromEnum(type));
            }
        }

        /// <summary>
        /// Create a collection of parameters only and droop the "sub" parameters. The purpose of this is 
        /// to be able to write a INI file in a reasonable size.
        /// </summary>
        public CameraParameterCollection GetBaseParameters()
        {
            // Keeps only names without a dot and copies only their values. The result has no type,
            // default, limit or list entries, so all its getters return their fallbacks. Example:
            // "Gain", "Gain.X" and "Offset" give a collection with "Gain" and "Offset".
            CameraParameterCollection baseParameters = new CameraParameterCollection();

            foreach (var parameterName in GetParameterNames())
            {
                if (!parameterName.Contains("."))
                {
                    baseParameters.AddParameter(parameterName, Value(parameterName));
                }
            }

            return baseParameters;
        }

        #endregion Public Methods

        #region Methods

        /// <summary>
        /// Generic function for key (e.g. "GetMinKey", "GetGetKey" etc.)
        /// </summary>
        private static string GetGenericKey(string key, string extension)
        {
            // A null or empty key returns an empty string rather than the bare extension. Callers'
            // HasParameter then throws ArgumentException instead of matching an entry named by the
            // extension alone.
            if (!string.IsNullOrEmpty(key))
            {
                return key + extension;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Methods

        #region Standard camera parameter properties

        /// <summary>
        /// Gets a value indicating whether to abort on missed frames (bool)
        /// </summary>
        public bool AbortOnMissedFrames
        {
            // Parsed with false as the fallback passed to the converter; the setter writes
            // invariant text through SetValue, which warns and still writes if the key is missing.
            get { return PropertyConverter.GetBooleanFromString(Value(AbortOnMissedFramesParameterKey), false); }
            set { SetValue(AbortOnMissedFramesParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'AbortOnMissedFrames' will be created (bool)
        /// </summary>
        public bool HasAbortOnMissedFrames
        {
            // Setting this to false removes the value and all of its listed meta entries through
            // SetAvailable; setting it to true creates the base entry again.
            get { return IsAvailable(AbortOnMissedFramesParameterKey); }
            set { SetAvailable(AbortOnMissedFramesParameterKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'AbortOnMissedFrames' is enabled for use (bool)
        /// </summary>
        public bool IsAbortOnMissedFramesEnabled
        {
            // Reads and writes the enabled meta entry; with no entry present, the getter returns
            // true.
            get { return IsEnabled(AbortOnMissedFramesParameterKey); }
            set { SetEnabled(AbortOnMissedFramesParameterKey, value); }
        }

        /// <summary>
        /// Gets the adjust value (double)
        /// </summary>
        public double Adjust
        {
            get
            {
                // Read as invariant text with 0d as the fallback passed to the converter.
                return PropertyConverter.GetDoubleFromInvariantString(Value(AdjustParameterKey), 0d);
            }
            set
            {
                SetValue(AdjustParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Gets the adjust minimum value (double)
        /// </summary>
        public double MinAdjust
        {
            get
            {
                // With no minimum stored, Minimum returns an empty string, which reaches the
                // converter with 0d as the fallback.
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(AdjustParameterKey), 0d);
            }
            set
            {
                // SetMinimum adds the entry quietly when the Adjust base entry exists. Otherwise
                // it goes through SetValue and logs a warning.
                SetMinimum(AdjustParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Gets the adjust maximum value (double)
        /// </summary>
        public double MaxAdjust
        {
            get
            {
                // Same reading as MinAdjust, using the maximum entry.
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(AdjustParameterKey), 0d);
            }
            set
            {
                SetMaximum(AdjustParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Gets the adjust increment value (double)
        /// </summary>
        public double AdjustIncrement
        {
            get
            {
                // An empty string from Increment reaches the converter with 0d as the fallback.
                return PropertyConverter.GetDoubleFromInvariantString(Increment(AdjustParameterKey), 0d);
            }
            set
            {
                SetIncrement(AdjustParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'Adjust' will be created (bool)
        /// </summary>
        public bool HasAdjust
        {
            // Follows the same availability rule as HasAbortOnMissedFrames, keyed on
            // AdjustParameterKey.
            get { return IsAvailable(AdjustParameterKey); }
            set { SetAvailable(AdjustParameterKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'Adjust' is enabled for use (bool)
        /// </summary>
        public bool IsAdjustEnabled
        {
            get { return IsEnabled(AdjustParameterKey); }
            set { SetEnabled(AdjustParameterKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether to adjust the camera frame rate (bool)
        /// </summary>
        public bool AdjustFrameRate
        {
            // Parsed with false as the fallback. The matching HasAdjustFrameRate and
            // IsAdjustFrameRateEnabled properties follow the availability and enabled rules used
            // for the other keys.
            get { return PropertyConverter.GetBooleanFromString(Value(AdjustFrameRateParameterKey), false); }
            set { SetValue(AdjustFrameRateParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'AdjustFrameRate' will be created (bool)
        /// </summary>
        public bool HasAdjustFrameRate
        {
            get { return IsAvailable(AdjustFrameRateParameterKey); }
            set { SetAvailable(AdjustFrameRateParameterKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the control element for 'AdjustFrameRate' is enabled for use (bool)
        /// </summary>
        public bool IsAdjustFrameRateEnabled
        {
            get { return IsEnabled(AdjustFrameRateParameterKey); }
            set { SetEnabled(AdjustFrameRateParameterKey, value); }
        }

        /// <summary>
        /// Gets the analog gain value (double)
        /// </summary>
        public double AnalogGain
        {
            get
            {
                // Invariant double parsing with 0d as the fallback; the setter writes invariant
                // text through SetValue.
                return PropertyConverter.GetDoubleFromInvariantString(Value(AnalogGainParameterKey), 0d);
            }
            set
            {
                SetValue(AnalogGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Gets the analog gain minimum value (double)
        /// </summary>
        public double MinAnalogGain
        {
            get
            {
                // Reads the minimum meta entry of the analog gain key; a missing entry reaches the
                // converter as an empty string with 0d as the fallback.
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(AnalogGainParameterKey), 0d);
            }
            set
            {
                // Adds the minimum entry quietly when the analog gain base entry exists. Otherwise
                // SetValue logs a warning and still writes it.
                SetMinimum(AnalogGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        #endregion Standard camera parameter properties
    }
}
