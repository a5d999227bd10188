/*
 * Reads and writes per-channel values of a function property stored in a metadata dictionary under
 * a key. GetMultiChannelValues finds the per-channel collection that both other methods use, and a
 * negative channel index means all channels. Reads fall back to the property's default value when
 * no usable per-channel value exists.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides accessor methods to IP functions that support multi channel settings.
    /// </summary>
    public static class MultiChannelHelpers
    {
        public static MultiChannelValueDictionary GetMultiChannelValues(
                ImageProcessingFunctionMetadataDictionary metadata,
                string key)
        {
            // A missing key returns null, but a key whose entry is not
            // ImageProcessingFunctionPropertyMetadata throws.
            if (metadata.ContainsKey(key))
            {
                ImageProcessingFunctionPropertyMetadata propertyMetaData =
                    metadata[key] as ImageProcessingFunctionPropertyMetadata;
                if (propertyMetaData != null)
                {
                    return propertyMetaData.MultiChannelValues;
                }
                throw new ArgumentException("Use ImageProcessingFunctionPropertyMetadata in metadata collection.");
            }
            return null;
        }

        public static object GetMultiChannelValue(
            int channelIndex,   // 0.. => normal meaning; -1 => any/commonValue normal MC value
            ImageProcessingFunctionMetadataDictionary metadata,
            string key)
        {
            MultiChannelValueDictionary multiChannelValues = GetMultiChannelValues(metadata, key);

            if (multiChannelValues == null)
            {
                return null;
            }

            if (multiChannelValues.Count == 0)
            {
                // may as well be an error
                return metadata[key].DefaultValue;
            }

            // A negative index reads channel 0, so the common value is taken from the first
            // channel.
            channelIndex = Math.Max(0, channelIndex);

            // Example: with two stored values, index 5 or a null entry at index 1 both return the
            // default value.
            if (channelIndex >= multiChannelValues.Count || multiChannelValues[channelIndex] == null)
            {
                return metadata[key].DefaultValue;
            }

            return multiChannelValues[channelIndex];
        }

        /// <param name="channelIndex">0.. => normal meaning of index; -1 => any/commonValue for normalor MC values</param>
        public static bool SetMultiChannelValue(
            object value,
            int channelIndex,
            ImageProcessingFunctionMetadataDictionary metadata,
            string key)
        {
            MultiChannelValueDictionary multiChannelValues = GetMultiChannelValues(metadata, key);

            if (multiChannelValues == null)
            {
                return false;
            }

            // A negative index writes the value into every channel and returns true if any of them
            // differed.
            if (channelIndex < 0)
            {
                bool propChanged = false;

                int nMultChValueCount = multiChannelValues.Count;

                // Walks indexes 0 to Count-1, so entries are treated as keyed by consecutive
                // channel numbers.
                for (int channelIdx = 0; channelIdx < nMultChValueCount; channelIdx++)
                {
                    if (!object.Equals(multiChannelValues[channelIdx], value))
                    {
                        multiChannelValues[channelIdx] = value;
                        propChanged = true;
                    }
                }

                // With no channels yet, the value is stored under index 0 so the common value is
                // not lost.
                if (nMultChValueCount == 0)
                {
                    multiChannelValues[0] = value;
                    propChanged = true;
                }

                return propChanged;
            }
            else // channelIndex >= 0, individual channel
            {
                // An index at or past Count is ignored and returns false; setting one channel
                // never extends the collection.
                if (channelIndex < multiChannelValues.Count &&
                    !object.Equals(multiChannelValues[channelIndex], value))
                {
                    multiChannelValues[channelIndex] = value;
                    return true;
                }

                return false;
            }
        }
    }
}
