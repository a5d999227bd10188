/*
 * Turns one data source definition into a bindable item with a localized label and a current
 * value. UpdateValue fetches the raw value through DataSourceAccessor, using ValuePath or, when
 * that is null, Id. An object[] result is rendered by GetStringFromObjectArray, which treats its
 * first element as a template and fills the other elements in through GetStringFormatObject and
 * AdjustTimeSpanFormat. Any other array is joined into text by the Value setter, and every
 * assignment raises PropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.ViewModels
{
	public class DataSourceDefinitionViewModel
		: BindableObject
	{
	    /// <summary>
	    /// Backing field for Value; after any assignment it holds either the raw fetched value or a
	    /// string built from an array, never an array.
	    /// </summary>
	    private object             value;
		#region c'tor
		public DataSourceDefinitionViewModel(DataSourceDefinition model)
		{
			this.Model = model;
            Text       = Localizer.Instance.GetString(string.IsNullOrEmpty(model.LocalizeId) ? $"DataSource_{model.Id}" : model.LocalizeId, model.Text);
		}
		#endregion
		#region properties
		public string                 Text  { get; private set; }
		public DataSourceDefinition   Model { get; private set; }
        public object Value
        {
            get { return value; }
            private set
            {
                // Arrays are flattened with a comma after every element, so an int[] {1, 2, 3}
                // becomes "1,2,3,". A string[] never gets here from UpdateValue, because array
                // covariance makes it an object[] and sends it down the template path.
                if (value is Array)
                {
                    var builder = new StringBuilder();
                    foreach(var val in value as IEnumerable)
                    {
                        builder.AppendFormat("{0},", val);
                    };
                    value = builder.ToString();
                }
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        #endregion
        #region static methods
        /// <summary>
        /// The first element must be the string template, and each later element at index n
        /// replaces every literal "{n}" in it, so placeholders start at {1}. For example, ["{1} of
        /// {2}", 3, 7] gives "3 of 7". Nested object[] elements are rendered recursively with the
        /// same format, and an empty array returns an empty string.
        /// </summary>
        public static string GetStringFromObjectArray(object[] objectArray, string format)
        {
            var result = string.Empty;
            var buffer = string.Empty;

            var init = true;
            var count = 0;
            foreach (var obj in objectArray)
            {
                if (init)
                {
                    result = (string)obj;
                    init = false;
                }
                else
                {
                    if (obj is object[])
                    {
                        buffer = GetStringFromObjectArray((object[])obj, format);
                    }
                    else
                    {
                        // With no value type, elements go through the default branch; a
                        // FormatException falls back to plain formatting in the current UI
                        // culture.
                        try
                        {
                            buffer = GetStringFormatObject(obj, null, format);
                        }
                        catch (FormatException)
                        {
                            buffer = string.Format(CultureInfo.CurrentUICulture, "{0}", obj);
                        }
                    }
                    // Only the exact "{n}" token is replaced, so a placeholder with a format part,
                    // such as "{1:F2}", stays in the text.
                    result = result.Replace("{" + count + "}", buffer);
                }
                count++;
            }

            return result;
        }
        #endregion
        #region methods
        public void UpdateValue(object root)
		{
		    var value = DataSourceAccessor.GetData(root, Model.ValuePath ?? Model.Id);
		    if (value is object[])
		    {
                var formattedValues = GetStringFromObjectArray((object[])value, "{0}");
                Value = formattedValues;
            }
		    else
		    {
		        Value = value;
		    }
		}
        /// <summary>
        /// valueType selects the conversion, and a value of the wrong runtime type drops to the
        /// plain "{0}" format at the end. "msec" prints a TimeSpan as total milliseconds. For
        /// Temperature with "Farenheit", 20.0 gives 1.8 * 20 + 32 = 68, shown as "68 °F"; any other
        /// format prints degrees C. A NaN double gives an empty string in every branch.
        /// </summary>
        private static string GetStringFormatObject(object value, string valueType, string format)
        {
            switch (valueType)
            {
                case "TimeSpan":
                    if (value is TimeSpan)
                    {
                        if (format == "msec")
                            return ((TimeSpan)value).TotalMilliseconds.ToString();

                        format = AdjustTimeSpanFormat((TimeSpan)value, format);
                        format = "{0:" + format + "}";
                        return string.Format(CultureInfo.CurrentUICulture, format, value);
                    }
                    else
                    {
                        format = "{0}";
                    }
                    break;
                case "Distance":
                    if (value is double)
                    {
                        if (double.IsNaN((double)value))
                            return string.Empty;

                        if (format == null || format == "{0}")
                            format = "um";
                        return DistanceUnitItem.FromMicrometers((double)value).GetFormattedValue(format, null, CultureInfo.CurrentUICulture).Text;
                    }
                    else
                    {
                        format = "{0}";
                    }
                    break;
                case "Temperature":
                    if (value is double)
                    {
                        if (double.IsNaN((double)value))
                            return string.Empty;

                        if (format == "Farenheit")
                        {
                            var result = 1.8 * (double)value + 32.0;
                            return result.ToString() + " °F";
                        }

                        return ((double)value).ToString() + " °C";
                    }
                    else
                    {
                        format = "{0}";
                    }

                    break;
                default:
                    if (value is TimeSpan)
                    {
                        format = AdjustTimeSpanFormat((TimeSpan)value, format);
                        format = "{0:" + format + "}";
                        return string.Format(CultureInfo.CurrentUICulture, format, value);
                    }

                    if (value is double && double.IsNaN((double)value))
                    {
                        value = string.Empty;
                    }
                    break;
            }

            return string.Format(format, value);
        }
        /// <summary>
        /// The plain "{0}" format becomes hh:mm:ss.fff, and zero hour and minute fields are
        /// dropped, so 5.25 s prints as "05.250". When whole seconds are zero, fraction digits are
        /// added: one for 1–9 ms and two for 0 ms, so 5 ms prints as "00.0050".
        /// </summary>
        private static string AdjustTimeSpanFormat(TimeSpan timeSpan, string format)
        {
            if (format == "{0}")
                format = @"hh\:mm\:ss\.fff";

            if (format.Contains("hh") && (timeSpan.Hours == 0))
                format = format.Replace(@"hh\:", string.Empty);
            if (format.Contains("mm") && (timeSpan.Minutes == 0))
                format = format.Replace(@"mm\:", string.Empty);

            if (timeSpan.Seconds == 0)
            {
                if (timeSpan.Milliseconds < 1)
                    format += "f";
                if (timeSpan.Milliseconds < 10)
                    format += "f";
            }

            // Custom TimeSpan formats never print a sign, so a negative span gets a literal "\-"
            // prefix.
            if(timeSpan.Ticks < 0)
                format = @"\-" + format;

            return format;
        }
        #endregion
    }
}
