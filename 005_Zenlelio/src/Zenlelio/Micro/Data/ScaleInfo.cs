/*
 * Holds the numbers a category plot uses to scale its X axis and its left and right value axes:
 * minimum and maximum values, scaling factors, zero offsets and several counts. The constructor
 * and Reset both run Init, so a new or reset instance has every count, bound and offset at 0 and
 * the three scaling factors at 1.0. Clone copies all seventeen properties, which are all int or
 * double, so the copy shares nothing with the source. SaveToXml and LoadFromXml write and read the
 * same element names, one element per property.
 */
using System;
using System.Xml.Linq;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Store the values used to scale data elevators.
    /// It is on unscaled scale. For example, all the data elevators use the same operations for X
    /// values, but for the Y values, each data series could use different scaling operation.
    /// </summary>
    public class ScaleInfo :  ICloneable, IXPersistable
    {
        public ScaleInfo()
        {
            Init();
        }


        // Following are used by CategoryPlotModelCore for calculating the scaling
        // for X, Y scales
        // X axis min and max values
        public double MaxXValue { get; set; }
        public double MinXValue { get; set; }
        public double XScaling { get; set; }

        public int XScaledCount { get; set; }

        public int MaxValueCount { get; set; }
        // Value axes scaling
        public double LeftMaxValue { get; set; }
        public double LeftMinValue { get; set; }
        public double RightMaxValue { get; set; }
        public double RightMinValue { get; set; }
        public double LeftScaling { get; set; }
        public double RightScaling { get; set; }
        public int PlotCount { get; set; }
        public int LeftScaledCount { get; set; }
        public int RightScaledCount { get; set; }
        public int BarCount { get; set; }        
        public double LeftZeroOffset { get; set; }
        public double RightZeroOffset { get; set; }


        /// <summary>
        /// Init reassigns every property, so no value from earlier use survives a reset.
        /// </summary>
        public void Reset()
        {
            Init();
        }

        #region ICloneable Members

        public object Clone()
        {
            // The constructor runs Init first, and the property initializers then overwrite each
            // of those defaults with this object's values.
            return new ScaleInfo()
            {
                MaxValueCount = MaxValueCount,
                LeftScaledCount = LeftScaledCount,
                RightScaledCount = RightScaledCount,
                BarCount = BarCount,
                PlotCount = PlotCount,
                LeftMaxValue = LeftMaxValue,
                LeftMinValue = LeftMinValue,
                RightMaxValue = RightMaxValue,
                RightMinValue = RightMinValue,
                LeftScaling = LeftScaling,
                RightScaling = RightScaling,
                LeftZeroOffset = LeftZeroOffset,
                RightZeroOffset = RightZeroOffset,
                XScaledCount = XScaledCount,
                MaxXValue = MaxXValue,
                MinXValue = MinXValue,
                XScaling = XScaling
            };
        }

        #endregion

        #region IXPersistable Members

        /// <summary>
        /// An element missing from st falls back to 0, and that includes the three scaling factors,
        /// so an empty storage gives scalings of 0 rather than the 1.0 that Init sets. Every
        /// property is assigned here, so no Reset is needed before loading.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            MaxValueCount = st.GetElementValue<int>("MaxValueCount", 0);
            // The stored names LeftScaleCount and RightScaleCount differ from the property names;
            // they must stay in step with SaveToXml, or saved data stops loading these counts.
            LeftScaledCount = st.GetElementValue<int>("LeftScaleCount", 0);
            RightScaledCount = st.GetElementValue<int>("RightScaleCount", 0);
            BarCount = st.GetElementValue<int>("BarCount", 0);
            PlotCount = st.GetElementValue<int>("PlotCount", 0);
            LeftMaxValue = st.GetElementValue<double>("LeftMaxValue", 0);
            LeftMinValue = st.GetElementValue<double>("LeftMinValue", 0);
            RightMaxValue = st.GetElementValue<double>("RightMaxValue", 0);
            RightMinValue = st.GetElementValue<double>("RightMinValue", 0);
            LeftScaling = st.GetElementValue<double>("LeftScaling", 0);
            RightScaling = st.GetElementValue<double>("RightScaling", 0);
            LeftZeroOffset = st.GetElementValue<double>("LeftZeroOffset", 0);
            RightZeroOffset = st.GetElementValue<double>("RightZeroOffset", 0);
            XScaledCount = st.GetElementValue<int>("XScaledCount", 0);
            // MaxXValue and MinXValue are stored as MaxValue and MinValue; renaming these keys on
            // one side only would make the values load as 0.
            MaxXValue = st.GetElementValue<double>("MaxValue", 0);
            MinXValue = st.GetElementValue<double>("MinValue", 0);
            XScaling = st.GetElementValue<double>("XScaling", 0);
            
        }

        /// <summary>
        /// Writes one element per property under st, using the same keys LoadFromXml reads, so a
        /// save followed by a load restores every value.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("MaxValueCount", MaxValueCount);
            st.SetElementValue("LeftScaleCount", LeftScaledCount);
            st.SetElementValue("RightScaleCount", RightScaledCount);
            st.SetElementValue("BarCount", BarCount);
            st.SetElementValue("PlotCount", PlotCount);
            st.SetElementValue("LeftMaxValue", LeftMaxValue);
            st.SetElementValue("LeftMinValue", LeftMinValue);
            st.SetElementValue("RightMaxValue", RightMaxValue);
            st.SetElementValue("RightMinValue", RightMinValue);
            st.SetElementValue("LeftScaling", LeftScaling );
            st.SetElementValue("RightScaling", RightScaling );
            st.SetElementValue("LeftZeroOffset", LeftZeroOffset);
            st.SetElementValue("RightZeroOffset", RightZeroOffset);
            st.SetElementValue("XScaledCount", XScaledCount);
            st.SetElementValue("MaxValue", MaxXValue);
            st.SetElementValue("MinValue", MinXValue );
            st.SetElementValue("XScaling", XScaling);
        }
        #endregion

        /// <summary>
        /// Sets the defaults shared by the constructor and Reset: counts, bounds and zero offsets
        /// become 0, and LeftScaling, RightScaling and XScaling become 1.0.
        /// </summary>
        private void Init()
        {
            // Values for scaling for left and right value axes
            MaxValueCount = 0;
            LeftScaledCount = 0;
            RightScaledCount = 0;
            BarCount = 0;
            PlotCount = 0;
            LeftMaxValue = 0.0;
            LeftMinValue = 0.0;
            RightMaxValue = 0;
            RightMinValue = 0;
            LeftScaling = 1.0;
            RightScaling = 1.0;
            LeftZeroOffset = 0;
            RightZeroOffset = 0;
            // Values for scaling x axis
            XScaledCount = 0;
            MaxXValue = 0;
            MinXValue = 0;
            XScaling = 1.0;
        }
    }
}
