using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// One series of chart values with its key, display name and value type. Subclasses add the
    /// colouring (one colour for the series or one per value) and persist their own parts in
    /// LoadFromXmlCore, SaveToXmlCore and CloneCore.
    /// </summary>
    public abstract class DataSeries : BindableBase, IXPersistable, ICloneable
    {
        private string name;
        private List<object> values = new List<object>();

        /// <summary>
        /// Gets or sets the key of the series in its <see cref="DataSeriesCollection"/>.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the display name; a change is announced, so charts can rename the series.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the values (double, int or string).
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets the values of the series, in chart order.
        /// </summary>
        public List<object> Values
        {
            get { return this.values; }
        }

        /// <summary>
        /// Gets or sets the range of table rows the series was taken from, e.g. "1-10".
        /// </summary>
        public string RangeMarkUp { get; set; }

        /// <summary>
        /// Gets or sets the format of the values' unit.
        /// </summary>
        public string UnitFormat { get; set; }

        /// <summary>
        /// Gets or sets whether the series uses one colour or one colour per value.
        /// </summary>
        public DataSeriesType SeriesType { get; set; }

        /// <summary>
        /// Gets or sets the order in which the values are shown.
        /// </summary>
        public SortingOrder SortingOrder { get; set; }

        /// <summary>
        /// Gets or sets the side of the chart whose axis the series is drawn against.
        /// </summary>
        public AxisLinePosition AxisPosition { get; set; }

        /// <summary>
        /// Creates a copy of the series; the values are copied into a new list, the items are shared.
        /// </summary>
        public object Clone()
        {
            return this.CloneCore();
        }

        public void LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        protected abstract object CloneCore();

        /// <summary>
        /// Reads the parts common to all series. The key is read by the owning collection.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            this.RangeMarkUp = st.GetElementValue("RangeMarkUp", string.Empty);
            this.UnitFormat = st.GetElementValue("UnitFormat", string.Empty);
            this.SeriesType = ParseEnum(st.GetElementValue("SeriesType", string.Empty), this.SeriesType);
            this.SortingOrder = ParseEnum(st.GetElementValue("SortingOrder", string.Empty), this.SortingOrder);
            this.AxisPosition = ParseEnum(st.GetElementValue("AxisPosition", string.Empty), this.AxisPosition);
        }

        /// <summary>
        /// Writes the key (attribute) and the parts common to all series.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Key", this.Key ?? string.Empty);
            st.SetElementValue("Name", this.Name ?? string.Empty);
            st.SetElementValue("RangeMarkUp", this.RangeMarkUp ?? string.Empty);
            st.SetElementValue("UnitFormat", this.UnitFormat ?? string.Empty);
            st.SetElementValue("SeriesType", this.SeriesType.ToString());
            st.SetElementValue("SortingOrder", this.SortingOrder.ToString());
            st.SetElementValue("AxisPosition", this.AxisPosition.ToString());
        }

        /// <summary>
        /// Copies the parts common to all series into the copy.
        /// </summary>
        protected void CopyTo(DataSeries copy)
        {
            copy.Key = this.Key;
            copy.Name = this.Name;
            copy.DataType = this.DataType;
            copy.RangeMarkUp = this.RangeMarkUp;
            copy.UnitFormat = this.UnitFormat;
            copy.SeriesType = this.SeriesType;
            copy.SortingOrder = this.SortingOrder;
            copy.AxisPosition = this.AxisPosition;
            copy.Values.Clear();
            copy.Values.AddRange(this.Values);
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
