/*
 * Converts chart values: objects to doubles through a shared helper, and DateTime values to text.
 * The date always comes in year-month-day order, and the hour-minute-second time uses a 12- or
 * 24-hour clock according to the current culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data
{
    public static class ChartValuesConverters
    {
        #region Public members

        public static double ObjectToDouble(Object objValue)
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(objValue, double.NaN, true);
        }
        #endregion       

        /// <summary>
        /// The separators and long time pattern are read from the culture that is current when the
        /// class is first initialised, and they are not refreshed if the culture changes later.
        /// </summary>
        private static string dateSeparator = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;
        private static string regTimePattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern;
        private static string timeSeparator = System.Globalization.DateTimeFormatInfo.CurrentInfo.TimeSeparator;

        public static string DateTimeToString(DateTime value, bool showDate, bool showTime)
        {
            string temporaryTxt = string.Empty;
            if (showDate)
            {
                // With a '.' separator this gives yyyy.MM.dd, always year first whatever the
                // culture's own date order.
                string dateFormat = "yyyy" + dateSeparator + "MM" + dateSeparator + "dd";
                temporaryTxt = value.ToString(dateFormat);
            }

            if (showTime) //shows date&time
            {
                if (showDate)
                {
                    temporaryTxt += " ";
                }
                bool hour24 = true;
                // A 't' in the culture's long time pattern means an AM/PM clock, so 12-hour "hh"
                // is used, followed by the AM/PM designator.
                int index = regTimePattern.IndexOf('t', 0);
                if (index != -1)
                {
                    hour24 = false;
                }

                string timeFormat = hour24 ? "HH" : "hh";
                // With ':' as the separator, this gives hh:mm:ss tt for a 12-hour culture and
                // HH:mm:ss otherwise. With neither flag set, the result is empty.
                timeFormat += timeSeparator + "mm" + timeSeparator + "ss" + (hour24 ? "" : " tt");
                temporaryTxt += value.ToString(timeFormat);
            }
            return temporaryTxt;
        }
    }

}
