/*
 * Holds the per-channel ROI settings for a phase: how intensity is taken from the region and how a
 * threshold is evaluated, tied to a layer and a channel index. The two selections raise routed
 * property changes, while the indices do not. Clone copies all four values. The XML pair stores
 * the selections as element text by enum name and the indices as attributes, and the string
 * parsers map stored names back to enum values.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// According ZPCLS-1346 for each channel in phase there should be parameter shown about ROI.
    /// This class provides the parameters of ROI for each channel in the phase
    /// </summary>
    public class TimelineEditorROIParameters : BindableObject, IXPersistable, ICloneable
    {
        #region enumerations

        /// <summary>
        /// Intensity selection
        /// </summary>
        public enum IntensitySelection
        {
            MeanROI = 0,
            IntegralROI = 1,
            Maximum = 2,
            // Names that callers of another version use
            SingleValueMin = 3,
        }

        public enum ThresholdSelection
        {
            FirstPastThePost = 0,
            Average = 1,
        }

        #endregion enumerations Enumerations

        #region fields

        /// <summary>
        /// Layer and channel indices are plain values with no range check here; they are persisted
        /// as attributes of the element passed in.
        /// </summary>
        private int layerIndex;
        private int channelIndex;
        private IntensitySelection intensitySelection;
        private ThresholdSelection thresholdSelection;

        #endregion fields

        #region constructors

        /// <summary>
        /// A fresh instance starts as MeanROI with Average, the same values the parsers fall back
        /// to for unknown text.
        /// </summary>
        public TimelineEditorROIParameters()
        {
            intensitySelection = IntensitySelection.MeanROI;
            thresholdSelection = ThresholdSelection.Average;
        }

        #endregion constructors

        #region properties

        public IntensitySelection ROiIntensitySelection
        {
            get
            {
                return intensitySelection;
            }
            set
            {
                intensitySelection = value;
                OnRoutedPropertyChanged("ROiIntensitySelection", this);
            }
        }
        public ThresholdSelection ROiThresholdSelection
        {
            get
            {
                return thresholdSelection;
            }
            set
            {
                thresholdSelection = value;
                OnRoutedPropertyChanged("ROiThresholdSelection", this);
            }
        }
        /// <summary>
        /// The index setters store any int, including negatives, and raise no change notification.
        /// </summary>
        public int LayerIndex
        {
            get
            {
                return layerIndex;
            }
            set
            {
                layerIndex = value;
            }
        }

        public int ChannelIndex
        {
            get
            {
                return channelIndex;
            }
            set
            {
                channelIndex = value;
            }
        }
        #endregion properties

        #region methods - public

        /// <summary>
        /// All four values are enums or ints, so the copy shares no objects with the original.
        /// </summary>
        public virtual object Clone()
        {
            return new TimelineEditorROIParameters
            {
                ROiIntensitySelection = this.ROiIntensitySelection,
                ROiThresholdSelection = this.ROiThresholdSelection,
                ChannelIndex = this.ChannelIndex,
                LayerIndex = this.LayerIndex
            };
        }
        public void LoadFromXml(IXStorage st)
        {
            // Reads each selection as text and maps it through its parser; a missing element gives
            // an empty string, which maps to the default value.
            string value = st.GetElementValue("ROiIntensitySelection", string.Empty);
            ROiIntensitySelection = GetIntensitySelectionFromString(value);
            value = st.GetElementValue("ROiThresholdSelection", string.Empty);
            ROiThresholdSelection = GetThresholdSelectionFromString(value);
            // Missing index attributes load as 0.
            ChannelIndex = st.GetAttributeValue("ChannelIndex", 0);
            LayerIndex = st.GetAttributeValue("LayerIndex", 0);
        }

        /// <summary>
        /// Method to write the parameters into the xml storage
        /// </summary>
        /// <param name="st">The storage interface for the clients implementation of it</param>
        public void SaveToXml(IXStorage st)
        {
            // Enum ToString writes the member name, for example IntegralROI, which is exactly the
            // text GetIntensitySelectionFromString matches on load.
            st.AddElementValue("ROiIntensitySelection", ROiIntensitySelection.ToString());
            st.AddElementValue("ROiThresholdSelection", ROiThresholdSelection.ToString());
            st.SetAttributeValue("ChannelIndex", ChannelIndex);
            st.SetAttributeValue("LayerIndex", LayerIndex);
        }

        #endregion methods

        /// <summary>
        /// Matches the stored text exactly and case-sensitively against each member name; anything
        /// else, such as "integralroi" or an empty string, becomes MeanROI.
        /// </summary>
        private IntensitySelection GetIntensitySelectionFromString(string intensitySelection)
        {
            if (string.Equals(intensitySelection, "MeanROI"))
            {
                return IntensitySelection.MeanROI;
            }
            if (string.Equals(intensitySelection, "IntegralROI"))
            {
                return IntensitySelection.IntegralROI;
            }
            if (string.Equals(intensitySelection, "Maximum"))
            {
                return IntensitySelection.Maximum;
            }
            return IntensitySelection.MeanROI;
        }

        /// <summary>
        /// Uses the same exact matching for threshold names; unknown text becomes Average, so the
        /// Average branch only makes that match explicit.
        /// </summary>
        private ThresholdSelection GetThresholdSelectionFromString(string intensitySelection)
        {
            if (string.Equals(intensitySelection, "FirstPastThePost"))
            {
                return ThresholdSelection.FirstPastThePost;
            }
            if (string.Equals(intensitySelection, "Average"))
            {
                return ThresholdSelection.Average;
            }
            return ThresholdSelection.Average;
        }
    }
}
