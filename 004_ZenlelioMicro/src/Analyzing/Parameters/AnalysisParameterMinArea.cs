/*
 * Holds a minimum-area threshold whose Value moves along a 256-entry step table. This lets one
 * slider index cover a wide area range, with unit steps at the low end and coarser steps above.
 * InitializeTable rebuilds the table from Minimum and Maximum whenever Maximum is set, and
 * TableIndex converts between a slider position and Value through that table. A real Value change
 * bumps the modification counter via Touch and raises notifications for both Value and TableIndex.
 * The parameter saves itself to XML and writes back any child elements it did not recognise, and
 * it can emit C# or Python code that recreates it.
 */
using System;
using System.Globalization;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    [AnalysisParameter("MinArea", typeof(AnalysisParameterMinArea))]
    public class AnalysisParameterMinArea : AnalysisParameterBase
    {
        #region private data

        /// <summary>
        /// Number of slider steps; the table never holds more entries than this, whatever the span
        /// between Minimum and Maximum.
        /// </summary>
        private const int TableSize = 256;

        private double minimum;

        private double maximum;

        private double value;

        private double smallChange;

        private double largeChange;

        private int tableIndexMax;

        /// <summary>
        /// Maps a slider index to an area value; only entries 0 to tableIndexMax are meaningful.
        /// </summary>
        private int[] table = new int[TableSize];

        private int tableIndex;

        /// <summary>
        /// Collects XML child elements that LoadFromXmlCore does not recognise, so SaveToXmlCore
        /// can write them back.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        #endregion

        #region ctor

        /// <summary>
        /// Defaults to an empty key, range 1 to 100, Value 1 and a small step of 1.
        /// </summary>
        public AnalysisParameterMinArea():
            this(string.Empty,1,100,1,1)
        {
        }
        public AnalysisParameterMinArea(string key):
            this(key, 1, 100, 1, 1)
        {
        }

        /// <summary>
        /// Bounds and value are stored without clamping. SmallChange goes through its setter so
        /// LargeChange follows, and the table is built last because it reads both bounds.
        /// </summary>
        public AnalysisParameterMinArea(string key, double minimum, double maximum, double value, double smallChange) :
            base(key, "MinArea")
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.value = value;
            SmallChange = smallChange;
            InitializeTable();
        }

        protected AnalysisParameterMinArea(string key,string source) :
            base(key, source)
        {
            minimum = 1;
            value = 1;
            maximum = 100;
            SmallChange = 1;
        }
        #endregion

        #region operations

        /// <summary>
        /// Fills the table from the integer parts of the bounds, starting one above Minimum. A span
        /// below 256 gets one entry per unit: Minimum 1 and Maximum 100 give diff 99, entries 2
        /// through 100 and tableIndexMax 98. A larger span keeps unit steps for the first 100
        /// entries and spreads the rest linearly over indices 100 to 255. These are filled from the
        /// top down, so the last entry is exactly Minimum plus the span: Minimum 0 and Maximum 1000
        /// give entries 1 to 100, a step of 900/156 (about 5.77), entry 255 = 1000 and entry 100 =
        /// 106 after rounding.
        /// </summary>
        private void InitializeTable()
        {
            int min = (int)minimum;
            int diff = (int)maximum - (int)minimum;
            if (diff < TableSize)
            {
                for (int v = 0; v < diff; ++v)
                {
                    table[v] = min + v + 1;
                }
                tableIndexMax = diff - 1;
            }
            else
            {
                for (int v = 0; v < 100; ++v)
                {
                    table[v] = min + v + 1;
                }
                int tableDiff;
                int tableGap;
                double tableValue;
                tableDiff = diff - 100;
                tableGap = TableSize - 100;
                double delta = (double)tableDiff / (double)tableGap;
                tableValue = diff;
                for (int v = TableSize - 1; v >= 100; --v)
                {
                    // Adding 0.5 before the cast rounds the positive running value to the nearest
                    // integer.
                    table[v] = min + (int)(tableValue + 0.5);
                    tableValue -= delta;
                }
                tableIndexMax = TableSize - 1;
            }
        }

        #endregion

        #region properties

        public int TableIndexMax
        {
            get { return tableIndexMax; }
        }
        /// <summary>
        /// The getter returns the first index whose entry is at least Value; for example, Value 50
        /// in the 2-to-100 table gives index 48. If no entry reaches Value, the index from the
        /// previous lookup or set is returned. The setter clamps the index to TableIndexMax and
        /// sets Value to that entry, so Value lands on a table step.
        /// </summary>
        public int TableIndex
        {
            get
            {
                for (int i = 0; i <= TableIndexMax; ++i)
                {
                    if (table[i] >= value)
                    {
                        tableIndex = i;
                        break;
                    }
                }
                return tableIndex;
            }
            set
            {
                value = System.Math.Min(value, TableIndexMax);
                tableIndex = value;
                Value = table[value];
            }
        }

        /// <summary>
        /// Only a real change calls Touch, but both notifications are raised on every set;
        /// TableIndex is included because it is derived from Value.
        /// </summary>
        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    Touch();
                }
                OnPropertyChanged("TableIndex");
                OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Clamped against the current Maximum, e.g. setting 150 while Maximum is 100 stores 100.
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
        /// Clamped so it never falls below Minimum, then the table is rebuilt for the new span.
        /// </summary>
        public double Maximum
        {
            get { return maximum; }
            set
            {
                maximum = System.Math.Max(value, Minimum);
                InitializeTable();
                OnPropertyChanged("Maximum");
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
        /// True, wenn Minimum=Maximum=1, wird für die Erzeugung von Code bei Segmenter-Klassen benötigt
        /// </summary>
        internal bool IsEqualOne
        {
            get { return (Minimum == 1 && Maximum == 1); }
        }
        #endregion

        #region interface IAnalysisParameter

        /// <summary>
        /// Emits statements that recreate this parameter and add it to a collection named rc.
        /// SmallChange is written only when it differs from the constructor default of 1, and
        /// IsInteractive only when true.
        /// </summary>
        public override string GenerateCSharpCode()
        {
            string code = string.Format(CultureInfo.InvariantCulture, "AnalysisParameterMinArea p1=new AnalysisParameterMinArea(\"{0}\");\r\n" +
                             "p1.Maximum = {3};\r\n" +
                             "p1.Minimum = {1};\r\n" +
                             "p1.Maximum = {3};\r\n" +
                             "p1.Value = {2};\r\n",
                             Key,Minimum, Value, Maximum);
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
        /// Produces the same statements as the C# output, in Python syntax: no semicolons, and True
        /// instead of true.
        /// </summary>
        public override string GeneratePythonCode()
        {
            string code = string.Format(CultureInfo.InvariantCulture, "p1=AnalysisParameterMinArea(\"{0}\")\r\n" +
                             "p1.Maximum = {3}\r\n" +
                             "p1.Minimum = {1}\r\n" +
                             "p1.Maximum = {3}\r\n" +
                             "p1.Value = {2}\r\n",
                             Key,Minimum, Value, Maximum);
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

        public override string ToString()
        {
            return string.Format("MinArea: [{0} - {1}] ({2})", Minimum, Maximum, Value);
        }
        #endregion

        #region interface AnalysisParameterBase

        /// <summary>
        /// Kopierung der Daten der Übergabe
        /// </summary>
        /// <param name="src"></param>
        public void Copy(AnalysisParameterMinArea src)
        {
            // Minimum goes straight into the field before Maximum goes through its setter, so the
            // table rebuilt there already uses the source's Minimum. Value is written to the
            // field, so it causes no Touch and no notification.
            base.Copy(src);
            minimum = src.Minimum;
            Maximum = src.Maximum;
            value = src.Value;
            SmallChange = src.SmallChange;
            foreach (IXStorage sto in src.storage.GetElements(null))
                storage.SetElement(sto);
        }

        /// <summary>
        /// Starts from a default instance and overwrites it with Copy, so the clone gets its own
        /// table.
        /// </summary>
        public override object Clone()
        {
            AnalysisParameterMinArea param = new AnalysisParameterMinArea();
            param.Copy(this);
            return param;
        }

        /// <summary>
        /// Fields are reset to zero, with step 1, before the scan, so an element missing from the
        /// XML leaves that value at zero rather than at the constructor default. Name, Source,
        /// MustExecute and IsInteractive are ignored here; any other unknown child is kept in
        /// storage.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            minimum = 0;
            value = 0;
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
                        minimum = st.GetElementValue("Minimum", (double)0);
                        break;
                    case "Value":
                        value = st.GetElementValue("Value", (double)0);
                        break;
                    case "Maximum":
                        maximum = st.GetElementValue("Maximum", (double)0);
                        break;
                    case "SmallChange":
                        smallChange = st.GetElementValue("SmallChange", (double)1);
                        break;
                    default:
                        storage.SetElement(sto);
                        break;
                }
            }
            largeChange = 10 * smallChange;
            InitializeTable();
        }
        /// <summary>
        /// Base data comes first, then the four values, then every element kept from loading, in
        /// stored order.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("Minimum", minimum);
            st.SetElementValue("Value", value);
            st.SetElementValue("Maximum", maximum);
            st.SetElementValue("SmallChange", smallChange);

            foreach (IXStorage sto in storage.GetElements(null))
            {
                st.SetElement(sto);
            }
        }
        #endregion
    }
}
