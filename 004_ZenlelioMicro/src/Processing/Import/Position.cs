/*
 * Stores a numbered position with X and Y coordinates and persists them to XML. Only
 * PositionNumber raises PropertyChanged; changes to X and Y are not announced to bindings.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System.ComponentModel;

    public class Position : INotifyPropertyChanged, IXPersistable
    {
        private int positionNumber;

        public int PositionNumber
        {
            get
            {
                return this.positionNumber;
            }

            set
            {
                // Notifies only on a real change, so assigning the same number is silent.
                if (this.positionNumber != value)
                {
                    this.positionNumber = value;
                    this.OnPropertyChanged("PositionNumber");
                }
            }
        }

        public double X { get; set; }

        public double Y { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // Values are read directly from st, while SaveToXml writes them inside a Position
            // child, so this method is handed that child element. Missing values load as 0.
            this.PositionNumber = st.GetElementValue("PositionNumber", 0);
            this.X = st.GetElementValue("X", 0d);
            this.Y = st.GetElementValue("Y", 0d);
        }

        public void SaveToXml(IXStorage st)
        {
            var img = st.AddElement("Position");
            img.AddElementValue("PositionNumber", this.PositionNumber);
            img.AddElementValue("X", this.X);
            img.AddElementValue("Y", this.Y);
        }
    }
}
