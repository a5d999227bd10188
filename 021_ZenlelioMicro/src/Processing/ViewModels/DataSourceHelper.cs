/*
 * Reads focus positions and four incubation temperatures from an image's metadata and appends one
 * value per source to named series in a FeatureMeasurements collection. Temperature ids are first
 * mapped to value paths through the DataSourcePool definitions; focus keys are used as given.
 * Every call with valid arguments adds exactly one value per series, so repeated calls over
 * consecutive images keep all series aligned by image index.
 */
using Zenlelio.Micro.Data;
using CyriTix;


namespace Zenlelio.Micro.Processing.ViewModels
{
    public static class DataSourceHelper
    {
        /// <summary>
        /// Used directly as data-source paths; the temperature ids below go through GetPathFromId
        /// instead.
        /// </summary>
        public static readonly string FocusPosition = "FocusPosition";
        public static readonly string RelativeFocusPosition = "ImageRelFocusPosition1";

        public static readonly string Channel1Temperature = "Event.Incubation.Channel1Temperature";
        public static readonly string Channel2Temperature = "Event.Incubation.Channel2Temperature";
        public static readonly string Channel3Temperature = "Event.Incubation.Channel3Temperature";
        public static readonly string Channel4Temperature = "Event.Incubation.Channel4Temperature";


        public static void GetFocusPosition(ImageAccessor imageAccessor, FeatureMeasurements featureMeasurements)
        {
            GetData(imageAccessor, FocusPosition, featureMeasurements);
            GetData(imageAccessor, RelativeFocusPosition, featureMeasurements);
        }

        public static void GetIncubationTemperature(ImageAccessor imageAccessor, FeatureMeasurements featureMeasurements)
        {
            GetIncubationTemperature(imageAccessor, Channel1Temperature, featureMeasurements);
            GetIncubationTemperature(imageAccessor, Channel2Temperature, featureMeasurements);
            GetIncubationTemperature(imageAccessor, Channel3Temperature, featureMeasurements);
            GetIncubationTemperature(imageAccessor, Channel4Temperature, featureMeasurements);
        }

        /// <summary>
        /// The series key is the resolved path, not the id.
        /// </summary>
        public static void GetIncubationTemperature(ImageAccessor imageAccessor, string channelTemperatureId, FeatureMeasurements featureMeasurements)
        {
            string sourceValue = GetPathFromId(channelTemperatureId);

            GetData(imageAccessor, sourceValue, featureMeasurements);
        }

        /// <summary>
        /// Creates the series on first use. A null or non-double result repeats the series' last
        /// value, or adds 0.0 if the series is empty: 37.0 followed by a missing reading gives
        /// 37.0, 37.0. Null arguments or an empty source add nothing.
        /// </summary>
        public static void GetData(ImageAccessor imageAccessor, string dataSource, FeatureMeasurements featureMeasurements)
        {
            if (imageAccessor == null || string.IsNullOrEmpty(dataSource) || featureMeasurements == null)
            {
                return;
            }

            if (!featureMeasurements.ContainsKey(dataSource))
            {
                featureMeasurements[dataSource] = new ValuesCollection();
            }

            object value =  GetData(imageAccessor, dataSource);
            if (value != null && value is double)
            {
                featureMeasurements[dataSource].Add(value);
            }
            else
            {
                int count = featureMeasurements[dataSource].Count;
                if (count > 0)
                {
                    featureMeasurements[dataSource].Add(featureMeasurements[dataSource][count - 1]); // take the last value
                }
                else
                {
                    featureMeasurements[dataSource].Add(0.0);
                }
            }
        }

        /// <summary>
        /// Falls back to the id itself when the pool has no definition for it.
        /// </summary>
        private static string GetPathFromId(string id)
        { 
            if (DataSourcePool.Default.Definitions.Contains(id))
            {
                return DataSourcePool.Default.Definitions[id].ValuePath;
            }

            return id;
        }

        /// <summary>
        /// An array result is reduced to its second element when it has more than one element,
        /// otherwise to its first. Any other result passes through unchanged.
        /// </summary>
        private static object GetData(ImageAccessor imageAccessor, string dataSource)
        {
            object result = DataSourceAccessor.GetData(imageAccessor, dataSource);            
            object[] dataValues = result as object[];
            if (dataValues != null)
            {
                if (dataValues.Length > 1)
                {
                    return dataValues[1];
                }
                else
                {
                    return dataValues[0];
                }
            }
            else
            {
                return result;
            }
        }
    }
}
