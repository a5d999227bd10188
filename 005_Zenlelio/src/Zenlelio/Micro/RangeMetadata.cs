using System;
using System.ComponentModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Value metadata of a numeric function property: the range a value may take and the steps it
    /// is changed by.
    /// </summary>
    public class RangeMetadata : IValueMetaData, INotifyPropertyChanged, ICloneable
    {
        private double minimum;
        private double maximum;
        private double smallChange;
        private double largeChange;
        private bool isDiscrete;

        /// <summary>
        /// Creates the range 0 to 1 that FunctionMetadataDictionary.GetValueMetadata creates for a
        /// property without metadata; the caller sets the limits.
        /// </summary>
        public RangeMetadata()
            : this(0.0, 1.0)
        {
        }

        /// <summary>
        /// Creates a range with a small step of 1.
        /// </summary>
        public RangeMetadata(double minimum, double maximum)
            : this(minimum, maximum, 1.0)
        {
        }

        /// <summary>
        /// Creates a range; the large step is ten small steps.
        /// </summary>
        public RangeMetadata(double minimum, double maximum, double smallChange)
            : this(minimum, maximum, smallChange, smallChange * 10)
        {
        }

        /// <summary>
        /// Creates a range with its small and large steps.
        /// </summary>
        public RangeMetadata(double minimum, double maximum, double smallChange, double largeChange)
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.smallChange = smallChange;
            this.largeChange = largeChange;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the smallest value.</summary>
        public double Minimum
        {
            get => minimum;
            set => Set(ref minimum, value, nameof(Minimum));
        }

        /// <summary>Gets or sets the largest value.</summary>
        public double Maximum
        {
            get => maximum;
            set => Set(ref maximum, value, nameof(Maximum));
        }

        /// <summary>Gets or sets the small step.</summary>
        public double SmallChange
        {
            get => smallChange;
            set => Set(ref smallChange, value, nameof(SmallChange));
        }

        /// <summary>Gets or sets the large step.</summary>
        public double LargeChange
        {
            get => largeChange;
            set => Set(ref largeChange, value, nameof(LargeChange));
        }

        /// <summary>Gets or sets whether only the steps from the minimum are valid values.</summary>
        public bool IsDiscrete
        {
            get => isDiscrete;
            set
            {
                if (isDiscrete != value)
                {
                    isDiscrete = value;
                    OnPropertyChanged(nameof(IsDiscrete));
                }
            }
        }

        /// <summary>Creates a copy.</summary>
        public object Clone()
        {
            var clone = (RangeMetadata)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        /// <inheritdoc />
        public override string ToString() => $"[{minimum}, {maximum}] step {smallChange}";

        private void Set(ref double field, double value, string propertyName)
        {
            if (!field.Equals(value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
