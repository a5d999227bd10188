using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// A data series whose values each have their own colour and category name, as pie, donut
    /// and category charts show them: ColorSchema[i] and CategoryNames[i] belong to Values[i].
    /// </summary>
    public class MultipleColorDataSeries : DataSeries
    {
        private readonly List<Brush> colorSchema = new List<Brush>();
        private readonly List<string> categoryNames = new List<string>();

        public MultipleColorDataSeries()
        {
            this.SeriesType = DataSeriesType.MultipleColors;
        }

        /// <summary>
        /// Gets the colour of each value.
        /// </summary>
        public List<Brush> ColorSchema
        {
            get { return this.colorSchema; }
        }

        /// <summary>
        /// Gets the category name of each value; a null or empty name leaves the value out of pie
        /// charts.
        /// </summary>
        public List<string> CategoryNames
        {
            get { return this.categoryNames; }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.Name = st.GetElementValue("Name", "Generic");
            this.DataType = Type.GetType(st.GetElementValue("DataType", typeof(double).ToString()));
            this.Values.Clear();
            this.colorSchema.Clear();
            this.categoryNames.Clear();
            IXStorage valuesSt = st.GetElement("Values");
            if (valuesSt != null)
            {
                var converter = new BrushConverter();
                foreach (IXStorage iSt in valuesSt.GetElements("Value"))
                {
                    // As for the single-colour series, only double and int are parsed; any other
                    // type keeps the raw text.
                    string text = iSt.GetAttributeValue("Value", string.Empty);
                    if (this.DataType == typeof(double))
                    {
                        this.Values.Add(iSt.GetAttributeValue("Value", 0.0));
                    }
                    else if (this.DataType == typeof(int))
                    {
                        this.Values.Add(iSt.GetAttributeValue("Value", 0));
                    }
                    else
                    {
                        this.Values.Add(text);
                    }

                    string color = iSt.GetAttributeValue("Color", string.Empty);
                    this.colorSchema.Add(string.IsNullOrEmpty(color) ? null : converter.ConvertFromInvariantString(color) as Brush);
                    this.categoryNames.Add(iSt.HasAttribute("Category") ? iSt.GetAttributeValue("Category", string.Empty) : null);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("Type", "Multiple");
            st.SetElementValue("DataType", (this.DataType ?? typeof(double)).ToString());
            IXStorage valuesSt = st.AddElement("Values");
            for (int i = 0; i < this.Values.Count; i++)
            {
                IXStorage iSt = valuesSt.AddElement("Value");
                iSt.SetAttributeValue("Value", Convert.ToString(this.Values[i], CultureInfo.InvariantCulture));
                Brush color = i < this.colorSchema.Count ? this.colorSchema[i] : null;
                if (color != null)
                {
                    iSt.SetAttributeValue("Color", color.ToString(CultureInfo.InvariantCulture));
                }

                string category = i < this.categoryNames.Count ? this.categoryNames[i] : null;
                if (category != null)
                {
                    iSt.SetAttributeValue("Category", category);
                }
            }
        }

        protected override object CloneCore()
        {
            var dataSeries = new MultipleColorDataSeries();
            this.CopyTo(dataSeries);
            // Brushes are shared by reference with the copy, as in the single-colour series.
            dataSeries.colorSchema.AddRange(this.colorSchema);
            dataSeries.categoryNames.AddRange(this.categoryNames);
            return dataSeries;
        }
    }
}
