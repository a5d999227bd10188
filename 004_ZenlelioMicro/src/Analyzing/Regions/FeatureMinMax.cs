/*
 * A single filter condition on one measured feature, optionally tied to an image channel and
 * component. The condition has a lower and an upper bound, and each bound can be switched on or
 * off. SetValue widens the bounds from sample values. GenerateCode turns the bound into a script
 * comparison. ModificationCount counts real changes to the bounds and flags. LoadFromXml and
 * SaveToXml persist the condition, and they carry along any unrecognised XML elements in a private
 * storage object. Reset, or a new instance, puts the bounds into an "unset" state in which Minimum
 * is greater than Maximum.
 */
using System;
using System.ServiceModel;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Graphics;
using System.Globalization;
using Zenlelio.Micro.Base;

namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// Description of FeatureMinMax.
	/// </summary>
	[Serializable]
	public class FeatureMinMax : BindableObject, IEquatable<FeatureMinMax>, IXPersistable
	{
		#region constants
		/// <summary>
		/// Together with InitializeMinimum this builds the unset state: Minimum starts at 1e-50 and
		/// Maximum at 0, so Minimum &gt; Maximum, and SetValue treats that as "no value seen yet".
		/// </summary>
		private const double Epsi = 1e-50;
		public const double InitializeMinimum = 0;
		public const double InitializeMaximum = 1e-50;
		#endregion

		#region properties
		public string Name
		{
			get;
			set;
		}
		public string Expression
		{
			get;
			set;
		}
		public bool IsUserDefined
		{
			get;
			set;
		}
		public string ImageChannelName
		{
			get
			{
				return _imageChannelName;
			}
			private set
			{
				_imageChannelName = value;
				OnPropertyChanged("ImageChannelName");
			}
		}
		public bool HasImageChannel
		{
			get
			{
				return !String.IsNullOrEmpty(this.ImageChannelName);
			}
		}
		public string NameWithChannel
		{
			get
			{
				if (this.HasImageChannel) {
					return String.Format("{0}({1}{2})", Name, this.ImageChannelName, this.ImageComponent);
				} else {
					return String.Format("{0}", Name);
				}
			}
		}
		/// <summary>
		/// For a feature without a channel, the getter looks up "Feature_" + Name and falls back to
		/// the cached value. For a channel feature, it appends the intensity suffix to the
		/// localized name and uses the result as a format string, with {0} as the channel name and
		/// {1} as the localized component or empty. It then removes every comma and trims. The
		/// getter overwrites the cached value on each read whenever Name is not empty.
		/// </summary>
		public string NameLocalized
		{
			get
			{
    			if (!String.IsNullOrEmpty(this.Name)) {
					if (!this.HasImageChannel) {
						_nameLocalized = Localizer.Instance.GetString("Feature_" + this.Name, _nameLocalized);
					} else {
						Localizer localizer = Localizer.Instance;
						string intensitySuffix = localizer.GetString("Feature_IntensitySuffix", String.Empty);
						string name = this.Name;
						string nameLocalized = localizer.GetString("Feature_" + name, name);
						nameLocalized += intensitySuffix;
						
						string nameLocalizedWithChannel;
						if (!string.IsNullOrEmpty(this.ImageComponent)) {
							string imageComponentLocalized = localizer.GetString("S_" + this.ImageComponent, this.ImageComponent);
							nameLocalizedWithChannel = String.Format(nameLocalized, this.ImageChannelName, imageComponentLocalized);
						} else {
							nameLocalizedWithChannel = String.Format(nameLocalized, this.ImageChannelName, String.Empty);
						}
						nameLocalizedWithChannel = nameLocalizedWithChannel.Replace(",", "");
						nameLocalizedWithChannel = nameLocalizedWithChannel.Trim();
						_nameLocalized = nameLocalizedWithChannel;
					}
				}
				return _nameLocalized;
			}
			set
			{
				_nameLocalized = value;
			}
		}
		public string ToolTip
		{
			get
			{
				return _toolTip;
			}
			set
			{
				_toolTip = value;
				OnPropertyChanged("ToolTip");
			}
		}

		public string ImageComponent
		{
			get
			{
				return _imageComponent;
			}
			private set
			{
				_imageComponent = value;
				OnPropertyChanged("ImageComponent");
			}
		}
		public double Minimum
		{
			get
			{
				return _minimum;
			}
			// Only a real change increments ModificationCount, but PropertyChanged is raised even
			// when the value is the same.
			set
			{
				if (_minimum != value)
				{
					_minimum = value;
					Touch();
				}
				OnPropertyChanged("Minimum");
			}
		}
		public double Maximum
		{
			get
			{
				return _maximum;
			}
			set
			{
				if (_maximum != value)
				{
					_maximum = value;
					Touch();
				}
				OnPropertyChanged("Maximum");
			}
		}
		public bool IsMinimumEnabled
		{
			get
			{
				return _isMinimumEnabled;
			}
			set
			{
				if(_isMinimumEnabled != value)
				{
					_isMinimumEnabled = value;
					Touch();
				}
				OnPropertyChanged("IsMinimumEnabled");
			}
		}
		public bool IsMaximumEnabled
		{
			get
			{
				return _isMaximumEnabled;
			}
			set
			{
				if(_isMaximumEnabled != value)
				{
					_isMaximumEnabled = value;
					Touch();
				}
				OnPropertyChanged("IsMaximumEnabled");
			}
		}
		#endregion

		#region construct/destruct
		public FeatureMinMax()
		{
			this.Name = String.Empty;
			this.Expression = String.Empty;
		}

		public FeatureMinMax(string name, string expr)
		{
			this.Name = name;
			this.Expression = expr;
		}

		public FeatureMinMax(string name, string expr,
		                     bool isMinimumEnabled, double minimum,
		                     bool isMaximumEnabled, double maximum)
		{
			this.Name = name;
			this.Expression = expr;
    		this.Minimum = minimum;
    		this.Maximum = maximum;
    		this.IsMinimumEnabled = isMinimumEnabled;
    		this.IsMaximumEnabled = isMaximumEnabled;
		}
		
		/// <summary>
		/// The finfo overload also copies the channel and component, so GetKey and GenerateCode
		/// will name the channel-specific feature.
		/// </summary>
		public FeatureMinMax(AvailableMeasurementFeatureInfo finfo,
		                     bool isMinimumEnabled, double minimum,
		                     bool isMaximumEnabled, double maximum)
		{
			this.Name = finfo.Name;
			this.Expression = finfo.Expression;
			this.ImageChannelName = finfo.ImageChannelName;
			this.ImageComponent = finfo.ImageComponent;
			this.Minimum = minimum;
    		this.Maximum = maximum;
    		this.IsMinimumEnabled = isMinimumEnabled;
    		this.IsMaximumEnabled = isMaximumEnabled;
		}
		#endregion

		/// <summary>
		/// Parts are joined with no separator, so the key is e.g. Name + channel + component. Two
		/// conditions compare equal whenever these strings match, even if their bounds differ.
		/// </summary>
		public string GetKey()
		{
			if (!this.HasImageChannel) {
				return this.Name;
			} else {
				if (String.IsNullOrEmpty(this.ImageComponent)) {
					return this.Name + this.ImageChannelName;
				} else {
					return this.Name + this.ImageChannelName + this.ImageComponent;
				}
			}
		}

		public int ModificationCount
		{
			get
			{
				return modificationCount;
			}
		}

		private void Touch()
		{
			this.modificationCount++;
		}

		/// <summary>
		/// Returns to the unset state (Minimum 1e-50 &gt; Maximum 0), so that the next SetValue
		/// sets both bounds to its value instead of widening.
		/// </summary>
		public void Reset()
		{
			Minimum = Epsi;
			Maximum = InitializeMinimum;
		}

		/// <summary>
		/// Values that are neither int nor double count as 0. Outside the unset state a bound only
		/// moves outward. A non-integer value is widened by 1e-9 so that it falls strictly inside
		/// the bound. Example: with bounds 2..5, value 1.5 gives Minimum 1.499999999 and leaves
		/// Maximum at 5, while value 7 gives Maximum exactly 7.
		/// </summary>
		public void SetValue(object value1)
		{
			double value = 0;
			if( value1 is int )
			{
				value = (int)value1;
			}
			else if( value1 is double )
			{
				value = (double)value1;
			}

			// When unset, both branches run. Example: a first value of 3.2 gives Minimum
			// 3.199999999 and Maximum 3.200000001.
			bool areSet = (this.Minimum > this.Maximum);

			if (areSet || Minimum >= value) {
				if (Math.Floor(value) == value) {
					Minimum = value;
				} else {
					Minimum = value - 0.000000001;
				}
			}
			
			if (areSet || Maximum <= value) {
				if (Math.Ceiling(value) == value) {
					Maximum = value;
				} else {
					Maximum = value + 0.000000001;
				}
			}
			
			this.OnPropertyChanged("Minimum");
			this.OnPropertyChanged("Maximum");
		}
		
		/// <summary>
		/// Compares only the keys from GetKey, so `other` must not be null.
		/// </summary>
		public bool Equals(FeatureMinMax other)
		{
			if (this.GetKey() == other.GetKey())
				return true;
			else
				return false;
		}

		/// <summary>
		/// Bounds are formatted with the invariant culture, so decimals always use a point.
		/// Example: key Area with bounds 2 and 5 gives "(2&lt;=Feature.Area() &amp;&amp;
		/// Feature.Area()&lt;=5)". A user-defined condition puts Expression in place of the Feature
		/// reference.
		/// </summary>
		public string GenerateCode()
		{
			if (!this.IsMaximumEnabled && !this.IsMinimumEnabled) {
				return "true";
			}

			IFormatProvider cultureProvider = CultureInfo.InvariantCulture;
			string condition = string.Empty;
			if (this.IsUserDefined) {
				string expr = this.Expression;
				if (this.IsMinimumEnabled && this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "({0}<={1} && {2}<={3})",
					                          this.Minimum, expr, expr, this.Maximum);
				} else if (this.IsMinimumEnabled) {
					condition = String.Format(cultureProvider, "({0}<={1})",
					                          this.Minimum, expr);
				} else if (this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "({0}<={1})",
					                          expr, this.Maximum);
				}
			} else {
				string key = MeasurementFeatureInfo.GetFullName(this.Name, this.ImageChannelName, this.ImageComponent);
				// A full name that already ends in ")" is used as it is. Any other name gets "()"
				// appended so that it is called as a method.
				if (key.EndsWith(")")) {
				if (this.IsMinimumEnabled && this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "({0}<=Feature.{1} && Feature.{2}<={3})",
					                          this.Minimum, key, key, this.Maximum);
				} else if (this.IsMinimumEnabled) {
					condition = String.Format(cultureProvider, "({0}<=Feature.{1})",
					                          this.Minimum, key);
				} else if (this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "(Feature.{0}<={1})",
					                          key, this.Maximum);
				}
				} else {
				if (this.IsMinimumEnabled && this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "({0}<=Feature.{1}() && Feature.{2}()<={3})",
					                          this.Minimum, key, key, this.Maximum);
				} else if (this.IsMinimumEnabled) {
					condition = String.Format(cultureProvider, "({0}<=Feature.{1}())",
					                          this.Minimum, key);
				} else if (this.IsMaximumEnabled) {
					condition = String.Format(cultureProvider, "(Feature.{0}()<={1})",
					                          key, this.Maximum);
				}
				}
			}

			return condition;
		}
		
		#region UI
		/// <summary>
		/// Shows "And" between conditions in the UI. The owning collection sets IsLastItem so that
		/// the final condition shows nothing.
		/// </summary>
		public string LogicalOperation
		{
			get
			{
				if (this.IsLastItem)
					return string.Empty;
				else
					return Localizer.Instance.GetString("ImageAnalysisWizard_ConditionAnd", "And");
			}
		}

		bool isLastItem = false;
		internal bool IsLastItem
		{
			get
			{
				return isLastItem;
			}
			set
			{
				isLastItem = value;
				OnPropertyChanged("LogicalOperation");
			}
		}
		#endregion
		#region fields
		private double _minimum = Epsi;
		private double _maximum = InitializeMinimum;
		private int modificationCount = 0;
		private bool _isMinimumEnabled = true;
		private bool _isMaximumEnabled = true;
		string _imageChannelName = null;
		string _imageComponent = null;

		string _nameLocalized = null;
		string _toolTip = null;

		/// <summary>
		/// Holds XML child elements that LoadFromXml doesn't recognise. SaveToXml writes them back
		/// only for user-defined conditions.
		/// </summary>
		IXStorage storage = new XStorage("tmp");
		#endregion
		
		#region IXPersistable
		void IXPersistable.LoadFromXml(IXStorage st)
		{
			this.Name =  st.GetAttributeValue("Name", String.Empty);
			// Name is read and then passed through the converter, so a stored name can come back
			// changed.
			this.Name = MeasurementFeatureNameConverter.ChangeName(this.Name);
			// These assignments go to the backing fields, so no PropertyChanged is raised for the
			// channel or component during loading.
			_imageChannelName = st.GetAttributeValue("ChannelName", String.Empty);
			_imageComponent = st.GetAttributeValue("ImageComponent", String.Empty);
			IsUserDefined = st.GetElementValue("IsUserDefined", Boolean.FalseString).GetBooleanFromString(false);
			if (IsUserDefined) {
				// a user-defined expression
				NameLocalized = this.Name;
				this.Expression = string.Empty;
				IXStorage[] children = st.GetElements(null);
				foreach (var child in children) {
					switch (child.Name) {
						case "IsUserDefined":
							break;
						case "Minimum":
							break;
						case "Maximum":
							break;
						case "IsMinimumEnabled":
							break;
						case "IsMaximumEnabled":
							break;
					    case "NameLocalized":
					        // The value is read from st by element name, not from the child, so
					        // the first matching element wins.
					        NameLocalized = st.GetElementValue("NameLocalized", this.Name);
					        break;
						case "Expression":
							this.Expression = st.GetElementValue("Expression", String.Empty);
							break;
						default:
							storage.SetElement(child);
							break;
					}
				}
			} else {
				// a standard feature
				AvailableMeasurementFeatureInfoDictionary availableMeasurementFeatureInfoDictionary = FeatureManager.Instance.AvailableFeaturesDictionary;
				AvailableMeasurementFeatureInfo info;
			    if (availableMeasurementFeatureInfoDictionary != null && availableMeasurementFeatureInfoDictionary.TryGetValue(this.Name, out info)) {
					NameLocalized = info.NameLocalized;
					if (this.HasImageChannel) {
						NameLocalized = MeasurementFeatureInfo.LocalizeName(this.Name, this.ImageChannelName, this.ImageComponent);
					}
					ToolTip = MeasurementFeatureInfo.LocalizeToolTip(this.Name);
					this.Expression = info.Expression;
				}
				IXStorage[] children = st.GetElements(null);
				foreach (var child in children) {
					string key = child.Name;
					switch (key) {
						case "IsUserDefined":
							break;
						case "Minimum":
							break;
						case "Maximum":
							break;
						case "IsMinimumEnabled":
							break;
						case "IsMaximumEnabled":
							break;
						default:
							storage.SetElement(child);
							break;
					}
				}
			}
			// A missing bound loads as NaN. Writing the fields directly leaves ModificationCount
			// unchanged by loading.
			_minimum = st.GetElementValue("Minimum", Double.NaN);
			_maximum = st.GetElementValue("Maximum", Double.NaN);
			_isMinimumEnabled = st.GetElementValue("IsMinimumEnabled", true);
			_isMaximumEnabled = st.GetElementValue("IsMaximumEnabled", true);
		}

		/// <summary>
		/// The channel and component attributes are written only when not empty, which matches the
		/// empty defaults in LoadFromXml.
		/// </summary>
		void IXPersistable.SaveToXml(IXStorage st)
        {
			st.SetAttributeValue("Name", this.Name);
			if (this.HasImageChannel) {
				st.SetAttributeValue("ChannelName", this.ImageChannelName);
			}
			if (!String.IsNullOrEmpty(this.ImageComponent)) {
				st.SetAttributeValue("ImageComponent", this.ImageComponent);
			}
			bool isUserDefined = this.IsUserDefined;
			if(isUserDefined)
			{
				// write user defined data
				st.SetElementValue("IsUserDefined", isUserDefined.GetInvariantStringFromBoolean());
				st.SetElementValue("NameLocalized", this.NameLocalized);
				st.SetElementValue("Expression", this.Expression);
				
				IXStorage[] children = storage.GetElements(null);
				foreach (var child in children)
				{
					st.SetElement(child);
				}
			}
			st.SetElementValue("Minimum", Minimum);
			st.SetElementValue("Maximum", Maximum);
			// Enabled flags are written only when false, because LoadFromXml defaults a missing
			// flag to true.
			if(!IsMinimumEnabled)
				st.SetElementValue("IsMinimumEnabled", IsMinimumEnabled);
			if(!IsMaximumEnabled)
				st.SetElementValue("IsMaximumEnabled", IsMaximumEnabled);
        }
		#endregion
	}
}
