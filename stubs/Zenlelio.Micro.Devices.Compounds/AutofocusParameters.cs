// Stand-in for the device host's parameters of an autofocus run: the search range kept with the focus setup of an experiment.
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.Compounds
{
    /// <summary>
    /// Search range of an autofocus run, kept with the focus setup of an experiment.
    /// </summary>
    public class AutofocusParameters : INotifyPropertyChanged, IXPersistable
    {
        private SearchRangeType searchRangeType = SearchRangeType.Relative;
        private double lowerLimit;
        private double upperLimit;
        private AutofocusStrategyMode strategyMode = AutofocusStrategyMode.SoftwareAutofocus;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Whether the limits are relative to the current focus or absolute positions. </summary>
        public SearchRangeType SearchRangeType
        {
            get { return searchRangeType; }
            set
            {
                if (searchRangeType != value)
                {
                    searchRangeType = value;
                    OnPropertyChanged("SearchRangeType");
                }
            }
        }

        /// <summary> Lower end of the search range. </summary>
        public double LowerLimit
        {
            get { return lowerLimit; }
            set
            {
                if (lowerLimit != value)
                {
                    lowerLimit = value;
                    OnPropertyChanged("LowerLimit");
                }
            }
        }

        /// <summary> Upper end of the search range. </summary>
        public double UpperLimit
        {
            get { return upperLimit; }
            set
            {
                if (upperLimit != value)
                {
                    upperLimit = value;
                    OnPropertyChanged("UpperLimit");
                }
            }
        }

        /// <summary> Which autofocus runs: software, hardware or both. </summary>
        public AutofocusStrategyMode StrategyMode
        {
            get { return strategyMode; }
            set
            {
                if (strategyMode != value)
                {
                    strategyMode = value;
                    OnPropertyChanged("StrategyMode");
                }
            }
        }

        /// <summary> Returns a copy with the same values and no listeners. </summary>
        public AutofocusParameters Clone()
        {
            return CloneCore();
        }

        protected virtual AutofocusParameters CloneCore()
        {
            AutofocusParameters result = (AutofocusParameters)MemberwiseClone();
            result.PropertyChanged = null;
            return result;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            LoadFromXml(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            SaveToXml(st);
        }

        protected virtual void LoadFromXml(IXStorage st)
        {
            SearchRangeType type;
            if (System.Enum.TryParse(st.GetElementValue("SearchRangeType", SearchRangeType.ToString()), out type))
            {
                SearchRangeType = type;
            }
            AutofocusStrategyMode mode;
            if (System.Enum.TryParse(st.GetElementValue("StrategyMode", StrategyMode.ToString()), out mode))
            {
                StrategyMode = mode;
            }
            LowerLimit = st.GetElementValue("LowerLimit", LowerLimit);
            UpperLimit = st.GetElementValue("UpperLimit", UpperLimit);
        }

        protected virtual void SaveToXml(IXStorage st)
        {
            st.AddElementValue("SearchRangeType", SearchRangeType.ToString());
            st.AddElementValue("StrategyMode", StrategyMode.ToString());
            st.AddElementValue("LowerLimit", LowerLimit);
            st.AddElementValue("UpperLimit", UpperLimit);
        }
    }
}
