/*
 * Holds histogram data for display: HistogramItem keeps an array of values together with a
 * minimum, maximum, mean and standard deviation that are supplied from outside and never computed
 * here. HistogramChannelItem groups a collection of those items under a key and display name, with
 * a selection flag and a brush. Both its constructor and its Brush setter pass brushes through
 * SetBrush, so a fully transparent solid brush is always replaced by the theme brush named
 * Chart_ScaleStroke1.
 */
using Zenlelio.Micro;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace CyriTix.ViewModels
{
    public class HistogramItem
    {
        #region Fields

        /// <summary>
        /// The array is stored by reference and not copied, so later changes the caller makes to
        /// its elements show up through Values.
        /// </summary>
        private uint[] values;
        private double minimum;
        private double maximum;
        private double mean;
        private double standardDeviation;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HistogramItem class.
        /// </summary>
        /// <param name="values">An array of all the values for this histogram item.</param>
        public HistogramItem(uint[] values)
        {
            // Leaves minimum, maximum, mean and standard deviation at their default of zero.
            this.values = values;
        }

        /// <summary>
        /// Stores the statistics exactly as passed, without checking them against the array or
        /// against each other.
        /// </summary>
        public HistogramItem(uint[] values, double minimum, double maximum, double mean, double standardDeviation)
        {
            this.values = values;
            this.minimum = minimum;
            this.maximum = maximum;
            this.mean = mean;
            this.standardDeviation = standardDeviation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A property indicating all the values for this histogram item
        /// </summary>
        public uint[] Values
        {
            get { return this.values; }
        }

        /// <summary>
        /// Gets the minimum value of all the histogram items.
        /// </summary>
        public double Minimum
        {
            get { return this.minimum; }
        }
        /// <summary>
        /// Gets the maximum value of all the histogram items.
        /// </summary>
        public double Maximum
        {
            get { return this.maximum; }
        }
        /// <summary>
        /// Gets the mean of all the histogram items.
        /// </summary>
        public double Mean
        {
            get { return this.mean; }
        }
        /// <summary>
        /// Gets the standard deviation of all the histogram items.
        /// </summary>
        public double StandardDeviation
        {
            get { return this.standardDeviation; }
        }

        #endregion
    }

    public class HistogramChannelItem : BindableObject
    {
        #region Fields

        private string name;
        private string key;
        private bool isSelected;
        private Brush brush;
        /// <summary>
        /// Holds the caller's collection by reference, so items added or removed through
        /// HistogramItems change the instance the caller passed in.
        /// </summary>
        Collection<HistogramItem> histogramItems;

        #endregion

        #region Constructors

        public HistogramChannelItem(string key, string name, bool isSelected, Brush brush, Collection<HistogramItem> histogramItems)
        {
            this.key = key;
            this.name = name;
            this.isSelected = isSelected;
            // Goes through SetBrush so that a transparent solid brush passed here gets the same
            // theme fallback as one assigned later.
            SetBrush(brush);
            this.histogramItems = histogramItems;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A name to display to the user
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }
        /// <summary>
        /// A unique key that identifies this histogram item
        /// </summary>
        public string Key
        {
            get { return this.key; }
        }
        /// <summary>
        /// Indicates whether or not to display the associated histogram item information
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// A brush to display the associated histogram item information
        /// </summary>
        public Brush Brush
        {
            get
            {
                return this.brush;
            }
            set
            {
                // The comparison is by reference against the stored brush, which after a fallback
                // is the theme brush, so assigning the same transparent brush again runs the
                // fallback again and raises Brush once more.
                if (this.brush != value)
                {
                    SetBrush(value);
                    OnPropertyChanged("Brush");
                }
            }
        }

        /// <summary>
        /// A collection of HistogramItem objects with values to display.
        /// </summary>
        public Collection<HistogramItem> HistogramItems
        {
            get { return this.histogramItems; }
        }

        #endregion

        /// <summary>
        /// A SolidColorBrush whose alpha is 0 is swapped for the Chart_ScaleStroke1 resource.
        /// Gradient, image and other non-solid brushes, a solid brush with alpha 1 or more, and
        /// null are all stored unchanged.
        /// </summary>
        void SetBrush(Brush brush)
        {
            var solidBrush = brush as SolidColorBrush;
            if (solidBrush != null && solidBrush.Color.A==0)
            {
                // Application.FindResource throws when the key cannot be found, so this resource
                // must be defined for the running application; the as cast yields null if the
                // resource is not a Brush.
                this.brush = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
            }
            else
            {
                this.brush = brush;
            }
        }
    }
}
