/*
 * Holds one watched value for feedback scripts, together with the value it replaced and a flag
 * telling whether the last assignment changed it. Setting Value shifts the old value into
 * PreviousValue and raises HasChanged. The conversion methods read the current value in the type a
 * script needs and fall back to a supplied default. Code in the same assembly can reset
 * PreviousValue and HasChanged directly, as the analysis subclass does after its first assignment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AcquisitionFeedback
{
	/// <summary>
	/// Provides wrapped access to an observable.
	/// </summary>
	public class FeedbackObservable
	{
		#region Fields (4) 

		// ReSharper disable InconsistentNaming
		private string id;
		private object previousValue;
		private object value;
		private bool hasChanged;
		// ReSharper restore InconsistentNaming

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="FeedbackObservable"/> class.
		/// </summary>
		/// <param name="observableId">The observable id.</param>
		public FeedbackObservable(string observableId)
		{
			Id = observableId;
		}

		#endregion Constructors 

    #region Properties (4) 

		/// <summary>
		/// Gets the ID of the observable.
		/// </summary>
		public string Id
		{
			get { return id; }
      private set { id = value;}
		}
		/// <summary>
		/// Gets the observable's value.
		/// </summary>
		public object Value
		{
			get
			{
				return value;
			}
			set
			{
				// Compares the new value with the current value using object equality; on a
				// match only HasChanged is cleared, and both stored values stay as they are.
				if (Equals(value, this.value))
				{
					HasChanged = false;
					return;
				}
				// Otherwise the current value moves into PreviousValue before being replaced:
				// setting 5 and then 7 leaves PreviousValue 5, Value 7 and HasChanged true.
				PreviousValue = this.value;
				this.value = value;
				HasChanged = true;
			}
		}
		/// <summary>
		/// Gets the observable's previousValue value.
		/// </summary>
		public object PreviousValue
		{
			get
			{
				return previousValue;
			}
			internal set
			{
				previousValue = value;
			}
		}

	
		/// <summary>
		/// Gets whether the observable has changed its value.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				return hasChanged;
			}
			internal set
			{
				hasChanged = value;
			}
		}

	#endregion Properties 

    #region Methods (7) 

		/// <summary>
		/// Gets the observable value or the default value if the observable value is missing or has the wrong type.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public int ToInt32Value(int defaultValue)
	    {
	        return ObjectToConverters.ObjectToInt32(Value, defaultValue);
	    }

		/// <summary>
		/// Gets the observable value or the default value if the observable value is missing or has the wrong type.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
	    public bool ToBooleanValue(bool defaultValue)
		{
			return ObjectToConverters.ObjectToBoolean(Value, defaultValue);
		}

		/// <summary>
		/// Gets the observable value or the default value if the observable value is missing or has the wrong type.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
	    public long ToInt64Value(long defaultValue)
		{
			return ObjectToConverters.ObjectToInt64(Value, defaultValue);
		}

		/// <summary>
		/// Returns the observable value as string.
		/// </summary>
		/// <returns>
		/// A string that represents the observable value.
		/// </returns>
		public string ToStringValue()
	    {
	        // A null value makes this throw a NullReferenceException instead of returning a
	        // default.
	        return value.ToString();
	    }

		/// <summary>
		/// Returns the observable value as <see cref="Double"/> or <paramref name="defaultValue"/> if the value is unavailable.
		/// </summary>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public double ToDoubleValue(double defaultValue)
		{
			return ObjectToConverters.ObjectToDouble(value, defaultValue);
		}

		/// <summary>
		/// Returns the observable value as <see cref="DateTime"/> or <paramref name="defaultValue"/> if the value is unavailable.
		/// </summary>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public DateTime ToDateTimeValue(DateTime defaultValue)
		{
			DateTime result;

			var dateTimeValue = value;
			// A stored DateTime is returned as is, a null gives the default, and anything else is
			// parsed from its string form.
			if (dateTimeValue is DateTime)
				return (DateTime)Value;

			if( dateTimeValue == null )
				return defaultValue;

			// Parsing uses the invariant culture and keeps the kind stated in the text, so a
			// trailing Z gives a result of kind Utc; text that cannot be parsed gives the default.
			if (DateTime.TryParse(dateTimeValue as string ?? dateTimeValue.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
				return result;

			return defaultValue;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public override string ToString()
		{
			return Id;
		}

		#endregion Methods 
	}
}
