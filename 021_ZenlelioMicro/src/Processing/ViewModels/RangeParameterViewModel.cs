/*
 * Backs a slider for a numeric parameter whose metadata is RangeMetadata. The bounds, step sizes
 * and discreteness are read straight from that metadata. The value is exposed as a double and
 * converted back to the parameter's own type on every write. Whenever the view is visible (on
 * construction, on Update and when visibility turns on), the value is clamped into
 * Minimum..Maximum by writing through DoubleValue, so a clamp also reaches the function property.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.Globalization;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;

    public class RangeParameterViewModel : SingleFunctionParameterViewModel
    {
        private readonly RangeMetadata metadata;

        public RangeParameterViewModel(IFunctionProperty functionProperty, [NotNull] RangeMetadata metadata)
            : base(functionProperty)
        {
            if (metadata is null)
            {
                throw new ArgumentNullException("metadata");
            }

            // Must be stored before UpdateCore runs, because UpdateCore reads Minimum and Maximum
            // from it.
            this.metadata = metadata;
            UpdateCore();
        }

        public double DoubleValue
        {
            get
            {
                return Convert.ToDouble(Value);
            }

            set
            {
                if (value != this.DoubleValue)
                {
                    // The slider's double is converted to the parameter's own type, so for an int
                    // parameter 2.7 is stored as 3 and the next read returns 3.0.
                    Value = Convert.ChangeType(value, PropertyType);
                    this.OnPropertyChanged("DoubleValue");
                }
            }
        }

        public bool IsDiscrete => metadata.IsDiscrete;

        public double LargeChange => metadata.LargeChange;

        public double Maximum => metadata.Maximum;

        public double Minimum => metadata.Minimum;

        public string SliderUid
        {
            get { return "FuncProps_" + Name + "_SliderUID"; }
        }

        public double SmallChange => metadata.SmallChange;

        public string ValueFormat
        {
            get
            {
                var smallChange = SmallChange.ToString("R", CultureInfo.InvariantCulture);
                var decimalPointIndex = smallChange.IndexOf('.');
                // Shows as many decimals as SmallChange has. For 0.05 the "R" format gives "0.05",
                // the point sits at index 1, and 4 - 1 - 1 = 2, giving "{0:F2}". A SmallChange of
                // 1 has no point and gives "{0:F0}".
                var numDecimalPlaces = decimalPointIndex == -1 ? 0 : smallChange.Length - decimalPointIndex - 1;
                return "{0:F" + numDecimalPlaces + "}";
            }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        public override void Update()
        {
            base.Update();
            UpdateCore();
        }

        private void UpdateCore()
        {
            // Clamping is skipped while the view is hidden; OnViewIsVisibleChanged does it once
            // the view appears.
            if (this.ViewIsVisible)
            {
                if (this.DoubleValue < Minimum)
                {
                    // Both checks go through the DoubleValue setter, so a clamp writes the
                    // parameter and raises DoubleValue; with Minimum 0 and a value of -5, the
                    // parameter becomes 0.
                    this.DoubleValue = Minimum;
                }

                if (this.DoubleValue > Maximum)
                {
                    this.DoubleValue = Maximum;
                }
            }
        }

        /// <summary>
        /// This method is called when the property <see cref="CollectionViewModel.ViewIsVisible"/> is changed.
        /// </summary>
        protected override void OnViewIsVisibleChanged()
        {
            base.OnViewIsVisibleChanged();
            if (this.ViewIsVisible)
            {
                this.UpdateCore();
            }
        }

        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [UsedImplicitly]
        private class Factory : IFunctionPropertyViewModelFactory
        {
            #region IFunctionPropertyViewModelFactory Members

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                var canCreate = functionProperty.IsParameter();
                // Only the presence of RangeMetadata decides; the property type is not checked
                // here.
                canCreate = canCreate && functionProperty.Metadata.ValueMetadata is RangeMetadata;
                return canCreate;
            }

            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                SingleFunctionParameterViewModel viewModel = null;

                if (this.CanCreateViewModel(functionProperty))
                {
                    viewModel = new RangeParameterViewModel(functionProperty, (RangeMetadata)functionProperty.Metadata.ValueMetadata);
                }

                return viewModel;
            }

            #endregion IFunctionPropertyViewModelFactory Members
        }
    }
}
