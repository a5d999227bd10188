using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Parameter Objekt.
	/// </summary>
	[DebuggerDisplay("Parameter: Name = {Name}, Value = {Value}, Status = {Status}")]
	public class Parameter : IParameter, INotifyPropertyChanged, IFreezeEvents, IXPersistable
	{
		/// <summary>
		/// Shared instances for the Value and Status events raised by OnSetValue.
		/// </summary>
		private static readonly PropertyChangedEventArgs ValueEventArgs = new PropertyChangedEventArgs("Value");
		private static readonly PropertyChangedEventArgs StatusEventArgs = new PropertyChangedEventArgs("Status");

		private readonly string name;

		private bool isActivated;

		private bool isDirty;
		private bool isFrozen;
		private bool isReadOnly;

		private NameValuePairCollection metadata;
		private ParameterStatus status;
		private string value;

		private bool areEventsFrozen;

		#region constructors

		/// <summary>
		/// Initializes a new instance of the Parameter class.
		/// </summary>
		public Parameter()
		{
			// name is readonly, so every parameter created without a name stays "Unknown".
			name = "Unknown";
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		public Parameter(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name and string value.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		/// <param name="value">Value of type string.</param>
		public Parameter(string name, string value) : this(name)
		{
			this.value = value;
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name and Int32 value.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		/// <param name="value">Value of type Int32.</param>
		public Parameter(string name, int value) : this(name)
		{
			this.value = XmlConvert.ToString(value);
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name and Int64 value.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		/// <param name="value">Value of type Int64.</param>
		public Parameter(string name, long value) : this(name)
		{
			this.value = XmlConvert.ToString(value);
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name and double value.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		/// <param name="value">Value of type double.</param>
		public Parameter(string name, double value) : this(name)
		{
			// XmlConvert writes text that does not depend on the thread culture: 1.5 becomes "1.5"
			// even where the culture uses a decimal comma, and true becomes "true".
			this.value = XmlConvert.ToString(value);
		}

		/// <summary>
		/// Initializes a new instance of the Parameter class with specified name and Boolean value.
		/// </summary>
		/// <param name="name">Name of this parameter.</param>
		/// <param name="value">Value of type Boolean.</param>
		public Parameter(string name, bool value) : this(name)
		{
			this.value = XmlConvert.ToString(value);
		}

		#endregion

		#region events

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region properties

		/// <summary>
		/// Gets the unique name of this parameter with regard to the owning parameter collection.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets or sets a new value indicating the write protection status.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the read-only state is set; otherwise, <c>false</c>.
		/// </value>
		public bool IsReadOnly
		{
			get { return isReadOnly; }
			set
			{
				// Checked before WritePreamble, so assigning the current value on a frozen
				// parameter does not throw. IsActivated behaves the same way. Status and IsDirty
				// check the frozen state first and throw even when the value is unchanged.
				if (isReadOnly != value)
				{
					WritePreamble();
					isReadOnly = value;
					OnPropertyChanged("IsReadOnly");
				}
			}
		}

		/// <summary>
		/// Gets or sets a new value representing the data type of this parameter e.g. string, int…
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public string DataType
		{
			get { return GetMetadataValue("DataType"); }
			set { SetMetadataValue("DataType", value); }
		}

		/// <summary>
		/// Gets or sets a value representing a lossless string of the default value.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public string DefaultValue
		{
			get { return GetMetadataValue("DefaultValue"); }
			set { SetMetadataValue("DefaultValue", value); }
		}

		/// <summary>
		/// Gets or sets a value representing the maximum value this parameter can have if applicable.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public double? Maximum
		{
			get
			{
				string s = GetMetadataValue("Maximum");
				// Null when the entry is missing or holds null.
				return s == null ? null : XmlConvert.ToDouble(s);
			}
			set
			{
				// A null assignment is ignored and does not remove the stored entry; Minimum,
				// SmallChange and LargeChange behave the same way.
				if (value.HasValue)
				{
					// Stored via XmlConvert, so 0.5 is stored as "0.5" in any culture.
					SetMetadataValue("Maximum", value.Value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value representing the minimum value this parameter can have if applicable.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public double? Minimum
		{
			get
			{
				string s = GetMetadataValue("Minimum");
				return s == null ? null : XmlConvert.ToDouble(s);
			}
			set
			{
				if (value.HasValue)
				{
					SetMetadataValue("Minimum", value.Value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value representing the smallest change the creator of this parameter has considered useful.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public double? SmallChange
		{
			get
			{
				string s = GetMetadataValue("SmallChange");
				return s == null ? null : XmlConvert.ToDouble(s);
			}
			set
			{
				if (value.HasValue)
				{
					SetMetadataValue("SmallChange", value.Value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value representing the largest change the creator of this parameter has considered useful.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public double? LargeChange
		{
			get
			{
				string s = GetMetadataValue("LargeChange");
				return s == null ? null : XmlConvert.ToDouble(s);
			}
			set
			{
				if (value.HasValue)
				{
					SetMetadataValue("LargeChange", value.Value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value representing the hint that should be used to visualize this parameter.
		/// </summary>
		/// <remarks>
		/// This value is obtained from the parameter's metadata.
		/// </remarks>
		public string UserInterfaceHint
		{
			get { return GetMetadataValue("UserInterfaceHint"); }
			set { SetMetadataValue("UserInterfaceHint", value); }
		}

		/// <summary>
		/// Gets or sets a collection of additional metadata information describing this parameter.
		/// </summary>
		public NameValuePairCollection Metadata
		{
			get { return metadata; }
			set
			{
				// Replaces the whole collection and raises "Metadata". Single-entry changes
				// through SetMetadataValue raise the entry's own name instead.
				WritePreamble();
				metadata = value;
				OnPropertyChanged("Metadata");
			}
		}

		/// <summary>
		/// Gets or sets a new value representing the value of this parameter.
		/// </summary>
		public string Value
		{
			get { return value; }
			set { OnSetValue(value); }
		}

		/// <summary>
		/// Gets or sets the status of this parameter.
		/// </summary>
		public ParameterStatus Status
		{
			get { return status; }
			set
			{
				// Runs before the comparison, so a frozen parameter throws even for an unchanged
				// status.
				WritePreamble();
				if (status != value)
				{
					status = value;
					OnPropertyChanged("Status");
				}
			}
		}

		/// <summary>
		/// Indicate whether this parameter value was changed (that is, whether the Value property was changed) since last serialization.
		/// </summary>
		/// <value><c>true</c> if this parameter value has changed; <c>false</c> otherwise.</value>
		public bool IsDirty
		{
			get { return isDirty; }
			set
			{
				WritePreamble();
				if (isDirty != value)
				{
					isDirty = value;
					OnPropertyChanged("IsDirty");
				}
			}
		}

		/// <summary>
		/// Indicate whether this parameter is handled or not.
		/// </summary>
		/// <value><c>true</c> if this parameter is handled; <c>false</c> otherwise.</value>
		public bool IsActivated
		{
			get { return isActivated; }
			set
			{
				if (isActivated != value)
				{
					WritePreamble();
					isActivated = value;
					OnPropertyChanged("IsActivated");
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets the difference between two <see cref="Parameter"/> objects or <c>null</c> if the parameters are identical.
		/// </summary>
		/// <param name="oldParameter">The old parameter.</param>
		/// <param name="newParameter">The new parameter.</param>
		/// <returns>A new Parameter object representing the changes to be applied to old parameter to reach a state identical to new parameter
		/// or <c>null</c> if both parameters are identical.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This method is tested. Don't change.")]
		public static Parameter TryGetDifference(Parameter oldParameter, Parameter newParameter)
		{
			// Returns null when the value and the examined metadata match. Status and flags are
			// not compared. Only metadata present in newParameter is examined, so entries that
			// exist only in oldParameter never appear in the difference. newParameter.Metadata
			// must not be null.
			Parameter difference = null;

			// check our value first
			if (oldParameter.Value != newParameter.Value)
			{
				// The difference always carries the new value, even when only metadata differs.
				difference = new Parameter(newParameter.Name, newParameter.Value);
			}

			// see if any metadata changed
			foreach (NameValuePair newPair in newParameter.Metadata)
			{
				string newValue = newPair.Value;
				// HasMetadataValue is false for an entry whose value is null, so such an entry in
				// newParameter is always reported. For example, if old lacks "Unit" and new has
				// Unit="mm", the difference holds the new value plus Unit="mm".
				bool valueExists = oldParameter.HasMetadataValue(newPair.Name);
				bool isValueIdentical = valueExists && (oldParameter.GetMetadataValue(newPair.Name) == newValue);

				if (!isValueIdentical)
				{
					if (difference == null)
					{
						difference = new Parameter(newParameter.Name, newParameter.Value);
					}

					difference.SetMetadataValue(newPair.Name, newValue);
				}
			}

			return difference;
		}

		/// <summary>
		/// Gets or sets a new value representing the value of the metadata parameter with the given name.
		/// </summary>
		/// <param name="name">Name of metadata parameter.</param>
		/// <returns>Value of named metadata parameter or <c>null</c> if there is no metadata parameter with the given name.</returns>		
		public string this[string name]
		{
			get { return GetMetadataValue(name); }
			set { SetMetadataValue(name, value); }
		}

		/// <summary>
		/// Indicates whether the value, the status and all metadata parameters of the other parameter are identical to 
		/// the ones of this parameter.
		/// </summary>
		/// <param name="other">The <see cref="Parameter"/> to compare with.</param>
		/// <returns>True if this and other are identical; false otherwise.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "No way to reduce here.")]
		public bool IsEqualTo(Parameter other)
		{
			// Compares Value, Status and metadata only; Name, IsActivated, IsReadOnly and IsDirty
			// are ignored. Equal counts, plus every entry of this one found in other, imply the
			// same entry set as long as names are unique.
			bool isDifferent = false;
			bool differentMetadataCollections = ((this.Metadata == null) && (other.Metadata != null)) || ((this.Metadata != null) && (other.Metadata == null));
			bool bothMetadataCollectionsValid = (this.Metadata != null) && (other.Metadata != null);

			if (this.Value != other.Value       || 
				this.Status != other.Status     || 
				differentMetadataCollections    ||
				(bothMetadataCollectionsValid && (this.Metadata.Count != other.Metadata.Count)))
			{
				isDifferent = true;
			}
			else if (bothMetadataCollectionsValid)
			{
				foreach (NameValuePair pair in Metadata)
				{
					string metaValue;
					if (!other.TryGetMetadataValue(pair.Name, out metaValue))
					{
						isDifferent = true;
						break;
					}
					else
					{
						if (metaValue != pair.Value)
						{
							isDifferent = true;
							break;
						}
					}
				}
			}

			return !isDifferent;
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <typeparam name="T">The type of the value. Must be an enum type.</typeparam>
		/// <param name="value">The value that should be set. The value must be an enum.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "value-0", Justification = "Definitely documented. Bug in FxCop 1.36")]
		public void SetValue<T>(T value)
			where T : struct
		{
			// The struct constraint alone admits any value type, so the enum requirement is
			// checked at run time, before anything changes.
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException("Must be an enum", "value");
			}

			OnSetValue(PropertyConverter.GetInvariantStringFromEnum(value));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value that should be set, whereby the type of this value is converted to string.</param>
		/// <param name="status">The new status of this parameter.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "value-0", Justification = "Definitely documented. Bug in FxCop 1.36")]
		public void SetValue<T>(T value, ParameterStatus status)
			where T : struct
		{
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException("Must be an enum", "value");
			}

			OnSetValue(PropertyConverter.GetInvariantStringFromEnum(value), status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value that should be set, whereby the type of this value is converted to string.</param>
		public void SetValue(string value)
		{
			OnSetValue(value);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		public void SetValue(int value)
		{
			OnSetValue(XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		public void SetValue(long value)
		{
			OnSetValue(XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		public void SetValue(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				OnSetValue(XmlConvert.ToString(value));
				return;
			}

			OnSetValue(PropertyConverter.GetInvariantStringFromDouble(value));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		public void SetValue(bool value)
		{
			OnSetValue(XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		public void SetValue(DateTime value)
		{
			// RoundtripKind keeps DateTime.Kind: UTC ends in "Z", local time carries its offset,
			// and unspecified has neither. ToDateTimeValue parses with the same style, so Kind is
			// restored.
			OnSetValue(XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value that should be set, whereby the type of this value is converted to string.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(string value, ParameterStatus status)
		{
			OnSetValue(value, status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(int value, ParameterStatus status)
		{
			OnSetValue(XmlConvert.ToString(value), status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(long value, ParameterStatus status)
		{
			OnSetValue(XmlConvert.ToString(value), status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(double value, ParameterStatus status)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				OnSetValue(XmlConvert.ToString(value), status);
				return;
			}

			OnSetValue(PropertyConverter.GetInvariantStringFromDouble(value), status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(bool value, ParameterStatus status)
		{
			OnSetValue(XmlConvert.ToString(value), status);
		}

		/// <summary>
		/// Sets a new value representing the value of this parameter.
		/// </summary>
		/// <param name="value">The value of this parameter.</param>
		/// <param name="status">The new status of this parameter.</param>
		public void SetValue(DateTime value, ParameterStatus status)
		{
			OnSetValue(XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind), status);
		}

		/// <summary>
		/// Gets the value converted to System.Int32.
		/// </summary>
		/// <param name="defaultValue">The default value that is returned in case the underlying value could not be converted.</param>
		/// <returns>The parameter value as an Int32.</returns>
		public int ToInt32Value(int defaultValue = 0)
		{
			return PropertyConverter.GetInt32FromString(value, defaultValue);
		}

		/// <summary>
		/// Gets the value converted to System.Boolean.
		/// </summary>
		/// <param name="defaultValue">The default value that is returned in case the underlying value could not be converted.</param>
		/// <returns>The parameter value as a Boolean.</returns>
		public bool ToBooleanValue(bool defaultValue = false)
		{
			return PropertyConverter.GetBooleanFromString(value, defaultValue);
		}

		/// <summary>
		/// Gets the value converted to System.Int64.
		/// </summary>
		/// <param name="defaultValue">The default value that is returned in case the underlying value could not be converted.</param>
		/// <returns>The parameter value as a Int64.</returns>
		public long ToInt64Value(long defaultValue)
		{
			return PropertyConverter.GetInt64FromString(value, defaultValue);
		}

		/// <summary>
		/// Gets the value converted to System.String.
		/// </summary>
		/// <returns>The parameter value as a String.</returns>
		public string ToStringValue()
		{
			return value;
		}

		/// <summary>
		/// Gets the value converted to System.Double.
		/// </summary>
		/// <param name="defaultValue">The default value that is returned in case the underlying value could not be converted.</param>
		/// <returns>The parameter value as a Double.</returns>
		public double ToDoubleValue(double defaultValue = 0.0)
		{
			return PropertyConverter.GetDoubleFromInvariantString(value, defaultValue);
		}

		/// <summary>
		/// Gets the value converted to System.DateTime.
		/// </summary>
		/// <param name="defaultValue">The default value that is returned in case the underlying value could not be converted.</param>
		/// <returns>The parameter value as a DateTime.</returns>
		public DateTime ToDateTimeValue(DateTime defaultValue)
		{
			DateTime result;

			// A null or unparsable value returns defaultValue. Parsing does not depend on the
			// thread culture.
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture,
								  DateTimeStyles.RoundtripKind, out result))
			{
				return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// Clones this Parameter.
		/// </summary>
		/// <returns>The cloned parameter.</returns>
		public Parameter Clone()
		{
			// isActivated, value and status are copied into fields, so the new object raises no
			// events. IsReadOnly and IsDirty go through setters on an unfrozen instance that has
			// no listeners. The clone is never frozen, has no listeners and has events unfrozen,
			// whatever the source had.
			var newParameter = new Parameter(Name)
			    {
			        isActivated = IsActivated,
			        value = Value,
			        status = Status,
			        IsReadOnly = IsReadOnly,
			        IsDirty = IsDirty
			    };
            
			// Metadata stays null when the source has none.
			if (metadata != null)
			{
				newParameter.metadata = metadata.Clone();
			}

			return newParameter;
		}

		/// <summary>
		/// Freezes this object.
		/// </summary>
		/// <remarks>
		/// No values can be set after Freeze has been called. Neither values nor metadata information. In addition no change events are fired any more.
		/// </remarks>
		public void Freeze()
		{
			// This is one-way: nothing resets isFrozen. Afterwards WritePreamble throws and
			// OnPropertyChanged stays silent.
			isFrozen = true;
		}

		/// <summary>
		/// Copy the values into this object.
		/// </summary>
		/// <param name="other">The other <see cref="Parameter"/> object, containing the new values. Is not allowed to be <c>null</c>.</param>
		public void Merge(Parameter other)
		{
			Merge(other, true);
		}

		/// <summary>
		/// Gets the value for a given meta data value.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <returns>The value of the metadata. Returns <c>null</c> if no metadata parameter with the given name does not exist.</returns>
		public string GetMetadataValue(string name)
		{
			if (metadata == null)
			{
				return null;
			}

			// Linear search with an ordinal, case-sensitive name match. The first matching entry
			// wins, and an entry holding null cannot be told apart from a missing one.
			foreach (NameValuePair pair in metadata)
			{
				if (pair.Name == name)
				{
					return pair.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Indicates whether this parameter contains a metadata parameter with the given name.
		/// </summary>
		/// <param name="name">The name of the metadata.</param>
		/// <param name="value">The value of the metadata. Will be null if the metadata does not exist or if its value is null.</param>
		/// <returns>True if this parameter contains a metadata parameter with the given name; false otherwise.</returns>
		public bool TryGetMetadataValue(string name, out string value)
		{
			value = GetMetadataValue(name);
			// Returns false both for a missing entry and for one whose value is null.
			return value != null;
		}

		/// <summary>
		/// Indicate whether this parameter has a metadata parameter with the given name.
		/// </summary>
		/// <param name="name">The name of the metadata parameter.</param>
		/// <returns>True if this parameter has a metadata parameter with the given name; false otherwise.</returns>
		public bool HasMetadataValue(string name)
		{
			return GetMetadataValue(name) != null;
		}

		/// <summary>
		/// Gets the value for a given meta data value converted to a Double.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <param name="defaultValue">The default value that is returned in case the parameter could not be found or the value could not be converted.</param>
		/// <returns>The value of the metadata converted to a double.</returns>
		public double GetMetadataValue(string name, double defaultValue)
		{
			string s = GetMetadataValue(name);

			if (s != null)
			{
				return PropertyConverter.GetDoubleFromInvariantString(s, defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets the value for a given meta data value converted to a string.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <param name="defaultValue">The default value that is returned in case the parameter could not be found or the value could not be converted.</param>
		/// <returns>The value of the metadata converted to a String.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "false positive")]
		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		public string GetMetadataValue(string name, string defaultValue)
		{
			string s = GetMetadataValue(name);
			// An entry holding null also yields defaultValue.
			return s ?? defaultValue;
		}

		/// <summary>
		/// Gets the value for a given meta data value converted to a Int32.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <param name="defaultValue">The default value that is returned in case the parameter could not be found or the value could not be converted.</param>
		/// <returns>The value of the metadata converted to an Int32.</returns>
		public int GetMetadataValue(string name, int defaultValue)
		{
			string s = GetMetadataValue(name);

			if (s != null)
			{
				return PropertyConverter.GetInt32FromString(s, defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets the value for a given meta data value converted to a Int64.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <param name="defaultValue">The default value that is returned in case the parameter could not be found or the value could not be converted.</param>
		/// <returns>The value of the metadata converted to an Int64.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "false positive")]
		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		public long GetMetadataValue(string name, long defaultValue)
		{
			string s = GetMetadataValue(name);

			if (s != null)
			{
				return PropertyConverter.GetInt64FromString(s, defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets the value for a given metadata value converted to a Boolean.
		/// </summary>
		/// <param name="name">The name of the metadata parameter.</param>
		/// <param name="defaultValue">The default value that is returned in case the parameter could not be found or the value could not be converted.</param>
		/// <returns>The value of the metadata converted to a Boolean.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "false positive")]
		[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		public bool GetMetadataValue(string name, bool defaultValue)
		{
			string s = GetMetadataValue(name);

			if (s != null)
			{
				return PropertyConverter.GetBooleanFromString(s, defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// See IXPersistable
		/// </summary>
		/// <param name="st"></param>
		public void LoadFromXml(IXStorage st)
		{
			string value = "";
			// The value comes from the child elements' XML when there are any, otherwise from the
			// element text. Both paths use the Value setter, so a changed value marks the
			// parameter dirty, and on a frozen parameter it throws.
			if (st.HasElements)
			{
				StringBuilder sb = new StringBuilder();
				foreach (IXStorage store in st.GetElements())
				{
					sb.Append(store.Xml);
				}
				value = sb.ToString();
				this.Value = value;
			}
			else
			{
				value = st.Value;
				this.Value = value;
			}

			// Every attribute other than IsActivated, IsReadOnly and Status becomes metadata. A
			// metadata entry with one of those three names is therefore read back as the flag or
			// the status, not as metadata. Attributes that are absent leave the current flags and
			// status as they were, so loading into a used parameter does not reset them.
			foreach (string name in st.GetAttributeNames())
			{
				string localName = name;
				switch (localName)
				{
					case "IsActivated":
						IsActivated = st.GetAttributeValue("IsActivated", IsActivated);
						break;
					case "IsReadOnly":
						IsReadOnly = st.GetAttributeValue(name, IsReadOnly);
						break;
					// Unrecognised status text maps to Unknown.
					case "Status":
						{
							string statusString = st.GetAttributeValue(name, null);
							if (statusString != null)
							{
								this.Status = StringToStatus(statusString);
							}
							break;
						}
					default:
						value = st.GetAttributeValue(name, String.Empty);
						SetMetadataValue(name, value);
						break;
				}
			}
		}

		/// <summary>
		/// See IXPersistable
		/// </summary>
		/// <param name="st"></param>
		public void SaveToXml(IXStorage st)
		{

			// Unknown is not written. Because a missing attribute leaves the status untouched on
			// load, Unknown only round-trips into a parameter whose status is already Unknown.
			if (status != ParameterStatus.Unknown)
			{
				st.SetAttributeValue("Status", StatusToString(Status));
			}

			// Outside a full save, false flags are left out; a fresh parameter already holds
			// false.
			if (st.IsFullSave || isActivated)
			{
				st.SetAttributeValue("IsActivated", IsActivated);
			}

			if (st.IsFullSave || IsReadOnly)
			{
				st.SetAttributeValue("IsReadOnly", IsReadOnly);
			}

			if (metadata != null)
			{
				foreach (NameValuePair pair in metadata)
				{
					st.SetAttributeValue(pair.Name, pair.Value);
				}
			}
            // Existing child nodes are cleared unless the text of UserState contains "keepNodes".
            // The ToString of any object is checked here, not only of a UserState.
            if (st.UserState == null || !st.UserState.ToString().Contains("keepNodes"))
            {
                st.RemoveNodes();
            }

			// A value starting with "<" is written as child XML, and LoadFromXml reads it back by
			// joining the child elements. The single <t> root lets several sibling elements parse
			// as one document; for example, "<a/><b/>" becomes "<t><a/><b/></t>".
			if ((this.Value != null) && (this.Value.StartsWith("<", StringComparison.Ordinal)))
			{
                // Child nodes are cleared here even when "keepNodes" was requested, so an XML
                // value always replaces what was there.
                st.RemoveNodes();
                IXStorage nodes = XStorage.Parse(string.Format(CultureInfo.InvariantCulture, "<t>{0}</t>", this.Value));
                st.MergeAddXmlContent(nodes);
            }
			else
			{
				st.SetValue(this.Value);
			}
		}

		/// <summary>
		/// Sets the value for a given meta data.
		/// </summary>
		/// <param name="name">The name of the meta data parameter.</param>
		/// <param name="value">The new value.</param>
		public void SetMetadataValue(string name, double value)
		{
			// XmlConvert keeps the text the same in every culture; for example, 0.1 is stored as
			// "0.1".
			SetMetadataValue(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets the value for a given metadata.
		/// </summary>
		/// <param name="name">The name of the metadata parameter.</param>
		/// <param name="value">The new value.</param>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "value-0", Justification = "Definitely documented. Bug in FxCop 1.36")]
		public void SetMetadataValue(string name, bool value)
		{
			SetMetadataValue(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets the value for a given metadata.
		/// </summary>
		/// <param name="name">The name of the metadata parameter.</param>
		/// <param name="value">The new value.</param>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "value-0", Justification = "Definitely documented. Bug in FxCop 1.36")]
		public void SetMetadataValue(string name, int value)
		{
			SetMetadataValue(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Sets the value for a given metadata.
		/// </summary>
		/// <param name="name">The name of the metadata parameter.</param>
		/// <param name="value">The new value converted to a string.</param>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "false positive")]
		public void SetMetadataValue(string name, string value)
		{
			// Runs before any comparison, so a frozen parameter throws even for an unchanged
			// value. The collection is created on first write.
			WritePreamble();

			if (metadata == null)
			{
				metadata = new NameValuePairCollection();
			}

		    foreach (NameValuePair pair in metadata)
			{
				if (pair.Name == name)
				{
					if (value != pair.Value)
					{
						// The change event carries the metadata name, not "Metadata".
						pair.Value = value;
						isDirty = true;
						OnPropertyChanged(pair.Name);
					}

					return;
				}
			}

			// Unknown names are appended and known names are updated in place, so names stay
			// unique as long as entries are added only through this method.
			metadata.Add(new NameValuePair(name, value));
            OnPropertyChanged(name);
		}

		#region IFreezeEvents Members

		/// <summary>
		/// Indicates whether the later occuring events should be blocked or not. This method may prevent events temporarily from
		/// being fired. Setting freeze to true will as a result have two basic outcomes. One, previously raised events will be 
		/// passed on normally. Two, all events that will occur after the method has been called are blocked until the
		/// method is called a second time with <c>false</c> as its parameter argument.
		/// </summary>
		/// <param name="freeze">The indicator for events blocking equals true if further events should be blocked until the next
		/// call of this method.</param>
		/// <returns>Indicates whether this method call enabled or disabled further events. True means events should be blocked from this
		/// point on.</returns>
		public bool FreezeEvents(bool freeze)
		{
			// Returns the previous state so callers can restore it, e.g. var was =
			// FreezeEvents(true); ...; FreezeEvents(was). Calls do not nest or count.
			bool isPreviouslyFrozen = areEventsFrozen;
			areEventsFrozen = freeze;

			return isPreviouslyFrozen;
		}

		#endregion

		#region IParameter implementation

		/// <summary>
		/// See <see cref="IParameter.Merge"/>.
		/// </summary>
		/// <param name="other">The other <see cref="IParameter"/> object, containing the new values. Is not allowed to be <c>null</c>.</param>
		void IParameter.Merge(IParameter other)
		{
			// A null argument, or any IParameter that is not a Parameter, is ignored without
			// error.
			Parameter otherParam = other as Parameter;

			if (otherParam != null)
			{
				Merge(otherParam);
			}
		}

		/// <summary>
		/// See <see cref="IParameter.Clone"/>.
		/// </summary>
		/// <returns>See <see cref="IParameter.Clone"/>.</returns>
		IParameter IParameter.Clone()
		{
			return Clone();
		}

		#endregion

		/// <summary>
		/// Internal merge method with the option to overwrite the dirty field.
		/// </summary>
		/// <param name="other">The other parameter containing the new values.</param>
		/// <param name="isDirtyIncluded">Indicates whether the dirty field must be overwritten or not.</param>
		internal void Merge(Parameter other, bool isDirtyIncluded)
		{
			// Value is assigned before IsDirty because the Value setter marks the parameter dirty.
			// The IsDirty assignment below decides the final flag.
			Value = other.Value;
			IsActivated = other.IsActivated;
			// The Status setter always runs WritePreamble, so merging into a frozen parameter
			// throws here even when nothing differs.
			Status = other.Status;
			IsReadOnly = other.IsReadOnly;

			if (isDirtyIncluded)
			{
				IsDirty = other.IsDirty;
			}
			else
			{
				IsDirty = true;
			}

			// Metadata is only added or updated; entries missing from other are kept. A changed
			// existing entry sets isDirty again after the assignment above.
			if (other.metadata != null)
			{
				foreach (NameValuePair pair in other.metadata)
				{
					SetMetadataValue(pair.Name, pair.Value);
				}
			}
		}

		/// <summary>
		/// Löst das PropertyChanged-Ereignis aus.
		/// </summary>
		/// <param name="name">Eigenschaftsname bzw. Name des Forward-Objekts für die Änderung</param>
		protected void OnPropertyChanged(string name)
		{
			// While the parameter or its events are frozen, events are dropped, not queued.
			if (isFrozen || areEventsFrozen || (PropertyChanged == null))
			{
				return;
			}

			PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Is called if the value is changed. Sets the value and raises the PropertyChanged event.
		/// </summary>
		/// <param name="value">The new value.</param>
		protected void OnSetValue(string value)
		{
			// The comparison comes before WritePreamble, so assigning the current value to a
			// frozen parameter does nothing instead of throwing. The dirty flag is set on the
			// field directly, so no IsDirty change event is raised.
			if (this.value != value)
			{
				WritePreamble();
				this.value = value;
				isDirty = true;
				if (PropertyChanged != null && !areEventsFrozen)
				{
					PropertyChanged(this, ValueEventArgs); 
				}
			}
		}

		/// <summary>
		/// Is called when the value or the status should be changed. Sets the values and raises the PropertyChanged event.
		/// </summary>
		/// <param name="value">The new value.</param>
		/// <param name="status">The new status of this parameter.</param>
		protected void OnSetValue(string value, ParameterStatus status)
		{
		    // Dirty is marked whenever either the value or the status changes. When both change,
		    // the Value event is raised before the Status event.
		    if ((this.value == value) && (this.status == status))
		    {
                return;
		    }

		    WritePreamble();
		    isDirty = true;

		    if (this.value != value)
		    {
		        this.value = value;
		        if (PropertyChanged != null && !areEventsFrozen)
		        {
		            PropertyChanged(this, ValueEventArgs);
		        }
		    }

		    if (this.status != status)
		    {
		        this.status = status;
		        if (PropertyChanged != null && !areEventsFrozen)
		        {
		            PropertyChanged(this, StatusEventArgs);
		        }
		    }
		}

		/// <summary>
		/// The XML text is fixed by these literals, independent of the enum member names. Any other
		/// member is written as "Unknown".
		/// </summary>
		private static string StatusToString(ParameterStatus value)
		{
			switch (value)
			{
				case ParameterStatus.Pending:
					return "Pending";
				case ParameterStatus.Valid:
					return "Valid";
				case ParameterStatus.SuperValid:
					return "SuperValid";
				default:
					return "Unknown";
			}
		}

		private static ParameterStatus StringToStatus(string value)
		{
			// The match is case-sensitive, so "valid" maps to Unknown.
			switch (value)
			{
				case "Pending":
					return ParameterStatus.Pending;
				case "Valid":
					return ParameterStatus.Valid;
				case "SuperValid":
					return ParameterStatus.SuperValid;
				default:
					return ParameterStatus.Unknown;
			}
		}

		/// <summary>
		/// Prepares object write.
		/// </summary>
        /// <remarks>
        /// prüft, ob Frozen objekt Änderungen geschrieben werden – dann Fehlermeldung (InvalidOperation...Cannot modify frozen object).
        /// </remarks>
        private void WritePreamble()
        {
            if (isFrozen)
            {
                throw new InvalidOperationException("Cannot modify frozen object");
            }
        }
    }
}
