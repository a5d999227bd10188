/*
 * Holds the display settings of one chart plot: its name, colour, opacity brush, visibility and
 * the index of its value source. Each setter stores the value and raises PropertyChanged only when
 * the value differs from the one held, so re-assigning the same value stays silent.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System.ComponentModel;
    using System.Windows.Media;

    public class PlotInfo : INotifyPropertyChanged
    {
        private string plotName;
        private int valuesSource;
        private Brush plotColor;
        private bool visible;
        private Brush opacityColor;

        /// <summary>
        /// Defaults: yellow plot and opacity brushes, visible, value source 1.
        /// </summary>
        public PlotInfo()
        {
            this.plotName = "TestDA";
            this.valuesSource = 1;
            this.plotColor = Brushes.Yellow;
            this.visible = true;
            this.opacityColor = Brushes.Yellow;
        }

        /// <summary>
        /// Stores the arguments as given, with no check, so a negative value source can enter here
        /// even though the setter rejects it.
        /// </summary>
        public PlotInfo(string name, int valueSource, Brush color, bool visible, Brush color1)
        {
            this.plotName = name;
            this.valuesSource = valueSource;
            this.plotColor = color;
            this.visible = visible;
            this.opacityColor = color1;
        }

        public string PlotName
        {
            get
            {
                return this.plotName;
            }

            set
            {
                if (this.plotName != value)
                {
                    this.plotName = value;
                    this.OnPropertyChanged("PlotName");
                }
            }
        }

        public Brush PlotColor
        {
            get
            {
                return this.plotColor;
            }

            set
            {
                if (this.plotColor != value)
                {
                    this.plotColor = value;
                    this.OnPropertyChanged("PlotColor");
                }
            }
        }

        public Brush OpacityColor
        {
            get
            {
                return this.opacityColor;
            }

            set
            {
                if (this.opacityColor != value)
                {
                    this.opacityColor = value;
                    this.OnPropertyChanged("OpacityColor");
                }
            }
        }

        public int ValuesSource
        {
            get
            {
                return this.valuesSource;
            }

            set
            {
                // Negative values are ignored silently, keeping the source index at zero or above
                // once set through this property.
                if (this.valuesSource != value && value >= 0)
                {
                    this.valuesSource = value;
                    this.OnPropertyChanged("ValuesSource");
                }
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.OnPropertyChanged("Visible");
                }
            }
        }

        #region INotifyPropertyChanged helpers

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
