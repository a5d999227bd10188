/*
 * Holds a numeric range from Minimum to Maximum, with a selected lower and upper value and a flag
 * that says whether the selection means the interval or its complement. Setting either selected
 * value calls Touch only on a real change, while every setter raises property-change
 * notifications. The parameter saves and loads its bounds, selected values and step in XML and
 * writes back any unknown child elements. It can also emit C# or Python code that recreates it.
 */
using System;
using System.Globalization;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameter("Range", typeof(AnalysisParameterRange))]
    public class AnalysisParameterRange : AnalysisParameterBase
    {
        #region private data

        private double minimum;

        private double maximum;

        private double valueLower;

        private double valueUpper;

        private double smallChange;

        private double largeChange;

        private bool isComplement;

        /// <summary>
        /// Collects XML child elements that LoadFromXmlCore does not recognise, so SaveToXmlCore
        /// can write them back.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        #endregion

        #region ctor

        /// <summary>
        /// Defaults to range 1 to 100 with 20 to 80 selected, a step of 1 and no complement.
        /// </summary>
        public AnalysisParameterRange(string key) :
            base(key, "Range")
        {
            minimum = 1;
            valueLower = 20;
            valueUpper = 80;
            maximum = 100;
            SmallChange = 1;
            IsComplement = false;

        }
        /// <summary>
        /// Chains to the keyed constructor with an empty key, then assigns the same defaults again.
        /// </summary>
        public AnalysisParameterRange() :
            this(string.Empty)
        {
            minimum = 1;
            valueLower = 20;
            valueUpper = 80;
            maximum = 100;
            SmallChange = 1;
            IsComplement = false;
        }
        /// <summary>
        /// All values are stored as given; the selected values are not checked against the bounds
        /// or against each other.
        /// </summary>
        public AnalysisParameterRange(string key,
                                      double minimum,
                                      double maximum,
                                      double valueLower,
                                      double valueUpper,
                                      double smallChange)
            : base(key, "Range")
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.valueLower = valueLower;
            this.valueUpper = valueUpper;
            SmallChange = smallChange;
            IsComplement = false;
        }
        #endregion

        #region properties

        /// <summary>
        /// Clamped against the current Maximum, e.g. 150 with Maximum 100 stores 100.
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
            set
            {
                minimum = System.Math.Min(value, Maximum);
                OnPropertyChanged("Minimum");
            }
        }
        /// <summary>
        /// Clamped so Maximum never falls below Minimum.
        /// </summary>
        public double Maximum
        {
            get { return maximum; }
            set
            {
                maximum = System.Math.Max(value, Minimum);
                OnPropertyChanged("Maximum");
            }
        }
        /// <summary>
        /// Only a real change calls Touch; the notification is raised on every set. The value is
        /// not checked against the bounds or ValueUpper.
        /// </summary>
        public double ValueLower
        {
            get { return valueLower; }
            set
            {
                if (valueLower != value)
                {
                    valueLower = value;
                    Touch();
                }
                OnPropertyChanged("ValueLower");
            }
        }
        public double ValueUpper
        {
            get { return valueUpper; }
            set
            {
                if (valueUpper != value)
                {
                    valueUpper = value;
                    Touch();
                }
                OnPropertyChanged("ValueUpper");
            }
        }
        /// <summary>
        /// LargeChange is always ten times the small step and has no setter of its own.
        /// </summary>
        public double SmallChange
        {
            get { return smallChange; }
            set
            {
                smallChange = value;
                largeChange = 10 * value;
                OnPropertyChanged("SmallChange");
                OnPropertyChanged("LargeChange");
            }
        }
        public double LargeChange
        {
            get { return largeChange; }
        }
        /// <summary>
        /// A change here only raises a notification; unlike the selected values, it does not call
        /// Touch.
        /// </summary>
        public bool IsComplement
        {
            get { return isComplement; }
            set
            {
                isComplement = value;
                OnPropertyChanged("IsComplement");
            }
        }
        /// <summary>
        /// True, wenn Minimum=Maximum=1, wird für die Erzeugung von Code bei Segmenter-Klassen benötigt
        /// </summary>
        internal bool IsEqualOne
        {
            get { return (Minimum == 1 && Maximum == 1); }
        }
        #endregion

        #region interface IAnalysisParameter

        /// <summary>
        /// Emits statements that recreate the parameter and add it to a collection named rc. The
        /// bounds and both selected values are always written, SmallChange only when it is not the
        /// default 1, and IsInteractive only when true.
        /// </summary>
        public override string GenerateCSharpCode()
        {
            string code = string.Format(CultureInfo.InvariantCulture, "AnalysisParameterRange p1=new AnalysisParameterRange(\"{0}\");\r\n" +
                             "p1.Minimum = {1};\r\n" +
                             "p1.ValueLower = {2};\r\n" +
                             "p1.ValueUpper = {3};\r\n" +
                             "p1.Maximum = {4};\r\n" +
                             "p1.Minimum = {1};\r\n",
                             Key, Minimum, ValueLower, ValueUpper, Maximum);
            if (SmallChange != 1)
            {
                code += string.Format(CultureInfo.InvariantCulture, "p1.SmallChange = {0};\r\n", SmallChange);
            }
            if (IsInteractive)
            {
                code += string.Format("p1.IsInteractive = true;\r\n");
            }
            string register = string.Format("rc.Parameters.Add(p1);\r\n");
            return code + register;
        }
        /// <summary>
        /// Produces the same statements as the C# output, in Python syntax with True and without
        /// semicolons.
        /// </summary>
        public override string GeneratePythonCode()
        {
            string code = string.Format(CultureInfo.InvariantCulture, "p1=AnalysisParameterRange(\"{0}\")\r\n" +
                             "p1.Minimum = {1}\r\n" +
                             "p1.ValueLower = {2}\r\n" +
                             "p1.ValueUpper = {3}\r\n" +
                             "p1.Maximum = {4}\r\n" +
                             "p1.Minimum = {1}\r\n",
                             Key, Minimum, ValueLower, ValueUpper, Maximum);
            if (SmallChange != 1)
            {
                code += string.Format(CultureInfo.InvariantCulture, "p1.SmallChange = {0}\r\n", SmallChange);
            }
            if (IsInteractive)
            {
                code += string.Format("p1.IsInteractive = True\r\n");
            }
            string register = string.Format("rc.Parameters.Add(p1)\r\n");
            return code + register;
        }
        #endregion

        #region interface Object

        /// <summary>
        /// Shows the bounds around the selection, with square brackets for the interval and
        /// reversed brackets with upper and lower swapped for the complement. Minimum 1, Maximum
        /// 100 and selection 20 to 80 give "1 - [20-80] - 100", or "1 - ]80-20[ - 100" when
        /// IsComplement is set.
        /// </summary>
        public override string ToString()
        {
            string text;
            if (Minimum != Maximum)
            {
                if (IsComplement)
                {
                    text = string.Format("{0} - ]{1}-{2}[ - {3}", Minimum,  ValueUpper, ValueLower,Maximum);
                }
                else
                {
                    text = string.Format("{0} - [{1}-{2}] - {3}", Minimum, ValueLower, ValueUpper, Maximum);
                }
            }
            else
            {
                if (IsComplement)
                {
                    text = string.Format("{0} - ]{1}-{2}[ - {3}", Minimum, ValueUpper, ValueLower, Maximum);
                }
                else
                {
                    text = string.Format("{0} - [{1}-{2}] - {3}", Minimum, ValueLower, ValueUpper, Maximum);
                }
            }
            return text;
        }
        #endregion

        #region interface AnalysisParameterBase

        /// <summary>
        /// Kopierung der Daten der Übergabe
        /// </summary>
        /// <param name="src"></param>
        public void Copy(AnalysisParameterRange src)
        {
            // Bounds and selected values go straight into the fields, so there is no clamping,
            // Touch or notification for them. SmallChange and IsComplement use their setters,
            // which keeps LargeChange in step and raises notifications.
            base.Copy(src);
            minimum = src.Minimum;
            maximum = src.Maximum;
            valueLower = src.ValueLower;
            valueUpper = src.ValueUpper;
            SmallChange = src.SmallChange;
            IsComplement = src.IsComplement;
            foreach (IXStorage sto in src.storage.GetElements(null))
                storage.SetElement(sto);
        }

        /// <summary>
        /// Starts from a default instance and overwrites it through Copy.
        /// </summary>
        public override object Clone()
        {
            AnalysisParameterRange param = new AnalysisParameterRange();
            param.Copy(this);
            return param;
        }
        
        /// <summary>
        /// Fields are reset to zero, with step 1, so an element absent from the XML yields zero,
        /// not the constructor defaults. The four base names in the switch are ignored here; any
        /// other unknown child is kept in storage.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            minimum = 0;
            valueLower = 0;
            valueUpper = 0;
            maximum = 0;
            smallChange = 1;

            foreach (IXStorage sto in st.GetElements(null))
            {
                switch (sto.Name)
                {
                    case "Name":
                        break;
                    case "Source":
                        break;
                    case "MustExecute":
                        break;
                    case "IsInteractive":
                        break;
                    case "Minimum":
                        minimum = st.GetElementValue("Minimum",(double)0);
                        break;
                    case "ValueLower":
                        valueLower = st.GetElementValue("ValueLower",(double)0);
                        break;
                    case "ValueUpper":
                        valueUpper = st.GetElementValue("ValueUpper",(double)0);
                        break;
                    case "Maximum":
                        maximum = st.GetElementValue("Maximum",(double)0);
                        break;
                    case "SmallChange":
                        smallChange = st.GetElementValue("SmallChange",(double)1);
                        break;
                    default:
                        storage.SetElement(sto);
                        break;
                }
            }
            largeChange = 10 * smallChange;
        }
        /// <summary>
        /// Base data comes first, then bounds, selected values and step read through the getters,
        /// then the kept unknown elements in stored order.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("Minimum", Minimum);
            st.SetElementValue("ValueLower", ValueLower);
            st.SetElementValue("ValueUpper", ValueUpper);
            st.SetElementValue("Maximum", Maximum);
            st.SetElementValue("SmallChange", SmallChange);

            foreach (IXStorage sto in storage.GetElements(null))
            {
                st.SetElement(sto);
            }
        }
        #endregion
    }
}
