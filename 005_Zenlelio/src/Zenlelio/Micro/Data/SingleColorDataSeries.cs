/*
 * Adds one brush for a whole data series to DataSeries and extends the base XML load, save and
 * clone hooks. Loading reads the color, name and element type, then parses each stored value
 * according to that type. Saving writes the color, the type and the values, each with an index
 * attribute. Cloning copies the series settings and its values into a new instance.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// A data series where the data series uses a single color. All the
    /// plots from the data series will use the same color
    /// </summary>
    public class SingleColorDataSeries : DataSeries
    {
        /// <summary>
        /// Gets or sets the color used by all data points in the series
        /// </summary>
        public Brush Color
        {
            get
            {
                return this.color;
            }

            set
            {
                this.color = value;
            }
        }

        #region Private Members

        private Brush color;

        #endregion
        #region IXPersistable Overrides

        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, and then neither the double
        /// branch nor the int branch matches, so every value is read as its raw string. Loaded
        /// values are appended to Values; the collection is not cleared first.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // When the Color element is absent, the string Black is converted, and Brushes.Black
            // is the fallback handed to the converter.
            Color = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue<string>("Color", "Black"), Brushes.Black);
            Name = st.GetElementValue<string>("Name", "Generic");
            DataType = Type.GetType(st.GetElementValue<string>("DataType", typeof(double).ToString()));
            IXStorage valuesSt = st.GetElement("Values");
            if (valuesSt != null)
            {
                IXStorage[] items = valuesSt.GetElements("Value");
                foreach (IXStorage iSt in items)
                {
                    if (DataType == typeof(double))
                    {
                        double value = iSt.GetValue(0.0);
                        Values.Add(value);
                    }
                    else if (DataType == typeof(int))
                    {
                        int value = iSt.GetValue(0);
                        Values.Add(value);
                    }
                    else
                    {
                        string value = iSt.Value;
                        Values.Add(value);
                    }
                }
            }

        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Writes an attribute named Type with the value Single; LoadFromXmlCore here does not
            // read it back.
            st.SetAttributeValue("Type", "Single");
            st.SetElementValue("Color", color);
            st.SetElementValue("DataType", DataType);
            IXStorage valuesSt = st.AddElement("Values");
            for (int i = 0; i < Values.Count; i++)
            {
                IXStorage iSt = valuesSt.AddElement("Value");
                // The id attribute records each value's index, but loading ignores it and restores
                // the values in document order.
                iSt.SetAttributeValue("id", i);
                iSt.SetValue( Values[i]);
            }
        }

        protected override object  CloneCore()
        {
            SingleColorDataSeries dataSeries = new SingleColorDataSeries();
            dataSeries.RangeMarkUp = RangeMarkUp;
            dataSeries.UnitFormat = UnitFormat;
            dataSeries.Key = Key;
            dataSeries.Name = Name;
            dataSeries.DataType = DataType;
            dataSeries.SeriesType = SeriesType;
            // Brush is a reference type, so the clone uses the same brush instance as this series.
            // The values are added one by one into the clone's Values after it is cleared, so the
            // clone's collection holds the same item objects.
            dataSeries.Color = Color;
            dataSeries.SortingOrder = SortingOrder;
            dataSeries.AxisPosition = AxisPosition;

            dataSeries.Values.Clear();
            foreach (object item in Values)
            {
                dataSeries.Values.Add(item);
            }
            return dataSeries;
        }
        #endregion
    }
}
