/*
 * Carries the details of a measurement change to event handlers: the action, the measurement data
 * provider, and the channel and time ranges it concerns. Each constructor sets these four values
 * and at most one of the optional ones, elapsed times or update mode.
 */
using System;
using System.Collections.Generic;

using CyriTix;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class MeasurementChangedEventArgs : EventArgs
    {
        #region constructors

        public MeasurementChangedEventArgs(MeasurementChangedAction action, MeasurementDataProvider measurementData, ImageDimensionRange channelRange, ImageDimensionRange timeRange)
        {
            Action = action;
            MeasurementData = measurementData;
            ChannelRange = channelRange;
            TimeRange = timeRange;
        }

        /// <summary>
        /// Only this overload sets ElapsedTimes; with the other two it stays null unless it is
        /// assigned later through the setter.
        /// </summary>
        public MeasurementChangedEventArgs(MeasurementChangedAction action, MeasurementDataProvider measurementData, ImageDimensionRange channelRange, ImageDimensionRange timeRange, IList<double> elapsedTimes)
        {
            Action = action;
            MeasurementData = measurementData;
            ChannelRange = channelRange;
            TimeRange = timeRange;
            ElapsedTimes = elapsedTimes;
        }

        public MeasurementChangedEventArgs(MeasurementChangedAction action, MeasurementDataProvider measurementData, ImageDimensionRange channelRange, ImageDimensionRange timeRange, DataUpdateMode dataUpdateMode)
        {
            Action = action;
            MeasurementData = measurementData;
            ChannelRange = channelRange;
            TimeRange = timeRange;
            DataUpdateMode = dataUpdateMode;
        }

        #endregion

        #region properties

        public MeasurementDataProvider MeasurementData { get; set; }
        public ImageDimensionRange TimeRange { get; set; }
        public ImageDimensionRange ChannelRange { get; set; }
        public MeasurementChangedAction Action { get; set; }
        public IList<double> ElapsedTimes { get; set; }
        /// <summary>
        /// Backed by a field that starts as DataUpdateMode.Chart, so arguments built without the
        /// third overload report Chart rather than the enum's default value.
        /// </summary>
        public DataUpdateMode DataUpdateMode
        {
            get { return dataUpdateMode; }
            set { dataUpdateMode = value; }
        }
        private DataUpdateMode dataUpdateMode = DataUpdateMode.Chart;
        
        #endregion
    }
}
